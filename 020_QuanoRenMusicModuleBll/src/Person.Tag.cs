/*
 * Handles links between a person and a tag, as a class nested in Person. ExecuteService reads the
 * Operation query value and turns form or query fields into calls on Add, Delete or List. When
 * CheckRight is on, each of those runs ValidateRight first and then hands the work to the data
 * object behind the Dal property. Add fills in the record GUID and converts both link keys to Guid
 * before storing. Delete works either by inner integer IDs or by the person and tag GUID pair.
 * Nothing here refreshes generated pages, unlike the outer Person class and the Tag class.
 */
using System;
using System.Collections.Generic;
using QuanoRen;
using QuanoRen.MusicModule.Dal.Person;
using System.Data;
using System.Web;

namespace QuanoRen.MusicModule.Bll
{
    public partial class Person
    {
        public class Tag : DbObjectBase, QuanoRen.MusicModule.Person.ITag
        {
            public Tag(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
            {        
            }
            public override object ExecuteService(HttpContext context)
            {
                object result = null;

                // Any value other than Add, Delete or List, including a missing Operation, ends in
                // the exception at the bottom.
                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                           
				    // The form values go in as strings and Add converts them to Guid, so each must
				    // be GUID text.
				    item["P1999_19_68"] = context.Request.Form["PersonID"];
				    item["P1999_19_69"] = context.Request.Form["TagID"];

                    result = Add(item);
                }
			    else if (operation == "Delete")
			    {
				    // With ID present, each '|'-separated inner ID is deleted in turn. For
				    // example, 5|9| deletes 5 and 9 and skips the empty entry after the last '|'.
				    // An exception stops the loop with the earlier deletes already done.
				    string par = context.Request.QueryString["ID"];
                    if (par != null)
                    {
                        string[] ids = par.Split('|');

                        for(int i=0; i<ids.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(ids[i]))
                                Delete(Convert.ToInt32(ids[i]));
                        }
                    }
                    else
                    {                    
                        // Without ID, the link is found by its person and tag GUIDs, and both
                        // query values must parse as GUIDs.
                        Guid personID = new Guid(context.Request.QueryString["PersonID"]);
                        Guid tagID = new Guid(context.Request.QueryString["TagID"]);
                        Delete(personID, tagID);
                    }
			    }
                else if (operation == "List")
                {
				    string par = null;
                    // -1 stands for a Page or PageSize the request leaves out and is passed on
                    // unchanged to the data layer.
                    int page = -1;
                    par = context.Request.QueryString["Page"];
                    if (par != null)
                        page = Convert.ToInt32(par);

                    int pageSize = -1;
                    par = context.Request.QueryString["PageSize"];
                    if (par != null)
                        pageSize = Convert.ToInt32(par);

                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];

                    result = List(page, pageSize, condition, sort);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }

                return result;
            }

            #region"--- Methods ---"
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
				    // The right check needs the record GUID, so the inner ID is mapped to it
				    // first.
				    Guid guid = Dal.GetGuidFromInnerID(id);
				    ValidateRight("Get", guid);
			    }
                return Dal.Get(id);
            }

		    public Guid Add(Dictionary<string, object> item)
		    {
			    if (CheckRight)
			    {
				    ValidateRight("Add", Guid.Empty);
			    }

			    // A missing or empty record GUID is replaced by a new one, and GUID text is
			    // parsed. Either way the value ends up as a Guid, so the cast in the return holds.
			    if (!item.ContainsKey("P1999_19_66") || item["P1999_19_66"].ToString() == String.Empty)
				    item["P1999_19_66"] = Guid.NewGuid();
			    else if (!(item["P1999_19_66"] is Guid))
				    item["P1999_19_66"] = new Guid(item["P1999_19_66"].ToString());
			
			

			    // Both link keys are required: a missing key throws KeyNotFoundException before
			    // anything is stored.
			    if (!(item["P1999_19_68"] is Guid))
				    item["P1999_19_68"] = new Guid(item["P1999_19_68"].ToString());
			

			    if (!(item["P1999_19_69"] is Guid))
				    item["P1999_19_69"] = new Guid(item["P1999_19_69"].ToString());
			

			
			    Dal.Add(item);

			    return (Guid)item["P1999_19_66"];
		    }

		    public void Modify(int id, Dictionary<string, object> changes)
		    {
			    // Always throws; a link can only be added or deleted.
			    throw new NotSupportedException();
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

            public void Delete(Guid personID, Guid tagID)
            {
			    if (CheckRight)
			    {
                    // No single record GUID is known here, so the right is checked against
                    // Guid.Empty, as for Add and List.
                    ValidateRight("Delete", Guid.Empty);
			    }

                Dal.Delete(personID, tagID);            
            }        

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
            /// Unlike List, the filter methods and GetRecordCount run no right check, and
            /// ExecuteService does not reach them.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
		    {            
			    return Dal.FilterList(page, pageSize, sort);
		    }

		    public int GetFilterRecordCount()
            {
                return Dal.GetFilterRecordCount();
            }
            #endregion

            /// <summary>
            /// Typed view of the base class's DalBase; the cast throws if the base holds a data
            /// object of another type.
            /// </summary>
            private QuanoRen.MusicModule.Dal.Person.ITag Dal
            {
                get { return (QuanoRen.MusicModule.Dal.Person.ITag)DalBase; }
            }
	    }
    }
}
