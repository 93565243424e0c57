/*
 * Keeps regions as a tree in one OleDb table: each row holds a Guid key (P1999_2_14), an integer
 * inner id (P1999_2_15), an optional parent Guid (P1999_2_16), a dotted path of ancestor inner ids
 * starting at "0" (P1999_2_19), an ordering number (P1999_2_18) and a "|lang|" list (P1999_2_20).
 * Every method works through the inherited Command and DataReader, so each one clears the
 * parameters or resets CommandText before it runs, and closes each reader before the next query.
 * Add, Modify and Move build a path by walking parent Guids upward. Modify and Move rewrite a
 * whole subtree's paths with one UPDATE, and Delete removes a row together with every row whose
 * path names it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.OleDb
{
	/// <summary>
	/// All members share one Command and one DataReader, so calls on one instance must run one at a
	/// time.
	/// </summary>
	public class Region : OleDbBase, IRegion, IDalBase
	{
		/// <summary>
		/// Returns 0 when no row has the Guid, because ExecuteScalar yields null for an empty
		/// result.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1999_2_14", MapType("P1999_2_14")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1999_2_15") + " FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_14") + "=?";
			object scalar = Command.ExecuteScalar();
			if(scalar == null)
			{
				return 0;
			}
			// The unboxing cast succeeds only if the provider returns the column as Int32.
			return (int)scalar;
		}

		/// <summary>
		/// Returns Guid.Empty when no row has the given inner id.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1999_2_15", MapType("P1999_2_15")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1999_2_14") + " FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_15") + "=?";
			object scalar = Command.ExecuteScalar();
			if(scalar == null)
			{
				return Guid.Empty;
			}
			return (Guid)scalar;
		}

		/// <summary>
		/// Accepts a string, a Guid or an integer and returns null when nothing matches. A string
		/// is first matched against P1999_2_428. If that finds nothing, a Guid-shaped string, with
		/// or without braces and hyphens, becomes a Guid; an all-digit string such as "12" is
		/// passed unchanged as the inner-id parameter; any other string returns null.
		/// </summary>
		public Dictionary<string,object> Get(object id)
		{
			Dictionary<string,object> item = new Dictionary<string,object>();
			StringBuilder sb = new StringBuilder("SELECT TOP 1");
			sb.Append(" " + MapColumn("P1999_2_14"));
			sb.Append("," + MapColumn("P1999_2_15"));
			sb.Append("," + MapColumn("P1999_2_17",Lang));
			sb.Append("," + MapColumn("P1999_2_16"));
			sb.Append("," + MapColumn("P1999_2_426"));
			sb.Append("," + MapColumn("P1999_2_427"));
			sb.Append("," + MapColumn("P1999_2_428"));
			sb.Append("," + MapColumn("P1999_2_429"));
			sb.Append(" FROM " + MapTable("O1999_2"));
			// When found is true, the reader from the string lookup stays open, still positioned
			// before its row, and is read at the shared code below.
			bool found = false;
			if(id is string)
			{
				Command.CommandText = sb + " WHERE " + MapColumn("P1999_2_428") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1999_2_428",MapType("P1999_2_428")).Value = id;
				DataReader = Command.ExecuteReader();
				if(DataReader.HasRows)
				{
					found = true;
				}
				else
				{
					DataReader.Close();
					if(Regex.IsMatch(id.ToString(), "^\\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\\}?$"))
					{
						id = new Guid(id.ToString());
					}
					else if(!Regex.IsMatch(id.ToString(), "^\\d+$"))
					{
						return null;
					}
				}
			}
			if(!found)
			{
				if(id is Guid)
				{
					sb.Append(" WHERE " + MapColumn("P1999_2_14") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1999_2_14",MapType("P1999_2_14")).Value = id;
				}
				else
				{
					sb.Append(" WHERE " + MapColumn("P1999_2_15") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1999_2_15",MapType("P1999_2_15")).Value = id;
				}
				Command.CommandText = sb.ToString();
				DataReader = Command.ExecuteReader();
				if(!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
			}
			// Both paths reach this point with an open reader that has rows. Columns are read by
			// position, so this order must match the SELECT list built above.
			DataReader.Read();
			int i = 0;
			item["P1999_2_14"] = DataReader[i++];
			item["P1999_2_15"] = DataReader[i++];
			item["P1999_2_17"] = DataReader[i++];
			// A root row has a NULL parent, which callers receive as Guid.Empty.
			item["P1999_2_16"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
			i++;
			item["P1999_2_426"] = DataReader[i++];
			item["P1999_2_427"] = DataReader[i++];
			// Falls back to column 1, the inner id, so a row with inner id 7 and no P1999_2_428
			// value reports 7.
			item["P1999_2_428"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
			i++;
			item["P1999_2_429"] = DataReader[i++];
			DataReader.Close();
			return item;
		}

		/// <summary>
		/// Fills in the ordering number, the language list and the path, then inserts every entry
		/// of item. item must not already hold P1999_2_18 or P1999_2_20, because Dictionary.Add
		/// throws on an existing key.
		/// </summary>
		public void Add(Dictionary<string,object> item)
		{
			Command.Parameters.Clear();
			// On an empty table MAX is NULL and NULL + 1 stays NULL, so the result comes back as
			// DBNull and the first row gets 1.
			Command.CommandText = "SELECT MAX(" + MapColumn("P1999_2_18") + ") + 1 FROM " + MapTable("O1999_2");
			object obj = Command.ExecuteScalar();
			if(obj == DBNull.Value)
			{
				item.Add("P1999_2_18",1);
			}
			else
			{
				item.Add("P1999_2_18",obj);
			}

			item.Add("P1999_2_20","|" + Lang + "|");

			if(item.ContainsKey("P1999_2_16"))
			{
				if(item["P1999_2_16"] == DBNull.Value)
				{
					item["P1999_2_19"] = "0";
				}
				else
				{
					Command.Parameters.Clear();
					// The parameter is added once without a value; each pass of the loop sets its
					// value to the current parent Guid.
					Command.Parameters.Add("@P1999_2_14",MapType("P1999_2_14"));
					string strLevel = "";
					object pid = item["P1999_2_16"];
					// Each pass reads the row with the current Guid, prepends "." plus its inner
					// id, and moves on to that row's parent. The loop ends at a row with a NULL
					// parent or at a Guid with no row. Example: the parent B has inner id 5 and
					// its parent A (inner id 2) is a root; the loop yields ".5" and then ".2.5",
					// so the path is "0.2.5".
					while(!Convert.IsDBNull(pid))
					{
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_2_16") + "," + MapColumn("P1999_2_15") + " FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_14") + "=?";
						Command.Parameters["@P1999_2_14"].Value = pid;
						DataReader = Command.ExecuteReader();
						if(!DataReader.HasRows)
						{
							DataReader.Close();
							break;
						}
						DataReader.Read();
						pid = DataReader[0];
						object id = DataReader[1];
						DataReader.Close();
						strLevel = "." + id + strLevel;
					}
					item["P1999_2_19"] = "0" + strLevel;
				}
			}
			else
			{
				// With no parent given, the row becomes a root with path "0".
				item["P1999_2_16"] = DBNull.Value;
				item["P1999_2_19"] = "0";
			}
			StringBuilder sbCols = new StringBuilder();
			StringBuilder sbParams = new StringBuilder();
			Command.Parameters.Clear();
			// The INSERT takes its column list and placeholder list from the two builders that
			// PrepareParameters fills from item.
			PrepareParameters(sbCols,sbParams,item);
			Command.CommandText = "INSERT INTO " + MapTable("O1999_2") + "(" + sbCols + ") VALUES(" + sbParams + ")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// First copies the changed name and the four other fields into the rows of O1999_10,
		/// O1999_5 and O1999_6 that point at this region. It then guards the parent change, updates
		/// the language list, re-paths the subtree when the parent changes, and finally updates the
		/// row itself.
		/// </summary>
		public void Modify(int id, Dictionary<string,object> changes)
		{
			// the copies of the region kept by songs, people and albums: table, region id, name, page generate, template, id, extension
			string[][] holders = {
				new string[] { "O1999_10", "P1999_10_175", "P1999_10_204", "P1999_10_339", "P1999_10_340", "P1999_10_341", "P1999_10_342" },
				new string[] { "O1999_5", "P1999_5_31", "P1999_5_57", "P1999_5_360", "P1999_5_361", "P1999_5_362", "P1999_5_363" },
				new string[] { "O1999_6", "P1999_6_77", "P1999_6_106", "P1999_6_379", "P1999_6_380", "P1999_6_381", "P1999_6_382" } };
			// Key j maps to holder column j + 2; for example a change to "P1999_2_427" (j = 2)
			// updates holder[4], which is "P1999_10_340" in the first table. The name key carries
			// the Lang suffix, and its holder column is mapped with Lang as well.
			string[] keys = { "P1999_2_17" + Lang, "P1999_2_426", "P1999_2_427", "P1999_2_428", "P1999_2_429" };
			foreach(string[] holder in holders)
			{
				Command.Parameters.Clear();
				string fields = null;
				for(int j = 0; j < keys.Length; j++)
				{
					if(!changes.ContainsKey(keys[j])) continue;
					Command.Parameters.Add("@" + holder[j + 2], MapType(holder[j + 2])).Value = changes[keys[j]];
					if(fields != null) fields += ",";
					fields += (j == 0 ? MapColumn(holder[j + 2], Lang) : MapColumn(holder[j + 2])) + "=?";
				}
				if(fields != null)
				{
					Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_2_14") + " FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_15") + "=" + id;
					// The Guid parameter is added after the SET parameters because OleDb binds ?
					// by position, and the WHERE placeholder comes last.
					Command.Parameters.Add("@" + holder[1], MapType(holder[1])).Value = Command.ExecuteScalar();
					Command.CommandText = "UPDATE " + MapTable(holder[0]) + " SET " + fields + " WHERE " + MapColumn(holder[1]) + "=?";
					Command.ExecuteNonQuery();
				}
			}
			// Drops the parent change if the new parent is this row or one of its descendants,
			// which keeps the tree free of cycles. Example: region 4 has child 9 with path "0.4";
			// setting 9's Guid as the parent counts one match, so the change is removed.
			if(changes.ContainsKey("P1999_2_16") && !Convert.IsDBNull(changes["P1999_2_16"]))
			{
				Command.Parameters.Clear();
				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_14") + "=? AND (" + MapColumn("P1999_2_15") + "=" + id + " OR " + MapColumn("P1999_2_19") + " LIKE '%." + id + "' OR " + MapColumn("P1999_2_19") + " LIKE '%." + id + ".%')";
				Command.Parameters.Add("@P1999_2_14",MapType("P1999_2_14")).Value = changes["P1999_2_16"];
				if(Convert.ToInt32(Command.ExecuteScalar()) > 0)
				{
					changes.Remove("P1999_2_16");
				}
			}
			// The @P1999_2_15 parameter set here is still in place for the path query further
			// down.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1999_2_15",MapType("P1999_2_15")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1999_2_20") + " FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_15") + "=?";
			string lang = Convert.ToString(Command.ExecuteScalar());
			// A list "|a|" gains "b|" and becomes "|a|b|". changes must not already hold
			// P1999_2_20 in this case, since Add throws on an existing key.
			if(!lang.Contains("|" + Lang + "|"))
			{
				changes.Add("P1999_2_20",lang + Lang + "|");
			}
			if(changes.ContainsKey("P1999_2_16"))
			{
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_2_19") + " FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_15") + "=?";
				// The old path is read before the new one is stored in changes, because the
				// subtree rewrite needs both.
				object strP1999_2_191 = Command.ExecuteScalar();
				if(changes["P1999_2_16"] == DBNull.Value)
				{
					changes["P1999_2_19"] = "0";
				}
				else
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1999_2_14",MapType("P1999_2_14"));
					string strLevel = "";
					object pid = changes["P1999_2_16"];
					while(!Convert.IsDBNull(pid))
					{
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_2_16") + "," + MapColumn("P1999_2_15") + " FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_14") + "=?";
						Command.Parameters["@P1999_2_14"].Value = pid;
						DataReader = Command.ExecuteReader();
						if(!DataReader.HasRows)
						{
							DataReader.Close();
							break;
						}
						DataReader.Read();
						pid = DataReader[0];
						object id1 = DataReader[1];
						DataReader.Close();
						strLevel = "." + id1 + strLevel;
					}
					changes["P1999_2_19"] = "0" + strLevel;
				}
				string strP1999_2_19 = strP1999_2_191 + "." + id;
				string strP1999_2_19New = changes["P1999_2_19"] + "." + id;
				Command.CommandText = "UPDATE " + MapTable("O1999_2") + " SET " + MapColumn("P1999_2_19") + "='" + strP1999_2_19New + "' + Right(" + MapColumn("P1999_2_19") + ",Len(" + MapColumn("P1999_2_19") + ") - " + strP1999_2_19.Length + ") WHERE " + MapColumn("P1999_2_19") + "='" + strP1999_2_19 + "' OR " + MapColumn("P1999_2_19") + " LIKE '" + strP1999_2_19 + ".%'";
				Command.ExecuteNonQuery();
			}
			// The final UPDATE applies every remaining change, including the recomputed path and
			// language list. The id parameter is added after PrepareParameters so that it binds to
			// the trailing WHERE placeholder.
			StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1999_2") + " SET ");
			Command.Parameters.Clear();
			PrepareParameters(sb,changes);
			Command.Parameters.Add("@P1999_2_15",MapType("P1999_2_15")).Value = id;
			Command.CommandText = sb + " WHERE " + MapColumn("P1999_2_15") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Removes the row and every row whose path has this id as a segment, that is, its whole
		/// subtree.
		/// </summary>
		public void Delete(int id)
		{
			Command.CommandText = "DELETE FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_15") + "=? OR " + MapColumn("P1999_2_19") + " LIKE '%." + id + "' OR " + MapColumn("P1999_2_19") + " LIKE '%." + id + ".%'";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1999_2_15",MapType("P1999_2_15")).Value = id;
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Gives region from the parent and the ordering slot of region to, and re-paths from's
		/// subtree. Both regions must exist, because the reads below assume each query returns a
		/// row.
		/// </summary>
		public void Move(int from, int to)
		{
			if(from == to) return;
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1999_2_15",MapType("P1999_2_15"));
			// Refuses when to lies inside from's subtree. Example: from = 4, and to = 12 has path
			// "0.4.9"; the count is 1, so nothing moves.
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_15") + "=? AND (" + MapColumn("P1999_2_19") + " LIKE '%." + from + "' OR " + MapColumn("P1999_2_19") + " LIKE '%." + from + ".%')";
			Command.Parameters["@P1999_2_15"].Value = to;
			if(Convert.ToInt32(Command.ExecuteScalar()) > 0)
			{
				return;
			}
			Command.CommandText = "SELECT " + MapColumn("P1999_2_16") + "," + MapColumn("P1999_2_18") + " FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_15") + "=?";
			DataReader = Command.ExecuteReader();
			DataReader.Read();
			object toPid = DataReader[0];
			int toShift = Convert.ToInt32(DataReader[1]);
			DataReader.Close();
			Command.CommandText = "SELECT " + MapColumn("P1999_2_15") + "," + MapColumn("P1999_2_18") + " FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_15") + "=?";
			Command.Parameters["@P1999_2_15"].Value = from;
			DataReader = Command.ExecuteReader();
			DataReader.Read();
			object fromId = DataReader[0];
			int fromShift = Convert.ToInt32(DataReader[1]);
			DataReader.Close();
			// @P1999_2_15 still holds from, so this reads from's current parent path.
			Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_2_19") + " FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_15") + "=?";
			object strOldParentLvl = Command.ExecuteScalar();
			string strNewParentLvl;
			if(toPid == DBNull.Value)
			{
				strNewParentLvl = "0";
			}
			else
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1999_2_14",MapType("P1999_2_14"));
				string strLevel = "";
				object pid = toPid;
				while(!Convert.IsDBNull(pid))
				{
					Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_2_16") + "," + MapColumn("P1999_2_15") + " FROM " + MapTable("O1999_2") + " WHERE " + MapColumn("P1999_2_14") + "=?";
					Command.Parameters["@P1999_2_14"].Value = pid;
					DataReader = Command.ExecuteReader();
					if(!DataReader.HasRows)
					{
						DataReader.Close();
						break;
					}
					DataReader.Read();
					pid = DataReader[0];
					object id = DataReader[1];
					DataReader.Close();
					strLevel = "." + id + strLevel;
				}
				strNewParentLvl = "0" + strLevel;
			}
			string strOldLvl1 = strOldParentLvl + "." + fromId;
			string strNewLvl1 = strNewParentLvl + "." + fromId;
			// The subtree is rewritten while it still matches from's old full path; only then is
			// from's own parent and path updated.
			Command.CommandText = "UPDATE " + MapTable("O1999_2") + " SET " + MapColumn("P1999_2_19") + "='" + strNewLvl1 + "' + Right(" + MapColumn("P1999_2_19") + ",Len(" + MapColumn("P1999_2_19") + ") - " + strOldLvl1.Length + ") WHERE " + MapColumn("P1999_2_19") + "='" + strOldLvl1 + "' OR " + MapColumn("P1999_2_19") + " LIKE '" + strOldLvl1 + ".%'";
			Command.ExecuteNonQuery();
			Command.CommandText = "UPDATE " + MapTable("O1999_2") + " SET " + MapColumn("P1999_2_16") + "=?," + MapColumn("P1999_2_19") + "='" + strNewParentLvl + "' WHERE " + MapColumn("P1999_2_15") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1999_2_16",MapType("P1999_2_16")).Value = toPid;
			Command.Parameters.Add("@P1999_2_15",MapType("P1999_2_15")).Value = from;
			Command.ExecuteNonQuery();
			// Example: fromShift 8, toShift 3. Rows 3 to 7 shift to 4 to 8 and from takes 3, so it
			// lands just before to. When the values are equal, every row at or above toShift, from
			// included, moves up by one.
			if(fromShift > toShift)
			{
				Command.CommandText = "UPDATE " + MapTable("O1999_2") + " SET " + MapColumn("P1999_2_18") + "=" + MapColumn("P1999_2_18") + "+1 WHERE " + MapColumn("P1999_2_18") + ">=" + toShift + " AND " + MapColumn("P1999_2_18") + " < " + fromShift;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1999_2") + " SET " + MapColumn("P1999_2_18") + "=" + toShift + " WHERE " + MapColumn("P1999_2_15") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1999_2_15",MapType("P1999_2_15")).Value = from;
				Command.ExecuteNonQuery();
			}
			else if(fromShift == toShift)
			{
				Command.CommandText = "UPDATE " + MapTable("O1999_2") + " SET " + MapColumn("P1999_2_18") + "=" + MapColumn("P1999_2_18") + "+1 WHERE " + MapColumn("P1999_2_18") + ">=" + toShift;
				Command.ExecuteNonQuery();
			}
			else
			{
				// Example: fromShift 3, toShift 8. Rows 4 to 8 drop to 3 to 7 and from takes 8, so
				// it lands just after to.
				Command.CommandText = "UPDATE " + MapTable("O1999_2") + " SET " + MapColumn("P1999_2_18") + "=" + MapColumn("P1999_2_18") + "-1 WHERE " + MapColumn("P1999_2_18") + "<=" + toShift + " AND " + MapColumn("P1999_2_18") + " > " + fromShift;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1999_2") + " SET " + MapColumn("P1999_2_18") + "=" + toShift + " WHERE " + MapColumn("P1999_2_15") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1999_2_15",MapType("P1999_2_15")).Value = from;
				Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// page is 1-based. For page 3 with pageSize 10, TOP 30 rows are read, the first 20 are
		/// skipped and 10 are kept. With pageSize -1 there is no TOP and no skipping, so every row
		/// is returned.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("P1999_2_14",MapCSType("P1999_2_14"));
			dt.Columns.Add("P1999_2_15",MapCSType("P1999_2_15"));
			dt.Columns.Add("P1999_2_16",MapCSType("P1999_2_16"));
			dt.Columns.Add("P1999_2_17",MapCSType("P1999_2_17"));
			dt.Columns.Add("P1999_2_426",MapCSType("P1999_2_426"));
			dt.Columns.Add("P1999_2_427",MapCSType("P1999_2_427"));
			dt.Columns.Add("P1999_2_428",MapCSType("P1999_2_428"));
			dt.Columns.Add("P1999_2_429",MapCSType("P1999_2_429"));
			Command.Parameters.Clear();
			StringBuilder sbCond = new StringBuilder();
			if(!String.IsNullOrEmpty(condition))
			{
				// Unlike the else branch, the language column is written here without MapColumn,
				// and the whole clause, the caller's condition included, is passed to
				// ParseCondition.
				sbCond.Append(" WHERE P1999_2_20 LIKE '%|" + Lang + "|%' AND ");
				sbCond.Append("(" + condition + ")");
				ParseCondition(sbCond, "");
			}
			else
			{
				sbCond.Append(" WHERE " + MapColumn("P1999_2_20") + " LIKE '%|" + Lang + "|%'");
			}
			if(!String.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + ParseSort(sort, "");
			}
			else
			{
				// Without a sort, rows come in ascending ordering number, the value that Move
				// renumbers.
				sort = " ORDER BY " + MapColumn("P1999_2_18") + " ASC";
			}

			StringBuilder sb = new StringBuilder("SELECT");
			if(page > 0 && pageSize > 0)
			{
				sb.Append(" TOP " + (page * pageSize));
			}
			sb.Append(" " + MapColumn("P1999_2_14"));
			sb.Append("," + MapColumn("P1999_2_15"));
			sb.Append("," + MapColumn("P1999_2_16"));
			sb.Append("," + MapColumn("P1999_2_17",Lang));
			sb.Append("," + MapColumn("P1999_2_426"));
			sb.Append("," + MapColumn("P1999_2_427"));
			sb.Append("," + MapColumn("P1999_2_428"));
			sb.Append("," + MapColumn("P1999_2_429"));
			sb.Append(" FROM " + MapTable("O1999_2"));
			sb.Append(sbCond + sort);
			Command.CommandText = sb.ToString();
			
			int r = 0;
			int c = 0;
			int pageStartItem = (page - 1) * pageSize;

			DataReader = Command.ExecuteReader();
			while(DataReader.Read())
			{
				if(pageSize != -1)
				{
					if(r < pageStartItem)
					{
						r++;
						continue;
					}
					if(c == pageSize)
					{
						break;
					}
				}

				DataRow dr = dt.NewRow();
				int i = 0;
				dr["P1999_2_14"] = DataReader[i++];
				dr["P1999_2_15"] = DataReader[i++];
				// In this SELECT the parent is the third column, unlike Get; the positional reads
				// follow this order.
				dr["P1999_2_16"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
				i++;
				dr["P1999_2_17"] = DataReader[i++];
				dr["P1999_2_426"] = DataReader[i++];
				dr["P1999_2_427"] = DataReader[i++];
				dr["P1999_2_428"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
				i++;
				dr["P1999_2_429"] = DataReader[i++];
				dt.Rows.Add(dr);

				c++;
			}
			DataReader.Close();

			return dt;
		}

		/// <summary>
		/// Applies the same language filter and condition as List, so the count matches the rows
		/// List can page through.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder sbCond = new StringBuilder();
			if(!String.IsNullOrEmpty(condition))
			{
				sbCond.Append(" WHERE P1999_2_20 LIKE '%|" + Lang + "|%' AND ");
				sbCond.Append("(" + condition + ")");
				ParseCondition(sbCond, "");
			}
			else
			{
				sbCond.Append(" WHERE " + MapColumn("P1999_2_20") + " LIKE '%|" + Lang + "|%'");
			}
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_2") + sbCond;
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		/// <summary>
		/// Explicit IDalBase implementation that reads and writes the inherited CheckRight.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get
			{
				return CheckRight;
			}
			set
			{
				CheckRight = value;
			}
		}
	}
}
