/*
 * Reads and writes category rows in table O1884_2 through one shared OleDb command and data
 * reader, which every method reuses one query at a time. The rows form a tree: P1884_2_53 holds a
 * parent's P1884_2_51 guid, and P1884_2_61 stores the dotted chain of ancestor P1884_2_52 ids,
 * beginning with "0" for the root. Add and Modify rebuild that chain by walking parent guids
 * upward. Modify and Move rewrite the stored chains of every descendant by string replacement.
 * Three integer columns order the rows: P1884_2_60 is reordered by Move, P1884_2_58 by
 * MoveRecommend and P1884_2_59 by MoveHold. List and GetRecordCount show only rows whose
 * pipe-delimited P1884_2_62 list contains the current Lang.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;
namespace QuanoRen.LinkModule.OleDb
{
    /// <summary>
    /// Every method clears and rebinds Command.Parameters before its query. OleDb binds "?"
    /// placeholders by position, not by name, so parameters must be added in the same order as
    /// their "?" marks appear in CommandText. The names given here only serve as keys for looking
    /// up Parameters later.
    /// </summary>
    public class Category : OleDbBase, QuanoRen.LinkModule.Dal.ICategory, IDalBase
    {
        /// <summary>
        /// Maps a P1884_2_51 guid to that row's integer P1884_2_52 id, and returns 0 when no row
        /// has the guid.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_2_51", MapType("P1884_2_51")).Value = guid;
            Command.CommandText = "SELECT "
                + MapColumn("P1884_2_52")
                + " FROM "
                + MapTable("O1884_2")
                + " WHERE "
                + MapColumn("P1884_2_51")
                + "=?";
            // ExecuteScalar returns null when no row matches, and the code turns that into the 0
            // result. A matching value is unboxed directly as an int.
            object result = Command.ExecuteScalar();
            if (result == null)
            {
                return 0;
            }
            else
                return (int)result;
        }
        /// <summary>
        /// The reverse of GetInnerIDFromGuid: it looks up the P1884_2_51 guid of the row whose
        /// P1884_2_52 equals id, and returns Guid.Empty when nothing matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_2_52", MapType("P1884_2_52")).Value = id;
            Command.CommandText = "SELECT "
                + MapColumn("P1884_2_51")
                + " FROM "
                + MapTable("O1884_2")
                + " WHERE "
                + MapColumn("P1884_2_52")
                + "=?";
            object result = Command.ExecuteScalar();
            if (result == null)
            {
                return Guid.Empty;
            }
            else
                return (Guid)result;
        }
        /// <summary>
        /// Returns one row as a dictionary keyed by column name, or null when nothing matches. A
        /// string id is first matched against P1884_2_113. If that fails, a guid-shaped string
        /// becomes a Guid, a digits-only string stays as is, and any other string returns null. A
        /// Guid is then matched on P1884_2_51, and any other value on P1884_2_52.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            // TOP 1 keeps only the first match. The column order here must stay in step with the
            // index-based reads from the reader further down.
            StringBuilder sbSQL = new StringBuilder("SELECT TOP 1");
            sbSQL.Append(" " + MapColumn("P1884_2_51"));
            sbSQL.Append("," + MapColumn("P1884_2_52"));
            sbSQL.Append("," + MapColumn("P1884_2_54", Lang));
            sbSQL.Append("," + MapColumn("P1884_2_117"));
            sbSQL.Append("," + MapColumn("P1884_2_53"));
            sbSQL.Append("," + MapColumn("P1884_2_55", Lang));
            sbSQL.Append("," + MapColumn("P1884_2_129", Lang));
            sbSQL.Append("," + MapColumn("P1884_2_130", Lang));
            sbSQL.Append("," + MapColumn("P1884_2_58"));
            sbSQL.Append("," + MapColumn("P1884_2_59"));
            sbSQL.Append("," + MapColumn("P1884_2_116"));
            sbSQL.Append("," + MapColumn("P1884_2_111"));
            sbSQL.Append("," + MapColumn("P1884_2_112"));
            sbSQL.Append("," + MapColumn("P1884_2_113"));
            sbSQL.Append("," + MapColumn("P1884_2_114"));
            sbSQL.Append("," + MapColumn("P1884_2_115"));
            sbSQL.Append(" FROM " + MapTable("O1884_2"));
            int index;
            bool found = false;
            // String ids get a first lookup against P1884_2_113 before any other interpretation is
            // tried.
            if (id is string)
            {
                // The WHERE is concatenated into CommandText without changing sbSQL, so the
                // fallback below can still append its own WHERE to a clean statement.
                Command.CommandText = sbSQL + " WHERE " + MapColumn("P1884_2_113") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1884_2_113", MapType("P1884_2_113")).Value = id;
                DataReader = Command.ExecuteReader();
                // On a hit, the reader stays open and found skips the second query. The row is
                // then read at the shared Read call further down.
                if (DataReader.HasRows)
                {
                    found = true;
                }
                else
                {
                    // The reader must be closed before the same command runs another
                    // ExecuteReader.
                    DataReader.Close();
                    // The pattern accepts 32 hex digits, with or without braces and hyphens, so
                    // both "{...}" and bare 32-digit forms convert to a Guid for the P1884_2_51
                    // lookup. A string such as "42" fails this test but passes the digits-only
                    // test, so it stays a string and goes to the P1884_2_52 branch.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                    {
                        return null;
                    }
                }
            }
            if (!found)
            {
                // The type of id now chooses the key column. A Guid, whether passed in or
                // converted above, matches P1884_2_51. Everything else, such as an int or a
                // digits-only string, matches P1884_2_52.
                if (id is Guid)
                {
                    sbSQL.Append(" WHERE " + MapColumn("P1884_2_51") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1884_2_51", MapType("P1884_2_51")).Value = id;
                }
                else
                {
                    sbSQL.Append(" WHERE " + MapColumn("P1884_2_52") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1884_2_52", MapType("P1884_2_52")).Value = id;
                }
                Command.CommandText = sbSQL.ToString();
                DataReader = Command.ExecuteReader();
                // An empty result closes the reader and returns null, so callers receive either a
                // full dictionary or null.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Only one row is read. Each index follows the SELECT column order exactly, so adding
            // or moving a column needs the same change in both places.
            DataReader.Read();
            index = 0;
            dict["P1884_2_51"] = DataReader[index++];
            dict["P1884_2_52"] = DataReader[index++];
            dict["P1884_2_54"] = DataReader[index++];
            dict["P1884_2_117"] = DataReader[index++];
            // A null parent is returned as Guid.Empty, so the caller always gets a Guid under this
            // key.
            dict["P1884_2_53"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index]; index++;
            dict["P1884_2_55"] = DataReader[index++];
            dict["P1884_2_129"] = DataReader[index++];
            dict["P1884_2_130"] = DataReader[index++];
            dict["P1884_2_58"] = DataReader[index++];
            dict["P1884_2_59"] = DataReader[index++];
            dict["P1884_2_116"] = DataReader[index++];
            dict["P1884_2_111"] = DataReader[index++];
            dict["P1884_2_112"] = DataReader[index++];
            // When P1884_2_113 is null, the value from reader column 1, which is P1884_2_52, is
            // used instead. For example, a row with id 12 and no P1884_2_113 returns 12 under this
            // key.
            dict["P1884_2_113"] = DataReader[index] == DBNull.Value ? DataReader[1] : DataReader[index]; index++;
            dict["P1884_2_114"] = DataReader[index++];
            dict["P1884_2_115"] = DataReader[index++];
            DataReader.Close();
            return dict;
        }
        /// <summary>
        /// Inserts a new row built from item, and changes item in place first. It assigns the next
        /// P1884_2_60 position and seeds P1884_2_62 with the current Lang. It computes the
        /// P1884_2_61 ancestor chain from P1884_2_53, and turns the P1884_2_56 and P1884_2_57 flags
        /// into P1884_2_58 and P1884_2_59 values.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // The next position is MAX plus 1. For example, if the highest stored value is 9, the
            // new row gets 10.
            Command.CommandText = "SELECT MAX(" + MapColumn("P1884_2_60") + ") + 1 FROM " + MapTable("O1884_2");
            object max = Command.ExecuteScalar();
            // On an empty table MAX is NULL, so the scalar comes back as DBNull and the first row
            // gets position 1.
            if (max == DBNull.Value)
            {
                // Dictionary.Add throws if the key already exists, so callers must not supply
                // P1884_2_60 or P1884_2_62 themselves.
                item.Add("P1884_2_60", 1);
            }
            else
            {
                item.Add("P1884_2_60", max);
            }
            // The language list is pipe-delimited, so a LIKE '%|x|%' filter matches whole entries
            // only. A new row starts with just the current Lang.
            item.Add("P1884_2_62", "|" + Lang + "|");
            if (item.ContainsKey("P1884_2_53"))
            {
                // An explicit DBNull parent makes the row a root, and its chain is just "0".
                if (item["P1884_2_53"] == DBNull.Value)
                {
                    item["P1884_2_61"] = "0";
                }
                else
                {
                    Command.Parameters.Clear();
                    // One parameter is added once and only has its value changed on each pass of
                    // the walk below.
                    Command.Parameters.Add("@P1884_2_51", MapType("P1884_2_51"));
                    string path = "";
                    object p = item["P1884_2_53"];
                    // This walks upward from the parent and prepends each ancestor's id. For
                    // example, with root A (id 3) and child B (id 7), where B's P1884_2_53 is A's
                    // guid: a new row whose parent is B first reads B, giving ".7", then reads A,
                    // giving ".3.7". A's parent is DBNull, so the loop ends and P1884_2_61 becomes
                    // "0.3.7".
                    while (!Convert.IsDBNull(p))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1884_2_53") + "," + MapColumn("P1884_2_52") + " FROM " + MapTable("O1884_2") + " WHERE " + MapColumn("P1884_2_51") + "=?";
                        Command.Parameters["@P1884_2_51"].Value = p;
                        DataReader = Command.ExecuteReader();
                        // A parent guid with no row stops the walk, so the stored chain holds only
                        // the ancestors found before that point.
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        p = DataReader[0];
                        object t = DataReader[1];
                        DataReader.Close();
                        path = "." + t + path;
                    }
                    item["P1884_2_61"] = "0" + path;
                }
            }
            else
            {
                // A missing parent key is stored as DBNull with chain "0", so the INSERT always
                // sets both columns.
                item["P1884_2_53"] = DBNull.Value;
                item["P1884_2_61"] = "0";
            }
            // A true P1884_2_56 gives the row the next P1884_2_58 rank (MAX plus 1, or 1 on an
            // empty table). A false value gives 0. The flag key is then removed so it is not sent
            // as a column of its own.
            if (item.ContainsKey("P1884_2_56"))
            {
                if (System.Convert.ToBoolean(item["P1884_2_56"]))
                {
                    this.Command.CommandText = "SELECT MAX(" + this.MapColumn("P1884_2_58") + ") + 1 FROM " + this.MapTable("O1884_2");
                    object maxR = this.Command.ExecuteScalar();
                    if (maxR == DBNull.Value)
                    {
                        item["P1884_2_58"] = 1;
                    }
                    else
                    {
                        item["P1884_2_58"] = maxR;
                    }
                }
                else
                {
                    item["P1884_2_58"] = 0;
                }
                item.Remove("P1884_2_56");
            }
            // This does the same for P1884_2_57, driving P1884_2_59.
            if (item.ContainsKey("P1884_2_57"))
            {
                if (System.Convert.ToBoolean(item["P1884_2_57"]))
                {
                    this.Command.CommandText = "SELECT MAX(" + this.MapColumn("P1884_2_59") + ") + 1 FROM " + this.MapTable("O1884_2");
                    object maxH = this.Command.ExecuteScalar();
                    if (maxH == DBNull.Value)
                    {
                        item["P1884_2_59"] = 1;
                    }
                    else
                    {
                        item["P1884_2_59"] = maxH;
                    }
                }
                else
                {
                    item["P1884_2_59"] = 0;
                }
                item.Remove("P1884_2_57");
            }
            StringBuilder fields = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // Clearing here drops the parameter left over from the parent walk, so the collection
            // matches only the placeholders that PrepareParameters writes.
            Command.Parameters.Clear();
            // PrepareParameters receives both builders and the finished item. The INSERT below
            // uses their contents as its column list and its VALUES list.
            PrepareParameters(fields, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1884_2") + "(" + fields + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Updates category id in several steps. The language and O1884_1 fields changed in
        /// P1884_1_* columns go to the linked O1884_1 row. A parent change that would create a
        /// cycle is discarded. Lang is added to P1884_2_62 when missing. A parent change rebuilds
        /// the chain and rewrites every descendant's chain. The flags are converted to ranks, and
        /// finally the remaining changes update the O1884_2 row.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            string fields = null;
            // The language field is looked up under "P1884_2_54" followed by Lang, and is written
            // to the Lang form of column P1884_1_36.
            if (changes.ContainsKey("P1884_2_54" + this.Lang))
            {
                Command.Parameters.Add("@P1884_1_36", MapType("P1884_1_36")).Value = changes["P1884_2_54" + this.Lang];
                fields = MapColumn("P1884_1_36", this.Lang) + "=?";
            }
            if (changes.ContainsKey("P1884_2_111"))
            {
                Command.Parameters.Add("@P1884_1_99", MapType("P1884_1_99")).Value = changes["P1884_2_111"];
                // Each extra field is appended with a leading comma only once fields is non-empty,
                // which yields a list such as "a=?,b=?".
                if (fields != null)
                {
                    fields += ",";
                }
                fields += MapColumn("P1884_1_99") + "=?";
            }
            if (changes.ContainsKey("P1884_2_112"))
            {
                Command.Parameters.Add("@P1884_1_100", MapType("P1884_1_100")).Value = changes["P1884_2_112"];
                if (fields != null)
                {
                    fields += ",";
                }
                fields += MapColumn("P1884_1_100") + "=?";
            }
            if (changes.ContainsKey("P1884_2_113"))
            {
                Command.Parameters.Add("@P1884_1_101", MapType("P1884_1_101")).Value = changes["P1884_2_113"];
                if (fields != null)
                {
                    fields += ",";
                }
                fields += MapColumn("P1884_1_101") + "=?";
            }
            if (changes.ContainsKey("P1884_2_114"))
            {
                Command.Parameters.Add("@P1884_1_102", MapType("P1884_1_102")).Value = changes["P1884_2_114"];
                if (fields != null)
                {
                    fields += ",";
                }
                fields += MapColumn("P1884_1_102") + "=?";
            }
            if (fields != null)
            {
                // This fetches the category's P1884_2_51 guid, which identifies the O1884_1 row
                // through P1884_1_3.
                Command.CommandText = "SELECT TOP 1 "
                    + MapColumn("P1884_2_51")
                    + " FROM " + MapTable("O1884_2")
                    + " WHERE " + MapColumn("P1884_2_52") + "=" + id;
                // The guid is added after the field parameters, in line with the trailing "?" in
                // the UPDATE's WHERE clause.
                Command.Parameters.Add("@P1884_1_3", MapType("P1884_1_3")).Value = Command.ExecuteScalar();
                Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + fields + " WHERE "
                    + MapColumn("P1884_1_3") + "=?";
                Command.ExecuteNonQuery();
            }
            if (changes.ContainsKey("P1884_2_53") && !Convert.IsDBNull(changes["P1884_2_53"]))
            {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1884_2") + " WHERE "
                    + MapColumn("P1884_2_51") + "=? AND ("
                    + MapColumn("P1884_2_52") + "=" + id + " OR "
                    + MapColumn("P1884_2_61") + " LIKE '%." + id + "' OR "
                    + MapColumn("P1884_2_61") + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P1884_2_51", MapType("P1884_2_51")).Value = changes["P1884_2_53"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                {
                    changes.Remove("P1884_2_53");
                }
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_2_52", MapType("P1884_2_52")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1884_2_62") + " FROM " + MapTable("O1884_2") + " WHERE " + MapColumn("P1884_2_52") + "=?";
            // Reads the current language list. For example, if "|x|" is stored and Lang is "y",
            // the list becomes "|x|y|".
            string lang = Convert.ToString(Command.ExecuteScalar());
            if (!lang.Contains("|" + this.Lang + "|"))
            {
                // changes.Add throws if the caller already put P1884_2_62 into changes while Lang
                // is missing from the stored list.
                changes.Add("P1884_2_62", lang + this.Lang + "|");
            }
            // Only a parent change that survived the cycle check reaches this block.
            if (changes.ContainsKey("P1884_2_53"))
            {
                // @P1884_2_52 is still bound to id from the language query, so this reads the
                // row's own current ancestor chain.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1884_2_61") +
                   " FROM " + MapTable("O1884_2") + " WHERE " + MapColumn("P1884_2_52") + "=?";
                object parentPath = Command.ExecuteScalar();
                if (changes["P1884_2_53"] == DBNull.Value)
                {
                    changes["P1884_2_61"] = "0";
                }
                else
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1884_2_51", MapType("P1884_2_51"));
                    string path = "";
                    object p = changes["P1884_2_53"];
                    // This is the same upward walk as in Add. It produces "0" followed by each
                    // ancestor id, ending with the new parent's id.
                    while (!Convert.IsDBNull(p))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1884_2_53") + "," + MapColumn("P1884_2_52") + " FROM " + MapTable("O1884_2") + " WHERE " + MapColumn("P1884_2_51") + "=?";
                        Command.Parameters["@P1884_2_51"].Value = p;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        p = DataReader[0];
                        object t = DataReader[1];
                        DataReader.Close();
                        path = "." + t + path;
                    }
                    changes["P1884_2_61"] = "0" + path;
                }
                // oldPath and newPath are the row's full chain, including its own id, before and
                // after the move. For example, row 7 moving from under 3 to under root 5 has
                // "0.3.7" before and "0.5.7" after.
                string oldPath = parentPath + "." + id;
                string newPath = changes["P1884_2_61"] + "." + id;
                Command.CommandText = "UPDATE " + MapTable("O1884_2") + " SET " + MapColumn("P1884_2_61") + "='" + newPath + "' + Right(" + MapColumn("P1884_2_61") + ",Len(" + MapColumn("P1884_2_61") + ") - " + oldPath.Length + ") WHERE " + MapColumn("P1884_2_61") + "='" + oldPath + "' OR " + MapColumn("P1884_2_61") + " LIKE '" + oldPath + ".%'";
                Command.ExecuteNonQuery();
            }
            // This uses the same flag-to-rank rule as in Add. A true flag assigns a fresh MAX plus
            // 1 rank even if the row already had one.
            if (changes.ContainsKey("P1884_2_56"))
            {
                if (System.Convert.ToBoolean(changes["P1884_2_56"]))
                {
                    this.Command.CommandText = "SELECT MAX(" + this.MapColumn("P1884_2_58") + ") + 1 FROM " + this.MapTable("O1884_2");
                    object maxR = this.Command.ExecuteScalar();
                    if (maxR == DBNull.Value)
                    {
                        changes["P1884_2_58"] = 1;
                    }
                    else
                    {
                        changes["P1884_2_58"] = maxR;
                    }
                }
                else
                {
                    changes["P1884_2_58"] = 0;
                }
                changes.Remove("P1884_2_56");
            }
            if (changes.ContainsKey("P1884_2_57"))
            {
                if (System.Convert.ToBoolean(changes["P1884_2_57"]))
                {
                    this.Command.CommandText = "SELECT MAX(" + this.MapColumn("P1884_2_59") + ") + 1 FROM " + this.MapTable("O1884_2");
                    object maxH = this.Command.ExecuteScalar();
                    if (maxH == DBNull.Value)
                    {
                        changes["P1884_2_59"] = 1;
                    }
                    else
                    {
                        changes["P1884_2_59"] = maxH;
                    }
                }
                else
                {
                    changes["P1884_2_59"] = 0;
                }
                changes.Remove("P1884_2_57");
            }
            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1884_2") + " SET ");
            Command.Parameters.Clear();
            // PrepareParameters appends the SET list to sql and adds its parameters. The id
            // parameter must be added after them, matching the trailing "?".
            PrepareParameters(sql, changes);
            Command.Parameters.Add("@P1884_2_52", MapType("P1884_2_52")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P1884_2_52") + "=?";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Deletes the row and its whole subtree. For id 7, descendants match on chains ending in
        /// ".7" or containing ".7.". A chain such as "0.17" does not match, because the dot must
        /// come right before the 7.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1884_2") + " WHERE " + MapColumn("P1884_2_52") + "=? OR " + MapColumn("P1884_2_61") + " LIKE '%." + id + "' OR " + MapColumn("P1884_2_61") + " LIKE '%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_2_52", MapType("P1884_2_52")).Value = id;
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Moves row from so it becomes a sibling of row to. It takes to's parent, rewrites the
        /// chains of from's subtree, and shifts P1884_2_60 so that from lands next to to. It does
        /// nothing when from equals to, or when to lies inside from's subtree.
        /// </summary>
        public void Move(int from, int to)
        {
            if (from == to)
                return;
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_2_52", MapType("P1884_2_52"));
            // Counts whether to's chain contains from. If it does, to is a descendant of from, and
            // moving from beside it would put from inside its own subtree.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1884_2")
                + " WHERE " + MapColumn("P1884_2_52") + "=? AND ("
                + MapColumn("P1884_2_61") + " LIKE '%." + from + "' OR "
                + MapColumn("P1884_2_61") + " LIKE '%." + from + ".%')";
            Command.Parameters["@P1884_2_52"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                return;
            // The shared parameter still holds to, so this reads to's parent guid and position.
            Command.CommandText = "SELECT " + MapColumn("P1884_2_53") + "," + MapColumn("P1884_2_60") + " FROM " + MapTable("O1884_2") + " WHERE " + MapColumn("P1884_2_52") + "=?";
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object parent = DataReader[0];
            int movePosition = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            Command.CommandText = "SELECT " + MapColumn("P1884_2_52") + "," + MapColumn("P1884_2_60") + " FROM " + MapTable("O1884_2") + " WHERE " + MapColumn("P1884_2_52") + "=?";
            // The same parameter is now set to from. It stays at that value for the chain lookup
            // below.
            Command.Parameters["@P1884_2_52"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object target = DataReader[0];
            int targetPosition = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1884_2_61") +
                " FROM " + MapTable("O1884_2") + " WHERE " + MapColumn("P1884_2_52") + "=?";
            object oldParentPath = this.Command.ExecuteScalar();
            object newParentPath;
            // When to is a root, from becomes a root too, and its ancestor chain is "0".
            if (parent == DBNull.Value)
            {
                newParentPath = "0";
            }
            else
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1884_2_51", MapType("P1884_2_51"));
                string path = "";
                object p = parent;
                while (!Convert.IsDBNull(p))
                {
                    Command.CommandText = "SELECT TOP 1 "
                        + MapColumn("P1884_2_53") + ","
                        + MapColumn("P1884_2_52")
                        + " FROM " + MapTable("O1884_2")
                        + " WHERE " + MapColumn("P1884_2_51") + "=?";
                    Command.Parameters["@P1884_2_51"].Value = p;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows)
                    {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();
                    p = DataReader[0];
                    object t = DataReader[1];
                    DataReader.Close();
                    path = "." + t + path;
                }
                newParentPath = "0" + path;
            }
            // The full chain of from before and after the move. The UPDATE below swaps the prefix
            // on every descendant, as in Modify.
            string oldPath = oldParentPath + "." + target;
            string newPath = newParentPath + "." + target;
            Command.CommandText = "UPDATE " + MapTable("O1884_2")
                + " SET " + MapColumn("P1884_2_61") + "='" + newPath + "' + Right("
                + MapColumn("P1884_2_61") + ",Len("
                + MapColumn("P1884_2_61") + ") - "
                + oldPath.Length + ") WHERE "
                + MapColumn("P1884_2_61") + "='" + oldPath + "' OR "
                + MapColumn("P1884_2_61") + " LIKE '" + oldPath + ".%'";
            Command.ExecuteNonQuery();
            Command.CommandText = "UPDATE " + MapTable("O1884_2")
                + " SET " + MapColumn("P1884_2_53") + "=?,"
                + MapColumn("P1884_2_61") + "='" + newParentPath
                + "' WHERE " + MapColumn("P1884_2_52") + "=?";
            // Parameters are added in the order of the two "?" marks: the parent guid first, then
            // from's id.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_2_53", MapType("P1884_2_53")).Value = parent;
            Command.Parameters.Add("@P1884_2_52", MapType("P1884_2_52")).Value = from;
            Command.ExecuteNonQuery();
            // from sits after to. Rows in [to's position, from's position) move up one, and from
            // takes to's old position, so it ends just before to. For example, with to at 2 and
            // from at 5, rows at 2, 3 and 4 become 3, 4 and 5, and from becomes 2.
            if (targetPosition > movePosition)
            {
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_60")
                    + "=" + MapColumn("P1884_2_60") + "+1 WHERE "
                    + MapColumn("P1884_2_60") + ">=" + movePosition
                    + " AND " + MapColumn("P1884_2_60") + " < " + targetPosition;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_60")
                    + "=" + movePosition + " WHERE "
                    + MapColumn("P1884_2_52") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1884_2_52", MapType("P1884_2_52")).Value = from;
                Command.ExecuteNonQuery();
            }
            else if (targetPosition == movePosition)
            {
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_60")
                    + "=" + MapColumn("P1884_2_60") + "+1 WHERE "
                    + MapColumn("P1884_2_60") + ">=" + movePosition;
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_60")
                    + "=" + MapColumn("P1884_2_60") + "-1 WHERE "
                    + MapColumn("P1884_2_60") + "<=" + movePosition
                    + " AND " + MapColumn("P1884_2_60") + " > " + targetPosition;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_60")
                    + "=" + movePosition + " WHERE "
                    + MapColumn("P1884_2_52") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1884_2_52", MapType("P1884_2_52")).Value = from;
                Command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Reorders P1884_2_58 so that row from takes to's rank and the ranks in between shift by
        /// one. Convert.ToInt32 turns a null scalar, meaning no row, into 0.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (from == to)
                return;
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_2_52", MapType("P1884_2_52"));
            Command.CommandText = "SELECT "
                + MapColumn("P1884_2_58")
                + " FROM " + MapTable("O1884_2")
                + " WHERE " + MapColumn("P1884_2_52") + "=?";
            Command.Parameters["@P1884_2_52"].Value = to;
            int toP = Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT "
                + MapColumn("P1884_2_58")
                + " FROM " + MapTable("O1884_2")
                + " WHERE " + MapColumn("P1884_2_52") + "=?";
            Command.Parameters["@P1884_2_52"].Value = from;
            int fromP = Convert.ToInt32(Command.ExecuteScalar());
            // from ranks after to. Ranks in [toP, fromP) increase by one, and from gets toP. For
            // example, with fromP 5 and toP 2, ranks 2, 3 and 4 become 3, 4 and 5, and from
            // becomes 2.
            if (fromP > toP)
            {
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_58")
                    + "=" + MapColumn("P1884_2_58") + "+1 WHERE "
                    + MapColumn("P1884_2_58") + ">=" + toP
                    + " AND " + MapColumn("P1884_2_58") + " < " + fromP;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_58")
                    + "=" + toP + " WHERE "
                    + MapColumn("P1884_2_52") + "=?";
                // The shared parameter still holds from, the last value bound before this, so only
                // that row changes.
                Command.ExecuteNonQuery();
            }
            else if (fromP == toP)
            {
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_58")
                    + "=" + MapColumn("P1884_2_58") + "+1 WHERE "
                    + MapColumn("P1884_2_58") + ">" + toP;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_58")
                    + "=" + (toP + 1) + " WHERE "
                    + MapColumn("P1884_2_52") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_58")
                    + "=" + MapColumn("P1884_2_58") + "-1 WHERE "
                    + MapColumn("P1884_2_58") + "<=" + toP
                    + " AND " + MapColumn("P1884_2_58") + " > " + fromP;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_58")
                    + "=" + toP + " WHERE "
                    + MapColumn("P1884_2_52") + "=?";
                Command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Works the same way as MoveRecommend, applied to the P1884_2_59 column.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (from == to)
                return;
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_2_52", MapType("P1884_2_52"));
            Command.CommandText = "SELECT "
                + MapColumn("P1884_2_59")
                + " FROM " + MapTable("O1884_2")
                + " WHERE " + MapColumn("P1884_2_52") + "=?";
            Command.Parameters["@P1884_2_52"].Value = to;
            int toP = Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT "
                + MapColumn("P1884_2_59")
                + " FROM " + MapTable("O1884_2")
                + " WHERE " + MapColumn("P1884_2_52") + "=?";
            Command.Parameters["@P1884_2_52"].Value = from;
            int fromP = Convert.ToInt32(Command.ExecuteScalar());
            if (fromP > toP)
            {
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_59")
                    + "=" + MapColumn("P1884_2_59") + "+1 WHERE "
                    + MapColumn("P1884_2_59") + ">=" + toP
                    + " AND " + MapColumn("P1884_2_59") + " < " + fromP;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_59")
                    + "=" + toP + " WHERE "
                    + MapColumn("P1884_2_52") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (fromP == toP)
            {
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_59")
                    + "=" + MapColumn("P1884_2_59") + "+1 WHERE "
                    + MapColumn("P1884_2_59") + ">" + toP;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_59")
                    + "=" + (toP + 1) + " WHERE "
                    + MapColumn("P1884_2_52") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_59")
                    + "=" + MapColumn("P1884_2_59") + "-1 WHERE "
                    + MapColumn("P1884_2_59") + "<=" + toP
                    + " AND " + MapColumn("P1884_2_59") + " > " + fromP;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1884_2")
                    + " SET " + MapColumn("P1884_2_59")
                    + "=" + toP + " WHERE "
                    + MapColumn("P1884_2_52") + "=?";
                Command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Returns one page of rows whose language list contains Lang, as a DataTable typed by
        /// MapCSType. The caller's condition is wrapped with the language filter. Boolean tests on
        /// P1884_2_56 and P1884_2_57 are rewritten into P1884_2_58 and P1884_2_59 comparisons.
        /// Paging is done by skipping rows in the reader.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1884_2_51", MapCSType("P1884_2_51"));
            dt.Columns.Add("P1884_2_52", MapCSType("P1884_2_52"));
            dt.Columns.Add("P1884_2_53", MapCSType("P1884_2_53"));
            dt.Columns.Add("P1884_2_54", MapCSType("P1884_2_54"));
            dt.Columns.Add("P1884_2_117", MapCSType("P1884_2_117"));
            dt.Columns.Add("P1884_2_55", MapCSType("P1884_2_55"));
            dt.Columns.Add("P1884_2_58", MapCSType("P1884_2_58"));
            dt.Columns.Add("P1884_2_59", MapCSType("P1884_2_59"));
            dt.Columns.Add("P1884_2_116", MapCSType("P1884_2_116"));
            dt.Columns.Add("P1884_2_111", MapCSType("P1884_2_111"));
            dt.Columns.Add("P1884_2_112", MapCSType("P1884_2_112"));
            dt.Columns.Add("P1884_2_113", MapCSType("P1884_2_113"));
            dt.Columns.Add("P1884_2_114", MapCSType("P1884_2_114"));
            dt.Columns.Add("P1884_2_115", MapCSType("P1884_2_115"));
            Command.Parameters.Clear();
            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                // The caller's condition is wrapped in parentheses after the language filter, so
                // an OR inside it cannot bypass that filter.
                sbCondition.Append(" WHERE P1884_2_62 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");
                // Matches the first "P1884_2_56 = true|false|0|1" term standing alone, ignoring
                // case, and replaces it. true or 1 becomes P1884_2_58>0, and false or 0 becomes
                // P1884_2_58=0. Only the first such term is rewritten.
                m = Regex.Match(sbCondition.ToString(), @"(?<=(^|\s|\())P1884_2_56\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == bool.TrueString.ToLower() || m.Groups["v"].Value == "1")
                    {
                        sbCondition.Insert(m.Index, "P1884_2_58>0");
                    }
                    else
                    {
                        sbCondition.Insert(m.Index, "P1884_2_58=0");
                    }
                }
                // This does the same for P1884_2_57, mapping it to P1884_2_59.
                m = Regex.Match(sbCondition.ToString(), @"(?<=(^|\s|\())P1884_2_57\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == bool.TrueString.ToLower() || m.Groups["v"].Value == "1")
                    {
                        sbCondition.Insert(m.Index, "P1884_2_59>0");
                    }
                    else
                    {
                        sbCondition.Insert(m.Index, "P1884_2_59=0");
                    }
                }
                // The combined WHERE text then goes to ParseCondition with an empty prefix.
                ParseCondition(sbCondition, "");
            }
            else
            {
                sbCondition.Append(" WHERE " + MapColumn("P1884_2_62") + " LIKE '%|" + Lang + "|%'");
            }
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // With no sort given, rows come back in ascending P1884_2_60 order.
                sort = " ORDER BY " + MapColumn("P1884_2_60") + " ASC";
            }
            StringBuilder strSQL = new StringBuilder("SELECT");
            // TOP fetches every row up to the end of the requested page. For example, page 3 with
            // pageSize 10 gives TOP 30, and the loop then skips the first 20 rows.
            if (page > 0 && pageSize > 0)
                strSQL.Append(" TOP " + (page * pageSize));
            strSQL.Append(" " + MapColumn("P1884_2_51"));
            strSQL.Append("," + MapColumn("P1884_2_52"));
            strSQL.Append("," + MapColumn("P1884_2_53"));
            strSQL.Append("," + MapColumn("P1884_2_54", Lang));
            strSQL.Append("," + MapColumn("P1884_2_117"));
            strSQL.Append("," + MapColumn("P1884_2_55", Lang));
            strSQL.Append("," + MapColumn("P1884_2_58"));
            strSQL.Append("," + MapColumn("P1884_2_59"));
            strSQL.Append("," + MapColumn("P1884_2_116"));
            strSQL.Append("," + MapColumn("P1884_2_111"));
            strSQL.Append("," + MapColumn("P1884_2_112"));
            strSQL.Append("," + MapColumn("P1884_2_113"));
            strSQL.Append("," + MapColumn("P1884_2_114"));
            strSQL.Append("," + MapColumn("P1884_2_115"));
            strSQL.Append(" FROM " + MapTable("O1884_2"));
            strSQL.Append(sbCondition + sort);
            Command.CommandText = strSQL.ToString();
            int index = 0;
            int count = 0;
            // The number of rows to skip. For page 3 with pageSize 10 this is 20.
            int start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both the skipping and the row limit, so every
                // matching row is returned.
                if (pageSize != -1)
                {
                    if (index < start)
                    {
                        index++;
                        continue;
                    }
                    else
                    {
                        // Reading stops once pageSize rows have been collected. With pageSize 0
                        // this happens before the first row is added, so the table comes back
                        // empty.
                        if (count == pageSize)
                            break;
                    }
                }
                DataRow row = dt.NewRow();
                int i = 0;
                row["P1884_2_51"] = DataReader[i++];
                row["P1884_2_52"] = DataReader[i++];
                // The reader columns are in a different order from Get, with P1884_2_53 third
                // here. A null parent becomes Guid.Empty.
                row["P1884_2_53"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1884_2_54"] = DataReader[i++];
                row["P1884_2_117"] = DataReader[i++];
                row["P1884_2_55"] = DataReader[i++];
                row["P1884_2_58"] = DataReader[i++];
                row["P1884_2_59"] = DataReader[i++];
                row["P1884_2_116"] = DataReader[i++];
                row["P1884_2_111"] = DataReader[i++];
                row["P1884_2_112"] = DataReader[i++];
                // A null P1884_2_113 falls back to reader column 1, which is P1884_2_52.
                row["P1884_2_113"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
                row["P1884_2_114"] = DataReader[i++];
                row["P1884_2_115"] = DataReader[i++];
                dt.Rows.Add(row);
                count++;
            }
            DataReader.Close();
            return dt;
        }
        /// <summary>
        /// Counts rows under the same language filter that List uses. Unlike List, it does not
        /// rewrite P1884_2_56 or P1884_2_57 terms, so the condition reaches ParseCondition exactly
        /// as written.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sbCondition.Append(" WHERE P1884_2_62 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");
                ParseCondition(sbCondition, "");
            }
            else
            {
                sbCondition.Append(" WHERE " + MapColumn("P1884_2_62") + " LIKE '%|" + Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1884_2") + sbCondition;
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        /// <summary>
        /// An explicit implementation of IDalBase.CheckRight that reads and writes the base class's
        /// CheckRight.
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
