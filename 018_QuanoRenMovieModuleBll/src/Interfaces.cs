// The business-side contracts of the Movie module: what its objects are known by, with the members
// other objects call on them.
using System;
using System.Collections.Generic;
using System.Data;

namespace QuanoRen.MovieModule
{
    public interface ICompany : IDisposable { }

    public interface IInstanceConfig : IDisposable { }

    public interface ILanguage : IDisposable { }

    public interface IPerson : IDisposable { }

    public interface IPersonComment : IDisposable { }

    public interface IMovieComment : IDisposable { }

    public interface ISex : IDisposable { }

    public interface ITag : IDisposable { }

    public interface IUrlCategory : IDisposable { }

    /// <summary>
    /// Of the top-level contracts, only IMovie, IMovieCategory and IRegion declare a member: Get,
    /// which takes an id typed as object and returns one object's data as name–value pairs.
    /// </summary>
    public interface IMovie : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface IMovieCategory : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface IRegion : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }
}

namespace QuanoRen.MovieModule.Movie
{
    /// <summary>
    /// Contracts under Movie and Person reuse short names such as ITag from the top-level
    /// namespace, so the enclosing namespace is what tells these apart.
    /// </summary>
    public interface IDirector : IDisposable { }

    public interface IActor : IDisposable { }

    public interface ITag : IDisposable { }

    public interface IUrl : IDisposable
    {
        /// <summary>
        /// List takes a page number, a page size, a condition and a sort expression, the same shape
        /// as the data-side Person.Tag List, and Delete takes an int id.
        /// </summary>
        DataTable List(int page, int pageSize, string condition, string sort);
        void Delete(int id);
    }
}

namespace QuanoRen.MovieModule.Person
{
    public interface ITag : IDisposable { }
}
