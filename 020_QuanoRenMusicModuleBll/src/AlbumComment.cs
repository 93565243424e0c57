using System;
using System.Data;
using System.Web;
using System.Collections.Generic;

using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.Bll
{
    /// <summary>
    /// Business layer for album comments. It maps request fields to P1999_21_* columns, converts
    /// values to the types the data layer expects, and enforces rights when CheckRight is set.
    /// </summary>
    public class AlbumComment : DbObjectBase, IAlbumComment
    {
        public AlbumComment(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        { }

        /// <summary>
        /// Dispatches on the Operation query value. Add returns the new Guid and List returns a
        /// DataTable; every other operation returns null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object res = null;

            string op = context.Request.QueryString["Operation"];

            if (op == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string tmpValue;

                // Always set, even when null. Add then calls ToString on it, so a missing or
                // non-Guid AlbumID makes Add throw before anything is written.
                item["P1999_21_306"] = context.Request.Form["AlbumID"];

                tmpValue = context.Request.Form["ToID"];
                if (tmpValue != null)
                    item["P1999_21_307"] = tmpValue;

                tmpValue = context.Request.Form["Content"];
                if (tmpValue != null)
                    item["P1999_21_308"] = tmpValue;

                tmpValue = context.Request.Form["IsChecked"];
                if (tmpValue != null)
                {
                    // Only a value that would mark the comment as checked needs the "Check" right;
                    // "", "0" and "false" in any case are stored without it. Guid.Empty is passed
                    // because the record does not exist yet.
                    if (this.CheckRight && tmpValue != "" && tmpValue != "0" && !tmpValue.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase))
                        this.ValidateRight("Check", Guid.Empty);
                    item["P1999_21_315"] = tmpValue;
                }

                tmpValue = context.Request.Form["Creator"];
                if (tmpValue != null)
                    item["P1999_21_309"] = tmpValue;

                tmpValue = context.Request.Form["CreatorID"];
                if (tmpValue != null)
                    item["P1999_21_310"] = tmpValue;

                // A logged-in user always overrides any Creator and CreatorID that were posted;
                // the posted values are kept only when Manager.User is null.
                Dictionary<string, string> user = this.Manager.User;
                if (user != null)
                {
                    item["P1999_21_309"] = user["Name"];
                    item["P1999_21_310"] = user["ID"];
                }

                res = this.Add(item);
            }
            else if (op == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 rather than throwing.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string tmpValue;

                tmpValue = context.Request.Form["ToID"];
                if (tmpValue != null)
                    changes["P1999_21_307"] = tmpValue;

                tmpValue = context.Request.Form["Content"];
                if (tmpValue != null)
                    changes["P1999_21_308"] = tmpValue;

                tmpValue = context.Request.Form["IsChecked"];
                if (tmpValue != null)
                {
                    // Same rule as in Add, but checked against the existing record's guid. Modify
                    // then runs its own "Modify" right check as well.
                    if (this.CheckRight && tmpValue != "" && tmpValue != "0" && !tmpValue.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase))
                        this.ValidateRight("Check", this.Dal.GetGuidFromInnerID(id));
                    changes["P1999_21_315"] = tmpValue;
                }

                tmpValue = context.Request.Form["UpdateTime"];
                if (tmpValue != null)
                    changes["P1999_21_314"] = tmpValue;

                this.Modify(id, changes);
            }
            else if (op == "Delete")
            {
                // IDs are separated by '|', for example "3|7|" acts on 3 and 7, and empty segments
                // are skipped. A missing ID parameter makes Split throw. Each ID is handled in its
                // own call, so a failure part way leaves the earlier ones applied.
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (string.IsNullOrEmpty(ids[i]))
                        continue;

                    this.Delete(Convert.ToInt32(ids[i]));
                }
            }
            else if (op == "Check")
            {
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (string.IsNullOrEmpty(ids[i]))
                        continue;

                    this.Check(Convert.ToInt32(ids[i]));
                }
            }
            else if (op == "UnCheck")
            {
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (string.IsNullOrEmpty(ids[i]))
                        continue;

                    this.UnCheck(Convert.ToInt32(ids[i]));
                }
            }
            else if (op == "List")
            {
                string tmpquery = null;
                // -1 means the parameter was not sent and is passed to the data layer unchanged.
                int page = -1;
                tmpquery = context.Request.QueryString["Page"];
                if (tmpquery != null)
                    page = Convert.ToInt32(tmpquery);
                int pageSize = -1;
                tmpquery = context.Request.QueryString["PageSize"];
                if (tmpquery != null)
                    pageSize = Convert.ToInt32(tmpquery);

                string condition = context.Request.QueryString["Condition"];
                string sortfield = context.Request.QueryString["Sort"];

                res = this.List(page, pageSize, condition, sortfield);
            }
            else
                throw new Exception("lang_header_param");

            return res;
        }

        #region Methods

        /// <summary>
        ///   <para>Retrieve the inner id according to the given guid.</para>
        /// </summary>
        /// <param name="guid">
        ///   <para>the guid of target object</para>
        /// </param>
        /// <returns>
        ///   <para>the internal id</para>
        /// </returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        ///   <para>Retrieve the guid according to the given internal id.</para>
        /// </summary>
        /// <param name="id">
        ///   <para>the internal id of target object</para>
        /// </param>
        /// <returns>
        ///   <para>the guid</para>
        /// </returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        ///   <para>Get an album comment.</para>
        /// </summary>
        /// <param name="id">
        ///   <para>The ID of the album comment to be get, it is the ID in database.</para>
        /// </param>
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                // Rights are checked per record, so the guid lookup has to run before validation.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }

        /// <summary>
        ///   <para>Add a album comment to target album.</para>
        /// </summary>
        /// <param name="item">
        ///   <para>The info of the album comment to be added, it should contain the information about the target album,
        ///   for there is a foreign key constrain between album comment and album.</para>
        /// </param>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
                this.ValidateRight("Add", Guid.Empty);

            // Add inner required fields.
            if (!item.ContainsKey("P1999_21_304") || item["P1999_21_304"].ToString() == string.Empty)
                item["P1999_21_304"] = Guid.NewGuid();

            else if (!(item["P1999_21_304"] is Guid))
                item["P1999_21_304"] = new Guid(item["P1999_21_304"].ToString());

            // Tricks for forign key
            if (!(item["P1999_21_306"] is Guid))
                item["P1999_21_306"] = new Guid(item["P1999_21_306"].ToString());

            if (item.ContainsKey("P1999_21_307"))
            {
                string strTargetId = item["P1999_21_307"].ToString();
                // A blank ToID or the text of Guid.Empty is stored as DBNull, so the comment has
                // no target; any other text must parse as a Guid or this throws.
                if (strTargetId == string.Empty || strTargetId == Guid.Empty.ToString())
                    item["P1999_21_307"] = DBNull.Value;
                else
                    item["P1999_21_307"] = new Guid(strTargetId);
            }

            // Tricks for creator guid
            if (item.ContainsKey("P1999_21_310"))
                item["P1999_21_310"] = new Guid(item["P1999_21_310"].ToString());

            // Creation and update times default to local DateTime.Now when not supplied; supplied
            // values must convert to DateTime.
            if (item.ContainsKey("P1999_21_311"))
                item["P1999_21_311"] = Convert.ToDateTime(item["P1999_21_311"]);
            else
                item["P1999_21_311"] = DateTime.Now;

            if (item.ContainsKey("P1999_21_314"))
                item["P1999_21_314"] = Convert.ToDateTime(item["P1999_21_314"]);
            else
                item["P1999_21_314"] = DateTime.Now;

            this.Dal.Add(item);
            // This is the guid that was stored, either the one supplied or the one generated
            // above.
            return (Guid)item["P1999_21_304"];
        }

        /// <summary>
        ///   <para>Modify a album comment.</para>
        /// </summary>
        /// <param name="id">
        ///   <para>The ID of the album comment to be modified, it is the ID in database.</para>
        /// </param>
        /// <param name="changes">
        ///   <para>The changes of the album comment to be modified, it could only include fields that
        ///   need to be modified.</para>
        /// </param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            // Tricks for forign key
            if (changes.ContainsKey("P1999_21_307"))
            {
                string strTargetId = changes["P1999_21_307"].ToString();
                if (strTargetId == string.Empty || strTargetId == Guid.Empty.ToString())
                    changes["P1999_21_307"] = DBNull.Value;
                else
                    changes["P1999_21_307"] = new Guid(strTargetId);
            }

            // Record comment's updater
            Dictionary<string, string> user = this.Manager.User;
            // The updater name and ID come from the session user; user["ID"] must be Guid text.
            if (user != null)
            {
                changes["P1999_21_312"] = user["Name"];
                changes["P1999_21_313"] = new Guid(user["ID"]);
            }

            // Unlike Add, Modify never defaults the update time. It only converts a value the
            // caller sent.
            if (changes.ContainsKey("P1999_21_314"))
                changes["P1999_21_314"] = Convert.ToDateTime(changes["P1999_21_314"]);

            this.Dal.Modify(id, changes);
        }

        /// <summary>
        ///   <para>Delete a album comment.</para>
        /// </summary>
        /// <param name="id">
        ///   <para>The ID of the album comment to be deleted, it is the ID in database.</para>
        /// </param>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);
        }

        /// <summary>
        ///   <para>Check  album comment.</para>
        /// </summary>
        /// <param name="id">
        ///   <para>The ID of the album comment to be checked, it is the ID in database.</para>
        /// </param>
        public void Check(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Check", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Check and UnCheck call Dal.Modify directly, so unlike Modify they do not record the
            // updater.
            changes["P1999_21_315"] = true;
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        ///   <para>UnCheck  album comment.</para>
        /// </summary>
        /// <param name="id">
        ///   <para>The ID of the album comment to be checked, it is the ID in database.</para>
        /// </param>
        public void UnCheck(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnCheck", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_21_315"] = false;
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        ///   <para>Retrieve a sub data list of album comments according to the target.</para>
        /// </summary>
        /// <param name="page">
        ///   <para>The number of page, page parameter affects where the paging start
        ///   and how many comments could be traversed.</para>
        /// </param>
        /// <param name="pageSize">
        ///   <para>The size of one page, pageSize parameter affects where the paging start
        ///   and how many comments could be traversed.</para>
        /// </param>
        /// <param name="condition">
        ///   <para>The condition to apply on the result list.</para>
        /// </param>
        /// <param name="sort">
        ///   <para>The sort filed on which to sort the result list.</para>
        /// </param>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
                this.ValidateRight("List", Guid.Empty);

            return this.Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Casts the shared DalBase to the comment-specific interface; this throws
        /// InvalidCastException if the base holds another type.
        /// </summary>
        private QuanoRen.MusicModule.Dal.IAlbumComment Dal
        {
            get
            {
                return (QuanoRen.MusicModule.Dal.IAlbumComment)this.DalBase;
            }
        }

        #endregion Properties
    }
}
