// Stand-in: the host framework's data-object base for the OleDb data parts and its IDalBase
// contract. Column and table ids are the SQLite names; a language-dependent column stands once per
// site language as id + language code; types come from the columns' declared types.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace QuanoRen
{
    /// <summary>What the Bll objects call on every data object.</summary>
    public interface IDalBase
    {
        bool CheckRight { get; set; }
        void BeginWork(int instanceID, string lang, bool checkRight, string database);
        void EndWork();
        int GetInnerIDFromGuid(Guid guid);
        Guid GetGuidFromInnerID(object id);
        Dictionary<string, object> Get(object id);
        void Add(Dictionary<string, object> item);
        void Modify(int id, Dictionary<string, object> changes);
        void Delete(int id);
        DataTable List(int page, int pageSize, string condition, string sort);
        int GetRecordCount(string condition);
    }

    public class OleDbBase : IDisposable
    {
        private SqliteConnection _connection;
        private Manager _manager;

        public OleDbBase() { }

        /// <summary>Opens the site database for one unit of work.</summary>
        public virtual void BeginWork(int instanceID, string lang, bool checkRight, string database)
        {
            InstanceID = instanceID;
            Lang = lang;
            CheckRight = checkRight;
            if (_connection == null)
            {
                _connection = Database.Open();
                Command = new OleDbCommand(_connection);
            }
        }

        public virtual void EndWork()
        {
            if (DataReader != null)
            {
                DataReader.Dispose();
                DataReader = null;
            }
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        public void Dispose() { EndWork(); }

        public OleDbCommand Command { get; set; }
        public OleDbDataReader DataReader { get; set; }
        public string Lang { get; set; }
        public bool CheckRight { get; set; }
        public int InstanceID { get; set; }

        public Manager Manager
        {
            get { return _manager ?? (_manager = new Manager()); }
            set { _manager = value; }
        }

        public string MapTable(string id) { return id; }
        public string MapColumn(string id) { return id; }
        public string MapColumn(string id, string lang) { return id + lang; }
        public OleDbType MapType(string id) { return JetSql.OleType(Database.DeclaredType(id, Lang)); }
        public Type MapCSType(string id) { return JetSql.CSType(Database.DeclaredType(id, Lang)); }

        /// <summary>INSERT: the column list and the ? list, with a parameter for each value.</summary>
        public void PrepareParameters(StringBuilder columns, StringBuilder values, Dictionary<string, object> item)
        {
            foreach (KeyValuePair<string, object> pair in item)
            {
                if (columns.Length > 0) columns.Append(",");
                if (values.Length > 0) values.Append(",");
                columns.Append(ColumnFor(pair.Key));
                values.Append("?");
                Command.Parameters.Add("@" + pair.Key, MapType(pair.Key)).Value = pair.Value;
            }
        }

        /// <summary>UPDATE: col=? pairs appended after SET, with a parameter for each value.</summary>
        public void PrepareParameters(StringBuilder sql, Dictionary<string, object> changes)
        {
            bool first = true;
            foreach (KeyValuePair<string, object> pair in changes)
            {
                if (!first) sql.Append(",");
                first = false;
                sql.Append(ColumnFor(pair.Key) + "=?");
                Command.Parameters.Add("@" + pair.Key, MapType(pair.Key)).Value = pair.Value;
            }
        }

        private static readonly Regex ColumnId = new Regex(@"(?<![\w.])P\d+_\d+_\d+(?![\w])");

        /// <summary>Points the column ids of a condition at their stored columns (language, alias).</summary>
        public void ParseCondition(StringBuilder condition, string alias)
        {
            string parsed = ParseIds(condition.ToString(), alias);
            condition.Length = 0;
            condition.Append(parsed);
        }

        public void ParseCondition(StringBuilder condition) { ParseCondition(condition, ""); }

        public string ParseSort(string sort, string alias) { return ParseIds(sort, alias); }

        public string ParseSort(string sort) { return ParseSort(sort, ""); }

        private string ParseIds(string text, string alias)
        {
            string prefix = string.IsNullOrEmpty(alias) || alias == "{}" ? "" : alias + ".";
            StringBuilder sb = new StringBuilder();
            int last = 0;
            // ids inside string literals stay as they are
            foreach (Match literal in Regex.Matches(text, @"'(?:[^']|'')*'"))
            {
                sb.Append(ColumnId.Replace(text.Substring(last, literal.Index - last), m => IsColumn(m.Value) ? prefix + ColumnFor(m.Value) : m.Value));
                sb.Append(literal.Value);
                last = literal.Index + literal.Length;
            }
            sb.Append(ColumnId.Replace(text.Substring(last), m => IsColumn(m.Value) ? prefix + ColumnFor(m.Value) : m.Value));
            return sb.ToString();
        }

        /// <summary>Whether an id names a stored column; other ids (computed list columns) stay for the caller to rewrite.</summary>
        private bool IsColumn(string id)
        {
            return Database.DeclaredType(id, null) != null || Database.DeclaredType(id + Lang, null) != null;
        }

        /// <summary>A column id as stored: id itself, or id + Lang for a language-dependent column.</summary>
        private string ColumnFor(string id)
        {
            if (Database.DeclaredType(id, null) == null && Database.DeclaredType(id + Lang, null) != null)
            {
                return id + Lang;
            }
            return id;
        }
    }
}

namespace QuanoRen.Base
{
    /// <summary>The same base, as some data files name it.</summary>
    public class OleDbBase : QuanoRen.OleDbBase
    {
    }
}
