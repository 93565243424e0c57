// The Article module's business interfaces, with the members its business objects implement.
using System;
using System.Collections.Generic;
using System.Data;

namespace QuanoRen.ArticleModule
{
    /// <summary>
    /// The broadest contract in this module: besides the shared lookup, CRUD and listing members it
    /// has Check, Recommend and Hold with their reversals, MoveRecommend and MoveHold, hit/up/down
    /// counters and Replace.
    /// </summary>
    public interface IArticle : IDisposable
    {
        /// <summary>
        /// This pair converts between the Guid that Add returns and the int id that Modify, Delete
        /// and the toggle methods take.
        /// </summary>
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        /// <summary>
        /// The id is untyped so either key form can be passed; in the Down module's data classes
        /// below, a Guid value selects the Guid column and any other value the int column.
        /// </summary>
        Dictionary<string, object> Get(object id);
        Guid Add(Dictionary<string, object> item);
        void Modify(int id, Dictionary<string, object> changes);
        void Delete(int id);
        void Recycle(int id);
        void Recover(int id);
        void Check(int id);
        void UnCheck(int id);
        void Recommend(int id);
        void UnRecommend(int id);
        void Hold(int id);
        void UnHold(int id);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        /// <summary>
        /// List and GetRecordCount take the same condition text, so a page and its total count can
        /// be requested with one filter.
        /// </summary>
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
        /// <summary>
        /// uploadFile is passed by reference, so the implementation can hand a changed value back
        /// to the caller; UploadPicture and IFile.Upload have the same shape.
        /// </summary>
        void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast);
        /// <summary>
        /// Each Increment method here has a matching int getter, such as IncrementHitCount with
        /// GetHitCount.
        /// </summary>
        void IncrementHitCount(int id);
        void IncrementUp(int id);
        void IncrementDown(int id);
        int GetHitCount(int id);
        int GetUp(int id);
        int GetDown(int id);
        /// <summary>
        /// Takes a property name and from/to text; the data-layer IArticle declares the same
        /// signature.
        /// </summary>
        void Replace(string property, string from, string to);
    }

    /// <summary>
    /// Unlike IArticle it has Display and UnDisplay instead of Check and UnCheck, and a plain Move
    /// alongside MoveRecommend and MoveHold.
    /// </summary>
    public interface IArticleCategory : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        Dictionary<string, object> Get(object id);
        Guid Add(Dictionary<string, object> item);
        void Modify(int id, Dictionary<string, object> changes);
        void Delete(int id);
        void Display(int id);
        void UnDisplay(int id);
        void Recommend(int id);
        void UnRecommend(int id);
        void Hold(int id);
        void UnHold(int id);
        void Move(int from, int to);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
        void UploadPicture(string fieldName, ref string uploadFile, bool isLast);
    }

    /// <summary>
    /// Comment contract: the shared lookup, CRUD and listing members plus Check and UnCheck, with
    /// no ordering or counters.
    /// </summary>
    public interface IArticleComment : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        Dictionary<string, object> Get(object id);
        Guid Add(Dictionary<string, object> item);
        void Modify(int id, Dictionary<string, object> changes);
        void Delete(int id);
        void Check(int id);
        void UnCheck(int id);
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
    }

    public interface IFile : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        Dictionary<string, object> Get(object id);
        Guid Add(Dictionary<string, object> item);
        void Modify(int id, Dictionary<string, object> changes);
        void Delete(int id);
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
        void Upload(string fieldName, ref string uploadFile, bool isLast);
    }

    public interface ISpecial : IDisposable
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
    /// The module-level ITag adds hit counting; the ITag in the Article namespace below is a
    /// separate contract with different extra members.
    /// </summary>
    public interface ITag : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        Dictionary<string, object> Get(object id);
        Guid Add(Dictionary<string, object> item);
        void Modify(int id, Dictionary<string, object> changes);
        void Delete(int id);
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
        void IncrementHitCount(int id);
        int GetHitCount(int id);
    }

    /// <summary>
    /// Settings are read and written as a whole string dictionary, and Save is a separate call.
    /// </summary>
    public interface IInstanceConfig : IDisposable
    {
        Dictionary<string, string> GetBasicSettings();
        void SetBasicSettings(Dictionary<string, string> value);
        void Save();
    }
}

namespace QuanoRen.ArticleModule.Article
{
    public interface ITag : IDisposable
    {
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        Dictionary<string, object> Get(object id);
        Guid Add(Dictionary<string, object> item);
        void Modify(int id, Dictionary<string, object> changes);
        void Delete(int id);
        /// <summary>
        /// This second Delete overload addresses the record by an article Guid and a tag Guid
        /// together instead of by int id.
        /// </summary>
        void Delete(Guid articleID, Guid tagID);
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
        /// <summary>
        /// FilterList and GetFilterRecordCount take no condition, unlike List and GetRecordCount;
        /// the data-layer Dal.Article.ITag declares the same three extra members.
        /// </summary>
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }
}
