// The Article module's data interfaces, with the members its business objects call.
using System;
using System.Data;

namespace QuanoRen.ArticleModule.Dal
{
    /// <summary>
    /// Adds to IDalBase only ordering within the recommend and hold lists, the hit/up/down counters
    /// and Replace; members of the business IArticle such as Check and Hold have no counterpart
    /// here.
    /// </summary>
    public interface IArticle : IDalBase
    {
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        void IncrementHitCount(int id);
        void IncrementUp(int id);
        void IncrementDown(int id);
        int GetHitCount(int id);
        int GetUp(int id);
        int GetDown(int id);
        void Replace(string property, string from, string to);
    }

    public interface IArticleCategory : IDalBase
    {
        void Move(int from, int to);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
    }

    public interface IArticleComment : IDalBase
    {
    }

    public interface IFile : IDalBase
    {
    }

    public interface ISpecial : IDalBase
    {
    }

    public interface ITag : IDalBase
    {
        void IncrementHitCount(int id);
        int GetHitCount(int id);
    }
}

namespace QuanoRen.ArticleModule.Dal.Article
{
    /// <summary>
    /// Its three members match the extra members of the business Article.ITag one for one, with the
    /// same signatures.
    /// </summary>
    public interface ITag : IDalBase
    {
        void Delete(Guid articleID, Guid tagID);
        DataTable FilterList(int page, int pageSize, string sort);
        int GetFilterRecordCount();
    }
}
