/*
 * Reads and writes rows of the table that MapTable returns for O1989_9, using the Command and
 * DataReader inherited from OleDbBase, with MapColumn and MapType supplying column names and
 * parameter types. Rows form a tree: P1989_9_140 holds the parent row's P1989_9_138 value, and
 * P1989_9_148 holds a dot-joined path of ancestor P1989_9_139 values that starts at "0". Add,
 * Modify and Move rebuild that path by walking up the parents, while Delete and the cycle checks
 * match it with LIKE. P1989_9_147, P1989_9_143 and P1989_9_144 are ordering numbers that Move,
 * MoveRecommend and MoveHold shift. Because one Command is shared, each query method resets
 * Parameters first, and OleDb binds parameters by position, so they must be added in the same
 * order as their ? placeholders.
 */
namespace QuanoRen.VideoModule.OleDb
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.OleDb;
	using System.Text;
	using System.Text.RegularExpressions;

	using QuanoRen.VideoModule.Dal;

	public class VideoCategory : OleDbBase, IVideoCategory, IDalBase
	{
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_9_138", MapType("P1989_9_138")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1989_9_139") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_138") + "=?";
			// ExecuteScalar returns null when no row matches, so an unknown guid gives 0.
			object result = Command.ExecuteScalar();
			if (result == null) return 0;
			return (int)result;
		}

		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_9_139", MapType("P1989_9_139")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1989_9_138") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_139") + "=?";
			object result = Command.ExecuteScalar();
			// No matching row yields Guid.Empty rather than an exception.
			if (result == null) return Guid.Empty;
			return (Guid)result;
		}

		public Dictionary<string,object> Get(object id)
		{
			Dictionary<string,object> r = new Dictionary<string,object>();
			// The columns selected here are read back by position below, so this order must match
			// the index sequence that fills r.
			StringBuilder sb = new StringBuilder("SELECT TOP 1");
			sb.Append(" " + MapColumn("P1989_9_138"));
			sb.Append("," + MapColumn("P1989_9_139"));
			sb.Append("," + MapColumn("P1989_9_141", Lang));
			sb.Append("," + MapColumn("P1989_9_367"));
			sb.Append("," + MapColumn("P1989_9_140"));
			sb.Append("," + MapColumn("P1989_9_142", Lang));
			sb.Append("," + MapColumn("P1989_9_145", Lang));
			sb.Append("," + MapColumn("P1989_9_146", Lang));
			sb.Append("," + MapColumn("P1989_9_143"));
			sb.Append("," + MapColumn("P1989_9_144"));
			sb.Append("," + MapColumn("P1989_9_366"));
			sb.Append("," + MapColumn("P1989_9_361"));
			sb.Append("," + MapColumn("P1989_9_362"));
			sb.Append("," + MapColumn("P1989_9_363"));
			sb.Append("," + MapColumn("P1989_9_364"));
			sb.Append("," + MapColumn("P1989_9_365"));
			sb.Append(" FROM " + MapTable("O1989_9"));

			bool found = false;
			// A string id is first tried as a P1989_9_363 value. If that misses, it is turned into
			// a Guid or kept as a digit string for the P1989_9_139 lookup, and any other string
			// returns null.
			if (id is string)
			{
				// sb + "..." builds a new string and leaves sb unchanged, so the WHERE appended
				// further down still starts from the bare SELECT.
				Command.CommandText = sb + " WHERE " + MapColumn("P1989_9_363") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_9_363", MapType("P1989_9_363")).Value = id;
				DataReader = Command.ExecuteReader();
				// On a hit the reader stays open and is read after the if (!found) block is
				// skipped.
				if (DataReader.HasRows)
				{
					found = true;
				}
				else
				{
					DataReader.Close();
					// The pattern accepts 32 hex digits in 8-4-4-4-12 groups, with optional
					// hyphens and optional surrounding braces.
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

			// A Guid goes to P1989_9_138. An int, or a digit string that was not a P1989_9_363
			// value, goes to P1989_9_139.
			if (!found)
			{
				if (id is Guid)
				{
					sb.Append(" WHERE " + MapColumn("P1989_9_138") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1989_9_138", MapType("P1989_9_138")).Value = id;
				}
				else
				{
					sb.Append(" WHERE " + MapColumn("P1989_9_139") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1989_9_139", MapType("P1989_9_139")).Value = id;
				}
				Command.CommandText = sb.ToString();
				DataReader = Command.ExecuteReader();
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
			}
			DataReader.Read();
			int i = 0;
			r["P1989_9_138"] = DataReader[i++];
			r["P1989_9_139"] = DataReader[i++];
			r["P1989_9_141"] = DataReader[i++];
			r["P1989_9_367"] = DataReader[i++];
			// A null P1989_9_140 is returned as Guid.Empty, so callers never see DBNull for it.
			r["P1989_9_140"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];i++;
			r["P1989_9_142"] = DataReader[i++];
			r["P1989_9_145"] = DataReader[i++];
			r["P1989_9_146"] = DataReader[i++];
			r["P1989_9_143"] = DataReader[i++];
			r["P1989_9_144"] = DataReader[i++];
			r["P1989_9_366"] = DataReader[i++];
			r["P1989_9_361"] = DataReader[i++];
			r["P1989_9_362"] = DataReader[i++];
			// When P1989_9_363 is null, the value at index 1 (P1989_9_139) is stored in its place.
			r["P1989_9_363"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];i++;
			r["P1989_9_364"] = DataReader[i++];
			r["P1989_9_365"] = DataReader[i++];
			DataReader.Close();
			return r;
		}

		public void Add(Dictionary<string,object> item)
		{
			Command.Parameters.Clear();

			// MAX over an empty table is NULL, which ExecuteScalar returns as DBNull. That case
			// becomes rank 1; otherwise the new row goes last.
			Command.CommandText = "SELECT MAX(" + MapColumn("P1989_9_147") + ") + 1 FROM " + MapTable("O1989_9");
			object maxRank = Command.ExecuteScalar();
			if (maxRank == DBNull.Value)
			{
				// Dictionary.Add throws on duplicate keys, so item must not already contain
				// P1989_9_147 or P1989_9_149.
				item.Add("P1989_9_147", 1);
			}
			else
			{
				item.Add("P1989_9_147", maxRank);
			}
			item.Add("P1989_9_149", "|" + Lang + "|");

			// P1989_9_148 is derived from the parent chain. For example, a parent with P1989_9_139
			// = 7 whose own parent has P1989_9_139 = 3 and no parent gives path ".3.7", stored as
			// "0.3.7".
			if (item.ContainsKey("P1989_9_140"))
			{
				if (item["P1989_9_140"] == DBNull.Value)
				{
					item["P1989_9_148"] = "0";
				}
				else
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1989_9_138", MapType("P1989_9_138"));
					string path = "";
					object parent = item["P1989_9_140"];
					// Each pass loads the row whose P1989_9_138 equals parent, takes its
					// P1989_9_140 as the next parent, and prepends its P1989_9_139. A missing row
					// stops the walk and keeps the path built so far.
					while (!Convert.IsDBNull(parent))
					{
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_9_140") + "," + MapColumn("P1989_9_139") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_138") + "=?";
						Command.Parameters["@P1989_9_138"].Value = parent;
						DataReader = Command.ExecuteReader();
						if (!DataReader.HasRows)
						{
							DataReader.Close();
							break;
						}
						DataReader.Read();
						parent = DataReader[0];
						object cid = DataReader[1];
						DataReader.Close();
						path = "." + cid + path;
					}
					item["P1989_9_148"] = "0" + path;
				}
			}
			else
			{
				// With no parent key, the row is stored as a root with path "0".
				item["P1989_9_140"] = DBNull.Value;
				item["P1989_9_148"] = "0";
			}

			// P1989_9_150 is a request flag rather than a column. True assigns the next
			// P1989_9_143 number (1 if every value is NULL), false assigns 0, and the key is
			// removed so it is not inserted.
			if (item.ContainsKey("P1989_9_150"))
			{
				if (Convert.ToBoolean(item["P1989_9_150"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P1989_9_143") + ") + 1 FROM " + MapTable("O1989_9");
					object rec = Command.ExecuteScalar();
					if (rec == DBNull.Value)
					{
						item["P1989_9_143"] = 1;
					}
					else
					{
						item["P1989_9_143"] = rec;
					}
				}
				else
				{
					item["P1989_9_143"] = 0;
				}
				item.Remove("P1989_9_150");
			}

			// P1989_9_151 does the same for P1989_9_144.
			if (item.ContainsKey("P1989_9_151"))
			{
				if (Convert.ToBoolean(item["P1989_9_151"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P1989_9_144") + ") + 1 FROM " + MapTable("O1989_9");
					object hold = Command.ExecuteScalar();
					if (hold == DBNull.Value)
					{
						item["P1989_9_144"] = 1;
					}
					else
					{
						item["P1989_9_144"] = hold;
					}
				}
				else
				{
					item["P1989_9_144"] = 0;
				}
				item.Remove("P1989_9_151");
			}

			StringBuilder l = new StringBuilder();
			StringBuilder v = new StringBuilder();
			Command.Parameters.Clear();
			// l and v are filled by PrepareParameters and then used as the column list and the
			// VALUES list of the INSERT.
			PrepareParameters(l, v, item);
			Command.CommandText = "INSERT INTO " + MapTable("O1989_9") + "(" + l + ") VALUES(" + v + ")";
			Command.ExecuteNonQuery();
		}

		public void Modify(int id, Dictionary<string,object> changes)
		{
			Command.Parameters.Clear();
			string mapP1989_10_204 = null;
			// The localized P1989_9_141 key and keys P1989_9_361 to P1989_9_364 are copied to
			// columns of the table mapped from O1989_10. Each adds its parameter in the same order
			// as its SET fragment, and a comma is added only after the first fragment.
			if (changes.ContainsKey("P1989_9_141" + Lang))
			{
				Command.Parameters.Add("@P1989_10_205", MapType("P1989_10_205")).Value = changes["P1989_9_141" + Lang];
				mapP1989_10_204 = MapColumn("P1989_10_205", Lang) + "=?";
			}
			if (changes.ContainsKey("P1989_9_361"))
			{
				Command.Parameters.Add("@P1989_10_297", MapType("P1989_10_297")).Value = changes["P1989_9_361"];
				if (mapP1989_10_204 != null) mapP1989_10_204 += ",";
				mapP1989_10_204 += MapColumn("P1989_10_297") + "=?";
			}
			if (changes.ContainsKey("P1989_9_362"))
			{
				Command.Parameters.Add("@P1989_10_298", MapType("P1989_10_298")).Value = changes["P1989_9_362"];
				if (mapP1989_10_204 != null) mapP1989_10_204 += ",";
				mapP1989_10_204 += MapColumn("P1989_10_298") + "=?";
			}
			if (changes.ContainsKey("P1989_9_363"))
			{
				Command.Parameters.Add("@P1989_10_299", MapType("P1989_10_299")).Value = changes["P1989_9_363"];
				if (mapP1989_10_204 != null) mapP1989_10_204 += ",";
				mapP1989_10_204 += MapColumn("P1989_10_299") + "=?";
			}
			if (changes.ContainsKey("P1989_9_364"))
			{
				Command.Parameters.Add("@P1989_10_300", MapType("P1989_10_300")).Value = changes["P1989_9_364"];
				if (mapP1989_10_204 != null) mapP1989_10_204 += ",";
				mapP1989_10_204 += MapColumn("P1989_10_300") + "=?";
			}
			// A null SET list means none of those keys were present, so the O1989_10 update is
			// skipped. These keys remain in changes and also reach the final O1989_9 update.
			if (mapP1989_10_204 != null)
			{
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_9_138") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_139") + "=" + id;
				// The row's P1989_9_138 value is added last so that it binds to the single ? in
				// the WHERE clause that follows.
				Command.Parameters.Add("@P1989_10_179", MapType("P1989_10_179")).Value = Command.ExecuteScalar();
				Command.CommandText = "UPDATE " + MapTable("O1989_10") + " SET " + mapP1989_10_204 + " WHERE " + MapColumn("P1989_10_179") + "=?";
				Command.ExecuteNonQuery();
			}

			if (changes.ContainsKey("P1989_9_140") && !Convert.IsDBNull(changes["P1989_9_140"]))
			{
				// Avoid move to self or child

				Command.Parameters.Clear();
				// Counts whether the requested parent is the row itself or one of its descendants.
				// For id 5, paths "0.5" and "0.5.9" match but "0.15" does not, because the dot
				// must come right before the 5.
				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_138") + "=? AND (" + MapColumn("P1989_9_139") + "=" + id + " OR " + MapColumn("P1989_9_148") + " LIKE '%." + id + "' OR " + MapColumn("P1989_9_148") + " LIKE '%." + id + ".%')";
				Command.Parameters.Add("@P1989_9_138", MapType("P1989_9_138")).Value = changes["P1989_9_140"];
				if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
				{
					// Dropping the key leaves the row under its current parent instead of creating
					// a loop.
					changes.Remove("P1989_9_140");
				}
			}

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_9_139", MapType("P1989_9_139")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1989_9_149") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_139") + "=?";
			string p1989_9_149 = Convert.ToString(Command.ExecuteScalar());
			// The language list is extended if needed, for example "|en|" with Lang "fr" becomes
			// "|en|fr|". changes.Add throws if the caller already supplied P1989_9_149.
			if (!p1989_9_149.Contains("|" + Lang + "|"))
			{
				changes.Add("P1989_9_149", p1989_9_149 + Lang + "|");
			}

			if (changes.ContainsKey("P1989_9_140"))
			{
				// The old path is read before any update, because it is needed to find the
				// descendants whose paths carry it as a prefix.
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_9_148") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_139") + "=?";
				object oldParentPath = Command.ExecuteScalar();
				if (changes["P1989_9_140"] == DBNull.Value)
				{
					changes["P1989_9_148"] = "0";
				}
				else
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1989_9_138", MapType("P1989_9_138"));
					string path = "";
					object parent = changes["P1989_9_140"];
					while (!Convert.IsDBNull(parent))
					{
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_9_140") + "," + MapColumn("P1989_9_139") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_138") + "=?";
						Command.Parameters["@P1989_9_138"].Value = parent;
						DataReader = Command.ExecuteReader();
						if (!DataReader.HasRows)
						{
							DataReader.Close();
							break;
						}
						DataReader.Read();
						parent = DataReader[0];
						object cid = DataReader[1];
						DataReader.Close();
						path = "." + cid + path;
					}
					changes["P1989_9_148"] = "0" + path;
				}

				string oldFthPath = (oldParentPath + "." + id);
				string newFthPath = (changes["P1989_9_148"] + "." + id);
				// Only descendant rows match this WHERE clause. The row itself gets its new path
				// from changes in the final update.
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_148") + "='" + newFthPath + "' + Right(" + MapColumn("P1989_9_148") + ",Len(" + MapColumn("P1989_9_148") + ") - " + (oldFthPath).Length + ") WHERE " + MapColumn("P1989_9_148") + "='" + oldFthPath + "' OR " + MapColumn("P1989_9_148") + " LIKE '" + oldFthPath + ".%'";
				Command.ExecuteNonQuery();
			}

			// Same flag handling as in Add: the flag key is turned into a P1989_9_143 or
			// P1989_9_144 value and then removed.
			if (changes.ContainsKey("P1989_9_150"))
			{
				if (Convert.ToBoolean(changes["P1989_9_150"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P1989_9_143") + ") + 1 FROM " + MapTable("O1989_9");
					object rec = Command.ExecuteScalar();
					if (rec == DBNull.Value)
					{
						changes["P1989_9_143"] = 1;
					}
					else
					{
						changes["P1989_9_143"] = rec;
					}
				}
				else
				{
					changes["P1989_9_143"] = 0;
				}
				changes.Remove("P1989_9_150");
			}

			if (changes.ContainsKey("P1989_9_151"))
			{
				if (Convert.ToBoolean(changes["P1989_9_151"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P1989_9_144") + ") + 1 FROM " + MapTable("O1989_9");
					object hold = Command.ExecuteScalar();
					if (hold == DBNull.Value)
					{
						changes["P1989_9_144"] = 1;
					}
					else
					{
						changes["P1989_9_144"] = hold;
					}
				}
				else
				{
					changes["P1989_9_144"] = 0;
				}
				changes.Remove("P1989_9_151");
			}

			StringBuilder sbUpdate = new StringBuilder("UPDATE " + MapTable("O1989_9") + " SET ");
			Command.Parameters.Clear();
			PrepareParameters(sbUpdate, changes);
			// The id parameter is added after those from PrepareParameters so that it binds to the
			// trailing WHERE ?.
			Command.Parameters.Add("@P1989_9_139", MapType("P1989_9_139")).Value = id;
			Command.CommandText = sbUpdate + " WHERE " + MapColumn("P1989_9_139") + "=?";
			Command.ExecuteNonQuery();

		}

		public void Delete(int id)
		{
			// A row's path lists only its ancestors, so LIKE '%.id' matches direct children and
			// '%.id.%' matches deeper descendants. The row and its whole subtree are deleted
			// together.
			Command.CommandText = "DELETE FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_139") + "=? OR " + MapColumn("P1989_9_148") + " LIKE '%." + id + "' OR " + MapColumn("P1989_9_148") + " LIKE '%." + id + ".%'";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_9_139", MapType("P1989_9_139")).Value = id;
			Command.ExecuteNonQuery();
		}

		public void Move(int from, int to)
		{
			// Move places row from beside row to, under the same parent, and renumbers
			// P1989_9_147.
			if (from == to) return;
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_9_139", MapType("P1989_9_139"));
			// If to lies inside from's subtree, moving from beside it would create a cycle, so
			// nothing happens.
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_139") + "=? AND (" + MapColumn("P1989_9_148") + " LIKE '%." + from + "' OR " + MapColumn("P1989_9_148") + " LIKE '%." + from + ".%')";
			Command.Parameters["@P1989_9_139"].Value = to;
			if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
				return;

			// The parameter still holds to, so fparent and frank are to's parent and rank.
			Command.CommandText = "SELECT " + MapColumn("P1989_9_140") + "," + MapColumn("P1989_9_147") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_139") + "=?";
			DataReader = Command.ExecuteReader();
			DataReader.Read();
			object fparent = DataReader[0];
			int frank = Convert.ToInt32(DataReader[1]);
			DataReader.Close();
			// The parameter now holds from. tparent receives from's own P1989_9_139, and trank
			// receives from's rank.
			Command.CommandText = "SELECT " + MapColumn("P1989_9_139") + "," + MapColumn("P1989_9_147") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_139") + "=?";
			Command.Parameters["@P1989_9_139"].Value = from;
			DataReader = Command.ExecuteReader();
			DataReader.Read();
			object tparent = DataReader[0];
			int trank = Convert.ToInt32(DataReader[1]);
			DataReader.Close();
			// oldPath is from's current path and is still bound to the from parameter.
			Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_9_148") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_139") + "=?";
			object oldPath = Command.ExecuteScalar();
			string newParentPath;
			if (fparent == DBNull.Value)
			{
				newParentPath = "0";
			}
			else
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_9_138", MapType("P1989_9_138"));
				string path = "";
				object parent = fparent;
				while (!Convert.IsDBNull(parent))
				{
					Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_9_140") + "," + MapColumn("P1989_9_139") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_138") + "=?";
					Command.Parameters["@P1989_9_138"].Value = parent;
					DataReader = Command.ExecuteReader();
					if (!DataReader.HasRows)
					{
						DataReader.Close();
						break;
					}
					DataReader.Read();
					parent = DataReader[0];
					object cid = DataReader[1];
					DataReader.Close();
					path = "." + cid + path;
				}
				newParentPath = "0" + path;
			}
			// Descendant paths carry from's old path plus "." plus its own P1989_9_139 as a
			// prefix, which is swapped for the new one as in Modify.
			string oldFthPath = (oldPath + "." + tparent);
			string newFthPath = (newParentPath + "." + tparent);
			Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_148") + "='" + newFthPath + "' + Right(" + MapColumn("P1989_9_148") + ",Len(" + MapColumn("P1989_9_148") + ") - " + (oldFthPath).Length + ") WHERE " + MapColumn("P1989_9_148") + "='" + oldFthPath + "' OR " + MapColumn("P1989_9_148") + " LIKE '" + oldFthPath + ".%'";
			Command.ExecuteNonQuery();
			// from takes to's parent and the parent path computed above.
			Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_140") + "=?," + MapColumn("P1989_9_148") + "='" + newParentPath + "' WHERE " + MapColumn("P1989_9_139") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_9_140", MapType("P1989_9_140")).Value = fparent;
			Command.Parameters.Add("@P1989_9_139", MapType("P1989_9_139")).Value = from;
			Command.ExecuteNonQuery();
			// For example, with to at rank 3 and from at rank 7, ranks 3 to 6 become 4 to 7 and
			// from takes 3, so it lands just before to. These rank updates are not limited to
			// siblings.
			if (trank > frank)
			{
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_147") + "=" + MapColumn("P1989_9_147") + "+1 WHERE " + MapColumn("P1989_9_147") + ">=" + frank + " AND " + MapColumn("P1989_9_147") + " < " + trank;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_147") + "=" + frank + " WHERE " + MapColumn("P1989_9_139") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_9_139", MapType("P1989_9_139")).Value = from;
				Command.ExecuteNonQuery();
			}
			else if (trank == frank)
			{
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_147") + "=" + MapColumn("P1989_9_147") + "+1 WHERE " + MapColumn("P1989_9_147") + ">=" + frank;
				Command.ExecuteNonQuery();
			}
			else
			{
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_147") + "=" + MapColumn("P1989_9_147") + "-1 WHERE " + MapColumn("P1989_9_147") + "<=" + frank + " AND " + MapColumn("P1989_9_147") + " > " + trank;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_147") + "=" + frank + " WHERE " + MapColumn("P1989_9_139") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_9_139", MapType("P1989_9_139")).Value = from;
				Command.ExecuteNonQuery();
			}
		}

		public void MoveRecommend(int from, int to)
		{
			// Reorders P1989_9_143 by the same scheme as the rank part of Move, but with no tree
			// or parent changes.
			if (from == to) return;
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_9_139", MapType("P1989_9_139"));
			Command.CommandText = "SELECT " + MapColumn("P1989_9_143") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_139") + "=?";
			Command.Parameters["@P1989_9_139"].Value = to;
			int trec = Convert.ToInt32(Command.ExecuteScalar());
			Command.CommandText = "SELECT " + MapColumn("P1989_9_143") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_139") + "=?";
			Command.Parameters["@P1989_9_139"].Value = from;
			// The parameter still holds from, so the UPDATEs below that use ? target from's row.
			int frec = Convert.ToInt32(Command.ExecuteScalar());
			// For example, with to = 2 and from = 5, values 2 to 4 become 3 to 5 and from takes 2.
			if (frec > trec)
			{
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_143") + "=" + MapColumn("P1989_9_143") + "+1 WHERE " + MapColumn("P1989_9_143") + ">=" + trec + " AND " + MapColumn("P1989_9_143") + " < " + frec;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_143") + "=" + trec + " WHERE " + MapColumn("P1989_9_139") + "=?";
				Command.ExecuteNonQuery();
			}
			else if (frec == trec)
			{
				// On a tie, from is placed one after to by shifting every higher value up first.
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_143") + "=" + MapColumn("P1989_9_143") + "+1 WHERE " + MapColumn("P1989_9_143") + ">" + trec;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_143") + "=" + (trec + 1) + " WHERE " + MapColumn("P1989_9_139") + "=?";
				Command.ExecuteNonQuery();
			}
			else
			{
				// For example, with from = 2 and to = 5, values 3 to 5 become 2 to 4 and from
				// takes 5.
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_143") + "=" + MapColumn("P1989_9_143") + "-1 WHERE " + MapColumn("P1989_9_143") + "<=" + trec + " AND " + MapColumn("P1989_9_143") + " > " + frec;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_143") + "=" + trec + " WHERE " + MapColumn("P1989_9_139") + "=?";
				Command.ExecuteNonQuery();
			}
		}

		public void MoveHold(int from, int to)
		{
			// Same reordering as MoveRecommend, applied to P1989_9_144.
			if (from == to) return;
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_9_139", MapType("P1989_9_139"));
			Command.CommandText = "SELECT " + MapColumn("P1989_9_144") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_139") + "=?";
			Command.Parameters["@P1989_9_139"].Value = to;
			int thold = Convert.ToInt32(Command.ExecuteScalar());
			Command.CommandText = "SELECT " + MapColumn("P1989_9_144") + " FROM " + MapTable("O1989_9") + " WHERE " + MapColumn("P1989_9_139") + "=?";
			Command.Parameters["@P1989_9_139"].Value = from;
			int fhold = Convert.ToInt32(Command.ExecuteScalar());
			if (fhold > thold)
			{
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_144") + "=" + MapColumn("P1989_9_144") + "+1 WHERE " + MapColumn("P1989_9_144") + ">=" + thold + " AND " + MapColumn("P1989_9_144") + " < " + fhold;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_144") + "=" + thold + " WHERE " + MapColumn("P1989_9_139") + "=?";
				Command.ExecuteNonQuery();
			}
			else if (fhold == thold)
			{
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_144") + "=" + MapColumn("P1989_9_144") + "+1 WHERE " + MapColumn("P1989_9_144") + ">" + thold;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_144") + "=" + (thold + 1) + " WHERE " + MapColumn("P1989_9_139") + "=?";
				Command.ExecuteNonQuery();
			}
			else
			{
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_144") + "=" + MapColumn("P1989_9_144") + "-1 WHERE " + MapColumn("P1989_9_144") + "<=" + thold + " AND " + MapColumn("P1989_9_144") + " > " + fhold;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_9") + " SET " + MapColumn("P1989_9_144") + "=" + thold + " WHERE " + MapColumn("P1989_9_139") + "=?";
				Command.ExecuteNonQuery();
			}
		}

		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();
			// The DataTable uses the unmapped names as column names, and the types come from
			// MapCSType.
			dt.Columns.Add("P1989_9_138", MapCSType("P1989_9_138"));
			dt.Columns.Add("P1989_9_139", MapCSType("P1989_9_139"));
			dt.Columns.Add("P1989_9_140", MapCSType("P1989_9_140"));
			dt.Columns.Add("P1989_9_141", MapCSType("P1989_9_141"));
			dt.Columns.Add("P1989_9_367", MapCSType("P1989_9_367"));
			dt.Columns.Add("P1989_9_142", MapCSType("P1989_9_142"));
			dt.Columns.Add("P1989_9_143", MapCSType("P1989_9_143"));
			dt.Columns.Add("P1989_9_144", MapCSType("P1989_9_144"));
			dt.Columns.Add("P1989_9_366", MapCSType("P1989_9_366"));
			dt.Columns.Add("P1989_9_361", MapCSType("P1989_9_361"));
			dt.Columns.Add("P1989_9_362", MapCSType("P1989_9_362"));
			dt.Columns.Add("P1989_9_363", MapCSType("P1989_9_363"));
			dt.Columns.Add("P1989_9_364", MapCSType("P1989_9_364"));
			dt.Columns.Add("P1989_9_365", MapCSType("P1989_9_365"));

			Command.Parameters.Clear();
			StringBuilder sbCondition = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				Match m = null;
				// Only rows whose P1989_9_149 contains "|Lang|" are listed, and the caller's
				// condition is ANDed in parentheses.
				sbCondition.Append(" WHERE P1989_9_149 LIKE '%|" + Lang + "|%' AND ");
				sbCondition.Append("(" + condition + ")");
				// P1989_9_150 and P1989_9_151 are not columns, so a comparison like
				// "P1989_9_150=1" is rewritten to "P1989_9_143>0", and "=0" or "=false" to "=0".
				// Only the first occurrence of each is rewritten, and it must be preceded by the
				// start of the text, whitespace or "(" and followed by whitespace, ")" or the end.
				m = Regex.Match(sbCondition.ToString(), @"(?<=(^|\s|\())P1989_9_150\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				if (m.Success)
				{
					sbCondition.Remove(m.Index, m.Length);
					if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
					{
						sbCondition.Insert(m.Index, "P1989_9_143>0");
					}
					else
					{
						sbCondition.Insert(m.Index, "P1989_9_143=0");
					}
				}
				m = Regex.Match(sbCondition.ToString(), @"(?<=(^|\s|\())P1989_9_151\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				if (m.Success)
				{
					sbCondition.Remove(m.Index, m.Length);
					if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
					{
						sbCondition.Insert(m.Index, "P1989_9_144>0");
					}
					else
					{
						sbCondition.Insert(m.Index, "P1989_9_144=0");
					}
				}
				ParseCondition(sbCondition, "");
			}
			else
			{
				sbCondition.Append(" WHERE " + MapColumn("P1989_9_149") + " LIKE '%|" + Lang + "|%'");
			}

			if (!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + ParseSort(sort, "");
			}
			else
			{
				// Without a sort, rows come back in P1989_9_147 order.
				sort = " ORDER BY " + MapColumn("P1989_9_147") + " ASC";
			}

			StringBuilder sb = new StringBuilder("SELECT");
			// TOP fetches every row up to the end of the requested page, and earlier rows are
			// skipped while reading. For example, page 3 with size 10 gives TOP 30, skips 20 rows
			// and keeps 10.
			if (page > 0 && pageSize > 0)
			{
				sb.Append(" TOP " + (page * pageSize));
			}
			sb.Append(" " + MapColumn("P1989_9_138"));
			sb.Append("," + MapColumn("P1989_9_139"));
			sb.Append("," + MapColumn("P1989_9_140"));
			sb.Append("," + MapColumn("P1989_9_141", Lang));
			sb.Append("," + MapColumn("P1989_9_367"));
			sb.Append("," + MapColumn("P1989_9_142", Lang));
			sb.Append("," + MapColumn("P1989_9_143"));
			sb.Append("," + MapColumn("P1989_9_144"));
			sb.Append("," + MapColumn("P1989_9_366"));
			sb.Append("," + MapColumn("P1989_9_361"));
			sb.Append("," + MapColumn("P1989_9_362"));
			sb.Append("," + MapColumn("P1989_9_363"));
			sb.Append("," + MapColumn("P1989_9_364"));
			sb.Append("," + MapColumn("P1989_9_365"));
			sb.Append(" FROM " + MapTable("O1989_9"));
			sb.Append(sbCondition + sort);

			Command.CommandText = sb.ToString();

			int c = 0;
			int i = 0;
			int start = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 turns off both skipping and the stop, so every matching row is
				// returned. With page 0 and a positive size, start is negative and the first
				// pageSize rows are kept.
				if (pageSize != -1)
				{
					if (i < start)
					{
						i++;
						continue;
					}
					if (c == pageSize)
					{
						break;
					}
				}
				DataRow dr = dt.NewRow();
				int j = 0;
				dr["P1989_9_138"] = DataReader[j++];
				dr["P1989_9_139"] = DataReader[j++];
				// Indexes follow this method's SELECT order, where P1989_9_140 is third, unlike in
				// Get. A null parent becomes Guid.Empty.
				dr["P1989_9_140"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j];j++;
				dr["P1989_9_141"] = DataReader[j++];
				dr["P1989_9_367"] = DataReader[j++];
				dr["P1989_9_142"] = DataReader[j++];
				dr["P1989_9_143"] = DataReader[j++];
				dr["P1989_9_144"] = DataReader[j++];
				dr["P1989_9_366"] = DataReader[j++];
				dr["P1989_9_361"] = DataReader[j++];
				dr["P1989_9_362"] = DataReader[j++];
				// A null P1989_9_363 falls back to P1989_9_139 at index 1, as in Get.
				dr["P1989_9_363"] = DataReader[j] == DBNull.Value ? DataReader[1] : DataReader[j];j++;
				dr["P1989_9_364"] = DataReader[j++];
				dr["P1989_9_365"] = DataReader[j++];
				dt.Rows.Add(dr);
				c++;
			}
			DataReader.Close();
			return dt;
		}

		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder sbCondition = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				// Builds the same language filter as List, without the P1989_9_150 and P1989_9_151
				// rewrite.
				sbCondition.Append(" WHERE P1989_9_149 LIKE '%|" + Lang + "|%' AND ");
				sbCondition.Append("(" + condition + ")");
				ParseCondition(sbCondition, "");
			}
			else
			{
				sbCondition.Append(" WHERE " + MapColumn("P1989_9_149") + " LIKE '%|" + Lang + "|%'");
			}
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1989_9") + sbCondition;
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		/// <summary>
		/// The explicit interface property reads and writes the CheckRight member of the base
		/// class.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get { return CheckRight; }
			set { CheckRight = value; }
		}

	}
}
