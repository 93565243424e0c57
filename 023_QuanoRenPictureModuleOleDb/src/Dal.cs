// The module's data interfaces, written from what the Bll part calls on its data objects.
using System;
using System.Data;
using QuanoRen;

namespace QuanoRen.PictureModule.Dal
{
    /// <summary>
    /// The move methods take the inner ids of two records. In Person, MoveRecommend and MoveHold
    /// move record from to the order place of record to, on P2218_13_55 and P2218_13_56.
    /// </summary>
    public interface IPicture : IDalBase
    {
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        /// <summary>
        /// In Person, the Increment methods add one in a single UPDATE, and the Get methods read
        /// the count back, giving 0 for a missing record.
        /// </summary>
        void IncrementHitCount(int id);
        void IncrementUp(int id);
        void IncrementDown(int id);
        void IncrementError(int id);
        int GetHitCount(int id);
        int GetUp(int id);
        int GetDown(int id);
        int GetError(int id);
        /// <summary>
        /// Replace takes a property name, not a column. Person handles RegionID, Name, Description,
        /// Picture and Thumbnail and ignores any other name.
        /// </summary>
        void Replace(string property, string from, string to);
    }

    public interface IAlbum : IDalBase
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

    /// <summary>
    /// IPerson matches IAlbum member for member; IPicture adds the Error counter.
    /// </summary>
    public interface IPerson : IDalBase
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

    public interface IAlbumCategory : IDalBase
    {
        void Move(int from, int to);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
    }

    public interface IPictureCategory : IDalBase
    {
        void Move(int from, int to);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
    }

    public interface IRegion : IDalBase
    {
        void Move(int from, int to);
    }

    /// <summary>
    /// ITag keeps only a hit count, with no up, down or error counts.
    /// </summary>
    public interface ITag : IDalBase
    {
        void IncrementHitCount(int id);
        int GetHitCount(int id);
    }

    /// <summary>
    /// These declare nothing beyond IDalBase.
    /// </summary>
    public interface IAlbumComment : IDalBase { }
    public interface IPictureComment : IDalBase { }
    public interface IPersonComment : IDalBase { }
    public interface ILanguage : IDalBase { }
    public interface ISex : IDalBase { }
}

namespace QuanoRen.PictureModule.Dal.Picture
{
    /// <summary>
    /// The link interfaces share one shape: Delete removes the rows of one pair of guids,
    /// FilterList pages over the links grouped by linked record, and GetFilterRecordCount counts
    /// those groups. FilterList takes no condition, only a sort; in Person.Tag that sort may only
    /// name positions, UsedTimes or HitCount.
    /// </summary>
    public interface IAlbum : IDalBase
    {
        void Delete(Guid ownerID, Guid linkedID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }

    public interface IPerson : IDalBase
    {
        void Delete(Guid ownerID, Guid linkedID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }

    public interface ITag : IDalBase
    {
        void Delete(Guid ownerID, Guid linkedID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }
}

namespace QuanoRen.PictureModule.Dal.Album
{
    public interface IPerson : IDalBase
    {
        void Delete(Guid ownerID, Guid linkedID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }

    public interface ITag : IDalBase
    {
        void Delete(Guid ownerID, Guid linkedID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }
}

namespace QuanoRen.PictureModule.Dal.Person
{
    public interface ITag : IDalBase
    {
        void Delete(Guid ownerID, Guid linkedID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }
}
