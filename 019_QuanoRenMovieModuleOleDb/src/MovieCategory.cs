/*
 * Reads and writes rows of the table mapped from O1998_7 through the inherited OleDb Command and
 * DataReader, and Modify also updates a few columns of O1998_8. Rows are linked by P1998_7_76,
 * which holds another row's P1998_7_74. Add, Modify and Move follow that link upward to store in
 * P1998_7_84 a dotted string of P1998_7_75 values that starts with "0", and Delete, Modify and
 * Move match on that string to reach every row below a given one. Add fills the integer columns
 * P1998_7_83, P1998_7_79 and P1998_7_80 with MAX+1, and the Move methods shift them. Each query
 * method resets Command's parameters before use, and because OleDb binds each "?" by position,
 * parameters must be added in the order their placeholders appear.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using QuanoRen.MovieModule.Dal;

namespace QuanoRen.MovieModule.OleDb
{
    /// <summary>
    /// The class holds no fields of its own, so all work goes through the inherited Command and
    /// DataReader, which each method reuses in turn.
    /// </summary>
    public class MovieCategory : OleDbBase, IMovieCategory, IDalBase
    {
        #region Common


        /// <summary>
        /// Looks up P1998_7_75 for the row whose P1998_7_74 equals guid. ExecuteScalar yields null
        /// when no row matches, and that case returns 0. The cast expects the column to come back
        /// as an int.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1998_7_74", MapType("P1998_7_74")).Value = guid;

            Command.CommandText = "SELECT " + MapColumn("P1998_7_75") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_74") + "=?";

            object result = Command.ExecuteScalar();

            if (result == null)
            {
                return 0;
            }

            return (int)result;
        }

        /// <summary>
        /// The reverse of GetInnerIDFromGuid: finds P1998_7_74 for the row whose P1998_7_75 equals
        /// id, and returns Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1998_7_75", MapType("P1998_7_75")).Value = id;

            Command.CommandText = "SELECT " + MapColumn("P1998_7_74") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_75") + "=?";

            object result = Command.ExecuteScalar();

            if (result == null)
            {
                return Guid.Empty;
            }

            return (Guid)result;
        }

        #endregion

        #region Get

        /// <summary>
        /// Returns one row as a dictionary keyed by the unmapped P1998_7_* names, or null when
        /// nothing matches. A string id is first tried against P1998_7_271. If that misses, a
        /// GUID-shaped string becomes a Guid matched on P1998_7_74, an all-digit string is matched
        /// on P1998_7_75, and anything else returns null. A Guid id goes to P1998_7_74, and an id
        /// of any other type goes to P1998_7_75.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            // The select order fixes the reader indexes used below. Index 1 is P1998_7_75, which
            // the P1998_7_271 fallback reads, so the two lists must be kept in step.
            StringBuilder strSql = new StringBuilder("SELECT TOP 1");
            strSql.Append(" " + MapColumn("P1998_7_74"));
            strSql.Append("," + MapColumn("P1998_7_75"));
            // P1998_7_77, 78, 81 and 82 are mapped with Lang passed in; the other columns are not.
            strSql.Append("," + MapColumn("P1998_7_77", Lang));
            strSql.Append("," + MapColumn("P1998_7_275"));
            strSql.Append("," + MapColumn("P1998_7_76"));
            strSql.Append("," + MapColumn("P1998_7_78", Lang));
            strSql.Append("," + MapColumn("P1998_7_81", Lang));
            strSql.Append("," + MapColumn("P1998_7_82", Lang));
            strSql.Append("," + MapColumn("P1998_7_79"));
            strSql.Append("," + MapColumn("P1998_7_80"));
            strSql.Append("," + MapColumn("P1998_7_274"));
            strSql.Append("," + MapColumn("P1998_7_269"));
            strSql.Append("," + MapColumn("P1998_7_270"));
            strSql.Append("," + MapColumn("P1998_7_271"));
            strSql.Append("," + MapColumn("P1998_7_272"));
            strSql.Append("," + MapColumn("P1998_7_273"));


            strSql.Append(" FROM " + MapTable("O1998_7"));
            bool found = false;
            if (id is string)
            {
                // On this first try the WHERE goes only into CommandText, so strSql stays without
                // a WHERE and the fallback below can append its own.
                Command.CommandText = strSql + " WHERE " + MapColumn("P1998_7_271") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_7_271", MapType("P1998_7_271")).Value = id;
                DataReader = Command.ExecuteReader();
                // On a hit the reader is left open so the shared Read below consumes it. On a miss
                // it must be closed before Command runs another query.
                if (DataReader.HasRows)
                {
                    found = true;
                }
                else
                {
                    DataReader.Close();
                    // Accepts 32 hex digits in 8-4-4-4-12 groups, with optional hyphens between
                    // groups and optional braces.
                    if (System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\d+$"))
                    {
                        return null;
                    }
                }
            }

            if (!found)
            {
                // This is reached for a non-string id, or for a string that missed on P1998_7_271.
                if (id is Guid)
                {
                    strSql.Append(" WHERE " + MapColumn("P1998_7_74") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_7_74", MapType("P1998_7_74")).Value = id;
                }
                else
                {
                    strSql.Append(" WHERE " + MapColumn("P1998_7_75") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_7_75", MapType("P1998_7_75")).Value = id;
                }
                Command.CommandText = strSql.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Only the first row is read, matching the TOP 1 in the query.
            DataReader.Read();

            int i = 0;

            item["P1998_7_74"] = DataReader[i++];
            item["P1998_7_75"] = DataReader[i++];
            item["P1998_7_77"] = DataReader[i++];
            item["P1998_7_275"] = DataReader[i++];
            // A NULL P1998_7_76 is returned as Guid.Empty, so callers never see DBNull for this
            // key.
            item["P1998_7_76"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1998_7_78"] = DataReader[i++];
            item["P1998_7_81"] = DataReader[i++];
            item["P1998_7_82"] = DataReader[i++];
            item["P1998_7_79"] = DataReader[i++];
            item["P1998_7_80"] = DataReader[i++];
            item["P1998_7_274"] = DataReader[i++];
            item["P1998_7_269"] = DataReader[i++];
            item["P1998_7_270"] = DataReader[i++];
            // When P1998_7_271 is NULL, the P1998_7_75 value at index 1 is returned in its place.
            item["P1998_7_271"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
            i++;
            item["P1998_7_272"] = DataReader[i++];
            item["P1998_7_273"] = DataReader[i++];

            DataReader.Close();

            return item;
        }
        #endregion

        #region Add

        /// <summary>
        /// Fills derived columns into item and inserts it, changing item in place. P1998_7_83 and
        /// P1998_7_85 are added with Dictionary.Add, so the caller must not already supply them or
        /// Add throws. P1998_7_86 and P1998_7_87 are replaced by computed values.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // MAX over no rows is NULL, and NULL + 1 stays NULL. An empty table therefore yields
            // DBNull and the first row gets 1; otherwise the row goes after the highest
            // P1998_7_83.
            Command.CommandText = "SELECT MAX(" + MapColumn("P1998_7_83") + ") + 1 FROM " + MapTable("O1998_7");
            object maxOrderID = Command.ExecuteScalar();
            if (maxOrderID == DBNull.Value)
            {
                item.Add("P1998_7_83", 1);
            }
            else
            {
                item.Add("P1998_7_83", maxOrderID);
            }
            // Records the current Lang between bars, so the '%|Lang|%' filter in List and
            // GetRecordCount matches this row.
            item.Add("P1998_7_85", "|" + Lang + "|");

            // A key present with DBNull, or no key at all, gives the path "0". Any other value is
            // followed upward to build the path.
            if (item.ContainsKey("P1998_7_76"))
            {
                if (item["P1998_7_76"] == DBNull.Value)
                {
                    item["P1998_7_84"] = "0";
                }
                else
                {
                    Command.Parameters.Clear();
                    // The parameter is added once without a value and reassigned on each pass of
                    // the loop.
                    Command.Parameters.Add("@P1998_7_74", MapType("P1998_7_74"));
                    string path = "";
                    object pid = item["P1998_7_76"];
                    // Each pass loads the row whose P1998_7_74 equals pid, prepends "." plus its
                    // P1998_7_75, and moves on to its P1998_7_76. With rows A (75=3, 76 NULL) and
                    // B (75=7, 76 = A's 74), starting at B's 74 gives ".7", then ".3.7", then
                    // stops on NULL, so P1998_7_84 becomes "0.3.7". A pid with no matching row
                    // also ends the walk.
                    while (!Convert.IsDBNull(pid))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_7_76") + "," + MapColumn("P1998_7_75") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_74") + "=?";
                        Command.Parameters["@P1998_7_74"].Value = pid;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        pid = DataReader[0];
                        object tmpid = DataReader[1];
                        DataReader.Close();
                        path = "." + tmpid + path;
                    }
                    item["P1998_7_84"] = "0" + path;
                }
            }
            else
            {
                // The key is set to DBNull so that P1998_7_76 is among the columns handed on, with
                // a NULL value.
                item["P1998_7_76"] = DBNull.Value;
                item["P1998_7_84"] = "0";
            }

            // The flag P1998_7_86 becomes P1998_7_79: true takes the value after the current
            // maximum (1 on an empty table), and false stores 0. The flag key is then removed so
            // it is not handed on as a column.
            if (item.ContainsKey("P1998_7_86"))
            {
                if (Convert.ToBoolean(item["P1998_7_86"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1998_7_79") + ") + 1 FROM " + MapTable("O1998_7");
                    object maxID = Command.ExecuteScalar();
                    if (maxID == DBNull.Value)
                    {
                        item["P1998_7_79"] = 1;
                    }
                    else
                    {
                        item["P1998_7_79"] = maxID;
                    }
                }
                else
                {
                    item["P1998_7_79"] = 0;
                }
                item.Remove("P1998_7_86");
            }
            // Same handling as above, with the flag P1998_7_87 driving P1998_7_80.
            if (item.ContainsKey("P1998_7_87"))
            {
                if (Convert.ToBoolean(item["P1998_7_87"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1998_7_80") + ") + 1 FROM " + MapTable("O1998_7");
                    object maxID = Command.ExecuteScalar();
                    if (maxID == DBNull.Value)
                    {
                        item["P1998_7_80"] = 1;
                    }
                    else
                    {
                        item["P1998_7_80"] = maxID;
                    }
                }
                else
                {
                    item["P1998_7_80"] = 0;
                }
                item.Remove("P1998_7_87");
            }

            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // Parameters are cleared here so the lookup parameter from the path walk is not left
            // bound to the INSERT.
            Command.Parameters.Clear();
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1998_7") + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        #endregion

        #region Modify

        /// <summary>
        /// Applies changes to the row whose P1998_7_75 is id, in stages. It updates columns stored
        /// in O1998_8, makes a guarded change of P1998_7_76 with the path rewrite it needs, adds
        /// Lang to P1998_7_85, resolves the flag columns, and finally runs one UPDATE of O1998_7
        /// with what remains in changes. changes is modified in place.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();


            string columns = null;
            // The key for P1998_7_77 carries the Lang suffix. This key and the next ones feed
            // O1998_8 columns and are not removed from changes.
            if (changes.ContainsKey("P1998_7_77" + Lang))
            {
                Command.Parameters.Add("@P1998_8_156", MapType("P1998_8_156")).Value = changes["P1998_7_77" + Lang];
                columns = MapColumn("P1998_8_156", Lang) + "=?";
            }
            if (changes.ContainsKey("P1998_7_269"))
            {
                Command.Parameters.Add("@P1998_8_224", MapType("P1998_8_224")).Value = changes["P1998_7_269"];
                if (columns != null)
                {
                    columns += ",";
                }
                columns += MapColumn("P1998_8_224") + "=?";
            }
            if (changes.ContainsKey("P1998_7_270"))
            {
                Command.Parameters.Add("@P1998_8_225", MapType("P1998_8_225")).Value = changes["P1998_7_270"];
                if (columns != null)
                {
                    columns += ",";
                }
                columns += MapColumn("P1998_8_225") + "=?";
            }
            if (changes.ContainsKey("P1998_7_271"))
            {
                Command.Parameters.Add("@P1998_8_226", MapType("P1998_8_226")).Value = changes["P1998_7_271"];
                if (columns != null)
                {
                    columns += ",";
                }
                columns += MapColumn("P1998_8_226") + "=?";
            }
            if (changes.ContainsKey("P1998_7_272"))
            {
                Command.Parameters.Add("@P1998_8_227", MapType("P1998_8_227")).Value = changes["P1998_7_272"];
                if (columns != null)
                {
                    columns += ",";
                }
                columns += MapColumn("P1998_8_227") + "=?";
            }
            // The O1998_8 row is found by P1998_8_129 equal to this row's P1998_7_74. That
            // parameter is added last because its ? follows all the SET placeholders.
            if (columns != null)
            {
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_7_74") +
                    " FROM " + MapTable("O1998_7") +
                    " WHERE " + MapColumn("P1998_7_75") + "=" + id;
                Command.Parameters.Add("@P1998_8_129", MapType("P1998_8_129")).Value =
                    Command.ExecuteScalar();
                Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + columns + " WHERE " + MapColumn("P1998_8_129") + "=?";
                Command.ExecuteNonQuery();
            }

            // A new P1998_7_76 is dropped when it points at this row itself, or at a row whose
            // path contains id as a segment, because that row lies below this one and the link
            // would close a loop. The dotted patterns '%.' + id and '%.' + id + '.%' keep id 3
            // from matching a path such as "0.13".
            if (changes.ContainsKey("P1998_7_76") && !Convert.IsDBNull(changes["P1998_7_76"]))
            {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM " +
                    MapTable("O1998_7") + " WHERE " +
                    MapColumn("P1998_7_74") + "=? AND (" +
                    MapColumn("P1998_7_75") + "=" + id +
                    " OR " + MapColumn("P1998_7_84") + " LIKE '%." + id + "'" +
                    " OR " + MapColumn("P1998_7_84") + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P1998_7_74", MapType("P1998_7_74")).Value = changes["P1998_7_76"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                {
                    changes.Remove("P1998_7_76");
                }
            }

            // Parameters are reset here because the next queries bind only id, by position.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_7_75", MapType("P1998_7_75")).Value = id;

            Command.CommandText = "SELECT " + MapColumn("P1998_7_85") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_75") + "=?";

            // Convert.ToString turns a null result into an empty string.
            string langset = Convert.ToString(Command.ExecuteScalar());

            // Appends Lang when it is missing, for example "|A|" becomes "|A|B|" for Lang "B".
            // This uses Add, so changes must not already hold P1998_7_85.
            if (!langset.Contains("|" + Lang + "|"))
            {
                changes.Add("P1998_7_85", langset + Lang + "|");
            }


            // The old path is read before anything is written, because the rewrite below needs
            // both the old and the new prefix.
            if (changes.ContainsKey("P1998_7_76"))
            {
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_7_84") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_75") + "=?";
                object oldpath = Command.ExecuteScalar();
                if (changes["P1998_7_76"] == DBNull.Value)
                {
                    changes["P1998_7_84"] = "0";
                }
                else
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_7_74", MapType("P1998_7_74"));
                    string path = "";
                    object pid = changes["P1998_7_76"];
                    while (!Convert.IsDBNull(pid))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_7_76") + "," + MapColumn("P1998_7_75") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_74") + "=?";
                        Command.Parameters["@P1998_7_74"].Value = pid;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        pid = DataReader[0];
                        object tmpid = DataReader[1];
                        DataReader.Close();
                        path = "." + tmpid + path;
                    }
                    changes["P1998_7_84"] = "0" + path;
                }

                string oldpath2 = oldpath + "." + id;
                string newpath2 = changes["P1998_7_84"] + "." + id;

                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " +
                    MapColumn("P1998_7_84") + "='" + newpath2 + "' + Right(" +
                    MapColumn("P1998_7_84") + ",Len(" + MapColumn("P1998_7_84") + ") - " + oldpath2.Length + ") WHERE " +
                    MapColumn("P1998_7_84") + "='" + oldpath2 + "' OR " + MapColumn("P1998_7_84") + " LIKE '" + oldpath2 + ".%'";
                Command.ExecuteNonQuery();
            }
            // The flags are handled as in Add: true appends after the current maximum, false
            // stores 0, and the flag key is removed.
            if (changes.ContainsKey("P1998_7_86"))
            {
                if (Convert.ToBoolean(changes["P1998_7_86"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1998_7_79") + ") + 1 FROM " + MapTable("O1998_7");
                    object maxID = Command.ExecuteScalar();
                    if (maxID == DBNull.Value)
                    {
                        changes["P1998_7_79"] = 1;
                    }
                    else
                    {
                        changes["P1998_7_79"] = maxID;
                    }
                }
                else
                {
                    changes["P1998_7_79"] = 0;
                }
                changes.Remove("P1998_7_86");
            }
            // Same handling for P1998_7_87 and P1998_7_80.
            if (changes.ContainsKey("P1998_7_87"))
            {
                if (Convert.ToBoolean(changes["P1998_7_87"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1998_7_80") + ") + 1 FROM " + MapTable("O1998_7");
                    object maxID = Command.ExecuteScalar();
                    if (maxID == DBNull.Value)
                    {
                        changes["P1998_7_80"] = 1;
                    }
                    else
                    {
                        changes["P1998_7_80"] = maxID;
                    }
                }
                else
                {
                    changes["P1998_7_80"] = 0;
                }
                changes.Remove("P1998_7_87");
            }

            // The id parameter is added after PrepareParameters so it binds to the WHERE
            // placeholder, which follows every SET placeholder.
            StringBuilder strSql = new StringBuilder("UPDATE " + MapTable("O1998_7") + " SET ");

            Command.Parameters.Clear();
            PrepareParameters(strSql, changes);
            Command.Parameters.Add("@P1998_7_75", MapType("P1998_7_75")).Value = id;
            Command.CommandText = strSql + " WHERE " + MapColumn("P1998_7_75") + "=?";
            Command.ExecuteNonQuery();
        }

        #endregion

        #region Delete

        /// <summary>
        /// Deletes the row with P1998_7_75 = id together with every row whose path has id as a
        /// segment, so the whole branch below it goes in one statement. Only the first ? is a
        /// parameter; id enters the LIKE patterns as text.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_75") + "=? OR " + MapColumn("P1998_7_84") + " LIKE '%." + id + "' OR " + MapColumn("P1998_7_84") + " LIKE '%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_7_75", MapType("P1998_7_75")).Value = id;
            Command.ExecuteNonQuery();
        }

        #endregion

        #region Move

        /// <summary>
        /// Moves row from to the position of row to. from takes to's P1998_7_76 and P1998_7_83, the
        /// paths of its branch are rewritten, and the P1998_7_83 values in between shift by one.
        /// Nothing happens when from equals to, or when to lies below from.
        /// </summary>
        public void Move(int from, int to)
        {
            if (from == to)
            {
                return;
            }

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_7_75", MapType("P1998_7_75"));
            Command.CommandText = "SELECT COUNT(*) FROM " +
                MapTable("O1998_7") + " WHERE " +
                MapColumn("P1998_7_75") + "=? AND (" +
                MapColumn("P1998_7_84") + " LIKE '%." + from + "'" +
                " OR " + MapColumn("P1998_7_84") + " LIKE '%." + from + ".%')";
            // The parameter holds to for this query and the next one, which reads to's P1998_7_76
            // and P1998_7_83. It is switched to from before from's values are read.
            Command.Parameters["@P1998_7_75"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
            {
                return;
            }
            Command.CommandText = "SELECT " + MapColumn("P1998_7_76") + "," + MapColumn("P1998_7_83") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_75") + "=?";
            DataReader = Command.ExecuteReader();
            // Both rows must exist, because the reads below take the first row without checking.
            DataReader.Read();
            object np_n = DataReader[0];
            int np_o = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            Command.CommandText = "SELECT " + MapColumn("P1998_7_75") + "," + MapColumn("P1998_7_83") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_75") + "=?";
            Command.Parameters["@P1998_7_75"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object pi_n = DataReader[0];
            int pi_o = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            // The parameter is still bound to from, so this reads from's current path for the
            // rewrite.
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_7_84") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_75") + "=?";
            object oldpath = Command.ExecuteScalar();
            string newpath;
            // The new path is built from to's P1998_7_76 the same way Add builds it, so from ends
            // up with the same link as to.
            if (np_n == DBNull.Value)
            {
                newpath = "0";
            }
            else
            {

                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_7_74", MapType("P1998_7_74"));
                string path = "";
                object pid = np_n;
                while (!Convert.IsDBNull(pid))
                {
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_7_76") + "," + MapColumn("P1998_7_75") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_74") + "=?";
                    Command.Parameters["@P1998_7_74"].Value = pid;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows)
                    {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();
                    pid = DataReader[0];
                    object tmpid = DataReader[1];
                    DataReader.Close();
                    path = "." + tmpid + path;
                }
                newpath = "0" + path;
            }

            // The prefix rewrite works as in Modify, but is keyed on from's P1998_7_75, held in
            // pi_n.
            string oldpath2 = oldpath + "." + pi_n;
            string newpath2 = newpath + "." + pi_n;

            Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " +
                MapColumn("P1998_7_84") + "='" + newpath2 + "' + Right(" +
                MapColumn("P1998_7_84") + ",Len(" + MapColumn("P1998_7_84") + ") - " + oldpath2.Length + ") WHERE " +
                MapColumn("P1998_7_84") + "='" + oldpath2 + "' OR " + MapColumn("P1998_7_84") + " LIKE '" + oldpath2 + ".%'";
            Command.ExecuteNonQuery();

            // Sets from's own link and path after its branch has been rewritten. newpath goes in
            // as text, while P1998_7_76 and from go in as positional parameters in that order.
            Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_76") + "=?," + MapColumn("P1998_7_84") + "='" + newpath + "' WHERE " + MapColumn("P1998_7_75") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_7_76", MapType("P1998_7_76")).Value = np_n;
            Command.Parameters.Add("@P1998_7_75", MapType("P1998_7_75")).Value = from;
            Command.ExecuteNonQuery();

            // Moving up, for example pi_o 5 to np_o 2: rows at 2, 3 and 4 move to 3, 4 and 5,
            // which frees 2 for from. The shift covers all rows of the table in that range, not
            // only those sharing the link.
            if (pi_o > np_o)
            {
                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_83") + "=" + MapColumn("P1998_7_83") + "+1 WHERE " + MapColumn("P1998_7_83") + ">=" + np_o + " AND " + MapColumn("P1998_7_83") + " < " + pi_o;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_83") + "=" + np_o + " WHERE " + MapColumn("P1998_7_75") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_7_75", MapType("P1998_7_75")).Value = from;
                Command.ExecuteNonQuery();
            }
            else if (pi_o == np_o)
            {
                // On equal positions, every row at np_o or above moves up one, including from.
                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_83") + "=" + MapColumn("P1998_7_83") + "+1 WHERE " + MapColumn("P1998_7_83") + ">=" + np_o;
                Command.ExecuteNonQuery();
            }
            else
            {
                // Moving down, for example pi_o 2 to np_o 5: rows at 3, 4 and 5 drop to 2, 3 and
                // 4, and from takes 5.
                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_83") + "=" + MapColumn("P1998_7_83") + "-1 WHERE " + MapColumn("P1998_7_83") + "<=" + np_o + " AND " + MapColumn("P1998_7_83") + " > " + pi_o;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_83") + "=" + np_o + " WHERE " + MapColumn("P1998_7_75") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_7_75", MapType("P1998_7_75")).Value = from;
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Does the same reordering as the end of Move, but on P1998_7_79 and without touching
        /// links or paths. The shared parameter ends up bound to from, and every UPDATE's ? uses
        /// it.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (from == to)
            {
                return;
            }

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_7_75", MapType("P1998_7_75"));
            Command.CommandText = "SELECT " + MapColumn("P1998_7_79") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_75") + "=?";
            Command.Parameters["@P1998_7_75"].Value = to;
            int np_o = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1998_7_79") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_75") + "=?";
            Command.Parameters["@P1998_7_75"].Value = from;
            int pi_o = Convert.ToInt32(Command.ExecuteScalar());

            if (pi_o > np_o)
            {
                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_79") + "=" + MapColumn("P1998_7_79") + "+1 WHERE " + MapColumn("P1998_7_79") + ">=" + np_o + " AND " + MapColumn("P1998_7_79") + " < " + pi_o;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_79") + "=" + np_o + " WHERE " + MapColumn("P1998_7_75") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (pi_o == np_o)
            {
                // On equal values, every row at np_o or above except from moves up one.
                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_79") + "=" + MapColumn("P1998_7_79") + "+1 WHERE " + MapColumn("P1998_7_79") + ">=" + np_o + " AND " + MapColumn("P1998_7_75") + "<>?";
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_79") + "=" + MapColumn("P1998_7_79") + "-1 WHERE " + MapColumn("P1998_7_79") + "<=" + np_o + " AND " + MapColumn("P1998_7_79") + " > " + pi_o;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_79") + "=" + np_o + " WHERE " + MapColumn("P1998_7_75") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Works the same way as MoveRecommend, but on P1998_7_80.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (from == to)
            {
                return;
            }

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_7_75", MapType("P1998_7_75"));
            Command.CommandText = "SELECT " + MapColumn("P1998_7_80") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_75") + "=?";
            Command.Parameters["@P1998_7_75"].Value = to;
            int np_o = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1998_7_80") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_75") + "=?";
            Command.Parameters["@P1998_7_75"].Value = from;
            int pi_o = Convert.ToInt32(Command.ExecuteScalar());

            if (pi_o > np_o)
            {
                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_80") + "=" + MapColumn("P1998_7_80") + "+1 WHERE " + MapColumn("P1998_7_80") + ">=" + np_o + " AND " + MapColumn("P1998_7_80") + " < " + pi_o;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_80") + "=" + np_o + " WHERE " + MapColumn("P1998_7_75") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (pi_o == np_o)
            {
                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_80") + "=" + MapColumn("P1998_7_80") + "+1 WHERE " + MapColumn("P1998_7_80") + ">=" + np_o + " AND " + MapColumn("P1998_7_75") + "<>?";
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_80") + "=" + MapColumn("P1998_7_80") + "-1 WHERE " + MapColumn("P1998_7_80") + "<=" + np_o + " AND " + MapColumn("P1998_7_80") + " > " + pi_o;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1998_7") + " SET " + MapColumn("P1998_7_80") + "=" + np_o + " WHERE " + MapColumn("P1998_7_75") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        #endregion

        #region List

        /// <summary>
        /// Returns one page of rows as a DataTable whose columns carry the unmapped P1998_7_*
        /// names, typed through MapCSType. Only rows whose P1998_7_85 contains |Lang| are included.
        /// P1998_7_81 and P1998_7_82 are not part of this list.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dataTable = new DataTable();

            dataTable.Columns.Add("P1998_7_74", MapCSType("P1998_7_74"));
            dataTable.Columns.Add("P1998_7_75", MapCSType("P1998_7_75"));
            dataTable.Columns.Add("P1998_7_76", MapCSType("P1998_7_76"));
            dataTable.Columns.Add("P1998_7_77", MapCSType("P1998_7_77"));
            dataTable.Columns.Add("P1998_7_275", MapCSType("P1998_7_275"));
            dataTable.Columns.Add("P1998_7_78", MapCSType("P1998_7_78"));
            dataTable.Columns.Add("P1998_7_79", MapCSType("P1998_7_79"));
            dataTable.Columns.Add("P1998_7_80", MapCSType("P1998_7_80"));
            dataTable.Columns.Add("P1998_7_274", MapCSType("P1998_7_274"));
            dataTable.Columns.Add("P1998_7_269", MapCSType("P1998_7_269"));
            dataTable.Columns.Add("P1998_7_270", MapCSType("P1998_7_270"));
            dataTable.Columns.Add("P1998_7_271", MapCSType("P1998_7_271"));
            dataTable.Columns.Add("P1998_7_272", MapCSType("P1998_7_272"));
            dataTable.Columns.Add("P1998_7_273", MapCSType("P1998_7_273"));

            Command.Parameters.Clear();
            StringBuilder where = new StringBuilder();

            // The caller's condition is wrapped in parentheses and joined to the Lang filter, and
            // ParseCondition then processes the whole WHERE text.
            if (!string.IsNullOrEmpty(condition))
            {
                System.Text.RegularExpressions.Match m = null;
                where.Append(" WHERE P1998_7_85 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                // Rewrites the first P1998_7_86 test against true, false, 0 or 1 into a test on
                // P1998_7_79, so "P1998_7_86=1" becomes "P1998_7_79>0". The name must follow
                // whitespace, "(" or the start of the text, and the value must be followed by
                // whitespace, ")" or the end, so longer names or values are left alone. Only the
                // first match is replaced.
                m = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1998_7_86\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                    {
                        where.Insert(m.Index, "P1998_7_79>0");
                    }
                    else
                    {
                        where.Insert(m.Index, "P1998_7_79=0");
                    }
                }

                // Does the same rewrite for P1998_7_87, turning it into a test on P1998_7_80.
                m = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1998_7_87\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                    {
                        where.Insert(m.Index, "P1998_7_80>0");
                    }
                    else
                    {
                        where.Insert(m.Index, "P1998_7_80=0");
                    }
                }

                ParseCondition(where, "");
            }
            else
            {
                where.Append(" WHERE " + MapColumn("P1998_7_85") + " LIKE '%|" + Lang + "|%'");
            }




            // Without a sort, rows come back in P1998_7_83 order.
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                sort = " ORDER BY " + MapColumn("P1998_7_83") + " ASC";
            }

            StringBuilder strSql = new StringBuilder("SELECT");
            // TOP fetches only the rows up to the end of the requested page, and the loop below
            // skips the rows before it. For page 3 and pageSize 10, TOP 30 is read, 20 rows are
            // skipped and 10 are kept.
            if (page > 0 && pageSize > 0)
            {
                strSql.Append(" TOP " + (page * pageSize));
            }
            strSql.Append(" " + MapColumn("P1998_7_74"));
            strSql.Append("," + MapColumn("P1998_7_75"));
            strSql.Append("," + MapColumn("P1998_7_76"));
            strSql.Append("," + MapColumn("P1998_7_77", Lang));
            strSql.Append("," + MapColumn("P1998_7_275"));
            strSql.Append("," + MapColumn("P1998_7_78", Lang));
            strSql.Append("," + MapColumn("P1998_7_79"));
            strSql.Append("," + MapColumn("P1998_7_80"));

            strSql.Append("," + MapColumn("P1998_7_274"));
            strSql.Append("," + MapColumn("P1998_7_269"));
            strSql.Append("," + MapColumn("P1998_7_270"));
            strSql.Append("," + MapColumn("P1998_7_271"));
            strSql.Append("," + MapColumn("P1998_7_272"));
            strSql.Append("," + MapColumn("P1998_7_273"));


            strSql.Append(" FROM " + MapTable("O1998_7"));
            strSql.Append(where + sort);

            Command.CommandText = strSql.ToString();
            int sequence = 0;
            int i = 0;
            // When page or pageSize is not above zero, no TOP is used. A pageSize of -1 turns off
            // both skipping and the page limit, so every matching row is returned.
            int startRecord = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (sequence < startRecord)
                    {
                        sequence++;
                        continue;
                    }
                    if (i == pageSize)
                    {
                        break;
                    }
                }
                DataRow dataRow = dataTable.NewRow();
                int j = 0;
                dataRow["P1998_7_74"] = DataReader[j++];
                dataRow["P1998_7_75"] = DataReader[j++];
                // Index order differs from Get: here P1998_7_76 sits at index 2, and a NULL value
                // becomes Guid.Empty.
                dataRow["P1998_7_76"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j];
                j++;
                dataRow["P1998_7_77"] = DataReader[j++];
                dataRow["P1998_7_275"] = DataReader[j++];
                dataRow["P1998_7_78"] = DataReader[j++];
                dataRow["P1998_7_79"] = DataReader[j++];
                dataRow["P1998_7_80"] = DataReader[j++];

                dataRow["P1998_7_274"] = DataReader[j++];
                dataRow["P1998_7_269"] = DataReader[j++];
                dataRow["P1998_7_270"] = DataReader[j++];
                // As in Get, a NULL P1998_7_271 falls back to the P1998_7_75 value at index 1.
                dataRow["P1998_7_271"] = DataReader[j] == DBNull.Value ? DataReader[1] : DataReader[j];
                j++;
                dataRow["P1998_7_272"] = DataReader[j++];
                dataRow["P1998_7_273"] = DataReader[j++];

                dataTable.Rows.Add(dataRow);
                i++;
            }
            DataReader.Close();

            return dataTable;
        }

        #endregion

        #region GetRecordCount

        /// <summary>
        /// Counts rows with the same Lang filter and ParseCondition step as List, but without the
        /// P1998_7_86 and P1998_7_87 rewrites, so such tests reach ParseCondition as the caller
        /// wrote them.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder where = new StringBuilder();

            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1998_7_85 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "");
            }
            else
            {
                where.Append(" WHERE " + MapColumn("P1998_7_85") + " LIKE '%|" + Lang + "|%'");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_7") + where;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion

        /// <summary>
        /// An explicit IDalBase implementation that reads and writes the CheckRight of OleDbBase.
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
