// The Down module's data interfaces, with the members the Bll calls beyond IDalBase.
using System;
using System.Data;

namespace QuanoRen.DownModule.Dal
{
    public interface ICategory : IDalBase
    {
        void Move(int from, int to);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
    }

    /// <summary>
    /// Download has the widest data contract here: recommend and hold ordering, hit, up, down and
    /// error counters each with an int getter, GetDownCount, and Replace.
    /// </summary>
    public interface IDownload : IDalBase
    {
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        void IncrementHitCount(int id);
        void IncrementUp(int id);
        void IncrementDown(int id);
        void IncrementError(int id);
        int GetDownCount(int id);
        int GetHitCount(int id);
        int GetUp(int id);
        int GetDown(int id);
        int GetError(int id);
        void Replace(string property, string from, string to);
    }

    public interface IDownloadComment : IDalBase { }
    public interface ILanguage : IDalBase { }
    public interface ILicense : IDalBase { }
    public interface IPlatform : IDalBase { }
    public interface ISpecial : IDalBase { }
    public interface IType : IDalBase { }

    public interface ITag : IDalBase
    {
        void IncrementHitCount(int id);
        int GetHitCount(int id);
    }

    /// <summary>
    /// Only categories and URL categories get a plain Move; ICategory also adds MoveRecommend and
    /// MoveHold.
    /// </summary>
    public interface IUrlCategory : IDalBase
    {
        void Move(int from, int to);
    }
}

namespace QuanoRen.DownModule.Dal.Download
{
    /// <summary>
    /// IUrl keeps its own IncrementDownCount and IncrementError counters, declared apart from those
    /// on IDownload.
    /// </summary>
    public interface IUrl : IDalBase
    {
        void IncrementDownCount(int id);
        void IncrementError(int id);
        int GetDownCount(int id);
        int GetError(int id);
    }

    public interface IPlatform : IDalBase
    {
        /// <summary>
        /// IPlatform and ITag here share one shape: a Delete by a download Guid paired with a
        /// platform or tag Guid, and a FilterList with a count that take no condition.
        /// </summary>
        void Delete(Guid downloadID, Guid platformID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }

    public interface ITag : IDalBase
    {
        void Delete(Guid downloadID, Guid tagID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }
}
