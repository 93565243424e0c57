// The Member module's Dal interfaces: the framework's IDalBase and what the Bll calls beyond it.
using System;
using System.Collections.Generic;

namespace QuanoRen.MemberModule.Dal
{
    public interface IMember : IDalBase
    {
        Dictionary<string, object> Login(string name, string password);
    }

    public interface IIndustry : IDalBase
    {
        void Move(int from, int to);
    }

    public interface IRegion : IDalBase
    {
        void Move(int from, int to);
    }

    public interface ISex : IDalBase
    {
    }
}

namespace QuanoRen.MemberModule.Dal.Member
{
    public interface IMoney : IDalBase
    {
        decimal GetBalance(Guid memberID);
    }

    public interface IPoint : IDalBase
    {
        decimal GetBalance(Guid memberID);
    }
}
