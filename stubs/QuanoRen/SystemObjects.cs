// Stand-in: the host's system objects, created at instance 0 ("Module.Object", "Module.Operation", "Module.Dictionary"
// and "Dictionary", "Privilege", "Utility", "Player", "Rewrite", "Payment", "InstanceConfig"), with
// only the members the parts call, working on the system tables (stubs/site/App_Data/schema).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

namespace QuanoRen.SystemModule
{
    public interface IPrivilege : IDisposable
    {
        DataTable List(int page, int pageSize, string condition, string sort);
    }

    public interface IUtility : IDisposable
    {
        void SendEmail(string email, string name, string subject, string body);
    }

    public interface IPlayer : IDisposable
    {
        DataTable List(int page, int pageSize, string condition, string sort);
    }

    public interface IRewrite : IDisposable
    {
        DataTable List(int page, int pageSize, string condition, string sort);
        void Add(Dictionary<string, object> item);
        void Delete(int id);
    }

    public interface IPayment : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Dictionary<string, object> Get(object id);
    }

    public interface IInstanceConfig : IDisposable
    {
        Dictionary<string, string> GetBasicSettings();
    }
}

namespace QuanoRen.SystemModule.Module
{
    public interface IObject : IDisposable
    {
        DataTable List(int page, int pageSize, Dictionary<string, object> parameters, string sort);
    }

    public interface IOperation : IDisposable
    {
        DataTable List(int page, int pageSize, Dictionary<string, object> parameters, string sort);
    }

    public interface IDictionary : IDisposable
    {
        Dictionary<string, object> Get(string moduleNamespace, string key);
    }
}

namespace QuanoRen.SystemModule.Bll
{
    /// <summary>Paged reads of one system table; conditions and sorts are the callers' SQL on column ids.</summary>
    public abstract class SystemTable : ObjectBase
    {
        private readonly string _table;

        protected SystemTable(int instanceID, string lang, bool checkRight, string table)
            : base(instanceID, lang, checkRight)
        {
            _table = table;
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            return List(page, pageSize, condition, sort, new object[0]);
        }

        protected DataTable List(int page, int pageSize, string condition, string sort, object[] values)
        {
            if (CheckRight) ValidateRight("List", Guid.Empty);
            StringBuilder sql = new StringBuilder("SELECT * FROM " + _table);
            if (!string.IsNullOrEmpty(condition)) sql.Append(" WHERE " + condition);
            if (!string.IsNullOrEmpty(sort)) sql.Append(" ORDER BY " + sort);
            if (page > 0 && pageSize > 0) sql.Append(" LIMIT " + pageSize + " OFFSET " + (page - 1) * pageSize);
            return Manager.Query(sql.ToString(), values);
        }

        protected Dictionary<string, object> First(string condition, params object[] values)
        {
            DataTable table = Manager.Query("SELECT * FROM " + _table + " WHERE " + condition, values);
            if (table.Rows.Count == 0) return null;
            Dictionary<string, object> item = new Dictionary<string, object>();
            foreach (DataColumn column in table.Columns) item[column.ColumnName] = table.Rows[0][column];
            return item;
        }

        public override object ExecuteService(HttpContext context)
        {
            if (context.Request.QueryString["Operation"] == "List") return HandleCommonList(context);
            return base.ExecuteService(context);
        }
    }

    public class Privilege : SystemTable, IPrivilege
    {
        public Privilege(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, "O2131_30") { }
    }

    public class Player : SystemTable, IPlayer
    {
        public Player(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, "O2131_35") { }
    }

    public class Rewrite : SystemTable, IRewrite
    {
        public Rewrite(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, "O2131_45") { }

        public void Delete(int id)
        {
            if (CheckRight) ValidateRight("Delete", Guid.Empty);
            Manager.Execute("DELETE FROM O2131_45 WHERE P2131_45_375=?", id);
        }

        /// <summary>A rewrite rule from its column ids and values.</summary>
        public void Add(Dictionary<string, object> item)
        {
            if (CheckRight) ValidateRight("Add", Guid.Empty);
            List<string> columns = new List<string>(item.Keys);
            List<object> values = new List<object>(item.Values);
            Manager.Execute("INSERT INTO O2131_45 (" + string.Join(",", columns.ToArray()) + ") VALUES ("
                + string.Join(",", columns.ConvertAll(c => "?").ToArray()) + ")", values.ToArray());
        }
    }

    /// <summary>Billing: the payment methods only. Nothing here marks anything paid.</summary>
    public class Payment : SystemTable, IPayment
    {
        public Payment(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, "O2131_50") { }

        public int GetInnerIDFromGuid(Guid guid)
        {
            Dictionary<string, object> item = First("P2131_50_501=?", guid);
            return item == null ? 0 : Convert.ToInt32(item["P2131_50_502"]);
        }

        public Dictionary<string, object> Get(object id)
        {
            return id is Guid ? First("P2131_50_501=?", id) : First("P2131_50_502=?", id);
        }
    }

    public class Dictionary : SystemTable, QuanoRen.SystemModule.Module.IDictionary
    {
        public Dictionary(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, "O2131_40") { }

        /// <summary>The entry of a module's key, its text in P2131_40_339.</summary>
        public Dictionary<string, object> Get(string moduleNamespace, string key)
        {
            return First("P2131_40_337=? AND P2131_40_338=? AND (P2131_40_340=? OR P2131_40_340 IS NULL)", moduleNamespace, key, Lang ?? string.Empty);
        }
    }

    public class Module
    {
        public class Object : SystemTable, QuanoRen.SystemModule.Module.IObject
        {
            public Object(int instanceID, string lang, bool checkRight, string database)
                : this(instanceID, lang, checkRight, database, "O2131_6") { }

            protected Object(int instanceID, string lang, bool checkRight, string database, string table)
                : base(instanceID, lang, checkRight, table) { }

            /// <summary>Rows whose columns equal the given values.</summary>
            public DataTable List(int page, int pageSize, Dictionary<string, object> parameters, string sort)
            {
                List<string> terms = new List<string>();
                List<object> values = new List<object>();
                foreach (KeyValuePair<string, object> pair in parameters ?? new Dictionary<string, object>())
                {
                    terms.Add(pair.Key + "=?");
                    values.Add(pair.Value);
                }
                return List(page, pageSize, string.Join(" AND ", terms.ToArray()), sort, values.ToArray());
            }
        }

        /// <summary>The operations of the module objects (O2131_8), which the privilege rows grant.</summary>
        public class Operation : Object, QuanoRen.SystemModule.Module.IOperation
        {
            public Operation(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database, "O2131_8") { }
        }

        public class Dictionary : Bll.Dictionary
        {
            public Dictionary(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database) { }
        }
    }

    /// <summary>Sends mail by writing each message as a file under App_Data/mail.</summary>
    public class Utility : ObjectBase, IUtility
    {
        public Utility(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight) { }

        public void SendEmail(string email, string name, string subject, string body)
        {
            string folder = Path.Combine(Manager.SiteRoot, "App_Data", "mail");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N") + ".eml");
            StringBuilder mail = new StringBuilder();
            mail.AppendLine("To: " + name + " <" + email + ">");
            mail.AppendLine("Subject: " + subject);
            mail.AppendLine("Date: " + DateTime.Now.ToString("r"));
            mail.AppendLine("Content-Type: text/html; charset=utf-8");
            mail.AppendLine();
            mail.Append(body);
            File.WriteAllText(file, mail.ToString(), Encoding.UTF8);
        }
    }

    /// <summary>The system's basic settings, kept in the system instance's instance.config.</summary>
    public class InstanceConfig : XmlObjectBase, IInstanceConfig
    {
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight) { }

        public Dictionary<string, string> GetBasicSettings()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            settings["P2131_1_402"] = "false";
            string file = Manager.MapPath(Manager.GetDataPath(0, null)) + "instance.config";
            if (File.Exists(file))
            {
                XmlDoc.Load(file);
                XmlNode node = XmlDoc.SelectSingleNode("//BasicSettings");
                if (node != null)
                    foreach (XmlNode child in node.ChildNodes) settings[child.Name] = child.InnerText;
            }
            return settings;
        }
    }
}
