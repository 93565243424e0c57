/*
 * Exposes two nested record kinds under Type, ParameterGroup and the Parameter class nested inside
 * it, as HTTP-driven services over data-access objects. Each class's ExecuteService maps the
 * Operation query value to Add, Modify, Delete, Move or List, building a dictionary from form
 * fields or reading integer query values. When CheckRight is set, each public method calls
 * ValidateRight first and then forwards to its own Dal property. Both Add methods fill in a Guid
 * for the new record and convert the TypeID or GroupID form value from text to Guid before
 * storing. Names are written under a key that ends with the instance's Lang value.
 */
using System;
using System.Collections.Generic;
using QuanoRen;
using QuanoRen.ShopModule.Bll;
using System.Data;
using System.Web;

namespace QuanoRen.ShopModule.Bll
{
    public partial class Type
    {
        public class ParameterGroup : DbObjectBase, QuanoRen.ShopModule.Type.IParameterGroup
        {
            public ParameterGroup(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) {}

            /// <summary>
            /// Add returns the Guid produced by Add and List returns the DataTable. Modify, Delete
            /// and Move return null, and an Operation that is missing or unknown throws an
            /// Exception.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object returnValue = null;

                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string valueString = null;
                    // TypeID is copied without a null check. Add later calls ToString on this
                    // value, so a request without TypeID throws a NullReferenceException there.
                    item["P1896_31_145"] = context.Request.Form["TypeID"];
                    
                    valueString = context.Request.Form["Name"];
                    if (valueString != null)
                        item["P1896_31_146" + Lang] = valueString;
                    
                    returnValue = Add(item);
                }
                else if (operation == "Modify")
                {
                    // Only Name is editable through this branch. If Name is absent, the changes
                    // dictionary is empty but Modify is still called.
                    int iD = Convert.ToInt32(context.Request.QueryString["ID"]);

                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string valueString = null;
                    
                    valueString = context.Request.Form["Name"];
                    if (valueString != null)
                        item["P1896_31_146" + Lang] = valueString;
                    
                    Modify(iD, item);
                }
                else if (operation == "Delete")
                {
                    int iD = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Delete(iD);
                }
                else if (operation == "Move")
                {
                    // Convert.ToInt32 gives 0 for an absent From or To, and both values are passed
                    // on to Dal.Move without further checks.
                    int from = Convert.ToInt32(context.Request.QueryString["From"]);
                    int to = Convert.ToInt32(context.Request.QueryString["To"]);
                    Move(from, to);
                }
                else if (operation == "List")
                {
                    string stringValue = null;
                    
                    // When Page or PageSize is absent, -1 is forwarded to List unchanged.
                    // Condition and Sort go on as raw strings, or null when absent.
                    int page = -1;
                    stringValue = context.Request.QueryString["Page"];
                    if (stringValue != null)
                        page = Convert.ToInt32(stringValue);
                    
                    int pageSize = -1;
                    stringValue = context.Request.QueryString["PageSize"];
                    if (stringValue != null)
                        pageSize = Convert.ToInt32(stringValue);
                    
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];

                    returnValue = List(page, pageSize, condition, sort);
                }
                else throw new Exception("lang_header_param");
                return returnValue;
            }

            #region IParameterGroup Members
			public int GetInnerIDFromGuid(Guid guid)
			{
				return Dal.GetInnerIDFromGuid(guid);
			}

			public Guid GetGuidFromInnerID(object id)
			{
				return Dal.GetGuidFromInnerID(id);
			}

			/// <summary>
			/// With rights checks on, the id is first turned into its Guid so ValidateRight can be
			/// given the specific record. The record is read only after that call returns.
			/// </summary>
			public Dictionary<string, object> Get(object id)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Get" , guid);
                }
                return Dal.Get(id);
            }

            /// <summary>
            /// Requires item to contain P1896_31_145, because indexing a missing key throws
            /// KeyNotFoundException. P1896_31_143 gets a fresh Guid when absent or empty and is
            /// parsed when given as text. The P1896_31_145 value is parsed the same way unless it
            /// is already a Guid. Both changes are made in the caller's dictionary before Dal.Add.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add" , Guid.Empty);
                }

                if (!item.ContainsKey("P1896_31_143") || item["P1896_31_143"].ToString() == string.Empty)
                    item["P1896_31_143"] = Guid.NewGuid();
                else if (!(item["P1896_31_143"] is Guid))
                    item["P1896_31_143"] = new Guid(item["P1896_31_143"].ToString());
                if (!(item["P1896_31_145"] is Guid))
                    item["P1896_31_145"] = new Guid(item["P1896_31_145"].ToString());
                Dal.Add(item);
                Guid newgeneratedGuid = (Guid)item["P1896_31_143"];
                return newgeneratedGuid;
            }

            public void Modify(int id, Dictionary<string, object> changes)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Modify" , guid);
                }

                Dal.Modify(id, changes);
            }

            public void Delete(int id)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete" , guid);
                }

                Dal.Delete(id);
            }

            /// <summary>
            /// ValidateRight gets Guid.Empty here, as for Add and List, because no record Guid is
            /// looked up from from or to.
            /// </summary>
            public void Move(int from, int to)
            {
                if (CheckRight)
                {
                    ValidateRight("Move", Guid.Empty);
                }

                Dal.Move(from, to);
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (CheckRight)
                {
                    ValidateRight("List" , Guid.Empty);
                }

                return Dal.List(page, pageSize, condition, sort);
            }

			/// <summary>
			/// The count goes straight to the Dal with no ValidateRight call, as do the two ID
			/// conversion methods above.
			/// </summary>
			public int GetRecordCount(string condition)
			{
				return Dal.GetRecordCount(condition);
			}
			#endregion

            /// <summary>
            /// Casts the inherited DalBase to the group data interface on every access.
            /// </summary>
            private QuanoRen.ShopModule.Dal.Type.IParameterGroup Dal { get { return (QuanoRen.ShopModule.Dal.Type.IParameterGroup) DalBase; } }

            /// <summary>
            /// Parameter follows the same request-to-method mapping as ParameterGroup. It keeps its
            /// own Guid under P1896_32_149 and the GroupID form value under P1896_32_151.
            /// </summary>
            public class Parameter : DbObjectBase, QuanoRen.ShopModule.Type.ParameterGroup.IParameter
            {
                public Parameter(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) {}

                public override object ExecuteService(HttpContext context)
                {
                    object returnValue = null;

                    string operation = context.Request.QueryString["Operation"];
                    if (operation == "Add")
                    {
                        Dictionary<string, object> item = new Dictionary<string, object>();
                        string valueString = null;
                        // GroupID goes in unchecked. Add parses it with new Guid, so text that is
                        // not a Guid throws FormatException there.
                        item["P1896_32_151"] = context.Request.Form["GroupID"];
                        
                        valueString = context.Request.Form["Name"];
                        if (valueString != null)
                            item["P1896_32_152" + Lang] = valueString;
                        
                        returnValue = Add(item);
                    }
                    else if (operation == "Modify")
                    {
                        int iD = Convert.ToInt32(context.Request.QueryString["ID"]);

                        Dictionary<string, object> item = new Dictionary<string, object>();
                        string valueString = null;
                        
                        valueString = context.Request.Form["Name"];
                        if (valueString != null)
                            item["P1896_32_152" + Lang] = valueString;
                        
                        Modify(iD, item);
                    }
                    else if (operation == "Delete")
                    {
                        int iD = Convert.ToInt32(context.Request.QueryString["ID"]);
                        Delete(iD);
                    }
                    else if (operation == "Move")
                    {
                        // An absent From or To becomes 0, and non-numeric text throws
                        // FormatException before Move is reached.
                        int from = Convert.ToInt32(context.Request.QueryString["From"]);
                        int to = Convert.ToInt32(context.Request.QueryString["To"]);
                        Move(from, to);
                    }
                    else if (operation == "List")
                    {
                        string stringValue = null;
                        
                        int page = -1;
                        stringValue = context.Request.QueryString["Page"];
                        if (stringValue != null)
                            page = Convert.ToInt32(stringValue);
                        
                        int pageSize = -1;
                        stringValue = context.Request.QueryString["PageSize"];
                        if (stringValue != null)
                            pageSize = Convert.ToInt32(stringValue);
                        
                        string condition = context.Request.QueryString["Condition"];
                        string sort = context.Request.QueryString["Sort"];

                        returnValue = List(page, pageSize, condition, sort);
                    }
                    else throw new Exception("lang_header_param");
                    return returnValue;
                }

                #region IParameter Members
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
                        Guid guid = Dal.GetGuidFromInnerID(id);
                        ValidateRight("Get" , guid);
                    }
                    return Dal.Get(id);
                }

                /// <summary>
                /// Uses the same normalisation as the group's Add, applied to P1896_32_149 for the
                /// new Guid and to P1896_32_151 for GroupID. The Guid returned is the one left
                /// under P1896_32_149, whether generated here or supplied by the caller.
                /// </summary>
                public Guid Add(Dictionary<string, object> item)
                {
                    if (CheckRight)
                    {
                        ValidateRight("Add" , Guid.Empty);
                    }

                    if (!item.ContainsKey("P1896_32_149") || item["P1896_32_149"].ToString() == string.Empty)
                        item["P1896_32_149"] = Guid.NewGuid();
                    else if (!(item["P1896_32_149"] is Guid))
                        item["P1896_32_149"] = new Guid(item["P1896_32_149"].ToString());
                    if (!(item["P1896_32_151"] is Guid))
                        item["P1896_32_151"] = new Guid(item["P1896_32_151"].ToString());
                    Dal.Add(item);
                    Guid newgeneratedGuid = (Guid)item["P1896_32_149"];
                    return newgeneratedGuid;
                }

                /// <summary>
                /// changes goes to the Dal as given, with no Guid conversion applied, unlike Add.
                /// </summary>
                public void Modify(int id, Dictionary<string, object> changes)
                {
                    if (CheckRight)
                    {
                        Guid guid = Dal.GetGuidFromInnerID(id);
                        ValidateRight("Modify" , guid);
                    }

                    Dal.Modify(id, changes);
                }

                /// <summary>
                /// The int id is looked up as a Guid only for the rights check. With CheckRight
                /// off, that lookup is skipped entirely.
                /// </summary>
                public void Delete(int id)
                {
                    if (CheckRight)
                    {
                        Guid guid = Dal.GetGuidFromInnerID(id);
                        ValidateRight("Delete" , guid);
                    }

                    Dal.Delete(id);
                }

                public void Move(int from, int to)
                {
                    if (CheckRight)
                    {
                        ValidateRight("Move", Guid.Empty);
                    }

                    Dal.Move(from, to);
                }

                public DataTable List(int page, int pageSize, string condition, string sort)
                {
                    if (CheckRight)
                    {
                        ValidateRight("List" , Guid.Empty);
                    }

                    return Dal.List(page, pageSize, condition, sort);
                }

				public int GetRecordCount(string condition)
				{
					return Dal.GetRecordCount(condition);
				}
				#endregion

                /// <summary>
                /// Casts DalBase to the parameter data interface. This is distinct from the
                /// enclosing ParameterGroup's Dal property.
                /// </summary>
                private QuanoRen.ShopModule.Dal.Type.ParameterGroup.IParameter Dal { get { return (QuanoRen.ShopModule.Dal.Type.ParameterGroup.IParameter) DalBase; } }
            }
        }
    }
}
