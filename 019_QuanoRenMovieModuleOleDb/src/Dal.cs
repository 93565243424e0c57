// The data-side contracts of the Movie module: the basic set (QuanoRen.IDalBase) and the members
// the Bll objects call beyond it.
using System;
using System.Data;

namespace QuanoRen.MovieModule.Dal
{
    /// <summary>
    /// Each contract extends IDalBase, and the ones with no body add nothing to it.
    /// </summary>
    public interface ICompany : IDalBase { }

    public interface ILanguage : IDalBase { }

    public interface ISex : IDalBase { }

    public interface IMovieComment : IDalBase { }

    public interface IPersonComment : IDalBase { }

    public interface IRegion : IDalBase
    {
        /// <summary>
        /// IRegion and IUrlCategory share this two-int Move, while IMovieCategory also has
        /// MoveRecommend and MoveHold with the same signature.
        /// </summary>
        void Move(int from, int to);
    }

    public interface IUrlCategory : IDalBase
    {
        void Move(int from, int to);
    }

    public interface IMovieCategory : IDalBase
    {
        void Move(int from, int to);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
    }

    public interface ITag : IDalBase
    {
        /// <summary>
        /// Counters are written by id through Increment methods and read back through matching Get
        /// methods, the same pattern IPerson and IMovie use for hit count, up and down.
        /// </summary>
        void IncrementHitCount(int id);
        int GetHitCount(int id);
    }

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
        /// <summary>
        /// IPerson and IMovie both take a property name and two strings for Replace.
        /// </summary>
        void Replace(string property, string from, string to);
    }

    public interface IMovie : IDalBase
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
        int GetError(int id);
        /// <summary>
        /// Like FilterList on the link contracts, GetYearList pages by page and pageSize with a
        /// sort but takes no condition.
        /// </summary>
        DataTable GetYearList(int page, int pageSize, string sort);
    }
}

namespace QuanoRen.MovieModule.Dal.Movie
{
    /// <summary>
    /// Director, Actor and the two Tag link contracts share one shape: a Delete by two Guids for a
    /// link row, plus FilterList and GetFilterRecordCount for a grouped, paged view.
    /// </summary>
    public interface IDirector : IDalBase
    {
        void Delete(Guid movieID, Guid directorID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }

    public interface IActor : IDalBase
    {
        void Delete(Guid movieID, Guid actorID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }

    public interface ITag : IDalBase
    {
        void Delete(Guid movieID, Guid tagID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }

    public interface IUrl : IDalBase
    {
        /// <summary>
        /// GetError takes an int id here, the same as the GetError on IMovie.
        /// </summary>
        void IncrementError(int id);
        int GetError(int id);
    }
}

namespace QuanoRen.MovieModule.Dal.Person
{
    /// <summary>
    /// Person.Tag in the OleDb project implements this: Delete(personID, tagID) removes the rows
    /// matching both Guids, and FilterList returns one row per tag group with a row count.
    /// </summary>
    public interface ITag : IDalBase
    {
        void Delete(Guid personID, Guid tagID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }
}
