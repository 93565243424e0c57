/*
 * Manages specs and their options, each exposed over HTTP and through typed methods that check
 * rights before calling a data-access object. For both Spec and the nested Option, ExecuteService
 * reads the "Operation" query value and copies form fields into dictionaries. It then calls Add,
 * Modify, Delete or List. The name fields are stored under a key built from a fixed prefix plus
 * the inherited Lang value, so each language has its own column key. Add gives the record a Guid
 * before storing it, and Option's Add also needs the parent SpecID as a Guid. Each class reaches
 * storage through a Dal property that narrows the inherited DalBase to its own data interface.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QuanoRen.ShopModule.Dal;
using System.Web;

namespace QuanoRen.ShopModule.Bll
{
    /// <summary>
    /// Public methods validate rights only when CheckRight is true, then forward to Dal.
    /// </summary>
    public class Spec : DbObjectBase, ISpec
    {
        public Spec(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }
        /// <summary>
        /// Handles Add, Modify, Delete, List and GetInnerIDFromGuid. Add returns a Guid, List a
        /// DataTable, GetInnerIDFromGuid an int, and the rest return null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;
            string methodName = context.Request.QueryString["Operation"];
            if (methodName == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                string val = null;
                val = context.Request.Form["Name"];
                if (val != null)
                {
                    // The key carries the current language as a suffix. With Lang "en" the name
                    // goes under "P1896_25_398en". If Name is absent, the item is sent to Add with
                    // no name key at all.
                    item["P1896_25_398" + Lang] = val;
                }
                returnValue = Add(item);
            }
            else if (methodName == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();

                string val = null;
                val = context.Request.Form["Name"];
                // Only a Name that is present is written, so Modify can be sent an empty changes
                // dictionary.
                if (val != null)
                {
                    changes["P1896_25_398" + Lang] = val;
                }
                Modify(id, changes);
            }
            else if (methodName == "Delete")
            {
                string id = context.Request.QueryString["ID"];
                // Several ids may be joined by '|'. "5||9" yields "5", "" and "9", so records 5
                // and 9 are deleted and the empty piece is skipped.
                string[] ids = id.Split(new char[] { '|' });
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (methodName == "List")
            {
                string res = null;
                // An absent Page or PageSize is passed to List as -1.
                int page = -1;
                res = context.Request.QueryString["Page"];
                if (res != null)
                {
                    page = Convert.ToInt32(res);
                }
                int pageSize = -1;
                res = context.Request.QueryString["PageSize"];
                if (res != null)
                {
                    pageSize = Convert.ToInt32(res);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                returnValue = List(page, pageSize, condition, sort);

            }
            else if (methodName == "GetInnerIDFromGuid")
            {
                // The ID here must be Guid text; new Guid throws FormatException otherwise. The
                // result is the matching integer id from Dal.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                returnValue = GetInnerIDFromGuid(guid);
            }
            else
            {
                // An unrecognised or missing Operation throws with this message.
                throw new Exception("lang_header_param");
            }
            return returnValue;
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
                // Get, Modify and Delete turn the integer id into the record's Guid so the right
                // check is made against that record.
                Guid groupId = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", groupId);
            }
            return Dal.Get(id);
        }
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            // A caller-supplied P1896_25_396 is kept, converted from its string form when it is
            // not already a Guid. A missing or empty value gets a new Guid, so the returned cast
            // always succeeds.
            if (!item.ContainsKey("P1896_25_396") || item["P1896_25_396"].ToString() == String.Empty)
            {
                item["P1896_25_396"] = Guid.NewGuid();
            }
            else if (!(item["P1896_25_396"] is Guid))
            {
                item["P1896_25_396"] = new Guid(item["P1896_25_396"].ToString());
            }
            // Unlike Feedback, no user or timestamp fields are added here; only the Guid is filled
            // in.
            Dal.Add(item);
            return (Guid)item["P1896_25_396"];
        }
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid groupId = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", groupId);
            }
            Dal.Modify(id, changes);

        }
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid groupId = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", groupId);
            }
            Dal.Delete(id);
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
        /// Casting DalBase throws InvalidCastException if it does not implement the spec data
        /// interface.
        /// </summary>
        QuanoRen.ShopModule.Dal.ISpec Dal
        {
            get { return (QuanoRen.ShopModule.Dal.ISpec)DalBase; }
        }

        /// <summary>
        /// Nested class for a spec's options, with the same rights-then-Dal pattern. It is its own
        /// DbObjectBase with separate constructor arguments and its own Dal.
        /// </summary>
        public class Option : DbObjectBase, QuanoRen.ShopModule.Spec.IOption
        {
            public Option(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {

            }
            public override object ExecuteService(HttpContext context)
            {
                object returnValue = null;
                string methodName = context.Request.QueryString["Operation"];
                if (methodName == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // The SpecID form string links the option to its parent spec and is turned
                    // into a Guid by Add.
                    item["P1896_26_393"] = context.Request.Form["SpecID"];

                    string val = null;
                    val = context.Request.Form["Name"];
                    if (val != null)
                    {
                        // The option name is keyed by the prefix plus Lang, just as the spec name
                        // is.
                        item["P1896_26_394" + Lang] = val;
                    }
                    returnValue = Add(item);
                }
                else if (methodName == "Modify")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Dictionary<string, object> changes = new Dictionary<string, object>();

                    string val = null;
                    val = context.Request.Form["Name"];
                    if (val != null)
                    {
                        changes["P1896_26_394" + Lang] = val;
                    }
                    Modify(id, changes);
                }
                else if (methodName == "Delete")
                {
                    // Unlike Spec.Delete, this takes a single integer ID with no '|' splitting, so
                    // "3|7" makes Convert.ToInt32 throw FormatException.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Delete(id);
                }
                else if (methodName == "List")
                {
                    string res = null;
                    // A missing paging value is sent to List as -1.
                    int page = -1;
                    res = context.Request.QueryString["Page"];
                    if (res != null)
                    {
                        page = Convert.ToInt32(res);
                    }
                    int pageSize = -1;
                    res = context.Request.QueryString["PageSize"];
                    if (res != null)
                    {
                        pageSize = Convert.ToInt32(res);
                    }
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    returnValue = List(page, pageSize, condition, sort);

                }
                else
                {
                    // Any other Operation throws, including GetInnerIDFromGuid, which this class
                    // does not route.
                    throw new Exception("lang_header_param");
                }
                return returnValue;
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
                    // The option's Guid is looked up from its integer id before the right check.
                    Guid groupId = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Get", groupId);
                }
                return Dal.Get(id);
            }
            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }
                // A missing or empty P1896_26_391 gets a new Guid, and a string value is parsed
                // into one.
                if (!item.ContainsKey("P1896_26_391") || item["P1896_26_391"].ToString() == String.Empty)
                {
                    item["P1896_26_391"] = Guid.NewGuid();
                }
                else if (!(item["P1896_26_391"] is Guid))
                {
                    item["P1896_26_391"] = new Guid(item["P1896_26_391"].ToString());
                }
                // P1896_26_393 must be in the item. Its string is parsed into a Guid, so a missing
                // key throws KeyNotFoundException and malformed text throws FormatException.
                if (!(item["P1896_26_393"] is Guid))
                {
                    item["P1896_26_393"] = new Guid(item["P1896_26_393"].ToString());
                }
                Dal.Add(item);
                return (Guid)item["P1896_26_391"];
            }
            public void Modify(int id, Dictionary<string, object> changes)
            {
                if (CheckRight)
                {
                    Guid groupId = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Modify", groupId);
                }
                Dal.Modify(id, changes);

            }
            public void Delete(int id)
            {
                if (CheckRight)
                {
                    Guid groupId = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", groupId);
                }
                Dal.Delete(id);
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
            /// The cast targets the option data interface, which differs from the one used by the
            /// enclosing Spec.
            /// </summary>
            QuanoRen.ShopModule.Dal.Spec.IOption Dal
            {
                get { return (QuanoRen.ShopModule.Dal.Spec.IOption)DalBase; }
            }

        }
    }
}
