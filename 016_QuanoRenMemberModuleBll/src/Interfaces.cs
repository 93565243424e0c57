// The Member module's Bll interfaces, with the members its objects implement and its callers use.
using System;
using System.Collections.Generic;
using System.Data;

namespace QuanoRen.MemberModule
{
    /// <summary>
    /// Beyond the common lookup and edit members, IMember adds lock, recycle and check operations
    /// by int id, four existence tests on a single string, and account methods that take a
    /// checkCode.
    /// </summary>
    public interface IMember : IDisposable
    {
        /// <summary>
        /// The OleDb Dal classes in this document answer the same pair with 0 and Guid.Empty when
        /// no row matches.
        /// </summary>
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        Dictionary<string, object> Get(object id);
        /// <summary>
        /// Add returns a Guid here, while the OleDb Add methods shown return void.
        /// </summary>
        Guid Add(Dictionary<string, object> item);
        void Modify(int id, Dictionary<string, object> changes);
        void Delete(int id);
        void Lock(int id);
        void UnLock(int id);
        void Recycle(int id);
        void Recover(int id);
        void Check(int id);
        /// <summary>
        /// In the OleDb List methods shown, page counts from 1 and pageSize -1 turns paging off.
        /// </summary>
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
        bool IsNameExist(string name);
        bool IsEmailExist(string email);
        bool IsIdentityExist(string identity);
        bool IsPageIDExist(string pageID);
        Guid Register(Dictionary<string, object> item, string checkCode);
        /// <summary>
        /// Login returns nothing here, whereas the Dal IMember.Login returns a dictionary.
        /// </summary>
        void Login(string name, string password, int minutes, string checkCode);
        string GetQuestion(string name, string checkCode);
        string AnswerQuestion(string name, string passwordAnswer, string checkCode);
        void SendPasswordToMail(string name, string checkCode);
        string Encrypt(string src);
    }

    /// <summary>
    /// IIndustry and IRegion declare identical members, Move(from, to) included; ISex has the same
    /// set without Move.
    /// </summary>
    public interface IIndustry : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        Dictionary<string, object> Get(object id);
        Guid Add(Dictionary<string, object> item);
        void Modify(int id, Dictionary<string, object> changes);
        void Delete(int id);
        void Move(int from, int to);
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
    }

    public interface IRegion : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        Dictionary<string, object> Get(object id);
        Guid Add(Dictionary<string, object> item);
        void Modify(int id, Dictionary<string, object> changes);
        void Delete(int id);
        void Move(int from, int to);
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
    }

    public interface ISex : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        Dictionary<string, object> Get(object id);
        Guid Add(Dictionary<string, object> item);
        void Modify(int id, Dictionary<string, object> changes);
        void Delete(int id);
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
    }

    /// <summary>
    /// Settings are read and written as one string-to-string dictionary.
    /// </summary>
    public interface IInstanceConfig : IDisposable
    {
        Dictionary<string, string> GetBasicSettings();
        void SetBasicSettings(Dictionary<string, string> value);
    }
}

namespace QuanoRen.MemberModule.Member
{
    /// <summary>
    /// IMoney and IPoint declare identical members: no Get or Modify, and a decimal GetBalance
    /// looked up by member Guid.
    /// </summary>
    public interface IMoney : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        Guid Add(Dictionary<string, object> item);
        void Delete(int id);
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
        decimal GetBalance(Guid memberID);
    }

    public interface IPoint : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        Guid Add(Dictionary<string, object> item);
        void Delete(int id);
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
        decimal GetBalance(Guid memberID);
    }
}
