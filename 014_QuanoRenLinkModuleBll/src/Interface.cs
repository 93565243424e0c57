/*
 * Declares disposable Link module interfaces. Only ICategory and IRegion add a member, a Get that
 * takes an id object and returns a field dictionary, and a second, empty ITag sits in the Link
 * namespace.
 */
using System;
using System.Collections.Generic;

namespace QuanoRen.LinkModule
{
    public interface ILink : IDisposable
    {
    }

    public interface ICategory : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface IRegion : IDisposable
    {
        Dictionary<string, object> Get(object id);
    }

    public interface IIn : IDisposable
    {
    }

    public interface IOut : IDisposable
    {
    }

    public interface ITag : IDisposable
    {
    }
}

namespace QuanoRen.LinkModule.Link
{
    public interface ITag : IDisposable
    {
    }
}
