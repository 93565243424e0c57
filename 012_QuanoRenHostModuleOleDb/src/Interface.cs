/*
 * Declares the host module's data-access interfaces, named to match the business interfaces. Each
 * one except IServiceUrl extends IDalBase, and each adds only the operations its own record kind
 * needs.
 */
using System;

namespace QuanoRen.HostModule.Dal
{
    public interface IAppPool : IDalBase
    {
    }

    public interface ICMS : IDalBase
    {
    }

    public interface IData : IDalBase
    {
    }

    public interface IDelivery : IDalBase
    {
    }

    public interface IDiscount : IDalBase
    {
        /// <summary>
        /// Takes a role's int id and an amount; IPercentage declares the same Set.
        /// </summary>
        void Set(int roleInnerID, int amount);
    }

    public interface IFeedback : IDalBase
    {
    }

    public interface IInvoice : IDalBase
    {
    }

    public interface IOrder : IDalBase
    {
    }

    public interface IPayment : IDalBase
    {
    }

    public interface IPercentage : IDalBase
    {
        void Set(int roleInnerID, int amount);
    }

    /// <summary>
    /// Products carry two separate orderings, moved with MoveRecommend and MoveHold, and three
    /// counters, each with an Increment and a Get member. Replace takes a property name and a pair
    /// of strings.
    /// </summary>
    public interface IProduct : IDalBase
    {
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        void IncrementHitCount(int id);
        void IncrementUp(int id);
        void IncrementDown(int id);
        int GetHitCount(int id);
        int GetUp(int id);
        int GetDown(int id);
        void Replace(string property, string from, string to);
    }

    public interface IProductCategory : IDalBase
    {
        void Move(int from, int to);
    }

    public interface IRefund : IDalBase
    {
    }

    public interface IReturn : IDalBase
    {
    }

    public interface IServer : IDalBase
    {
    }

    public interface IServiceUrl
    {
    }

    public interface IUnit : IDalBase
    {
    }
}

namespace QuanoRen.HostModule.Dal.Order
{
    /// <summary>
    /// Both Calc members take the Guid of a server or app pool and recount the details that point
    /// at it; Order.Detail shows how.
    /// </summary>
    public interface IDetail : IDalBase
    {
        void CalcServerHostCount(Guid serverID);
        void CalcAppPoolHostCount(Guid appPoolID);
    }
}

namespace QuanoRen.HostModule.Dal.Product
{
    /// <summary>
    /// Binding rows are addressed by a pair of Guids, a product and a binding, rather than by an
    /// int id.
    /// </summary>
    public interface IBinding : IDalBase
    {
        void Set(System.Guid productID, System.Guid bindingID, int amount);
        void Delete(System.Guid productID, System.Guid bindingID);
    }
}
