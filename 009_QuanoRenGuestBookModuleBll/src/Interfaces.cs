// The GuestBook module's business interfaces, with the members its business objects implement.
using System;
using System.Collections.Generic;
using System.Data;

namespace QuanoRen.GuestBookModule.Interface
{
    /// <summary>
    /// Add returns a Guid while Modify, Delete, Check and UnCheck take the int id, so a caller
    /// holding only the Guid resolves it with GetInnerIDFromGuid first; Get alone takes its id as
    /// object.
    /// </summary>
    public interface IGuestBook : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        Dictionary<string, object> Get(object id);
        Guid Add(Dictionary<string, object> item);
        void Modify(int id, Dictionary<string, object> changes);
        void Delete(int id);
        void Check(int id);
        void UnCheck(int id);
        /// <summary>
        /// GetRecordCount takes the same kind of condition string as List, so together they give
        /// one page of rows and the total it belongs to.
        /// </summary>
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
        void HtmlEncode();
    }

    /// <summary>
    /// Categories share the record members of IGuestBook, without Check, UnCheck and HtmlEncode,
    /// and add Move between two int ids.
    /// </summary>
    public interface ICategory : IDisposable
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
    /// Settings are read and written as one string-to-string dictionary, and Save is a separate
    /// member from SetBasicSettings.
    /// </summary>
    public interface IInstanceConfig : IDisposable
    {
        Dictionary<string, string> GetBasicSettings();
        void SetBasicSettings(Dictionary<string, string> value);
        void Save();
    }
}
