/*
 * Reads and writes rows of table O2218_3 as a tree. P2218_3_127 holds the P2218_3_125 of a row's
 * parent, and P2218_3_135 holds the row's ancestors' P2218_3_126 values as a dot path that starts
 * with "0". Add, Modify and Move rebuild that path by walking up the parent links. Modify and Move
 * rewrite descendants' paths by prefix, while Delete and the loop checks find descendants with
 * LIKE on the path. Move, MoveRecommend and MoveHold renumber three integer orderings
 * (P2218_3_134, P2218_3_130, P2218_3_131) across the whole table. All methods share the inherited
 * Command and DataReader, so each reader is closed before the next execute, and parameters are
 * cleared or rebound before new text is run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using QuanoRen.PictureModule.Dal;

namespace QuanoRen.PictureModule.OleDb
{
	/// <summary>
	/// Uses OleDbBase for Command, DataReader, Lang and the Map* helpers, whose results are spliced
	/// into the SQL as table names, column names and parameter types.
	/// </summary>
	public class PictureCategory : OleDbBase, IPictureCategory, IDalBase
	{
        /// <summary>
        /// Explicit interface implementation that forwards both get and set to base.CheckRight.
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

		/// <summary>
		/// Looks up the P2218_3_126 value of the row whose P2218_3_125 equals guid and casts it to
		/// int.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_3_125", MapType("P2218_3_125")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2218_3_126") + " FROM " + MapTable("O2218_3") + " WHERE " + MapColumn("P2218_3_125") + "=?";
            // ExecuteScalar yields null when no row matches, and that case is returned as 0 rather
            // than thrown.
            object result = Command.ExecuteScalar();
            if (result == null)
            {
                return 0;
            }
            return (int)result;
		}

		/// <summary>
		/// Reverse of GetInnerIDFromGuid: finds P2218_3_125 by P2218_3_126 and returns Guid.Empty
		/// when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_3_126", MapType("P2218_3_126")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2218_3_125") + " FROM " + MapTable("O2218_3") + " WHERE " + MapColumn("P2218_3_126") + "=?";
            object result = Command.ExecuteScalar();
            if (result == null)
            {
                return Guid.Empty;
            }
            return (Guid)result;
		}

		/// <summary>
		/// Returns one row as a dictionary keyed by the unmapped column keys, or null when nothing
		/// matches. A string id is first tried against P2218_3_314. A Guid, or a string shaped like
		/// one, is matched on P2218_3_125, and anything else is matched on P2218_3_126.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			// The order of the appended columns fixes the reader indexes used at the end, so
			// adding or moving a column means changing the i sequence to match.
			StringBuilder selectCmd = new StringBuilder("SELECT TOP 1");
            selectCmd.Append(" " + MapColumn("P2218_3_125"));
            selectCmd.Append("," + MapColumn("P2218_3_126"));
            selectCmd.Append("," + MapColumn("P2218_3_128", Lang));
            selectCmd.Append("," + MapColumn("P2218_3_318"));
            selectCmd.Append("," + MapColumn("P2218_3_127"));
            selectCmd.Append("," + MapColumn("P2218_3_129", Lang));
            selectCmd.Append("," + MapColumn("P2218_3_132", Lang));
            selectCmd.Append("," + MapColumn("P2218_3_133", Lang));
            selectCmd.Append("," + MapColumn("P2218_3_130"));
            selectCmd.Append("," + MapColumn("P2218_3_131"));
            selectCmd.Append("," + MapColumn("P2218_3_317"));
            selectCmd.Append("," + MapColumn("P2218_3_312"));
            selectCmd.Append("," + MapColumn("P2218_3_313"));
            selectCmd.Append("," + MapColumn("P2218_3_314"));
            selectCmd.Append("," + MapColumn("P2218_3_315"));
            selectCmd.Append("," + MapColumn("P2218_3_316"));
			selectCmd.Append(" FROM " + MapTable("O2218_3"));
			bool found = false;
			if (id is string)
			{
				Command.CommandText = selectCmd + " WHERE " + MapColumn("P2218_3_314") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_3_314", MapType("P2218_3_314")).Value = id;
                DataReader = Command.ExecuteReader();
				// On a hit the reader stays open and found skips the second query, so the same
				// reader is read at the end.
				if (DataReader.HasRows)
				{
					found = true;
				}
				else
				{
					// The reader must be closed before Command can execute again for the fallback
					// lookups.
					DataReader.Close();
					// Accepts 32 hex digits in 8-4-4-4-12 groups with optional hyphens and braces.
					// A digits-only string stays a string and is matched on P2218_3_126. Any other
					// string returns null without a second query.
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
				// Non-string ids such as int skip the P2218_3_314 attempt and come straight here.
				if (id is Guid)
				{
	                selectCmd.Append(" WHERE " + MapColumn("P2218_3_125") + "=?");
	                Command.Parameters.Clear();
	                Command.Parameters.Add("@P2218_3_125", MapType("P2218_3_125")).Value = id;
				}
				else
				{
	                selectCmd.Append(" WHERE " + MapColumn("P2218_3_126") + "=?");
	                Command.Parameters.Clear();
	                Command.Parameters.Add("@P2218_3_126", MapType("P2218_3_126")).Value = id;
				}
				Command.CommandText = selectCmd.ToString();
				DataReader = Command.ExecuteReader();
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
			}
            // Reads only the first row; the indexes follow the select list above, where
            // P2218_3_127 is the fifth column.
            DataReader.Read();
			int i = 0;
            data["P2218_3_125"] = DataReader[i++];
            data["P2218_3_126"] = DataReader[i++];
            data["P2218_3_128"] = DataReader[i++];
            data["P2218_3_318"] = DataReader[i++];
            // A null parent link is handed back as Guid.Empty, so callers compare against
            // Guid.Empty rather than DBNull.
            data["P2218_3_127"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]);
            i++;
            data["P2218_3_129"] = DataReader[i++];
            data["P2218_3_132"] = DataReader[i++];
            data["P2218_3_133"] = DataReader[i++];
            data["P2218_3_130"] = DataReader[i++];
            data["P2218_3_131"] = DataReader[i++];
            data["P2218_3_317"] = DataReader[i++];
            data["P2218_3_312"] = DataReader[i++];
            data["P2218_3_313"] = DataReader[i++];
            // When P2218_3_314 is null, the row's P2218_3_126 value (index 1) is returned in its
            // place.
            data["P2218_3_314"] = (DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]);
            i++;
            data["P2218_3_315"] = DataReader[i++];
            data["P2218_3_316"] = DataReader[i++];
			DataReader.Close();
			return data;
		}

		/// <summary>
		/// Inserts a new row. It fills in the order number, the language list, the parent path and
		/// the two flag-derived numbers, and then builds the INSERT from the dictionary.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
            Command.Parameters.Clear();
            // New rows go to the end of the P2218_3_134 order; with a current maximum of 7 the
            // query returns 8, and an empty table gives DBNull, which becomes 1.
            Command.CommandText = "SELECT MAX(" + MapColumn("P2218_3_134") + ") + 1 FROM " + MapTable("O2218_3");
			object v = Command.ExecuteScalar();
			if (v == DBNull.Value)
			{
                // Dictionary.Add throws on a duplicate key, so callers must not pass P2218_3_134
                // or P2218_3_136 themselves.
                item.Add("P2218_3_134", 1);
			}
			else
			{
                item.Add("P2218_3_134", v);
			}

            // The language list is stored pipe-delimited, e.g. "|en|", so List and GetRecordCount
            // can match it with LIKE '%|en|%'.
            item.Add("P2218_3_136", "|" + Lang + "|");

			if (item.ContainsKey("P2218_3_127"))
			{
				if (item["P2218_3_127"] != DBNull.Value)
				{
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_3_125", MapType("P2218_3_125"));
					string path = "";
					v = item["P2218_3_127"];
					// Walks up from the given parent, prepending each ancestor's P2218_3_126. For
					// example, parent 9 whose parent is 3, with 3 having no parent, gives ".3.9"
					// and a stored path of "0.3.9". The walk stops at a null parent link or at a
					// P2218_3_125 with no row.
					while (!Convert.IsDBNull(v))
					{
                        Command.CommandText =
                            "SELECT TOP 1 " + MapColumn("P2218_3_127") +
                            "," + MapColumn("P2218_3_126") +
                            " FROM " + MapTable("O2218_3") +
                            " WHERE " + MapColumn("P2218_3_125") + "=?";
						Command.Parameters["@P2218_3_125"].Value = v;
                        DataReader = Command.ExecuteReader();
						if (!DataReader.HasRows)
						{
							DataReader.Close();
							break;
						}
						DataReader.Read();
						v = DataReader[0];
						object c = DataReader[1];
						DataReader.Close();
						path = "." + c + path;
					}
                    // A missing or null parent yields the root path "0", and the parent column is
                    // forced to DBNull so the insert always has both keys.
                    item["P2218_3_135"] = "0" + path;
				}
				else
				{
                    item["P2218_3_127"] = DBNull.Value;
                    item["P2218_3_135"] = "0";
				}
			}
			else
			{
                item["P2218_3_127"] = DBNull.Value;
                item["P2218_3_135"] = "0";
			}
            // P2218_3_137 and P2218_3_138 are boolean inputs rather than columns. True puts the
            // row last in the P2218_3_130 or P2218_3_131 order (MAX+1, or 1 on an empty table),
            // and false stores 0.
            if (item.ContainsKey("P2218_3_137"))
			{
				if (Convert.ToBoolean(item["P2218_3_137"]))
				{
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2218_3_130") + ") + 1 FROM " + MapTable("O2218_3");
                    object o = Command.ExecuteScalar();
					if (o == DBNull.Value)
					{
                        item["P2218_3_130"] = 1;
					}
					else
					{
                        item["P2218_3_130"] = o;
					}
				}
				else
				{
                    item["P2218_3_130"] = 0;
				}
                // The flag key is removed so the INSERT built from the dictionary does not name it
                // as a column.
                item.Remove("P2218_3_137");
			}
            if (item.ContainsKey("P2218_3_138"))
			{
				if (Convert.ToBoolean(item["P2218_3_138"]))
				{
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2218_3_131") + ") + 1 FROM " + MapTable("O2218_3");
                    object o = Command.ExecuteScalar();
					if (o == DBNull.Value)
					{
                        item["P2218_3_131"] = 1;
					}
					else
					{
                        item["P2218_3_131"] = o;
					}
				}
				else
				{
                    item["P2218_3_131"] = 0;
				}
                item.Remove("P2218_3_138");
			}

            StringBuilder insertCmdFields = new StringBuilder();
            StringBuilder insertCmdValues = new StringBuilder();
			Command.Parameters.Clear();
			// The INSERT text is assembled from the two builders after PrepareParameters has
			// filled them from the dictionary and set Command's parameters.
			PrepareParameters(insertCmdFields, insertCmdValues, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2218_3") + "(" + insertCmdFields + ") VALUES(" + insertCmdValues + ")";
            Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates row id. Some keys are written to table O2218_4 first. A parent change is
		/// rejected if it would create a loop; otherwise the row and its subtree get new paths. The
		/// flag inputs are turned into order numbers, and the remaining changes are applied to
		/// O2218_3.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
            Command.Parameters.Clear();
			string cmd = null;

            // This key carries the current Lang appended to it, and its value goes to the Lang
            // variant of P2218_4_173.
            if (changes.ContainsKey("P2218_3_128" + Lang))
            {
                // Each of these keys maps to a differently numbered O2218_4 column (P2218_4_173,
                // P2218_4_265 to P2218_4_268), and the SET list grows with commas in the same
                // order the parameters are added.
                Command.Parameters.Add("@P2218_4_173", MapType("P2218_4_173")).Value = changes["P2218_3_128" + Lang];
                cmd = MapColumn("P2218_4_173", Lang) + "=?";
            }
            if (changes.ContainsKey("P2218_3_312"))
            {
                Command.Parameters.Add("@P2218_4_265", MapType("P2218_4_265")).Value = changes["P2218_3_312"];
                if (cmd != null)
                {
                    cmd += ",";
                }
                cmd += MapColumn("P2218_4_265") + "=?";
            }
            if (changes.ContainsKey("P2218_3_313"))
            {
                Command.Parameters.Add("@P2218_4_266", MapType("P2218_4_266")).Value = changes["P2218_3_313"];
                if (cmd != null)
                {
                    cmd += ",";
                }
                cmd += MapColumn("P2218_4_266") + "=?";
            }
            if (changes.ContainsKey("P2218_3_314"))
            {
                Command.Parameters.Add("@P2218_4_267", MapType("P2218_4_267")).Value = changes["P2218_3_314"];
                if (cmd != null)
                {
                    cmd += ",";
                }
                cmd += MapColumn("P2218_4_267") + "=?";
            }
            if (changes.ContainsKey("P2218_3_315"))
            {
                Command.Parameters.Add("@P2218_4_268", MapType("P2218_4_268")).Value = changes["P2218_3_315"];
                if (cmd != null)
                {
                    cmd += ",";
                }
                cmd += MapColumn("P2218_4_268") + "=?";
            }
            if (cmd != null)
            {
                // The O2218_4 row is matched on this row's P2218_3_125. Because OleDb binds ?
                // placeholders by position, the @P2218_4_150 parameter must be added after the SET
                // parameters so it lines up with the last ? in the WHERE clause.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_3_125") + " FROM " + MapTable("O2218_3") + " WHERE " + MapColumn("P2218_3_126") + "=" + id;
                Command.Parameters.Add("@P2218_4_150", MapType("P2218_4_150")).Value = Command.ExecuteScalar();
                Command.CommandText = "UPDATE " + MapTable("O2218_4") + " SET " + cmd + " WHERE " + MapColumn("P2218_4_150") + "=?";
                Command.ExecuteNonQuery();
            }

            // A null parent value skips this check and is handled below as a move to the root.
            if (changes.ContainsKey("P2218_3_127") && !Convert.IsDBNull(changes["P2218_3_127"]))
            {
                Command.Parameters.Clear();
                Command.CommandText =
                    "SELECT COUNT(*) " +
                    "FROM " + MapTable("O2218_3") +
                    " WHERE " + MapColumn("P2218_3_125") + "=? AND " +
                    "(" + MapColumn("P2218_3_126") + "=" + id +
                    " OR " + MapColumn("P2218_3_135") + " LIKE '%." + id + "'" +
                    " OR " + MapColumn("P2218_3_135") + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P2218_3_125", MapType("P2218_3_125")).Value = changes["P2218_3_127"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                {
                    changes.Remove("P2218_3_127");
                }
            }

            // The @P2218_3_126 parameter set here is reused by the old-path query below.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_3_126", MapType("P2218_3_126")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2218_3_136") + " FROM " + MapTable("O2218_3") + " WHERE " + MapColumn("P2218_3_126") + "=?";
			string lang = Convert.ToString(Command.ExecuteScalar());
			// Appends the current language to the row's list when absent, so "|en|" becomes
			// "|en|fr|" when Lang is fr.
			if (!lang.Contains("|" + Lang + "|"))
			{
                changes.Add("P2218_3_136", lang + Lang + "|");
			}

			if (changes.ContainsKey("P2218_3_127"))
			{
                // Runs with the @P2218_3_126 = id parameter still bound from the language query.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_3_135") + " FROM " + MapTable("O2218_3") + " WHERE " + MapColumn("P2218_3_126") + "=?";
                object oldPath = Command.ExecuteScalar();
				if (changes["P2218_3_127"] == DBNull.Value)
				{
                    changes["P2218_3_135"] = "0";
				}
				else
				{
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_3_125", MapType("P2218_3_125"));
					string path = "";
					object v = changes["P2218_3_127"];
					// Same upward walk as in Add, building the new path from the new parent's
					// ancestors.
					while (!Convert.IsDBNull(v))
					{
                        Command.CommandText =
                            "SELECT TOP 1 " + MapColumn("P2218_3_127") +
                            "," + MapColumn("P2218_3_126") +
                            " FROM " + MapTable("O2218_3") +
                            " WHERE " + MapColumn("P2218_3_125") + "=?";
						Command.Parameters["@P2218_3_125"].Value = v;
                        DataReader = Command.ExecuteReader();
						if (!DataReader.HasRows)
						{
							DataReader.Close();
							break;
						}
						DataReader.Read();
						v = DataReader[0];
						object c = DataReader[1];
						DataReader.Close();
						path = "." + c + path;
					}
                    changes["P2218_3_135"] = "0" + path;
				}
				string oldPath2 = oldPath + "." + id;
                string newPath2 = changes["P2218_3_135"] + "." + id;
                Command.CommandText =
                    "UPDATE " + MapTable("O2218_3") +
                    " SET " + MapColumn("P2218_3_135") + "='" + newPath2 + "' + Right(" + MapColumn("P2218_3_135") + ",Len(" + MapColumn("P2218_3_135") + ") - " + oldPath2.Length + ")" +
                    " WHERE " + MapColumn("P2218_3_135") + "='" + oldPath2 + "' OR " + MapColumn("P2218_3_135") + " LIKE '" + oldPath2 + ".%'";
                Command.ExecuteNonQuery();
            }

            // Same flag handling as in Add: true means MAX+1 (or 1), false means 0, and the flag
            // key is removed before the UPDATE is built.
            if (changes.ContainsKey("P2218_3_137"))
			{
				if (Convert.ToBoolean(changes["P2218_3_137"]))
				{
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2218_3_130") + ") + 1 FROM " + MapTable("O2218_3");
                    object o = Command.ExecuteScalar();
					if (o == DBNull.Value)
					{
                        changes["P2218_3_130"] = 1;
					}
					else
					{
                        changes["P2218_3_130"] = o;
					}
				}
				else
				{
                    changes["P2218_3_130"] = 0;
				}
                changes.Remove("P2218_3_137");
			}
			if (changes.ContainsKey("P2218_3_138"))
			{
				if (Convert.ToBoolean(changes["P2218_3_138"]))
				{
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2218_3_131") + ") + 1 FROM " + MapTable("O2218_3");
                    object o = Command.ExecuteScalar();
					if (o == DBNull.Value)
					{
                        changes["P2218_3_131"] = 1;
					}
					else
					{
                        changes["P2218_3_131"] = o;
					}
				}
				else
				{
                    changes["P2218_3_131"] = 0;
				}
                changes.Remove("P2218_3_138");
			}
            StringBuilder updateCmdFieldsAndValues = new StringBuilder("UPDATE " + MapTable("O2218_3") + " SET ");
			Command.Parameters.Clear();
			// PrepareParameters writes the SET list and its parameters first, so the id parameter
			// added next binds to the WHERE placeholder, which comes last.
			PrepareParameters(updateCmdFieldsAndValues, changes);
            Command.Parameters.Add("@P2218_3_126", MapType("P2218_3_126")).Value = id;
            Command.CommandText = updateCmdFieldsAndValues + " WHERE " + MapColumn("P2218_3_126") + "=?";
            Command.ExecuteNonQuery();
		}

		public void Delete(int id)
		{
            Command.CommandText =
                "DELETE FROM " + MapTable("O2218_3") +
                " WHERE " + MapColumn("P2218_3_126") + "=? OR " + MapColumn("P2218_3_135") +
                " LIKE '%." + id + "' OR " + MapColumn("P2218_3_135") + " LIKE '%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_3_126", MapType("P2218_3_126")).Value = id;
            Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Makes from a sibling of to by giving it to's parent and rebuilding paths for from and
		/// its subtree. It then gives from to's P2218_3_134 number, shifting the rows in between.
		/// </summary>
		public void Move(int from, int to)
		{
			if (from == to)
			{
				return;
			}
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_3_126", MapType("P2218_3_126"));
            // Returns when to sits inside from's subtree: moving beside a descendant would make
            // from its own ancestor.
            Command.CommandText =
                "SELECT COUNT(*) FROM " + MapTable("O2218_3") + " WHERE " + MapColumn("P2218_3_126") + "=? AND " +
                "(" + MapColumn("P2218_3_135") + " LIKE '%." + from + "' OR " +
                MapColumn("P2218_3_135") + " LIKE '%." + from + ".%')";
            Command.Parameters["@P2218_3_126"].Value = to;
			if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
			{
				return;
			}

            // Still bound to to: reads to's parent (fatherID) and its order number (_to).
            Command.CommandText =
                "SELECT " + MapColumn("P2218_3_127") + "," + MapColumn("P2218_3_134") + " FROM " + MapTable("O2218_3") +
                " WHERE " + MapColumn("P2218_3_126") + "=?";
            DataReader = Command.ExecuteReader();
            DataReader.Read();
			object fatherID = DataReader[0];
			int _to = Convert.ToInt32(DataReader[1]);
			DataReader.Close();

            Command.CommandText =
                "SELECT " + MapColumn("P2218_3_126") + "," + MapColumn("P2218_3_134") + " FROM " + MapTable("O2218_3") +
                " WHERE " + MapColumn("P2218_3_126") + "=?";
            // Rebinds to from. Despite its name, oldFatherID receives from's own P2218_3_126.
            Command.Parameters["@P2218_3_126"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
			object oldFatherID = DataReader[0];
			int _from = Convert.ToInt32(DataReader[1]);
			DataReader.Close();

            // The parameter still holds from, so this is from's current path.
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_3_135") + " FROM " + MapTable("O2218_3") + " WHERE " + MapColumn("P2218_3_126") + "=?";
			object oldPath = Command.ExecuteScalar();

			string newPath;
			// A null parent on to means from becomes a root row with path "0"; otherwise the path
			// is built by the same upward walk used in Add.
			if (fatherID == DBNull.Value)
			{
				newPath = "0";
			}
			else
			{
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_3_125", MapType("P2218_3_125"));
				string path = "";
				object v = fatherID;
				while (!Convert.IsDBNull(v))
				{
                    Command.CommandText =
                        "SELECT TOP 1 " + MapColumn("P2218_3_127") +
                        "," + MapColumn("P2218_3_126") +
                        " FROM " + MapTable("O2218_3") +
                        " WHERE " + MapColumn("P2218_3_125") + "=?";
					Command.Parameters["@P2218_3_125"].Value = v;
                    DataReader = Command.ExecuteReader();
					if (!DataReader.HasRows)
					{
						DataReader.Close();
						break;
					}
					DataReader.Read();
					v = DataReader[0];
					object c = DataReader[1];
					DataReader.Close();
					path = "." + c + path;
				}
				newPath = "0" + path;
			}

			// Both strings end in from's id, so the prefix UPDATE moves only from's descendants,
			// using the same Right/Len arithmetic as in Modify.
			string oldPath2 = oldPath + "." + oldFatherID;
			string newPath2 = newPath + "." + oldFatherID;
            Command.CommandText =
                "UPDATE " + MapTable("O2218_3") +
                " SET " + MapColumn("P2218_3_135") + "='" + newPath2 + "' + Right(" + MapColumn("P2218_3_135") + ",Len(" + MapColumn("P2218_3_135") + ") - " + oldPath2.Length + ")" +
                " WHERE " + MapColumn("P2218_3_135") + "='" + oldPath2 + "' OR " + MapColumn("P2218_3_135") + " LIKE '" + oldPath2 + ".%'";
            Command.ExecuteNonQuery();

            // from itself gets to's parent and the new path. Parameters are added in placeholder
            // order, so the parent value comes first and the id second.
            Command.CommandText =
                "UPDATE " + MapTable("O2218_3") +
                " SET " + MapColumn("P2218_3_127") + "=?," + MapColumn("P2218_3_135") + "='" + newPath +
                "' WHERE " + MapColumn("P2218_3_126") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_3_127", MapType("P2218_3_127")).Value = fatherID;
            Command.Parameters.Add("@P2218_3_126", MapType("P2218_3_126")).Value = from;
            Command.ExecuteNonQuery();

            // The renumbering is table-wide, not limited to siblings. With _from 7 and _to 3, rows
            // 3 to 6 become 4 to 7 and from becomes 3, so from takes to's slot and to moves up
            // one.
            if (_from > _to)
			{
                Command.CommandText =
                    "UPDATE " + MapTable("O2218_3") +
                    " SET " + MapColumn("P2218_3_134") + "=" + MapColumn("P2218_3_134") + "+1 WHERE " +
                    MapColumn("P2218_3_134") + ">=" + _to + " AND " + MapColumn("P2218_3_134") + " < " + _from;
                Command.ExecuteNonQuery();
                Command.CommandText =
                    "UPDATE " + MapTable("O2218_3") +
                    " SET " + MapColumn("P2218_3_134") + "=" + _to + " WHERE " + MapColumn("P2218_3_126") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_3_126", MapType("P2218_3_126")).Value = from;
                Command.ExecuteNonQuery();
			}
			else
			{
				// When both numbers are equal, every row at or above that number is shifted up by
				// one, including from and to. No separate update is made to from.
				if (_to == _from)
				{
                    Command.CommandText =
                        "UPDATE " + MapTable("O2218_3") +
                        " SET " + MapColumn("P2218_3_134") + "=" + MapColumn("P2218_3_134") + "+1 WHERE " +
                        MapColumn("P2218_3_134") + ">=" + _to;
					Command.ExecuteNonQuery();
				}
				else
				{
                    // With _from 2 and _to 5, rows 3 to 5 become 2 to 4 and from becomes 5, so
                    // from lands just after to's new position 4.
                    Command.CommandText =
                        "UPDATE " + MapTable("O2218_3") +
                        " SET " + MapColumn("P2218_3_134") + "=" + MapColumn("P2218_3_134") + "-1 WHERE " +
                        MapColumn("P2218_3_134") + "<=" + _to + " AND " + MapColumn("P2218_3_134") + " > " + _from;
                    Command.ExecuteNonQuery();
                    Command.CommandText =
                        "UPDATE " + MapTable("O2218_3") +
                        " SET " + MapColumn("P2218_3_134") + "=" + _to + " WHERE " + MapColumn("P2218_3_126") + "=?";
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_3_126", MapType("P2218_3_126")).Value = from;
                    Command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Renumbers P2218_3_130 so from moves to to's position. The parent links and paths are not
		/// touched.
		/// </summary>
		public void MoveRecommend(int from, int to)
		{
			if (from == to)
			{
				return;
			}
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_3_126", MapType("P2218_3_126"));
            Command.CommandText = "SELECT " + MapColumn("P2218_3_130") + " FROM " + MapTable("O2218_3") + " WHERE " + MapColumn("P2218_3_126") + "=?";
            Command.Parameters["@P2218_3_126"].Value = to;
            // Convert.ToInt32 turns a missing row's null into 0, so an unknown id behaves as
            // position 0.
            int _to = Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT " + MapColumn("P2218_3_130") + " FROM " + MapTable("O2218_3") + " WHERE " + MapColumn("P2218_3_126") + "=?";
            Command.Parameters["@P2218_3_126"].Value = from;
            int _from = Convert.ToInt32(Command.ExecuteScalar());

			if (_from > _to)
			{
                Command.CommandText =
                    "UPDATE " + MapTable("O2218_3") +
                    " SET " + MapColumn("P2218_3_130") + "=" + MapColumn("P2218_3_130") + "+1 WHERE " +
                    MapColumn("P2218_3_130") + ">=" + _to + " AND " + MapColumn("P2218_3_130") + " < " + _from;
				Command.ExecuteNonQuery();

				// The @P2218_3_126 parameter still holds from from the second lookup, so only from
				// is set to _to.
				Command.CommandText =
                    "UPDATE " + MapTable("O2218_3") + " SET " + MapColumn("P2218_3_130") + "=" + _to + " WHERE " + MapColumn("P2218_3_126") + "=?";
                Command.ExecuteNonQuery();
			}
			else
			{
				// With equal numbers, e.g. both 4, rows above 4 shift up by one and from is set to
				// 5, placing it directly after to.
				if (_from == _to)
				{
                    Command.CommandText =
                        "UPDATE " + MapTable("O2218_3") +
                        " SET " + MapColumn("P2218_3_130") + "=" + MapColumn("P2218_3_130") + "+1 WHERE " +
                        MapColumn("P2218_3_130") + ">" + _to;
					Command.ExecuteNonQuery();

					Command.CommandText =
                        "UPDATE " + MapTable("O2218_3") + " SET " + MapColumn("P2218_3_130") + "=" + (_to + 1) + " WHERE " + MapColumn("P2218_3_126") + "=?";
					Command.ExecuteNonQuery();
				}
				else
				{
                    // With _from 2 and _to 5, rows 3 to 5 drop by one and from takes 5.
                    Command.CommandText =
                        "UPDATE " + MapTable("O2218_3") +
                        " SET " + MapColumn("P2218_3_130") + "=" + MapColumn("P2218_3_130") + "-1 WHERE " +
                        MapColumn("P2218_3_130") + "<=" + _to + " AND " + MapColumn("P2218_3_130") + " > " + _from;
					Command.ExecuteNonQuery();

					Command.CommandText =
                        "UPDATE " + MapTable("O2218_3") + " SET " + MapColumn("P2218_3_130") + "=" + _to + " WHERE " + MapColumn("P2218_3_126") + "=?";
					Command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Same renumbering as MoveRecommend, applied to P2218_3_131.
		/// </summary>
		public void MoveHold(int from, int to)
		{
			if (from == to)
			{
				return;
			}
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_3_126", MapType("P2218_3_126"));
            // Both lookups reuse one parameter. Its final value is from, which the later UPDATEs
            // rely on.
            Command.CommandText = "SELECT " + MapColumn("P2218_3_131") + " FROM " + MapTable("O2218_3") + " WHERE " + MapColumn("P2218_3_126") + "=?";
            Command.Parameters["@P2218_3_126"].Value = to;
            int _to = Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT " + MapColumn("P2218_3_131") + " FROM " + MapTable("O2218_3") + " WHERE " + MapColumn("P2218_3_126") + "=?";
            Command.Parameters["@P2218_3_126"].Value = from;
			int _from = Convert.ToInt32(Command.ExecuteScalar());

			if (_from > _to)
			{
                Command.CommandText =
                    "UPDATE " + MapTable("O2218_3") +
                    " SET " + MapColumn("P2218_3_131") + "=" + MapColumn("P2218_3_131") + "+1 WHERE " +
                    MapColumn("P2218_3_131") + ">=" + _to + " AND " + MapColumn("P2218_3_131") + " < " + _from;
                Command.ExecuteNonQuery();
                Command.CommandText =
                    "UPDATE " + MapTable("O2218_3") + " SET " + MapColumn("P2218_3_131") + "=" + _to + " WHERE " + MapColumn("P2218_3_126") + "=?";
                Command.ExecuteNonQuery();
			}
			else
			{
				if (_from == _to)
				{
                    Command.CommandText =
                        "UPDATE " + MapTable("O2218_3") +
                        " SET " + MapColumn("P2218_3_131") + "=" + MapColumn("P2218_3_131") + "+1 WHERE " +
                        MapColumn("P2218_3_131") + ">" + _to;
					Command.ExecuteNonQuery();

					Command.CommandText =
                        "UPDATE " + MapTable("O2218_3") + " SET " + MapColumn("P2218_3_131") + "=" + (_to + 1) + " WHERE " + MapColumn("P2218_3_126") + "=?";
					Command.ExecuteNonQuery();
				}
				else
				{
                    Command.CommandText =
                        "UPDATE " + MapTable("O2218_3") +
                        " SET " + MapColumn("P2218_3_131") + "=" + MapColumn("P2218_3_131") + "-1 WHERE " +
                        MapColumn("P2218_3_131") + "<=" + _to + " AND " + MapColumn("P2218_3_131") + " > " + _from;
					Command.ExecuteNonQuery();

					Command.CommandText =
                        "UPDATE " + MapTable("O2218_3") + " SET " + MapColumn("P2218_3_131") + "=" + _to + " WHERE " + MapColumn("P2218_3_126") + "=?";
					Command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Returns one page of rows in the current language as a DataTable whose column names are
		/// the unmapped keys. The caller's condition and sort text are spliced into the SQL after
		/// rewriting.
		/// </summary>
		public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();
            dt.Columns.Add("P2218_3_125", MapCSType("P2218_3_125"));
            dt.Columns.Add("P2218_3_126", MapCSType("P2218_3_126"));
            dt.Columns.Add("P2218_3_127", MapCSType("P2218_3_127"));
            dt.Columns.Add("P2218_3_128", MapCSType("P2218_3_128"));
            dt.Columns.Add("P2218_3_318", MapCSType("P2218_3_318"));
            dt.Columns.Add("P2218_3_129", MapCSType("P2218_3_129"));
            dt.Columns.Add("P2218_3_130", MapCSType("P2218_3_130"));
            dt.Columns.Add("P2218_3_131", MapCSType("P2218_3_131"));
            dt.Columns.Add("P2218_3_317", MapCSType("P2218_3_317"));
            dt.Columns.Add("P2218_3_312", MapCSType("P2218_3_312"));
            dt.Columns.Add("P2218_3_313", MapCSType("P2218_3_313"));
            dt.Columns.Add("P2218_3_314", MapCSType("P2218_3_314"));
            dt.Columns.Add("P2218_3_315", MapCSType("P2218_3_315"));
            dt.Columns.Add("P2218_3_316", MapCSType("P2218_3_316"));
			Command.Parameters.Clear();

			StringBuilder where = new StringBuilder();
			// The language filter is always ANDed in front of the caller's condition, which is
			// wrapped in parentheses so its OR terms stay inside.
			if (!string.IsNullOrEmpty(condition))
			{
				Match m = null;
                where.Append(" WHERE P2218_3_136 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				// Replaces the first P2218_3_137 test against true, false, 0 or 1 with a test on
				// P2218_3_130. A match must follow the start, a space or "(" and be followed by a
				// space, ")" or the end. For example, "(P2218_3_137=1 AND x)" becomes
				// "(P2218_3_130>0 AND x)".
				m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2218_3_137\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (m.Success)
				{
					where.Remove(m.Index, m.Length);
					if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
					{
                        where.Insert(m.Index, "P2218_3_130>0");
					}
					else
					{
                        where.Insert(m.Index, "P2218_3_130=0");
					}
				}
				// Same rewrite for P2218_3_138 onto P2218_3_131.
				m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2218_3_138\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (m.Success)
				{
					where.Remove(m.Index, m.Length);
					if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
					{
                        where.Insert(m.Index, "P2218_3_131>0");
					}
					else
					{
                        where.Insert(m.Index, "P2218_3_131=0");
					}
				}
				// ParseCondition is given the fully assembled WHERE text, including the language
				// filter and the rewritten flag terms.
				ParseCondition(where, "");
			}
			else
			{
                where.Append(" WHERE " + MapColumn("P2218_3_136") + " LIKE '%|" + Lang + "|%'");
			}
			if (!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + ParseSort(sort, "");
			}
			else
			{
                // Without a sort the rows come back in P2218_3_134 order, which the Move methods
                // maintain.
                sort = " ORDER BY " + MapColumn("P2218_3_134") + " ASC";
			}
            StringBuilder selectCmd = new StringBuilder("SELECT");
			// Only the first page*pageSize rows are fetched, and the loop below drops the earlier
			// pages. No TOP is added when page or pageSize is zero or negative.
			if (page > 0 && pageSize > 0)
			{
				selectCmd.Append(" TOP " + page * pageSize);
			}
            selectCmd.Append(" " + MapColumn("P2218_3_125"));
            selectCmd.Append("," + MapColumn("P2218_3_126"));
            selectCmd.Append("," + MapColumn("P2218_3_127"));
            selectCmd.Append("," + MapColumn("P2218_3_128", Lang));
            selectCmd.Append("," + MapColumn("P2218_3_318"));
            selectCmd.Append("," + MapColumn("P2218_3_129", Lang));
            selectCmd.Append("," + MapColumn("P2218_3_130"));
            selectCmd.Append("," + MapColumn("P2218_3_131"));
            selectCmd.Append("," + MapColumn("P2218_3_317"));
            selectCmd.Append("," + MapColumn("P2218_3_312"));
            selectCmd.Append("," + MapColumn("P2218_3_313"));
            selectCmd.Append("," + MapColumn("P2218_3_314"));
            selectCmd.Append("," + MapColumn("P2218_3_315"));
            selectCmd.Append("," + MapColumn("P2218_3_316"));
			selectCmd.Append(" FROM " + MapTable("O2218_3"));
			selectCmd.Append(where + sort);

			Command.CommandText = selectCmd.ToString();

			int i = 0;
			int j = 0;
			// For page 3 and pageSize 10, TOP 30 rows are read, the first 20 are skipped and the
			// next 10 are kept. With page 0, counter is negative, so nothing is skipped.
			int counter = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 turns off both skipping and the page limit, so every row the
				// query returns is copied.
				if (pageSize != -1)
				{
					if (i < counter)
					{
						i++;
						continue;
					}
					if (j == pageSize)
					{
						break;
					}
				}
                DataRow dr = dt.NewRow();
				int k = 0;
                // The indexes follow this method's select list, where P2218_3_127 is third; it
                // differs from the order in Get.
                dr["P2218_3_125"] = DataReader[k++];
                dr["P2218_3_126"] = DataReader[k++];
                // As in Get, a null parent becomes Guid.Empty, and a null P2218_3_314 falls back
                // to the P2218_3_126 value at index 1.
                dr["P2218_3_127"] = (DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]);
                k++;
                dr["P2218_3_128"] = DataReader[k++];
                dr["P2218_3_318"] = DataReader[k++];
                dr["P2218_3_129"] = DataReader[k++];
                dr["P2218_3_130"] = DataReader[k++];
                dr["P2218_3_131"] = DataReader[k++];
                dr["P2218_3_317"] = DataReader[k++];
                dr["P2218_3_312"] = DataReader[k++];
                dr["P2218_3_313"] = DataReader[k++];
                dr["P2218_3_314"] = (DataReader[k] == DBNull.Value ? DataReader[1] : DataReader[k]);
                k++;
                dr["P2218_3_315"] = DataReader[k++];
                dr["P2218_3_316"] = DataReader[k++];
                dt.Rows.Add(dr);
				j++;
			}
            DataReader.Close();
			return dt;
		}

		/// <summary>
		/// Counts rows in the current language under the same language filter as List. The
		/// P2218_3_137/P2218_3_138 rewrite is not applied here, so those terms reach ParseCondition
		/// unchanged.
		/// </summary>
		public int GetRecordCount(string condition)
		{
            Command.Parameters.Clear();
            StringBuilder where = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
                where.Append(" WHERE P2218_3_136 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where, "");
			}
			else
			{
                where.Append(" WHERE " + MapColumn("P2218_3_136") + " LIKE '%|" + Lang + "|%'");
			}
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_3") + where;
            // COUNT(*) always returns one value, so the conversion yields 0 rather than failing
            // when nothing matches.
            return Convert.ToInt32(Command.ExecuteScalar());
		}
	}
}
