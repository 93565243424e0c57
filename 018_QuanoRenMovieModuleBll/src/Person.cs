/*
 * Serves person records, and the links between persons and tags, to HTTP callers. Each request's
 * Operation query value picks a business method, which optionally validates rights and then calls
 * a data-layer object reached through the private Dal property. Person.ExecuteService copies form
 * fields into a dictionary keyed by storage field names. Add and Modify normalize those values in
 * place, turning blanks into DBNull and id text into Guid, and stamping the user and times, before
 * writing. After most writes the private SmartUpdate re-reads the stored record and makes
 * page-update calls for the person and for the region, language and tag pages it references.
 * Uploads pass through NortefenUpload in two phases: one picks the stored path, the other records
 * it and optionally watermarks the file and builds a thumbnail.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using QuanoRen.MovieModule.Dal;

namespace QuanoRen.MovieModule.Bll
{
    /// <summary>
    /// Business object for person records, bound to an instance id, a language, a right-check
    /// switch and a database name, all handed to the base class. Lang is appended to the keys of
    /// name, description and similar text fields. A value is therefore read and written under a key
    /// that depends on the language the object was created with, and ExecuteService and Add/Modify
    /// must build those keys the same way.
    /// </summary>
    public class Person : DbObjectBase, IPerson
    {
        /// <summary>
        /// Business object for rows that pair a person Guid with a tag Guid; each row also carries
        /// its own Guid and an inner integer id. It follows the outer class's pattern of an
        /// optional ValidateRight call followed by a call on its own Dal property. Unlike the outer
        /// class, it makes no page-update calls after writing.
        /// </summary>
        public class Tag : DbObjectBase, QuanoRen.MovieModule.Person.ITag
        {
            /// <summary>
            /// Passes every argument straight to the base class; nothing of its own is stored.
            /// </summary>
            public Tag(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            /// <summary>
            /// Runs Add, Delete or List depending on the query Operation. Add returns the new row's
            /// Guid and List returns a DataTable. Delete leaves the result null. Any other value,
            /// including a missing Operation, throws an Exception with the fixed message
            /// lang_header_param.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation== "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // The form values are stored here as strings, and Add converts them to Guid.
                    // Both PersonID and TagID must therefore be present and parseable, or the
                    // conversion in Add throws before anything is written.
                    item["P1998_6_31"] = context.Request.Form["PersonID"];
                    item["P1998_6_32"] = context.Request.Form["TagID"];
                    // No row Guid is put into the dictionary, so Add always generates one here and
                    // that new Guid becomes the result.
                    result = Add(item);

                }
                else if (operation == "Delete")
                {
                    // Two delete modes are chosen by the presence of the query ID. ID carries
                    // inner integer ids separated by '|'. When ID is absent, the PersonID and
                    // TagID query values name the link by its two Guids instead.
                    string str = context.Request.QueryString["ID"];
                    if (str != null)
                    {
                        // Split keeps empty pieces, so "3|7|" yields "3", "7" and "". The empty
                        // piece is skipped by the check below, which lets callers send doubled or
                        // trailing separators. Each id is deleted separately with its own right
                        // check, so an exception part way leaves the earlier ids already deleted.
                        foreach (string e in str.Split('|'))
                        {
                            if (!string.IsNullOrEmpty(e))
                            {
                                // Convert.ToInt32 throws FormatException on a piece that is not an
                                // integer, which stops the loop at that point.
                                Delete(Convert.ToInt32(e));
                            }
                        }
                    }
                    else
                    {
                        // Both Guids are parsed before Delete is called, so a missing or malformed
                        // value throws and nothing is deleted.
                        Guid personId = new Guid(context.Request.QueryString["PersonID"]);
                        Guid tagId = new Guid(context.Request.QueryString["TagID"]);
                        Delete(personId, tagId);
                    }
                }
                else if(operation=="List")
                {
                    string tmpStr = null;
                    // -1 stands for an absent Page or PageSize and reaches the data layer
                    // unchanged. A present value that is not an integer throws FormatException.
                    int page = -1;
                    tmpStr = context.Request.QueryString["Page"];
                    if (tmpStr != null)
                    {
                        page = Convert.ToInt32(tmpStr);
                    }

                    int pageSize = -1;
                    tmpStr = context.Request.QueryString["PageSize"];
                    if (tmpStr != null)
                    {
                        pageSize = Convert.ToInt32(tmpStr);
                    }

                    // Condition and Sort are handed to the data layer as raw query text, or null
                    // when absent; this class does not inspect them.
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];

                        // Only the List operation returns a table; its right check happens inside
                        // List.
                        result = List(page, pageSize, condition, sort);
                }
                    else
                    {
                        throw new Exception("lang_header_param");
                    }
                

                return result;
            }

            #region public method

            /// <summary>
            /// Maps a row Guid to its inner integer id with no right check.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                return Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// Reverse mapping; Get and Delete(int) use it to get the Guid that ValidateRight is
            /// called with.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                return Dal.GetGuidFromInnerID(id);
            }

            public Dictionary<string, object> Get(object id)
            {
                // The right check needs the row Guid, so the inner id is translated first. When
                // CheckRight is false the read goes straight to the data layer without that
                // lookup.
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Get", guid);
                }

                return Dal.Get(id);
            }

            /// <summary>
            /// Fills in and type-normalizes the three Guid fields in the caller's own dictionary,
            /// so the caller sees the changes. It then writes the row and returns the row Guid.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                if (!item.ContainsKey("P1998_6_29") || (item["P1998_6_29"].ToString() == string.Empty))
                {
                    // A missing key, or a value whose text is empty, gets a fresh Guid. Callers
                    // may pass an empty string to ask for generation.
                    item["P1998_6_29"] = Guid.NewGuid();
                }
                else if (!(item["P1998_6_29"] is Guid))
                {
                    // A value that is already a Guid is kept. Anything else is parsed from its
                    // ToString text, e.g. the Guid string posted in a form, and malformed text
                    // throws FormatException.
                    item["P1998_6_29"] = new Guid(item["P1998_6_29"].ToString());
                }

                if (!(item["P1998_6_31"] is Guid))
                {
                    // The person and tag Guids get no default: they must be present and must be
                    // either Guid values or parseable text.
                    item["P1998_6_31"] = new Guid(item["P1998_6_31"].ToString());
                }

                if (!(item["P1998_6_32"] is Guid))
                {
                    item["P1998_6_32"] = new Guid(item["P1998_6_32"].ToString());
                }

                Dal.Add(item);

                // Read back after Dal.Add, so the returned value is the Guid that was written,
                // whether it was generated above or supplied.
                return (Guid)item["P1998_6_29"];
            }

            /// <summary>
            /// Removes one link by inner id. When rights are checked, the id is first mapped to its
            /// row Guid for ValidateRight.
            /// </summary>
            public void Delete(int id)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }

                Dal.Delete(id);

            }

            /// <summary>
            /// Removes the link named by the person and tag Guids. The right check passes
            /// Guid.Empty because no row Guid is looked up here.
            /// </summary>
            public void Delete(Guid personID, Guid tagID)
            {
                if (CheckRight)
                {
                    ValidateRight("Delete", Guid.Empty);
                }

                Dal.Delete(personID, tagID);
            }

            /// <summary>
            /// Only this listing call is right-checked; GetRecordCount, FilterList and
            /// GetFilterRecordCount below go to the data layer directly.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (CheckRight)
                {
                    ValidateRight("List", Guid.Empty);
                }

                return Dal.List(page, pageSize, condition, sort);
            }

            public int GetRecordCount(string condition)
            {
                return Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// FilterList and GetFilterRecordCount take no condition argument, so the filter they
            /// apply is chosen entirely in the data layer.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                return Dal.FilterList(page, pageSize, sort);
            }

            public int GetFilterRecordCount()
            {
                return Dal.GetFilterRecordCount();
            }

            #endregion public method

            #region private property
            /// <summary>
            /// Views the base class's DalBase as the tag-link data interface. The cast through
            /// object compiles whatever DalBase's declared type is. An instance that lacks the
            /// interface throws InvalidCastException on each access.
            /// </summary>
            private QuanoRen.MovieModule.Dal.Person.ITag Dal
            {
                get
                {
                    return (QuanoRen.MovieModule.Dal.Person.ITag)(object)DalBase;
                }
            }

            #endregion private property
        }

        /// <summary>
        /// Passes every argument straight to the base class.
        /// </summary>
        public Person(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        #region override public method
        /// <summary>
        /// Dispatches on the query Operation. Record ids come from the query string and record
        /// values from the form. Add, List, GetHitCount, GetUp, GetDown and GetInnerIDFromGuid set
        /// a return value; the other operations return null. An unknown or missing Operation throws
        /// with the message lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

                if (operation== "Add")
                {
                    // A field is copied only when it is present in the form, so an absent field
                    // leaves its key out. Add's normalizers all test ContainsKey, so they skip
                    // absent keys. A field that is present but empty stays in: most such keys
                    // become DBNull in Add, and the ID key gets a new Guid.
                    Dictionary<string, object> item = new Dictionary<string, object>();

                    string str = null;
                    str = context.Request.Form["ID"];
                    // The ID field carries the record Guid as text; Add parses it, or generates a
                    // new one when the field is blank.
                    if (str != null) { item["P1998_5_37"] = str; }

                    str = context.Request.Form["Name"];
                    // With Lang "en", for example, the Name field lands under P1998_5_42en. Add
                    // builds its keys with the same suffix, so the form value and the normalizer
                    // meet on the same key.
                    if (str != null) { item["P1998_5_42" + Lang] = str; }

                    str = context.Request.Form["Style"];
                    if (str != null) { item["P1998_5_298"] = str; }

                    str = context.Request.Form["FirstLetter"];
                    if (str != null) { item["P1998_5_43" + Lang] = str; }

                    str = context.Request.Form["SexID"];
                    // SexID, RegionID and LanguageID arrive as text; Add turns each into a Guid,
                    // or into DBNull when blank.
                    if (str != null) { item["P1998_5_41"] = str; }

                    str = context.Request.Form["SexName"];
                    if (str != null) { item["P1998_5_69" + Lang] = str; }

                    str = context.Request.Form["SexPageGenerate"];
                    // Each linked page is described by four fields sent as Generate, Template, ID
                    // and Extension. SmartUpdate later reads them back in the order id, extension,
                    // generate, template.
                    if (str != null) { item["P1998_5_257"] = str; }

                    str = context.Request.Form["SexPageTemplate"];
                    if (str != null) { item["P1998_5_258"] = str; }

                    str = context.Request.Form["SexPageID"];
                    if (str != null) { item["P1998_5_259"] = str; }

                    str = context.Request.Form["SexPageExtension"];
                    if (str != null) { item["P1998_5_260"] = str; }

                    str = context.Request.Form["RegionID"];
                    if (str != null) { item["P1998_5_39"] = str; }

                    str = context.Request.Form["RegionName"];
                    if (str != null) { item["P1998_5_65" + Lang] = str; }

                    str = context.Request.Form["RegionPageGenerate"];
                    if (str != null) { item["P1998_5_253"] = str; }

                    str = context.Request.Form["RegionPageTemplate"];
                    if (str != null) { item["P1998_5_254"] = str; }

                    str = context.Request.Form["RegionPageID"];
                    if (str != null) { item["P1998_5_255"] = str; }

                    str = context.Request.Form["RegionPageExtension"];
                    if (str != null) { item["P1998_5_256"] = str; }

                    str = context.Request.Form["LanguageID"];
                    if (str != null) { item["P1998_5_40"] = str; }

                    str = context.Request.Form["LanguageName"];
                    if (str != null) { item["P1998_5_67" + Lang] = str; }

                    str = context.Request.Form["LanguagePageGenerate"];
                    if (str != null) { item["P1998_5_261"] = str; }

                    str = context.Request.Form["LanguagePageTemplate"];
                    if (str != null) { item["P1998_5_262"] = str; }

                    str = context.Request.Form["LanguagePageID"];
                    if (str != null) { item["P1998_5_263"] = str; }

                    str = context.Request.Form["LanguagePageExtension"];
                    if (str != null) { item["P1998_5_264"] = str; }

                    str = context.Request.Form["Picture"];
                    // Picture and Thumbnail paths are stored as given. Delete and the upload
                    // methods later treat a path as a local file only when it starts with '/' and
                    // lies in the configured folder.
                    if (str != null) { item["P1998_5_44"] = str; }

                    str = context.Request.Form["Thumbnail"];
                    if (str != null) { item["P1998_5_45"] = str; }

                    str = context.Request.Form["Description"];
                    if (str != null) { item["P1998_5_55" + Lang] = str; }

                    str = context.Request.Form["MetaKeywords"];
                    if (str != null) { item["P1998_5_56" + Lang] = str; }

                    str = context.Request.Form["MetaDescription"];
                    if (str != null) { item["P1998_5_57" + Lang] = str; }

                    str = context.Request.Form["HitCount"];
                    // Counters and flags are passed through as text; no conversion to numbers or
                    // booleans happens in this class.
                    if (str != null) { item["P1998_5_50"] = str; }

                    str = context.Request.Form["Up"];
                    if (str != null) { item["P1998_5_53"] = str; }

                    str = context.Request.Form["Down"];
                    if (str != null) { item["P1998_5_54"] = str; }

                    str = context.Request.Form["IsRecommended"];
                    if (str != null) { item["P1998_5_61"] = str; }

                    str = context.Request.Form["IsHeld"];
                    if (str != null) { item["P1998_5_62"] = str; }

                    str = context.Request.Form["IsChecked"];
                    if (str != null) { item["P1998_5_58"] = str; }

                    str = context.Request.Form["IsDeleted"];
                    if (str != null) { item["P1998_5_59"] = str; }

                    str = context.Request.Form["TagNames"];
                    // The tag fields hold '|' separated lists that SmartUpdate reads by matching
                    // index, so the client must keep the lists aligned entry for entry.
                    if (str != null) { item["P1998_5_71" + Lang] = str; }

                    str = context.Request.Form["TagPageGenerates"];
                    if (str != null) { item["P1998_5_265"] = str; }

                    str = context.Request.Form["TagPageTemplates"];
                    if (str != null) { item["P1998_5_266"] = str; }

                    str = context.Request.Form["TagPageIDs"];
                    if (str != null) { item["P1998_5_267"] = str; }

                    str = context.Request.Form["TagPageExtensions"];
                    if (str != null) { item["P1998_5_268"] = str; }

                    str = context.Request.Form["PageGenerate"];
                    if (str != null) { item["P1998_5_248"] = str; }

                    str = context.Request.Form["PageTemplate"];
                    if (str != null) { item["P1998_5_249"] = str; }

                    str = context.Request.Form["PageID"];
                    // Whether PageID is sent decides whether Add calls SmartUpdate after
                    // inserting. Add tests for the key, not its value, so even a blank PageID
                    // triggers the refresh.
                    if (str != null) { item["P1998_5_250"] = str; }

                    str = context.Request.Form["PageExtension"];
                    if (str != null) { item["P1998_5_251"] = str; }

                    str = context.Request.Form["PageUrl"];
                    if (str != null) { item["P1998_5_252"] = str; }

                    str = context.Request.Form["CreateTime"];
                    // CreateTime is optional. Add parses it with Convert.ToDateTime, or uses the
                    // current time when it is absent or blank.
                    if (str != null) { item["P1998_5_46"] = str; }

                    result = Add(item);
                }
                else if (operation == "Modify")
                {
                    // The target record comes from the query ID. The form ID field is instead a
                    // change to the row Guid. A missing query ID converts to 0.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    // Only fields present in the form enter changes, so Modify updates just those.
                    // An empty field asks for most keys to be cleared to DBNull.
                    Dictionary<string, object> changes = new Dictionary<string, object>();

                    string str = null;
                    str = context.Request.Form["ID"];
                    if (str != null) { changes["P1998_5_37"] = str; }

                    str = context.Request.Form["Name"];
                    if (str != null) { changes["P1998_5_42" + Lang] = str; }

                    str = context.Request.Form["Style"];
                    if (str != null) { changes["P1998_5_298"] = str; }

                    str = context.Request.Form["FirstLetter"];
                    if (str != null) { changes["P1998_5_43" + Lang] = str; }

                    str = context.Request.Form["SexID"];
                    if (str != null) { changes["P1998_5_41"] = str; }

                    str = context.Request.Form["SexName"];
                    if (str != null) { changes["P1998_5_69" + Lang] = str; }

                    str = context.Request.Form["SexPageGenerate"];
                    if (str != null) { changes["P1998_5_257"] = str; }

                    str = context.Request.Form["SexPageTemplate"];
                    if (str != null) { changes["P1998_5_258"] = str; }

                    str = context.Request.Form["SexPageID"];
                    if (str != null) { changes["P1998_5_259"] = str; }

                    str = context.Request.Form["SexPageExtension"];
                    if (str != null) { changes["P1998_5_260"] = str; }

                    str = context.Request.Form["RegionID"];
                    if (str != null) { changes["P1998_5_39"] = str; }

                    str = context.Request.Form["RegionName"];
                    if (str != null) { changes["P1998_5_65" + Lang] = str; }

                    str = context.Request.Form["RegionPageGenerate"];
                    if (str != null) { changes["P1998_5_253"] = str; }

                    str = context.Request.Form["RegionPageTemplate"];
                    if (str != null) { changes["P1998_5_254"] = str; }

                    str = context.Request.Form["RegionPageID"];
                    if (str != null) { changes["P1998_5_255"] = str; }

                    str = context.Request.Form["RegionPageExtension"];
                    if (str != null) { changes["P1998_5_256"] = str; }

                    str = context.Request.Form["LanguageID"];
                    if (str != null) { changes["P1998_5_40"] = str; }

                    str = context.Request.Form["LanguageName"];
                    if (str != null) { changes["P1998_5_67" + Lang] = str; }

                    str = context.Request.Form["LanguagePageGenerate"];
                    if (str != null) { changes["P1998_5_261"] = str; }

                    str = context.Request.Form["LanguagePageTemplate"];
                    if (str != null) { changes["P1998_5_262"] = str; }

                    str = context.Request.Form["LanguagePageID"];
                    if (str != null) { changes["P1998_5_263"] = str; }

                    str = context.Request.Form["LanguagePageExtension"];
                    if (str != null) { changes["P1998_5_264"] = str; }

                    str = context.Request.Form["Picture"];
                    if (str != null) { changes["P1998_5_44"] = str; }

                    str = context.Request.Form["Thumbnail"];
                    if (str != null) { changes["P1998_5_45"] = str; }

                    str = context.Request.Form["Description"];
                    if (str != null) { changes["P1998_5_55" + Lang] = str; }

                    str = context.Request.Form["MetaKeywords"];
                    if (str != null) { changes["P1998_5_56" + Lang] = str; }

                    str = context.Request.Form["MetaDescription"];
                    if (str != null) { changes["P1998_5_57" + Lang] = str; }

                    str = context.Request.Form["HitCount"];
                    if (str != null) { changes["P1998_5_50"] = str; }

                    str = context.Request.Form["Up"];
                    if (str != null) { changes["P1998_5_53"] = str; }

                    str = context.Request.Form["Down"];
                    if (str != null) { changes["P1998_5_54"] = str; }

                    str = context.Request.Form["IsRecommended"];
                    if (str != null) { changes["P1998_5_61"] = str; }

                    str = context.Request.Form["IsHeld"];
                    if (str != null) { changes["P1998_5_62"] = str; }

                    str = context.Request.Form["IsChecked"];
                    if (str != null) { changes["P1998_5_58"] = str; }

                    str = context.Request.Form["IsDeleted"];
                    if (str != null) { changes["P1998_5_59"] = str; }

                    str = context.Request.Form["TagNames"];
                    if (str != null) { changes["P1998_5_71" + Lang] = str; }

                    str = context.Request.Form["TagPageGenerates"];
                    if (str != null) { changes["P1998_5_265"] = str; }

                    str = context.Request.Form["TagPageTemplates"];
                    if (str != null) { changes["P1998_5_266"] = str; }

                    str = context.Request.Form["TagPageIDs"];
                    if (str != null) { changes["P1998_5_267"] = str; }

                    str = context.Request.Form["TagPageExtensions"];
                    if (str != null) { changes["P1998_5_268"] = str; }

                    str = context.Request.Form["PageGenerate"];
                    if (str != null) { changes["P1998_5_248"] = str; }

                    str = context.Request.Form["PageTemplate"];
                    if (str != null) { changes["P1998_5_249"] = str; }

                    str = context.Request.Form["PageID"];
                    if (str != null) { changes["P1998_5_250"] = str; }

                    str = context.Request.Form["PageExtension"];
                    if (str != null) { changes["P1998_5_251"] = str; }

                    str = context.Request.Form["PageUrl"];
                    if (str != null) { changes["P1998_5_252"] = str; }

                    str = context.Request.Form["UpdateTime"];
                    // Modify reads UpdateTime instead of CreateTime. When it is absent the change
                    // set carries no update time, because Modify, unlike Add, does not set one
                    // itself.
                    if (str != null) { changes["P1998_5_47"] = str; }

                    // Modify normalizes changes in place and then refreshes pages; nothing is
                    // returned to the caller.
                    Modify(id, changes);
                }
                else if(operation == "Delete")
                {
                    // ID holds inner ids separated by '|', and empty pieces from doubled or
                    // trailing separators are skipped. Each id runs through Delete on its own, so
                    // its right check, file removal and page refresh happen per id. An exception
                    // stops the loop with the earlier ids already deleted.
                    string str = context.Request.QueryString["ID"];
                    
                    
                        foreach (string e in str.Split('|'))
                        {
                            if (!string.IsNullOrEmpty(e))
                            {
                                Delete(Convert.ToInt32(e));
                            }
                        }
                }
                else if (operation== "Recycle")
                {
                    // Same id-list format as Delete. Recycle and Recover only flip the deleted
                    // flag, so the row and its files stay.
                    string str = context.Request.QueryString["ID"];
                   
                        foreach (string e in str.Split('|'))
                        {
                            if (!string.IsNullOrEmpty(e))
                            {
                                Recycle(Convert.ToInt32(e));
                            }
                        }
                    
                }
                else if (operation== "Recover")
                {
                    string str = context.Request.QueryString["ID"];
                    
                        foreach (string e in str.Split('|'))
                        {
                            if (!string.IsNullOrEmpty(e))
                            {
                                Recover(Convert.ToInt32(e));
                            }
                        }
                    
                }
                else if (operation== "Check")
                {
                    // Check/UnCheck, Recommend/UnRecommend and Hold/UnHold each set one boolean
                    // field per listed id, using the same split-and-skip loop.
                    string str = context.Request.QueryString["ID"];
                    
                        foreach (string e in str.Split('|'))
                        {
                            if (!string.IsNullOrEmpty(e))
                            {
                                Check(Convert.ToInt32(e));
                            }
                        }
                    
                }
                else if (operation== "UnCheck")
                {
                    string str = context.Request.QueryString["ID"];
                    
                        foreach (string e in str.Split('|'))
                        {
                            if (!string.IsNullOrEmpty(e))
                            {
                                UnCheck(Convert.ToInt32(e));
                            }
                        }
                    
                }
                else if (operation== "Recommend")
                {
                    string str = context.Request.QueryString["ID"];
                    
                        foreach (string e in str.Split('|'))
                        {
                            if (!string.IsNullOrEmpty(e))
                            {
                                Recommend(Convert.ToInt32(e));
                            }
                        }
                    
                }
                else if (operation== "UnRecommend")
                {
                    string str = context.Request.QueryString["ID"];
                    
                        foreach (string e in str.Split('|'))
                        {
                            if (!string.IsNullOrEmpty(e))
                            {
                                UnRecommend(Convert.ToInt32(e));
                            }
                        }
                    
                }
                else if (operation== "Hold")
                {
                    string str = context.Request.QueryString["ID"];
                    
                        foreach (string e in str.Split('|'))
                        {
                            if (!string.IsNullOrEmpty(e))
                            {
                                Hold(Convert.ToInt32(e));
                            }
                        }
                    
                }
                else if (operation== "UnHold")
                {
                    string str = context.Request.QueryString["ID"];
                    
                        foreach (string e in str.Split('|'))
                        {
                            if (!string.IsNullOrEmpty(e))
                            {
                                UnHold(Convert.ToInt32(e));
                            }
                        }
                    
                }
                else if (operation== "MoveRecommend")
                {
                    // From and To are inner ids taken from the query, and each becomes 0 when
                    // absent. Only From's pages are refreshed afterwards.
                    int from = Convert.ToInt32(context.Request.QueryString["From"]);
                    int to = Convert.ToInt32(context.Request.QueryString["To"]);
                    MoveRecommend(from, to);
                }
                else if (operation== "MoveHold")
                {
                    int from = Convert.ToInt32(context.Request.QueryString["From"]);
                    int to = Convert.ToInt32(context.Request.QueryString["To"]);
                    MoveHold(from, to);
                }
                else if (operation== "List")
                {

                    string str = null;
                    int page = -1;
                    str = context.Request.QueryString["Page"];
                    if (str != null)
                    {
                        page = Convert.ToInt32(str);
                    }

                    int pageSize = -1;
                    str = context.Request.QueryString["PageSize"];
                    if (str != null)
                    {
                        pageSize = Convert.ToInt32(str);
                    }

                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];

                        result = List(page, pageSize, condition, sort);
                    
                }
                else if (operation== "IncrementHitCount")
                {
                    // The counter operations read one inner id and, unlike the flag operations,
                    // make no right check in this class.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    IncrementHitCount(id);
                }
                else if (operation== "IncrementUp")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    IncrementUp(id);
                }
                else if (operation== "IncrementDown")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    IncrementDown(id);
                }
                else if (operation== "GetHitCount")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    result = GetHitCount(id);
                }
                else if (operation== "GetUp")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    result = GetUp(id);
                }
                else if (operation== "GetDown")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    result = GetDown(id);
                }
                else if (operation== "GetInnerIDFromGuid")
                {
                    // Here the query ID is a Guid string, not an inner id; malformed text throws
                    // FormatException.
                    Guid guid = new Guid(context.Request.QueryString["ID"]);
                    result = GetInnerIDFromGuid(guid);
                }
                else if (operation== "Replace")
                {
                    // Replace takes its three arguments from the form, and null is passed on for
                    // any absent field.
                    string property = context.Request.Form["Property"];
                    string from = context.Request.Form["From"];
                    string to = context.Request.Form["To"];

                    Replace(property, from, to);
                }
                else if (operation== "CreateAllThumbnail")
                {
                    // Takes nothing from the request; it works on whatever Dal.List returns for
                    // its -1 arguments.
                    CreateAllThumbnail();
                }
                else
                {
                    throw new Exception("lang_header_param");
                }
            

            return result;
        }

        /// <summary>
        /// Entry point for file uploads. It picks UploadPicture or UploadThumbnail from the current
        /// request's Operation and forwards fieldName, the ref path and isLast unchanged. Any other
        /// Operation throws before any file work.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];

            if (operation== "UploadPicture")
            {
                UploadPicture(fieldName, ref uploadFile, isLast);
            }
            else if (operation== "UploadThumbnail")
            {
                UploadThumbnail(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        #endregion override public method

        #region private method
        /// <summary>
        /// Re-reads the stored person by inner id or Guid. It makes a page-update call for the
        /// person's own page and, unless justObject is true, for its region chain, its language and
        /// each listed tag. Every call in this document passes false for justObject. Each call
        /// passes a page's id, extension, generate and template values in that order. A last call
        /// with every argument null follows them in both branches.
        /// </summary>
        private void SmartUpdate(object id, bool justObject)
        {
            // Turns off the data layer's right check so the refresh does not depend on the
            // caller's Get rights. The flag is left false afterwards on that data object.
            Dal.CheckRight = false;
            Dictionary<string, object> person = Dal.Get(id);

            //_Person
            SmartUpdate("Person", person["P1998_5_250"], person["P1998_5_251"],
                person["P1998_5_248"], person["P1998_5_249"], justObject);

            if (!justObject)
            {
                //_Region
                if (!Convert.IsDBNull(person["P1998_5_255"]))
                {
                    // Reached only when the stored region page id is not DBNull. Add and Modify
                    // store DBNull for a blank value, so a person without a region page skips the
                    // whole region block.
                    SmartUpdate("Region", person["P1998_5_255"], person["P1998_5_256"],
                    person["P1998_5_253"], person["P1998_5_254"], false);

                    // A separate Region business object is created with right checking off and
                    // disposed by the using block once the chain has been walked.
                    using (IRegion regionObject = (IRegion)Manager.CreateObject("Region", InstanceID, Lang, false))
                    {
                        // The lookup starts from the value stored under P1998_5_255, the key that
                        // ExecuteService fills from RegionPageID.
                        Dictionary<string, object> region = regionObject.Get(person["P1998_5_255"]);

                        // Follows P1998_2_16 from record to record until it equals Guid.Empty,
                        // refreshing each record reached. The starting record's page was already
                        // refreshed from the person's own copy of its fields. A chain of three
                        // records therefore gives one call above and two inside the loop.
                        while (!Guid.Empty.Equals(region["P1998_2_16"]))
                        {
                            region = regionObject.Get(region["P1998_2_16"]);

                            // A region record keeps its page fields under its own keys, passed
                            // here in the same id, extension, generate, template order.
                            SmartUpdate("Region", region["P1998_2_290"], region["P1998_2_291"],
                                region["P1998_2_288"], region["P1998_2_289"], false);
                        }
                    }
                }
                
                //_Language
                if (!Convert.IsDBNull(person["P1998_5_263"]))
                {
                    // The language page is refreshed from the four language page fields when its
                    // id is set. No chain is followed here.
                    SmartUpdate("Language", person["P1998_5_263"], person["P1998_5_264"],
                        person["P1998_5_261"], person["P1998_5_262"], false);
                }

                //_Tag
                if (person["P1998_5_267"].ToString().Length > 0)
                {
                    // The four tag lists are parallel '|' separated strings read by one index. For
                    // example, ids "5|9" with extensions ".htm|.htm" give two calls. The other
                    // three lists need at least as many entries as ids, or indexing throws
                    // IndexOutOfRangeException. DBNull.ToString() is empty, so a cleared id list
                    // never reaches this point.
                    string[] ids = person["P1998_5_267"].ToString().Split('|');
                    string[] extensions = person["P1998_5_268"].ToString().Split('|');
                    string[] generates = person["P1998_5_265"].ToString().Split('|');
                    string[] templates = person["P1998_5_266"].ToString().Split('|');

                    for (int i = 0; i < ids.Length; i++)
                    {
                        // An empty id entry, such as one after a trailing separator, is skipped
                        // without shifting the other lists, because every list is read at the same
                        // index.
                        if (ids[i] == "") continue;

                        SmartUpdate("Tag", ids[i], extensions[i],
                            generates[i], templates[i], false);
                    }
                }
            }
            

            // Ends the sequence after every page call for this record, and is reached whatever
            // justObject is.
            SmartUpdate(null, null, null, null, null, null);
        }
        #endregion private method

        #region DB Method

        #region public method
        /// <summary>
        /// No right check: any caller, including the GetInnerIDFromGuid operation, can map a Guid
        /// to its inner id.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// Delete also calls this after its own right check. With CheckRight on, deleting therefore
        /// validates both Delete and Get for the same record.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            return Dal.Get(id);
        }

        /// <summary>
        /// Normalizes the caller's dictionary in place, writes it, refreshes pages when a PageID
        /// key was given, and returns the record Guid. The text keys are cast with (string), so
        /// their values must be strings or null. Any other type throws InvalidCastException at the
        /// cast.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            //_ID
            if (!item.ContainsKey("P1998_5_37") || (item["P1998_5_37"].ToString()==string.Empty))
            {
                // A missing or blank ID gets a new Guid, so every inserted record has one and the
                // return at the end can unbox it.
                item["P1998_5_37"] = Guid.NewGuid();
            }
            else if (!(item["P1998_5_37"] is Guid))
            {
                // Text is parsed into a Guid, and malformed text throws FormatException before
                // anything is written.
                item["P1998_5_37"] = new Guid(item["P1998_5_37"].ToString());
            }

            //_Style
            if (item.ContainsKey("P1998_5_298"))
            {
                // For each optional text key, null or empty becomes DBNull so the column is
                // cleared rather than holding an empty string. A missing key stays missing, so the
                // write carries no value for it.
                string str = (string)item["P1998_5_298"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_298"] = DBNull.Value;
                }
            }

            //_Sex
            if (item.ContainsKey("P1998_5_41"))
            {
                // Link ids accept a Guid or its text. Blank text, or the string form of
                // Guid.Empty, means no link and becomes DBNull; anything else is parsed with new
                // Guid, which throws on bad text. ToString is used, so a value that is already a
                // Guid passes too.
                string sexId = item["P1998_5_41"].ToString();
                if (sexId == string.Empty || sexId == Guid.Empty.ToString())
                {
                    item["P1998_5_41"] = DBNull.Value;
                }
                else
                {
                    item["P1998_5_41"] = new Guid(sexId);
                }
            }

            if (item.ContainsKey("P1998_5_69" + Lang))
            {
                string str = (string)item["P1998_5_69" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_69" + Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_257"))
            {
                string str = (string)item["P1998_5_257"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_257"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_258"))
            {
                string str = (string)item["P1998_5_258"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_258"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_259"))
            {
                string str = (string)item["P1998_5_259"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_259"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_260"))
            {
                string str = (string)item["P1998_5_260"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_260"] = DBNull.Value;
                }
            }

            //_Region
            if (item.ContainsKey("P1998_5_39"))
            {
                // Region link id follows the same blank-or-empty-Guid rule as the sex id.
                string regionId = item["P1998_5_39"].ToString();
                if (regionId == string.Empty || regionId == Guid.Empty.ToString())
                {
                    item["P1998_5_39"] = DBNull.Value;
                }
                else
                {
                    item["P1998_5_39"] = new Guid(regionId);
                }
            }

            if (item.ContainsKey("P1998_5_65" + Lang))
            {
                string str = (string)item["P1998_5_65" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_65" + Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_253"))
            {
                string str = (string)item["P1998_5_253"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_253"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_254"))
            {
                string str = (string)item["P1998_5_254"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_254"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_255"))
            {
                string str = (string)item["P1998_5_255"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_255"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_256"))
            {
                string str = (string)item["P1998_5_256"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_256"] = DBNull.Value;
                }
            }

            //_Language
            if (item.ContainsKey("P1998_5_40"))
            {
                // Language link id follows the same rule.
                string languageId = item["P1998_5_40"].ToString();
                if (languageId == string.Empty || languageId == Guid.Empty.ToString())
                {
                    item["P1998_5_40"] = DBNull.Value;
                }
                else
                {
                    item["P1998_5_40"] = new Guid(languageId);
                }
            }

            if (item.ContainsKey("P1998_5_67" + Lang))
            {
                string str = (string)item["P1998_5_67" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_67" + Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_261"))
            {
                string str = (string)item["P1998_5_261"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_261"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_262"))
            {
                string str = (string)item["P1998_5_262"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_262"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_263"))
            {
                string str = (string)item["P1998_5_263"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_263"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_264"))
            {
                string str = (string)item["P1998_5_264"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_264"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_55" + Lang))
            {
                string str = (string)item["P1998_5_55" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_55" + Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_56" + Lang))
            {
                string str = (string)item["P1998_5_56" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_56" + Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_57" + Lang))
            {
                string str = (string)item["P1998_5_57" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_57" + Lang] = DBNull.Value;
                }
            }

            //_Tag
            if (item.ContainsKey("P1998_5_71" + Lang))
            {
                string str = (string)item["P1998_5_71" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_71" + Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_265"))
            {
                string str = (string)item["P1998_5_265"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_265"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_266"))
            {
                string str = (string)item["P1998_5_266"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_266"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_267"))
            {
                string str = (string)item["P1998_5_267"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_267"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_268"))
            {
                string str = (string)item["P1998_5_268"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_268"] = DBNull.Value;
                }
            }

            //_Person
            if (item.ContainsKey("P1998_5_248"))
            {
                string str = (string)item["P1998_5_248"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_248"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_249"))
            {
                string str = (string)item["P1998_5_249"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_249"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_250"))
            {
                string str = (string)item["P1998_5_250"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_250"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_251"))
            {
                string str = (string)item["P1998_5_251"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_251"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_5_252"))
            {
                string str = (string)item["P1998_5_252"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1998_5_252"] = DBNull.Value;
                }
            }

            //_AdminDefines
            Dictionary<string, string> adminInfo = Manager.User;
            if (adminInfo != null)
            {
                // When Manager.User returns a dictionary, its Name and ID entries are written onto
                // the record, replacing any values the caller supplied. The ID entry must parse as
                // a Guid.
                item["P1998_5_72"] = adminInfo["Name"];
                item["P1998_5_48"] = new Guid(adminInfo["ID"]);
            }

            //_CreateTime
            if (item.ContainsKey("P1998_5_46") && item["P1998_5_46"] != null && item["P1998_5_46"].ToString() != string.Empty)
            {
                // A supplied creation time is parsed by Convert.ToDateTime, which follows the
                // current culture, so the text must match that culture's date format.
                item["P1998_5_46"] = Convert.ToDateTime(item["P1998_5_46"]);
            }
            else
            {
                // A missing, null or blank creation time becomes the current local time.
                item["P1998_5_46"] = DateTime.Now;
            }

            //_UpdateTime
            item["P1998_5_47"] = DateTime.Now;


            // Written only after every normalization and stamp above, so the data layer receives
            // Guid, DBNull and DateTime values rather than raw form text.
            Dal.Add(item);

            if (item.ContainsKey("P1998_5_250"))
            {
                // The new record is found by its Guid, since no inner id is known at this point.
                // The refresh runs whenever the PageID key exists, even with a blank value.
                SmartUpdate(item["P1998_5_37"], false);
            }

            return (Guid)item["P1998_5_37"];
        }

        /// <summary>
        /// Applies Add's normalizations to whichever keys are present, with two differences: the ID
        /// key is parsed but never generated, and the creation time is untouched. It then writes
        /// the changes and refreshes pages. The right check uses the Guid stored for id before the
        /// change.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            //check right
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            //_ID
            if (changes.ContainsKey("P1998_5_37") && (!(changes["P1998_5_37"] is Guid)))
            {
                // A new row Guid may be set through changes. Only a non-Guid value is parsed; a
                // Guid value passes unchanged.
                changes["P1998_5_37"] = new Guid(changes["P1998_5_37"].ToString());
            }

            //_Style
            if (changes.ContainsKey("P1998_5_298"))
            {
                // Each text key that is present becomes DBNull when blank, exactly as in Add.
                string str = (string)changes["P1998_5_298"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_298"] = DBNull.Value;
                }
            }

            //_Sex
            if (changes.ContainsKey("P1998_5_41"))
            {
                // Same rule as in Add: blank or empty-Guid text clears the link, other text must
                // parse.
                string sexId = changes["P1998_5_41"].ToString();
                if (sexId == string.Empty || sexId == Guid.Empty.ToString())
                {
                    changes["P1998_5_41"] = DBNull.Value;
                }
                else
                {
                    changes["P1998_5_41"] = new Guid(sexId);
                }
            }

            if (changes.ContainsKey("P1998_5_69" + Lang))
            {
                string str = (string)changes["P1998_5_69" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_69" + Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_257"))
            {
                string str = (string)changes["P1998_5_257"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_257"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_258"))
            {
                string str = (string)changes["P1998_5_258"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_258"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_259"))
            {
                string str = (string)changes["P1998_5_259"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_259"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_260"))
            {
                string str = (string)changes["P1998_5_260"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_260"] = DBNull.Value;
                }
            }

            //_Region
            if (changes.ContainsKey("P1998_5_39"))
            {
                string regionId = changes["P1998_5_39"].ToString();
                if (regionId == string.Empty || regionId == Guid.Empty.ToString())
                {
                    changes["P1998_5_39"] = DBNull.Value;
                }
                else
                {
                    changes["P1998_5_39"] = new Guid(regionId);
                }
            }

            if (changes.ContainsKey("P1998_5_65" + Lang))
            {
                string str = (string)changes["P1998_5_65" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_65" + Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_253"))
            {
                string str = (string)changes["P1998_5_253"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_253"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_254"))
            {
                string str = (string)changes["P1998_5_254"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_254"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_255"))
            {
                string str = (string)changes["P1998_5_255"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_255"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_256"))
            {
                string str = (string)changes["P1998_5_256"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_256"] = DBNull.Value;
                }
            }

            //_Language
            if (changes.ContainsKey("P1998_5_40"))
            {
                string languageId = changes["P1998_5_40"].ToString();
                if (languageId == string.Empty || languageId == Guid.Empty.ToString())
                {
                    changes["P1998_5_40"] = DBNull.Value;
                }
                else
                {
                    changes["P1998_5_40"] = new Guid(languageId);
                }
            }

            if (changes.ContainsKey("P1998_5_67" + Lang))
            {
                string str = (string)changes["P1998_5_67" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_67" + Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_261"))
            {
                string str = (string)changes["P1998_5_261"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_261"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_262"))
            {
                string str = (string)changes["P1998_5_262"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_262"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_263"))
            {
                string str = (string)changes["P1998_5_263"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_263"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_264"))
            {
                string str = (string)changes["P1998_5_264"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_264"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_55" + Lang))
            {
                string str = (string)changes["P1998_5_55" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_55" + Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_56" + Lang))
            {
                string str = (string)changes["P1998_5_56" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_56" + Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_57" + Lang))
            {
                string str = (string)changes["P1998_5_57" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_57" + Lang] = DBNull.Value;
                }
            }

            //_Tag
            if (changes.ContainsKey("P1998_5_71" + Lang))
            {
                string str = (string)changes["P1998_5_71" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_71" + Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_265"))
            {
                string str = (string)changes["P1998_5_265"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_265"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_266"))
            {
                string str = (string)changes["P1998_5_266"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_266"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_267"))
            {
                string str = (string)changes["P1998_5_267"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_267"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_268"))
            {
                string str = (string)changes["P1998_5_268"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_268"] = DBNull.Value;
                }
            }

            //_Person
            if (changes.ContainsKey("P1998_5_248"))
            {
                string str = (string)changes["P1998_5_248"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_248"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_249"))
            {
                string str = (string)changes["P1998_5_249"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_249"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_250"))
            {
                string str = (string)changes["P1998_5_250"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_250"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_251"))
            {
                string str = (string)changes["P1998_5_251"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_251"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_5_252"))
            {
                string str = (string)changes["P1998_5_252"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1998_5_252"] = DBNull.Value;
                }
            }


            // The user is written under a different pair of keys than Add uses, so the values
            // stamped at creation are not overwritten by a modify.
            Dictionary<string, string> adminInfo = Manager.User;
            if (adminInfo != null)
            {
                changes["P1998_5_73"] = adminInfo["Name"];
                changes["P1998_5_49"] = new Guid(adminInfo["ID"]);
            }


            if (changes.ContainsKey("P1998_5_47"))
            {
                // A supplied update time is converted with Convert.ToDateTime; otherwise no update
                // time is added to the changes.
                changes["P1998_5_47"] = Convert.ToDateTime(changes["P1998_5_47"]);
            }

            // SmartUpdate reads the record back after the write, so the refreshed pages see the
            // new values.
            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // The record is read before anything is removed, because the file paths here and the
            // later SmartUpdate both need it.
            Dictionary<string, object> person = Get(id);
            Dictionary<string, string> basicSettings = null;
            // A fresh InstanceConfig supplies the folder settings and is disposed at once.
            // P1998_1_13 is the folder UploadPicture saves into, and P1998_1_12 is the thumbnail
            // folder.
            using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
            {
                basicSettings = config.GetBasicSettings();
            }

            //Picture
            string uploadFile = person["P1998_5_44"].ToString();
            // The picture file is deleted only when the stored path starts with '/', lies under
            // the picture folder per IsInFolder, and exists at the mapped path. A blank value, or
            // one that does not start with '/', leaves the file system alone.
            if (uploadFile.StartsWith("/") && IsInFolder(uploadFile, basicSettings["P1998_1_13"]) && File.Exists(Manager.MapPath(uploadFile)))
            {
                File.Delete(Manager.MapPath(uploadFile));
            }

            //Thumbnail
            uploadFile = person["P1998_5_45"].ToString();
            // The thumbnail follows the same three conditions, checked against the thumbnail
            // folder.
            if (uploadFile.StartsWith("/") && IsInFolder(uploadFile, basicSettings["P1998_1_12"]) && File.Exists(Manager.MapPath(uploadFile)))
            {
                File.Delete(Manager.MapPath(uploadFile));
            }

            // Must run before Dal.Delete, because SmartUpdate reads the record with Dal.Get and
            // indexes its fields; once the row is gone there is nothing to read.
            SmartUpdate(id, false);

            Dal.Delete(id);
        }

        public void Recycle(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", guid);
            }

            // Only the deleted flag changes, so the row and its files remain and Recover can undo
            // it.
            Dictionary<string, object> changes = new Dictionary<string, object>();
            //_IsDeleted
            changes["P1998_5_59"] = true;
           

            // The pages are refreshed after the flag is written, so they reflect the new state.
            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        public void Recover(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            //_IsDeleted
            changes["P1998_5_59"] = false;

            // Recover writes the same flag back to false and refreshes the same pages.
            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        public void Check(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }

            // Each flag method writes one field through Dal.Modify and then refreshes pages. The
            // right check uses the record's own Guid and the method name as the operation.
            Dictionary<string, object> changes = new Dictionary<string, object>();
            
            //_IsChecked
            changes["P1998_5_58"] = true;

            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnCheck", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            
            //_IsChecked
            changes["P1998_5_58"] = false;

            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        public void Recommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            //_IsRecommended
            changes["P1998_5_61"] = true;

            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        public void UnRecommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnRecommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            //_IsRecommended
            changes["P1998_5_61"] = false;

            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        public void Hold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Hold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            
            //_IsHeld
            changes["P1998_5_62"] = true;

            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        public void UnHold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnHold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            
            //_IsHeld
            changes["P1998_5_62"] = false;

            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        public void MoveRecommend(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveRecommend", Guid.Empty);
            }

            // The right check uses Guid.Empty because two records are involved. After the data
            // layer call, only the from record's pages are refreshed.
            Dal.MoveRecommend(from, to);

            SmartUpdate(from, false);
        }

        public void MoveHold(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveHold", Guid.Empty);
            }

            // Same pattern as MoveRecommend, for the held ordering call.
            Dal.MoveHold(from, to);

            SmartUpdate(from, false);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            // Listing is right-checked here, but GetRecordCount below is not.
            DataTable dt = Dal.List(page, pageSize, condition, sort);
            return dt;
        }

        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }
        #endregion public method

        #region private method
        /// <summary>
        /// Supplies the abort delegate that Image.GetThumbnailImage requires; returning false never
        /// requests an abort.
        /// </summary>
        private bool ThumbnailCallback()
        {
            return false;
        }

        #endregion private method

        #region upload method
        /// <summary>
        /// Works in two passes chosen by isLast. Before the last pass it only decides where the
        /// upload goes, by rewriting uploadFile. On the last pass it treats uploadFile as the saved
        /// file: it removes a different old picture and optionally watermarks the upload and builds
        /// a thumbnail. It then stores the new paths and refreshes pages. The record id comes from
        /// the query ID.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // Checked on both passes, using the Guid of the record named by the query ID.
                ValidateRight("UploadPicture", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            Dictionary<string, string> basicSettings = null;

            // Settings come from a fresh InstanceConfig that is disposed before any file work.
            using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
            {
                basicSettings = config.GetBasicSettings();
            }

            if (!isLast)
            {
                // TrimEnd followed by '/' leaves the folder with exactly one trailing slash, so
                // "/pics" and "/pics/" both give "/pics/". MakeSureFolderExist is called on the
                // mapped folder before a path inside it is handed back.
                string savePath = basicSettings["P1998_1_13"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(savePath));

                //判断是文件名是否要重命名
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // Gives "<id>_<yyyyMMddHHmmss><extension>". For record 42 and a .jpg upload,
                    // that is /pics/42_ followed by the 14-digit timestamp and .jpg. A missing
                    // UploadFileNameBySystem converts to false.
                    uploadFile = savePath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Otherwise only the client file name is kept. GetFileName drops any directory
                    // part the client sent, so the path always stays inside the picture folder.
                    uploadFile = savePath + Path.GetFileName(uploadFile);
                }                                                 
            }
            else
            {
                // The old record is read first so its previous picture and thumbnail paths can be
                // compared and removed.
                Dictionary<string, object> oldItem = Dal.Get(id);

                //delete old Picture
                string path;
                path = oldItem["P1998_5_44"].ToString();
                // The old picture is kept when its path equals the new one ignoring case. Deleting
                // it would remove the file just uploaded under the same name.
                if (!path.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && path.StartsWith("/") && IsInFolder(path, basicSettings["P1998_1_13"]) && File.Exists(Manager.MapPath(path)))
                {
                    File.Delete(Manager.MapPath(path));
                }             

                //Modify Database
                Dictionary<string, object> newItem = new Dictionary<string, object>();
                // newItem collects the picture path and, when a thumbnail is made, its path, so
                // both are written in one Modify.
                newItem["P1998_5_44"] = uploadFile;

                
                    //handle watermark
                    string absFilePath = Manager.MapPath(uploadFile);

                // Watermarking runs before the thumbnail is made, so a thumbnail built from this
                // upload shows the watermark too.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                    {                    
                        Manager.AddWaterMark(absFilePath, Lang);
                    }

                    //handle thumbnail
                    if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
                    {
                        // Width and height come from settings P1998_1_6 and P1998_1_7.
                        // GetThumbnailImage returns exactly that size, so the picture's aspect
                        // ratio is not kept.
                        int width = Convert.ToInt32(basicSettings["P1998_1_6"]);
                        int height = Convert.ToInt32(basicSettings["P1998_1_7"]);
                        string fileName = Path.GetFileName(uploadFile);
                        // The thumbnail takes the picture's file name inside the thumbnail folder,
                        // e.g. /pics/42_x.jpg becomes <thumbnail folder>/42_x.jpg.
                        string savePath = basicSettings["P1998_1_12"].ToString().TrimEnd('/') + "/";
                        Manager.MakeSureFolderExist(Manager.MapPath(savePath));

                        //delete old Thumbnail
                        path = oldItem["P1998_5_45"].ToString();
                        // The old thumbnail is removed under the same conditions as the old
                        // picture, compared against the new thumbnail path and checked against the
                        // thumbnail folder.
                        if (!path.Equals(savePath + fileName, StringComparison.InvariantCultureIgnoreCase) && path.StartsWith("/") && IsInFolder(path, savePath) && File.Exists(Manager.MapPath(path)))
                        {
                            File.Delete(Manager.MapPath(path));
                        }

                  
                        

                        // Image.FromFile keeps the picture file open until the image is disposed
                        // two lines below.
                        System.Drawing.Image img = System.Drawing.Image.FromFile(absFilePath);
                    // The thumbnail is saved in the picture's own format, taken from RawFormat, so
                    // its extension and content match.
                    ImageFormat format = img.RawFormat;
                    // 定义缩略图的大小.
                    Image.GetThumbnailImageAbort dummyCallBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                        Image pThumb = img.GetThumbnailImage(width, height, dummyCallBack, IntPtr.Zero);

                        pThumb.Save(Manager.MapPath(savePath + fileName), format);
                        img.Dispose();
                        // Recorded only after the save call has returned.
                        newItem["P1998_5_45"] = savePath + fileName;
                    }

                    // Reached on the last pass whether or not a thumbnail was made; SmartUpdate
                    // then reads back the stored paths.
                    Dal.Modify(id, newItem);
                    SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// Same two-pass scheme as UploadPicture, for the thumbnail folder P1998_1_12. The first
        /// pass picks the path. The last pass removes a different old thumbnail, optionally
        /// watermarks the uploaded file and stores its path. No resizing happens here.
        /// </summary>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // Checked on both passes, using the Guid of the record named by the query ID.
                ValidateRight("UploadThumbnail", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            Dictionary<string, string> basicSettings = null;
            using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
            {
                basicSettings = config.GetBasicSettings();
            }

            if (!isLast)
            {
                string savePath = basicSettings["P1998_1_12"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(savePath));

                //判断是文件名是否要重命名
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // Same naming rule as for pictures, placed in the thumbnail folder.
                    uploadFile = savePath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = savePath + Path.GetFileName(uploadFile);
                }               
            }
            else
            {
                Dictionary<string, object> oldItem = Dal.Get(id);

                //delete old Thumbnail
                string path;
                path = oldItem["P1998_5_45"].ToString();
                // The old thumbnail is kept when it is the same path as the upload ignoring case,
                // so a re-upload under the same name survives.
                if (!path.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && path.StartsWith("/") && IsInFolder(path, basicSettings["P1998_1_12"]) && File.Exists(Manager.MapPath(path)))
                {
                    File.Delete(Manager.MapPath(path));
                }

                //handle watermark
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    // The watermark is applied to the uploaded thumbnail itself, before its path
                    // is stored.
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }

                //Modify Database
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1998_5_45"] = uploadFile;

                // Only the thumbnail path changes; the picture path is untouched.
                Dal.Modify(id, changes);
                SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// True when path starts with folder plus one '/', ignoring case, and contains no "..".
        /// With folder "/pics" or "/pics/": "/pics/a.jpg" passes, "/pics2/a.jpg" fails because of
        /// the added slash, and "/pics/../x" fails on the dots.
        /// </summary>
        private static bool IsInFolder(string path, string folder)
        {
            return path.StartsWith(folder.TrimEnd('/') + "/", StringComparison.InvariantCultureIgnoreCase) && !path.Contains("..");
        }
        #endregion upload method

        #region other method
        public void IncrementHitCount(int id)
        {
            // The counter methods go straight to the data layer with no right check and no page
            // refresh.
            Dal.IncrementHitCount(id);
        }

        public void IncrementUp(int id)
        {
            Dal.IncrementUp(id);
        }

        public void IncrementDown(int id)
        {
            Dal.IncrementDown(id);
        }

        public int GetHitCount(int id)
        {
            // Returns the stored count as the data layer reports it; ExecuteService passes it back
            // as the result.
            return Dal.GetHitCount(id);
        }

        public int GetUp(int id)
        {
            return Dal.GetUp(id);
        }

        public int GetDown(int id)
        {
            return Dal.GetDown(id);
        }

        public void Replace(string property, string from, string to)
        {
            if (CheckRight)
            {
                // A single Guid.Empty right check covers the whole replacement, since it is not
                // tied to one record.
                ValidateRight("Replace", Guid.Empty);
            }

            Dal.Replace(property, from, to);
        }

        /// <summary>
        /// Rebuilds a thumbnail for each listed record whose picture is a local file, after one
        /// right check with Guid.Empty. A record whose thumbnail path does not already begin with
        /// the thumbnail folder plus its id first gets a new id-and-timestamp name stored. The
        /// image is then written to that path.
        /// </summary>
        public void CreateAllThumbnail()
        {
            if (CheckRight)
            {
                ValidateRight("CreateAllThumbnail", Guid.Empty);
            }

            int width;
            int height;
            Dictionary<string, string> basicSettings = null;
            // Size and folder settings are read once, before the loop, from an InstanceConfig
            // disposed straight after.
            using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
            {
                basicSettings = config.GetBasicSettings();
                width = Convert.ToInt32(basicSettings["P1998_1_6"]);
                height = Convert.ToInt32(basicSettings["P1998_1_7"]);
            }

            
            // The folder ends in exactly one '/', and MakeSureFolderExist is called for it before
            // any thumbnail is written.
            string savePath = basicSettings["P1998_1_12"].ToString().TrimEnd('/') + "/";
            Manager.MakeSureFolderExist(Manager.MapPath(savePath));

            // One dictionary is shared across rows and cleared before each use, so each Modify
            // writes only that row's thumbnail path.
            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Called with -1 page values and no condition or sort, the same values ExecuteService
            // passes when Page and PageSize are absent.
            DataTable dt = Dal.List(-1, -1, null, null);
            foreach (DataRow row in dt.Rows)
            {
                string picturePath = row["P1998_5_44"].ToString();
                // A row is skipped when its picture path does not start with '/' or the mapped
                // file does not exist.
                if (!picturePath.StartsWith("/") || (!File.Exists(Manager.MapPath(picturePath))))
                {
                    continue;
                }

                string thumbnailPath;
                thumbnailPath = row["P1998_5_45"].ToString();
                // A thumbnail path not starting with '/' also skips the row; this includes blank
                // and DBNull, whose text is empty. This pass therefore only rebuilds thumbnails
                // that already point at local paths.
                if (!thumbnailPath.StartsWith("/"))
                {
                    continue;
                }
                else
                {
                    // P1998_5_38 is cast straight to int and used as the inner id for Dal.Modify,
                    // so the listed column must hold an int.
                    int id = (int)row["P1998_5_38"];
                    if (!thumbnailPath.StartsWith(savePath + id))
                    {
                        // For folder /thumbs/ and id 7, a stored path /other/x.jpg is replaced by
                        // /thumbs/7_ plus the timestamp plus the picture's extension. The new path
                        // is written to the record before the image is saved.
                        thumbnailPath = savePath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(picturePath);
                        changes.Clear();
                        changes["P1998_5_45"] = thumbnailPath;
                        Dal.Modify(id, changes);
                    }

                    // The picture image is disposed by the using block, so the file is released
                    // after each row.
                    using (System.Drawing.Image img = System.Drawing.Image.FromFile(Manager.MapPath(picturePath)))
                    {
                    ImageFormat format = img.RawFormat;
                    // 定义缩略图的大小.
                    Image.GetThumbnailImageAbort dummyCallBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                    // The thumbnail size is exactly the configured width and height, and the
                    // format is the picture's RawFormat.
                    using (Image pThumb = img.GetThumbnailImage(width, height, dummyCallBack, IntPtr.Zero))
                    {
                    pThumb.Save(Manager.MapPath(thumbnailPath), format);
                    }
                    img.Dispose();                    
                    }
                }
            }
        }
        #endregion other method
        #endregion DB Method

        #region private property
        /// <summary>
        /// Views the base class's DalBase as the person data interface. The cast through object
        /// compiles whatever DalBase's declared type is. An instance that lacks the interface
        /// throws InvalidCastException on each access.
        /// </summary>
        private QuanoRen.MovieModule.Dal.IPerson Dal
        {
            get
            {
                return (QuanoRen.MovieModule.Dal.IPerson)(object)DalBase;
            }
        }

        #endregion private property
    }
}
