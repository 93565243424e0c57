/*
 * Reads and writes rows of the table mapped from O1999_16 through the Command and DataReader
 * inherited from OleDbBase. Logical names pass through MapTable, MapColumn and MapType before they
 * reach SQL. Lookups translate between the Guid column P1999_16_236 and the integer column
 * P1999_16_237, which most per-row methods take as their key. Add and Modify turn the P1999_16_253
 * and P1999_16_254 flags into ordering values in P1999_16_246 and P1999_16_247, which
 * MoveRecommend and MoveHold later shift. List and GetRecordCount share the same condition
 * rewriting, so a count matches the rows that List pages out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.OleDb
{
    /// <summary>
    /// Each query method clears the shared parameter collection before binding its own values, and
    /// each reading method closes DataReader before it returns normally.
    /// </summary>
    public class Lyric : OleDbBase, ILyric, IDalBase
    {
        #region ILyric Members
        /// <summary>
        /// Returns the P1999_16_237 value of the row whose P1999_16_236 equals guid, or 0 when no
        /// row matches, because ExecuteScalar yields null for an empty result. The result is cast
        /// straight to int, so the mapped column has to come back as a boxed Int32.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Command is reused by every method and still holds the previous call's bindings.
            // OleDb binds "?" placeholders by position, so the collection is cleared first to
            // leave exactly one parameter.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_16_236", MapType("P1999_16_236")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1999_16_237") + " FROM " + MapTable("O1999_16") + " WHERE " + MapColumn("P1999_16_236") + "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null)
                return 0;
            return (int)obj;
        }

        /// <summary>
        /// Works the other way from GetInnerIDFromGuid: it looks up P1999_16_236 by P1999_16_237
        /// and returns Guid.Empty when no row has that id.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_16_236") + " FROM " + MapTable("O1999_16") + " WHERE " + MapColumn("P1999_16_237") + "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null)
                return Guid.Empty;
            return (Guid)obj;
        }

        /// <summary>
        /// Loads one row as a dictionary keyed by the unmapped names, or returns null when nothing
        /// matches. A Guid argument is matched against P1999_16_236 and any other value against
        /// P1999_16_237, so callers may pass either kind of key.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // The column order built here is the contract for the indexed reads below. Each
            // DataReader[i++] assumes this exact position, so a column added or moved here must be
            // added or moved there too.
            StringBuilder query = new StringBuilder("SELECT TOP 1");
            query.Append(" " + MapColumn("P1999_16_236"));
            query.Append("," + MapColumn("P1999_16_237"));
            query.Append("," + MapColumn("P1999_16_242"));
            // Only this column is mapped with Lang, so its value comes from the mapping of
            // P1999_16_244 for the current Lang.
            query.Append("," + MapColumn("P1999_16_244", Lang));
            query.Append("," + MapColumn("P1999_16_243"));
            query.Append("," + MapColumn("P1999_16_238"));
            query.Append("," + MapColumn("P1999_16_240"));
            query.Append("," + MapColumn("P1999_16_239"));
            query.Append("," + MapColumn("P1999_16_241"));
            query.Append("," + MapColumn("P1999_16_245"));
            query.Append("," + MapColumn("P1999_16_246"));
            query.Append("," + MapColumn("P1999_16_247"));
            query.Append("," + MapColumn("P1999_16_248"));
            query.Append("," + MapColumn("P1999_16_249"));
            query.Append("," + MapColumn("P1999_16_250"));
            query.Append("," + MapColumn("P1999_16_251"));
            query.Append("," + MapColumn("P1999_16_252"));
            query.Append(" FROM " + MapTable("O1999_16"));
            // The choice is made by runtime type: a boxed int, a string or any value other than a
            // Guid falls to the P1999_16_237 branch.
            if (id is Guid)
            {
                query.Append(" WHERE " + MapColumn("P1999_16_236") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_16_236", MapType("P1999_16_236")).Value = id;
            }
            else
            {
                query.Append(" WHERE " + MapColumn("P1999_16_237") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237")).Value = id;
            }
            Command.CommandText = query.ToString();
            DataReader = Command.ExecuteReader();
            // With no matching row, the reader is closed before null is returned, so the shared
            // DataReader does not stay open for the next query.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int i = 0;
            item["P1999_16_236"] = DataReader[i++];
            item["P1999_16_237"] = DataReader[i++];
            // A database null in P1999_16_242 becomes Guid.Empty, so callers always get a Guid
            // there; the other columns keep DBNull.Value as read. The index is read twice, so its
            // increment comes after the statement.
            item["P1999_16_242"] = (DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i]; i++;
            item["P1999_16_244"] = DataReader[i++];
            item["P1999_16_243"] = DataReader[i++];
            item["P1999_16_238"] = DataReader[i++];
            item["P1999_16_240"] = DataReader[i++];
            item["P1999_16_239"] = DataReader[i++];
            item["P1999_16_241"] = DataReader[i++];
            item["P1999_16_245"] = DataReader[i++];
            item["P1999_16_246"] = DataReader[i++];
            item["P1999_16_247"] = DataReader[i++];
            item["P1999_16_248"] = DataReader[i++];
            item["P1999_16_249"] = DataReader[i++];
            item["P1999_16_250"] = DataReader[i++];
            item["P1999_16_251"] = DataReader[i++];
            item["P1999_16_252"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts a new row from item after adding and rewriting entries in the caller's own
        /// dictionary. It records Lang as "|Lang|" in P1999_16_257. It also turns the P1999_16_253
        /// and P1999_16_254 flags into values for P1999_16_246 and P1999_16_247 before
        /// PrepareParameters builds the column and value lists.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // Dictionary.Add throws ArgumentException if item already holds P1999_16_257. The
            // pipes around the code let List match it with LIKE '%|Lang|%'.
            item.Add("P1999_16_257", "|" + Lang + "|");
            if (item.ContainsKey("P1999_16_253"))
            {
                // A true flag places the new row at the end of the P1999_16_246 order: if the
                // largest existing value is 7, the query returns 8. On an empty table, or one with
                // only nulls, MAX is NULL and NULL + 1 stays NULL, so the result is DBNull and the
                // order starts at 1. A false flag stores 0, which List reads as not flagged.
                if (Convert.ToBoolean(item["P1999_16_253"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_16_246") + ") + 1 FROM " + MapTable("O1999_16");
                    object max = Command.ExecuteScalar();
                    if (max == DBNull.Value)
                        item["P1999_16_246"] = 1;
                    else
                        item["P1999_16_246"] = max;
                }
                else
                {
                    item["P1999_16_246"] = 0;
                }
                // The flag key is removed so PrepareParameters does not try to write it as a
                // column.
                item.Remove("P1999_16_253");
            }
            // Applies the same scheme as above to the P1999_16_254 flag and the P1999_16_247
            // order.
            if (item.ContainsKey("P1999_16_254"))
            {
                if (Convert.ToBoolean(item["P1999_16_254"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_16_247") + ") + 1 FROM " + MapTable("O1999_16");
                    object max = Command.ExecuteScalar();
                    if (max == DBNull.Value)
                        item["P1999_16_247"] = 1;
                    else
                        item["P1999_16_247"] = max;
                }
                else
                {
                    item["P1999_16_247"] = 0;
                }
                item.Remove("P1999_16_254");
            }
            // This runs only after all key rewriting, so the inserted columns reflect the final
            // contents of item.
            StringBuilder fields = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(fields, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1999_16") + "(" + fields + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row whose P1999_16_237 equals id with the entries in changes, which is
        /// modified in place like Add's argument. Before writing, it adds Lang to the row's
        /// P1999_16_257 list when missing and converts the flags the same way Add does. A true flag
        /// gives the row a new last position even if it already had one.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_16_257") + " FROM " + MapTable("O1999_16") + " WHERE " + MapColumn("P1999_16_237") + "=?";
            // Convert.ToString turns a null or DBNull scalar into an empty string, so the check
            // below never sees null.
            string lang = Convert.ToString(Command.ExecuteScalar());
            // Example: a stored "|en|" with Lang "fr" fails the check and becomes "|en|fr|". A
            // stored "|en|fr|" passes, and P1999_16_257 is left out of the update. Adding the key
            // throws if the caller already supplied it and the check fails.
            if (!lang.Contains("|" + Lang + "|"))
                changes.Add("P1999_16_257", lang + Lang + "|");
            if (changes.ContainsKey("P1999_16_253"))
            {
                if (Convert.ToBoolean(changes["P1999_16_253"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_16_246") + ") + 1 FROM " + MapTable("O1999_16");
                    object max = Command.ExecuteScalar();
                    if (max == DBNull.Value)
                        changes["P1999_16_246"] = 1;
                    else
                        changes["P1999_16_246"] = max;
                }
                else
                {
                    changes["P1999_16_246"] = 0;
                }
                changes.Remove("P1999_16_253");
            }
            if (changes.ContainsKey("P1999_16_254"))
            {
                if (Convert.ToBoolean(changes["P1999_16_254"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_16_247") + ") + 1 FROM " + MapTable("O1999_16");
                    object max = Command.ExecuteScalar();
                    if (max == DBNull.Value)
                        changes["P1999_16_247"] = 1;
                    else
                        changes["P1999_16_247"] = max;
                }
                else
                {
                    changes["P1999_16_247"] = 0;
                }
                changes.Remove("P1999_16_254");
            }
            // The parameters are cleared again because the lookup above left the id bound. The id
            // must be added after whatever PrepareParameters binds, because its "?" is the last
            // placeholder in the finished statement and OleDb binds by position.
            StringBuilder query = new StringBuilder("UPDATE " + MapTable("O1999_16") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(query, changes);
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237")).Value = id;
            Command.CommandText = query + " WHERE " + MapColumn("P1999_16_237") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the row whose P1999_16_237 equals id; an id with no row affects nothing. Setting
        /// CommandText before clearing the parameters is harmless because nothing runs in between.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1999_16") + " WHERE " + MapColumn("P1999_16_237") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves the row with id from to the P1999_16_246 position held by the row with id to. The
        /// rows in between shift so the others keep their relative order. An id with no row reads
        /// as position 0, because Convert.ToInt32 turns a null scalar into 0.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (from == to)
                return;

            Command.Parameters.Clear();
            // The parameter is added once, and only its value changes. After the second lookup it
            // holds from, and the last UPDATE of each branch relies on that to target the moved
            // row.
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237"));
            Command.CommandText = "SELECT " + MapColumn("P1999_16_246") + " FROM " + MapTable("O1999_16") + " WHERE " + MapColumn("P1999_16_237") + "=?";

            Command.Parameters["@P1999_16_237"].Value = to;
            // p1 is the target row's position; p2, read next, is the moving row's position.
            int p1 = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1999_16_246") + " FROM " + MapTable("O1999_16") + " WHERE " + MapColumn("P1999_16_237") + "=?";
            Command.Parameters["@P1999_16_237"].Value = from;
            int p2 = Convert.ToInt32(Command.ExecuteScalar());

            // This branch moves the row to a smaller position. Example p1 = 3, p2 = 6: rows at 3,
            // 4 and 5 become 4, 5 and 6, then from takes 3. From's old slot is reused, so distinct
            // values stay distinct.
            if (p2 > p1)
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_246") + "=" + MapColumn("P1999_16_246") +
                    "+1 WHERE " + MapColumn("P1999_16_246") + ">=" + p1 + " AND " + MapColumn("P1999_16_246") + " < " + p2;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_246") + "=" + p1 + " WHERE " + MapColumn("P1999_16_237") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (p2 == p1)
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_246") + "=" + MapColumn("P1999_16_246") +
                    "+1 WHERE " + MapColumn("P1999_16_246") + ">" + p1;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_246") + "=" + (p1 + 1) + " WHERE " + MapColumn("P1999_16_237") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_246") + "=" + MapColumn("P1999_16_246") +
                    "-1 WHERE " + MapColumn("P1999_16_246") + "<=" + p1 + " AND " + MapColumn("P1999_16_246") + " > " + p2;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_246") + "=" + p1 + " WHERE " + MapColumn("P1999_16_237") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Uses the same algorithm as MoveRecommend on the P1999_16_247 order; the cases traced
        /// there apply unchanged, so a change to one method belongs in the other too.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (from == to)
                return;

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237"));
            Command.CommandText = "SELECT " + MapColumn("P1999_16_247") + " FROM " + MapTable("O1999_16") + " WHERE " + MapColumn("P1999_16_237") + "=?";

            // As in MoveRecommend, p1 is the target's position, p2 the moving row's, and the
            // parameter is left holding from for the final UPDATE.
            Command.Parameters["@P1999_16_237"].Value = to;
            int p1 = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1999_16_247") + " FROM " + MapTable("O1999_16") + " WHERE " + MapColumn("P1999_16_237") + "=?";
            Command.Parameters["@P1999_16_237"].Value = from;
            int p2 = Convert.ToInt32(Command.ExecuteScalar());

            if (p2 > p1)
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_247") + "=" + MapColumn("P1999_16_247") +
                    "+1 WHERE " + MapColumn("P1999_16_247") + ">=" + p1 + " AND " + MapColumn("P1999_16_247") + " < " + p2;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_247") + "=" + p1 + " WHERE " + MapColumn("P1999_16_237") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (p2 == p1)
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_247") + "=" + MapColumn("P1999_16_247") +
                    "+1 WHERE " + MapColumn("P1999_16_247") + ">" + p1;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_247") + "=" + (p1 + 1) + " WHERE " + MapColumn("P1999_16_237") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_247") + "=" + MapColumn("P1999_16_247") +
                    "-1 WHERE " + MapColumn("P1999_16_247") + "<=" + p1 + " AND " + MapColumn("P1999_16_247") + " > " + p2;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_247") + "=" + p1 + " WHERE " + MapColumn("P1999_16_237") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns one page of rows as a DataTable with ten of the table's columns, limited to rows
        /// whose P1999_16_257 contains "|Lang|". condition is SQL text in unmapped names and is
        /// rewritten before use, and sort goes through ParseSort. Paging fetches the first page *
        /// pageSize rows and skips the earlier pages while reading.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable table = new DataTable();
            // The columns use the unmapped names, with types from MapCSType. The filling loop
            // writes them in the same order as the SELECT list below.
            table.Columns.Add("P1999_16_236", MapCSType("P1999_16_236"));
            table.Columns.Add("P1999_16_237", MapCSType("P1999_16_237"));
            table.Columns.Add("P1999_16_242", MapCSType("P1999_16_242"));
            table.Columns.Add("P1999_16_244", MapCSType("P1999_16_244"));
            table.Columns.Add("P1999_16_241", MapCSType("P1999_16_241"));
            table.Columns.Add("P1999_16_245", MapCSType("P1999_16_245"));
            table.Columns.Add("P1999_16_248", MapCSType("P1999_16_248"));
            table.Columns.Add("P1999_16_249", MapCSType("P1999_16_249"));
            table.Columns.Add("P1999_16_250", MapCSType("P1999_16_250"));
            table.Columns.Add("P1999_16_243", MapCSType("P1999_16_243"));

            Command.Parameters.Clear();
            string join = string.Empty;
            StringBuilder conditionText = new StringBuilder();
            // The caller's condition is wrapped in parentheses and ANDed after the language
            // filter, so an OR inside it stays within the parentheses and cannot widen past that
            // filter.
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                conditionText.Append(" WHERE P1999_16_257 LIKE '%|" + Lang + "|%' AND ");
                conditionText.Append("(" + condition + ")");

                // Rewrites the first "P1999_16_253 = true/false/0/1" into a test on P1999_16_246,
                // matching how Add and Modify store the flag. True or 1 becomes P1999_16_246>0,
                // and anything else becomes =0. The name must follow whitespace or "(", and the
                // value must be followed by whitespace, ")" or the end. Only the first occurrence
                // is rewritten, since Regex.Match returns the first match.
                m = Regex.Match(conditionText.ToString(), @"(?<=(^|\s|\())P1999_16_253\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    conditionText.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        conditionText.Insert(m.Index, "P1999_16_246>0");
                    else
                        conditionText.Insert(m.Index, "P1999_16_246=0");
                }

                // Applies the same rewrite to P1999_16_254, producing a test on P1999_16_247.
                m = Regex.Match(conditionText.ToString(), @"(?<=(^|\s|\())P1999_16_254\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    conditionText.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        conditionText.Insert(m.Index, "P1999_16_247>0");
                    else
                        conditionText.Insert(m.Index, "P1999_16_247=0");
                }
                // The flag rewrites run before ParseCondition, so their replacement text goes
                // through it with the rest of the condition, using "l" as the table alias.
                ParseCondition(conditionText, "l");

                // Runs on the text ParseCondition leaves. A "P1999_16_255 LIKE '...'" or
                // "P1999_16_255 = '...'" is replaced by the same comparison against the Lang
                // mapping of P1999_10_174 in the joined O1999_10 table. That table is aliased m
                // and linked by P1999_10_171 to this row's P1999_16_242. The quoted value is
                // captured greedily, up to the last quote followed by whitespace, ")" or the end.
                m = Regex.Match(conditionText.ToString(), @"(?<=(^|\s|\())P1999_16_255((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    conditionText.Remove(m.Index, m.Length);
                    join = " INNER JOIN " + MapTable("O1999_10") + " AS m ON m." + MapColumn("P1999_10_171") + "=l." + MapColumn("P1999_16_242");
                    if (m.Groups["a"].Success)
                    {
                        conditionText.Insert(m.Index, "(m." + MapColumn("P1999_10_174", Lang) + " LIKE '" + m.Groups["v"].Value + "')");
                    }
                    else
                    {
                        conditionText.Insert(m.Index, "(m." + MapColumn("P1999_10_174", Lang) + "='" + m.Groups["v"].Value + "')");
                    }
                }

                // A "P1999_16_256 = n" with a decimal number becomes a test on m's P1999_10_172
                // through the same join. Both rewrites assign identical join text, so using both
                // still adds the join once.
                m = Regex.Match(conditionText.ToString(), @"(?<=(^|\s|\())P1999_16_256\s?=\s?(?<v>\d+)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    conditionText.Remove(m.Index, m.Length);
                    join = " INNER JOIN " + MapTable("O1999_10") + " AS m ON m." + MapColumn("P1999_10_171") + "=l." + MapColumn("P1999_16_242");
                    conditionText.Insert(m.Index, "(m." + MapColumn("P1999_10_172") + "=" + m.Groups["v"].Value + ")");
                }
            }
            else
            {
                // Without a condition only the language filter applies. Here the column is mapped
                // and qualified with l directly, since no ParseCondition pass follows.
                conditionText.Append(" WHERE l." + MapColumn("P1999_16_257") + " LIKE '%|" + Lang + "|%'");
            }
            // A caller sort goes through ParseSort with alias l; otherwise rows come highest
            // P1999_16_237 first.
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "l");
            }
            else
            {
                sort = " ORDER BY l." + MapColumn("P1999_16_237") + " DESC";
            }


            StringBuilder query = new StringBuilder("SELECT");
            // TOP limits the fetch to the rows up to the end of the requested page. Example page =
            // 3, pageSize = 10: TOP 30 is sent, rows 1 to 20 are skipped below, and rows 21 to 30
            // are kept. When page or pageSize is not positive, no TOP is added.
            if (page > 0 && pageSize > 0)
            {
                query.Append(" TOP " + page * pageSize);
            }
            query.Append(" l." + MapColumn("P1999_16_236"));
            query.Append(",l." + MapColumn("P1999_16_237"));
            query.Append(",l." + MapColumn("P1999_16_242"));
            query.Append(",l." + MapColumn("P1999_16_244", Lang));
            query.Append(",l." + MapColumn("P1999_16_241"));
            query.Append(",l." + MapColumn("P1999_16_245"));
            query.Append(",l." + MapColumn("P1999_16_248"));
            query.Append(",l." + MapColumn("P1999_16_249"));
            query.Append(",l." + MapColumn("P1999_16_250"));
            query.Append(",l." + MapColumn("P1999_16_243"));
            query.Append(" FROM " + MapTable("O1999_16") + " AS l");
            query.Append(join + conditionText + sort);
            Command.CommandText = query.ToString();

            int i = 0;
            int counter = 0;
            // start is the number of leading rows to skip; with page 0 it is negative and nothing
            // is skipped.
            int start = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the limit, so every matching row is
                // returned. A pageSize of 0 stops at the first row that would be kept, giving an
                // empty table.
                if (pageSize != -1)
                {
                    if (i < start)
                    {
                        i++;
                        continue;
                    }
                    if (counter == pageSize)
                        break;
                }

                DataRow row = table.NewRow();
                int c = 0;
                row["P1999_16_236"] = DataReader[c++];
                row["P1999_16_237"] = DataReader[c++];
                // Uses the same null handling as Get: a missing P1999_16_242 becomes Guid.Empty.
                row["P1999_16_242"] = (DataReader[c] == DBNull.Value) ? Guid.Empty : DataReader[c]; c++;
                row["P1999_16_244"] = DataReader[c++];
                row["P1999_16_241"] = DataReader[c++];
                row["P1999_16_245"] = DataReader[c++];
                row["P1999_16_248"] = DataReader[c++];
                row["P1999_16_249"] = DataReader[c++];
                row["P1999_16_250"] = DataReader[c++];
                row["P1999_16_243"] = DataReader[c++];
                table.Rows.Add(row);
                counter++;
            }
            DataReader.Close();
            return table;
        }

        /// <summary>
        /// Counts the rows List would return across all pages for the same condition, using an
        /// identical copy of List's condition rewriting. The two must change together, or page
        /// counts will not match the pages listed; a count needs no ORDER BY or TOP.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            string join = string.Empty;
            StringBuilder conditionText = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                conditionText.Append(" WHERE P1999_16_257 LIKE '%|" + Lang + "|%' AND ");
                conditionText.Append("(" + condition + ")");

                m = Regex.Match(conditionText.ToString(), @"(?<=(^|\s|\())P1999_16_253\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    conditionText.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        conditionText.Insert(m.Index, "P1999_16_246>0");
                    else
                        conditionText.Insert(m.Index, "P1999_16_246=0");
                }

                m = Regex.Match(conditionText.ToString(), @"(?<=(^|\s|\())P1999_16_254\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    conditionText.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        conditionText.Insert(m.Index, "P1999_16_247>0");
                    else
                        conditionText.Insert(m.Index, "P1999_16_247=0");
                }
                ParseCondition(conditionText, "l");

                m = Regex.Match(conditionText.ToString(), @"(?<=(^|\s|\())P1999_16_255((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    conditionText.Remove(m.Index, m.Length);
                    join = " INNER JOIN " + MapTable("O1999_10") + " AS m ON m." + MapColumn("P1999_10_171") + "=l." + MapColumn("P1999_16_242");
                    if (m.Groups["a"].Success)
                    {
                        conditionText.Insert(m.Index, "(m." + MapColumn("P1999_10_174", Lang) + " LIKE '" + m.Groups["v"].Value + "')");
                    }
                    else
                    {
                        conditionText.Insert(m.Index, "(m." + MapColumn("P1999_10_174", Lang) + "='" + m.Groups["v"].Value + "')");
                    }
                }

                m = Regex.Match(conditionText.ToString(), @"(?<=(^|\s|\())P1999_16_256\s?=\s?(?<v>\d+)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    conditionText.Remove(m.Index, m.Length);
                    join = " INNER JOIN " + MapTable("O1999_10") + " AS m ON m." + MapColumn("P1999_10_171") + "=l." + MapColumn("P1999_16_242");
                    conditionText.Insert(m.Index, "(m." + MapColumn("P1999_10_172") + "=" + m.Groups["v"].Value + ")");
                }
            }
            else
            {
                conditionText.Append(" WHERE l." + MapColumn("P1999_16_257") + " LIKE '%|" + Lang + "|%'");
            }

            // The join is present when a P1999_16_255 or P1999_16_256 rewrite set it, so the count
            // filters on O1999_10 the same way List does.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_16") + " AS l" + join + conditionText;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Adds one to P1999_16_245 in a single UPDATE, so the database does the increment rather
        /// than a read followed by a write here. An id with no row changes nothing.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_245") + "=" + MapColumn("P1999_16_245") + "+1 WHERE " + MapColumn("P1999_16_237") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Uses the same single-statement increment, applied to P1999_16_248.
        /// </summary>
        public void IncrementUp(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_248") + "=" + MapColumn("P1999_16_248") + "+1 WHERE " + MapColumn("P1999_16_237") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Uses the same single-statement increment, applied to P1999_16_249.
        /// </summary>
        public void IncrementDown(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_249") + "=" + MapColumn("P1999_16_249") + "+1 WHERE " + MapColumn("P1999_16_237") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Uses the same single-statement increment, applied to P1999_16_250.
        /// </summary>
        public void IncrementError(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_16") + " SET " + MapColumn("P1999_16_250") + "=" + MapColumn("P1999_16_250") + "+1 WHERE " + MapColumn("P1999_16_237") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads P1999_16_245 for the row. An id with no row gives 0, because Convert.ToInt32 maps
        /// a null scalar to 0.
        /// </summary>
        public int GetHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_16_245") + " FROM " + MapTable("O1999_16") + " WHERE " + MapColumn("P1999_16_237") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads P1999_16_248 the same way; an id with no row gives 0.
        /// </summary>
        public int GetUp(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_16_248") + " FROM " + MapTable("O1999_16") + " WHERE " + MapColumn("P1999_16_237") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads P1999_16_249 the same way; an id with no row gives 0.
        /// </summary>
        public int GetDown(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_16_249") + " FROM " + MapTable("O1999_16") + " WHERE " + MapColumn("P1999_16_237") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads P1999_16_250 the same way; an id with no row gives 0.
        /// </summary>
        public int GetError(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_16_237", MapType("P1999_16_237")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_16_250") + " FROM " + MapTable("O1999_16") + " WHERE " + MapColumn("P1999_16_237") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        #endregion

        /// <summary>
        /// This explicit IDalBase member reads and writes the inherited CheckRight, so the
        /// interface and the base class share one value.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
