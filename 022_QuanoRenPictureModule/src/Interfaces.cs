// The module's business interfaces, with the members that other objects call through them.
using System;
using System.Collections.Generic;

namespace QuanoRen.PictureModule
{
    /// <summary>
    /// These three declare no members beyond IDisposable, so code holding one can only dispose it.
    /// </summary>
    public interface IPicture : IDisposable { }
    public interface IAlbum : IDisposable { }
    public interface IPerson : IDisposable { }

    /// <summary>
    /// Get is the only member of the category and region interfaces: it takes an id of any type and
    /// returns a dictionary keyed by column name.
    /// </summary>
    public interface IAlbumCategory : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface IPictureCategory : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface IRegion : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface IAlbumComment : IDisposable { }
    public interface IPictureComment : IDisposable { }
    public interface IPersonComment : IDisposable { }
    public interface IInstanceConfig : IDisposable { }
    public interface ILanguage : IDisposable { }
    public interface ISex : IDisposable { }
    public interface ITag : IDisposable { }
}

namespace QuanoRen.PictureModule.Picture
{
    /// <summary>
    /// These reuse the type names of the parent namespace but are separate types. Which IAlbum,
    /// IPerson or ITag a file sees depends on its using directives.
    /// </summary>
    public interface IAlbum : IDisposable { }
    public interface IPerson : IDisposable { }
    public interface ITag : IDisposable { }
}

namespace QuanoRen.PictureModule.Album
{
    public interface IPerson : IDisposable { }
    public interface ITag : IDisposable { }
}

namespace QuanoRen.PictureModule.Person
{
    public interface ITag : IDisposable { }
}
