// Stand-in: the host framework's business-object bases. ObjectBase carries the instance, language,
// right check and Manager; DbObjectBase adds the data object of the same name in the module's data
// assembly ("OleDb": QuanoRen.X.Bll.Position -> QuanoRen.X.OleDb.Position, made by reflection);
// XmlObjectBase adds an XmlDocument.
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web;
using System.Xml;

namespace QuanoRen
{
    public abstract class ObjectBase : IDisposable
    {
        private Manager _manager;

        protected ObjectBase(int instanceID, string lang, bool checkRight)
        {
            InstanceID = instanceID;
            Lang = lang;
            CheckRight = checkRight;
        }

        public int InstanceID { get; protected set; }
        public string Lang { get; protected set; }
        public bool CheckRight { get; set; }

        public Manager Manager
        {
            get { return _manager ?? (_manager = new Manager()); }
        }

        /// <summary>The service operations reached over HTTP through Service.ashx.</summary>
        public virtual object ExecuteService(HttpContext context)
        {
            throw new Exception("lang_header_param");
        }

        /// <summary>An upload through the handler: isLast false asks for the path, isLast true follows the save.</summary>
        public virtual void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            throw new Exception("lang_header_param");
        }

        /// <summary>The object's name as the privilege rows hold it: Ad, Type.Resource, Module.Object.</summary>
        public virtual string ObjectName
        {
            get
            {
                Type t = GetType();
                string name = t.Name;
                for (Type outer = t.DeclaringType; outer != null; outer = outer.DeclaringType) name = outer.Name + "." + name;
                return name;
            }
        }

        /// <summary>Throws unless the signed-in user's role is granted the operation on this object.</summary>
        public void ValidateRight(string operation, Guid id)
        {
            if (!Privileges.IsGranted(Manager.User, InstanceID, ObjectName, operation, Lang))
            {
                Exception e = new UnauthorizedAccessException("lang_no_right");
                e.Data["Object"] = ObjectName;
                e.Data["Operation"] = operation;
                throw e;
            }
        }

        /// <summary>List with the query's Page, PageSize, Condition and Sort, through the object's own List.</summary>
        public object HandleCommonList(HttpContext context)
        {
            HttpRequest request = context.Request;
            int page = string.IsNullOrEmpty(request.QueryString["Page"]) ? -1 : Convert.ToInt32(request.QueryString["Page"]);
            int pageSize = string.IsNullOrEmpty(request.QueryString["PageSize"]) ? -1 : Convert.ToInt32(request.QueryString["PageSize"]);
            MethodInfo list = GetType().GetMethod("List", new[] { typeof(int), typeof(int), typeof(string), typeof(string) });
            try
            {
                return list.Invoke(this, new object[] { page, pageSize, request.QueryString["Condition"], request.QueryString["Sort"] });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>Static page regeneration after a change: the site's page generator is not part of the stand-in.</summary>
        public void SmartUpdate(string objectName, object pageID, object pageExtension, object generate, object template, object justObject)
        {
        }

        public void SmartUpdate(string objectName, object pageID, object pageExtension, object generate, object template)
        {
        }

        public void SmartUpdate()
        {
        }

        public virtual void Dispose()
        {
        }
    }

    public abstract class DbObjectBase : ObjectBase
    {
        private readonly string _database;
        private IDalBase _dal;

        protected DbObjectBase(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
            _database = string.IsNullOrEmpty(database) ? "OleDb" : database;
        }

        protected DbObjectBase(int instanceID, string lang, bool checkRight)
            : this(instanceID, lang, checkRight, "OleDb")
        {
        }

        public IDalBase DalBase
        {
            get
            {
                if (_dal == null)
                {
                    Type bll = GetType();
                    string name = bll.FullName.Replace(".Bll.", "." + _database + ".");
                    string assembly = bll.Assembly.GetName().Name;
                    assembly = (assembly.EndsWith(".Bll") ? assembly.Substring(0, assembly.Length - 4) : assembly) + "." + _database;
                    Type dal = Type.GetType(name + ", " + assembly, true);
                    _dal = (IDalBase)Activator.CreateInstance(dal);
                    _dal.BeginWork(InstanceID, Lang, CheckRight, _database);
                }
                return _dal;
            }
        }

        public override void Dispose()
        {
            if (_dal != null)
            {
                _dal.EndWork();
                _dal = null;
            }
        }
    }

    public abstract class XmlObjectBase : ObjectBase
    {
        protected XmlObjectBase(int instanceID, string lang, bool checkRight)
            : base(instanceID, lang, checkRight)
        {
            XmlDoc = new XmlDocument();
        }

        public XmlDocument XmlDoc { get; private set; }
    }
}
