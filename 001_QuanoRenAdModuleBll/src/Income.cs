/*
 * Business object for ad income records that takes both HTTP requests and direct calls and hands
 * the data work to a data-access object. ExecuteService reads the Operation query value and passes
 * List requests to HandleCommonList or calls Delete. Add, Delete and List each run a right check
 * first when CheckRight is set, then call the Dal property, which casts the inherited DalBase to
 * the Ad module's data interface.
 */
using System;
using System.Collections.Generic;
using QuanoRen;
using System.Web;
using System.Data;

namespace QuanoRen.AdModule.Bll
{
    /// <summary>
    /// 广告收入（由 CPC、CPT 结算产生）
    /// </summary>
    public class Income : DbObjectBase, IIncome
    {
        public Income(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// 提供统一的Http接口：List（Page、PageSize、Condition、Sort）、Delete（ID）
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object res = null;
            // Only the exact, case-sensitive values "List" and "Delete" are accepted; any other
            // value, including a missing Operation, throws.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "List")
            {
                res = HandleCommonList(context);
            }
            else if (operation == "Delete")
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws on non-numeric text; res
                // stays null, so a Delete request answers with null.
                this.Delete(Convert.ToInt32(context.Request.QueryString["ID"]));
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return res;
        }

        /// <summary>
        /// 添加一条结算收入
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // The new GUID is written into the caller's dictionary and replaces any value already
            // under that key, so the GUID returned is the one passed to the data layer.
            item["P1651_7_70"] = Guid.NewGuid();
            this.Dal.Add(item);
            return (Guid)item["P1651_7_70"];
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                // The inner id is turned into the record's GUID so the check can target that
                // record; Add and List pass Guid.Empty instead.
                ValidateRight("Delete", this.Dal.GetGuidFromInnerID(id));
            }

            this.Dal.Delete(id);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Hides the inherited Dal with the module's typed data interface; the cast throws if
        /// DalBase holds another type.
        /// </summary>
        private new QuanoRen.AdModule.Dal.IIncome Dal
        {
            get
            {
                return (QuanoRen.AdModule.Dal.IIncome)DalBase;
            }
        }
    }
}
