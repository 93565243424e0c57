/*
 * Declares the Link module's Dal interfaces, each extending IDalBase and adding only the members
 * listed beneath it. ILink, ICategory and IRegion carry Move-style methods taking from and to
 * ints. ILink and ITag pair most Increment methods with a matching Get on an int id, and IIn and
 * IOut share one HotList signature. The nested Link.ITag deletes by a pair of Guids and has its
 * own FilterList and record count.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace QuanoRen.LinkModule.Dal
{
    public interface ILink : IDalBase
    {
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        int IncrementIn(string referrer);
        void IncrementOut(int id);
        void IncrementUp(int id);
        void IncrementDown(int id);
        void IncrementError(int id);
        int GetOut(int id);
        int GetUp(int id);
        int GetDown(int id);
        int GetError(int id);
        void Replace(string property, string from, string to);
        bool Exists(string url, int exception);
    }

    public interface ICategory : IDalBase
    {
        void Move(int from, int to);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
    }

    public interface IRegion : IDalBase
    {
        void Move(int from, int to);
    }

    public interface IIn : IDalBase
    {
        DataTable HotList(int page, int pageSize, int day);
    }

    public interface IOut : IDalBase
    {
        DataTable HotList(int page, int pageSize, int day);
    }

    public interface ITag : IDalBase
    {
        void IncrementHitCount(int id);
        int GetHitCount(int id);
    }
}

namespace QuanoRen.LinkModule.Dal.Link
{
    public interface ITag : IDalBase
    {
        void Delete(Guid linkID, Guid tagID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }
}
