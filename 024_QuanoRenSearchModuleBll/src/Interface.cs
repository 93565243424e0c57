/*
 * Search contracts for four result kinds. Each pairs a page of rows, returned as a DataTable, with
 * a total count for the same condition, which is what paging needs.
 */
using System.Data;

namespace QuanoRen.SearchModule.Interface
{
    public interface IWeb
    {
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
    }

    public interface IImage
    {
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
    }

    public interface IMusic
    {
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
        /// <summary>
        /// Only IMusic adds GetUrl, which turns a query string into a URL string.
        /// </summary>
        string GetUrl(string query);
    }

    public interface IVideo
    {
        DataTable List(int page, int pageSize, string condition, string sort);
        DataTable ListBaidu(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
    }
}
