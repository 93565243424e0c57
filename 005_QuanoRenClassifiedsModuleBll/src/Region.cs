/*
 * Business layer for region records. Each public operation optionally checks rights, turns request
 * values into the shapes the data layer stores, and calls Dal. Changes then refresh generated
 * pages through SmartUpdate. ExecuteService maps the Operation query value to Add, Modify, Delete,
 * Move, List or GetInnerIDFromGuid, reading form fields into a dictionary keyed by codes such as
 * P2616_2_56. Records are addressed both by an integer inner ID and by a Guid key. The parent key
 * P2616_2_56 links regions into a chain that SmartUpdate walks upward.
 */
namespace QuanoRen.ClassifiedsModule.Bll
{
    #region using
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Web;
    using QuanoRen.ClassifiedsModule.Dal;
    #endregion
    public class Region : DbObjectBase, QuanoRen.ClassifiedsModule.IRegion
    {
        #region Constructors
        public Region(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Hides the base Dal member with the region-specific interface. If DalBase holds another
        /// kind of data object, the cast throws InvalidCastException on every access.
        /// </summary>
        private new QuanoRen.ClassifiedsModule.Dal.IRegion Dal
        {
            get { return (QuanoRen.ClassifiedsModule.Dal.IRegion) base.DalBase; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Service
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override object ExecuteService(HttpContext context)
        {
            // Add sets result to the new Guid, List to a DataTable and GetInnerIDFromGuid to an
            // int. Modify, Delete and Move leave result null.
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {

                // Only form fields that are present become entries, so Add stores just what was
                // posted. Modify likewise changes only the posted fields and leaves the others as
                // stored.
                Dictionary<string, object> item = new Dictionary<string, object>();

                string tmp = null;

                tmp = context.Request.Form["ParentID"];
                if (tmp != null)
                {
                    item["P2616_2_56"] = tmp;
                }
                tmp = context.Request.Form["Name"];
                if (tmp != null)
                {
                    // The name key is P2616_2_55 with Lang appended, so names posted under
                    // different languages land under different keys. The other fields use one key
                    // for every language.
                    item["P2616_2_55" + Lang] = tmp;
                }
                tmp = context.Request.Form["PageGenerate"];
                if (tmp != null)
                {
                    item["P2616_2_57"] = tmp;
                }
                tmp = context.Request.Form["PageTemplate"];
                if (tmp != null)
                {
                    item["P2616_2_58"] = tmp;
                }
                tmp = context.Request.Form["PageID"];
                if (tmp != null)
                {
                    item["P2616_2_59"] = tmp;
                }
                tmp = context.Request.Form["PageExtension"];
                if (tmp != null)
                {
                    item["P2616_2_60"] = tmp;
                }
                tmp = context.Request.Form["PageUrl"];
                if (tmp != null)
                {
                    item["P2616_2_61"] = tmp;
                }



                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws FormatException on
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();

                string tmp = null;
                tmp = context.Request.Form["Name"];
                if (tmp != null)
                {
                    changes["P2616_2_55" + Lang] = tmp;
                }
                tmp = context.Request.Form["ParentID"];
                if (tmp != null)
                {
                    changes["P2616_2_56"] = tmp;
                }
                tmp = context.Request.Form["PageGenerate"];
                if (tmp != null)
                {
                    changes["P2616_2_57"] = tmp;
                }
                tmp = context.Request.Form["PageTemplate"];
                if (tmp != null)
                {
                    changes["P2616_2_58"] = tmp;
                }
                tmp = context.Request.Form["PageID"];
                if (tmp != null)
                {
                    changes["P2616_2_59"] = tmp;
                }
                tmp = context.Request.Form["PageExtension"];
                if (tmp != null)
                {
                    changes["P2616_2_60"] = tmp;
                }
                tmp = context.Request.Form["PageUrl"];
                if (tmp != null)
                {
                    changes["P2616_2_61"] = tmp;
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
                // Both ends are read as integers in the same way as ID, so a missing From or To
                // becomes 0.
                int fromID = Convert.ToInt32(context.Request.QueryString["From"]);
                int toID = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(fromID, toID);
            }
            else if (operation == "List")
            {
                // Page and PageSize default to -1 when absent, and that value is passed unchanged
                // to Dal.List. Condition and Sort may be null.
                string tmpPage = null;
                int page = -1;
                tmpPage = context.Request.QueryString["Page"];
                if (tmpPage != null) page = Convert.ToInt32(tmpPage);
                int pageSize = -1;
                tmpPage = context.Request.QueryString["PageSize"];
                if (tmpPage != null) pageSize = Convert.ToInt32(tmpPage);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // new Guid throws on a missing or malformed ID, so this operation has no default
                // value.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// Refreshes the page data of a region and its ancestors. It sets Dal.CheckRight to false,
        /// loads the record, and passes its P2616_2_59, P2616_2_60, P2616_2_57 and P2616_2_58
        /// values to the inherited SmartUpdate. It then follows P2616_2_56 upward until a parent
        /// value equals Guid.Empty, and ends with the all-null call. Example: if the parent's own
        /// parent value is Guid.Empty, the loop runs once, giving two record calls and then the
        /// final one.
        /// </summary>
        private void SmartUpdate(object id)
        {
            Dal.CheckRight = false;
            Dictionary<string, object> item = Dal.Get(id);
            SmartUpdate("Region", item["P2616_2_59"], item["P2616_2_60"], item["P2616_2_57"], item["P2616_2_58"], false);
            while (!Equals(item["P2616_2_56"], Guid.Empty))
            {
                item = Dal.Get((Guid)item["P2616_2_56"]);
                SmartUpdate("Region", item["P2616_2_59"], item["P2616_2_60"], item["P2616_2_57"], item["P2616_2_58"], false);
            }
            SmartUpdate(null, null, null, null, null, null);



        }

        /// <summary>
        /// InnerID的获取器
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public int GetInnerIDFromGuid(Guid guid)
        {



            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// Like GetInnerIDFromGuid, this conversion makes no rights check. Get, Modify and Delete
        /// use it to find the Guid their rights check needs.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }


        /// <summary>
        /// Region的获取器
        /// </summary>
        /// <param name="id">Region的id</param>
        /// <returns></returns>
        public Dictionary<string, object> Get(object id)
        {
            // Rights are checked against the record's Guid, which is looked up from the inner ID
            // first. The extra Dal call happens only when CheckRight is set.
            if (CheckRight)
            {
                Guid itemID = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", itemID);
            }



            return Dal.Get(id);
        }

        /// <summary>
        /// Region的增加器
        /// </summary>
        /// <param name="item">Region的属性集合</param>
        /// <returns></returns>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            #region 确保主键

            // P2616_2_53 holds the record's Guid. A missing or empty value gets a new Guid, text
            // is parsed, and an existing Guid is kept. Returning this value lets callers learn the
            // key even when it was generated here; for example, passing no P2616_2_53 returns a
            // freshly made Guid.
            if (!item.ContainsKey("P2616_2_53") || item["P2616_2_53"].ToString() == string.Empty)
            {
                item["P2616_2_53"] = Guid.NewGuid();
            }
            else if (!(item["P2616_2_53"] is Guid))
            {
                item["P2616_2_53"] = new Guid(item["P2616_2_53"].ToString());
            }

            #endregion
            #region 处理特殊数据

            // Empty text or the text of Guid.Empty means no parent and is stored as DBNull. Any
            // other text is parsed and throws FormatException if it is not a Guid.
            if (item.ContainsKey("P2616_2_56"))
            {
                string value = item["P2616_2_56"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    item["P2616_2_56"] = DBNull.Value;
                }
                else
                {
                    item["P2616_2_56"] = new Guid(value);
                }
            }

            // The four page fields are cast to string, so they must arrive as strings or the cast
            // throws. Null or empty values become DBNull, so the database gets NULL instead of
            // blank text.
            if (item.ContainsKey("P2616_2_57"))
            {
                string value = (string)item["P2616_2_57"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P2616_2_57"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_2_58"))
            {
                string value = (string)item["P2616_2_58"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P2616_2_58"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_2_59"))
            {
                string value = (string)item["P2616_2_59"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P2616_2_59"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_2_60"))
            {
                string value = (string)item["P2616_2_60"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P2616_2_60"] = DBNull.Value;
                }
            }

            #endregion



            // The page refresh runs only after the row exists and only when P2616_2_59 was
            // supplied, even if it was turned into DBNull above.
            Dal.Add(item);

            if (item.ContainsKey("P2616_2_59"))
                SmartUpdate(item["P2616_2_53"]);

            return (Guid)item["P2616_2_53"];
        }

        /// <summary>
        /// Region的修改器
        /// </summary>
        /// <param name="id">要修改的Region的id</param>
        /// <param name="changes">Region的属性修改集合</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Applies the same normalisation as Add except for the Guid key, which Modify never
            // touches.
            if (CheckRight)
            {
                Guid itemID = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", itemID);
            }

            #region 处理特殊数据

            if (changes.ContainsKey("P2616_2_56"))
            {
                string value = changes["P2616_2_56"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    changes["P2616_2_56"] = DBNull.Value;
                }
                else
                {
                    changes["P2616_2_56"] = new Guid(value);
                }
            }

            if (changes.ContainsKey("P2616_2_57"))
            {
                string value = (string)changes["P2616_2_57"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P2616_2_57"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_2_58"))
            {
                string value = (string)changes["P2616_2_58"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P2616_2_58"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_2_59"))
            {
                string value = (string)changes["P2616_2_59"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P2616_2_59"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_2_60"))
            {
                string value = (string)changes["P2616_2_60"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P2616_2_60"] = DBNull.Value;
                }
            }

            #endregion



            // The refresh runs after the change is stored, so SmartUpdate reads the updated
            // values. If the parent changed, it walks the new ancestor chain.
            Dal.Modify(id, changes);

            SmartUpdate(id);



        }

        /// <summary>
        /// Region的删除器
        /// </summary>
        /// <param name="id">要删除的Region的id</param>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid itemID = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", itemID);
            }


            // The refresh runs before the row is removed, while SmartUpdate can still load the
            // record and its ancestors through Dal.Get.
            SmartUpdate(id);

            Dal.Delete(id);
        }

        /// <summary>
        /// Region的顺序调整器
        /// </summary>
        /// <param name="from">要调整的Region的id</param>
        /// <param name="to">调整目标Region的id</param>
        public void Move(int from, int to)
        {
            // Rights are checked against Guid.Empty rather than either record. After the Dal
            // reorders, only the chain of the moved region, from, is refreshed.
            if (CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }


            Dal.Move(from, to);


            SmartUpdate(from);


        }

        /// <summary>
        /// Region的列表器
        /// </summary>
        /// <param name="page">要显示的页码</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="condition">条件</param>
        /// <param name="sort">排序</param>
        /// <returns></returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The rights check uses Guid.Empty, and paging, filter and sort values pass to the Dal
            // unchanged.
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Region的记录数计算器
        /// </summary>
        /// <param name="condition">条件</param>
        /// <returns></returns>
        public int GetRecordCount(string condition)
        {


            // Passes the condition straight to the Dal without the rights check that List makes.
            return Dal.GetRecordCount(condition);
        }

        #endregion Public Methods


    }
}
