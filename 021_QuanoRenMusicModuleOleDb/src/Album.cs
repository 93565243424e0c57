/*
 * Stores album rows in O1999_6 through OleDb. It supports lookup by Guid, inner id or the
 * P1999_6_372 key, inserts and updates, paged lists, counters, two ordered lists, and bulk
 * replacement of referenced objects. Columns drives both SelectColumns and ReadColumns, so every
 * full-row read selects and reads the same fields in the same order. Each row keeps a
 * pipe-delimited language list in P1999_6_98, which Add and Modify extend with Lang and
 * BuildCondition filters on. The recommend and hold flags are not written as columns: SetOrders
 * turns them into places in P1999_6_88 and P1999_6_89, BuildCondition rewrites conditions on them,
 * and Move reorders those places.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.OleDb
{
    public partial class Album : OleDbBase, IAlbum, IDalBase
    {
        // the columns of O1999_6 as Get and List return them; language-dependent ones by Lang
        private static readonly string[] Columns = { "P1999_6_74", "P1999_6_75", "P1999_6_76", "P1999_6_436", "P1999_6_92", "P1999_6_104", "P1999_6_375", "P1999_6_376", "P1999_6_377", "P1999_6_378", "P1999_6_77", "P1999_6_106", "P1999_6_379", "P1999_6_380", "P1999_6_381", "P1999_6_382", "P1999_6_78", "P1999_6_108", "P1999_6_383", "P1999_6_384", "P1999_6_385", "P1999_6_386", "P1999_6_93", "P1999_6_110", "P1999_6_387", "P1999_6_388", "P1999_6_389", "P1999_6_390", "P1999_6_79", "P1999_6_80", "P1999_6_81", "P1999_6_82", "P1999_6_83", "P1999_6_84", "P1999_6_85", "P1999_6_86", "P1999_6_115", "P1999_6_116", "P1999_6_87", "P1999_6_88", "P1999_6_89", "P1999_6_90", "P1999_6_91", "P1999_6_94", "P1999_6_95", "P1999_6_96", "P1999_6_97", "P1999_6_112", "P1999_6_396", "P1999_6_397", "P1999_6_398", "P1999_6_399", "P1999_6_114", "P1999_6_391", "P1999_6_392", "P1999_6_393", "P1999_6_394", "P1999_6_370", "P1999_6_371", "P1999_6_372", "P1999_6_373", "P1999_6_374" };
        /// <summary>
        /// SelectColumns maps these columns with Lang, so each one reads the current language's
        /// variant.
        /// </summary>
        private static readonly string[] LangColumns = { "P1999_6_76", "P1999_6_104", "P1999_6_106", "P1999_6_108", "P1999_6_110", "P1999_6_80", "P1999_6_94", "P1999_6_95", "P1999_6_112", "P1999_6_114" };
        // ids of other objects: a missing one reads as Guid.Empty
        private static readonly string[] GuidColumns = { "P1999_6_92", "P1999_6_77", "P1999_6_78", "P1999_6_93", "P1999_6_85", "P1999_6_86" };

        /// <summary>
        /// The alias is prepended to each mapped column as it stands, so a non-empty alias must
        /// include its trailing dot. Every caller here passes an empty alias.
        /// </summary>
        private string SelectColumns(string alias)
        {
            StringBuilder sql = new StringBuilder();
            foreach (string column in Columns)
            {
                if (sql.Length > 0) sql.Append(",");
                sql.Append(alias + (Array.IndexOf(LangColumns, column) >= 0 ? MapColumn(column, Lang) : MapColumn(column)));
            }
            return sql.ToString();
        }

        /// <summary>
        /// Reads the current reader row into item and relies on reader index i holding Columns[i],
        /// which SelectColumns guarantees. Nulls in the Guid columns become Guid.Empty, and other
        /// nulls are kept as DBNull.
        /// </summary>
        private void ReadColumns(IDictionary<string, object> item)
        {
            for (int i = 0; i < Columns.Length; i++)
            {
                object value = DataReader[i];
                if (value == DBNull.Value && Array.IndexOf(GuidColumns, Columns[i]) >= 0) value = Guid.Empty;
                // A null P1999_6_372 takes the value at index 1, which is the inner id P1999_6_75.
                if (value == DBNull.Value && Columns[i] == "P1999_6_372") value = DataReader[1];
                item[Columns[i]] = value;
            }
        }

        #region IAlbum Members

        /// <summary>
        /// ExecuteScalar returns null when no album has this Guid, and that gives 0.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_6_74", MapType("P1999_6_74")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1999_6_75") + " FROM " + MapTable("O1999_6") + " WHERE " + MapColumn("P1999_6_74") + "=?";
            object id = Command.ExecuteScalar();
            if (id == null) return 0;
            return (int)id;
        }

        /// <summary>
        /// Returns Guid.Empty when no album has this inner id.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_6_75", MapType("P1999_6_75")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_6_74") + " FROM " + MapTable("O1999_6") + " WHERE " + MapColumn("P1999_6_75") + "=?";
            object guid = Command.ExecuteScalar();
            if (guid == null) return Guid.Empty;
            return (Guid)guid;
        }

        /// <summary>
        /// Accepts a Guid, an inner id, or a string. The result is null when no visible row
        /// matches; otherwise it holds every Columns field.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder("SELECT TOP 1 " + SelectColumns("") + " FROM " + MapTable("O1999_6"));

            bool found = false;
            // A string is first tried as a P1999_6_372 key. The filter is added to CommandText so
            // that sql stays free of any WHERE for the fallback lookup below.
            if (id is string)
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P1999_6_372") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_6_372", MapType("P1999_6_372")).Value = id;
                // With CheckRight on and a current user flagged HasSelfLimitation, only rows whose
                // P1999_6_85 equals the user's ID can be found.
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        Command.CommandText += " AND " + MapColumn("P1999_6_85") + "=?";
                        Command.Parameters.Add("@P1999_6_85", MapType("P1999_6_85")).Value = new Guid(user["ID"]);
                    }
                }

                // On a match, this reader is left open and is read at the end of the method.
                DataReader = Command.ExecuteReader();
                if (DataReader.HasRows)
                    found = true;
                else
                {
                    DataReader.Close();
                    // The pattern accepts the 32 hex digits of a Guid, with optional braces and
                    // hyphens, and turns them into a Guid lookup. A string of digits falls through
                    // as a string and is bound against the inner id. Any other string returns
                    // null.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                        id = new Guid(id.ToString());
                    else if (!Regex.IsMatch(id.ToString(), "^\\d+$"))
                        return null;
                }
            }

            // Reached for a Guid, for a non-string id, or for a string that failed the key lookup.
            if (!found)
            {
                if (id is Guid)
                {
                    sql.Append(" WHERE " + MapColumn("P1999_6_74") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_6_74", MapType("P1999_6_74")).Value = id;
                }
                else
                {
                    sql.Append(" WHERE " + MapColumn("P1999_6_75") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_6_75", MapType("P1999_6_75")).Value = id;
                }
                // The same owner restriction as in the key lookup is applied to the Guid or
                // inner-id lookup.
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        sql.Append(" AND " + MapColumn("P1999_6_85") + "=?");
                        Command.Parameters.Add("@P1999_6_85", MapType("P1999_6_85")).Value = new Guid(user["ID"]);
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
            DataReader.Read();
            ReadColumns(item);
            DataReader.Close();

            return item;
        }

        /// <summary>IsRecommended/IsHeld (P1999_6_99/P1999_6_100) are kept as places in their lists (P1999_6_88/P1999_6_89), 0 for none.</summary>
        private void SetOrders(Dictionary<string, object> item)
        {
            // For each flag present in item: true puts the row at the end of its list, and false
            // stores 0. The flag key is then removed so that it is not written as a column. A flag
            // missing from item leaves its order column untouched.
            string[,] orders = { { "P1999_6_99", "P1999_6_88" }, { "P1999_6_100", "P1999_6_89" } };
            for (int i = 0; i < 2; i++)
            {
                if (!item.ContainsKey(orders[i, 0])) continue;
                if (Convert.ToBoolean(item[orders[i, 0]]))
                {
                    Command.Parameters.Clear();
                    // The new place is one past the largest place in the whole table. For example,
                    // with a current maximum of 5, the row becomes 6.
                    Command.CommandText = "SELECT MAX(" + MapColumn(orders[i, 1]) + ") + 1 FROM " + MapTable("O1999_6");
                    object result = Command.ExecuteScalar();
                    // When MAX returns null, the result is DBNull and the row becomes the first
                    // place, 1.
                    item[orders[i, 1]] = result == DBNull.Value ? 1 : result;
                }
                else item[orders[i, 1]] = 0;
                item.Remove(orders[i, 0]);
            }
        }

        /// <summary>
        /// Inserts a new album tagged with the current language only. Dictionary.Add throws if item
        /// already contains P1999_6_98.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            item.Add("P1999_6_98", "|" + Lang + "|");
            SetOrders(item);

            Command.Parameters.Clear();
            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(names, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1999_6") + "(" + names + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the album with this inner id from changes. Before applying the changes, it adds
        /// the current language to the row's language list and converts any recommend or hold
        /// flags.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_6_75", MapType("P1999_6_75")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_6_98") + " FROM " + MapTable("O1999_6") + " WHERE " + MapColumn("P1999_6_75") + "=?";
            // Convert.ToString turns a missing row or a null value into an empty string.
            string languages = Convert.ToString(Command.ExecuteScalar());
            // The list is appended to when Lang is missing. With Lang "fr", "|en|" becomes
            // "|en|fr|" and an empty list becomes "|fr|".
            if (!languages.Contains("|" + Lang + "|"))
                changes.Add("P1999_6_98", (languages == string.Empty ? "|" : languages) + Lang + "|");
            SetOrders(changes);

            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1999_6") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
            // The id parameter is added after the SET parameters because its ? comes last, in the
            // WHERE clause, and OleDb binds by position.
            Command.Parameters.Add("@P1999_6_75", MapType("P1999_6_75")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P1999_6_75") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the album with this inner id. An unknown id deletes nothing.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1999_6") + " WHERE " + MapColumn("P1999_6_75") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_6_75", MapType("P1999_6_75")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// from and to are inner ids of albums; the first takes the place in the P1999_6_88 list
        /// that the second holds.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            Move("P1999_6_88", from, to);
        }

        /// <summary>
        /// The same move applied to the P1999_6_89 list.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            Move("P1999_6_89", from, to);
        }

        /// <summary>Moves a row to another's place in the list the order column keeps.</summary>
        private void Move(string order, int from, int to)
        {
            // Equal ids need no reordering.
            if (from == to) return;

            // One parameter is reused to read both places. Its last value is from, so the final
            // UPDATE of each branch targets the from row.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_6_75", MapType("P1999_6_75"));
            Command.CommandText = "SELECT " + MapColumn(order) + " FROM " + MapTable("O1999_6") + " WHERE " + MapColumn("P1999_6_75") + "=?";
            Command.Parameters["@P1999_6_75"].Value = to;
            int tn = Convert.ToInt32(Command.ExecuteScalar());
            Command.Parameters["@P1999_6_75"].Value = from;
            int fn = Convert.ToInt32(Command.ExecuteScalar());

            // Moving up (fn 5, tn 2): places 2 to 4 become 3 to 5, and the from row takes 2.
            if (fn > tn)
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + MapColumn(order) + "=" + MapColumn(order) +
                                    "+1 WHERE " + MapColumn(order) + ">=" + tn + " AND " + MapColumn(order) + " < " + fn;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + MapColumn(order) + "=" + tn + " WHERE " + MapColumn("P1999_6_75") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (fn == tn)
            {
                // When both rows share a place, every later place shifts up by one and the from
                // row takes tn+1, so it ends just after the to row.
                Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + MapColumn(order) + "=" + MapColumn(order) +
                                    "+1 WHERE " + MapColumn(order) + ">" + tn;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + MapColumn(order) + "=" + (tn + 1) + " WHERE " + MapColumn("P1999_6_75") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                // Moving down (fn 2, tn 5): places 3 to 5 become 2 to 4, and the from row takes 5.
                Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + MapColumn(order) + "=" + MapColumn(order) +
                                    "-1 WHERE " + MapColumn(order) + "<=" + tn + " AND " + MapColumn(order) + " > " + fn;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + MapColumn(order) + "=" + tn + " WHERE " + MapColumn("P1999_6_75") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>The WHERE of List and GetRecordCount: this language's rows, IsRecommended/IsHeld read from their lists.</summary>
        private StringBuilder BuildCondition(string condition)
        {
            // The language filter is always applied, so rows whose P1999_6_98 lacks Lang are never
            // listed or counted.
            StringBuilder where = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1999_6_98 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");

                // Only the first comparison of each flag is rewritten. A true or 1 comparison
                // becomes an order column >0 and a false or 0 comparison becomes =0, matched
                // case-insensitively. For example, "P1999_6_99 = 1" becomes "P1999_6_88>0".
                string[,] orders = { { "P1999_6_99", "P1999_6_88" }, { "P1999_6_100", "P1999_6_89" } };
                for (int i = 0; i < 2; i++)
                {
                    // The look-arounds require the flag to stand alone: preceded by the start, a
                    // space or "(", and followed by a space, ")" or the end.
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
                // ParseCondition is given the finished WHERE, including the rewritten flags, with
                // an empty alias.
                ParseCondition(where, "");
            }
            else
            {
                where.Append(" WHERE " + MapColumn("P1999_6_98") + " LIKE '%|" + Lang + "|%'");
            }
            return where;
        }

        /// <summary>
        /// Returns one page of albums in the current language, with every Columns field. It pages
        /// as TOP page*pageSize and skips (page-1)*pageSize rows while reading. pageSize -1 returns
        /// every row.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable result = new DataTable();
            foreach (string column in Columns)
                result.Columns.Add(column, MapCSType(column));
            Command.Parameters.Clear();

            // The same WHERE as GetRecordCount, so the total matches the rows that List pages
            // over.
            StringBuilder where = BuildCondition(condition);
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else sort = " ORDER BY " + MapColumn("P1999_6_75") + " DESC";

            StringBuilder sql = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
            sql.Append(" " + SelectColumns("") + " FROM " + MapTable("O1999_6"));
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
                // Going through ReadColumns applies the same Guid.Empty and P1999_6_372
                // substitutions that Get applies.
                Dictionary<string, object> item = new Dictionary<string, object>();
                ReadColumns(item);
                foreach (KeyValuePair<string, object> pair in item) r[pair.Key] = pair.Value;
                result.Rows.Add(r);
                j++;
            }
            DataReader.Close();

            return result;
        }

        /// <summary>
        /// Counts the albums that List would return for this condition, ignoring paging.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_6") + BuildCondition(condition);
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// The column is raised inside the database by a single UPDATE, with no read first. An
        /// unknown id changes nothing.
        /// </summary>
        private void Increment(string column, int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_6_75", MapType("P1999_6_75")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + MapColumn(column) +
                "=" + MapColumn(column) + "+1 WHERE " + MapColumn("P1999_6_75") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the column's value for this inner id; when no row matches, ExecuteScalar returns
        /// null and Convert.ToInt32 gives 0.
        /// </summary>
        private int GetCount(string column, int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_6_75", MapType("P1999_6_75")).Value = id;
            Command.CommandText = "SELECT " + MapColumn(column) + " FROM " + MapTable("O1999_6") +
                " WHERE " + MapColumn("P1999_6_75") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// The hit, up and down counters are kept in P1999_6_87, P1999_6_90 and P1999_6_91, and
        /// each one is read back by the matching Get method.
        /// </summary>
        public void IncrementHitCount(int id) { Increment("P1999_6_87", id); }

        public void IncrementUp(int id) { Increment("P1999_6_90", id); }

        public void IncrementDown(int id) { Increment("P1999_6_91", id); }

        public int GetHitCount(int id) { return GetCount("P1999_6_87", id); }

        public int GetUp(int id) { return GetCount("P1999_6_90", id); }

        public int GetDown(int id) { return GetCount("P1999_6_91", id); }

        /// <summary>
        /// Replaces one object by another in every row (Property: the id field, From and To: the objects' Guids),
        /// copying the new object's name and page settings; or, for a text field, From by To within the text.
        /// </summary>
        public void Replace(string property, string from, string to)
        {
            // property, source table, source Guid, source name, source page generate/template/id/extension,
            // then this table's id, name and page columns
            string[][] references = {
                new string[] { "CategoryID", "O1999_14", "P1999_14_217", "P1999_14_220", "P1999_14_407", "P1999_14_408", "P1999_14_409", "P1999_14_410", "P1999_6_92", "P1999_6_104", "P1999_6_375", "P1999_6_376", "P1999_6_377", "P1999_6_378" },
                new string[] { "RegionID", "O1999_2", "P1999_2_14", "P1999_2_17", "P1999_2_426", "P1999_2_427", "P1999_2_428", "P1999_2_429", "P1999_6_77", "P1999_6_106", "P1999_6_379", "P1999_6_380", "P1999_6_381", "P1999_6_382" },
                new string[] { "LanguageID", "O1999_3", "P1999_3_21", "P1999_3_23", "P1999_3_422", "P1999_3_423", "P1999_3_424", "P1999_3_425", "P1999_6_78", "P1999_6_108", "P1999_6_383", "P1999_6_384", "P1999_6_385", "P1999_6_386" },
                new string[] { "CompanyID", "O1999_18", "P1999_18_280", "P1999_18_282", "P1999_18_418", "P1999_18_419", "P1999_18_420", "P1999_18_421", "P1999_6_93", "P1999_6_110", "P1999_6_387", "P1999_6_388", "P1999_6_389", "P1999_6_390" },
            };
            // Only the first entry whose name equals property is processed, after which the method
            // returns.
            foreach (string[] reference in references)
            {
                if (reference[0] != property) continue;
                Command.Parameters.Clear();
                // new Guid throws FormatException when to is not a Guid string.
                Command.Parameters.Add("@" + reference[2], MapType(reference[2])).Value = new Guid(to);
                Command.CommandText = "SELECT " + MapColumn(reference[3], Lang) + "," + MapColumn(reference[4]) + "," + MapColumn(reference[5]) + "," +
                    MapColumn(reference[6]) + "," + MapColumn(reference[7]) + " FROM " + MapTable(reference[1]) + " WHERE " + MapColumn(reference[2]) + "=?";
                object[] values = new object[5];
                DataReader = Command.ExecuteReader();
                // When the target object does not exist, the method returns without changing
                // anything.
                if (!DataReader.Read())
                {
                    DataReader.Close();
                    return;
                }
                for (int i = 0; i < 5; i++) values[i] = DataReader[i];
                DataReader.Close();

                Command.Parameters.Clear();
                Command.Parameters.Add("@" + reference[8], MapType(reference[8])).Value = new Guid(to);
                StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1999_6") + " SET " + MapColumn(reference[8]) + "=?");
                // Copies the name, mapped with Lang, and the four page fields of the new object
                // into the matching O1999_6 columns.
                for (int i = 0; i < 5; i++)
                {
                    Command.Parameters.Add("@" + reference[9 + i], MapType(reference[9 + i])).Value = values[i];
                    sql.Append("," + (i == 0 ? MapColumn(reference[9], Lang) : MapColumn(reference[9 + i])) + "=?");
                }
                // The old Guid is added last to fill the WHERE ?. The full order is to, the five
                // copied values, then from, which matches the ? order.
                Command.Parameters.Add("@" + reference[8] + "_from", MapType(reference[8])).Value = new Guid(from);
                Command.CommandText = sql + " WHERE " + MapColumn(reference[8]) + "=?";
                Command.ExecuteNonQuery();
                return;
            }

            // Both text fields are mapped with Lang, so only the current language's text is
            // searched and changed.
            string[,] texts = { { "Name", "P1999_6_76", "L" }, { "Description", "P1999_6_80", "L" } };
            for (int t = 0; t < texts.GetLength(0); t++)
            {
                if (texts[t, 0] != property) continue;
                string column = texts[t, 2] == "L" ? MapColumn(texts[t, 1], Lang) : MapColumn(texts[t, 1]);
                Command.Parameters.Clear();
                // The from text is bound into the LIKE pattern, so every row whose text contains
                // it is loaded.
                Command.Parameters.Add("@" + texts[t, 1], MapType(texts[t, 1])).Value = from;
                DataTable table = new DataTable();
                OleDbDataAdapter adapter = new OleDbDataAdapter();
                adapter.SelectCommand = Command;
                Command.CommandText = "SELECT " + column + "," + MapColumn("P1999_6_75") + " FROM " + MapTable("O1999_6") + " WHERE " + column + " LIKE '%' + ? + '%'";
                adapter.Fill(table);
                // The id parameter is added only after the Fill. Parameter 0 is then reused as the
                // new text and parameter 1 as the row id, matching the order of the UPDATE ?
                // marks.
                Command.Parameters.Add("@P1999_6_75", MapType("P1999_6_75"));
                foreach (DataRow r in table.Rows)
                {
                    // Every occurrence of from in the text is replaced. For example, "A-B-A" with
                    // from "A" and to "C" becomes "C-B-C".
                    Command.Parameters[0].Value = r[0].ToString().Replace(from, to);
                    Command.Parameters[1].Value = r[1];
                    Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + column + "=? WHERE " + MapColumn("P1999_6_75") + "=?";
                    Command.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region IDalBase Members

        /// <summary>
        /// This explicit IDalBase member forwards to CheckRight in OleDbBase, the same flag that
        /// Get consults.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }

        #endregion
    }
}
