// The module's data contracts that the Bll objects call on their data objects (DalBase), with
// only the members they call beside the framework's QuanoRen.IDalBase.
using System;
using System.Data;

namespace QuanoRen.VideoModule.Dal
{
    /// <summary>
    /// Declares the same members as IAlbum and IPerson below, plus the error counter pair
    /// IncrementError and GetError.
    /// </summary>
    public interface IVideo : IDalBase
    {
        void IncrementHitCount(int id);
        void IncrementUp(int id);
        void IncrementDown(int id);
        void IncrementError(int id);
        int GetHitCount(int id);
        int GetUp(int id);
        int GetDown(int id);
        int GetError(int id);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        /// <summary>
        /// Replace names the property to change as a string, so one member covers every replaceable
        /// property, with from and to as plain strings.
        /// </summary>
        void Replace(string property, string from, string to);
    }

    public interface IAlbum : IDalBase
    {
        void IncrementHitCount(int id);
        void IncrementUp(int id);
        void IncrementDown(int id);
        int GetHitCount(int id);
        int GetUp(int id);
        int GetDown(int id);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        void Replace(string property, string from, string to);
    }

    public interface IPerson : IDalBase
    {
        void IncrementHitCount(int id);
        void IncrementUp(int id);
        void IncrementDown(int id);
        int GetHitCount(int id);
        int GetUp(int id);
        int GetDown(int id);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        void Replace(string property, string from, string to);
    }

    /// <summary>
    /// IVideoCategory and IAlbumCategory declare the same three reordering members; IRegion below
    /// keeps only Move.
    /// </summary>
    public interface IVideoCategory : IDalBase
    {
        void Move(int from, int to);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
    }

    public interface IAlbumCategory : IDalBase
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
    /// ITag declares only a hit counter pair beyond IDalBase.
    /// </summary>
    public interface ITag : IDalBase
    {
        void IncrementHitCount(int id);
        int GetHitCount(int id);
    }

    /// <summary>
    /// The interfaces from here to IPersonComment add no members to IDalBase, only a distinct
    /// contract type per entity.
    /// </summary>
    public interface ICompany : IDalBase { }

    public interface ILanguage : IDalBase { }

    public interface ISex : IDalBase { }

    public interface IVideoComment : IDalBase { }

    public interface IAlbumComment : IDalBase { }

    public interface IPersonComment : IDalBase { }

    /// <summary>A link between two entities: deleted by its two ends, listed grouped by the far end.</summary>
    public interface ILink : IDalBase
    {
        void Delete(Guid ownerID, Guid otherID);
        /// <summary>
        /// As Link implements them, FilterList and GetFilterRecordCount take no condition, so they
        /// cover the whole link table.
        /// </summary>
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }
}

namespace QuanoRen.VideoModule.Dal.Video
{
    /// <summary>
    /// Link contracts per owner, each empty beyond ILink; Link in the OleDb namespace implements
    /// these three through its nested Video classes.
    /// </summary>
    public interface ITag : ILink { }

    public interface IPerson : ILink { }

    public interface IAlbum : ILink { }
}

namespace QuanoRen.VideoModule.Dal.Album
{
    /// <summary>
    /// Album's link contracts, implemented by the nested Album classes beside Link.
    /// </summary>
    public interface ITag : ILink { }

    public interface IPerson : ILink { }
}

namespace QuanoRen.VideoModule.Dal.Person
{
    /// <summary>
    /// Person has a single link contract, empty beyond ILink.
    /// </summary>
    public interface ITag : ILink { }
}
