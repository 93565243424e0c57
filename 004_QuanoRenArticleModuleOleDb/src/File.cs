/*
 * Reads and writes rows of the table mapped from "O2194_8" over OleDb: it converts between the
 * Guid key P2194_8_115 and the integer key P2194_8_116, loads one row into a dictionary, inserts,
 * updates, deletes, lists a page into a DataTable and counts rows. Every method reuses the
 * inherited Command and clears its parameters first. Placeholders are positional "?", so
 * parameters must be added in the order their placeholders appear in the SQL. Column P2194_8_122
 * holds a pipe-delimited list of language codes: Add seeds it, Modify extends it, and List and
 * GetRecordCount filter on it. When CheckRight is on and the current user has HasSelfLimitation,
 * reads, updates, deletes and counts also require P2194_8_119 to equal that user's ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using QuanoRen.ArticleModule.Dal;
using QuanoRen.Base;

namespace QuanoRen.ArticleModule.OleDb
{
    public class File : OleDbBase, IFile, IDalBase
    {
        #region IFile Members

        /// <summary>
        /// Looks up the integer key for a Guid key and returns 0 when ExecuteScalar finds no
        /// matching row.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P2194_8_115", MapType("P2194_8_115")).Value = guid;
            this.Command.CommandText = "SELECT " + MapColumn("P2194_8_116") + " FROM " + MapTable("O2194_8") +
                                       " WHERE " + MapColumn("P2194_8_115") + "=?";
            var result = Command.ExecuteScalar();
            return result == null ? 0 : (int) result;
        }

        /// <summary>
        /// Looks up the Guid key for an integer key and returns Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_8_116", MapType("P2194_8_116")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2194_8_115") + " FROM " + MapTable("O2194_8") +
                                  " WHERE " + MapColumn("P2194_8_116") + "=?";
            var result = Command.ExecuteScalar();
            return result == null ? Guid.Empty : (Guid) result;
        }

        /// <summary>
        /// Returns null when no row matches, including a row that exists but belongs to another
        /// user while self-limitation applies. P2194_8_117 is mapped together with Lang, so the
        /// value read is the one for the current language.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            var dictionary = new Dictionary<string, object>();
            var select = new StringBuilder("SELECT TOP 1");
            select.Append(" " + MapColumn("P2194_8_115"));
            select.Append("," + MapColumn("P2194_8_116"));
            select.Append("," + MapColumn("P2194_8_117", Lang));
            select.Append("," + MapColumn("P2194_8_118"));
            select.Append("," + MapColumn("P2194_8_120"));
            select.Append("," + MapColumn("P2194_8_119"));
            select.Append("," + MapColumn("P2194_8_121"));
            select.Append(" FROM " + MapTable("O2194_8"));

            // A Guid id is matched against P2194_8_115. Any other value, for example the int 42,
            // is matched against P2194_8_116.
            if (id is Guid)
            {
                select.Append(" WHERE " + MapColumn("P2194_8_115") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2194_8_115", MapType("P2194_8_115")).Value = id;
            }
            else
            {
                select.Append(" WHERE " + MapColumn("P2194_8_116") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2194_8_116", MapType("P2194_8_116")).Value = id;
            }

            // The owner clause is appended after the key clause, so its parameter is added second
            // to line up with the second "?".
            if (CheckRight)
            {
                var user = Manager.User;
                if ((user != null) && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    select.Append(" AND " + MapColumn("P2194_8_119") + "=?");
                    Command.Parameters.Add("@P2194_8_119", MapType("P2194_8_119")).Value = new Guid(user["ID"]);
                }
            }

            Command.CommandText = select.ToString();
            DataReader = Command.ExecuteReader();
            // The reader is stored in a shared field, so it is closed on both return paths before
            // the next command runs on the same connection.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // The reader is read by position, so these indexes must follow the exact column order
            // of the SELECT built above.
            var i = 0;
            dictionary["P2194_8_115"] = DataReader[i++];
            dictionary["P2194_8_116"] = DataReader[i++];
            dictionary["P2194_8_117"] = DataReader[i++];
            dictionary["P2194_8_118"] = DataReader[i++];
            dictionary["P2194_8_120"] = DataReader[i++];
            dictionary["P2194_8_119"] = DataReader[i++];
            dictionary["P2194_8_121"] = DataReader[i];
            DataReader.Close();
            return dictionary;
        }

        /// <summary>
        /// Changes the caller's dictionary by adding the language list, for example "|en|" when
        /// Lang is "en". Dictionary.Add throws if the caller already supplied P2194_8_122.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P2194_8_122", "|" + Lang + "|");
            var columns = new StringBuilder();
            var values = new StringBuilder();
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2194_8") + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// First reads the row's current language list. Convert.ToString turns a missing row into
        /// "". If the list lacks the current language, it appends it, so "|zh|" with Lang "en"
        /// becomes "|zh|en|".
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_8_116", MapType("P2194_8_116")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2194_8_122") + " FROM " + MapTable("O2194_8") + " WHERE " +
                                  MapColumn("P2194_8_116") + "=?";
            string langs = Convert.ToString(Command.ExecuteScalar());
            if (!langs.Contains("|" + Lang + "|"))
            {
                // This goes into the caller's dictionary through Dictionary.Add, which throws if
                // the key is already there.
                changes.Add("P2194_8_122", langs + Lang + "|");
            }
            var update = new StringBuilder("UPDATE " + MapTable("O2194_8") + " SET ");
            // The id parameter from the lookup is cleared here because the SET placeholders come
            // first in the UPDATE. Their parameters must come first, then the id, then the owner.
            Command.Parameters.Clear();
            PrepareParameters(update, changes);
            Command.Parameters.Add("@P2194_8_116", MapType("P2194_8_116")).Value = id;
            update.Append(" WHERE " + MapColumn("P2194_8_116") + "=?");
            // While self-limitation applies, a row owned by someone else matches nothing and is
            // left unchanged without error, because the affected-row count is not checked.
            if (CheckRight)
            {
                var user = Manager.User;
                if ((user != null) && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    update.Append(" AND " + MapColumn("P2194_8_119") + "=?");
                    Command.Parameters.Add("@P2194_8_119", MapType("P2194_8_119")).Value = new Guid(user["ID"]);
                }
            }
            Command.CommandText = update.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes by integer key. As in Modify, a self-limited user's delete of another user's row
        /// removes nothing and raises no error.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_8_116", MapType("P2194_8_116")).Value = id;
            var delete = new StringBuilder("DELETE FROM " + MapTable("O2194_8") + " WHERE " +
                                           MapColumn("P2194_8_116") + "=?");
            if (CheckRight)
            {
                var user = Manager.User;
                if ((user != null) && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    delete.Append(" AND " + MapColumn("P2194_8_119") + "=?");
                    Command.Parameters.Add("@P2194_8_119", MapType("P2194_8_119")).Value = new Guid(user["ID"]);
                }
            }
            Command.CommandText = delete.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Fetches TOP page*pageSize rows and skips the earlier pages on the client. For page 3 and
        /// pageSize 10 it selects TOP 30, skips 20 and keeps up to 10. With page or pageSize at 0
        /// or below no TOP is added, and pageSize -1 returns every matching row.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The result columns use the logical keys rather than mapped column names, and their
            // types come from MapCSType.
            var table = new DataTable();
            table.Columns.Add("P2194_8_115", MapCSType("P2194_8_115"));
            table.Columns.Add("P2194_8_116", MapCSType("P2194_8_116"));
            table.Columns.Add("P2194_8_117", MapCSType("P2194_8_117"));
            table.Columns.Add("P2194_8_118", MapCSType("P2194_8_118"));
            table.Columns.Add("P2194_8_120", MapCSType("P2194_8_120"));
            table.Columns.Add("P2194_8_119", MapCSType("P2194_8_119"));
            table.Columns.Add("P2194_8_121", MapCSType("P2194_8_121"));

            Command.Parameters.Clear();

            var where = new StringBuilder();
            // The caller's condition is wrapped in parentheses so that an OR inside it cannot
            // escape the language filter. The whole clause is then passed to ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P2194_8_122 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "");
            }
            else
            {
                where.Append(" WHERE " + MapColumn("P2194_8_122") + " LIKE '%|" + Lang + "|%'");
            }

            if (CheckRight)
            {
                var user = Manager.User;
                if ((user != null) && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    if (where.Length > 0)
                    {
                        where.Append(" AND ");
                    }
                    where.Append(MapColumn("P2194_8_119") + "=?");
                    Command.Parameters.Add("@P2194_8_119", MapType("P2194_8_119")).Value = new Guid(user["ID"]);
                }
            }

            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // Without a sort, rows come in descending order of the integer key.
                sort = " ORDER BY " + MapColumn("P2194_8_116") + " DESC";
            }

            var select = new StringBuilder("SELECT");
            if ((page > 0) && (pageSize > 0))
            {
                select.Append(" TOP " + page*pageSize);
            }
            select.Append(" " + MapColumn("P2194_8_115"));
            select.Append("," + MapColumn("P2194_8_116"));
            select.Append("," + MapColumn("P2194_8_117", Lang));
            select.Append("," + MapColumn("P2194_8_118"));
            select.Append("," + MapColumn("P2194_8_120"));
            select.Append("," + MapColumn("P2194_8_119"));
            select.Append("," + MapColumn("P2194_8_121"));
            select.Append(" FROM " + MapTable("O2194_8"));
            select.Append(where + sort);
            Command.CommandText = select.ToString();

            var j = 0;
            var k = 0;
            // This is the number of rows to skip before the requested page, so page 1 skips 0.
            var start = (page - 1)*pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // Skipping and the stop at pageSize happen only for a real page size. A pageSize
                // of -1 bypasses both and adds every row read.
                if (pageSize != -1)
                {
                    if (j < start)
                    {
                        j++;
                        continue;
                    }
                    // k counts rows already added, so the loop stops as soon as the page is full
                    // rather than reading the rest of the TOP set.
                    if (k == pageSize)
                    {
                        break;
                    }
                }
                var row = table.NewRow();
                var i = 0;
                row["P2194_8_115"] = DataReader[i++];
                row["P2194_8_116"] = DataReader[i++];
                row["P2194_8_117"] = DataReader[i++];
                row["P2194_8_118"] = DataReader[i++];
                row["P2194_8_120"] = DataReader[i++];
                row["P2194_8_119"] = DataReader[i++];
                row["P2194_8_121"] = DataReader[i];
                table.Rows.Add(row);
                k++;
            }
            DataReader.Close();
            return table;
        }

        /// <summary>
        /// Builds the same WHERE clause as List, including the language and owner filters, so the
        /// count matches the rows that List pages through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            var where = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P2194_8_122 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "");
            }
            else
            {
                where.Append(" WHERE " + MapColumn("P2194_8_122") + " LIKE '%|" + Lang + "|%'");
            }

            if (CheckRight)
            {
                var user = Manager.User;
                if ((user != null) && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    if (where.Length > 0)
                    {
                        where.Append(" AND ");
                    }
                    where.Append(MapColumn("P2194_8_119") + "=?");
                    Command.Parameters.Add("@P2194_8_119", MapType("P2194_8_119")).Value = new Guid(user["ID"]);
                }
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2194_8") + where;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion

        #region IDalBase Members

        /// <summary>
        /// The explicit interface implementation forwards to the inherited CheckRight, so setting
        /// it through IDalBase turns on the owner filtering used by the methods above.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }

        #endregion
    }
}
