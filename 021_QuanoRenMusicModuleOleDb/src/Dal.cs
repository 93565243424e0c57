// The data-side contracts of the Music module: the basic set (QuanoRen.IDalBase) and the members
// the Bll objects call beyond it.
using System;
using System.Data;

namespace QuanoRen.MusicModule.Dal
{
    /// <summary>
    /// Album data contract: beyond IDalBase it adds two reorder methods taking from and to
    /// integers, hit, up and down counters that each have an increment and a read by id, and
    /// Replace, which takes a property name and a from and a to string.
    /// </summary>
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
    /// Category contracts carry three from/to reorder methods and no counters; IMusicCategory below
    /// declares the same three.
    /// </summary>
    public interface IAlbumCategory : IDalBase
    {
        void Move(int from, int to);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
    }

    /// <summary>
    /// Marker contracts: these add nothing to IDalBase, so implementing the IDalBase members alone
    /// satisfies them.
    /// </summary>
    public interface IAlbumComment : IDalBase { }
    public interface ICompany : IDalBase { }
    public interface ILanguage : IDalBase { }
    /// <summary>
    /// Lyric adds an error counter (IncrementError and GetError) to the album-style reorders and
    /// counters, but has no Replace.
    /// </summary>
    public interface ILyric : IDalBase
    {
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        void IncrementHitCount(int id);
        void IncrementUp(int id);
        void IncrementDown(int id);
        int GetHitCount(int id);
        int GetUp(int id);
        int GetDown(int id);
        void IncrementError(int id);
        int GetError(int id);
    }

    /// <summary>
    /// The widest contract: album-style reorders and counters, the error counter, and Replace.
    /// </summary>
    public interface IMusic : IDalBase
    {
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        void IncrementHitCount(int id);
        void IncrementUp(int id);
        void IncrementDown(int id);
        int GetHitCount(int id);
        int GetUp(int id);
        int GetDown(int id);
        void IncrementError(int id);
        int GetError(int id);
        void Replace(string property, string from, string to);
    }

    public interface IMusicCategory : IDalBase
    {
        void Move(int from, int to);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
    }

    public interface IMusicComment : IDalBase { }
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

    public interface IPersonComment : IDalBase { }

    /// <summary>
    /// Region keeps only Move from the category set.
    /// </summary>
    public interface IRegion : IDalBase
    {
        void Move(int from, int to);
    }

    public interface ISex : IDalBase { }
    /// <summary>
    /// Tag keeps just the hit counter.
    /// </summary>
    public interface ITag : IDalBase
    {
        void IncrementHitCount(int id);
        int GetHitCount(int id);
    }

    /// <summary>
    /// Title declares the same members as ILyric.
    /// </summary>
    public interface ITitle : IDalBase
    {
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        void IncrementHitCount(int id);
        void IncrementUp(int id);
        void IncrementDown(int id);
        int GetHitCount(int id);
        int GetUp(int id);
        int GetDown(int id);
        void IncrementError(int id);
        int GetError(int id);
    }
}

namespace QuanoRen.MusicModule.Dal.Music
{
    /// <summary>
    /// These link contracts reuse the short names IAlbum, IPerson and ITag in other namespaces, so
    /// callers must import the right one. Delete takes two Guids, here the music Guid first.
    /// FilterList pages with a sort string but no condition, and GetFilterRecordCount takes no
    /// argument.
    /// </summary>
    public interface IAlbum : IDalBase
    {
        void Delete(Guid musicID, Guid albumID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }

    public interface IPerson : IDalBase
    {
        void Delete(Guid musicID, Guid personID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }

    public interface ITag : IDalBase
    {
        void Delete(Guid musicID, Guid tagID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }
}

namespace QuanoRen.MusicModule.Dal.Album
{
    /// <summary>
    /// Album-side links have the same three-member shape, with the album Guid first in Delete.
    /// </summary>
    public interface IPerson : IDalBase
    {
        void Delete(Guid albumID, Guid personID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }

    public interface ITag : IDalBase
    {
        void Delete(Guid albumID, Guid tagID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }
}

namespace QuanoRen.MusicModule.Dal.Person
{
    /// <summary>
    /// Person-side tag link, with the person Guid first in Delete.
    /// </summary>
    public interface ITag : IDalBase
    {
        void Delete(Guid personID, Guid tagID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }
}
