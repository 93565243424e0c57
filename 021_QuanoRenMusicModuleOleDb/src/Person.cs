/*
 * Reads and writes the person rows of table O1999_5 over OleDb. Three static arrays fix the column
 * list, the columns read in the current language and the Guid reference columns. SelectColumns and
 * ReadColumns both follow the Columns order, so Get and List build their select list with the
 * first and fill from the open DataReader with the second. Get finds a row by Guid, by inner id or
 * by the text key P1999_5_357, optionally limited to the current user's rows. Add and Modify
 * maintain the language list P1999_5_52 and turn the IsRecommended and IsHeld flags into positions
 * in two ordered lists, which MoveRecommend and MoveHold rearrange. Counters are bumped and read
 * by inner id, and Replace rewrites a reference or a text in every row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.OleDb
{
    public partial class Person : OleDbBase, IPerson, IDalBase
    {
        // the columns of O1999_5 as Get and List return them; language-dependent ones by Lang
        private static readonly string[] Columns = { "P1999_5_29", "P1999_5_30", "P1999_5_34", "P1999_5_35", "P1999_5_437", "P1999_5_33", "P1999_5_61", "P1999_5_364", "P1999_5_365", "P1999_5_366", "P1999_5_367", "P1999_5_31", "P1999_5_57", "P1999_5_360", "P1999_5_361", "P1999_5_362", "P1999_5_363", "P1999_5_32", "P1999_5_59", "P1999_5_368", "P1999_5_369", "P1999_5_370", "P1999_5_371", "P1999_5_36", "P1999_5_37", "P1999_5_38", "P1999_5_39", "P1999_5_40", "P1999_5_41", "P1999_5_64", "P1999_5_65", "P1999_5_42", "P1999_5_43", "P1999_5_44", "P1999_5_45", "P1999_5_46", "P1999_5_47", "P1999_5_48", "P1999_5_49", "P1999_5_50", "P1999_5_51", "P1999_5_63", "P1999_5_372", "P1999_5_373", "P1999_5_374", "P1999_5_375", "P1999_5_355", "P1999_5_356", "P1999_5_357", "P1999_5_358", "P1999_5_359" };
        /// <summary>
        /// SelectColumns maps these through MapColumn with Lang and every other column without it.
        /// </summary>
        private static readonly string[] LangColumns = { "P1999_5_34", "P1999_5_35", "P1999_5_61", "P1999_5_57", "P1999_5_59", "P1999_5_47", "P1999_5_48", "P1999_5_49", "P1999_5_63" };
        // ids of other objects: a missing one reads as Guid.Empty
        private static readonly string[] GuidColumns = { "P1999_5_33", "P1999_5_31", "P1999_5_32", "P1999_5_40", "P1999_5_41" };

        private string SelectColumns(string alias)
        {
            StringBuilder sql = new StringBuilder();
            foreach (string column in Columns)
            {
                if (sql.Length > 0) sql.Append(",");
                // The alias is put before each mapped name, so "" gives bare names. Names come in
                // Columns order, which ReadColumns depends on.
                sql.Append(alias + (Array.IndexOf(LangColumns, column) >= 0 ? MapColumn(column, Lang) : MapColumn(column)));
            }
            return sql.ToString();
        }

        private void ReadColumns(IDictionary<string, object> item)
        {
            for (int i = 0; i < Columns.Length; i++)
            {
                // Reads by position, so the open reader's columns must be in Columns order, as
                // SelectColumns produces them.
                object value = DataReader[i];
                if (value == DBNull.Value && Array.IndexOf(GuidColumns, Columns[i]) >= 0) value = Guid.Empty;
                // A NULL P1999_5_357 reads as the row's inner id, DataReader[1], because
                // P1999_5_30 is second in Columns.
                if (value == DBNull.Value && Columns[i] == "P1999_5_357") value = DataReader[1];
                item[Columns[i]] = value;
            }
        }

        #region IPerson Members

        public int GetInnerIDFromGuid(Guid guid)
        {
            // Parameters are cleared because Command is shared and OleDb binds the ? placeholders
            // by position.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_5_29", MapType("P1999_5_29")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1999_5_30") + " FROM " + MapTable("O1999_5") + " WHERE " + MapColumn("P1999_5_29") + "=?";
            object id = Command.ExecuteScalar();
            // When no row has the Guid, ExecuteScalar returns null, which is reported as 0.
            if (id == null) return 0;
            return (int)id;
        }

        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_5_30", MapType("P1999_5_30")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_5_29") + " FROM " + MapTable("O1999_5") + " WHERE " + MapColumn("P1999_5_30") + "=?";
            object guid = Command.ExecuteScalar();
            // An inner id with no row gives Guid.Empty.
            if (guid == null) return Guid.Empty;
            return (Guid)guid;
        }

        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // The select list is built once, and the WHERE depends on what id turns out to be.
            StringBuilder sql = new StringBuilder("SELECT TOP 1 " + SelectColumns("") + " FROM " + MapTable("O1999_5"));

            bool found = false;
            // A string is first tried as the text key P1999_5_357. Only if no row matches is it
            // read again as a Guid or an inner id.
            if (id is string)
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P1999_5_357") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_5_357", MapType("P1999_5_357")).Value = id;
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        Command.CommandText += " AND " + MapColumn("P1999_5_40") + "=?";
                        Command.Parameters.Add("@P1999_5_40", MapType("P1999_5_40")).Value = new Guid(user["ID"]);
                    }
                }

                DataReader = Command.ExecuteReader();
                if (DataReader.HasRows)
                    found = true;
                else
                {
                    DataReader.Close();
                    // In the fallback, a string shaped like a Guid, with braces and hyphens
                    // optional, becomes a Guid. A string of digits stays as it is and is matched
                    // against P1999_5_30 below, so "42" is looked up as inner id 42. Anything else
                    // returns null.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                        id = new Guid(id.ToString());
                    else if (!Regex.IsMatch(id.ToString(), "^\\d+$"))
                        return null;
                }
            }

            // Reached for Guid and other non-string ids, and for strings that failed the text-key
            // lookup.
            if (!found)
            {
                if (id is Guid)
                {
                    sql.Append(" WHERE " + MapColumn("P1999_5_29") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_5_29", MapType("P1999_5_29")).Value = id;
                }
                else
                {
                    sql.Append(" WHERE " + MapColumn("P1999_5_30") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_5_30", MapType("P1999_5_30")).Value = id;
                }
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        // The same user limitation as above, added to this query.
                        sql.Append(" AND " + MapColumn("P1999_5_40") + "=?");
                        Command.Parameters.Add("@P1999_5_40", MapType("P1999_5_40")).Value = new Guid(user["ID"]);
                    }
                }
                Command.CommandText = sql.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Only one row is read, and TOP 1 keeps further matches out.
            DataReader.Read();
            ReadColumns(item);
            DataReader.Close();

            return item;
        }

        /// <summary>IsRecommended/IsHeld (P1999_5_53/P1999_5_54) are kept as places in their lists (P1999_5_43/P1999_5_44), 0 for none.</summary>
        private void SetOrders(Dictionary<string, object> item)
        {
            string[,] orders = { { "P1999_5_53", "P1999_5_43" }, { "P1999_5_54", "P1999_5_44" } };
            for (int i = 0; i < 2; i++)
            {
                // Each pair is a flag key and its order column. A flag that is absent from the
                // dictionary leaves the order column untouched.
                if (!item.ContainsKey(orders[i, 0])) continue;
                if (Convert.ToBoolean(item[orders[i, 0]]))
                {
                    Command.Parameters.Clear();
                    Command.CommandText = "SELECT MAX(" + MapColumn(orders[i, 1]) + ") + 1 FROM " + MapTable("O1999_5");
                    object result = Command.ExecuteScalar();
                    // A set flag puts the row at the end of its list, one past the largest
                    // position: 5 when the largest is 4. Over no values MAX gives NULL and NULL +
                    // 1 stays NULL, which becomes 1.
                    item[orders[i, 1]] = result == DBNull.Value ? 1 : result;
                }
                else item[orders[i, 1]] = 0;
                // The flag key is removed so that only the order column reaches the INSERT or
                // UPDATE.
                item.Remove(orders[i, 0]);
            }
        }

        public void Add(Dictionary<string, object> item)
        {
            // A new row's language list holds only the current language between bars, e.g. |en|.
            // Dictionary.Add throws if the caller already set this key.
            item.Add("P1999_5_52", "|" + Lang + "|");
            // Runs before PrepareParameters so that the flags are already replaced by order
            // values.
            SetOrders(item);

            Command.Parameters.Clear();
            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(names, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1999_5") + "(" + names + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_5_30", MapType("P1999_5_30")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_5_52") + " FROM " + MapTable("O1999_5") + " WHERE " + MapColumn("P1999_5_30") + "=?";
            string languages = Convert.ToString(Command.ExecuteScalar());
            // The list is extended only when it lacks the current language: |en| with Lang de
            // becomes |en|de|, and an empty list becomes |de|.
            if (!languages.Contains("|" + Lang + "|"))
                changes.Add("P1999_5_52", (languages == string.Empty ? "|" : languages) + Lang + "|");
            SetOrders(changes);

            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1999_5") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
            // The id parameter is added after the SET parameters because its ? comes last in the
            // text.
            Command.Parameters.Add("@P1999_5_30", MapType("P1999_5_30")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P1999_5_30") + "=?";
            Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1999_5") + " WHERE " + MapColumn("P1999_5_30") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_5_30", MapType("P1999_5_30")).Value = id;
            Command.ExecuteNonQuery();
        }

        public void MoveRecommend(int from, int to)
        {
            // P1999_5_43 holds the recommended list.
            Move("P1999_5_43", from, to);
        }

        public void MoveHold(int from, int to)
        {
            // P1999_5_44 holds the held list.
            Move("P1999_5_44", from, to);
        }

        /// <summary>Moves a row to another's place in the list the order column keeps.</summary>
        private void Move(string order, int from, int to)
        {
            // Moving a row onto itself changes nothing.
            if (from == to) return;

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_5_30", MapType("P1999_5_30"));
            Command.CommandText = "SELECT " + MapColumn(order) + " FROM " + MapTable("O1999_5") + " WHERE " + MapColumn("P1999_5_30") + "=?";
            Command.Parameters["@P1999_5_30"].Value = to;
            // One parameter serves both reads: it first holds to, giving tn, the target's
            // position, and then from, giving fn, the moving row's position. A missing row
            // converts to 0. It still holds from for the final UPDATE of each branch below.
            int tn = Convert.ToInt32(Command.ExecuteScalar());
            Command.Parameters["@P1999_5_30"].Value = from;
            int fn = Convert.ToInt32(Command.ExecuteScalar());

            if (fn > tn)
            {
                // Moving up: rows from tn to just before fn shift one place on, and the row takes
                // tn. With fn 5 and tn 2, positions 2, 3 and 4 become 3, 4 and 5, and the row gets
                // 2.
                Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + MapColumn(order) + "=" + MapColumn(order) +
                                    "+1 WHERE " + MapColumn(order) + ">=" + tn + " AND " + MapColumn(order) + " < " + fn;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + MapColumn(order) + "=" + tn + " WHERE " + MapColumn("P1999_5_30") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (fn == tn)
            {
                // With equal positions, every row after tn moves one place on and the row takes
                // tn+1, directly behind the target.
                Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + MapColumn(order) + "=" + MapColumn(order) +
                                    "+1 WHERE " + MapColumn(order) + ">" + tn;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + MapColumn(order) + "=" + (tn + 1) + " WHERE " + MapColumn("P1999_5_30") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                // Moving down: rows after fn up to tn move back one place, and the row takes tn.
                // With fn 2 and tn 5, positions 3, 4 and 5 become 2, 3 and 4, and the row gets 5.
                Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + MapColumn(order) + "=" + MapColumn(order) +
                                    "-1 WHERE " + MapColumn(order) + "<=" + tn + " AND " + MapColumn(order) + " > " + fn;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + MapColumn(order) + "=" + tn + " WHERE " + MapColumn("P1999_5_30") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>The WHERE of List and GetRecordCount: this language's rows, IsRecommended/IsHeld read from their lists.</summary>
        private StringBuilder BuildCondition(string condition)
        {
            StringBuilder where = new StringBuilder();
            // The caller's condition is ANDed with the language test inside parentheses, so an OR
            // in it cannot get round that test.
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1999_5_52 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");

                string[,] orders = { { "P1999_5_53", "P1999_5_43" }, { "P1999_5_54", "P1999_5_44" } };
                for (int i = 0; i < 2; i++)
                {
                    // IsRecommended or IsHeld compared with true, false, 1 or 0 is rewritten to
                    // its order column: P1999_5_53 = true becomes P1999_5_43>0 and P1999_5_54=0
                    // becomes P1999_5_44=0. The lookarounds require the name to stand alone, and
                    // only the first match of each flag is rewritten.
                    Match m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())" + orders[i, 0] + @"\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",
                        RegexOptions.IgnoreCase);
                    if (m.Success)
                    {
                        where.Remove(m.Index, m.Length);
                        if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                            where.Insert(m.Index, orders[i, 1] + ">0");
                        else where.Insert(m.Index, orders[i, 1] + "=0");
                    }
                }
                // ParseCondition gets an empty alias, since these queries use O1999_5 without one.
                ParseCondition(where, "");
            }
            else
            {
                where.Append(" WHERE " + MapColumn("P1999_5_52") + " LIKE '%|" + Lang + "|%'");
            }
            return where;
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable result = new DataTable();
            foreach (string column in Columns)
                result.Columns.Add(column, MapCSType(column));
            Command.Parameters.Clear();

            StringBuilder where = BuildCondition(condition);
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else sort = " ORDER BY " + MapColumn("P1999_5_30") + " DESC";

            StringBuilder sql = new StringBuilder("SELECT");
            // TOP page*pageSize plus the skipping below yield one page: page 3 with pageSize 10
            // fetches 30 rows and keeps the last 10. A page or pageSize of 0 or less adds no TOP,
            // and a pageSize of -1 keeps every row.
            if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
            sql.Append(" " + SelectColumns("") + " FROM " + MapTable("O1999_5"));
            sql.Append(where + sort);
            Command.CommandText = sql.ToString();

            int i = 0, j = 0, minIndex = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (i < minIndex)
                    {
                        i++;
                        continue;
                    }
                    if (j == pageSize) break;
                }
                DataRow r = result.NewRow();
                Dictionary<string, object> item = new Dictionary<string, object>();
                // ReadColumns fills a dictionary keyed like the result columns, so List rows get
                // the same values as Get, including Guid.Empty and the P1999_5_357 fallback.
                ReadColumns(item);
                foreach (KeyValuePair<string, object> pair in item) r[pair.Key] = pair.Value;
                result.Rows.Add(r);
                j++;
            }
            DataReader.Close();

            return result;
        }

        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            // Uses the same WHERE as List, so the count is taken over the rows List pages through.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_5") + BuildCondition(condition);
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        private void Increment(string column, int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_5_30", MapType("P1999_5_30")).Value = id;
            // The increment is done in the database itself, so it does not depend on a value read
            // earlier.
            Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + MapColumn(column) +
                "=" + MapColumn(column) + "+1 WHERE " + MapColumn("P1999_5_30") + "=?";
            Command.ExecuteNonQuery();
        }

        private int GetCount(string column, int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_5_30", MapType("P1999_5_30")).Value = id;
            Command.CommandText = "SELECT " + MapColumn(column) + " FROM " + MapTable("O1999_5") +
                " WHERE " + MapColumn("P1999_5_30") + "=?";
            // Convert.ToInt32 gives 0 when no row has the id.
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// P1999_5_42 holds hits, P1999_5_45 ups and P1999_5_46 downs, each bumped and read through
        /// the two helpers above.
        /// </summary>
        public void IncrementHitCount(int id) { Increment("P1999_5_42", id); }

        public void IncrementUp(int id) { Increment("P1999_5_45", id); }

        public void IncrementDown(int id) { Increment("P1999_5_46", id); }

        public int GetHitCount(int id) { return GetCount("P1999_5_42", id); }

        public int GetUp(int id) { return GetCount("P1999_5_45", id); }

        public int GetDown(int id) { return GetCount("P1999_5_46", id); }

        /// <summary>
        /// Replaces one object by another in every row (Property: the id field, From and To: the objects' Guids),
        /// copying the new object's name and page settings; or, for a text field, From by To within the text.
        /// </summary>
        public void Replace(string property, string from, string to)
        {
            // property, source table, source Guid, source name, source page generate/template/id/extension,
            // then this table's id, name and page columns
            string[][] references = {
                new string[] { "SexID", "O1999_4", "P1999_4_25", "P1999_4_27", "P1999_4_430", "P1999_4_431", "P1999_4_432", "P1999_4_433", "P1999_5_33", "P1999_5_61", "P1999_5_364", "P1999_5_365", "P1999_5_366", "P1999_5_367" },
                new string[] { "RegionID", "O1999_2", "P1999_2_14", "P1999_2_17", "P1999_2_426", "P1999_2_427", "P1999_2_428", "P1999_2_429", "P1999_5_31", "P1999_5_57", "P1999_5_360", "P1999_5_361", "P1999_5_362", "P1999_5_363" },
                new string[] { "LanguageID", "O1999_3", "P1999_3_21", "P1999_3_23", "P1999_3_422", "P1999_3_423", "P1999_3_424", "P1999_3_425", "P1999_5_32", "P1999_5_59", "P1999_5_368", "P1999_5_369", "P1999_5_370", "P1999_5_371" },
            };
            foreach (string[] reference in references)
            {
                // Only the entry named by property is used, and it returns after its update, so
                // each call replaces at most one reference.
                if (reference[0] != property) continue;
                Command.Parameters.Clear();
                // new Guid throws FormatException if to is not a Guid.
                Command.Parameters.Add("@" + reference[2], MapType(reference[2])).Value = new Guid(to);
                // Reads the new target's name in the current language and its four page fields.
                Command.CommandText = "SELECT " + MapColumn(reference[3], Lang) + "," + MapColumn(reference[4]) + "," + MapColumn(reference[5]) + "," +
                    MapColumn(reference[6]) + "," + MapColumn(reference[7]) + " FROM " + MapTable(reference[1]) + " WHERE " + MapColumn(reference[2]) + "=?";
                object[] values = new object[5];
                DataReader = Command.ExecuteReader();
                // If to names no row, nothing is changed.
                if (!DataReader.Read())
                {
                    DataReader.Close();
                    return;
                }
                for (int i = 0; i < 5; i++) values[i] = DataReader[i];
                DataReader.Close();

                Command.Parameters.Clear();
                Command.Parameters.Add("@" + reference[8], MapType(reference[8])).Value = new Guid(to);
                StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1999_5") + " SET " + MapColumn(reference[8]) + "=?");
                for (int i = 0; i < 5; i++)
                {
                    // The first value is the name, stored in this table's language-specific
                    // column.
                    Command.Parameters.Add("@" + reference[9 + i], MapType(reference[9 + i])).Value = values[i];
                    sql.Append("," + (i == 0 ? MapColumn(reference[9], Lang) : MapColumn(reference[9 + i])) + "=?");
                }
                Command.Parameters.Add("@" + reference[8] + "_from", MapType(reference[8])).Value = new Guid(from);
                // Parameters follow the ? order: the new Guid for the id column, the five copied
                // values, then from for the WHERE. For SexID, every row with P1999_5_33 equal to
                // from gets P1999_5_33 equal to to and the target's name in P1999_5_61.
                Command.CommandText = sql + " WHERE " + MapColumn(reference[8]) + "=?";
                Command.ExecuteNonQuery();
                return;
            }

            // The text properties: both entries are language columns, marked L.
            string[,] texts = { { "Name", "P1999_5_34", "L" }, { "Description", "P1999_5_47", "L" } };
            for (int t = 0; t < texts.GetLength(0); t++)
            {
                if (texts[t, 0] != property) continue;
                string column = texts[t, 2] == "L" ? MapColumn(texts[t, 1], Lang) : MapColumn(texts[t, 1]);
                Command.Parameters.Clear();
                // Parameter 0 first carries from for the LIKE, and it is reused later for the new
                // text in the UPDATE.
                Command.Parameters.Add("@" + texts[t, 1], MapType(texts[t, 1])).Value = from;
                DataTable table = new DataTable();
                OleDbDataAdapter adapter = new OleDbDataAdapter();
                adapter.SelectCommand = Command;
                Command.CommandText = "SELECT " + column + "," + MapColumn("P1999_5_30") + " FROM " + MapTable("O1999_5") + " WHERE " + column + " LIKE '%' + ? + '%'";
                // Fill reads every matching row before the loop starts, so Command is free to run
                // the updates.
                adapter.Fill(table);
                // Added after Fill as the second positional parameter, for the id in the UPDATE's
                // WHERE.
                Command.Parameters.Add("@P1999_5_30", MapType("P1999_5_30"));
                foreach (DataRow r in table.Rows)
                {
                    // Every occurrence of from in the text is replaced: with from Old and to New,
                    // "Old Old Song" becomes "New New Song".
                    Command.Parameters[0].Value = r[0].ToString().Replace(from, to);
                    Command.Parameters[1].Value = r[1];
                    Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + column + "=? WHERE " + MapColumn("P1999_5_30") + "=?";
                    Command.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region IDalBase Members

        bool IDalBase.CheckRight
        {
            // IDalBase.CheckRight reads and writes the inherited CheckRight value.
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }

        #endregion
    }
}
