/*
 * Declares the Ad module's business-layer contracts, each disposable, which Bll classes such as
 * Income implement. Their members list records by page, page size, condition and sort text and
 * address records by an int id or, in Get, by an untyped id; IIncome requires only Add, which
 * returns a Guid.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace QuanoRen.AdModule
{
    public interface IAd : IDisposable
    {
        Dictionary<string, object> Get(object id);
        DataTable List(int page, int pageSize, string condition, string sort);
        void Recycle(int id);
    }

    public interface IClick : IDisposable
    {
        DataTable List(int page, int pageSize, string condition, string sort);
        void Delete(int id);
    }

    public interface IIncome : IDisposable
    {
        Guid Add(Dictionary<string, object> item);
    }

    public interface IPosition : IDisposable
    {
        Dictionary<string, object> Get(object id);
        int GetInnerIDFromGuid(Guid guid);
        DataTable List(int page, int pageSize, string condition, string sort);
        string GenerateCacheFile(int id);
    }

    public interface IType : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }
}

namespace QuanoRen.AdModule.Type
{
    public interface IResource : IDisposable
    {
    }
}
