/*
 * Prepares the data for an admin page that shows privileges. On load it reads the object records
 * whose column matches the selected instance's channel row, gives each a dotted full name by
 * following its parent links, and loads the privilege rows for the selected instance, language and
 * role. The helper methods look up a record in that privilege table, so they work only after
 * OnLoad has filled it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using QuanoRen.SystemModule;
using QuanoRen.SystemModule.Module;

namespace QuanoRen.Lib.SystemModule.Privilege {
    public class List : AdminPageBase {

        public List(string pathInTemplate) : base(pathInTemplate) { }

        private DataTable _objectTable;
        private DataTable _privilegeTable;

        //--------------------------------

        protected override void OnLoad(EventArgs e) {
            // Runs the base login check before any data is loaded.
            base.OnLoad(e);
            // Indexing the first row throws if no channel matches the selected instance ID.
            DataRow instanceRecord = Manager.Channels.Select("P2131_3_55='" + CurrentInstanceID + "'")[0];

            using (IObject module = (IObject)Manager.CreateObject("Module.Object", InstanceID, ContentLang, false)) {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters["P2131_6_105"] = instanceRecord["P2131_5_116"];
                _objectTable = module.List(-1, -1, parameters, null);
            }
            _objectTable.Columns.Add("FullName", typeof(string));
            // Prepends each ancestor's name until a parent ID is Guid.Empty; for example C under B
            // under a top-level A becomes "A.B.C".
            foreach (DataRow row in _objectTable.Rows) {
                string name = row["P2131_6_106"].ToString();
                DataRow tempRow = row;
                while (!Equals(tempRow["P2131_6_104"], Guid.Empty)) {
                    // Throws if a parent ID has no row in the same table.
                    tempRow = _objectTable.Select("P2131_6_102='" + tempRow["P2131_6_104"] + "'")[0];
                    name = tempRow["P2131_6_106"] + "." + name;
                }
                row["FullName"] = name;
            }


            IPrivilege privilege = (IPrivilege)Manager.CreateObject("Privilege", InstanceID, ContentLang);
            using (privilege) {
                StringBuilder sb = new StringBuilder();
                sb.Append("P2131_30_304=" + CurrentInstanceID);
                sb.Append(" AND P2131_30_307='" + (CurrentLang ?? string.Empty).Replace("'", "''") + "'");
                // A missing RoleID gives Guid.Empty, which selects privileges with no role instead
                // of comparing against an empty GUID.
                if (CurrentRoleID == Guid.Empty) {
                    sb.Append(" AND P2131_30_303 IS NULL");
                }
                else {
                    sb.Append(" AND P2131_30_303=" + CurrentRoleID);
                }
                _privilegeTable = privilege.List(-1, -1, sb.ToString(), null);
            }
        }

        //---------------------------

        protected bool HasPrivilege(DataRow record) {
            // Matches the record on two columns, and any match counts as a granted privilege.
            DataRow[] rows = _privilegeTable.Select("P2131_30_305='" + record["P2131_8_99"] + "' AND P2131_30_306='" + record["P2131_8_96"] + "'");
            if (rows.Length == 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gives the ID of the first match, or an empty string when there is none.
        /// </summary>
        protected string GetPrivilegeID(DataRow record) {
            DataRow[] rows = _privilegeTable.Select("P2131_30_305='" + record["P2131_8_99"] + "' AND P2131_30_306='" + record["P2131_8_96"] + "'");
            if (rows.Length == 0) {
                return string.Empty;
            }
            return rows[0]["P2131_30_302"].ToString();
        }

        protected DataTable ObjectTable {
            get { return _objectTable; }
        }

        protected Guid CurrentRoleID {
            get {
                if (string.IsNullOrEmpty(Request.QueryString["RoleID"])) {
                    return Guid.Empty;
                }
                // new Guid throws FormatException on a malformed RoleID.
                return new Guid(Request.QueryString["RoleID"]);
            }
        }

        protected Guid CurrentInstanceID {
            get {
                if (string.IsNullOrEmpty(Request.QueryString["InstanceID"])) {
                    // Without an InstanceID in the query, falls back to the system channel's ID.
                    return (Guid)SystemChannel["P2131_3_55"];
                }
                return new Guid(Request.QueryString["InstanceID"]);
            }
        }

        protected string CurrentLang {
            get {
                if (string.IsNullOrEmpty(Request.QueryString["CurrentLang"])) {
                    // Falls back to ContentLang, which comes from the query, a cookie or the
                    // channel default.
                    return ContentLang;
                }
                return Request.QueryString["CurrentLang"];
            }
        }



    }
}
