/*
 * Reads and writes rows of the O1999_17 table through OleDb, reusing the Command and DataReader
 * inherited from OleDbBase, so each query method resets the command's parameters and text before
 * its own statement, and Get and List close the reader before returning. Rows are keyed by the
 * integer P1999_17_259 or the Guid P1999_17_258. P1999_17_275 lists a row's languages as a
 * bar-delimited string such as "|fa|en|", which Add and Modify maintain and List and
 * GetRecordCount filter on. P1999_17_268 and P1999_17_269 hold two position sequences, set from
 * the flags P1999_17_276 and P1999_17_277 in Add and Modify and reordered by MoveRecommend and
 * MoveHold.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuanoRen.MusicModule.Dal;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace QuanoRen.MusicModule.OleDb
{
    /// <summary>
    /// بانک اطلاعاتی آهنگها
    /// 
    /// قلم                      Music               p1999_17 
    /// نوع دسترسی به اطلاعات    CRUD                p1999_17_11 
    /// تصاویر نمایش (بزرگ)      NOP                 p1999_17_12 
    /// تغییر آدرس تصاویر        NOP                 p1999_17_13 
    /// محل ذخیره تصاویر (بزرگ)  NOP                 p1999_17_14 
    /// محل ذخیره تصاویر (کوچک)  NOP                 p1999_17_15 
    /// جدول پایگاه داده         M.Music.Titles      p1999_17_25 
    /// شمارنده پایگاه داده      201707151610550118  p1999_17_185 
    /// </summary>
    public class Title : OleDbBase, ITitle, IDalBase
    {

        /// <summary>
        /// دریافت شناسه عددی از روی شناسه سراسری
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public int GetInnerIDFromGuid(Guid guid)
        {

            // Clearing comes first because the command is shared and may still hold parameters
            // from an earlier call, and OleDb binds "?" markers by position, so a leftover
            // parameter would take this marker's place.
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1999_17_258", MapType("P1999_17_258")).Value = guid;
            // Only the key value is parameterised; the table and column names come from MapTable
            // and MapColumn and are concatenated into the text.
            Command.CommandText = "SELECT " + MapColumn("P1999_17_259") + " FROM " + MapTable("O1999_17") + " WHERE " + MapColumn("P1999_17_258") + "=?";
            object r = Command.ExecuteScalar();

            // When no row matches, ExecuteScalar yields null and the method answers 0 instead of
            // throwing.
            if (r == null)
                return 0;

            // The unboxing cast needs the provider to return P1999_17_259 as a 32-bit integer; any
            // other boxed type throws InvalidCastException.
            return (int)r;
        }

        /// <summary>
        /// دریافت شناسه سراسری از روی شناسه عددی
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Guid GetGuidFromInnerID(object id)
        {
            // This is the reverse of GetInnerIDFromGuid: it looks up P1999_17_258 by the integer
            // key.
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_17_258") + " FROM " + MapTable("O1999_17") + " WHERE " + MapColumn("P1999_17_259") + "=?";
            object r = Command.ExecuteScalar();

            // A missing row gives Guid.Empty rather than an exception.
            if (r == null)
                return Guid.Empty;

            return (Guid)r;
        }

        /// <summary>
        /// دریافت مشخصات آهنگ
        /// </summary>
        /// <param name="id">شمارنده</param>
        /// <returns>مشخصات آهنگ</returns>
        public Dictionary<string, object> Get(object id)
        {
            // The result maps each column code to its raw value; when no row matches, the method
            // returns null instead of this dictionary.
            Dictionary<string, object> rt = new Dictionary<string, object>();

            // The order of the select list matters, because the values are read back below by
            // ordinal position. Adding, removing or reordering a column here needs the same change
            // in the reads after Read().
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1999_17_258"));
            sb.Append("," + MapColumn("P1999_17_259"));
            sb.Append("," + MapColumn("P1999_17_261"));
            // Only P1999_17_260 is mapped with the current Lang, so a single language variant is
            // fetched, yet it is stored under the plain key P1999_17_260.
            sb.Append("," + MapColumn("P1999_17_260", Lang));
            sb.Append("," + MapColumn("P1999_17_266"));
            sb.Append("," + MapColumn("P1999_17_262"));
            sb.Append("," + MapColumn("P1999_17_264"));
            sb.Append("," + MapColumn("P1999_17_263"));
            sb.Append("," + MapColumn("P1999_17_265"));
            sb.Append("," + MapColumn("P1999_17_267"));
            sb.Append("," + MapColumn("P1999_17_268"));
            sb.Append("," + MapColumn("P1999_17_269"));
            sb.Append("," + MapColumn("P1999_17_270"));
            sb.Append("," + MapColumn("P1999_17_271"));
            sb.Append("," + MapColumn("P1999_17_272"));
            sb.Append("," + MapColumn("P1999_17_273"));
            sb.Append("," + MapColumn("P1999_17_274"));
            sb.Append(" FROM " + MapTable("O1999_17"));
            // The runtime type of id picks the key column: a boxed Guid matches on P1999_17_258,
            // and anything else (an int, for example) matches on P1999_17_259.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P1999_17_258") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P1999_17_258", MapType("P1999_17_258")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1999_17_259") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259")).Value = id;
            }

            Command.CommandText = sb.ToString();

            // The result goes into the shared DataReader field, and it is closed on both exits
            // below so that later statements on the same command can run.
            DataReader = Command.ExecuteReader();

            // With no match the method returns null, not an empty dictionary, so callers must
            // check for null.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            // TOP 1 returns at most one row, so only a single Read is needed.
            DataReader.Read();

            int counter = 0;
            rt["P1999_17_258"] = DataReader[counter++];
            rt["P1999_17_259"] = DataReader[counter++];
            // A null P1999_17_261 is normalised to Guid.Empty so callers always get a Guid. The
            // counter is advanced on its own line because this line uses the index twice.
            rt["P1999_17_261"] = DataReader[counter] == DBNull.Value ? Guid.Empty : DataReader[counter];
            counter++;
            rt["P1999_17_260"] = DataReader[counter++];
            rt["P1999_17_266"] = DataReader[counter++];
            rt["P1999_17_262"] = DataReader[counter++];
            rt["P1999_17_264"] = DataReader[counter++];
            rt["P1999_17_263"] = DataReader[counter++];
            rt["P1999_17_265"] = DataReader[counter++];
            rt["P1999_17_267"] = DataReader[counter++];
            rt["P1999_17_268"] = DataReader[counter++];
            rt["P1999_17_269"] = DataReader[counter++];
            rt["P1999_17_270"] = DataReader[counter++];
            rt["P1999_17_271"] = DataReader[counter++];
            rt["P1999_17_272"] = DataReader[counter++];
            rt["P1999_17_273"] = DataReader[counter++];
            rt["P1999_17_274"] = DataReader[counter++];

            DataReader.Close();

            return rt;
        }

        /// <summary>
        /// افزودن مشخصات آهنگ
        /// </summary>
        /// <param name="item"></param>
        public void Add(Dictionary<string, object> item)
        {

            // The parameters are cleared because the MAX lookups below run on the shared command
            // before PrepareParameters fills it for the INSERT.
            Command.Parameters.Clear();

            // A new row starts with only the current language, so Lang "fa" gives "|fa|". This
            // changes the caller's dictionary, and Dictionary.Add throws if item already contains
            // P1999_17_275.
            item.Add("P1999_17_275", "|" + Lang + "|");

            // P1999_17_276 is a flag, not a column. True places the row at the end of the
            // P1999_17_268 sequence, and false stores 0 there. The flag key is then removed so
            // that it is not written as a column.
            if (item.ContainsKey("P1999_17_276"))
            {
                if (Convert.ToBoolean(item["P1999_17_276"]))
                {
                    // The next position is MAX+1: existing positions 1..4 give 5. On an empty
                    // table MAX is NULL, so the scalar is DBNull and 1 is used instead.
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_17_268") + ") + 1 FROM " + MapTable("O1999_17");
                    object h = Command.ExecuteScalar();
                    if (h == DBNull.Value)
                    {
                        item["P1999_17_268"] = 1;
                    }
                    else
                    {
                        item["P1999_17_268"] = h;
                    }
                }
                else
                {
                    item["P1999_17_268"] = 0;
                }
                item.Remove("P1999_17_276");
            }

            // P1999_17_277 gets the same flag treatment and drives the P1999_17_269 sequence.
            if (item.ContainsKey("P1999_17_277"))
            {
                if (Convert.ToBoolean(item["P1999_17_277"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_17_269") + ") + 1 FROM " + MapTable("O1999_17");
                    object h = Command.ExecuteScalar();
                    if (h == DBNull.Value)
                    {
                        item["P1999_17_269"] = 1;
                    }
                    else
                    {
                        item["P1999_17_269"] = h;
                    }
                }
                else
                {
                    item["P1999_17_269"] = 0;
                }
                item.Remove("P1999_17_277");
            }

            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // The column and value lists are built from the keys left in item after the flag
            // rewriting, so every remaining key must be a column code.
            PrepareParameters(names, values, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1999_17") + "(" + names + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// ویرایش مشخصات آهنگ
        /// </summary>
        /// <param name="id"></param>
        /// <param name="changes"></param>
        public void Modify(int id, Dictionary<string, object> changes)
        {

            // The row's current language list is read first so that the current Lang can be
            // appended if it is missing.
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_17_275") + " FROM " + MapTable("O1999_17") + " WHERE " + MapColumn("P1999_17_259") + "=?";
            // Convert.ToString turns a null scalar into an empty string, so the Contains check
            // below still runs when the row is not found.
            string existLanguages = Convert.ToString(Command.ExecuteScalar());
            // Matching on "|" + Lang + "|" keeps one code from hitting inside another. For
            // example, an existing "|fa|" with Lang "en" becomes "|fa|en|", because the stored
            // list already ends with a bar. Dictionary.Add throws if changes already contains
            // P1999_17_275.
            if (!existLanguages.Contains("|" + Lang + "|"))
            {
                changes.Add("P1999_17_275", existLanguages + Lang + "|");
            }

            // This is the same flag-to-position handling as in Add. True assigns MAX+1 even when
            // the row already has a position, so a row holding the maximum 5 becomes 6. False
            // clears the position to 0.
            if (changes.ContainsKey("P1999_17_276"))
            {
                if (Convert.ToBoolean(changes["P1999_17_276"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_17_268") + ") + 1 FROM " + MapTable("O1999_17");
                    object h = Command.ExecuteScalar();
                    if (h == DBNull.Value)
                    {
                        changes["P1999_17_268"] = 1;
                    }
                    else
                    {
                        changes["P1999_17_268"] = h;
                    }
                }
                else
                {
                    changes["P1999_17_268"] = 0;
                }
                changes.Remove("P1999_17_276");
            }

            // P1999_17_277 is handled the same way, against the P1999_17_269 sequence.
            if (changes.ContainsKey("P1999_17_277"))
            {
                if (Convert.ToBoolean(changes["P1999_17_277"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_17_269") + ") + 1 FROM " + MapTable("O1999_17");
                    object h = Command.ExecuteScalar();
                    if (h == DBNull.Value)
                    {
                        changes["P1999_17_269"] = 1;
                    }
                    else
                    {
                        changes["P1999_17_269"] = h;
                    }
                }
                else
                {
                    changes["P1999_17_269"] = 0;
                }
                changes.Remove("P1999_17_277");
            }

            StringBuilder names = new StringBuilder("UPDATE " + MapTable("O1999_17") + " SET ");
            // Clearing drops the id parameter that was added for the language lookup, so only what
            // PrepareParameters adds comes before the key.
            Command.Parameters.Clear();
            PrepareParameters(names, changes);

            // The key parameter is added last because OleDb binds "?" markers in order, and the
            // WHERE marker comes after everything PrepareParameters placed in the SET clause.
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259")).Value = id;
            Command.CommandText = names + " WHERE " + MapColumn("P1999_17_259") + "=?";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// حذف آهنگ
        /// </summary>
        /// <param name="id"></param>
        public void Delete(int id)
        {
            // Rows are deleted by the integer key only; an unknown id affects no rows and raises
            // no error.
            Command.CommandText = "DELETE FROM " + MapTable("O1999_17") + " WHERE " + MapColumn("P1999_17_259") + "=?";

            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259")).Value = id;

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// جا به جایی برای نظر خواهی
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void MoveRecommend(int from, int to)
        {
            // from and to are row keys (P1999_17_259), not positions. The row with key from takes
            // the P1999_17_268 position currently held by row to, and the rows between shift by
            // one.
            if (from == to)
                return;

            Command.Parameters.Clear();
            // One parameter serves both lookups and the final single-row updates; its value is
            // swapped before each statement.
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259"));

            Command.CommandText = "SELECT " + MapColumn("P1999_17_268") + " FROM " + MapTable("O1999_17") + " WHERE " + MapColumn("P1999_17_259") + "=?";
            Command.Parameters["@" + "P1999_17_259"].Value = to;
            // A missing row reads as position 0, because Convert.ToInt32 maps a null scalar to 0.
            int toOrder = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1999_17_268") + " FROM " + MapTable("O1999_17") + " WHERE " + MapColumn("P1999_17_259") + "=?";
            // from is looked up second, so the parameter still holds from when the single-row
            // updates below reuse it. Swapping the two lookups would move the wrong row.
            Command.Parameters["@" + "P1999_17_259"].Value = from;
            int fromOrder = Convert.ToInt32(Command.ExecuteScalar());

            // This branch moves the row up. For example, with from at 5 and to at 2, rows at 2, 3
            // and 4 become 3, 4 and 5, then from takes 2. The strict upper bound keeps the moving
            // row out of the shift.
            if (fromOrder > toOrder)
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_268") + "=" + MapColumn("P1999_17_268") + "+1" +
                                      " WHERE " + MapColumn("P1999_17_268") + ">=" + toOrder + " AND " + MapColumn("P1999_17_268") + " < " + fromOrder;

                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_268") + "=" + toOrder + " WHERE " + MapColumn("P1999_17_259") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (fromOrder == toOrder)
            {
                // Equal positions (for example both 0) need a different shift. Every row past the
                // shared position moves one further, and from goes to toOrder+1, just after to.
                // With both at 3, rows 4 and 5 become 5 and 6, and from becomes 4.
                Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_268") + "=" + MapColumn("P1999_17_268") + "+1" +
                                      " WHERE " + MapColumn("P1999_17_268") + ">" + toOrder;

                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_268") + "=" + (toOrder + 1) + " WHERE " + MapColumn("P1999_17_259") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                // This branch moves the row down. For example, with from at 2 and to at 5, rows at
                // 3, 4 and 5 become 2, 3 and 4, closing the gap, and from takes 5.
                Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_268") + "=" + MapColumn("P1999_17_268") + "-1" +
                                      " WHERE " + MapColumn("P1999_17_268") + "<=" + toOrder + " AND " + MapColumn("P1999_17_268") + " > " + fromOrder;

                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_268") + "=" + toOrder + " WHERE " + MapColumn("P1999_17_259") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// جا به جایی برای کنار گذاشتن برای بعد بدون نظر
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void MoveHold(int from, int to)
        {
            // The algorithm is the same as MoveRecommend but applies to the P1999_17_269 sequence.
            // For example, from at 5 and to at 2 shifts rows 2..4 up by one and puts from at 2.
            if (from == to)
                return;

            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259"));

            Command.CommandText = "SELECT " + MapColumn("P1999_17_269") + " FROM " + MapTable("O1999_17") + " WHERE " + MapColumn("P1999_17_259") + "=?";
            Command.Parameters["@" + "P1999_17_259"].Value = to;
            int toOrder = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1999_17_269") + " FROM " + MapTable("O1999_17") + " WHERE " + MapColumn("P1999_17_259") + "=?";
            // from is again set last so that the closing single-row UPDATE targets the moving row.
            Command.Parameters["@" + "P1999_17_259"].Value = from;
            int fromOrder = Convert.ToInt32(Command.ExecuteScalar());

            if (fromOrder > toOrder)
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_269") + "=" + MapColumn("P1999_17_269") + "+1" +
                                      " WHERE " + MapColumn("P1999_17_269") + ">=" + toOrder + " AND " + MapColumn("P1999_17_269") + " < " + fromOrder;

                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_269") + "=" + toOrder + " WHERE " + MapColumn("P1999_17_259") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (fromOrder == toOrder)
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_269") + "=" + MapColumn("P1999_17_269") + "+1" +
                                      " WHERE " + MapColumn("P1999_17_269") + ">" + toOrder;

                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_269") + "=" + (toOrder + 1) + " WHERE " + MapColumn("P1999_17_259") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_269") + "=" + MapColumn("P1999_17_269") + "-1" +
                                      " WHERE " + MapColumn("P1999_17_269") + "<=" + toOrder + " AND " + MapColumn("P1999_17_269") + " > " + fromOrder;

                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_269") + "=" + toOrder + " WHERE " + MapColumn("P1999_17_259") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// دریافت لیست آهنگ ها
        /// </summary>
        /// <param name="page">صفحه</param>
        /// <param name="pageSize">اندازه صفحه</param>
        /// <param name="condition">شرط</param>
        /// <param name="sort">ترتیب</param>
        /// <returns>لیست آهنگ ها</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The returned table's columns are named by the codes and typed by MapCSType. Values
            // are copied into them from reader ordinals, so the select list below must keep the
            // same order.
            DataTable rows = new DataTable();
            rows.Columns.Add("P1999_17_258", MapCSType("P1999_17_258"));
            rows.Columns.Add("P1999_17_259", MapCSType("P1999_17_259"));
            rows.Columns.Add("P1999_17_261", MapCSType("P1999_17_261"));
            rows.Columns.Add("P1999_17_260", MapCSType("P1999_17_260"));
            rows.Columns.Add("P1999_17_265", MapCSType("P1999_17_265"));
            rows.Columns.Add("P1999_17_267", MapCSType("P1999_17_267"));
            rows.Columns.Add("P1999_17_270", MapCSType("P1999_17_270"));
            rows.Columns.Add("P1999_17_271", MapCSType("P1999_17_271"));
            rows.Columns.Add("P1999_17_272", MapCSType("P1999_17_272"));
            rows.Columns.Add("P1999_17_266", MapCSType("P1999_17_266"));

            Command.Parameters.Clear();

            string join = string.Empty;
            StringBuilder sbCond = new StringBuilder();

            // condition is raw SQL text placed after the language filter and then rewritten. The
            // two flags become position tests, and two other codes become tests on a joined table.
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                // Only rows whose P1999_17_275 list contains the current Lang are kept. The
                // caller's condition is wrapped in parentheses so its ORs cannot bypass this
                // filter.
                sbCond.Append(" WHERE P1999_17_275 LIKE '%|" + Lang + "|%' AND ");
                sbCond.Append("(" + condition + ")");
                // The lookarounds require the token to stand alone, after start, whitespace or "("
                // and before whitespace, ")" or end. Only the first occurrence is rewritten. For
                // example, "(P1999_17_276=1 AND x)" becomes "(P1999_17_268>0 AND x)", and "=0" or
                // "=false" becomes "P1999_17_268=0".
                m = Regex.Match(sbCond.ToString(), @"(?<=(^|\s|\())P1999_17_276\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCond.Remove(m.Index, m.Length);
                    // "TRUE" in any case is accepted through ToLower; the digit form is compared
                    // as it is.
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                    {
                        sbCond.Insert(m.Index, "P1999_17_268>0");
                    }
                    else
                    {
                        sbCond.Insert(m.Index, "P1999_17_268=0");
                    }
                }
                // The same rewrite maps P1999_17_277 to a test on P1999_17_269.
                m = Regex.Match(sbCond.ToString(), @"(?<=(^|\s|\())P1999_17_277\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCond.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                    {
                        sbCond.Insert(m.Index, "P1999_17_269>0");
                    }
                    else
                    {
                        sbCond.Insert(m.Index, "P1999_17_269=0");
                    }
                }
                // ParseCondition runs between the flag rewrites and the join rewrites, and the
                // later regexes search whatever text it leaves in sbCond.
                ParseCondition(sbCond, "l");
                // P1999_17_278 with LIKE or = and a quoted value becomes a test on the
                // language-specific P1999_10_174 column of O1999_10. Group a records whether LIKE
                // was used so the operator is kept. The v capture is greedy and runs to the last
                // quote followed by whitespace, ")" or end.
                m = Regex.Match(sbCond.ToString(), @"(?<=(^|\s|\())P1999_17_278((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCond.Remove(m.Index, m.Length);
                    // The join links O1999_10, aliased m, through its P1999_10_171 to this table's
                    // P1999_17_261. As an inner join it also drops rows that have no linked row.
                    join = " INNER JOIN " + MapTable("O1999_10") + " AS m ON m." + MapColumn("P1999_10_171") + "=l." + MapColumn("P1999_17_261");
                    if (m.Groups["a"].Success)
                    {
                        sbCond.Insert(m.Index, "(m." + MapColumn("P1999_10_174", Lang) + " LIKE '" + m.Groups["v"].Value + "')");
                    }
                    else
                    {
                        sbCond.Insert(m.Index, "(m." + MapColumn("P1999_10_174", Lang) + "='" + m.Groups["v"].Value + "')");
                    }
                }
                // P1999_17_279=digits becomes a test on m.P1999_10_172. It assigns the identical
                // join string, so when both codes appear only one join is emitted.
                m = Regex.Match(sbCond.ToString(), @"(?<=(^|\s|\())P1999_17_279\s?=\s?(?<v>\d+)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCond.Remove(m.Index, m.Length);
                    join = " INNER JOIN " + MapTable("O1999_10") + " AS m ON m." + MapColumn("P1999_10_171") + "=l." + MapColumn("P1999_17_261");
                    sbCond.Insert(m.Index, "(m." + MapColumn("P1999_10_172") + "=" + m.Groups["v"].Value + ")");
                }
            }
            else
            {
                // Without a condition only the language filter applies, qualified here with the
                // alias l.
                sbCond.Append(" WHERE l." + MapColumn("P1999_17_275") + " LIKE '%|" + Lang + "|%'");
            }

            if (!string.IsNullOrEmpty(sort))
            {
                // A non-empty sort is turned into the ORDER BY list for alias l by ParseSort.
                // Otherwise rows come highest P1999_17_259 first.
                sort = " ORDER BY " + ParseSort(sort, "l");
            }
            else
            {
                sort = " ORDER BY l." + MapColumn("P1999_17_259") + " DESC";
            }

            StringBuilder sb = new StringBuilder("SELECT");

            // Paging is split between SQL and the loop below: TOP fetches the first page*pageSize
            // rows, and the loop discards the earlier pages. For example, page 3 with size 10
            // gives TOP 30, skips 20 and keeps rows 21 to 30.
            if (page > 0 && pageSize > 0)
            {
                sb.Append(" TOP " + (page * pageSize));
            }

            sb.Append(" l." + MapColumn("P1999_17_258"));
            sb.Append(",l." + MapColumn("P1999_17_259"));
            sb.Append(",l." + MapColumn("P1999_17_261"));
            sb.Append(",l." + MapColumn("P1999_17_260", Lang));
            sb.Append(",l." + MapColumn("P1999_17_265"));
            sb.Append(",l." + MapColumn("P1999_17_267"));
            sb.Append(",l." + MapColumn("P1999_17_270"));
            sb.Append(",l." + MapColumn("P1999_17_271"));
            sb.Append(",l." + MapColumn("P1999_17_272"));
            sb.Append(",l." + MapColumn("P1999_17_266"));

            sb.Append(" FROM " + MapTable("O1999_17") + " AS l");

            // The parts are appended in this order: the optional join, the WHERE text, then ORDER
            // BY.
            sb.Append(join + sbCond + sort);

            Command.CommandText = sb.ToString();

            // searched counts the rows skipped for earlier pages, and total counts the rows copied
            // into the result.
            int searched = 0;
            int total = 0;
            // A page of 0 or below makes skip zero or negative, so no rows are skipped.
            int skip = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns paging off and copies every row. A pageSize of 0 stops at
                // once because total already equals 0, which gives an empty table.
                if (pageSize != -1)
                {
                    if (searched < skip)
                    {
                        searched++;
                        continue;
                    }
                    else
                    {
                        // Reading stops once a full page has been copied; the rest of the TOP
                        // result is left unread and closed below.
                        if (total == pageSize)
                            break;
                    }
                }

                DataRow row = rows.NewRow();

                int counter = 0;
                row["P1999_17_258"] = DataReader[counter++];
                row["P1999_17_259"] = DataReader[counter++];
                // A null P1999_17_261 becomes Guid.Empty, as in Get, and the reads follow the
                // ordinal order of the select list.
                row["P1999_17_261"] = DataReader[counter] == DBNull.Value ? Guid.Empty : DataReader[counter];
                counter++;
                row["P1999_17_260"] = DataReader[counter++];
                row["P1999_17_265"] = DataReader[counter++];
                row["P1999_17_267"] = DataReader[counter++];
                row["P1999_17_270"] = DataReader[counter++];
                row["P1999_17_271"] = DataReader[counter++];
                row["P1999_17_272"] = DataReader[counter++];
                row["P1999_17_266"] = DataReader[counter++];
                rows.Rows.Add(row);
                total++;
            }

            // Closing the reader frees the shared command for the next statement.
            DataReader.Close();
            return rows;
        }

        /// <summary>
        /// دریافت تعداد رکورد ها
        /// </summary>
        /// <returns>تعداد رکورد ها</returns>
        public int GetRecordCount(string condition)
        {
            // The condition handling here repeats List step for step, so a count and a page built
            // from the same condition see the same rows. A change to either method must be copied
            // to the other.
            Command.Parameters.Clear();

            string join = string.Empty;
            StringBuilder sbCond = new StringBuilder();

            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                sbCond.Append(" WHERE P1999_17_275 LIKE '%|" + Lang + "|%' AND ");
                sbCond.Append("(" + condition + ")");
                m = Regex.Match(sbCond.ToString(), @"(?<=(^|\s|\())P1999_17_276\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCond.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                    {
                        sbCond.Insert(m.Index, "P1999_17_268>0");
                    }
                    else
                    {
                        sbCond.Insert(m.Index, "P1999_17_268=0");
                    }
                }
                m = Regex.Match(sbCond.ToString(), @"(?<=(^|\s|\())P1999_17_277\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCond.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                    {
                        sbCond.Insert(m.Index, "P1999_17_269>0");
                    }
                    else
                    {
                        sbCond.Insert(m.Index, "P1999_17_269=0");
                    }
                }
                ParseCondition(sbCond, "l");
                m = Regex.Match(sbCond.ToString(), @"(?<=(^|\s|\())P1999_17_278((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCond.Remove(m.Index, m.Length);
                    join = " INNER JOIN " + MapTable("O1999_10") + " AS m ON m." + MapColumn("P1999_10_171") + "=l." + MapColumn("P1999_17_261");
                    if (m.Groups["a"].Success)
                    {
                        sbCond.Insert(m.Index, "(m." + MapColumn("P1999_10_174", Lang) + " LIKE '" + m.Groups["v"].Value + "')");
                    }
                    else
                    {
                        sbCond.Insert(m.Index, "(m." + MapColumn("P1999_10_174", Lang) + "='" + m.Groups["v"].Value + "')");
                    }
                }
                m = Regex.Match(sbCond.ToString(), @"(?<=(^|\s|\())P1999_17_279\s?=\s?(?<v>\d+)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCond.Remove(m.Index, m.Length);
                    join = " INNER JOIN " + MapTable("O1999_10") + " AS m ON m." + MapColumn("P1999_10_171") + "=l." + MapColumn("P1999_17_261");
                    sbCond.Insert(m.Index, "(m." + MapColumn("P1999_10_172") + "=" + m.Groups["v"].Value + ")");
                }
            }
            else
            {
                sbCond.Append(" WHERE l." + MapColumn("P1999_17_275") + " LIKE '%|" + Lang + "|%'");
            }

            // The query uses the same join and filter as List but has no TOP or ORDER BY, so it
            // counts every matching row.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_17") + " AS l" + join + sbCond;

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// افزایش تعداد مشاهده
        /// </summary>
        /// <param name="id"></param>
        public void IncrementHitCount(int id)
        {
            // P1999_17_267 is raised by one in a single UPDATE, with no read first; an unknown id
            // changes nothing.
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_267") + "=" + MapColumn("P1999_17_267") + "+1 WHERE " + MapColumn("P1999_17_259") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// افزایش نظر موافق
        /// </summary>
        /// <param name="id"></param>
        public void IncrementUp(int id)
        {
            // This is the same single-statement increment, applied to P1999_17_270.
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_270") + "=" + MapColumn("P1999_17_270") + "+1 WHERE " + MapColumn("P1999_17_259") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// افزایش نظر مخالف
        /// </summary>
        /// <param name="id"></param>
        public void IncrementDown(int id)
        {
            // This is the same single-statement increment, applied to P1999_17_271.
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_271") + "=" + MapColumn("P1999_17_271") + "+1 WHERE " + MapColumn("P1999_17_259") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// افزایش نظر ناموفق(پس از چند بار دریافت نظر ناموفق، شمارش نظر موافق آغاز می شود)
        /// </summary>
        /// <param name="id"></param>
        public void IncrementError(int id)
        {
            // This is the same single-statement increment, applied to P1999_17_272.
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_17") + " SET " + MapColumn("P1999_17_272") + "=" + MapColumn("P1999_17_272") + "+1 WHERE " + MapColumn("P1999_17_259") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// دریافت تعداد مشاهده آهنگ
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int GetHitCount(int id)
        {
            // Returns P1999_17_267; a missing row gives 0, because Convert.ToInt32 maps a null
            // scalar to 0.
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_17_267") + " FROM " + MapTable("O1999_17") + " WHERE " + MapColumn("P1999_17_259") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// دریافت تعداد نظر مثبت
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int GetUp(int id)
        {
            // Reads P1999_17_270, the column that IncrementUp raises; a missing row gives 0.
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_17_270") + " FROM " + MapTable("O1999_17") + " WHERE " + MapColumn("P1999_17_259") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// دریافت تعداد نظر منفی
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int GetDown(int id)
        {
            // Reads P1999_17_271, the column that IncrementDown raises; a missing row gives 0.
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_17_271") + " FROM " + MapTable("O1999_17") + " WHERE " + MapColumn("P1999_17_259") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// دریافت تعداد نظر ناموفق
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int GetError(int id)
        {
            // Reads P1999_17_272, the column that IncrementError raises; a missing row gives 0.
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P1999_17_259", MapType("P1999_17_259")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_17_272") + " FROM " + MapTable("O1999_17") + " WHERE " + MapColumn("P1999_17_259") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// This explicit IDalBase implementation forwards both get and set to the inherited
        /// CheckRight, so the interface and the base class share one value.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
