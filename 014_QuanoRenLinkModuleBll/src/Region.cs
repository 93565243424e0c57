/*
 * Handles service requests for Region records, which link to a parent record through the Guid
 * field P1884_3_65. ExecuteService maps the Operation query value to Add, Modify, Delete, Move,
 * List or GetInnerIDFromGuid, building field dictionaries from the posted form. Add and Modify
 * turn those fields into Guid or DBNull values before handing them to the data layer. Modify,
 * Delete and Move then call the private SmartUpdate, and so does Add when a PageID field is
 * present. SmartUpdate walks from the affected record up through its parents, passing each one's
 * page fields to the base class's SmartUpdate. Rights are checked through the base class only when
 * CheckRight is set.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;

namespace QuanoRen.LinkModule.Bll
{
    public class Region : QuanoRen.DbObjectBase, IRegion
    {
        public Region(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        { 
        }

        /// <summary>
        /// Returns the new record's Guid for Add, the DataTable for List, the inner ID for
        /// GetInnerIDFromGuid, and null otherwise. An unknown or missing Operation throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object retVal = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Form fields are added only when posted, so Add stores and Modify changes only
                // the fields the request sends. The Name key gets Lang appended, giving each
                // language its own key.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string variant = null;
                variant = context.Request.Form["Name"];
                if (variant != null)
                {
                    item["P1884_3_66" + Lang] = variant;
                }
                variant = context.Request.Form["ParentID"];
                if (variant != null)
                {
                    item["P1884_3_65"] = variant;
                }
                variant = context.Request.Form["PageGenerate"];
                if (variant != null)
                {
                    item["P1884_3_122"] = variant;
                }
                variant = context.Request.Form["PageTemplate"];
                if (variant != null)
                {
                    item["P1884_3_123"] = variant;
                }
                variant = context.Request.Form["PageID"];
                if (variant != null)
                {
                    item["P1884_3_124"] = variant;
                }
                variant = context.Request.Form["PageExtension"];
                if (variant != null)
                {
                    item["P1884_3_125"] = variant;
                }
                retVal = Add(item);
            }
            else if (operation == "Modify")
            {
                // A missing ID gives 0 through Convert.ToInt32, and a non-numeric one throws
                // FormatException.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string variant = null;
                variant = context.Request.Form["Name"];
                if (variant != null)
                {
                    changes["P1884_3_66" + Lang] = variant;
                }
                variant = context.Request.Form["ParentID"];
                if (variant != null)
                {
                    changes["P1884_3_65"] = variant;
                }
                variant = context.Request.Form["PageGenerate"];
                if (variant != null)
                {
                    changes["P1884_3_122"] = variant;
                }
                variant = context.Request.Form["PageTemplate"];
                if (variant != null)
                {
                    changes["P1884_3_123"] = variant;
                }
                variant = context.Request.Form["PageID"];
                if (variant != null)
                {
                    changes["P1884_3_124"] = variant;
                }
                variant = context.Request.Form["PageExtension"];
                if (variant != null)
                {
                    changes["P1884_3_125"] = variant;
                }
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (operation == "Move")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(from, to);
            }
            else if (operation == "List")
            {
                string variant = null;
                // -1 is passed to the data layer when Page or PageSize is absent.
                int page = -1;
                variant = context.Request.QueryString["Page"];
                if (variant != null)
                {
                    page = Convert.ToInt32(variant);
                }
                int pageSize = -1;
                variant = context.Request.QueryString["PageSize"];
                if (variant != null)
                {
                    pageSize = Convert.ToInt32(variant);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                retVal = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws when ID is missing or not in a Guid format.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                retVal = GetInnerIDFromGuid(guid);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return retVal;
        }

        /// <summary>
        /// Starts at the record with the given id and follows the parent field P1884_3_65 upward,
        /// passing each record's four page fields to the base SmartUpdate with false as the last
        /// argument, until a parent equal to Guid.Empty is met. The call with all nulls comes only
        /// after the whole chain. Dal.CheckRight is switched off for these reads and is not
        /// switched back here. The id may be an inner int or a Guid, since Add passes the Guid.
        /// </summary>
        private void SmartUpdate(object id)
        {
            Dal.CheckRight = false;
            Dictionary<string, object> node = Dal.Get(id);
            SmartUpdate("Region", node["P1884_3_124"], node["P1884_3_125"], node["P1884_3_122"], node["P1884_3_123"], false);
            while (!Object.Equals(node["P1884_3_65"], Guid.Empty))
            {
                node = Dal.Get((Guid)node["P1884_3_65"]);
                SmartUpdate("Region", node["P1884_3_124"], node["P1884_3_125"], node["P1884_3_122"], node["P1884_3_123"], false);
            }
            SmartUpdate(null, null, null, null, null, null);
        }

        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// When rights are checked, the inner id is first turned into the record's Guid so
        /// ValidateRight can check that specific record.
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
        /// Changes item in place before Dal.Add. The Guid field P1884_3_63 is created when missing
        /// or empty and parsed when given as text. The parent field becomes DBNull for empty or
        /// Guid.Empty text and a Guid otherwise, and empty page fields become DBNull. Returns the
        /// Guid field, which is also what SmartUpdate is given.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            if (!item.ContainsKey("P1884_3_63") || item["P1884_3_63"].ToString() == string.Empty)
            {
                item["P1884_3_63"] = Guid.NewGuid();
            }
            else if (!(item["P1884_3_63"] is Guid))
            {
                item["P1884_3_63"] = new Guid(item["P1884_3_63"].ToString());
            }
            if (item.ContainsKey("P1884_3_65"))
            {
                string parentIDField = item["P1884_3_65"].ToString();
                // A value that is neither empty nor the Guid.Empty text must parse as a Guid, or
                // the constructor throws FormatException.
                if (parentIDField == string.Empty || parentIDField == Guid.Empty.ToString())
                {
                    item["P1884_3_65"] = DBNull.Value;
                }
                else
                {
                    item["P1884_3_65"] = new Guid(parentIDField);
                }
            }
            if (item.ContainsKey("P1884_3_122"))
            {
                // The cast requires a string, so a non-string value from a caller other than
                // ExecuteService throws InvalidCastException.
                string P1884_3_122 = (string)item["P1884_3_122"];
                if (String.IsNullOrEmpty(P1884_3_122))
                {
                    item["P1884_3_122"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_3_123"))
            {
                string P1884_3_123 = (string)item["P1884_3_123"];
                if (String.IsNullOrEmpty(P1884_3_123))
                {
                    item["P1884_3_123"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_3_124"))
            {
                string P1884_3_124 = (string)item["P1884_3_124"];
                if (String.IsNullOrEmpty(P1884_3_124))
                {
                    item["P1884_3_124"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_3_125"))
            {
                string P1884_3_125 = (string)item["P1884_3_125"];
                if (String.IsNullOrEmpty(P1884_3_125))
                {
                    item["P1884_3_125"] = DBNull.Value;
                }
            }
            Dal.Add(item);
            // SmartUpdate runs only when the field filled from PageID was supplied, even if it was
            // turned into DBNull above. It is given the record's Guid rather than an inner id.
            if (item.ContainsKey("P1884_3_124"))
            {
                SmartUpdate(item["P1884_3_63"]);
            }
            return (Guid)item["P1884_3_63"];
        }

        /// <summary>
        /// Applies the same parent and page-field conversion as Add to changes in place, but leaves
        /// the Guid field alone. SmartUpdate runs after Dal.Modify so it reads the updated values,
        /// whether or not any page field changed.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            if (changes.ContainsKey("P1884_3_65"))
            {
                string parentIDField = changes["P1884_3_65"].ToString();
                if (parentIDField == string.Empty || parentIDField == Guid.Empty.ToString())
                {
                    changes["P1884_3_65"] = DBNull.Value;
                }
                else
                {
                    changes["P1884_3_65"] = new Guid(parentIDField);
                }
            }
            if (changes.ContainsKey("P1884_3_122"))
            {
                string P1884_3_122 = (string)changes["P1884_3_122"];
                if (String.IsNullOrEmpty(P1884_3_122))
                {
                    changes["P1884_3_122"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_3_123"))
            {
                string P1884_3_123 = (string)changes["P1884_3_123"];
                if (String.IsNullOrEmpty(P1884_3_123))
                {
                    changes["P1884_3_123"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_3_124"))
            {
                string P1884_3_124 = (string)changes["P1884_3_124"];
                if (String.IsNullOrEmpty(P1884_3_124))
                {
                    changes["P1884_3_124"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_3_125"))
            {
                string P1884_3_125 = (string)changes["P1884_3_125"];
                if (String.IsNullOrEmpty(P1884_3_125))
                {
                    changes["P1884_3_125"] = DBNull.Value;
                }
            }
            Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        /// <summary>
        /// SmartUpdate reads the record and its parents through Dal.Get, so it runs before
        /// Dal.Delete while the record still exists.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            SmartUpdate(id);
            Dal.Delete(id);
        }

        /// <summary>
        /// Rights are checked for Move with Guid.Empty rather than a record's Guid. SmartUpdate
        /// runs after the move, on the From record only.
        /// </summary>
        public void Move(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }
            this.Dal.Move(from, to);
            SmartUpdate(from);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Unlike List, this performs no rights check even when CheckRight is set.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Casts DalBase from the base class to this module's Region data interface, throwing
        /// InvalidCastException if it holds another type.
        /// </summary>
        private QuanoRen.LinkModule.Dal.IRegion Dal
        {
            get { return (QuanoRen.LinkModule.Dal.IRegion)DalBase; }
        }
    }
}
