// Stand-in: the Jet (Access) OleDb provider the data parts were written for. The Jet engine can't be
// had here, so these classes run the parts' SQL on SQLite (Mono.Data.Sqlite). Only the Jet syntax
// SQLite lacks is rewritten; ? and @name markers bind by position, as Jet binds them; values are
// converted by the column's declared type both ways.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace QuanoRen
{
    public class OleDbParameter
    {
        public OleDbParameter(string name, OleDbType type)
        {
            ParameterName = name;
            OleDbType = type;
        }

        public string ParameterName { get; set; }
        public OleDbType OleDbType { get; set; }
        public object Value { get; set; }
    }

    public class OleDbParameterCollection : IEnumerable
    {
        private readonly List<OleDbParameter> _items = new List<OleDbParameter>();

        public OleDbParameter Add(string name, OleDbType type)
        {
            OleDbParameter p = new OleDbParameter(name, type);
            _items.Add(p);
            return p;
        }

        public OleDbParameter Add(OleDbParameter p)
        {
            _items.Add(p);
            return p;
        }

        public void Insert(int index, OleDbParameter p) { _items.Insert(index, p); }
        public void Clear() { _items.Clear(); }
        public int Count { get { return _items.Count; } }
        public OleDbParameter this[int index] { get { return _items[index]; } }

        /// <summary>
        /// A name not in the collection gives null here, unlike System.Data.OleDb, which throws
        /// IndexOutOfRangeException.
        /// </summary>
        public OleDbParameter this[string name]
        {
            get { return _items.Find(p => p.ParameterName == name); }
        }

        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class OleDbCommand : IDisposable
    {
        private readonly SqliteConnection _connection;

        /// <summary>
        /// Built on a SqliteConnection that is fixed for the command's life, unlike
        /// System.Data.OleDb, whose command takes an OleDbConnection that can be set later.
        /// </summary>
        public OleDbCommand(SqliteConnection connection)
        {
            _connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        public string CommandText { get; set; }
        public OleDbParameterCollection Parameters { get; private set; }
        internal SqliteConnection Connection { get { return _connection; } }

        internal SqliteCommand Prepare()
        {
            SqliteCommand cmd = _connection.CreateCommand();
            cmd.CommandText = JetSql.Translate(CommandText);
            foreach (OleDbParameter p in Parameters)
            {
                cmd.Parameters.Add(new SqliteParameter { Value = JetSql.ToDb(p.Value, p.OleDbType) });
            }
            return cmd;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = Prepare())
            {
                // A failure surfaces as InvalidOperationException carrying the translated SQL, not
                // as the OleDbException that System.Data.OleDb throws.
                try { return cmd.ExecuteNonQuery(); }
                catch (SqliteException e) { throw Failed(e, cmd); }
            }
        }

        /// <summary>A database error, with the statement as SQLite got it.</summary>
        private static Exception Failed(SqliteException e, SqliteCommand cmd)
        {
            return new InvalidOperationException(e.Message.Replace("\r\n", " ").Trim() + " [" + cmd.CommandText + "]", e);
        }

        public object ExecuteScalar()
        {
            using (OleDbDataReader reader = ExecuteReader())
            {
                if (!reader.Read() || reader.FieldCount == 0)
                {
                    return null;
                }
                return reader[0];
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            SqliteCommand cmd = Prepare();
            try { return new OleDbDataReader(cmd, cmd.ExecuteReader()); }
            catch (SqliteException e) { throw Failed(e, cmd); }
        }

        /// <summary>
        /// An empty body, unlike System.Data.OleDb. Each execute call here makes its own SQLite
        /// command, which ExecuteNonQuery disposes at once and a reader disposes on Close.
        /// </summary>
        public void Dispose() { }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly SqliteCommand _command;
        private readonly SqliteDataReader _reader;

        internal OleDbDataReader(SqliteCommand command, SqliteDataReader reader)
        {
            _command = command;
            _reader = reader;
        }

        public bool HasRows { get { return _reader.HasRows; } }
        public int FieldCount { get { return _reader.FieldCount; } }
        public bool Read() { return _reader.Read(); }

        public object this[int i]
        {
            get { return JetSql.FromDb(_reader.GetValue(i), _reader.GetDataTypeName(i)); }
        }

        public object this[string name]
        {
            get { return this[_reader.GetOrdinal(name)]; }
        }

        public string GetName(int i) { return _reader.GetName(i); }
        public string GetDataTypeName(int i) { return _reader.GetDataTypeName(i); }

        public void Close()
        {
            _reader.Close();
            _command.Dispose();
        }

        public void Dispose() { Close(); }
    }

    public class OleDbDataAdapter
    {
        public OleDbDataAdapter() { }
        public OleDbDataAdapter(OleDbCommand command) { SelectCommand = command; }

        public OleDbCommand SelectCommand { get; set; }

        /// <summary>
        /// Columns are added only when the table has none, and values are copied by position.
        /// System.Data.OleDb's Fill matches columns by name and by default adds any that are
        /// missing.
        /// </summary>
        public int Fill(DataTable table)
        {
            int count = 0;
            using (OleDbDataReader reader = SelectCommand.ExecuteReader())
            {
                if (table.Columns.Count == 0)
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        table.Columns.Add(reader.GetName(i), JetSql.CSType(reader.GetDataTypeName(i)));
                    }
                }
                while (reader.Read())
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < reader.FieldCount && i < table.Columns.Count; i++)
                    {
                        row[i] = reader[i] ?? DBNull.Value;
                    }
                    table.Rows.Add(row);
                    count++;
                }
            }
            return count;
        }
    }

    /// <summary>Jet to SQLite translation and value conversion.</summary>
    public static class JetSql
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        static JetSql()
        {
            SqliteFunction.RegisterFunction(typeof(LenFunction));
            SqliteFunction.RegisterFunction(typeof(NowFunction));
            SqliteFunction.RegisterFunction(typeof(DateAddFunction));
            SqliteFunction.RegisterFunction(typeof(LeftFunction));
            SqliteFunction.RegisterFunction(typeof(RightFunction));
            SqliteFunction.RegisterFunction(typeof(CStrFunction));
        }

        public static void Init() { }

        /// <summary>Declared column type to the CLR type its values are read as.</summary>
        public static Type CSType(string declared)
        {
            switch ((declared ?? string.Empty).ToUpperInvariant())
            {
                case "GUID": return typeof(Guid);
                case "COUNTER":
                case "INTEGER": return typeof(int);
                case "DATETIME": return typeof(DateTime);
                case "BIT": return typeof(bool);
                case "CURRENCY": return typeof(decimal);
                case "DOUBLE": return typeof(double);
                case "": return typeof(object);
                default: return typeof(string);
            }
        }

        public static OleDbType OleType(string declared)
        {
            switch ((declared ?? string.Empty).ToUpperInvariant())
            {
                case "GUID": return OleDbType.Guid;
                case "COUNTER":
                case "INTEGER": return OleDbType.Integer;
                case "DATETIME": return OleDbType.Date;
                case "BIT": return OleDbType.Boolean;
                case "CURRENCY": return OleDbType.Currency;
                case "DOUBLE": return OleDbType.Double;
                case "MEMO": return OleDbType.LongVarWChar;
                default: return OleDbType.VarWChar;
            }
        }

        /// <summary>A value bound to a column of the given type: text from a form is converted as Jet converts it.</summary>
        public static object ToDb(object value, OleDbType type)
        {
            string s = value as string;
            if (s == null) return ToDb(value);
            switch (type)
            {
                case OleDbType.Boolean:
                    if (s.Length == 0) return DBNull.Value;
                    // True is stored as 1 here, where Jet stores True as -1. On reading back,
                    // FromDb treats any nonzero value as true.
                    return s == "1" || s == "-1" || s.Equals("on", StringComparison.OrdinalIgnoreCase) || (s != "0" && Convert.ToBoolean(s)) ? 1 : 0;
                case OleDbType.Guid:
                    return s.Length == 0 ? (object)DBNull.Value : new Guid(s).ToString();
                case OleDbType.Date:
                    return s.Length == 0 ? (object)DBNull.Value : ToDb(Convert.ToDateTime(s, CultureInfo.InvariantCulture));
                case OleDbType.Integer:
                case OleDbType.Currency:
                case OleDbType.Double:
                    return s.Length == 0 ? (object)DBNull.Value : s;
                default:
                    return s;
            }
        }

        /// <summary>A CLR value as SQLite stores it.</summary>
        public static object ToDb(object value)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            if (value is Guid) return ((Guid)value).ToString();
            if (value is DateTime) return ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? 1 : 0;
            if (value is decimal) return (double)(decimal)value;
            if (value is Enum) return Convert.ToInt32(value);
            return value;
        }

        /// <summary>A stored value as the CLR type of its declared column type.</summary>
        public static object FromDb(object value, string declared)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            Type type = CSType(declared);
            if (type == typeof(object) || type.IsInstanceOfType(value)) return value;
            if (type == typeof(Guid))
            {
                if (value is byte[]) return new Guid((byte[])value);
                string s = value.ToString();
                return s.Length == 0 ? (object)DBNull.Value : new Guid(s);
            }
            if (type == typeof(DateTime))
            {
                return value is string ? ParseDate((string)value) : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                if (value is string) return ((string)value).Equals("true", StringComparison.OrdinalIgnoreCase) || (string)value == "1" || (string)value == "-1";
                return Convert.ToInt64(value) != 0;
            }
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public static DateTime ParseDate(string s)
        {
            DateTime d;
            if (DateTime.TryParseExact(s, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            return DateTime.Parse(s, CultureInfo.InvariantCulture);
        }

        private static readonly Regex Top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase);
        private static readonly Regex DateLiteral = new Regex(@"#([^#']+)#");
        private static readonly Regex Literal = new Regex(@"'(?:[^']|'')*'");
        private static readonly Regex Plus = new Regex(@"^\s*\+|\+\s*$");
        private static readonly Regex Marker = new Regex(@"@[A-Za-z_]\w*");
        private static readonly Regex JetCall = new Regex(@"\b(Left|Right)\s*\(", RegexOptions.IgnoreCase);
        private static readonly Regex GuidLiteral = new Regex(@"(?<![\w-])\{?([0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12})\}?(?![\w-])");

        /// <summary>Outside string literals: ? and @name markers become positional ?, #date# and {guid} become text literals.</summary>
        private static string TranslateCode(string code)
        {
            code = Marker.Replace(code, "?");
            // Left and Right are keywords in SQLite (LEFT/RIGHT JOIN): their calls go to the registered functions
            code = JetCall.Replace(code, m => "JET" + m.Groups[1].Value.ToUpperInvariant() + "(");
            code = DateLiteral.Replace(code, m => "'" + ParseDate(m.Groups[1].Value).ToString(DateFormat, CultureInfo.InvariantCulture) + "'");
            return GuidLiteral.Replace(code, m => "'" + m.Groups[1].Value.ToLowerInvariant() + "'");
        }

        /// <summary>Rewrites the Jet syntax SQLite lacks: TOP n, #date# literals, markers, string +.</summary>
        public static string Translate(string sql)
        {
            if (sql == null) return null;
            StringBuilder sb = new StringBuilder();
            int last = 0;
            foreach (Match literal in Literal.Matches(sql))
            {
                // Jet joins strings with +; SQLite with ||: a + outside the literals, next to one
                sb.Append(Plus.Replace(TranslateCode(sql.Substring(last, literal.Index - last)), " || "));
                sb.Append(literal.Value);
                last = literal.Index + literal.Length;
            }
            sb.Append(Plus.Replace(TranslateCode(sql.Substring(last)), " || "));
            sql = sb.ToString();
            // SELECT TOP n ... → SELECT ... LIMIT n at the end of that SELECT
            Match top;
            while ((top = Top.Match(sql)).Success)
            {
                string head = "SELECT" + top.Groups[1].Value + " ";
                int start = top.Index + top.Length;
                int depth = 0, end = sql.Length;
                for (int i = start; i < sql.Length; i++)
                {
                    char c = sql[i];
                    if (c == '\'') { i = sql.IndexOf('\'', i + 1); if (i < 0) break; }
                    else if (c == '(') depth++;
                    else if (c == ')') { if (depth == 0) { end = i; break; } depth--; }
                }
                // LIMIT n returns exactly n rows, unlike Jet, whose TOP n also returns rows tied
                // with the last one on the ORDER BY.
                sql = sql.Substring(0, top.Index) + head + sql.Substring(start, end - start) + " LIMIT " + top.Groups[2].Value + sql.Substring(end);
            }
            return sql;
        }

        [SqliteFunction(Name = "LEN", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class LenFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return args[0] == null || args[0] is DBNull ? (object)DBNull.Value : args[0].ToString().Length;
            }
        }

        [SqliteFunction(Name = "JETLEFT", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class LeftFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull) return DBNull.Value;
                string s = args[0].ToString();
                return s.Substring(0, Math.Max(0, Math.Min(s.Length, Convert.ToInt32(args[1]))));
            }
        }

        [SqliteFunction(Name = "JETRIGHT", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class RightFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull) return DBNull.Value;
                string s = args[0].ToString();
                int n = Math.Max(0, Math.Min(s.Length, Convert.ToInt32(args[1])));
                return s.Substring(s.Length - n);
            }
        }

        [SqliteFunction(Name = "CSTR", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class CStrFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return args[0] == null || args[0] is DBNull ? (object)DBNull.Value : Convert.ToString(args[0], CultureInfo.InvariantCulture);
            }
        }

        [SqliteFunction(Name = "NOW", Arguments = 0, FuncType = FunctionType.Scalar)]
        private class NowFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
            }
        }

        [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class DateAddFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[2] == null || args[2] is DBNull) return DBNull.Value;
                DateTime d = args[2] is string ? ParseDate((string)args[2]) : Convert.ToDateTime(args[2]);
                double n = Convert.ToDouble(args[1], CultureInfo.InvariantCulture);
                // Any interval not listed adds days. That matches Jet for d, y and w, but Jet's q
                // adds quarters, whereas here it adds days.
                switch (args[0].ToString().ToLowerInvariant())
                {
                    case "yyyy": d = d.AddYears((int)n); break;
                    case "m": d = d.AddMonths((int)n); break;
                    case "ww": d = d.AddDays(7 * n); break;
                    case "h": d = d.AddHours(n); break;
                    case "n": d = d.AddMinutes(n); break;
                    case "s": d = d.AddSeconds(n); break;
                    default: d = d.AddDays(n); break;
                }
                return d.ToString(DateFormat, CultureInfo.InvariantCulture);
            }
        }
    }
}
