/*
 * Stores and reads category rows in the table mapped from O1999_14, using the Command and
 * DataReader inherited from OleDbBase. Every method reuses that Command after clearing its
 * parameters, and closes any reader it opens before the next query. Each row has a Guid key
 * (P1999_14_217), an integer id (P1999_14_218), a parent Guid (P1999_14_219) and a dotted path of
 * ancestor ids (P1999_14_227). Add, Modify and Move build these paths by walking parent Guids, so
 * Modify, Move and Delete can find a whole subtree with LIKE patterns. Three integer columns hold
 * orderings: P1999_14_226 is set by Add and shifted by Move, while P1999_14_222 and P1999_14_223
 * come from the P1999_14_229 and P1999_14_230 flags and are shifted by MoveRecommend and MoveHold.
 * P1999_14_228 holds a bar-separated list of Lang values that List and GetRecordCount filter on,
 * and Modify also copies some values to the table mapped from O1999_6.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;

namespace QuanoRen.MusicModule.OleDb
{
    /// <summary>
    /// 相册分类访问类(OleDB)。
    /// </summary>
    public class AlbumCategory : OleDbBase, Dal.IAlbumCategory
    {
        /// <summary>
        /// Maps a Guid key to the integer id by binding the Guid against P1999_14_217 and reading
        /// P1999_14_218 from the first matching row. ExecuteScalar yields null when no row matches,
        /// which becomes 0 here; otherwise the value is cast straight to int.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid) {
            Command.Parameters.Clear();

			// OleDb binds ? placeholders by position, so the parameter name only labels it; this
			// single parameter fills the single ? in the WHERE.
			Command.Parameters.Add("@P1999_14_217", MapType("P1999_14_217")).Value = guid;

            Command.CommandText = "SELECT " + MapColumn("P1999_14_218")
                + " FROM " + MapTable("O1999_14")
                + " WHERE " + MapColumn("P1999_14_217") + "=?";
            object id = Command.ExecuteScalar();
            if (id == null) return 0;

            return (int)id;
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: binds the id as given against P1999_14_218, reads
        /// P1999_14_217, and returns Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id) {
            Command.Parameters.Clear();

			Command.Parameters.Add("@P1999_14_218", MapType("P1999_14_218")).Value = id;

            Command.CommandText = "SELECT " + MapColumn("P1999_14_217")
                + " FROM " + MapTable("O1999_14")
                + " WHERE " + MapColumn("P1999_14_218") + "=?";
            object guid = Command.ExecuteScalar();
            
            if (guid == null) return Guid.Empty;
            
            return (Guid)guid;
        }

        /// <summary>
        /// 从数据库中取指定相册分类信息。
        /// </summary>
        /// <returns>取成功为相册分类信息，不成功为null</returns>
        public Dictionary<string, object> Get(object id)
        {
            // Accepts three kinds of key. A string is first tried against P1999_14_409. A Guid is
            // matched to P1999_14_217. Any other value, including an all-digit string, is matched
            // to P1999_14_218. Returns null when nothing matches, or when a string is neither a
            // 409 value, GUID-shaped nor all digits. The dictionary keys are the bare P1999_14_
            // names, even for columns selected with Lang.
            Dictionary<string, object> item = new Dictionary<string, object>();

            // The select list order is fixed because the reads below take columns by position with
            // a running index; adding or moving a column here needs the same change there.
            StringBuilder commandText = new StringBuilder("SELECT TOP 1");
			commandText.Append(" " + MapColumn("P1999_14_217"));
			commandText.Append("," + MapColumn("P1999_14_218"));
			commandText.Append("," + MapColumn("P1999_14_220", Lang));
			commandText.Append("," + MapColumn("P1999_14_413"));
			commandText.Append("," + MapColumn("P1999_14_219"));
			commandText.Append("," + MapColumn("P1999_14_221", Lang));
			commandText.Append("," + MapColumn("P1999_14_224", Lang));
			commandText.Append("," + MapColumn("P1999_14_225", Lang));
			commandText.Append("," + MapColumn("P1999_14_222"));
			commandText.Append("," + MapColumn("P1999_14_223"));
			commandText.Append("," + MapColumn("P1999_14_412"));
			commandText.Append("," + MapColumn("P1999_14_407"));
			commandText.Append("," + MapColumn("P1999_14_408"));
			commandText.Append("," + MapColumn("P1999_14_409"));
			commandText.Append("," + MapColumn("P1999_14_410"));
			commandText.Append("," + MapColumn("P1999_14_411"));
			commandText.Append(" FROM " + MapTable("O1999_14"));

            bool found = false;
            if (id is string)
            {
				// Concatenating the builder yields a new string and leaves commandText as the bare
				// SELECT, so a fallback WHERE can still be appended to it below.
				Command.CommandText = commandText + " WHERE " + MapColumn("P1999_14_409") + "=?";
                Command.Parameters.Clear();
				Command.Parameters.Add("@P1999_14_409", MapType("P1999_14_409")).Value = id;
                DataReader = Command.ExecuteReader();
                // found means the reader is still open and positioned before a matching row; that
                // row is read below without another query.
                if (DataReader.HasRows) found = true;
                else
                {
                    DataReader.Close();
                    // When no P1999_14_409 row matches, the reader is closed and the string is
                    // reinterpreted. Text shaped like a GUID (8-4-4-4-12 hex groups, hyphens and
                    // braces optional) becomes a Guid. An all-digit string stays a string and
                    // falls through to the P1999_14_218 lookup. Anything else ends the call with
                    // null.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$")) id = new Guid(id.ToString());
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$")) return null;
                }
            }

            if (!found)
            {
                // Guid ids, including strings converted above, are matched to P1999_14_217; every
                // other id is matched to P1999_14_218.
                if (id is Guid)
                {
				    commandText.Append(" WHERE " + MapColumn("P1999_14_217") + "=?");
                    Command.Parameters.Clear();
				    Command.Parameters.Add("@P1999_14_217", MapType("P1999_14_217")).Value = id;
                }
                else
                {
				    commandText.Append(" WHERE " + MapColumn("P1999_14_218") + "=?");
                    Command.Parameters.Clear();
				    Command.Parameters.Add("@P1999_14_218", MapType("P1999_14_218")).Value = id;
                }

                Command.CommandText = commandText.ToString();
                DataReader = Command.ExecuteReader();
                // An empty result closes the reader and gives null rather than an empty
                // dictionary.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }

            DataReader.Read();

            // i walks the select list in order, so each read must stay in step with the Append
            // calls above.
            int i = 0;
			item["P1999_14_217"] = DataReader[i++];
			item["P1999_14_218"] = DataReader[i++];
			item["P1999_14_220"] = DataReader[i++];
			item["P1999_14_413"] = DataReader[i++];
			// A null P1999_14_219 becomes Guid.Empty, so callers always get a Guid here, also for
			// rows without a parent.
			item["P1999_14_219"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
			item["P1999_14_221"] = DataReader[i++];
			item["P1999_14_224"] = DataReader[i++];
			item["P1999_14_225"] = DataReader[i++];
			item["P1999_14_222"] = DataReader[i++];
			item["P1999_14_223"] = DataReader[i++];
			item["P1999_14_412"] = DataReader[i++];
			item["P1999_14_407"] = DataReader[i++];
			item["P1999_14_408"] = DataReader[i++];
			// A null P1999_14_409 falls back to column 1, the P1999_14_218 value; a row with id 12
			// and no 409 value yields 12 here.
			item["P1999_14_409"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
			item["P1999_14_410"] = DataReader[i++];
			item["P1999_14_411"] = DataReader[i++];

            DataReader.Close();

            return item;
        }

        /// <summary>
        /// 向表中插入一个新相册分类记录。
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            // Fills derived columns in the item before the insert. P1999_14_226 gets the next
            // order number, P1999_14_228 starts as a one-entry language list, and P1999_14_227
            // gets the ancestor path for the parent in P1999_14_219. The dictionary is changed in
            // place, and Dictionary.Add throws if the caller already supplied P1999_14_226 or
            // P1999_14_228.
            Command.Parameters.Clear();

            // On an empty table or an all-null column MAX is NULL, and NULL + 1 stays NULL; it
            // arrives as DBNull and becomes 1. Otherwise a maximum of 7 gives 8.
            Command.CommandText = "SELECT MAX(" + MapColumn("P1999_14_226") + ") + 1 FROM "
                + MapTable("O1999_14");
            object sortid = Command.ExecuteScalar();
            if (sortid == DBNull.Value) item.Add("P1999_14_226", 1);
            else item.Add("P1999_14_226", sortid);
            // Bars on both sides of Lang let the LIKE '%|Lang|%' filter in List and GetRecordCount
            // find this row, and let Modify append further languages.
            item.Add("P1999_14_228", "|" + Lang + "|");

            // An explicit DBNull parent gives the root path "0". Only a non-null parent Guid
            // triggers the walk up the tree.
            if (item.ContainsKey("P1999_14_219"))
            {
                if (item["P1999_14_219"] == DBNull.Value) item["P1999_14_227"] = "0";
                else
                {
                    Command.Parameters.Clear();
					// One parameter is added without a value and reused; each pass of the loop
					// sets it to the Guid being looked up.
					Command.Parameters.Add("@P1999_14_217", MapType("P1999_14_217"));
                    string sortstatus = "";
                    object fatherid = item["P1999_14_219"];
                    // Walks from the parent up to the root. Each pass reads one row by its Guid,
                    // keeps that row's parent Guid for the next pass, and prepends that row's
                    // P1999_14_218 id. For a parent with id 7 whose own parent has id 3 and no
                    // parent, sortstatus becomes ".7" and then ".3.7", giving the path "0.3.7".
                    // The walk ends at a DBNull parent or at a Guid with no row.
                    while (!Convert.IsDBNull(fatherid))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_14_219") + ","
                            + MapColumn("P1999_14_218") + " FROM " + MapTable("O1999_14") + " WHERE "
							+ MapColumn("P1999_14_217") + "=?";
						Command.Parameters["@P1999_14_217"].Value = fatherid;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        fatherid = DataReader[0];
                        object newfatherid = DataReader[1];
                        DataReader.Close();

                        sortstatus = "." + newfatherid + sortstatus;
                    }
                    // The stored path lists the row's ancestors but not the row itself; the row's
                    // own id enters only the paths of its children.
                    item["P1999_14_227"] = "0" + sortstatus;
                }
            }
            else
            {
                // A missing parent key is written as DBNull, so the insert still sets the parent
                // column explicitly.
                item["P1999_14_219"] = DBNull.Value;
                item["P1999_14_227"] = "0";
            }

            //推荐
            if (item.ContainsKey("P1999_14_229"))
            {
                // The P1999_14_229 flag is stored only through P1999_14_222. True gives the next
                // value after the current maximum (1 on an empty column), and false stores 0. The
                // flag key is then removed so it is not inserted as a column.
                if (Convert.ToBoolean(item["P1999_14_229"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_14_222") + ") + 1 FROM " + MapTable("O1999_14");
                    object holdsortid = Command.ExecuteScalar();
                    if (holdsortid == DBNull.Value) item["P1999_14_222"] = 1;
                    else item["P1999_14_222"] = holdsortid;
                }
                else
                {
                    item["P1999_14_222"] = 0;
                }

                item.Remove("P1999_14_229");
            }

            //专辑
            if (item.ContainsKey("P1999_14_230"))
            {
                // Same scheme for the P1999_14_230 flag, stored as the next P1999_14_223 value or
                // as 0, with the flag key removed afterwards.
                if (Convert.ToBoolean(item["P1999_14_230"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_14_223") + ") + 1 FROM " + MapTable("O1999_14");
                    object bigsortid = Command.ExecuteScalar();
                    if (bigsortid == DBNull.Value) item["P1999_14_223"] = 1;
                    else item["P1999_14_223"] = bigsortid;
                }
                else
                {
                    item["P1999_14_223"] = 0;
                }

                item.Remove("P1999_14_230");
            }

            // PrepareParameters gets the cleared parameter list and both builders, and the INSERT
            // uses the column and value text it writes. It must run after every change to item
            // above.
            StringBuilder columnNames = new StringBuilder();
            StringBuilder columnValues = new StringBuilder();
            Command.Parameters.Clear();
            PrepareParameters(columnNames, columnValues, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1999_14") + "("
                + columnNames + ") VALUES(" + columnValues + ")";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 修改相册分类。
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Applies changes to the row whose P1999_14_218 is id, in steps. It copies some values
            // into O1999_6, rejects a parent that would lie in the row's own subtree, and adds
            // Lang to P1999_14_228. It then recomputes the path and rewrites descendant paths,
            // turns the 229/230 flags into order values, and finally updates O1999_14 with what is
            // left in changes. The changes dictionary is altered in place.
            Command.Parameters.Clear();

            string attribChanges = null;
            // The name key is looked up as P1999_14_220 with Lang appended, and the O1999_6 column
            // is mapped with Lang as well.
            if (changes.ContainsKey(string.Format("{0}{1}", "P1999_14_220", Lang)))
            {
                // Parameters are added in the same order as their placeholders are appended to
                // attribChanges, because OleDb matches ? by position. The row key parameter is
                // added last to match the WHERE.
                Command.Parameters.Add("@P1999_6_104", MapType("P1999_6_104")).Value = changes[string.Format("{0}{1}", "P1999_14_220", Lang)];
                attribChanges = MapColumn("P1999_6_104", Lang) + "=?";
            }

            //图片
            if (changes.ContainsKey("P1999_14_407"))
            {
                Command.Parameters.Add("@P1999_6_375", MapType("P1999_6_375")).Value = changes["P1999_14_407"];
                // attribChanges starts null, so a comma is added only after an earlier assignment;
                // two present keys give "a=?,b=?".
                if (attribChanges != null) attribChanges += ",";
                attribChanges += MapColumn("P1999_6_375") + "=?";
            }

            //专辑图片
            if (changes.ContainsKey("P1999_14_408"))
            {
                Command.Parameters.Add("@P1999_6_376", MapType("P1999_6_376")).Value = changes["P1999_14_408"];
                if (attribChanges != null) attribChanges += ",";
                attribChanges += MapColumn("P1999_6_376") + "=?";
            }

            //大图片
            if (changes.ContainsKey("P1999_14_409"))
            {
                Command.Parameters.Add("@P1999_6_377", MapType("P1999_6_377")).Value = changes["P1999_14_409"];
                if (attribChanges != null) attribChanges += ",";
                attribChanges += MapColumn("P1999_6_377") + "=?";
            }

            //封面图片
            if (changes.ContainsKey("P1999_14_410"))
            {
                Command.Parameters.Add("@P1999_6_378", MapType("P1999_6_378")).Value = changes["P1999_14_410"];
                if (attribChanges != null) attribChanges += ",";
                attribChanges += MapColumn("P1999_6_378") + "=?";
            }

            // O1999_6 is updated only when at least one of the keys above was present.
            if (attribChanges != null)
            {
                // id is an int and is concatenated into the SQL text. The Guid found is bound as
                // the last parameter, after the SET parameters, to fill the final ?.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_14_217") + " FROM " + MapTable("O1999_14"
                    ) + " WHERE " + MapColumn("P1999_14_218") + "=" + id;
                Command.Parameters.Add("@P1999_6_92", MapType("P1999_6_92")).Value = Command.ExecuteScalar();

                Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + attribChanges + " WHERE "
                    + MapColumn("P1999_6_92") + "=?";
                Command.ExecuteNonQuery();
            }


            //上级
            if (changes.ContainsKey("P1999_14_219") && !Convert.IsDBNull(changes["P1999_14_219"]))
            {
                Command.Parameters.Clear();

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_14") + " WHERE " + MapColumn("P1999_14_217") + "=? AND (" + MapColumn("P1999_14_218")
                    + "=" + id + " OR " + MapColumn("P1999_14_227") + " LIKE '%."
                    + id + "' OR " + MapColumn("P1999_14_227") + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P1999_14_217", MapType("P1999_14_217")).Value = changes["P1999_14_219"];

                // A parent inside the row's own subtree is dropped without error: the old parent
                // stays, and the rest of Modify still runs.
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0) changes.Remove("P1999_14_219");
            }

            // The language list looks like "|A|"; when Lang is missing it is appended with its
            // closing bar, so "|A|" becomes "|A|B|". changes.Add throws if changes already holds
            // P1999_14_228 in that case.
            Command.Parameters.Clear();

            // This id parameter stays bound for the path lookup in the parent step below, which
            // reuses the same parameter list.
            Command.Parameters.Add("@P1999_14_218", MapType("P1999_14_218")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_14_228")
                + " FROM " + MapTable("O1999_14") + " WHERE " + MapColumn("P1999_14_218") + "=?";
            string langs = Convert.ToString(Command.ExecuteScalar());
            if (!langs.Contains("|" + Lang + "|"))
            {
                changes.Add("P1999_14_228", langs + Lang + "|");
            }

            //上级
            if (changes.ContainsKey("P1999_14_219"))
            {
                // fatherSort is the row's current path. It is read before anything changes so the
                // old prefix of the descendants can be rebuilt.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_14_227") + " FROM " + MapTable("O1999_14")
                    + " WHERE " + MapColumn("P1999_14_218") + "=?";
                object fatherSort = Command.ExecuteScalar();

                // A DBNull parent moves the row to the root with path "0"; otherwise the same walk
                // as in Add builds the new path.
                if (changes["P1999_14_219"] == DBNull.Value) changes["P1999_14_227"] = "0";
                else
                {
                    Command.Parameters.Clear();
					Command.Parameters.Add("@P1999_14_217", MapType("P1999_14_217"));
                    string sortstatus = "";
                    object fatherid = changes["P1999_14_219"];
                    while (!Convert.IsDBNull(fatherid))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_14_219") + ","
                            + MapColumn("P1999_14_218") + " FROM " + MapTable("O1999_14") + " WHERE "
							+ MapColumn("P1999_14_217") + "=?";
						Command.Parameters["@P1999_14_217"].Value = fatherid;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        fatherid = DataReader[0];
                        object newfatherid = DataReader[1];
                        DataReader.Close();

                        sortstatus = "." + newfatherid + sortstatus;
                    }
                    changes["P1999_14_227"] = "0" + sortstatus;
                }

                string oldsort = fatherSort + "." + id;
                string newsort = changes["P1999_14_227"] + "." + id;
                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET "
                    + MapColumn("P1999_14_227") + "='" + newsort + "' + Right(" + MapColumn("P1999_14_227") + ",Len("
					+ MapColumn("P1999_14_227") + ") - " + oldsort.Length + ") WHERE " + MapColumn("P1999_14_227") + "='" + oldsort + "' OR " + MapColumn("P1999_14_227") + " LIKE '"
                    + oldsort + ".%'";
                Command.ExecuteNonQuery();
            }

            //推荐
            if (changes.ContainsKey("P1999_14_229"))
            {
                // As in Add, the flag becomes the next P1999_14_222 value or 0, and is removed
                // before the update. Setting it true again on a row that already has a value moves
                // that row to the end of the order.
                if (Convert.ToBoolean(changes["P1999_14_229"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_14_222") + ") + 1 FROM " + MapTable("O1999_14");
                    object holdsortid = Command.ExecuteScalar();
                    if (holdsortid == DBNull.Value) changes["P1999_14_222"] = 1;
                    else changes["P1999_14_222"] = holdsortid;
                }
                else
                {
                    changes["P1999_14_222"] = 0;
                }

                changes.Remove("P1999_14_229");
            }

            //专辑
            if (changes.ContainsKey("P1999_14_230"))
            {
                // Same handling for the P1999_14_230 flag and P1999_14_223.
                if (Convert.ToBoolean(changes["P1999_14_230"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_14_223") + ") + 1 FROM " + MapTable("O1999_14");
                    object bigsortid = Command.ExecuteScalar();
                    if (bigsortid == DBNull.Value) changes["P1999_14_223"] = 1;
                    else changes["P1999_14_223"] = bigsortid;
                }
                else
                {
                    changes["P1999_14_223"] = 0;
                }

                changes.Remove("P1999_14_230");
            }

            // PrepareParameters appends the SET list and its parameters from changes. The id
            // parameter is added after them so it fills the trailing WHERE ?.
            StringBuilder commandText = new StringBuilder("UPDATE " + MapTable("O1999_14") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(commandText, changes);

            Command.Parameters.Add("@P1999_14_218", MapType("P1999_14_218")).Value = id;
			Command.CommandText = commandText + " WHERE " + MapColumn("P1999_14_218") + "=?";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 删除相册分类。
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1999_14")
                + " WHERE " + MapColumn("P1999_14_218") + "=? OR "
                + MapColumn("P1999_14_227") + " LIKE '%." + id
                + "' OR " + MapColumn("P1999_14_227") + " LIKE '%." + id + ".%'";

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_14_218", MapType("P1999_14_218")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 移动相册分类：按排序。
        /// </summary>
        public void Move(int from, int to)
        {
            // Places row from at the position of row to. It takes the parent and path of to, its
            // descendants' paths follow, and P1999_14_226 is shifted. Nothing happens when the ids
            // are equal or when to lies in the subtree of from. Note the locals: fromsortid ends
            // up holding to's order value and tosortid holds from's.
            if (from == to) return;

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_14_218", MapType("P1999_14_218"));

            // Checks whether the path of row to contains from, i.e. whether to is a descendant of
            // from. Taking that row's parent would place from under its own subtree, so the method
            // returns.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_14") + " WHERE "
                    + MapColumn("P1999_14_218") + "=? AND (" + MapColumn("P1999_14_227") + " LIKE '%." + from
                    + "' OR " + MapColumn("P1999_14_227") + " LIKE '%." + from + ".%')";
            Command.Parameters["@P1999_14_218"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0) return;

            // The parameter still holds to, so this reads to's parent Guid and order value. Both
            // rows must exist, because the reads below use the columns without checking Read's
            // result.
            Command.CommandText = "SELECT " + MapColumn("P1999_14_219") + "," + MapColumn("P1999_14_226")
                + " FROM " + MapTable("O1999_14") + " WHERE " + MapColumn("P1999_14_218") + "=?";
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object fatherid = DataReader[0];
            int fromsortid = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            // The parameter now holds from: idfrom equals from, and tosortid is from's current
            // order value.
            Command.CommandText = "SELECT " + MapColumn("P1999_14_218")
                + "," + MapColumn("P1999_14_226") + " FROM " + MapTable("O1999_14") + " WHERE "
                + MapColumn("P1999_14_218") + "=?";
            Command.Parameters["@P1999_14_218"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object idfrom = DataReader[0];
            int tosortid = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_14_227")
                + " FROM " + MapTable("O1999_14") + " WHERE " + MapColumn("P1999_14_218") + "=?";
            // Still bound to from, so oldFatherSort is from's current path.
            object oldFatherSort = Command.ExecuteScalar();

            string newFatherSort;
            // The new path is built from to's parent exactly as in Add: "0" with no parent,
            // otherwise the ancestor walk.
            if (fatherid == DBNull.Value) newFatherSort = "0";
            else
            {
                Command.Parameters.Clear();
				Command.Parameters.Add("@P1999_14_217", MapType("P1999_14_217"));
                string sortstatus = "";
                object fatherid2 = fatherid;
                while (!Convert.IsDBNull(fatherid2))
                {
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_14_219") + ","
                            + MapColumn("P1999_14_218") + " FROM " + MapTable("O1999_14") + " WHERE "
							+ MapColumn("P1999_14_217") + "=?";
					Command.Parameters["@P1999_14_217"].Value = fatherid2;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows)
                    {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();
                    fatherid2 = DataReader[0];
                    object newfatherid = DataReader[1];
                    DataReader.Close();

                    sortstatus = "." + newfatherid + sortstatus;
                }
                newFatherSort = "0" + sortstatus;
            }

            // Same prefix swap as in Modify: descendants of from trade the prefix
            // "oldFatherSort.from" for "newFatherSort.from".
            string oldTag = oldFatherSort + "." + idfrom;
            string newTag = newFatherSort + "." + idfrom;
            Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_227")
                + "='" + newTag + "' + Right(" + MapColumn("P1999_14_227") + ",Len(" + MapColumn("P1999_14_227")
				+ ") - " + oldTag.Length + ") WHERE " + MapColumn("P1999_14_227") + "='" + oldTag + "' OR " + MapColumn("P1999_14_227") + " LIKE '" + oldTag + ".%'";
            Command.ExecuteNonQuery();

            // Then from itself gets to's parent and the new path; the two parameters are added in
            // the order of the two ? marks.
            Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_219")
                + "=?," + MapColumn("P1999_14_227") + "='" + newFatherSort
                + "' WHERE " + MapColumn("P1999_14_218") + "=?";
            Command.Parameters.Clear();
			Command.Parameters.Add("@P1999_14_219", MapType("P1999_14_219")).Value = fatherid;
			Command.Parameters.Add("@P1999_14_218", MapType("P1999_14_218")).Value = from;
            Command.ExecuteNonQuery();

            // Let T be to's value (fromsortid) and F be from's value (tosortid). If F > T, rows in
            // [T, F) move up one and from takes T. With to at 2 and from at 4, rows 2 and 3 become
            // 3 and 4 and from becomes 2, just before to. The WHERE has no parent filter, so the
            // shift spans all rows.
            if (tosortid > fromsortid)
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_226")
                    + "=" + MapColumn("P1999_14_226") + "+1 WHERE " + MapColumn("P1999_14_226") + ">="
                    + fromsortid + " AND " + MapColumn("P1999_14_226") + " < " + tosortid;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_226")
                    + "=" + fromsortid
                    + " WHERE " + MapColumn("P1999_14_218") + "=?";
                Command.Parameters.Clear();
				Command.Parameters.Add("@P1999_14_218", MapType("P1999_14_218")).Value = from;
                Command.ExecuteNonQuery();
            }
            else if (tosortid == fromsortid)
            {
                // Equal values: every row above T moves up one and from takes T + 1, landing right
                // after to. With both at 5, from gets 6 and the former 6 becomes 7.
                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_226")
                    + "=" + MapColumn("P1999_14_226") + "+1 WHERE " + MapColumn("P1999_14_226") + ">"
                    + fromsortid;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_226")
                    + "=" + (fromsortid + 1)
                    + " WHERE " + MapColumn("P1999_14_218") + "=?";
                Command.Parameters.Clear();
				Command.Parameters.Add("@P1999_14_218", MapType("P1999_14_218")).Value = from;
                Command.ExecuteNonQuery();
            }
            else
            {
                // F < T: rows in (F, T] move down one and from takes T. With from at 2 and to at
                // 4, rows 3 and 4 become 2 and 3 and from becomes 4, just after to.
                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_226")
                    + "=" + MapColumn("P1999_14_226") + "-1 WHERE " + MapColumn("P1999_14_226") + "<="
                    + fromsortid + " AND " + MapColumn("P1999_14_226") + " > " + tosortid;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_226")
                    + "=" + fromsortid
                    + " WHERE " + MapColumn("P1999_14_218") + "=?";
                Command.Parameters.Clear();
				Command.Parameters.Add("@P1999_14_218", MapType("P1999_14_218")).Value = from;
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 移动相册分类：按推荐。
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            // Reorders P1999_14_222: from takes to's value and the rows in between shift to close
            // the gap. There is no subtree check and no parent or path change. A missing row reads
            // as 0, since Convert.ToInt32 turns a null scalar into 0.
            if (from == to) return;

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_14_218", MapType("P1999_14_218"));

            Command.CommandText = "SELECT " + MapColumn("P1999_14_222") + " FROM " + MapTable("O1999_14")
                + " WHERE " + MapColumn("P1999_14_218") + "=?";
            Command.Parameters["@P1999_14_218"].Value = to;
            int tosortid = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1999_14_222") + " FROM " + MapTable("O1999_14")
                + " WHERE " + MapColumn("P1999_14_218") + "=?";
            Command.Parameters["@P1999_14_218"].Value = from;
            int fromsortid = Convert.ToInt32(Command.ExecuteScalar());


            // Moving toward lower values: rows in [to, from) move up one and from takes to's
            // value. With to at 2 and from at 5, rows 2 to 4 become 3 to 5 and from becomes 2. The
            // final UPDATE's parameter still holds from from the second lookup.
            if (fromsortid > tosortid)
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_222")
                    + "=" + MapColumn("P1999_14_222") + "+1 WHERE " + MapColumn("P1999_14_222") + ">="
                    + tosortid + " AND " + MapColumn("P1999_14_222") + " < " + fromsortid;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_222")
                    + "=" + tosortid
                    + " WHERE " + MapColumn("P1999_14_218") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (fromsortid == tosortid)
            {
                // Equal values: all rows above move up one and from takes the next value.
                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_222")
                    + "=" + MapColumn("P1999_14_222") + "+1 WHERE " + MapColumn("P1999_14_222") + ">"
                    + tosortid;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_222")
                    + "=" + (tosortid + 1)
                    + " WHERE " + MapColumn("P1999_14_218") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                // Moving toward higher values: rows in (from, to] move down one and from takes
                // to's value. With from at 2 and to at 4, rows 3 and 4 become 2 and 3 and from
                // becomes 4.
                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_222")
                    + "=" + MapColumn("P1999_14_222") + "-1 WHERE " + MapColumn("P1999_14_222") + "<="
                    + tosortid + " AND " + MapColumn("P1999_14_222") + " > " + fromsortid;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_222")
                    + "=" + tosortid
                    + " WHERE " + MapColumn("P1999_14_218") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 移动相册分类：按专辑。
        /// </summary>
        public void MoveHold(int from, int to)
        {
            // Same procedure as MoveRecommend, applied to P1999_14_223, the order set from the
            // P1999_14_230 flag.
            if (from == to) return;

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_14_218", MapType("P1999_14_218"));

            Command.CommandText = "SELECT " + MapColumn("P1999_14_223") + " FROM " + MapTable("O1999_14")
                + " WHERE " + MapColumn("P1999_14_218") + "=?";
            Command.Parameters["@P1999_14_218"].Value = to;
            int tosortid = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1999_14_223") + " FROM " + MapTable("O1999_14")
                + " WHERE " + MapColumn("P1999_14_218") + "=?";
            Command.Parameters["@P1999_14_218"].Value = from;
            int fromsortid = Convert.ToInt32(Command.ExecuteScalar());


            // Same three cases as MoveRecommend; the shared parameter still holds from when each
            // final UPDATE runs.
            if (fromsortid > tosortid)
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_223")
                    + "=" + MapColumn("P1999_14_223") + "+1 WHERE " + MapColumn("P1999_14_223") + ">="
                    + tosortid + " AND " + MapColumn("P1999_14_223") + " < " + fromsortid;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_223")
                    + "=" + tosortid
                    + " WHERE " + MapColumn("P1999_14_218") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (fromsortid == tosortid)
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_223")
                    + "=" + MapColumn("P1999_14_223") + "+1 WHERE " + MapColumn("P1999_14_223") + ">"
                    + tosortid;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_223")
                    + "=" + (tosortid + 1)
                    + " WHERE " + MapColumn("P1999_14_218") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_223")
                    + "=" + MapColumn("P1999_14_223") + "-1 WHERE " + MapColumn("P1999_14_223") + "<="
                    + tosortid + " AND " + MapColumn("P1999_14_223") + " > " + fromsortid;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1999_14") + " SET " + MapColumn("P1999_14_223")
                    + "=" + tosortid
                    + " WHERE " + MapColumn("P1999_14_218") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 从表中提取相册分类信息，返回DataTable。pageSize=-1：所有记录。
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Builds a DataTable typed through MapCSType with the bare keys as column names. It
            // selects rows whose P1999_14_228 contains the current Lang, optionally narrowed by
            // condition and ordered by sort, and pages in memory. A page or pageSize of -1 returns
            // every row.
            DataTable dt = new DataTable();
			dt.Columns.Add("P1999_14_217", MapCSType("P1999_14_217"));
			dt.Columns.Add("P1999_14_218", MapCSType("P1999_14_218"));
			dt.Columns.Add("P1999_14_219", MapCSType("P1999_14_219"));
			dt.Columns.Add("P1999_14_220", MapCSType("P1999_14_220"));
			dt.Columns.Add("P1999_14_413", MapCSType("P1999_14_413"));
			dt.Columns.Add("P1999_14_221", MapCSType("P1999_14_221"));
			dt.Columns.Add("P1999_14_222", MapCSType("P1999_14_222"));
			dt.Columns.Add("P1999_14_223", MapCSType("P1999_14_223"));
			dt.Columns.Add("P1999_14_412", MapCSType("P1999_14_412"));
			dt.Columns.Add("P1999_14_407", MapCSType("P1999_14_407"));
			dt.Columns.Add("P1999_14_408", MapCSType("P1999_14_408"));
			dt.Columns.Add("P1999_14_409", MapCSType("P1999_14_409"));
			dt.Columns.Add("P1999_14_410", MapCSType("P1999_14_410"));
			dt.Columns.Add("P1999_14_411", MapCSType("P1999_14_411"));

            Command.Parameters.Clear();

            StringBuilder commandText = new StringBuilder("");
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;

                // The caller's condition is wrapped in parentheses so an OR inside it cannot
                // bypass the language filter.
                commandText.Append(" WHERE P1999_14_228 LIKE '%|" + Lang + "|%' AND ");
                commandText.Append("(" + condition + ")");

                // Replaces the first term of the form "P1999_14_229 = true/false/0/1" (case
                // ignored, one optional space around =) with a test on P1999_14_222, the column
                // Add and Modify derive from that flag. True or 1 gives "P1999_14_222>0", and
                // false or 0 gives "P1999_14_222=0". So "(P1999_14_229=1 AND x)" becomes
                // "(P1999_14_222>0 AND x)". The term must follow a space or "(" and end at a
                // space, ")" or the end of the text.
                m = Regex.Match(commandText.ToString(),
                    @"(?<=(^|\s|\())P1999_14_229\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    // Remove then Insert at the same index swaps the matched text in place; the
                    // index stays valid because nothing before it changes.
                    commandText.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                    {
                        commandText.Insert(m.Index, "P1999_14_222>0");
                    }
                    else
                    {
                        commandText.Insert(m.Index, "P1999_14_222=0");
                    }
                }

                // Same substitution for the P1999_14_230 term, tested against P1999_14_223; it
                // runs on the text already rewritten above.
                m = Regex.Match(commandText.ToString(),
                    @"(?<=(^|\s|\())P1999_14_230\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    commandText.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                    {
                        commandText.Insert(m.Index, "P1999_14_223>0");
                    }
                    else
                    {
                        commandText.Insert(m.Index, "P1999_14_223=0");
                    }
                }

                // ParseCondition receives the builder only after both substitutions.
                ParseCondition(commandText, "");
            }
            else
            {
				commandText.Append(" WHERE " + MapColumn("P1999_14_228") + " LIKE '%|" + Lang + "|%'");
            }

            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
				// Without a sort the rows come in P1999_14_226 order, the ordering Add assigns and
				// Move shifts.
				sort = " ORDER BY " + MapColumn("P1999_14_226") + " ASC";
            }

            StringBuilder cmdText = new StringBuilder("SELECT");
            // TOP fetches only the rows up to the end of the requested page: page 3 with pageSize
            // 10 fetches at most 30 rows, and the loop skips the first 20.
            if (page > 0 && pageSize > 0)
            {
                cmdText.Append(" TOP " + page * pageSize);
            }
			cmdText.Append(" " + MapColumn("P1999_14_217"));
			cmdText.Append("," + MapColumn("P1999_14_218"));
			cmdText.Append("," + MapColumn("P1999_14_219"));
			cmdText.Append("," + MapColumn("P1999_14_220", Lang));
			cmdText.Append("," + MapColumn("P1999_14_413"));
			cmdText.Append("," + MapColumn("P1999_14_221", Lang));
			cmdText.Append("," + MapColumn("P1999_14_222"));
			cmdText.Append("," + MapColumn("P1999_14_223"));
			cmdText.Append("," + MapColumn("P1999_14_412"));
			cmdText.Append("," + MapColumn("P1999_14_407"));
			cmdText.Append("," + MapColumn("P1999_14_408"));
			cmdText.Append("," + MapColumn("P1999_14_409"));
			cmdText.Append("," + MapColumn("P1999_14_410"));
			cmdText.Append("," + MapColumn("P1999_14_411"));
			cmdText.Append(" FROM " + MapTable("O1999_14"));

            cmdText.Append(commandText + sort);

            Command.CommandText = cmdText.ToString();

            int i = 0;
            int j = 0;
            // start counts the rows to skip. With page 0 and a positive pageSize, start is
            // negative, so nothing is skipped and the first pageSize rows are returned.
            int start = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {

                // Paging applies unless page or pageSize is -1. Rows before start are counted and
                // skipped, and reading stops once pageSize rows have been added, so a pageSize of
                // 0 yields an empty table.
                if (page != -1 && pageSize != -1)
                {
                    if (i < start)
                    {
                        i++;
                        continue;
                    }

                    if (j == pageSize) break;
                }


                DataRow row = dt.NewRow();
                int k = 0;
                
				// k follows the select list above, where P1999_14_219 comes before P1999_14_220,
				// unlike Get; it must stay in step with those Append calls.
				row["P1999_14_217"] = DataReader[k++];
				row["P1999_14_218"] = DataReader[k++];
				// Same null replacements as Get: a missing parent becomes Guid.Empty, and a
				// missing 409 value falls back to the P1999_14_218 id in column 1.
				row["P1999_14_219"] = DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]; k++;
				row["P1999_14_220"] = DataReader[k++];
				row["P1999_14_413"] = DataReader[k++];
				row["P1999_14_221"] = DataReader[k++];
				row["P1999_14_222"] = DataReader[k++];
				row["P1999_14_223"] = DataReader[k++];
				row["P1999_14_412"] = DataReader[k++];
				row["P1999_14_407"] = DataReader[k++];
				row["P1999_14_408"] = DataReader[k++];
				row["P1999_14_409"] = DataReader[k] == DBNull.Value ? DataReader[1] : DataReader[k]; k++;
				row["P1999_14_410"] = DataReader[k++];
				row["P1999_14_411"] = DataReader[k++];

                dt.Rows.Add(row);
                j++;
            }

            // Runs after normal loop end and after the early break alike, so the reader is closed
            // before the shared Command is used again.
            DataReader.Close();

            return dt;
        }

        /// <summary>
        /// 取符合条件的相册分类记录数。
        /// </summary>
        public int GetRecordCount(string condition)
        {
            // Counts rows with the same language filter and parenthesised condition as List. The
            // P1999_14_229 and P1999_14_230 substitutions List makes are not applied here, so such
            // terms reach ParseCondition unchanged.
            Command.Parameters.Clear();

            StringBuilder commandText = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                commandText.Append(" WHERE P1999_14_228 LIKE '%|" + Lang + "|%' AND ");
                commandText.Append("(" + condition + ")");
                ParseCondition(commandText, "");
            }
            else
            {
			    commandText.Append(" WHERE " + MapColumn("P1999_14_228") + " LIKE '%|" + Lang + "|%'");
            }

			// The WHERE text built above starts with a space, so it joins directly after the table
			// name.
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_14") + commandText;

            return Convert.ToInt32(Command.ExecuteScalar());
        }

    }
}
