/*
 * Declares the host module's business interfaces, one per record kind, each disposable so a caller
 * can release it with a using block. Many declare nothing beyond Dispose. The rest expose parts of
 * the usual record pattern: List takes a page, a page size, a condition and a sort, and
 * GetInnerIDFromGuid, Get, Modify or Delete appear only where a caller needs them. Order details
 * and product bindings sit in their own nested namespaces, and IDetail adds Cancel.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace QuanoRen.HostModule
{
    public interface IAppPool : IDisposable
    {
        DataTable List(int page, int pageSize, string condition, string sort);
    }

    public interface ICMS : IDisposable
    {
        DataTable List(int page, int pageSize, string condition, string sort);
    }

    public interface IData : IDisposable
    {
        DataTable List(int page, int pageSize, string condition, string sort);
    }

    public interface IDelivery : IDisposable
    {
    }

    public interface IDiscount : IDisposable
    {
    }

    public interface IFeedback : IDisposable
    {
    }

    public interface IInstanceConfig : IDisposable
    {
        Dictionary<string, string> GetBasicSettings();
    }

    public interface IInvoice : IDisposable
    {
    }

    /// <summary>
    /// Modify takes an int id, so a caller holding an order's Guid converts it with
    /// GetInnerIDFromGuid first.
    /// </summary>
    public interface IOrder : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        void Modify(int id, Dictionary<string, object> changes);
        DataTable List(int page, int pageSize, string condition, string sort);
    }

    public interface IPayment : IDisposable
    {
    }

    public interface IPercentage : IDisposable
    {
    }

    public interface IProduct : IDisposable
    {
        DataTable List(int page, int pageSize, string condition, string sort);
    }

    public interface IProductCategory : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        /// <summary>
        /// Get takes its id as object rather than int, while the lookup beside it turns a Guid into
        /// the int form.
        /// </summary>
        Dictionary<string, object> Get(object id);
    }

    public interface IRefund : IDisposable
    {
    }

    public interface IReturn : IDisposable
    {
    }

    public interface IServer : IDisposable
    {
        DataTable List(int page, int pageSize, string condition, string sort);
    }

    public interface IServiceUrl : IDisposable
    {
    }

    public interface IUnit : IDisposable
    {
    }
}

namespace QuanoRen.HostModule.Order
{
    /// <summary>
    /// Order details can be changed, deleted, listed or cancelled, each by int id; this interface
    /// offers no way to create one.
    /// </summary>
    public interface IDetail : IDisposable
    {
        void Modify(int id, Dictionary<string, object> changes);
        void Delete(int id);
        DataTable List(int page, int pageSize, string condition, string sort);
        void Cancel(int id);
    }
}

namespace QuanoRen.HostModule.Product
{
    public interface IBinding : IDisposable
    {
    }
}
