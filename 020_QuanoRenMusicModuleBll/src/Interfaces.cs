// The module's business interfaces, with the members that other objects call through them.
using System;
using System.Collections.Generic;

namespace QuanoRen.MusicModule
{
    /// <summary>
    /// These interfaces declare no members of their own, so an implementer only has to provide
    /// Dispose.
    /// </summary>
    public interface IMusic : IDisposable { }
    public interface IAlbum : IDisposable { }
    public interface IPerson : IDisposable { }

    public interface IAlbumCategory : IDisposable
    {
        /// <summary>
        /// Looks up one item by id and returns its fields keyed by name.
        /// </summary>
        Dictionary<string, object> Get(object id);
    }

    public interface IMusicCategory : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface IRegion : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface IAlbumComment : IDisposable { }
    public interface IMusicComment : IDisposable { }
    public interface IPersonComment : IDisposable { }
    public interface ICompany : IDisposable { }
    public interface IInstanceConfig : IDisposable { }
    public interface ILanguage : IDisposable { }
    public interface ILyric : IDisposable { }
    public interface ISex : IDisposable { }
    public interface ITag : IDisposable { }
    public interface ITitle : IDisposable { }
}

namespace QuanoRen.MusicModule.Music
{
    /// <summary>
    /// These share their names with interfaces in QuanoRen.MusicModule but are separate types, so
    /// which one a file uses depends on its using directives.
    /// </summary>
    public interface IAlbum : IDisposable { }
    public interface IPerson : IDisposable { }
    public interface ITag : IDisposable { }
}

namespace QuanoRen.MusicModule.Album
{
    public interface IPerson : IDisposable { }
    public interface ITag : IDisposable { }
}

namespace QuanoRen.MusicModule.Person
{
    public interface ITag : IDisposable { }
}
