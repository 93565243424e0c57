/*
 * Reads and writes member records and two related per-member tables (the nested Money and Point
 * classes) through OLE DB. It relies on inherited state from OleDbBase: a shared Command and
 * DataReader, the current Lang, CheckRight, Manager.User and the
 * MapTable/MapColumn/MapType/MapCSType helpers. Each record carries a pipe-delimited language
 * marker column. Add stamps it with "|Lang|", Modify extends it when the current language is
 * missing, and List and GetRecordCount only return rows whose marker contains "|Lang|". Every
 * method that runs SQL clears the shared Command's parameters before binding its own, because ?
 * placeholders are bound by position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuanoRen.MemberModule.Dal;
using System.Data.OleDb;
using System.Data;
using System.Text.RegularExpressions;

namespace QuanoRen.MemberModule.OleDb
{
    /// <summary>
    /// Member-table access (table O2086_1). When CheckRight is on and the current user has
    /// HasSelfLimitation set, Get and Modify only touch rows where P2086_1_10 or P2086_1_17 equals
    /// that user's ID.
    /// </summary>
    public class Member : OleDbBase, IMember, IDalBase
    {
        #region IDalBase Members
        /// <summary>
        /// Looks up P2086_1_11 for the row whose P2086_1_10 equals guid. Returns 0 when no row
        /// matches.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2086_1_10", MapType("P2086_1_10")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2086_1_11") + " FROM " + MapTable("O2086_1") + " WHERE " + MapColumn("P2086_1_10") + "=?";
            // ExecuteScalar returns null when the query yields no row, which is the case mapped to
            // 0 below.
            Object result = Command.ExecuteScalar();
            if (result == null)
            { return 0; }
            // The unboxing cast only succeeds if the provider returns P2086_1_11 as an Int32.
            return (int)result;
        }

        /// <summary>
        /// Inverse of GetInnerIDFromGuid: finds P2086_1_10 for the row whose P2086_1_11 equals id.
        /// Returns Guid.Empty when nothing matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2086_1_11", MapType("P2086_1_11")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2086_1_10") + " FROM " + MapTable("O2086_1") + " WHERE " + MapColumn("P2086_1_11") + "=?";
            // A null result means no row matched. A row whose P2086_1_10 is NULL would instead
            // come back as DBNull, which the cast below does not accept.
            Object result = Command.ExecuteScalar();
            if (result == null)
            { return Guid.Empty; }
            return (Guid)result;
        }

        /// <summary>
        /// Returns one member as a column-name-to-value dictionary, or null. A string id is first
        /// matched against P2086_1_95. If that finds nothing, the string falls back to a Guid or
        /// digit lookup. A Guid id matches P2086_1_10, and any other id matches P2086_1_11.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // The select list fixes the reader's column order. The read-out block further down
            // indexes columns by position, so both lists must stay in the same order.
            StringBuilder query = new StringBuilder("SELECT TOP 1");
            query.Append(" " + MapColumn("P2086_1_10"));
            query.Append("," + MapColumn("P2086_1_11"));
            query.Append("," + MapColumn("P2086_1_12"));
            query.Append("," + MapColumn("P2086_1_13"));
            query.Append("," + MapColumn("P2086_1_14"));
            query.Append("," + MapColumn("P2086_1_15"));
            query.Append("," + MapColumn("P2086_1_27"));
            query.Append("," + MapColumn("P2086_1_18"));
            query.Append("," + MapColumn("P2086_1_30"));
            query.Append("," + MapColumn("P2086_1_19"));
            query.Append("," + MapColumn("P2086_1_20"));
            query.Append("," + MapColumn("P2086_1_21"));
            query.Append("," + MapColumn("P2086_1_22"));
            query.Append("," + MapColumn("P2086_1_24"));
            query.Append("," + MapColumn("P2086_1_25"));
            query.Append("," + MapColumn("P2086_1_31"));
            query.Append("," + MapColumn("P2086_1_23"));
            query.Append("," + MapColumn("P2086_1_26"));
            query.Append("," + MapColumn("P2086_1_28"));
            query.Append("," + MapColumn("P2086_1_92"));
            query.Append("," + MapColumn("P2086_1_17"));
            query.Append("," + MapColumn("P2086_1_42"));
            query.Append("," + MapColumn("P2086_1_33"));
            query.Append("," + MapColumn("P2086_1_35"));
            query.Append("," + MapColumn("P2086_1_36"));
            query.Append("," + MapColumn("P2086_1_37"));
            query.Append("," + MapColumn("P2086_1_38"));
            query.Append("," + MapColumn("P2086_1_39"));
            query.Append("," + MapColumn("P2086_1_40"));
            query.Append("," + MapColumn("P2086_1_94"));
            query.Append("," + MapColumn("P2086_1_95"));
            query.Append(" FROM " + MapTable("O2086_1"));
            // Set when the name lookup already left a positioned-able reader open, so the Guid/ID
            // query is skipped.
            bool found = false;
            // Only a String id tries the P2086_1_95 match. Guid and numeric ids go straight to the
            // second query.
            if (id is String)
            {
                // Concatenating the StringBuilder copies its current text, so query itself stays
                // without a WHERE clause and can still be reused by the fallback path.
                String nameQuery = query + " WHERE " + MapColumn("P2086_1_95") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2086_1_95", MapType("P2086_1_95")).Value = id;
                // The ownership restriction is appended only when the user dictionary exists and
                // its HasSelfLimitation entry converts to true. A null user leaves the lookup
                // unrestricted here.
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        // Two placeholders follow the P2086_1_95 one, so both ID parameters are
                        // added after it and in the same order.
                        nameQuery += " AND (" + MapColumn("P2086_1_10") + "=? OR " + MapColumn("P2086_1_17") + "=?)";
                        Command.Parameters.Add("@P2086_1_10", MapType("P2086_1_10")).Value = new Guid(user["ID"]);
                        Command.Parameters.Add("@P2086_1_17", MapType("P2086_1_17")).Value = new Guid(user["ID"]);
                    }
                }
                Command.CommandText = nameQuery;
                // The reader stays open on success. It is read further down, after the !found
                // block is skipped.
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    // Accepts 32 hex digits grouped 8-4-4-4-12, with optional hyphens and optional
                    // braces. Such a string is converted to a Guid so the next block takes the
                    // P2086_1_10 branch.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    { id = new Guid(id.ToString()); }
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                    { return null; }
                }
                else
                { found = true; }
            }
            // Reached for non-string ids and for strings whose name lookup failed. Clearing the
            // parameters below discards the name query's bindings.
            if (!found)
            {
                // Only an actual Guid value, either passed in or converted above, selects
                // P2086_1_10. Integers and digit strings use P2086_1_11.
                if (id is Guid)
                {
                    query.Append(" WHERE " + MapColumn("P2086_1_10") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2086_1_10", MapType("P2086_1_10")).Value = id;
                }
                else
                {
                    query.Append(" WHERE " + MapColumn("P2086_1_11") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2086_1_11", MapType("P2086_1_11")).Value = id;
                }
                // Same self-limitation rule as the name path. The two ID parameters are appended
                // after the key parameter to match placeholder order.
                if (CheckRight)
                {
                    Dictionary<string, string> info = Manager.User;
                    if (info != null)
                    {
                        if (Convert.ToBoolean(info["HasSelfLimitation"]))
                        {
                            query.Append(" AND (" + MapColumn("P2086_1_10") + "=?");
                            query.Append(" OR " + MapColumn("P2086_1_17") + "=?)");
                            Command.Parameters.Add("@P2086_1_10", MapType("P2086_1_10")).Value = new Guid(info["ID"]); 
                            Command.Parameters.Add("@P2086_1_17", MapType("P2086_1_17")).Value = new Guid(info["ID"]); 
                        }
                    }
                }
                // query now holds the full select list plus this WHERE clause. The name-path WHERE
                // was never written into it.
                Command.CommandText = query.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Either query returns at most one row (TOP 1), and HasRows was checked, so one Read
            // positions on it.
            DataReader.Read();
            int index = 0;
            item["P2086_1_10"] = DataReader[index++];
            item["P2086_1_11"] = DataReader[index++];
            // The index is read twice in the conditional, so it is advanced on the following line
            // instead of with ++. A NULL in these Guid columns becomes Guid.Empty rather than
            // DBNull.
            item["P2086_1_12"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
            // Skipping this increment would shift every later key onto the wrong column.
            index++;
            item["P2086_1_13"] = DataReader[index++];
            item["P2086_1_14"] = DataReader[index++];
            item["P2086_1_15"] = DataReader[index++];
            item["P2086_1_27"] = DataReader[index++];
            item["P2086_1_18"] = DataReader[index++];
            item["P2086_1_30"] = DataReader[index++];
            item["P2086_1_19"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
            index++;
            item["P2086_1_20"] = DataReader[index++];
            item["P2086_1_21"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
            index++;
            item["P2086_1_22"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
            index++;
            item["P2086_1_24"] = DataReader[index++];
            item["P2086_1_25"] = DataReader[index++];
            item["P2086_1_31"] = DataReader[index++];
            item["P2086_1_23"] = DataReader[index++];
            item["P2086_1_26"] = DataReader[index++];
            item["P2086_1_28"] = DataReader[index++];
            item["P2086_1_92"] = DataReader[index++];
            item["P2086_1_17"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
            index++;
            item["P2086_1_42"] = DataReader[index++];
            item["P2086_1_33"] = DataReader[index++];
            item["P2086_1_35"] = DataReader[index++];
            item["P2086_1_36"] = DataReader[index++];
            item["P2086_1_37"] = DataReader[index++];
            item["P2086_1_38"] = DataReader[index++];
            item["P2086_1_39"] = DataReader[index++];
            item["P2086_1_40"] = DataReader[index++];
            item["P2086_1_94"] = DataReader[index++];
            // Last of 31 columns. The count and order match the SELECT list built at the top of
            // the method.
            item["P2086_1_95"] = DataReader[index++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts a member from the given column/value pairs. The caller's dictionary is modified
        /// by adding the language marker.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // Stamps the new row with "|Lang|", e.g. "|en|" when Lang is "en". Dictionary.Add
            // throws if the caller already supplied P2086_1_41.
            item.Add("P2086_1_41", "|" + Lang + "|");
            StringBuilder fields = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // PrepareParameters fills both the column list and the values list from item. The
            // INSERT text below wraps them in parentheses.
            PrepareParameters(fields, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2086_1") + "(" + fields + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the member whose P2086_1_11 equals id with the given changes. The language
        /// marker is extended as needed. Under self-limitation, P2086_1_12 is dropped and the
        /// update is restricted to the user's own rows.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2086_1_11", MapType("P2086_1_11")).Value = id;
            // Reads the row's current language marker first, so the update can add the current
            // language without losing others.
            Command.CommandText = String.Format("SELECT {0} FROM {1} WHERE {2}=?", MapColumn("P2086_1_41"), MapTable("O2086_1"), MapColumn("P2086_1_11"));
            // Convert.ToString turns a null scalar (no matching row) into an empty string rather
            // than throwing.
            String lingual = Convert.ToString(Command.ExecuteScalar());
            // Example: stored "|en|" with Lang "fr" becomes "|en|fr|". When "|fr|" is already
            // present, the marker is left out of the changes.
            if (!lingual.Contains("|" + Lang + "|"))
            {
                // Added to the caller's dictionary. Dictionary.Add throws if changes already had
                // this key.
                changes.Add("P2086_1_41", lingual + Lang + "|");
            }
            bool limitation = false;
            Dictionary<string, string> info = null;
            // With rights checking on, a missing user ends the call without any update. The marker
            // change added above stays in the caller's dictionary.
            if (CheckRight)
            {
                info = Manager.User;
                if (info == null)
                { return; }
                limitation = Convert.ToBoolean(info["HasSelfLimitation"]);
                if (limitation)
                {
                    // A self-limited user cannot change P2086_1_12. The key is removed whether or
                    // not it was present.
                    changes.Remove("P2086_1_12");
                }
            }
            StringBuilder query = new StringBuilder("UPDATE " + MapTable("O2086_1") + " SET ");
            Command.Parameters.Clear();
            // The SET list and its parameters come from changes. Parameters were cleared just
            // before, so the SET bindings take the first positions.
            PrepareParameters(query, changes);
            // The id parameter is bound after the SET parameters because its ? appears after the
            // SET list in the text.
            Command.Parameters.Add("@P2086_1_11", MapType("P2086_1_11")).Value = id;
            query.Append(" WHERE " + MapColumn("P2086_1_11") + "=?");
            // The ownership placeholders come last in the WHERE clause, so their two parameters
            // are added last.
            if (limitation)
            {
                query.Append(" AND (" + MapColumn("P2086_1_10") + "=?");
                query.Append(" OR " + MapColumn("P2086_1_17") + "=?)");
                Command.Parameters.Add("@P2086_1_10", MapType("P2086_1_10")).Value = new Guid(info["ID"]);
                Command.Parameters.Add("@P2086_1_17", MapType("P2086_1_17")).Value = new Guid(info["ID"]);
            }
            Command.CommandText = query.ToString();
            Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            // Removes the member whose P2086_1_11 equals id. No matching row just means nothing is
            // deleted.
            Command.CommandText = "DELETE FROM " + MapTable("O2086_1") + " WHERE " + MapColumn("P2086_1_11") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2086_1_11", MapType("P2086_1_11")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of members in the current language as a DataTable. page and pageSize
        /// are 1-based page number and row count. A pageSize of -1, or non-positive values,
        /// disables the TOP limit.
        /// </summary>
        public DataTable List(int page, int pageSize, String condition, String sort)
        {
            // The table has 25 columns, fewer than Get returns. The column set must match both the
            // SELECT list and the row copy below, name for name.
            DataTable table = new DataTable();
            table.Columns.Add("P2086_1_10", MapCSType("P2086_1_10"));
            table.Columns.Add("P2086_1_11", MapCSType("P2086_1_11"));
            table.Columns.Add("P2086_1_12", MapCSType("P2086_1_12"));
            table.Columns.Add("P2086_1_13", MapCSType("P2086_1_13"));
            table.Columns.Add("P2086_1_18", MapCSType("P2086_1_18"));
            table.Columns.Add("P2086_1_30", MapCSType("P2086_1_30"));
            table.Columns.Add("P2086_1_19", MapCSType("P2086_1_19"));
            table.Columns.Add("P2086_1_20", MapCSType("P2086_1_20"));
            table.Columns.Add("P2086_1_21", MapCSType("P2086_1_21"));
            table.Columns.Add("P2086_1_22", MapCSType("P2086_1_22"));
            table.Columns.Add("P2086_1_24", MapCSType("P2086_1_24"));
            table.Columns.Add("P2086_1_25", MapCSType("P2086_1_25"));
            table.Columns.Add("P2086_1_31", MapCSType("P2086_1_31"));
            table.Columns.Add("P2086_1_23", MapCSType("P2086_1_23"));
            table.Columns.Add("P2086_1_26", MapCSType("P2086_1_26"));
            table.Columns.Add("P2086_1_28", MapCSType("P2086_1_28"));
            table.Columns.Add("P2086_1_92", MapCSType("P2086_1_92"));
            table.Columns.Add("P2086_1_17", MapCSType("P2086_1_17"));
            table.Columns.Add("P2086_1_42", MapCSType("P2086_1_42"));
            table.Columns.Add("P2086_1_33", MapCSType("P2086_1_33"));
            table.Columns.Add("P2086_1_35", MapCSType("P2086_1_35"));
            table.Columns.Add("P2086_1_36", MapCSType("P2086_1_36"));
            table.Columns.Add("P2086_1_37", MapCSType("P2086_1_37"));
            table.Columns.Add("P2086_1_94", MapCSType("P2086_1_94"));
            table.Columns.Add("P2086_1_95", MapCSType("P2086_1_95"));
            Command.Parameters.Clear();
            StringBuilder condition2 = new StringBuilder();
            // Every listing is limited to rows whose marker contains "|Lang|". A caller condition
            // is parenthesised and ANDed onto that filter before ParseCondition processes the
            // builder.
            if (!String.IsNullOrEmpty(condition))
            {
                condition2.Append(" WHERE P2086_1_41 LIKE '%|" + Lang + "|%' AND ");
                condition2.Append("(" + condition + ")");
                ParseCondition(condition2, "");
            }
            else
            { condition2.Append(" WHERE " + MapColumn("P2086_1_41") + " LIKE '%|" + Lang + "|%'"); }
            // Without a sort, rows come newest-first by P2086_1_11 descending.
            if (!String.IsNullOrEmpty(sort))
            { sort = " ORDER BY " + ParseSort(sort, ""); }
            else
            { sort = " ORDER BY " + MapColumn("P2086_1_11") + " DESC"; }
            StringBuilder query = new StringBuilder("SELECT");
            // TOP fetches every row up to the end of the requested page. Example: page 3, pageSize
            // 10 gives TOP 30, and the loop then skips the first 20.
            if (page > 0 && pageSize > 0)
            { query.Append(" TOP " + (page * pageSize)); }
            query.Append(" " + MapColumn("P2086_1_10"));
            query.Append("," + MapColumn("P2086_1_11"));
            query.Append("," + MapColumn("P2086_1_12"));
            query.Append("," + MapColumn("P2086_1_13"));
            query.Append("," + MapColumn("P2086_1_18"));
            query.Append("," + MapColumn("P2086_1_30"));
            query.Append("," + MapColumn("P2086_1_19"));
            query.Append("," + MapColumn("P2086_1_20"));
            query.Append("," + MapColumn("P2086_1_21"));
            query.Append("," + MapColumn("P2086_1_22"));
            query.Append("," + MapColumn("P2086_1_24"));
            query.Append("," + MapColumn("P2086_1_25"));
            query.Append("," + MapColumn("P2086_1_31"));
            query.Append("," + MapColumn("P2086_1_23"));
            query.Append("," + MapColumn("P2086_1_26"));
            query.Append("," + MapColumn("P2086_1_28"));
            query.Append("," + MapColumn("P2086_1_92"));
            query.Append("," + MapColumn("P2086_1_17"));
            query.Append("," + MapColumn("P2086_1_42"));
            query.Append("," + MapColumn("P2086_1_33"));
            query.Append("," + MapColumn("P2086_1_35"));
            query.Append("," + MapColumn("P2086_1_36"));
            query.Append("," + MapColumn("P2086_1_37"));
            query.Append("," + MapColumn("P2086_1_94"));
            query.Append("," + MapColumn("P2086_1_95"));
            query.Append(" FROM " + MapTable("O2086_1"));
            query.Append(condition2 + sort);
            Command.CommandText = query.ToString();
            // j counts skipped rows, k counts rows added, and l is the number of rows before the
            // requested page. Example: page 3, pageSize 10 gives l = 20.
            int j = 0, k = 0, l = (page - 1) * pageSize; 
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // pageSize -1 skips both checks, so every row from the reader is copied.
                if (pageSize != -1)
                {
                    // Skips rows that belong to earlier pages. With page 0 or 1, l is zero or
                    // negative and nothing is skipped.
                    if (j < l)
                    { j++; continue; }
                    // Stops once a full page has been copied, e.g. after 10 rows for pageSize 10.
                    if (k == pageSize)
                    { break; }
                }
                DataRow row = table.NewRow();
                int i = 0;
                row["P2086_1_10"] = DataReader[i++];
                row["P2086_1_11"] = DataReader[i++];
                // Same pattern as Get: NULL Guid columns become Guid.Empty, and the index is
                // advanced separately because it is read twice.
                row["P2086_1_12"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                row["P2086_1_13"] = DataReader[i++];
                row["P2086_1_18"] = DataReader[i++];
                row["P2086_1_30"] = DataReader[i++];
                row["P2086_1_19"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                row["P2086_1_20"] = DataReader[i++];
                row["P2086_1_21"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                row["P2086_1_22"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                row["P2086_1_24"] = DataReader[i++];
                row["P2086_1_25"] = DataReader[i++];
                row["P2086_1_31"] = DataReader[i++];
                row["P2086_1_23"] = DataReader[i++];
                row["P2086_1_26"] = DataReader[i++];
                row["P2086_1_28"] = DataReader[i++];
                row["P2086_1_92"] = DataReader[i++];
                row["P2086_1_17"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                row["P2086_1_42"] = DataReader[i++];
                row["P2086_1_33"] = DataReader[i++];
                row["P2086_1_35"] = DataReader[i++];
                row["P2086_1_36"] = DataReader[i++];
                row["P2086_1_37"] = DataReader[i++];
                row["P2086_1_94"] = DataReader[i++];
                row["P2086_1_95"] = DataReader[i++];
                // k only grows for copied rows, which makes the pageSize check above count the
                // page's rows.
                table.Rows.Add(row); k++;
            }
            DataReader.Close();
            return table;
        }

        /// <summary>
        /// Counts member rows in the current language, optionally narrowed by condition. The filter
        /// is built exactly as in List, so the count matches the rows List can page through.
        /// </summary>
        public Int32 GetRecordCount(String condition)
        {
            Command.Parameters.Clear();
            StringBuilder condition2 = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                condition2.Append(" WHERE P2086_1_41 LIKE '%|" + Lang + "|%' AND ");
                condition2.Append("(" + condition + ")");
                ParseCondition(condition2, "");
            }
            else
            { condition2.Append(" WHERE " + MapColumn("P2086_1_41") + " LIKE '%|" + Lang + "|%'"); }
            // COUNT(*) always yields one row, so the scalar is never null here. Convert.ToInt32
            // handles whatever numeric type the provider returns.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2086_1") + condition2;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the inherited CheckRight flag, so
        /// callers using IDalBase switch rights checking for this instance.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }

        #endregion

        /// <summary>
        /// Returns the member whose P2086_1_13 equals name and whose P2086_1_14 equals password, or
        /// null when none does. The result has the same keys as Get except P2086_1_14, which is not
        /// selected.
        /// </summary>
        public Dictionary<string, object> Login(string name, string password)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // The name parameter is bound before the password parameter, matching the order of the
            // two placeholders in the WHERE clause.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2086_1_13", MapType("P2086_1_13")).Value = name;
            Command.Parameters.Add("@P2086_1_14", MapType("P2086_1_14")).Value = password;
            StringBuilder query = new StringBuilder("SELECT TOP 1");
            query.Append(" " + MapColumn("P2086_1_10"));
            query.Append("," + MapColumn("P2086_1_11"));
            query.Append("," + MapColumn("P2086_1_12"));
            query.Append("," + MapColumn("P2086_1_13"));
            query.Append("," + MapColumn("P2086_1_15"));
            query.Append("," + MapColumn("P2086_1_27"));
            query.Append("," + MapColumn("P2086_1_18"));
            query.Append("," + MapColumn("P2086_1_30"));
            query.Append("," + MapColumn("P2086_1_19"));
            query.Append("," + MapColumn("P2086_1_20"));
            query.Append("," + MapColumn("P2086_1_21"));
            query.Append("," + MapColumn("P2086_1_22"));
            query.Append("," + MapColumn("P2086_1_24"));
            query.Append("," + MapColumn("P2086_1_25"));
            query.Append("," + MapColumn("P2086_1_31"));
            query.Append("," + MapColumn("P2086_1_23"));
            query.Append("," + MapColumn("P2086_1_26"));
            query.Append("," + MapColumn("P2086_1_28"));
            query.Append("," + MapColumn("P2086_1_92"));
            query.Append("," + MapColumn("P2086_1_17"));
            query.Append("," + MapColumn("P2086_1_42"));
            query.Append("," + MapColumn("P2086_1_33"));
            query.Append("," + MapColumn("P2086_1_35"));
            query.Append("," + MapColumn("P2086_1_36"));
            query.Append("," + MapColumn("P2086_1_37"));
            query.Append("," + MapColumn("P2086_1_38"));
            query.Append("," + MapColumn("P2086_1_39"));
            query.Append("," + MapColumn("P2086_1_40"));
            query.Append("," + MapColumn("P2086_1_94"));
            query.Append("," + MapColumn("P2086_1_95"));
            query.Append(" FROM " + MapTable("O2086_1"));
            query.Append(" WHERE " + MapColumn("P2086_1_13") + "=? AND " + MapColumn("P2086_1_14") + "=?");
            Command.CommandText = query.ToString();
            DataReader = Command.ExecuteReader();
            // No matching row returns null, and the reader is closed first so the shared Command
            // can be reused.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int index = 0;
            item["P2086_1_10"] = DataReader[index++];
            item["P2086_1_11"] = DataReader[index++];
            item["P2086_1_12"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
            index++;
            // P2086_1_14 is skipped here because it is absent from the select list. Every later
            // index is one lower than in Get.
            item["P2086_1_13"] = DataReader[index++];
            item["P2086_1_15"] = DataReader[index++];
            item["P2086_1_27"] = DataReader[index++];
            item["P2086_1_18"] = DataReader[index++];
            item["P2086_1_30"] = DataReader[index++];
            item["P2086_1_19"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
            index++;
            item["P2086_1_20"] = DataReader[index++];
            item["P2086_1_21"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
            index++;
            item["P2086_1_22"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
            index++;
            item["P2086_1_24"] = DataReader[index++];
            item["P2086_1_25"] = DataReader[index++];
            item["P2086_1_31"] = DataReader[index++];
            item["P2086_1_23"] = DataReader[index++];
            item["P2086_1_26"] = DataReader[index++];
            item["P2086_1_28"] = DataReader[index++];
            item["P2086_1_92"] = DataReader[index++];
            item["P2086_1_17"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
            index++;
            item["P2086_1_42"] = DataReader[index++];
            item["P2086_1_33"] = DataReader[index++];
            item["P2086_1_35"] = DataReader[index++];
            item["P2086_1_36"] = DataReader[index++];
            item["P2086_1_37"] = DataReader[index++];
            item["P2086_1_38"] = DataReader[index++];
            item["P2086_1_39"] = DataReader[index++];
            item["P2086_1_40"] = DataReader[index++];
            item["P2086_1_94"] = DataReader[index++];
            item["P2086_1_95"] = DataReader[index++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Access to table O2086_9, which holds entries tied to a member through P2086_9_83.
        /// Balance is the sum of P2086_9_85. Get and Modify are not supported, so entries are only
        /// added, listed, counted or deleted.
        /// </summary>
        public class Money : OleDbBase, QuanoRen.MemberModule.Dal.Member.IMoney, IDalBase
        {
            #region IDalBase Members

            /// <summary>
            /// Maps P2086_9_81 to P2086_9_82 the same way as Member.GetInnerIDFromGuid. Returns 0
            /// when no row matches.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2086_9_81", MapType("P2086_9_81")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P2086_9_82") + " FROM " + MapTable("O2086_9") + " WHERE " + MapColumn("P2086_9_81") + "=?";
                Object result = Command.ExecuteScalar();
                if (result == null)
                { return 0; }
                return (int)result;
            }

            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2086_9_82", MapType("P2086_9_82")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2086_9_81") + " FROM " + MapTable("O2086_9") + " WHERE " + MapColumn("P2086_9_82") + "=?";
                Object result = Command.ExecuteScalar();
                if (result == null)
                { return Guid.Empty; }
                return (Guid)result;
            }

            /// <summary>
            /// Single-entry retrieval is not offered. Callers must use List with a condition
            /// instead.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Inserts an entry and stamps P2086_9_91 with "|Lang|". The caller's dictionary gains
            /// that key, and Add throws if it was already present.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                item.Add("P2086_9_91", "|" + Lang + "|");
                StringBuilder fields = new StringBuilder();
                StringBuilder values = new StringBuilder();
                PrepareParameters(fields, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O2086_9") + "(" + fields + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Entries cannot be edited through this class.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Removes the entry whose P2086_9_82 equals id.
            /// </summary>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O2086_9") + " WHERE " + MapColumn("P2086_9_82") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2086_9_82", MapType("P2086_9_82")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Pages entries in the current language. It uses the same TOP/skip/stop scheme as
            /// Member.List, sorting by P2086_9_82 descending by default.
            /// </summary>
            public DataTable List(int page, int pageSize, String condition, String sort)
            {
                DataTable table = new DataTable();
                table.Columns.Add("P2086_9_81", MapCSType("P2086_9_81"));
                table.Columns.Add("P2086_9_82", MapCSType("P2086_9_82"));
                table.Columns.Add("P2086_9_83", MapCSType("P2086_9_83"));
                table.Columns.Add("P2086_9_84", MapCSType("P2086_9_84"));
                table.Columns.Add("P2086_9_85", MapCSType("P2086_9_85"));
                table.Columns.Add("P2086_9_101", MapCSType("P2086_9_101"));
                table.Columns.Add("P2086_9_98", MapCSType("P2086_9_98"));
                table.Columns.Add("P2086_9_87", MapCSType("P2086_9_87"));
                table.Columns.Add("P2086_9_89", MapCSType("P2086_9_89"));
                table.Columns.Add("P2086_9_99", MapCSType("P2086_9_99"));
                table.Columns.Add("P2086_9_100", MapCSType("P2086_9_100"));
                table.Columns.Add("P2086_9_90", MapCSType("P2086_9_90"));
                Command.Parameters.Clear();
                StringBuilder condition2 = new StringBuilder();
                // Uses the marker column P2086_9_91 for the language filter, with the caller
                // condition ANDed in parentheses.
                if (!String.IsNullOrEmpty(condition))
                {
                    condition2.Append(" WHERE P2086_9_91 LIKE '%|" + Lang + "|%' AND ");
                    condition2.Append("(" + condition + ")");
                    ParseCondition(condition2, "");
                }
                else
                { condition2.Append(" WHERE " + MapColumn("P2086_9_91") + " LIKE '%|" + Lang + "|%'"); }
                if (!String.IsNullOrEmpty(sort))
                { sort = " ORDER BY " + ParseSort(sort, ""); }
                else
                { sort = " ORDER BY " + MapColumn("P2086_9_82") + " DESC"; }
                StringBuilder query = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0)
                { query.Append(" TOP " + (page * pageSize)); }
                query.Append(" " + MapColumn("P2086_9_81"));
                query.Append("," + MapColumn("P2086_9_82"));
                query.Append("," + MapColumn("P2086_9_83"));
                query.Append("," + MapColumn("P2086_9_84"));
                query.Append("," + MapColumn("P2086_9_85"));
                query.Append("," + MapColumn("P2086_9_101"));
                query.Append("," + MapColumn("P2086_9_98"));
                query.Append("," + MapColumn("P2086_9_87"));
                query.Append("," + MapColumn("P2086_9_89"));
                query.Append("," + MapColumn("P2086_9_99"));
                query.Append("," + MapColumn("P2086_9_100"));
                query.Append("," + MapColumn("P2086_9_90"));
                query.Append(" FROM " + MapTable("O2086_9"));
                query.Append(condition2 + sort);
                Command.CommandText = query.ToString();
                // Example: page 2, pageSize 15 selects TOP 30, skips 15 rows, then copies up to 15
                // rows.
                int j = 0, k = 0, l = (page - 1) * pageSize; 
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (j < l)
                        { j++; continue; }
                        if (k == pageSize)
                        { break; }
                    }
                    DataRow row = table.NewRow();
                    int i = 0;
                    row["P2086_9_81"] = DataReader[i++];
                    row["P2086_9_82"] = DataReader[i++];
                    row["P2086_9_83"] = DataReader[i++];
                    row["P2086_9_84"] = DataReader[i++];
                    row["P2086_9_85"] = DataReader[i++];
                    row["P2086_9_101"] = DataReader[i++];
                    // P2086_9_98 and P2086_9_99 turn NULL into Guid.Empty. The other columns keep
                    // DBNull as read.
                    row["P2086_9_98"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                    i++;
                    row["P2086_9_87"] = DataReader[i++];
                    row["P2086_9_89"] = DataReader[i++];
                    row["P2086_9_99"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                    i++;
                    row["P2086_9_100"] = DataReader[i++];
                    row["P2086_9_90"] = DataReader[i++];
                    table.Rows.Add(row); k++;
                }
                DataReader.Close();
                return table;
            }

            /// <summary>
            /// Counts entries in the current language using the same filter as List.
            /// </summary>
            public Int32 GetRecordCount(String condition)
            {
                Command.Parameters.Clear();
                StringBuilder condition2 = new StringBuilder();
                if (!String.IsNullOrEmpty(condition))
                {
                    condition2.Append(" WHERE P2086_9_91 LIKE '%|" + Lang + "|%' AND ");
                    condition2.Append("(" + condition + ")");
                    ParseCondition(condition2, "");
                }
                else
                { condition2.Append(" WHERE " + MapColumn("P2086_9_91") + " LIKE '%|" + Lang + "|%'"); }
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2086_9") + condition2;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Forwards the IDalBase rights flag to the inherited CheckRight.
            /// </summary>
            bool IDalBase.CheckRight
            {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }

            #endregion

            /// <summary>
            /// Sums P2086_9_85 over all entries whose P2086_9_83 equals memberID, across all
            /// languages. Example: entries of 50 and -20 give 30.
            /// </summary>
            public decimal GetBalance(Guid memberID)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2086_9_83", MapType("P2086_9_83")).Value = memberID;
                Command.CommandText = "SELECT SUM(" + MapColumn("P2086_9_85") + ") FROM " + MapTable("O2086_9") + " WHERE " + MapColumn("P2086_9_83") + "=?";
                Object result = Command.ExecuteScalar();
                // SUM over no rows yields SQL NULL, which arrives as DBNull, so a member without
                // entries has a balance of 0.
                if (Convert.IsDBNull(result))
                { return 0; }
                return Convert.ToDecimal(result);
            }
        }

        /// <summary>
        /// Access to table O2086_10, structured like Money. Entries link to a member through
        /// P2086_10_80, and the balance is the sum of P2086_10_88. Get and Modify are not
        /// supported.
        /// </summary>
        public class Point : OleDbBase, QuanoRen.MemberModule.Dal.Member.IPoint, IDalBase
        {
            #region IDalBase Members

            /// <summary>
            /// Maps P2086_10_78 to P2086_10_79. Returns 0 when no row matches.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2086_10_78", MapType("P2086_10_78")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P2086_10_79") + " FROM " + MapTable("O2086_10") + " WHERE " + MapColumn("P2086_10_78") + "=?";
                Object result = Command.ExecuteScalar();
                if (result == null)
                { return 0; }
                return (int)result;
            }

            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2086_10_79", MapType("P2086_10_79")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P2086_10_78") + " FROM " + MapTable("O2086_10") + " WHERE " + MapColumn("P2086_10_79") + "=?";
                Object result = Command.ExecuteScalar();
                if (result == null)
                { return Guid.Empty; }
                return (Guid)result;
            }

            /// <summary>
            /// Single-entry retrieval is not offered here either.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Inserts an entry stamped with "|Lang|" in P2086_10_107. The caller's dictionary
            /// gains that key.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                // Dictionary.Add throws if the caller already supplied P2086_10_107.
                item.Add("P2086_10_107", "|" + Lang + "|");
                StringBuilder fields = new StringBuilder();
                StringBuilder values = new StringBuilder();
                PrepareParameters(fields, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O2086_10") + "(" + fields + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Removes the entry whose P2086_10_79 equals id.
            /// </summary>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O2086_10") + " WHERE " + MapColumn("P2086_10_79") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2086_10_79", MapType("P2086_10_79")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Pages entries in the current language. It follows the same scheme as Member.List,
            /// with P2086_10_107 as the marker column and P2086_10_79 descending as the default
            /// order.
            /// </summary>
            public DataTable List(int page, int pageSize, String condition, String sort)
            {
                DataTable table = new DataTable();
                table.Columns.Add("P2086_10_78", MapCSType("P2086_10_78"));
                table.Columns.Add("P2086_10_79", MapCSType("P2086_10_79"));
                table.Columns.Add("P2086_10_80", MapCSType("P2086_10_80"));
                table.Columns.Add("P2086_10_86", MapCSType("P2086_10_86"));
                table.Columns.Add("P2086_10_88", MapCSType("P2086_10_88"));
                table.Columns.Add("P2086_10_102", MapCSType("P2086_10_102"));
                table.Columns.Add("P2086_10_103", MapCSType("P2086_10_103"));
                table.Columns.Add("P2086_10_104", MapCSType("P2086_10_104"));
                table.Columns.Add("P2086_10_105", MapCSType("P2086_10_105"));
                table.Columns.Add("P2086_10_106", MapCSType("P2086_10_106"));
                Command.Parameters.Clear();
                StringBuilder condition2 = new StringBuilder();
                if (!String.IsNullOrEmpty(condition))
                {
                    condition2.Append(" WHERE P2086_10_107 LIKE '%|" + Lang + "|%' AND ");
                    condition2.Append("(" + condition + ")");
                    ParseCondition(condition2, "");
                }
                else
                { condition2.Append(" WHERE " + MapColumn("P2086_10_107") + " LIKE '%|" + Lang + "|%'"); }
                // A caller sort is passed through ParseSort, and the result replaces the sort
                // argument itself.
                if (!String.IsNullOrEmpty(sort))
                { sort = " ORDER BY " + ParseSort(sort, ""); }
                else
                { sort = " ORDER BY " + MapColumn("P2086_10_79") + " DESC"; }
                StringBuilder query = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0)
                { query.Append(" TOP " + (page * pageSize)); }
                query.Append(" " + MapColumn("P2086_10_78"));
                query.Append("," + MapColumn("P2086_10_79"));
                query.Append("," + MapColumn("P2086_10_80"));
                query.Append("," + MapColumn("P2086_10_86"));
                query.Append("," + MapColumn("P2086_10_88"));
                query.Append("," + MapColumn("P2086_10_102"));
                query.Append("," + MapColumn("P2086_10_103"));
                query.Append("," + MapColumn("P2086_10_104"));
                query.Append("," + MapColumn("P2086_10_105"));
                query.Append("," + MapColumn("P2086_10_106"));
                query.Append(" FROM " + MapTable("O2086_10"));
                query.Append(condition2 + sort);
                Command.CommandText = query.ToString();
                // l is the count of rows before the requested page. Example: page 4, pageSize 5
                // gives TOP 20 and l = 15.
                int j = 0, k = 0, l = (page - 1) * pageSize; 
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (j < l)
                        { j++; continue; }
                        if (k == pageSize)
                        { break; }
                    }
                    DataRow row = table.NewRow();
                    int i = 0;
                    // Columns are copied by position in SELECT order. No NULL replacement is done,
                    // so NULL values stay DBNull in the table.
                    row["P2086_10_78"] = DataReader[i++];
                    row["P2086_10_79"] = DataReader[i++];
                    row["P2086_10_80"] = DataReader[i++];
                    row["P2086_10_86"] = DataReader[i++];
                    row["P2086_10_88"] = DataReader[i++];
                    row["P2086_10_102"] = DataReader[i++];
                    row["P2086_10_103"] = DataReader[i++];
                    row["P2086_10_104"] = DataReader[i++];
                    row["P2086_10_105"] = DataReader[i++];
                    row["P2086_10_106"] = DataReader[i++];
                    table.Rows.Add(row); k++;
                }
                DataReader.Close();
                return table;
            }

            /// <summary>
            /// Counts entries in the current language using the same filter as List.
            /// </summary>
            public Int32 GetRecordCount(String condition)
            {
                Command.Parameters.Clear();
                StringBuilder condition2 = new StringBuilder();
                if (!String.IsNullOrEmpty(condition))
                {
                    condition2.Append(" WHERE P2086_10_107 LIKE '%|" + Lang + "|%' AND ");
                    condition2.Append("(" + condition + ")");
                    ParseCondition(condition2, "");
                }
                else
                { condition2.Append(" WHERE " + MapColumn("P2086_10_107") + " LIKE '%|" + Lang + "|%'"); }
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2086_10") + condition2;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            bool IDalBase.CheckRight
            {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }

            #endregion

            /// <summary>
            /// Sums P2086_10_88 over every entry whose P2086_10_80 equals memberID. Example:
            /// entries 100 and 25 give 125.
            /// </summary>
            public decimal GetBalance(Guid memberID)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2086_10_80", MapType("P2086_10_80")).Value = memberID;
                Command.CommandText = "SELECT SUM(" + MapColumn("P2086_10_88") + ") FROM " + MapTable("O2086_10") + " WHERE " + MapColumn("P2086_10_80") + "=?";
                Object result = Command.ExecuteScalar();
                // No matching entries gives a DBNull SUM, reported as a balance of 0.
                if (Convert.IsDBNull(result))
                { return 0; }
                return Convert.ToDecimal(result);
            }
        }
    }
}
