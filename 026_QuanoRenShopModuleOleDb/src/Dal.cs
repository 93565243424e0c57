// The data interfaces of the shop module: the members the Bll objects call on their data objects.
using System;
using System.Collections.Generic;
using System.Data;

namespace QuanoRen.ShopModule.Dal
{
    /// <summary>
    /// Each interface extends IDalBase; those with empty bodies expose nothing beyond IDalBase's
    /// members.
    /// </summary>
    public interface IBrand : IDalBase { }
    public interface ICard : IDalBase { }
    public interface IComment : IDalBase { }
    public interface IDelivery : IDalBase { }
    public interface IDiscount : IDalBase
    {
        void Set(int roleInnerID, int amount);
    }
    public interface IFeedback : IDalBase { }
    /// <summary>
    /// Each Increment method here has a Get counterpart of the same name that returns an int. Both
    /// Move methods take a from int and a to int, as every Move method below does.
    /// </summary>
    public interface IGoods : IDalBase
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
    public interface IGoodsCategory : IDalBase
    {
        void Move(int from, int to);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
    }
    /// <summary>
    /// Set and Delete take the same three keys: a goods GUID, a spec GUID and a role inner ID. Only
    /// Set carries a price.
    /// </summary>
    public interface IMemberPrice : IDalBase
    {
        void Set(Guid goodsID, Guid goodsSpecID, int roleInnerID, decimal price);
        void Delete(Guid goodsID, Guid goodsSpecID, int roleInnerID);
    }
    public interface IOrder : IDalBase { }
    public interface IPart : IDalBase { }
    public interface IPayment : IDalBase { }
    public interface IRefund : IDalBase { }
    public interface IReturn : IDalBase { }
    public interface ISpec : IDalBase { }
    public interface ITag : IDalBase
    {
        void IncrementHitCount(int id);
        int GetHitCount(int id);
    }
    public interface IType : IDalBase { }
    public interface IUnit : IDalBase { }
}

namespace QuanoRen.ShopModule.Dal.Goods
{
    public interface IParameter : IDalBase
    {
        void Set(Guid goodsID, Guid parameterID, string value);
    }
    public interface IPictures : IDalBase { }
    public interface IProperty : IDalBase
    {
        /// <summary>
        /// optionInnerIDs arrives as one string rather than as a collection, and value arrives as
        /// text.
        /// </summary>
        void Set(Guid goodsID, Guid propertyID, string optionInnerIDs, string value);
    }
    public interface IRelatedGoods : IDalBase
    {
        /// <summary>
        /// Only Set takes the both flag; Delete takes the same two GUIDs without it.
        /// </summary>
        void Set(Guid mainID, Guid relatedID, bool both);
        void Delete(Guid mainID, Guid relatedID);
    }
    public interface ISpec : IDalBase { }
    public interface ITag : IDalBase
    {
        void Delete(Guid goodsID, Guid tagID);
        /// <summary>
        /// Unlike the List methods elsewhere, FilterList and GetFilterRecordCount take no
        /// condition, so callers cannot pass one.
        /// </summary>
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }
}

namespace QuanoRen.ShopModule.Dal.Delivery
{
    public interface IDetail : IDalBase { }
}

namespace QuanoRen.ShopModule.Dal.Order
{
    public interface IDetail : IDalBase
    {
        /// <summary>
        /// ListFile and GetFileRecordCount take the same condition, giving the page-and-count pair
        /// that paging needs.
        /// </summary>
        DataTable ListFile(int page, int pageSize, string condition, string sort);
        int GetFileRecordCount(string condition);
    }
}

namespace QuanoRen.ShopModule.Dal.Return
{
    public interface IDetail : IDalBase { }
}

namespace QuanoRen.ShopModule.Dal.Spec
{
    public interface IOption : IDalBase { }
}

namespace QuanoRen.ShopModule.Dal.Type
{
    /// <summary>
    /// Each of the four Move methods in the Type namespaces takes a from int and a to int.
    /// </summary>
    public interface IProperty : IDalBase
    {
        void Move(int from, int to);
    }
    public interface IParameterGroup : IDalBase
    {
        void Move(int from, int to);
    }
}

namespace QuanoRen.ShopModule.Dal.Type.Property
{
    public interface IOption : IDalBase
    {
        void Move(int from, int to);
    }
}

namespace QuanoRen.ShopModule.Dal.Type.ParameterGroup
{
    public interface IParameter : IDalBase
    {
        void Move(int from, int to);
    }
}
