// The module's business contracts, named where their implementers and callers meet, with only
// the members called through them.
using System;
using System.Collections.Generic;

namespace QuanoRen.VideoModule
{
    /// <summary>
    /// Empty bodies: through these interfaces a caller can only dispose the object.
    /// </summary>
    public interface IVideo : IDisposable { }

    public interface IAlbum : IDisposable { }

    public interface IPerson : IDisposable { }

    public interface ITag : IDisposable { }

    public interface IAlbumCategory : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface ICompany : IDisposable { }

    public interface ILanguage : IDisposable { }

    /// <summary>
    /// A separate type from QuanoRen.PictureModule.Dal.ISex; only the namespace tells them apart.
    /// </summary>
    public interface ISex : IDisposable { }

    public interface IVideoComment : IDisposable { }

    public interface IAlbumComment : IDisposable { }

    public interface IPersonComment : IDisposable { }
}

namespace QuanoRen.VideoModule.Bll
{
    /// <summary>
    /// Declared in the Bll namespace, unlike IAlbumCategory and the other root types, so callers
    /// need that using directive or the full name.
    /// </summary>
    public interface IRegion : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }
}

namespace QuanoRen.VideoModule.Interface
{
    public interface IInstanceConfig : IDisposable { }

    public interface IVideoCategory : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }
}

namespace QuanoRen.VideoModule.Video
{
    /// <summary>
    /// Video.ITag, Album.ITag, Person.ITag and the root ITag are four distinct types, as are the
    /// IPerson and IAlbum types that share names.
    /// </summary>
    public interface ITag : IDisposable { }

    public interface IPerson : IDisposable { }

    public interface IAlbum : IDisposable { }
}

namespace QuanoRen.VideoModule.Album
{
    public interface ITag : IDisposable { }

    public interface IPerson : IDisposable { }
}

namespace QuanoRen.VideoModule.Person
{
    public interface ITag : IDisposable { }
}
