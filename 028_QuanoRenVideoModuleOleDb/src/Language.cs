/*
 * Reads and writes rows of the mapped table O1989_3 through the command and data reader inherited
 * from OleDbBase, turning logical keys into SQL with MapTable, MapColumn and MapType. Lookups
 * translate between the Guid held in P1989_3_26 and the integer in P1989_3_27, and Get also
 * accepts a string that it first matches against P1989_3_385. Each row keeps a pipe-delimited
 * language list in P1989_3_29: Add seeds it with base.Lang, GetRecordCount and List keep only rows
 * whose list contains the current language, and Modify appends the language when it is absent.
 * Before updating the row itself, Modify copies the changed fields into O1989_10, O1989_5 and
 * O1989_6, keyed by the row's P1989_3_26 value. Every method rebuilds the shared command's text
 * and parameters before it runs, and every reader it opens is closed before it returns data.
 */
namespace QuanoRen.VideoModule.OleDb
{
    using QuanoRen.Base;
    using QuanoRen.VideoModule.Dal;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Data access for one mapped table, with all connection, command and mapping work delegated to
    /// OleDbBase.
    /// </summary>
    public class Language : OleDbBase, ILanguage, IDalBase
    {
        /// <summary>
        /// Returns the P1989_3_27 value of the row whose P1989_3_26 equals guid, or 0 when
        /// ExecuteScalar finds no row; the cast requires the mapped column to come back as an int.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            base.Command.Parameters.Clear();
            // OleDb binds parameters to the '?' placeholders by position, not by name, so the
            // order of Add calls must match the order of '?' in the command text.
            base.Command.Parameters.Add("@P1989_3_26", this.MapType("P1989_3_26")).Value = guid;
            base.Command.CommandText = "SELECT " + this.MapColumn("P1989_3_27") + " FROM " + this.MapTable("O1989_3") + " WHERE " + this.MapColumn("P1989_3_26") + "=?";
            object o = base.Command.ExecuteScalar();
            if (o != null)
            {
                return (int)o;
            }
            return 0;
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: returns the P1989_3_26 Guid of the row whose P1989_3_27
        /// equals id, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1989_3_27", this.MapType("P1989_3_27")).Value = id;
            base.Command.CommandText = "SELECT " + this.MapColumn("P1989_3_26") + " FROM " + this.MapTable("O1989_3") + " WHERE " + this.MapColumn("P1989_3_27") + "=?";
            object o = base.Command.ExecuteScalar();
            if (o != null)
            {
                return (Guid)o;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Returns the seven mapped fields of one row as a dictionary keyed by logical column name,
        /// or null when no row matches; the id may be a string, a Guid or a value compared with
        /// P1989_3_27.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            // TOP 1 limits the result to a single row, even when the chosen key matches several.
            StringBuilder builder = new StringBuilder("SELECT TOP 1");
            builder.Append(" " + this.MapColumn("P1989_3_26"));
            builder.Append("," + this.MapColumn("P1989_3_27"));
            // Only this column is mapped with base.Lang as an extra argument; List builds its
            // column list the same way.
            builder.Append("," + this.MapColumn("P1989_3_28", base.Lang));
            builder.Append("," + this.MapColumn("P1989_3_383"));
            builder.Append("," + this.MapColumn("P1989_3_384"));
            builder.Append("," + this.MapColumn("P1989_3_385"));
            builder.Append("," + this.MapColumn("P1989_3_386"));
            builder.Append(" FROM " + this.MapTable("O1989_3"));
            bool found = false;
            // A string id is first compared with P1989_3_385. For example, "abc" that matches no
            // row has neither the Guid shape nor only digits, so null is returned; "42" stays a
            // string and is compared with P1989_3_27 below; "{…}" with 32 hex digits becomes a
            // Guid and is compared with P1989_3_26.
            if (id is string)
            {
                base.Command.CommandText = builder + " WHERE " + this.MapColumn("P1989_3_385") + "=?";
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1989_3_385", this.MapType("P1989_3_385")).Value = id;
                base.DataReader = base.Command.ExecuteReader();
                // On a hit the reader stays open, so the shared Read at the end of the method
                // consumes this result set.
                if (base.DataReader.HasRows)
                {
                    found = true;
                }
                else
                {
                    // The reader must be closed before the same command runs another query.
                    base.DataReader.Close();
                    // The pattern accepts 32 hex digits in 8-4-4-4-12 groups, with optional
                    // hyphens and optional braces.
                    if (Regex.IsMatch(id.ToString(), "^\\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!Regex.IsMatch(id.ToString(), "^\\d+$"))
                    {
                        return null;
                    }
                }
            }
            // Reached for non-string ids and for strings that matched nothing in P1989_3_385.
            if (!found)
            {
                // A Guid is compared with P1989_3_26; every other value, including an int or a
                // digits-only string, is compared with P1989_3_27.
                if (id is Guid)
                {
                    builder.Append(" WHERE " + this.MapColumn("P1989_3_26") + "=?");
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1989_3_26", this.MapType("P1989_3_26")).Value = id;
                }
                else
                {
                    builder.Append(" WHERE " + this.MapColumn("P1989_3_27") + "=?");
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1989_3_27", this.MapType("P1989_3_27")).Value = id;
                }
                base.Command.CommandText = builder.ToString();
                base.DataReader = base.Command.ExecuteReader();
                if (!base.DataReader.HasRows)
                {
                    base.DataReader.Close();
                    return null;
                }
            }
            // Fields are read by ordinal in the order of the SELECT list above, so a column added
            // to the query must also be added here, at the same position.
            base.DataReader.Read();
            int ordinal = 0;
            dictionary["P1989_3_26"] = base.DataReader[ordinal++];
            dictionary["P1989_3_27"] = base.DataReader[ordinal++];
            dictionary["P1989_3_28"] = base.DataReader[ordinal++];
            dictionary["P1989_3_383"] = base.DataReader[ordinal++];
            dictionary["P1989_3_384"] = base.DataReader[ordinal++];
            // When P1989_3_385 is DBNull, the value at ordinal 1, P1989_3_27, is used instead. For
            // example, a row with P1989_3_27 = 7 and a null P1989_3_385 yields 7 under both keys.
            dictionary["P1989_3_385"] = (base.DataReader[ordinal] == DBNull.Value) ? base.DataReader[1] : base.DataReader[ordinal];
            ordinal++;
            dictionary["P1989_3_386"] = base.DataReader[ordinal++];
            base.DataReader.Close();
            return dictionary;
        }

        /// <summary>
        /// Inserts a new row from item, tagging it with the current language; for example, Lang
        /// "en" stores "|en|" in P1989_3_29.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            base.Command.Parameters.Clear();
            // This mutates the caller's dictionary, and Dictionary.Add throws ArgumentException if
            // item already contains P1989_3_29.
            item.Add("P1989_3_29", "|" + base.Lang + "|");
            StringBuilder cols = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // PrepareParameters receives both builders and item; their contents become the column
            // list and the VALUES list of the INSERT.
            base.PrepareParameters(cols, values, item);
            base.Command.CommandText = "INSERT INTO " + this.MapTable("O1989_3") + "(" + cols + ") VALUES(" + values + ")";
            base.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes by P1989_3_27 whatever the row's language list holds; a missing id deletes
        /// nothing and raises no error.
        /// </summary>
        public void Delete(int id)
        {
            base.Command.CommandText = "DELETE FROM " + this.MapTable("O1989_3") + " WHERE " + this.MapColumn("P1989_3_27") + "=?";
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1989_3_27", this.MapType("P1989_3_27")).Value = id;
            base.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Counts only rows whose language list contains "|Lang|"; a caller's condition is ANDed in
        /// parentheses after that filter.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            base.Command.Parameters.Clear();
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                builder.Append(" WHERE P1989_3_29 LIKE '%|" + base.Lang + "|%' AND ");
                builder.Append("(" + condition + ")");
                // ParseCondition works on the assembled WHERE clause in the builder before it is
                // appended to the query.
                base.ParseCondition(builder, "");
            }
            else
            {
                builder.Append(" WHERE " + this.MapColumn("P1989_3_29") + " LIKE '%|" + base.Lang + "|%'");
            }
            base.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O1989_3") + builder;
            // Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(base.Command.ExecuteScalar());
        }

        /// <summary>
        /// Returns one page of the current language's rows. The query fetches TOP page*pageSize
        /// rows, the loop skips (page-1)*pageSize and keeps pageSize; for example, page 3 with
        /// pageSize 10 fetches 30 rows and returns rows 21 to 30.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable table = new DataTable();
            // Column types come from MapCSType, so the table's schema follows the same mapping as
            // the query.
            table.Columns.Add("P1989_3_26", base.MapCSType("P1989_3_26"));
            table.Columns.Add("P1989_3_27", base.MapCSType("P1989_3_27"));
            table.Columns.Add("P1989_3_28", base.MapCSType("P1989_3_28"));
            table.Columns.Add("P1989_3_383", base.MapCSType("P1989_3_383"));
            table.Columns.Add("P1989_3_384", base.MapCSType("P1989_3_384"));
            table.Columns.Add("P1989_3_385", base.MapCSType("P1989_3_385"));
            table.Columns.Add("P1989_3_386", base.MapCSType("P1989_3_386"));
            base.Command.Parameters.Clear();
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                builder.Append(" WHERE P1989_3_29 LIKE '%|" + base.Lang + "|%' AND ");
                builder.Append("(" + condition + ")");
                base.ParseCondition(builder, "");
            }
            else
            {
                builder.Append(" WHERE " + this.MapColumn("P1989_3_29") + " LIKE '%|" + base.Lang + "|%'");
            }
            // The sort passes through ParseSort; without one, rows come newest first by
            // P1989_3_27, which decides which rows land on each page.
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + base.ParseSort(sort, "");
            }
            else
            {
                sort = " ORDER BY " + this.MapColumn("P1989_3_27") + " DESC";
            }
            StringBuilder sql = new StringBuilder("SELECT");
            // With page or pageSize at zero or below, no TOP is emitted and the whole filtered set
            // is read.
            if ((page > 0) && (pageSize > 0))
            {
                sql.Append(" TOP " + (page * pageSize));
            }
            sql.Append(" " + this.MapColumn("P1989_3_26"));
            sql.Append("," + this.MapColumn("P1989_3_27"));
            sql.Append("," + this.MapColumn("P1989_3_28", base.Lang));
            sql.Append("," + this.MapColumn("P1989_3_383"));
            sql.Append("," + this.MapColumn("P1989_3_384"));
            sql.Append("," + this.MapColumn("P1989_3_385"));
            sql.Append("," + this.MapColumn("P1989_3_386"));
            sql.Append(" FROM " + this.MapTable("O1989_3"));
            sql.Append(builder + sort);
            base.Command.CommandText = sql.ToString();
            int skipped = 0;
            int count = 0;
            // With page 0 and pageSize 10, start is -10, so nothing is skipped and the first 10
            // rows are returned.
            int start = (page - 1) * pageSize;
            base.DataReader = base.Command.ExecuteReader();
            while (base.DataReader.Read())
            {
                // pageSize -1 turns off both skipping and the page limit, so every filtered row is
                // returned.
                if (pageSize != -1)
                {
                    if (skipped < start)
                    {
                        skipped++;
                        continue;
                    }
                    // Stops as soon as the page is full, which avoids reading the rest of the TOP
                    // result.
                    if (count == pageSize)
                    {
                        break;
                    }
                }
                DataRow row = table.NewRow();
                int ordinal = 0;
                row["P1989_3_26"] = base.DataReader[ordinal++];
                row["P1989_3_27"] = base.DataReader[ordinal++];
                row["P1989_3_28"] = base.DataReader[ordinal++];
                row["P1989_3_383"] = base.DataReader[ordinal++];
                row["P1989_3_384"] = base.DataReader[ordinal++];
                // Same null fallback as in Get: a null P1989_3_385 takes the P1989_3_27 value.
                row["P1989_3_385"] = (base.DataReader[ordinal] == DBNull.Value) ? base.DataReader[1] : base.DataReader[ordinal];
                ordinal++;
                row["P1989_3_386"] = base.DataReader[ordinal++];
                table.Rows.Add(row);
                count++;
            }
            base.DataReader.Close();
            return table;
        }

        /// <summary>
        /// Pass 0 updates O1989_10, pass 1 updates O1989_5 and pass 2 updates O1989_6, each from
        /// the same change keys, before the row in O1989_3 itself is updated. The name key carries
        /// the language suffix; for example, with Lang "en" the key is "P1989_3_28en".
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            for (int i = 0; i < 3; i++)
            {
                string sets;
                base.Command.Parameters.Clear();
                sets = null;
                // Parameters are added in the same order as their "=?" fragments, and the WHERE
                // parameter is added last, which matches OleDb's positional binding.
                if (i == 0)
                {
                    if (changes.ContainsKey("P1989_3_28" + base.Lang))
                    {
                        base.Command.Parameters.Add("@P1989_10_209", this.MapType("P1989_10_209")).Value = changes["P1989_3_28" + base.Lang];
                        sets = this.MapColumn("P1989_10_209", base.Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1989_3_383"))
                    {
                        base.Command.Parameters.Add("@P1989_10_305", this.MapType("P1989_10_305")).Value = changes["P1989_3_383"];
                        if (sets != null)
                        {
                            sets = sets + ",";
                        }
                        sets = sets + this.MapColumn("P1989_10_305") + "=?";
                    }
                    if (changes.ContainsKey("P1989_3_384"))
                    {
                        base.Command.Parameters.Add("@P1989_10_306", this.MapType("P1989_10_306")).Value = changes["P1989_3_384"];
                        if (sets != null)
                        {
                            sets = sets + ",";
                        }
                        sets = sets + this.MapColumn("P1989_10_306") + "=?";
                    }
                    if (changes.ContainsKey("P1989_3_385"))
                    {
                        base.Command.Parameters.Add("@P1989_10_307", this.MapType("P1989_10_307")).Value = changes["P1989_3_385"];
                        if (sets != null)
                        {
                            sets = sets + ",";
                        }
                        sets = sets + this.MapColumn("P1989_10_307") + "=?";
                    }
                    if (changes.ContainsKey("P1989_3_386"))
                    {
                        base.Command.Parameters.Add("@P1989_10_308", this.MapType("P1989_10_308")).Value = changes["P1989_3_386"];
                        if (sets != null)
                        {
                            sets = sets + ",";
                        }
                        sets = sets + this.MapColumn("P1989_10_308") + "=?";
                    }
                    // A pass with no matching keys runs no query at all, so an empty changes
                    // dictionary touches none of the three tables.
                    if (sets != null)
                    {
                        // Fetches this row's P1989_3_26 value, which becomes the key matched
                        // against P1989_10_181 in the UPDATE that follows.
                        base.Command.CommandText = "SELECT TOP 1 " + this.MapColumn("P1989_3_26") + " FROM " + this.MapTable("O1989_3") + " WHERE " + this.MapColumn("P1989_3_27") + "=" + id;
                        base.Command.Parameters.Add("@P1989_10_181", this.MapType("P1989_10_181")).Value = base.Command.ExecuteScalar();
                        base.Command.CommandText = "UPDATE " + this.MapTable("O1989_10") + " SET " + sets + " WHERE " + this.MapColumn("P1989_10_181") + "=?";
                        base.Command.ExecuteNonQuery();
                    }
                }
                else if (i == 1)
                {
                    // Same steps as pass 0, with the P1989_5 columns, keyed by P1989_5_37.
                    if (changes.ContainsKey("P1989_3_28" + base.Lang))
                    {
                        base.Command.Parameters.Add("@P1989_5_64", this.MapType("P1989_5_64")).Value = changes["P1989_3_28" + base.Lang];
                        sets = this.MapColumn("P1989_5_64", base.Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1989_3_383"))
                    {
                        base.Command.Parameters.Add("@P1989_5_330", this.MapType("P1989_5_330")).Value = changes["P1989_3_383"];
                        if (sets != null)
                        {
                            sets = sets + ",";
                        }
                        sets = sets + this.MapColumn("P1989_5_330") + "=?";
                    }
                    if (changes.ContainsKey("P1989_3_384"))
                    {
                        base.Command.Parameters.Add("@P1989_5_331", this.MapType("P1989_5_331")).Value = changes["P1989_3_384"];
                        if (sets != null)
                        {
                            sets = sets + ",";
                        }
                        sets = sets + this.MapColumn("P1989_5_331") + "=?";
                    }
                    if (changes.ContainsKey("P1989_3_385"))
                    {
                        base.Command.Parameters.Add("@P1989_5_332", this.MapType("P1989_5_332")).Value = changes["P1989_3_385"];
                        if (sets != null)
                        {
                            sets = sets + ",";
                        }
                        sets = sets + this.MapColumn("P1989_5_332") + "=?";
                    }
                    if (changes.ContainsKey("P1989_3_386"))
                    {
                        base.Command.Parameters.Add("@P1989_5_333", this.MapType("P1989_5_333")).Value = changes["P1989_3_386"];
                        if (sets != null)
                        {
                            sets = sets + ",";
                        }
                        sets = sets + this.MapColumn("P1989_5_333") + "=?";
                    }
                    if (sets != null)
                    {
                        base.Command.CommandText = "SELECT TOP 1 " + this.MapColumn("P1989_3_26") + " FROM " + this.MapTable("O1989_3") + " WHERE " + this.MapColumn("P1989_3_27") + "=" + id;
                        base.Command.Parameters.Add("@P1989_5_37", this.MapType("P1989_5_37")).Value = base.Command.ExecuteScalar();
                        base.Command.CommandText = "UPDATE " + this.MapTable("O1989_5") + " SET " + sets + " WHERE " + this.MapColumn("P1989_5_37") + "=?";
                        base.Command.ExecuteNonQuery();
                    }
                }
                else
                {
                    // Same steps as pass 0, with the P1989_6 columns, keyed by P1989_6_100.
                    if (changes.ContainsKey("P1989_3_28" + base.Lang))
                    {
                        base.Command.Parameters.Add("@P1989_6_129", this.MapType("P1989_6_129")).Value = changes["P1989_3_28" + base.Lang];
                        sets = this.MapColumn("P1989_6_129", base.Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1989_3_383"))
                    {
                        base.Command.Parameters.Add("@P1989_6_345", this.MapType("P1989_6_345")).Value = changes["P1989_3_383"];
                        if (sets != null)
                        {
                            sets = sets + ",";
                        }
                        sets = sets + this.MapColumn("P1989_6_345") + "=?";
                    }
                    if (changes.ContainsKey("P1989_3_384"))
                    {
                        base.Command.Parameters.Add("@P1989_6_346", this.MapType("P1989_6_346")).Value = changes["P1989_3_384"];
                        if (sets != null)
                        {
                            sets = sets + ",";
                        }
                        sets = sets + this.MapColumn("P1989_6_346") + "=?";
                    }
                    if (changes.ContainsKey("P1989_3_385"))
                    {
                        base.Command.Parameters.Add("@P1989_6_347", this.MapType("P1989_6_347")).Value = changes["P1989_3_385"];
                        if (sets != null)
                        {
                            sets = sets + ",";
                        }
                        sets = sets + this.MapColumn("P1989_6_347") + "=?";
                    }
                    if (changes.ContainsKey("P1989_3_386"))
                    {
                        base.Command.Parameters.Add("@P1989_6_348", this.MapType("P1989_6_348")).Value = changes["P1989_3_386"];
                        if (sets != null)
                        {
                            sets = sets + ",";
                        }
                        sets = sets + this.MapColumn("P1989_6_348") + "=?";
                    }
                    if (sets != null)
                    {
                        base.Command.CommandText = "SELECT TOP 1 " + this.MapColumn("P1989_3_26") + " FROM " + this.MapTable("O1989_3") + " WHERE " + this.MapColumn("P1989_3_27") + "=" + id;
                        base.Command.Parameters.Add("@P1989_6_100", this.MapType("P1989_6_100")).Value = base.Command.ExecuteScalar();
                        base.Command.CommandText = "UPDATE " + this.MapTable("O1989_6") + " SET " + sets + " WHERE " + this.MapColumn("P1989_6_100") + "=?";
                        base.Command.ExecuteNonQuery();
                    }
                }
            }
            // Reads the row's language list so the current language can be added when it is
            // missing.
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1989_3_27", this.MapType("P1989_3_27")).Value = id;
            base.Command.CommandText = "SELECT " + this.MapColumn("P1989_3_29") + " FROM " + this.MapTable("O1989_3") + " WHERE " + this.MapColumn("P1989_3_27") + "=?";
            // Convert.ToString turns a null result into an empty string, so the Contains check
            // below does not throw.
            string langs = Convert.ToString(base.Command.ExecuteScalar());
            if (!langs.Contains("|" + base.Lang + "|"))
            {
                // For example, "|en|" with Lang "fr" becomes "|en|fr|". This adds to the caller's
                // dictionary and throws if changes already holds P1989_3_29.
                changes.Add("P1989_3_29", langs + base.Lang + "|");
            }
            StringBuilder sql = new StringBuilder("UPDATE " + this.MapTable("O1989_3") + " SET ");
            base.Command.Parameters.Clear();
            // PrepareParameters writes the SET assignments from every entry of changes, including
            // the language-suffixed name key used above; the id parameter is added after it so
            // that it binds to the final '?'.
            base.PrepareParameters(sql, changes);
            base.Command.Parameters.Add("@P1989_3_27", this.MapType("P1989_3_27")).Value = id;
            base.Command.CommandText = sql + " WHERE " + this.MapColumn("P1989_3_27") + "=?";
            base.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Explicit IDalBase member that forwards to the base class flag; it is reachable only
        /// through an IDalBase reference.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get
            {
                return base.CheckRight;
            }
            set
            {
                base.CheckRight = value;
            }
        }
    }
}
