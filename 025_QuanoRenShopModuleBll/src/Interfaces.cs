// The shop module's business interfaces: the members that callers use on the objects Manager.CreateObject gives.
using System;
using System.Collections.Generic;
using System.Data;

namespace QuanoRen.ShopModule
{
    /// <summary>
    /// Interfaces with empty bodies add nothing to IDisposable, so a caller holding one can only
    /// dispose it. A member must be declared here before it can be called through the interface.
    /// </summary>
    public interface IBrand : IDisposable { }
    public interface ICard : IDisposable
    {
        void Modify(int id, Dictionary<string, object> changes);
        DataTable List(int page, int pageSize, string condition, string sort);
    }
    public interface IComment : IDisposable { }
    public interface IDelivery : IDisposable { }
    public interface IDiscount : IDisposable { }
    public interface IFeedback : IDisposable { }
    /// <summary>
    /// IGoods, IOrder and IPart share GetInnerIDFromGuid, which returns an int, the same type as
    /// the id parameter that Modify takes in IGoods and IOrder.
    /// </summary>
    public interface IGoods : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Dictionary<string, object> Get(object id);
        void Modify(int id, Dictionary<string, object> changes);
        DataTable List(int page, int pageSize, string condition, string sort);
    }
    public interface IGoodsCategory : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }
    public interface IInstanceConfig : IDisposable
    {
        Dictionary<string, string> GetBasicSettings();
    }
    public interface IMemberPrice : IDisposable { }
    public interface IOrder : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        void Modify(int id, Dictionary<string, object> changes);
        DataTable List(int page, int pageSize, string condition, string sort);
    }
    public interface IPart : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Dictionary<string, object> Get(object id);
    }
    public interface IPayment : IDisposable { }
    public interface IRefund : IDisposable { }
    public interface IReturn : IDisposable { }
    public interface ISpec : IDisposable { }
    public interface ITag : IDisposable { }
    public interface IType : IDisposable { }
    public interface IUnit : IDisposable { }

    /// <summary>
    /// With no explicit values, the members count from 0 in the order written, NotPaid 0 up to
    /// AllRefunded 4, so inserting or reordering a member changes the numbers of the members after
    /// it.
    /// </summary>
    public enum OrderPaymentState { NotPaid, PartPaid, AllPaid, PartRefunded, AllRefunded }
    /// <summary>
    /// Numbered the same way, from NotDelived 0 up to AllReturned 4.
    /// </summary>
    public enum DeliveryState { NotDelived, PartDelived, AllDelived, PartReturned, AllReturned }
}

namespace QuanoRen.ShopModule.Goods
{
    public interface IParameter : IDisposable { }
    public interface IPictures : IDisposable { }
    public interface IProperty : IDisposable { }
    public interface IRelatedGoods : IDisposable { }
    /// <summary>
    /// A different type from QuanoRen.ShopModule.ISpec: this Goods one declares lookup and Modify
    /// members while that one is empty, so the using directives decide which one a bare ISpec
    /// means. The same holds for the two ITag interfaces.
    /// </summary>
    public interface ISpec : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Dictionary<string, object> Get(object id);
        void Modify(int id, Dictionary<string, object> changes);
    }
    public interface ITag : IDisposable { }
}

namespace QuanoRen.ShopModule.Delivery
{
    /// <summary>
    /// Delivery.IDetail, Order.IDetail and Return.IDetail are three distinct types that share a
    /// name.
    /// </summary>
    public interface IDetail : IDisposable { }
}

namespace QuanoRen.ShopModule.Order
{
    public interface IDetail : IDisposable { }
}

namespace QuanoRen.ShopModule.Return
{
    public interface IDetail : IDisposable { }
}

namespace QuanoRen.ShopModule.Spec
{
    public interface IOption : IDisposable { }
}

namespace QuanoRen.ShopModule.Type
{
    /// <summary>
    /// Type.IProperty is not Goods.IProperty, and Type.Property.IOption below is not Spec.IOption.
    /// </summary>
    public interface IProperty : IDisposable { }
    public interface IParameterGroup : IDisposable { }
}

namespace QuanoRen.ShopModule.Type.Property
{
    public interface IOption : IDisposable { }
}

namespace QuanoRen.ShopModule.Type.ParameterGroup
{
    public interface IParameter : IDisposable { }
}
