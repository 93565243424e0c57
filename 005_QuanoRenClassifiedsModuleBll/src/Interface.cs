/*
 * Declares the Classifieds module's business contracts, each disposable; only ICategory, IRegion
 * and IInstanceConfig declare members, and IComment and IInfo are empty.
 */
using System;
using System.Collections.Generic;

namespace QuanoRen.ClassifiedsModule
{
    public interface ICategory : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface IComment : IDisposable
    {
    }

    public interface IInfo : IDisposable
    {
    }

    public interface IRegion : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface IInstanceConfig : IDisposable
    {
        Dictionary<string, string> GetBasicSettings();
    }
}
