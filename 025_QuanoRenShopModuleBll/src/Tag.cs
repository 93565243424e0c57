/*
 * Handles HTTP service calls for tags and keeps pages generated for a tag in step with its stored
 * page settings. ExecuteService maps the Operation value to Add, Modify, Delete, List, the
 * hit-count methods or a Guid-to-inner-ID lookup. The tag name is stored under a key that joins
 * the Name constant with the current Lang, so each language has its own name entry. After a write,
 * the private SmartUpdate reads the record back and passes its PageID, PageExtension, PageGenerate
 * and PageTemplate to the base class SmartUpdate, then calls it again with all nulls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.SessionState;
using QuanoRen.ShopModule.Dal;

namespace QuanoRen.ShopModule.Bll
{
    public class Tag : DbObjectBase, ITag
    {
        public Tag(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Dispatches on the case-sensitive Operation value; Add, List, GetHitCount and
        /// GetInnerIDFromGuid return a value, and the other operations return null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;

            string operation = context.Request.QueryString["Operation"];
            //创建
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                String temp = null;

                temp = context.Request.Form["Name"];
                // The name key is DataProperty.Name followed by this.Lang, so a request writes
                // only the current language's name entry.
                if (temp != null)
                    item[DataProperty.Name + this.Lang] = temp;
                temp = context.Request.Form["PageGenerate"];
                if (temp != null)
                    item[DataProperty.PageGenerate] = temp;
                temp = context.Request.Form["PageTemplate"];
                if (temp != null)
                    item[DataProperty.PageTemplate] = temp;
                temp = context.Request.Form["PageID"];
                if (temp != null)
                    item[DataProperty.PageID] = temp;
                temp = context.Request.Form["PageExtension"];
                if (temp != null)
                    item[DataProperty.PageExtension] = temp;

                returnValue = this.Add(item);
            }
            //修改
            else if (operation == "Modify")
            {
                // Integer inner ID from the query string; a missing ID gives 0 and non-numeric
                // text throws.
                Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, object> item = new Dictionary<string, object>();

                String temp = null;

                temp = context.Request.Form["Name"];
                if (temp != null)
                    item[DataProperty.Name + this.Lang] = temp;
                temp = context.Request.Form["PageGenerate"];
                if (temp != null)
                    item[DataProperty.PageGenerate] = temp;
                temp = context.Request.Form["PageTemplate"];
                if (temp != null)
                    item[DataProperty.PageTemplate] = temp;
                temp = context.Request.Form["PageID"];
                if (temp != null)
                    item[DataProperty.PageID] = temp;
                temp = context.Request.Form["PageExtension"];
                if (temp != null)
                    item[DataProperty.PageExtension] = temp;
                this.Modify(id, item);
            }
            //删除
            else if (operation == "Delete")
            {
                // ID holds inner IDs separated by '|', and empty pieces are skipped. Each ID is
                // deleted separately, so an exception leaves earlier IDs already deleted together
                // with their page refresh.
                string idString = context.Request.QueryString["ID"];
                string[] idArray = idString.Split('|');
                for (int i = 0; i < idArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(idArray[i]))
                    {
                        this.Delete(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            //列表
            else if (operation == "List")
            {
                String temp = null;

                // Page and PageSize stay -1 when not given and reach the Dal's List unchanged.
                int page = -1;

                temp = context.Request.QueryString["Page"];

                if (temp != null)
                    page = Convert.ToInt32(temp);

                int pageSize = -1;

                temp = context.Request.QueryString["PageSize"];

                if (temp != null)
                    pageSize = Convert.ToInt32(temp);

                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];

                returnValue = this.List(page, pageSize, condition, sort);
            }
            //用户自己实现的方法
            else if (operation == "IncrementHitCount")
            {
                // The hit-count operations go straight to the Dal with no right check.
                Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.IncrementHitCount(id);
            }
            else if (operation == "GetHitCount")
            {
                Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);
                returnValue = this.GetHitCount(id);
            }
            //转换ID
            else if (operation == "GetInnerIDFromGuid")
            {
                // Here ID is a Guid in text form; new Guid throws on malformed text, and the
                // matching inner ID is returned.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                returnValue = this.GetInnerIDFromGuid(id);
            }
            //参数错误
            else
            {
                throw new Exception("lang_header_param");
            }
            return returnValue;
        }

        /// <param name="id">Tag中的主键</param>
        private void SmartUpdate(object id, bool justObject)
        {
            ((IDalBase)this.Dal).CheckRight = false;
            // The Dal's own right check is turned off first. The page fields therefore come from
            // the stored record, not from the caller's dictionary, which may hold only some of
            // them.
            Dictionary<string, object> item = ((IDalBase)this.Dal).Get(id);
            // The four stored page settings, any of which may be DBNull, go to the base
            // SmartUpdate under the type name "Tag", with justObject passed through unchanged.
            base.SmartUpdate("Tag", item[DataProperty.PageID], item[DataProperty.PageExtension], item[DataProperty.PageGenerate], item[DataProperty.PageTemplate], justObject);
            //恢复
            base.SmartUpdate(null, null, null, null, null, null);
        }

        #region CRUD

        /// <summary>
        /// Translates between the Guid key and the integer inner ID with no right check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return ((IDalBase)this.Dal).GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return ((IDalBase)this.Dal).GetGuidFromInnerID(id);
        }

        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                // Rights are checked against the record's Guid, so the inner ID is translated
                // first.
                Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return ((IDalBase)this.Dal).Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // Only the 'Add' right is needed, checked against Guid.Empty because no record
                // exists yet.
                this.ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty ID gets a fresh Guid and a string ID is parsed, so SmartUpdate
            // and the caller both get the stored Guid.
            if ((!item.ContainsKey(DataProperty.ID)) || item[DataProperty.ID].ToString() == string.Empty)
            {
                item[DataProperty.ID] = Guid.NewGuid();
            }
            else
            {
                if (!(item[DataProperty.ID] is Guid))
                {
                    item[DataProperty.ID] = new Guid(item[DataProperty.ID].ToString());
                }
            }

            // The page settings are cast to string, so callers must pass strings or null; null or
            // empty becomes DBNull. The language-keyed name is not converted.
            if (item.ContainsKey(DataProperty.PageGenerate))
            {
                string temp = (string)item[DataProperty.PageGenerate];
                if (string.IsNullOrEmpty(temp))
                {
                    item[DataProperty.PageGenerate] = DBNull.Value;
                }
            }
            if (item.ContainsKey(DataProperty.PageTemplate))
            {
                string temp = (string)item[DataProperty.PageTemplate];
                if (string.IsNullOrEmpty(temp))
                {
                    item[DataProperty.PageTemplate] = DBNull.Value;
                }
            }
            if (item.ContainsKey(DataProperty.PageID))
            {
                string temp = (string)item[DataProperty.PageID];
                if (string.IsNullOrEmpty(temp))
                {
                    item[DataProperty.PageID] = DBNull.Value;
                }
            }
            if (item.ContainsKey(DataProperty.PageExtension))
            {
                string temp = (string)item[DataProperty.PageExtension];
                if (string.IsNullOrEmpty(temp))
                {
                    item[DataProperty.PageExtension] = DBNull.Value;
                }
            }

            ((IDalBase)this.Dal).Add(item);

            // Pages are refreshed only when the new tag carries a PageID key, even one now holding
            // DBNull. SmartUpdate receives the new Guid here, whereas Modify and Delete pass the
            // inner ID.
            if (item.ContainsKey(DataProperty.PageID))
            {
                this.SmartUpdate(item[DataProperty.ID], false);
            }

            return (Guid)item[DataProperty.ID];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
                // Only the 'Modify' right is checked, against the record's Guid.
                this.ValidateRight("Modify", guid);
            }
            // Same empty-to-DBNull rule as Add, applied only to keys present in changes.
            if (changes.ContainsKey(DataProperty.PageGenerate))
            {
                string temp = (string)changes[DataProperty.PageGenerate];
                if (string.IsNullOrEmpty(temp))
                {
                    changes[DataProperty.PageGenerate] = DBNull.Value;
                }
            }
            if (changes.ContainsKey(DataProperty.PageTemplate))
            {
                string temp = (string)changes[DataProperty.PageTemplate];
                if (string.IsNullOrEmpty(temp))
                {
                    changes[DataProperty.PageTemplate] = DBNull.Value;
                }
            }
            if (changes.ContainsKey(DataProperty.PageID))
            {
                string temp = (string)changes[DataProperty.PageID];
                if (string.IsNullOrEmpty(temp))
                {
                    changes[DataProperty.PageID] = DBNull.Value;
                }
            }
            if (changes.ContainsKey(DataProperty.PageExtension))
            {
                string temp = (string)changes[DataProperty.PageExtension];
                if (string.IsNullOrEmpty(temp))
                {
                    changes[DataProperty.PageExtension] = DBNull.Value;
                }
            }

            ((IDalBase)this.Dal).Modify(id, changes);

            // Pages are refreshed after every modification, whether or not a page field changed,
            // using the record as just written.
            this.SmartUpdate(id, false);
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }

            // SmartUpdate reads the tag through Get, so it must run before the Dal deletes the
            // record; it then sees the settings that are about to disappear.
            this.SmartUpdate(id, false);
            ((IDalBase)this.Dal).Delete(id);

        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                // The 'List' right is checked once against Guid.Empty, not per returned row.
                this.ValidateRight("List", Guid.Empty);
            }
            return ((IDalBase)this.Dal).List(page, pageSize, condition, sort);
        }
        /// <summary>
        /// Counts records with no right check.
        /// </summary>
        public Int32 GetRecordCount(String condition)
        {
            return ((IDalBase)this.Dal).GetRecordCount(condition);
        }
        #endregion

        /// <summary>
        /// Increments the counter for an inner ID through the Dal with no right check.
        /// </summary>
        public void IncrementHitCount(Int32 id)
        {
            this.Dal.IncrementHitCount(id);
        }

        /// <summary>
        /// Reads the counter for an inner ID with no right check.
        /// </summary>
        public Int32 GetHitCount(int id)
        {
            return this.Dal.GetHitCount(id);
        }


        /// <summary>
        /// Typed view of DalBase, used directly for the hit-count methods; the CRUD calls cast it
        /// to IDalBase.
        /// </summary>
        private QuanoRen.ShopModule.Dal.ITag Dal
        {
            get
            {
                return (QuanoRen.ShopModule.Dal.ITag)this.DalBase;
            }
        }

        /// <summary>
        /// Holds the keys used in the field dictionaries exchanged with the Dal; Name is used only
        /// as a prefix joined with the language code.
        /// </summary>
        private static class DataProperty
        {
            public const string ID = "P1896_10_243";
            public const string Name = "P1896_10_245";
            public const string PageGenerate = "P1896_10_435";
            public const string PageTemplate = "P1896_10_436";
            public const string PageID = "P1896_10_437";
            public const string PageExtension = "P1896_10_438";
        }
    }
}
