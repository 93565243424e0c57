// The Down module's object interfaces, with the members their callers use.
using System;
using System.Collections.Generic;
using System.Data;

namespace QuanoRen.DownModule
{
    /// <summary>
    /// Only ICategory and IDownload declare a member, Get by untyped id; the other module-level
    /// interfaces here declare nothing beyond IDisposable.
    /// </summary>
    public interface ICategory : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface IDownload : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface IDownloadComment : IDisposable { }
    public interface IInstanceConfig : IDisposable { }
    public interface ILanguage : IDisposable { }
    public interface ILicense : IDisposable { }
    public interface IPlatform : IDisposable { }
    public interface ISpecial : IDisposable { }
    public interface ITag : IDisposable { }
    public interface IType : IDisposable { }
    public interface IUrlCategory : IDisposable { }
}

namespace QuanoRen.DownModule.Download
{
    /// <summary>
    /// IUrl has the same List and Delete shapes as the Ad module's IClick; IPlatform and ITag in
    /// this namespace are separate from the module-level ones.
    /// </summary>
    public interface IUrl : IDisposable
    {
        DataTable List(int page, int pageSize, string condition, string sort);
        void Delete(int id);
    }

    public interface IPlatform : IDisposable { }
    public interface ITag : IDisposable { }
}
