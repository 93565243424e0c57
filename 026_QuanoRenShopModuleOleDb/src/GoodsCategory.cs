/*
 * Data access for the O1896_6 table, whose rows form a tree: each row's P1896_6_113 holds another
 * row's P1896_6_111 Guid, and P1896_6_121 stores the dotted chain of ancestor P1896_6_112 ids,
 * such as "0.2.5". Add and Modify build that chain by walking P1896_6_113 links upward, and
 * Modify, Move and Delete use it to find and rewrite whole subtrees with LIKE patterns. Rows also
 * carry three sort positions, P1896_6_120, P1896_6_116 and P1896_6_117, which Add fills and the
 * Move methods shift. A "|lang|" list in P1896_6_122 limits List and GetRecordCount to the current
 * Lang. All SQL runs on the inherited Command with names mapped through MapTable and MapColumn and
 * values bound to OleDb's positional "?" placeholders, so parameters must be added in the same
 * order as their placeholders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using QuanoRen.ShopModule.Dal;
using System.Text.RegularExpressions;

namespace QuanoRen.ShopModule.OleDb
{
    /// <summary>
    /// Each DataReader opened on the shared Command is closed before the next command runs, because
    /// the reader and the later statements share one Command.
    /// </summary>
    public class GoodsCategory : OleDbBase, IGoodsCategory, IDalBase
    {
        /// <summary>
        /// Finds the row whose P1896_6_111 equals guid and returns its P1896_6_112. When no row
        /// matches, ExecuteScalar yields null and the method returns 0.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_6_111", MapType("P1896_6_111")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1896_6_112") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_111") + "=?";
            object o = Command.ExecuteScalar();
            if (o == null)
            {
                return 0;
            }
            else
            {
                // This is an unboxing cast, so the stored value must be a boxed int exactly.
                return (int)o;
            }
        }

        /// <summary>
        /// Works the other way from GetInnerIDFromGuid: it returns the P1896_6_111 Guid of the row
        /// whose P1896_6_112 equals id, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_6_112", MapType("P1896_6_112")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_6_111") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_112") + "=?";
            object o = Command.ExecuteScalar();
            if (o == null)
            {
                return Guid.Empty;
            }
            else
            {
                return (Guid)o;
            }
        }

        /// <summary>
        /// Reads one row into a dictionary keyed by the unmapped column names. For P1896_6_114,
        /// 115, 118 and 119, Lang is passed to MapColumn.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // TOP 1 keeps at most one row. The column order here fixes the reader indexes read
            // below.
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P1896_6_111"));
            sql.Append("," + MapColumn("P1896_6_112"));
            sql.Append("," + MapColumn("P1896_6_114", Lang));
            sql.Append("," + MapColumn("P1896_6_113"));
            sql.Append("," + MapColumn("P1896_6_115", Lang));
            sql.Append("," + MapColumn("P1896_6_118", Lang));
            sql.Append("," + MapColumn("P1896_6_119", Lang));
            sql.Append("," + MapColumn("P1896_6_116"));
            sql.Append("," + MapColumn("P1896_6_117"));
            sql.Append("," + MapColumn("P1896_6_430"));
            sql.Append("," + MapColumn("P1896_6_426"));
            sql.Append("," + MapColumn("P1896_6_427"));
            sql.Append("," + MapColumn("P1896_6_428"));
            sql.Append("," + MapColumn("P1896_6_429"));
            sql.Append(" FROM " + MapTable("O1896_6"));
            // A Guid argument is matched against P1896_6_111 and any other value against
            // P1896_6_112. Only one parameter is bound, for the single placeholder.
            if (id is Guid)
            {
                sql.Append(" WHERE " + MapColumn("P1896_6_111") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_6_111", MapType("P1896_6_111")).Value = id;
            }
            else
            {
                sql.Append(" WHERE " + MapColumn("P1896_6_112") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_6_112", MapType("P1896_6_112")).Value = id;
            }
            Command.CommandText = sql.ToString();
            DataReader = Command.ExecuteReader();
            // When nothing matches, the method returns null rather than an empty dictionary, so
            // callers must test for null.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // i walks the columns in the SELECT order above. Adding or reordering a column there
            // needs the same change here.
            int i = 0;
            dic["P1896_6_111"] = DataReader[i++];
            dic["P1896_6_112"] = DataReader[i++];
            dic["P1896_6_114"] = DataReader[i++];
            // A null P1896_6_113 is reported as Guid.Empty instead of DBNull.
            dic["P1896_6_113"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            dic["P1896_6_115"] = DataReader[i++];
            dic["P1896_6_118"] = DataReader[i++];
            dic["P1896_6_119"] = DataReader[i++];
            dic["P1896_6_116"] = DataReader[i++];
            dic["P1896_6_117"] = DataReader[i++];
            dic["P1896_6_430"] = DataReader[i++];
            dic["P1896_6_426"] = DataReader[i++];
            dic["P1896_6_427"] = DataReader[i++];
            // When P1896_6_428 is null, the value at index 1 (P1896_6_112) is used in its place.
            dic["P1896_6_428"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
            dic["P1896_6_429"] = DataReader[i++];
            DataReader.Close();
            return dic;
        }

        /// <summary>
        /// Fills in derived columns on item (order, language list, ancestor path, the two optional
        /// positions) and then inserts it. The caller's dictionary is changed in place.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // New rows go last in P1896_6_120 order: a current maximum of 4 gives 5, and on an
            // empty table MAX is null, so the row gets 1. item must not already hold P1896_6_120
            // or P1896_6_122, since Dictionary.Add throws on a duplicate key.
            Command.CommandText = "SELECT MAX(" + MapColumn("P1896_6_120") + ") + 1 FROM " + MapTable("O1896_6");
            object maxOrder = Command.ExecuteScalar();
            if (maxOrder == DBNull.Value)
            {
                item.Add("P1896_6_120", 1);
            }
            else
            {
                item.Add("P1896_6_120", maxOrder);
            }
            // The row starts out listed only for the current language, as "|Lang|". Modify appends
            // further languages, and List and GetRecordCount filter on this pattern.
            item.Add("P1896_6_122", "|" + Lang + "|");
            // P1896_6_121 is "0" followed by the ancestor ids. A missing or DBNull P1896_6_113
            // gives a top-level row whose path is just "0".
            if (item.ContainsKey("P1896_6_113"))
            {
                if (item["P1896_6_113"] == DBNull.Value)
                {
                    item["P1896_6_121"] = "0";
                }
                else
                {
                    Command.Parameters.Clear();
                    // One parameter is added once and its value is replaced on each pass, because
                    // every lookup uses the same single placeholder.
                    Command.Parameters.Add("@P1896_6_111", MapType("P1896_6_111"));
                    string ancestorPath = "";
                    object ancestorGuid = item["P1896_6_113"];
                    // Walks upward. Each pass finds the row whose P1896_6_111 is ancestorGuid,
                    // moves on to that row's P1896_6_113 and prepends its P1896_6_112. For
                    // example, parent id 5 whose own parent is id 2 at top level yields ".2.5",
                    // stored as "0.2.5". The walk ends at a DBNull link, or through break at a
                    // Guid with no row, keeping what it has built so far.
                    while (!Convert.IsDBNull(ancestorGuid))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_6_113") + "," + MapColumn("P1896_6_112") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_111") + "=?";
                        Command.Parameters["@P1896_6_111"].Value = ancestorGuid;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        ancestorGuid = DataReader[0];
                        object ancestorID = DataReader[1];
                        DataReader.Close();
                        ancestorPath = "." + ancestorID + ancestorPath;
                    }
                    item["P1896_6_121"] = "0" + ancestorPath;
                }
            }
            else
            {
                // An absent P1896_6_113 is filled in as DBNull, which gives the same result as an
                // explicit DBNull.
                item["P1896_6_113"] = DBNull.Value;
                item["P1896_6_121"] = "0";
            }
            // P1896_6_123 is a flag, not a column. True gives P1896_6_116 one more than its
            // current maximum (1 on an empty table), and false gives 0. The flag key is then
            // removed so it is not passed to PrepareParameters.
            if (item.ContainsKey("P1896_6_123"))
            {
                if (Convert.ToBoolean(item["P1896_6_123"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1896_6_116") + ") + 1 FROM " + MapTable("O1896_6");
                    object order = Command.ExecuteScalar();
                    if (order == DBNull.Value)
                    {
                        item["P1896_6_116"] = 1;
                    }
                    else
                    {
                        item["P1896_6_116"] = order;
                    }
                }
                else
                {
                    item["P1896_6_116"] = 0;
                }
                item.Remove("P1896_6_123");
            }
            // Same scheme for the P1896_6_124 flag, which sets P1896_6_117.
            if (item.ContainsKey("P1896_6_124"))
            {
                if (Convert.ToBoolean(item["P1896_6_124"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1896_6_117") + ") + 1 FROM " + MapTable("O1896_6");
                    object order = Command.ExecuteScalar();
                    if (order == DBNull.Value)
                    {
                        item["P1896_6_117"] = 1;
                    }
                    else
                    {
                        item["P1896_6_117"] = order;
                    }
                }
                else
                {
                    item["P1896_6_117"] = 0;
                }
                item.Remove("P1896_6_124");
            }
            StringBuilder fields = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // Clearing here drops the ancestor-walk parameter, so it cannot be bound ahead of the
            // INSERT's own parameters.
            Command.Parameters.Clear();
            PrepareParameters(fields, values, item);
            // fields and values were built by PrepareParameters from item.
            Command.CommandText = "INSERT INTO " + MapTable("O1896_6") + "(" + fields + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Applies changes to the row with P1896_6_112 = id. It first copies some values to table
        /// O1896_2, then checks a requested new parent, then updates the language list. Next it
        /// rewrites descendant paths if the parent changes and converts the two position flags.
        /// Last it runs a single UPDATE on O1896_6. The caller's dictionary is changed in place.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            string metaChanges = null;
            // The key is the P1896_6_114 name with Lang appended, and its value goes to P1896_2_70
            // of O1896_2. Keys P1896_6_426, 427, 428 and 429 map to P1896_2_439, 418, 417 and 419
            // in the same way, each adding its parameter in the order of its "?". These keys stay
            // in changes and are also passed to the final UPDATE.
            if (changes.ContainsKey("P1896_6_114" + Lang))
            {
                Command.Parameters.Add("@P1896_2_70", MapType("P1896_2_70")).Value = changes["P1896_6_114" + Lang];
                metaChanges = MapColumn("P1896_2_70", Lang) + "=?";
            }
            if (changes.ContainsKey("P1896_6_426"))
            {
                Command.Parameters.Add("@P1896_2_439", MapType("P1896_2_439")).Value = changes["P1896_6_426"];
                // metaChanges starts as null, so a comma is added only when an earlier assignment
                // exists.
                if (metaChanges != null)
                {
                    metaChanges += ",";
                }
                metaChanges += MapColumn("P1896_2_439") + "=?";
            }
            if (changes.ContainsKey("P1896_6_427"))
            {
                Command.Parameters.Add("@P1896_2_418", MapType("P1896_2_418")).Value = changes["P1896_6_427"];
                if (metaChanges != null)
                {
                    metaChanges += ",";
                }
                metaChanges += MapColumn("P1896_2_418") + "=?";
            }
            if (changes.ContainsKey("P1896_6_428"))
            {
                Command.Parameters.Add("@P1896_2_417", MapType("P1896_2_417")).Value = changes["P1896_6_428"];
                if (metaChanges != null)
                {
                    metaChanges += ",";
                }
                metaChanges += MapColumn("P1896_2_417") + "=?";
            }
            if (changes.ContainsKey("P1896_6_429"))
            {
                Command.Parameters.Add("@P1896_2_419", MapType("P1896_2_419")).Value = changes["P1896_6_429"];
                if (metaChanges != null)
                {
                    metaChanges += ",";
                }
                metaChanges += MapColumn("P1896_2_419") + "=?";
            }

            if (metaChanges != null)
            {
                // The row's P1896_6_111 Guid is looked up with id inlined, so there is no
                // placeholder. The Guid is then bound last, matching the trailing "?" in the WHERE
                // on P1896_2_27.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_6_111") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_112") + "=" + id;
                Command.Parameters.Add("@P1896_2_27", MapType("P1896_2_27")).Value = Command.ExecuteScalar();
                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + metaChanges + " WHERE " + MapColumn("P1896_2_27") + "=?";
                Command.ExecuteNonQuery();
            }

            // A new parent is refused, and its key dropped, when it is the row itself or any row
            // whose path contains id as a segment. The dots on both sides keep id 5 from matching
            // a path such as "0.15". A DBNull parent skips this check.
            if (changes.ContainsKey("P1896_6_113") && !Convert.IsDBNull(changes["P1896_6_113"]))
            {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_111") + "=? AND (" + MapColumn("P1896_6_112") + "=" + id + " OR " + MapColumn("P1896_6_121") + " LIKE '%." + id + "' OR " + MapColumn("P1896_6_121") + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P1896_6_111", MapType("P1896_6_111")).Value = changes["P1896_6_113"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                {
                    changes.Remove("P1896_6_113");
                }
            }

            // The id parameter set here is also used by the old-path lookup in the parent step
            // below.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_6_112", MapType("P1896_6_112")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_6_122") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_112") + "=?";
            string langs = Convert.ToString(Command.ExecuteScalar());
            // Lang is added to the row's list when absent: "|en|" with Lang "fr" becomes
            // "|en|fr|". changes.Add throws if the caller already supplied P1896_6_122.
            if (!langs.Contains("|" + Lang + "|"))
            {
                changes.Add("P1896_6_122", langs + Lang + "|");
            }

            if (changes.ContainsKey("P1896_6_113"))
            {
                // Reads the row's current path before anything changes it. It still relies on the
                // id parameter bound above.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_6_121") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_112") + "=?";
                object oldParentPath = Command.ExecuteScalar();
                // Setting the parent to DBNull makes the row top-level with path "0".
                if (changes["P1896_6_113"] == DBNull.Value)
                {
                    changes["P1896_6_121"] = "0";
                }
                else
                {
                    // Same upward walk as in Add, starting from the new parent.
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_6_111", MapType("P1896_6_111"));
                    string ancestorPath = "";
                    object ancestorGuid = changes["P1896_6_113"];
                    while (!Convert.IsDBNull(ancestorGuid))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_6_113") + "," + MapColumn("P1896_6_112") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_111") + "=?";
                        Command.Parameters["@P1896_6_111"].Value = ancestorGuid;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        ancestorGuid = DataReader[0];
                        object ancestorID = DataReader[1];
                        DataReader.Close();
                        ancestorPath = "." + ancestorID + ancestorPath;
                    }
                    changes["P1896_6_121"] = "0" + ancestorPath;
                }
                string oldPath = oldParentPath + "." + id;
                string newPath = changes["P1896_6_121"] + "." + id;
                // The dot after oldPath in the LIKE pattern keeps a sibling path such as "0.2.91"
                // from matching.
                Command.CommandText = "UPDATE " + MapTable("O1896_6") + " SET " + MapColumn("P1896_6_121") + "='" + newPath + "' + Right(" + MapColumn("P1896_6_121") + ",Len(" + MapColumn("P1896_6_121") + ") - " + oldPath.Length + ") WHERE " + MapColumn("P1896_6_121") + "='" + oldPath + "' OR " + MapColumn("P1896_6_121") + " LIKE '" + oldPath + ".%'";
                Command.ExecuteNonQuery();
            }
            // P1896_6_123 and P1896_6_124 are turned into P1896_6_116 and P1896_6_117 values
            // exactly as in Add, and are removed from changes.
            if (changes.ContainsKey("P1896_6_123"))
            {
                if (Convert.ToBoolean(changes["P1896_6_123"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1896_6_116") + ") + 1 FROM " + MapTable("O1896_6");
                    object order = Command.ExecuteScalar();
                    if (order == DBNull.Value)
                    {
                        changes["P1896_6_116"] = 1;
                    }
                    else
                    {
                        changes["P1896_6_116"] = order;
                    }
                }
                else
                {
                    changes["P1896_6_116"] = 0;
                }
                changes.Remove("P1896_6_123");
            }
            if (changes.ContainsKey("P1896_6_124"))
            {
                if (Convert.ToBoolean(changes["P1896_6_124"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1896_6_117") + ") + 1 FROM " + MapTable("O1896_6");
                    object order = Command.ExecuteScalar();
                    if (order == DBNull.Value)
                    {
                        changes["P1896_6_117"] = 1;
                    }
                    else
                    {
                        changes["P1896_6_117"] = order;
                    }
                }
                else
                {
                    changes["P1896_6_117"] = 0;
                }
                changes.Remove("P1896_6_124");
            }

            // PrepareParameters appends the SET list from changes. id is added after it so that it
            // binds to the final "?" in the WHERE clause.
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1896_6") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            Command.Parameters.Add("@P1896_6_112", MapType("P1896_6_112")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1896_6_112") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the row with P1896_6_112 = id together with every row whose path contains id as
        /// a segment. For id 5, "0.5" and "0.5.8" match while "0.15" does not. The single parameter
        /// binds the first "?", since id is inlined into both LIKE patterns.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_112") + "=? OR " + MapColumn("P1896_6_121") + " LIKE '%." + id + "' OR " + MapColumn("P1896_6_121") + " LIKE '%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_6_112", MapType("P1896_6_112")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Gives row from the parent link and parent path of row to, rewrites the paths of from's
        /// subtree, and shifts P1896_6_120 values so that from takes to's position. Nothing happens
        /// when from equals to.
        /// </summary>
        public void Move(int from, int to)
        {
            if (from == to)
            {
                return;
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_6_112", MapType("P1896_6_112"));
            // Counts rows with P1896_6_112 = to whose path contains from as a segment. A nonzero
            // count means to lies inside from's subtree, and the call returns without changes.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_112") + "=? AND (" + MapColumn("P1896_6_121") + " LIKE '%." + from + "' OR " + MapColumn("P1896_6_121") + " LIKE '%." + from + ".%')";
            Command.Parameters["@P1896_6_112"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
            {
                return;
            }

            // The parameter still holds to, so this reads row to's P1896_6_113 and P1896_6_120
            // into parentfrom and orderfrom. The result of Read is not checked, so both rows must
            // exist.
            Command.CommandText = "SELECT " + MapColumn("P1896_6_113") + "," + MapColumn("P1896_6_120") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_112") + "=?";
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object parentfrom = DataReader[0];
            int orderfrom = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            // With the parameter set to from, idto and orderto receive row from's P1896_6_112 and
            // P1896_6_120. The path read next is also row from's.
            Command.CommandText = "SELECT " + MapColumn("P1896_6_112") + "," + MapColumn("P1896_6_120") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_112") + "=?";
            Command.Parameters["@P1896_6_112"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object idto = DataReader[0];
            int orderto = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_6_121") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_112") + "=?";
            object oldParentPath = Command.ExecuteScalar();

            string path;
            // Row to's parent link decides the new path: DBNull means top level "0", and otherwise
            // the same upward walk as in Add is used.
            if (parentfrom == DBNull.Value)
            {
                path = "0";
            }
            else
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_6_111", MapType("P1896_6_111"));
                string ancestorPath = "";
                object ancestorGuid = parentfrom;
                while (!Convert.IsDBNull(ancestorGuid))
                {
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_6_113") + "," + MapColumn("P1896_6_112") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_111") + "=?";
                    Command.Parameters["@P1896_6_111"].Value = ancestorGuid;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows)
                    {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();
                    ancestorGuid = DataReader[0];
                    object ancestorID = DataReader[1];
                    DataReader.Close();
                    ancestorPath = "." + ancestorID + ancestorPath;
                }
                path = "0" + ancestorPath;
            }

            // pathfrom and pathto are the old and new prefixes of from's descendants. They are
            // applied with the same Right/Len rewrite as in Modify.
            string pathfrom = oldParentPath + "." + idto;
            string pathto = path + "." + idto;
            Command.CommandText = "UPDATE " + MapTable("O1896_6") + " SET " + MapColumn("P1896_6_121") + "='" + pathto + "' + Right(" + MapColumn("P1896_6_121") + ",Len(" + MapColumn("P1896_6_121") + ") - " + pathfrom.Length + ") WHERE " + MapColumn("P1896_6_121") + "='" + pathfrom + "' OR " + MapColumn("P1896_6_121") + " LIKE '" + pathfrom + ".%'";
            Command.ExecuteNonQuery();

            // Row from itself gets row to's parent link and the parent path. The two parameters
            // are added in the order of the two "?" marks.
            Command.CommandText = "UPDATE " + MapTable("O1896_6") + " SET " + MapColumn("P1896_6_113") + "=?," + MapColumn("P1896_6_121") + "='" + path + "' WHERE " + MapColumn("P1896_6_112") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_6_113", MapType("P1896_6_113")).Value = parentfrom;
            Command.Parameters.Add("@P1896_6_112", MapType("P1896_6_112")).Value = from;
            Command.ExecuteNonQuery();

            // orderto holds from's P1896_6_120 and orderfrom holds to's. If from sits later, for
            // example to at 3 and from at 7, rows at 3 to 6 become 4 to 7 and from takes 3. The
            // shift covers the whole table, not one parent's children.
            if (orderto > orderfrom)
            {
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_120") + "=" + MapColumn("P1896_6_120") + "+1 WHERE " +
                    MapColumn("P1896_6_120") + ">=" + orderfrom + " AND " +
                    MapColumn("P1896_6_120") + " < " + orderto;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_120") + "=" + orderfrom +
                    " WHERE " + MapColumn("P1896_6_112") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_6_112", MapType("P1896_6_112")).Value = from;
                Command.ExecuteNonQuery();
            }
            else if (orderto == orderfrom)
            {
                // On equal values, every row at or above that value moves up by one, from and to
                // included, and from's value is not reassigned.
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_120") + "=" + MapColumn("P1896_6_120") + "+1 WHERE " +
                    MapColumn("P1896_6_120") + ">=" + orderfrom;
                Command.ExecuteNonQuery();
            }
            else
            {
                // If from sits earlier, for example from at 2 and to at 5, rows at 3 to 5 become 2
                // to 4 and from takes 5.
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_120") + "=" + MapColumn("P1896_6_120") + "-1 WHERE " +
                    MapColumn("P1896_6_120") + "<=" + orderfrom + " AND " +
                    MapColumn("P1896_6_120") + " > " + orderto;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_120") + "=" + orderfrom +
                    " WHERE " + MapColumn("P1896_6_112") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_6_112", MapType("P1896_6_112")).Value = from;
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Moves row from to row to's position in P1896_6_116 and shifts the rows in between.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (from == to)
            {
                return;
            }
            Command.Parameters.Clear();
            // One parameter is reused. After the second read it keeps the value from, so each
            // closing UPDATE's "?" targets row from.
            Command.Parameters.Add("@P1896_6_112", MapType("P1896_6_112"));

            Command.CommandText = "SELECT " + MapColumn("P1896_6_116") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_112") + "=?";
            Command.Parameters["@P1896_6_112"].Value = to;
            int orderto = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1896_6_116") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_112") + "=?";
            Command.Parameters["@P1896_6_112"].Value = from;
            int orderfrom = Convert.ToInt32(Command.ExecuteScalar());

            // If from is after to, for example to at 2 and from at 5, rows at 2 to 4 become 3 to 5
            // and from takes 2.
            if (orderfrom > orderto)
            {
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_116") + "=" + MapColumn("P1896_6_116") + "+1 WHERE " +
                    MapColumn("P1896_6_116") + ">=" + orderto + " AND " +
                    MapColumn("P1896_6_116") + " < " + orderfrom;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_116") + "=" + orderto +
                    " WHERE " + MapColumn("P1896_6_112") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (orderfrom == orderto)
            {
                // On a tie, rows above the shared value move up by one and from takes the value
                // plus one, right after to. For example, with both at 4, rows at 5 and above shift
                // up and from becomes 5.
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_116") + "=" + MapColumn("P1896_6_116") + "+1 WHERE " +
                    MapColumn("P1896_6_116") + ">" + orderto;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_116") + "=" + (orderto + 1) +
                    " WHERE " + MapColumn("P1896_6_112") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                // If from is before to, for example from at 2 and to at 5, rows at 3 to 5 become 2
                // to 4 and from takes 5.
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_116") + "=" + MapColumn("P1896_6_116") + "-1 WHERE " +
                    MapColumn("P1896_6_116") + "<=" + orderto + " AND " +
                    MapColumn("P1896_6_116") + " > " + orderfrom;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_116") + "=" + orderto +
                    " WHERE " + MapColumn("P1896_6_112") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same steps as MoveRecommend, applied to P1896_6_117.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (from == to)
            {
                return;
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_6_112", MapType("P1896_6_112"));

            Command.CommandText = "SELECT " + MapColumn("P1896_6_117") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_112") + "=?";
            Command.Parameters["@P1896_6_112"].Value = to;
            int orderto = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1896_6_117") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_112") + "=?";
            Command.Parameters["@P1896_6_112"].Value = from;
            int orderfrom = Convert.ToInt32(Command.ExecuteScalar());

            if (orderfrom > orderto)
            {
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_117") + "=" + MapColumn("P1896_6_117") + "+1 WHERE " +
                    MapColumn("P1896_6_117") + ">=" + orderto + " AND " +
                    MapColumn("P1896_6_117") + " < " + orderfrom;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_117") + "=" + orderto +
                    " WHERE " + MapColumn("P1896_6_112") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (orderfrom == orderto)
            {
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_117") + "=" + MapColumn("P1896_6_117") + "+1 WHERE " +
                    MapColumn("P1896_6_117") + ">" + orderto;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_117") + "=" + (orderto + 1) +
                    " WHERE " + MapColumn("P1896_6_112") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_117") + "=" + MapColumn("P1896_6_117") + "-1 WHERE " +
                    MapColumn("P1896_6_117") + "<=" + orderto + " AND " +
                    MapColumn("P1896_6_117") + " > " + orderfrom;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_6") +
                    " SET " + MapColumn("P1896_6_117") + "=" + orderto +
                    " WHERE " + MapColumn("P1896_6_112") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns one page of rows visible in the current language. The DataTable's column names
        /// are the unmapped keys, and its column types come from MapCSType.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1896_6_111", MapCSType("P1896_6_111"));
            dt.Columns.Add("P1896_6_112", MapCSType("P1896_6_112"));
            dt.Columns.Add("P1896_6_113", MapCSType("P1896_6_113"));
            dt.Columns.Add("P1896_6_114", MapCSType("P1896_6_114"));
            dt.Columns.Add("P1896_6_115", MapCSType("P1896_6_115"));
            dt.Columns.Add("P1896_6_116", MapCSType("P1896_6_116"));
            dt.Columns.Add("P1896_6_117", MapCSType("P1896_6_117"));
            dt.Columns.Add("P1896_6_430", MapCSType("P1896_6_430"));
            dt.Columns.Add("P1896_6_426", MapCSType("P1896_6_426"));
            dt.Columns.Add("P1896_6_427", MapCSType("P1896_6_427"));
            dt.Columns.Add("P1896_6_428", MapCSType("P1896_6_428"));
            dt.Columns.Add("P1896_6_429", MapCSType("P1896_6_429"));
            dt.Columns.Add("P1896_6_118", MapCSType("P1896_6_118"));
            dt.Columns.Add("P1896_6_119", MapCSType("P1896_6_119"));

            Command.Parameters.Clear();
            StringBuilder sb = new StringBuilder();
            // A caller's condition is ANDed with the language filter. The pipes around Lang keep
            // one language code from matching inside another entry.
            if (!string.IsNullOrEmpty(condition))
            {
                Match match = null;
                sb.Append(" WHERE P1896_6_122 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                // Rewrites the first P1896_6_123 test against true, false, 1 or 0
                // (case-insensitive) into a test on P1896_6_116. True or 1 becomes
                // "P1896_6_116>0", and the other values become "P1896_6_116=0". The lookarounds
                // require a start, space or "(" before the name and a space, ")" or end after the
                // value, so "(P1896_6_123 = 1)" matches. Only the first occurrence is replaced.
                match = Regex.Match(sb.ToString(), @"(?<=(^|\s|\())P1896_6_123\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    sb.Remove(match.Index, match.Length);
                    if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
                    {
                        sb.Insert(match.Index, "P1896_6_116>0");
                    }
                    else
                    {
                        sb.Insert(match.Index, "P1896_6_116=0");
                    }
                }
                // Same rewrite for P1896_6_124, mapped onto P1896_6_117.
                match = Regex.Match(sb.ToString(), @"(?<=(^|\s|\())P1896_6_124\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    sb.Remove(match.Index, match.Length);
                    if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
                    {
                        sb.Insert(match.Index, "P1896_6_117>0");
                    }
                    else
                    {
                        sb.Insert(match.Index, "P1896_6_117=0");
                    }
                }
                // ParseCondition runs after both rewrites, so it sees P1896_6_116 and P1896_6_117
                // instead of the flags.
                ParseCondition(sb);
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1896_6_122") + " LIKE '%|" + Lang + "|%'");
            }
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort);
            }
            else
            {
                // The default order is P1896_6_120 ascending, the order that Add appends to and
                // Move shifts.
                sort = " ORDER BY " + MapColumn("P1896_6_120") + " ASC";
            }
            StringBuilder sql = new StringBuilder("SELECT");
            // TOP fetches every row up to the end of the requested page, so page 3 of 10 fetches
            // 30, and earlier rows are skipped in the loop below. No TOP is added unless both page
            // and pageSize are positive.
            if (page > 0 && pageSize > 0)
            {
                sql.Append(" TOP " + (page * pageSize));
            }

            sql.Append(" " + MapColumn("P1896_6_111"));
            sql.Append("," + MapColumn("P1896_6_112"));
            sql.Append("," + MapColumn("P1896_6_113"));
            sql.Append("," + MapColumn("P1896_6_114", Lang));
            sql.Append("," + MapColumn("P1896_6_115", Lang));
            sql.Append("," + MapColumn("P1896_6_116"));
            sql.Append("," + MapColumn("P1896_6_117"));
            sql.Append("," + MapColumn("P1896_6_430"));
            sql.Append("," + MapColumn("P1896_6_426"));
            sql.Append("," + MapColumn("P1896_6_427"));
            sql.Append("," + MapColumn("P1896_6_428"));
            sql.Append("," + MapColumn("P1896_6_429"));
            sql.Append("," + MapColumn("P1896_6_118", Lang));
            sql.Append("," + MapColumn("P1896_6_119", Lang));

            sql.Append(" FROM " + MapTable("O1896_6"));
            sql.Append(sb + sort);
            Command.CommandText = sql.ToString();
            int index = 0;
            int count = 0;
            // begin is the number of rows to skip: (3 - 1) * 10 = 20 for page 3 of 10.
            int begin = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off skipping and the row limit, so every matching row is
                // returned. Any other value skips begin rows and stops after pageSize rows, so a
                // pageSize of 0 yields an empty table.
                if (pageSize != -1)
                {
                    if (index < begin)
                    {
                        index++;
                        continue;
                    }
                    if (count == pageSize)
                    {
                        break;
                    }
                }
                DataRow dr = dt.NewRow();
                // The indexes follow this method's SELECT order, which differs from Get's, so each
                // method's reads must match its own SELECT.
                int i = 0;
                dr["P1896_6_111"] = DataReader[i++];
                dr["P1896_6_112"] = DataReader[i++];
                // As in Get, a null parent link becomes Guid.Empty, and a null P1896_6_428 below
                // falls back to P1896_6_112 at index 1.
                dr["P1896_6_113"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                dr["P1896_6_114"] = DataReader[i++];
                dr["P1896_6_115"] = DataReader[i++];
                dr["P1896_6_116"] = DataReader[i++];
                dr["P1896_6_117"] = DataReader[i++];
                dr["P1896_6_430"] = DataReader[i++];
                dr["P1896_6_426"] = DataReader[i++];
                dr["P1896_6_427"] = DataReader[i++];
                dr["P1896_6_428"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
                dr["P1896_6_429"] = DataReader[i++];
                dr["P1896_6_118"] = DataReader[i++];
                dr["P1896_6_119"] = DataReader[i++];
                dt.Rows.Add(dr);
                count++;
            }
            DataReader.Close();
            return dt;
        }

        /// <summary>
        /// Counts rows that pass the same language filter and caller condition as List, with no
        /// paging. The P1896_6_123 and P1896_6_124 rewrites that List performs are not applied here
        /// before ParseCondition.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sb.Append(" WHERE P1896_6_122 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb);
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1896_6_122") + " LIKE '%|" + Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_6") + sb;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #region IDalBase Members

        /// <summary>
        /// Explicit interface implementation that reads and writes the CheckRight inherited from
        /// OleDbBase.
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

        #endregion
    }
}
