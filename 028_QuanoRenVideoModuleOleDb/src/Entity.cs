/*
 * Reads and writes one entity table through OleDb, with every table and column name given to the
 * constructor and passed through MapTable or MapColumn before it enters SQL. All methods share the
 * inherited Command and DataReader, so each clears the parameters and sets its own text before
 * executing, and closes any reader it opens before returning normally. Rows belong to languages:
 * Add stamps the current Lang, Modify appends it, and List and GetRecordCount only see rows tagged
 * with it. Recommended and held flags arrive as booleans and are stored as order numbers, which
 * Move shifts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;

namespace QuanoRen.VideoModule.OleDb
{
    /// <summary>
    /// An entity table after Person: Get and List read the same columns (a page ID falls back to the
    /// inner ID, a GUID reference to Guid.Empty), rows are kept per language in a |en|zh| column,
    /// IsRecommended/IsHeld flags stand for order numbers (0: not), counters and text replacement.
    /// </summary>
    public abstract class Entity : OleDbBase
    {
        /// <summary>
        /// _langs names the column holding the |lang|lang| list; _pageID is a string key that Get
        /// tries before the GUID and inner ID, and _creatorID is the column tested for self-limited
        /// users.
        /// </summary>
        private readonly string _table, _guid, _id, _langs, _pageID, _creatorID;
        /// <summary>
        /// Columns fixes the order of values in Get and List, and ReadColumn's page-ID fallback
        /// reads reader position 1, so the inner ID must be listed second; LangColumns are read in
        /// the current Lang and GuidColumns turn NULL into Guid.Empty.
        /// </summary>
        private readonly string[] Columns, LangColumns, GuidColumns;
        /// <summary>
        /// Each entry is a pair [flag, order]: the boolean key callers send and the order column
        /// that stands for it.
        /// </summary>
        private readonly string[][] _orders;

        protected Entity(string table, string guid, string id, string langs, string pageID, string creatorID,
            string[] columns, string[] langColumns, string[] guidColumns, string[][] orders)
        {
            _table = table; _guid = guid; _id = id; _langs = langs; _pageID = pageID; _creatorID = creatorID;
            Columns = columns; LangColumns = langColumns; GuidColumns = guidColumns; _orders = orders;
        }

        /// <summary>
        /// Builds the column list that follows SELECT or SELECT TOP 1: a space before the first
        /// entry and commas between, each prefixed by alias, so Columns {A, B} with alias "s." give
        /// " s.A,s.B" after mapping; LangColumns are mapped for the current Lang.
        /// </summary>
        private string SelectColumns(string alias)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string column in Columns)
            {
                sb.Append(sb.Length == 0 ? " " : ",");
                sb.Append(alias + (Array.IndexOf(LangColumns, column) >= 0 ? MapColumn(column, Lang) : MapColumn(column)));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Converts a NULL read at position i: a GUID column gives Guid.Empty and the page-ID
        /// column gives the inner ID at position 1; any other NULL comes back as DBNull.
        /// </summary>
        private object ReadColumn(int i)
        {
            string column = Columns[i];
            if (DataReader[i] == DBNull.Value)
            {
                if (Array.IndexOf(GuidColumns, column) >= 0)
                    return Guid.Empty;
                if (column == _pageID)
                    return DataReader[1];
            }
            return DataReader[i];
        }

        /// <summary>
        /// Returns 0 when no row has the GUID, since ExecuteScalar gives null for an empty result.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + _guid, MapType(_guid)).Value = guid;
            Command.CommandText = "SELECT " + MapColumn(_id) + " FROM " + MapTable(_table) + " WHERE " + MapColumn(_guid) + "=?";
            object o = Command.ExecuteScalar();
            if (o == null)
                return 0;
            return (int)o;
        }

        /// <summary>
        /// Guid.Empty stands for no matching row.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + _id, MapType(_id)).Value = id;
            Command.CommandText = "SELECT " + MapColumn(_guid) + " FROM " + MapTable(_table) + " WHERE " + MapColumn(_id) + "=?";
            object o = Command.ExecuteScalar();
            if (o == null)
                return Guid.Empty;
            return (Guid)o;
        }

        /// <summary>
        /// Finds one row and returns its Columns as a dictionary, or null when nothing matches. A
        /// string is tried as a page ID first; if that finds nothing, a GUID-shaped string is
        /// retried as a GUID, a digit-only string as an inner ID, and anything else gives null. A
        /// Guid or other value goes straight to the second query. With CheckRight on and a
        /// self-limited user, only rows that user created are seen.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder("SELECT TOP 1" + SelectColumns("") + " FROM " + MapTable(_table));
            bool found = false;
            if (id is string)
            {
                // sb itself is not changed here, so a retry below starts again from the bare
                // SELECT.
                Command.CommandText = sb + " WHERE " + MapColumn(_pageID) + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + _pageID, MapType(_pageID)).Value = id;
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        Command.CommandText += " AND " + MapColumn(_creatorID) + "=?";
                        Command.Parameters.Add("@" + _creatorID, MapType(_creatorID)).Value = new Guid(user["ID"]);
                    }
                }
                // When this finds a row the reader stays open and is read at the end of the
                // method.
                DataReader = Command.ExecuteReader();
                found = DataReader.HasRows;
                if (!found)
                {
                    DataReader.Close();
                    // Both the hyphenated and the plain 32-hex-digit form match, with or without
                    // braces, and become a Guid for the GUID query.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                        id = new Guid(id.ToString());
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                        return null;
                }
            }

            if (!found)
            {
                Command.Parameters.Clear();
                if (id is Guid)
                {
                    sb.Append(" WHERE " + MapColumn(_guid) + "=?");
                    Command.Parameters.Add("@" + _guid, MapType(_guid)).Value = id;
                }
                else
                {
                    // A digit-only string arrives here unchanged as the value of the inner-ID
                    // parameter.
                    sb.Append(" WHERE " + MapColumn(_id) + "=?");
                    Command.Parameters.Add("@" + _id, MapType(_id)).Value = id;
                }
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        sb.Append(" AND " + MapColumn(_creatorID) + "=?");
                        Command.Parameters.Add("@" + _creatorID, MapType(_creatorID)).Value = new Guid(user["ID"]);
                    }
                }
                Command.CommandText = sb.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }

            // Only the first row is read, and TOP 1 already limits the result to one.
            DataReader.Read();
            for (int i = 0; i < Columns.Length; i++)
                item[Columns[i]] = ReadColumn(i);
            DataReader.Close();
            return item;
        }

        /// <summary>IsRecommended/IsHeld as the next order number, or 0.</summary>
        private void SetOrder(Dictionary<string, object> item, string flag, string order)
        {
            // Only items that carry the flag are touched, so a Modify without it leaves the order
            // column as it is.
            if (!item.ContainsKey(flag))
                return;
            // A true flag always takes a fresh number past the highest, even for a row that
            // already had one: a highest of 7 gives 8, and on an empty table or all-NULL column
            // MAX is NULL, so the row gets 1.
            if (Convert.ToBoolean(item[flag]))
            {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT MAX(" + MapColumn(order) + ") + 1 FROM " + MapTable(_table);
                object o = Command.ExecuteScalar();
                item[order] = o == null || o == DBNull.Value ? 1 : o;
            }
            else
            {
                item[order] = 0;
            }
            // The flag is removed because it is no column of its own; only the order column is
            // written.
            item.Remove(flag);
        }

        public void Add(Dictionary<string, object> item)
        {
            // A new row belongs to the current language only, for example "|en|".
            item[_langs] = "|" + Lang + "|";
            // Flags become order numbers before PrepareParameters sees the item, and the caller's
            // dictionary is changed in place.
            foreach (string[] order in _orders)
                SetOrder(item, order[0], order[1]);

            Command.Parameters.Clear();
            StringBuilder ids = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(ids, values, item);
            Command.CommandText = "INSERT INTO " + MapTable(_table) + "(" + ids + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        public virtual void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + _id, MapType(_id)).Value = id;
            Command.CommandText = "SELECT " + MapColumn(_langs) + " FROM " + MapTable(_table) + " WHERE " + MapColumn(_id) + "=?";
            object o = Command.ExecuteScalar();
            // A missing row or NULL list starts from "|", so Lang zh gives "|zh|"; "|en|" becomes
            // "|en|zh|"; a list already holding the language is left out of the update.
            string lang = o == null || o == DBNull.Value ? "|" : o.ToString();
            if (!lang.Contains("|" + Lang + "|"))
                changes[_langs] = lang + Lang + "|";
            foreach (string[] order in _orders)
                SetOrder(changes, order[0], order[1]);
            // Nothing is written when the language was already present and no changes remain after
            // flag conversion.
            if (changes.Count == 0)
                return;

            StringBuilder sb = new StringBuilder("UPDATE " + MapTable(_table) + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // The ID parameter goes last because its ? is the last one in the text, after the SET
            // placeholders.
            Command.Parameters.Add("@" + _id, MapType(_id)).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn(_id) + "=?";
            Command.ExecuteNonQuery();
        }

        public virtual void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + _id, MapType(_id)).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable(_table) + " WHERE " + MapColumn(_id) + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves the row with inner ID from to the order position held by the row with inner ID to,
        /// shifting the rows between by one. For from at 5 and to at 2, orders 2 to 4 become 3 to 5
        /// and the moved row takes 2; for from at 2 and to at 5, orders 3 to 5 become 2 to 4 and
        /// the moved row takes 5.
        /// </summary>
        protected void Move(string order, int from, int to)
        {
            if (from == to)
                return;
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + _id, MapType(_id));
            Command.CommandText = "SELECT " + MapColumn(order) + " FROM " + MapTable(_table) + " WHERE " + MapColumn(_id) + "=?";
            // One parameter serves both lookups; only its value changes between them.
            Command.Parameters["@" + _id].Value = to;
            // Convert.ToInt32 turns a null result, meaning no such row, into 0.
            int toIndex = Convert.ToInt32(Command.ExecuteScalar());
            Command.Parameters["@" + _id].Value = from;
            int fromIndex = Convert.ToInt32(Command.ExecuteScalar());
            Command.Parameters.Clear();
            // Parameters are positional, so the target index must be added before the source index
            // to match the first ? in either UPDATE.
            Command.Parameters.Add("@P1", OleDbType.Integer).Value = toIndex;
            if (fromIndex > toIndex)
            {
                Command.Parameters.Add("@P2", OleDbType.Integer).Value = fromIndex;
                Command.CommandText = "UPDATE " + MapTable(_table) + " SET " + MapColumn(order) + "=" + MapColumn(order) + "+1 WHERE " + MapColumn(order) + ">=? AND " + MapColumn(order) + "<?";
            }
            else
            {
                Command.Parameters.Add("@P2", OleDbType.Integer).Value = fromIndex;
                Command.CommandText = "UPDATE " + MapTable(_table) + " SET " + MapColumn(order) + "=" + MapColumn(order) + "-1 WHERE " + MapColumn(order) + "<=? AND " + MapColumn(order) + ">?";
            }
            Command.ExecuteNonQuery();
            Command.Parameters.Clear();
            // Both shifts exclude fromIndex itself, so the moved row still holds its old number
            // and is set directly here.
            Command.Parameters.Add("@" + order, MapType(order)).Value = toIndex;
            Command.Parameters.Add("@" + _id, MapType(_id)).Value = from;
            Command.CommandText = "UPDATE " + MapTable(_table) + " SET " + MapColumn(order) + "=? WHERE " + MapColumn(_id) + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>The WHERE clause of List and GetRecordCount, with its parameters added.</summary>
        private string ParseListCondition(string condition)
        {
            Command.Parameters.Clear();
            // The language test comes first in the clause, so its parameter is added first; a row
            // tagged "|en|zh|" matches the pattern "%|zh|%".
            StringBuilder where = new StringBuilder(" WHERE s." + MapColumn(_langs) + " LIKE ?");
            Command.Parameters.Add("@" + _langs, MapType(_langs)).Value = "%|" + Lang + "|%";
            if (!string.IsNullOrEmpty(condition))
            {
                StringBuilder c = new StringBuilder(condition);
                foreach (string[] flag in _orders)
                {
                    // Only the first occurrence of each flag is rewritten; it must stand at the
                    // start or after a space or '(' and end before a space, ')' or the end. A flag
                    // set to true or 1 becomes its order column with ">0", and false or 0 gives
                    // "=0".
                    Match m = Regex.Match(c.ToString(), @"(?<=(^|\s|\())" + flag[0] + @"\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase);
                    if (m.Success)
                    {
                        c.Remove(m.Index, m.Length);
                        string v = m.Groups["v"].Value.ToLower();
                        c.Insert(m.Index, flag[1] + (v == "true" || v == "1" ? ">0" : "=0"));
                    }
                }
                ParseCondition(c, "s");
                where.Append(" AND (" + c + ")");
            }
            // The creator test comes last in the clause, so its parameter is added last.
            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    where.Append(" AND s." + MapColumn(_creatorID) + "=?");
                    Command.Parameters.Add("@" + _creatorID, MapType(_creatorID)).Value = new Guid(user["ID"]);
                }
            }
            return where.ToString();
        }

        /// <summary>
        /// Returns one page of rows in the current language, shaped by Columns. The query asks for
        /// TOP page*pageSize rows and the reader skips the first (page-1)*pageSize, so page 3 of 10
        /// fetches 30 and keeps rows 21 to 30. A page or pageSize of 0 or less returns every
        /// matching row.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            foreach (string column in Columns)
                dt.Columns.Add(column, MapCSType(column));

            string where = ParseListCondition(condition);
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "s");
            else
                sort = " ORDER BY s." + MapColumn(_id) + " DESC";

            StringBuilder sb = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + (page * pageSize));
            sb.Append(SelectColumns("s."));
            sb.Append(" FROM " + MapTable(_table) + " AS s" + where + sort);
            Command.CommandText = sb.ToString();

            int skipped = 0;
            int count = 0;
            int start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (page > 0 && pageSize > 0)
                {
                    if (skipped < start)
                    {
                        skipped++;
                        continue;
                    }
                    if (count == pageSize) break;
                }
                DataRow dr = dt.NewRow();
                for (int i = 0; i < Columns.Length; i++)
                    dr[i] = ReadColumn(i);
                dt.Rows.Add(dr);
                count++;
            }
            DataReader.Close();
            return dt;
        }

        public int GetRecordCount(string condition)
        {
            // Uses the same WHERE as List without paging, so it gives the total that List's pages
            // are taken from.
            string where = ParseListCondition(condition);
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable(_table) + " AS s" + where;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// The addition happens in the UPDATE, with no prior read of the value.
        /// </summary>
        protected void Increment(string column, int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + _id, MapType(_id)).Value = id;
            Command.CommandText = "UPDATE " + MapTable(_table) + " SET " + MapColumn(column) + "=" + MapColumn(column) + "+1 WHERE " + MapColumn(_id) + "=?";
            Command.ExecuteNonQuery();
        }

        protected int GetCount(string column, int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + _id, MapType(_id)).Value = id;
            Command.CommandText = "SELECT " + MapColumn(column) + " FROM " + MapTable(_table) + " WHERE " + MapColumn(_id) + "=?";
            object o = Command.ExecuteScalar();
            // A missing row or NULL counter reads as 0.
            return o == null || o == DBNull.Value ? 0 : Convert.ToInt32(o);
        }

        /// <summary>A reference (to) put in place of another (from), with the referred row's name and page settings.</summary>
        protected void ReplaceReference(string column, string nameColumn, string[] pageColumns, string table, string guidColumn, string sourceName, string[] sourcePages, string from, string to)
        {
            Command.Parameters.Clear();
            // to and from must be GUID strings; new Guid throws FormatException on anything else.
            Command.Parameters.Add("@" + guidColumn, MapType(guidColumn)).Value = new Guid(to);
            Command.CommandText = "SELECT " + MapColumn(sourceName, Lang) + "," + MapColumn(sourcePages[0]) + "," + MapColumn(sourcePages[1]) + "," +
                                  MapColumn(sourcePages[2]) + "," + MapColumn(sourcePages[3]) + " FROM " + MapTable(table) + " WHERE " + MapColumn(guidColumn) + "=?";
            DataReader = Command.ExecuteReader();
            // When no referred row exists, the name and all four page settings are written as
            // NULL.
            bool found = DataReader.Read();
            // The five values are the name in the current Lang followed by the four page settings,
            // in SELECT order.
            object[] v = new object[5];
            for (int i = 0; i < 5; i++)
                v[i] = found ? DataReader[i] : DBNull.Value;
            DataReader.Close();
            // The GUID parameter of the SELECT is kept: as the first positional parameter it fills
            // the first ? of the UPDATE, which sets column to the new reference.
            Command.Parameters.Add("@" + nameColumn, MapType(nameColumn)).Value = v[0];
            for (int i = 0; i < 4; i++)
                Command.Parameters.Add("@" + pageColumns[i], MapType(pageColumns[i])).Value = v[i + 1];
            Command.Parameters.Add("@" + column, MapType(column)).Value = new Guid(from);
            // Every row whose column holds from is changed; pageColumns and sourcePages need at
            // least four entries each.
            Command.CommandText = "UPDATE " + MapTable(_table) + " SET " + MapColumn(column) + "=?," + MapColumn(nameColumn, Lang) + "=?," +
                                  MapColumn(pageColumns[0]) + "=?," + MapColumn(pageColumns[1]) + "=?," + MapColumn(pageColumns[2]) + "=?," +
                                  MapColumn(pageColumns[3]) + "=? WHERE " + MapColumn(column) + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>Text (from) replaced by other text (to) in one column of every row holding it.</summary>
        protected void ReplaceText(string column, string mapped, string from, string to)
        {
            // Parameter 0 serves first as the LIKE pattern and later, with new values, as the
            // replacement text; mapped goes into SQL as given, while column only names the
            // parameter and picks its type.
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + column, MapType(column)).Value = "%" + from + "%";
            OleDbDataAdapter oda = new OleDbDataAdapter();
            oda.SelectCommand = Command;
            DataTable dt = new DataTable();
            Command.CommandText = "SELECT " + mapped + "," + MapColumn(_id) + " FROM " + MapTable(_table) + " WHERE " + mapped + " LIKE ?";
            // All matching rows are loaded into the table before any is changed, so the UPDATE
            // loop does not share Command with an open reader.
            oda.Fill(dt);
            Command.Parameters.Add("@" + _id, MapType(_id));
            foreach (DataRow dr in dt.Rows)
            {
                // string.Replace is case-sensitive and throws on an empty from, so from must not
                // be empty.
                Command.Parameters[0].Value = dr[0].ToString().Replace(from, to);
                Command.Parameters[1].Value = dr[1];
                Command.CommandText = "UPDATE " + MapTable(_table) + " SET " + mapped + "=? WHERE " + MapColumn(_id) + "=?";
                Command.ExecuteNonQuery();
            }
        }

    }
}
