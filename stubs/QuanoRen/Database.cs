// Stand-in: the host's site database. One SQLite file under the site's App_Data, built at first use
// from App_Data/schema/*.sql (the system schema with the sample site's rows, then every part's
// schema.sql), in file-name order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace QuanoRen
{
    public static class Database
    {
        private static readonly object Sync = new object();
        private static Dictionary<string, string> _types;
        private static string _builtFor;

        public static string FilePath
        {
            get { return Path.Combine(Manager.SiteRoot, "App_Data", "site.db"); }
        }

        public static SqliteConnection Open()
        {
            JetSql.Init();
            string file = FilePath;
            lock (Sync)
            {
                if (_builtFor != file || !File.Exists(file))
                {
                    if (!File.Exists(file)) Build(file);
                    _types = LoadTypes(file);
                    _builtFor = file;
                }
            }
            SqliteConnection connection = new SqliteConnection("Data Source=" + file + ";Version=3;");
            connection.Open();
            using (SqliteCommand pragma = connection.CreateCommand())
            {
                pragma.CommandText = "PRAGMA busy_timeout=5000;";
                pragma.ExecuteNonQuery();
            }
            return connection;
        }

        private static void Build(string file)
        {
            string folder = Path.Combine(Path.GetDirectoryName(file), "schema");
            string[] scripts = Directory.GetFiles(folder, "*.sql");
            Array.Sort(scripts, StringComparer.Ordinal);
            string temp = file + ".new";
            if (File.Exists(temp)) File.Delete(temp);
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + temp + ";Version=3;"))
            {
                connection.Open();
                foreach (string script in scripts)
                {
                    using (SqliteCommand cmd = connection.CreateCommand())
                    {
                        // an auto-number id: SQLite numbers a rowid alias itself
                        cmd.CommandText = Regex.Replace(File.ReadAllText(script), @"\bCOUNTER\b(\s+PRIMARY\s+KEY)?", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
                        try { cmd.ExecuteNonQuery(); }
                        catch (SqliteException e) { throw new InvalidDataException(Path.GetFileName(script) + ": " + e.Message, e); }
                    }
                }
            }
            File.Move(temp, file);
        }

        private static Dictionary<string, string> LoadTypes(string file)
        {
            Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file + ";Version=3;"))
            {
                connection.Open();
                List<string> tables = new List<string>();
                using (SqliteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                    using (SqliteDataReader r = cmd.ExecuteReader())
                        while (r.Read()) tables.Add(r.GetString(0));
                }
                foreach (string table in tables)
                {
                    using (SqliteCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA table_info(\"" + table + "\")";
                        using (SqliteDataReader r = cmd.ExecuteReader())
                            while (r.Read()) types[r.GetString(1)] = r.GetString(2);
                    }
                }
            }
            return types;
        }

        /// <summary>The declared type of a column id; a language column is found by id + lang, or any language.</summary>
        public static string DeclaredType(string id, string lang)
        {
            if (_types == null) Open().Dispose();
            string type;
            if (_types.TryGetValue(id, out type)) return type;
            if (lang == null) return null;
            if (_types.TryGetValue(id + lang, out type)) return type;
            foreach (KeyValuePair<string, string> pair in _types)
            {
                if (pair.Key.StartsWith(id, StringComparison.OrdinalIgnoreCase) && pair.Key.Length > id.Length && char.IsLetter(pair.Key[id.Length]))
                    return pair.Value;
            }
            return null;
        }
    }
}
