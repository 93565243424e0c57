/*
 * Maps table O1989_2 through OleDb as a tree of rows. Each row has a Guid key (P1989_2_19), an
 * integer inner id (P1989_2_20), a parent Guid (P1989_2_21), a position used across the whole
 * table (P1989_2_23), an ancestor path of inner ids such as "0.3.7" (P1989_2_24) and a
 * pipe-delimited language list (P1989_2_25). The methods share Command and DataReader from
 * OleDbBase, so each query clears or resets parameters and closes the reader before the next one
 * runs. Add, Modify and Move build the ancestor path by walking parent links upward, and Modify
 * and Move rewrite descendants' paths by prefix replacement.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;
using System.Data.SqlTypes;
using System.Data.Common;
using QuanoRen.VideoModule.Dal;

namespace QuanoRen.VideoModule.OleDb
{
	/// <summary>
	/// Data access for O1989_2 and, in Modify, the mirrored columns in O1989_10, O1989_5 and
	/// O1989_6. OleDb uses positional "?" markers, so throughout this class the order of
	/// Parameters.Add must match the order of "?" in the command text.
	/// </summary>
	public class Region : OleDbBase, IRegion, IDalBase
	{
    
      /// <summary>
      /// Looks up the inner id for a Guid key. ExecuteScalar gives null when no row matches, so an
      /// unknown Guid yields 0.
      /// </summary>
      public int GetInnerIDFromGuid(System.Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_2_19", MapType("P1989_2_19")).Value = guid;




            Command.CommandText = "SELECT " + MapColumn("P1989_2_20") + " FROM " + MapTable("O1989_2") + " WHERE " + MapColumn("P1989_2_19") + "=?";

            object value = Command.ExecuteScalar();
            if (value == null)
            {
                return 0;
            }
            return (int)value;
        }
        /// <summary>
        /// Reverse of GetInnerIDFromGuid: an unknown inner id yields Guid.Empty.
        /// </summary>
        public System.Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_2_20", MapType("P1989_2_20")).Value = id;




            Command.CommandText = "SELECT " + MapColumn("P1989_2_19") + " FROM " + MapTable("O1989_2") + " WHERE " + MapColumn("P1989_2_20") + "=?";

            object value = Command.ExecuteScalar();
            if (value == null)
            {
                return System.Guid.Empty;
            }
            return (System.Guid)value;
        }


		#region IRegion 成员

		/// <summary>
		/// Returns one row as a dictionary, or null when nothing matches. A string id is first
		/// tried against P1989_2_389. If no row has it, a Guid-shaped string is parsed and looked
		/// up by P1989_2_19, an all-digit string is looked up by P1989_2_20, and any other string
		/// returns null. Non-string ids go straight to the Guid or inner-id lookup.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();

			// The select order here, with 22 before 21, is the order the positional reads below
			// rely on.
			StringBuilder cmdText = new StringBuilder("SELECT TOP 1");
			cmdText.Append(" " + MapColumn("P1989_2_19"));
			cmdText.Append("," + MapColumn("P1989_2_20"));
			cmdText.Append("," + MapColumn("P1989_2_22", Lang));
			cmdText.Append("," + MapColumn("P1989_2_21"));
			cmdText.Append("," + MapColumn("P1989_2_387"));
			cmdText.Append("," + MapColumn("P1989_2_388"));
			cmdText.Append("," + MapColumn("P1989_2_389"));
			cmdText.Append("," + MapColumn("P1989_2_390"));


			cmdText.Append(" FROM " + MapTable("O1989_2"));

			bool found = false;
			if (id is string)
			{
				// The WHERE clause is added to a copy, so cmdText stays bare for the fallback
				// lookups below.
				Command.CommandText = cmdText + " WHERE " + MapColumn("P1989_2_389") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_2_389", MapType("P1989_2_389")).Value = id;



				DataReader = Command.ExecuteReader();
				if (false == DataReader.HasRows)
				{
					DataReader.Close();
					// Thirty-two hex digits, optionally hyphenated 8-4-4-4-12 and optionally
					// braced, become a Guid. A digit-only string stays a string and goes to the
					// inner-id branch.
					if (System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
						id = new Guid(id.ToString());
					else if (false == System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\d+$"))
						return null;
				}
				else
				{
					// The reader stays open so the shared Read below consumes this row.
					found = true;
				}
			}

			if (false == found)
			{
				if (id is Guid)
				{
					cmdText.Append(" WHERE " + MapColumn("P1989_2_19") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1989_2_19", MapType("P1989_2_19")).Value = id;



				}
				else
				{
					cmdText.Append(" WHERE " + MapColumn("P1989_2_20") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1989_2_20", MapType("P1989_2_20")).Value = id;



				}
				Command.CommandText = cmdText.ToString();
				DataReader = Command.ExecuteReader();
				if (false == DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
			}
			// Every path that reaches here holds an open reader with at least one row.
			DataReader.Read();



			// Reads are by index, so i must follow the column order of the SELECT.
			int i = 0;
			result["P1989_2_19"] = DataReader[i++];
			result["P1989_2_20"] = DataReader[i++];
			result["P1989_2_22"] = DataReader[i++];
			// A null parent is returned as Guid.Empty rather than DBNull.
			result["P1989_2_21"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
			result["P1989_2_387"] = DataReader[i++];
			result["P1989_2_388"] = DataReader[i++];
			// When P1989_2_389 is empty, index 1, the inner id, is returned in its place.
			result["P1989_2_389"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
			result["P1989_2_390"] = DataReader[i++];






			DataReader.Close();

			return result;
		}

		/// <summary>
		/// Inserts a row built from item and mutates item in place, adding position, language list,
		/// parent and path. Because Dictionary.Add is used for P1989_2_23 and P1989_2_25, an item
		/// that already holds either key throws ArgumentException.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			// The new row goes after every existing position. Example: highest position 8 gives 9.
			// On an empty table MAX is NULL, read as DBNull, so the position starts at 1.
			Command.CommandText = "SELECT MAX(" + MapColumn("P1989_2_23") + ") + 1 FROM " + MapTable("O1989_2");
			object pos = Command.ExecuteScalar();
			if (pos == DBNull.Value)
				item.Add("P1989_2_23", 1);
			else
				item.Add("P1989_2_23", pos);
			// The list starts with only the current language, wrapped in pipes so LIKE '%|x|%'
			// filters match whole entries.
			item.Add("P1989_2_25", "|" + Lang + "|");
			if (item.ContainsKey("P1989_2_21"))
			{
				// An explicit DBNull parent makes a root row with path "0".
				if (item["P1989_2_21"] == DBNull.Value)
					item["P1989_2_24"] = "0";
				else
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1989_2_19", MapType("P1989_2_19"));
					string xpath = "";
					object pid = item["P1989_2_21"];
					// Walks up from the parent. Each step fetches the row whose Guid is pid,
					// prepends its inner id and moves on to that row's parent. The walk stops at a
					// null parent or a missing row. Example: parent id 7 under root id 3 gives
					// ".3.7", so the path is "0.3.7". The path lists ancestors only, not this
					// row's own id.
					while (false == Convert.IsDBNull(pid))
					{
						Command.CommandText = "SELECT TOP 1 "
							+ MapColumn("P1989_2_21") + "," + MapColumn("P1989_2_20")
							+ " FROM " + MapTable("O1989_2")
							+ " WHERE " + MapColumn("P1989_2_19") + "=?";



						// Only the value changes per step; the single parameter added above is
						// reused.
						Command.Parameters["@P1989_2_19"].Value = pid;
						DataReader = Command.ExecuteReader();
						if (false == DataReader.HasRows)
						{
							DataReader.Close();
							break;
						}
						DataReader.Read();
						pid = DataReader[0];
						object i = DataReader[1];
						// The reader must be closed before the next ExecuteReader on the shared
						// command.
						DataReader.Close();
						xpath = "." + i + xpath;
					}


					item["P1989_2_24"] = "0" + xpath;

				}
			}
			else
			{
				// With no parent key the row becomes a root, and both keys are set so they are
				// written with the rest.
				item["P1989_2_21"] = DBNull.Value;
				item["P1989_2_24"] = "0";

			}
			StringBuilder columns = new StringBuilder();
			StringBuilder values = new StringBuilder();
			Command.Parameters.Clear();
			// Parameters are cleared first so nothing from the path walk is left when
			// PrepareParameters fills the column and value lists from item.
			PrepareParameters(columns, values, item);
			Command.CommandText = "INSERT INTO " + MapTable("O1989_2") + "(" + columns + ") VALUES(" + values + ")";


			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates row id in four stages. First it copies the name and P1989_2_387 to 390 into
		/// three mirror tables for the row's Guid. Then it drops a parent change that would form a
		/// cycle and adds the current language to the list. If the parent still changes, it
		/// recomputes this row's path and its descendants' paths, and finally it runs the UPDATE on
		/// O1989_2.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			// Each pass handles one mirror table: 0 is O1989_10, 1 is O1989_5 and 2 is O1989_6. A
			// pass that finds none of the keys runs no query.
			for (int i = 0; i < 3; i++)
			{
				Command.Parameters.Clear();
				string columns = null;
				if (i == 0)
				{
					// The name key in changes carries the language as a suffix, while MapColumn
					// receives Lang as a separate argument.
					if (changes.ContainsKey("P1989_2_22" + Lang))
					{
						Command.Parameters.Add("@P1989_10_207", MapType("P1989_10_207")).Value = changes["P1989_2_22" + Lang];
						columns = MapColumn("P1989_10_207", Lang) + "=?";
					}

					if (changes.ContainsKey("P1989_2_387"))
					{
						Command.Parameters.Add("@P1989_10_301", MapType("P1989_10_301")).Value = changes["P1989_2_387"];
						// Markers and parameters are appended in step, keeping each "?" paired
						// with its value.
						if (null != columns) { columns += ","; }
						columns += MapColumn("P1989_10_301") + "=?";
					}
					if (changes.ContainsKey("P1989_2_388"))
					{
						Command.Parameters.Add("@P1989_10_302", MapType("P1989_10_302")).Value = changes["P1989_2_388"];
						if (null != columns) { columns += ","; }
						columns += MapColumn("P1989_10_302") + "=?";
					}
					if (changes.ContainsKey("P1989_2_389"))
					{
						Command.Parameters.Add("@P1989_10_303", MapType("P1989_10_303")).Value = changes["P1989_2_389"];
						if (null != columns) { columns += ","; }
						columns += MapColumn("P1989_10_303") + "=?";
					}
					if (changes.ContainsKey("P1989_2_390"))
					{
						Command.Parameters.Add("@P1989_10_304", MapType("P1989_10_304")).Value = changes["P1989_2_390"];
						if (null != columns) { columns += ","; }
						columns += MapColumn("P1989_10_304") + "=?";
					}


					if (null != columns)
					{
						// id is an int, so it is concatenated into the text. The Guid this returns
						// becomes the last parameter, matching the WHERE "?" that follows the SET
						// markers.
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_2_19")
							+ " FROM " + MapTable("O1989_2") + " WHERE "
							+ MapColumn("P1989_2_20") + "=" + id;



						Command.Parameters.Add("@P1989_10_180", MapType("P1989_10_180")).Value = Command.ExecuteScalar();
						Command.CommandText = "UPDATE " + MapTable("O1989_10") + " SET " + columns
							+ " WHERE " + MapColumn("P1989_10_180") + "=?";

						Command.ExecuteNonQuery();
					}
				}
				else if (i == 1)
				{
					// Same as pass 0, for the O1989_5 columns.
					if (changes.ContainsKey("P1989_2_22" + Lang))
					{
						Command.Parameters.Add("@P1989_5_62", MapType("P1989_5_62")).Value = changes["P1989_2_22" + Lang];
						columns = MapColumn("P1989_5_62", Lang) + "=?";
					}

					if (changes.ContainsKey("P1989_2_387"))
					{
						Command.Parameters.Add("@P1989_5_322", MapType("P1989_5_322")).Value = changes["P1989_2_387"];
						if (null != columns) { columns += ","; }
						columns += MapColumn("P1989_5_322") + "=?";
					}
					if (changes.ContainsKey("P1989_2_388"))
					{
						Command.Parameters.Add("@P1989_5_323", MapType("P1989_5_323")).Value = changes["P1989_2_388"];
						if (null != columns) { columns += ","; }
						columns += MapColumn("P1989_5_323") + "=?";
					}
					if (changes.ContainsKey("P1989_2_389"))
					{
						Command.Parameters.Add("@P1989_5_324", MapType("P1989_5_324")).Value = changes["P1989_2_389"];
						if (null != columns) { columns += ","; }
						columns += MapColumn("P1989_5_324") + "=?";
					}
					if (changes.ContainsKey("P1989_2_390"))
					{
						Command.Parameters.Add("@P1989_5_325", MapType("P1989_5_325")).Value = changes["P1989_2_390"];
						if (null != columns) { columns += ","; }
						columns += MapColumn("P1989_5_325") + "=?";
					}


					if (null != columns)
					{
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_2_19")
							+ " FROM " + MapTable("O1989_2") + " WHERE "
							+ MapColumn("P1989_2_20") + "=" + id;



						Command.Parameters.Add("@P1989_5_36", MapType("P1989_5_36")).Value = Command.ExecuteScalar();
						Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + columns
							+ " WHERE " + MapColumn("P1989_5_36") + "=?";

						Command.ExecuteNonQuery();
					}
				}
				else if (i == 2)
				{
					// Same as pass 0, for the O1989_6 columns.
					if (changes.ContainsKey("P1989_2_22" + Lang))
					{
						Command.Parameters.Add("@P1989_6_127", MapType("P1989_6_127")).Value = changes["P1989_2_22" + Lang];
						columns = MapColumn("P1989_6_127", Lang) + "=?";
					}

					if (changes.ContainsKey("P1989_2_387"))
					{
						Command.Parameters.Add("@P1989_6_341", MapType("P1989_6_341")).Value = changes["P1989_2_387"];
						if (null != columns) { columns += ","; }
						columns += MapColumn("P1989_6_341") + "=?";
					}
					if (changes.ContainsKey("P1989_2_388"))
					{
						Command.Parameters.Add("@P1989_6_342", MapType("P1989_6_342")).Value = changes["P1989_2_388"];
						if (null != columns) { columns += ","; }
						columns += MapColumn("P1989_6_342") + "=?";
					}
					if (changes.ContainsKey("P1989_2_389"))
					{
						Command.Parameters.Add("@P1989_6_343", MapType("P1989_6_343")).Value = changes["P1989_2_389"];
						if (null != columns) { columns += ","; }
						columns += MapColumn("P1989_6_343") + "=?";
					}
					if (changes.ContainsKey("P1989_2_390"))
					{
						Command.Parameters.Add("@P1989_6_344", MapType("P1989_6_344")).Value = changes["P1989_2_390"];
						if (null != columns) { columns += ","; }
						columns += MapColumn("P1989_6_344") + "=?";
					}


					if (null != columns)
					{
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_2_19")
							+ " FROM " + MapTable("O1989_2") + " WHERE "
							+ MapColumn("P1989_2_20") + "=" + id;



						Command.Parameters.Add("@P1989_6_99", MapType("P1989_6_99")).Value = Command.ExecuteScalar();
						Command.CommandText = "UPDATE " + MapTable("O1989_6") + " SET " + columns
							+ " WHERE " + MapColumn("P1989_6_99") + "=?";

						Command.ExecuteNonQuery();
					}
				}



			}



			// Cycle guard: counts rows whose Guid is the proposed parent and that are this row or
			// have id in their path, meaning they are its descendants. If any match, the parent
			// change is dropped, so neither parent nor path is updated. Both LIKE forms are
			// needed: '%.1' catches a path ending in 1 and '%.1.%' catches 1 mid-path, whereas
			// '%.1%' would also match 12.
			if (changes.ContainsKey("P1989_2_21") && false == Convert.IsDBNull(changes["P1989_2_21"]))
			{
				Command.Parameters.Clear();
				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1989_2")
					+ " WHERE " + MapColumn("P1989_2_19") + "=? "
							+ "AND (" + MapColumn("P1989_2_20") + "=" + id + " OR " + MapColumn("P1989_2_24") + " LIKE '%." + id + "' OR "
					+ MapColumn("P1989_2_24") + " LIKE '%." + id + ".%')";
				Command.Parameters.Add("@P1989_2_19", MapType("P1989_2_19")).Value = changes["P1989_2_21"];
				if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
				{
					changes.Remove("P1989_2_21");
				}
			}

			// Adds Lang to the language list only if it is absent. Example: "|a|" with language b
			// becomes "|a|b|". changes.Add throws if changes already holds P1989_2_25.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_2_20", MapType("P1989_2_20")).Value = id;




			Command.CommandText = "SELECT " + MapColumn("P1989_2_25") + " FROM " + MapTable("O1989_2") + " WHERE " + MapColumn("P1989_2_20") + "=?";

			String lang = Convert.ToString(Command.ExecuteScalar());
			if (false == lang.Contains("|" + Lang + "|"))
			{
				changes.Add("P1989_2_25", lang + Lang + "|");
			}

			if (changes.ContainsKey("P1989_2_21"))
			{
				// Reads the row's current path before it is rewritten. The id parameter is still
				// set from the language query above.
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_2_24")
					+ " FROM " + MapTable("O1989_2") + " WHERE " + MapColumn("P1989_2_20") + "=?";

				object _xpath = Command.ExecuteScalar();
				// A DBNull parent moves the row to the root with path "0". Otherwise the path is
				// rebuilt by the same upward walk as in Add.
				if (changes["P1989_2_21"] == DBNull.Value)
				{
					changes["P1989_2_24"] = "0";
				}
				else
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1989_2_19", MapType("P1989_2_19"));
					string xpath = "";
					object pid = changes["P1989_2_21"];
					while (false == Convert.IsDBNull(pid))
					{
						Command.CommandText = "SELECT TOP 1 "
							+ MapColumn("P1989_2_21") + "," + MapColumn("P1989_2_20")
							+ " FROM " + MapTable("O1989_2")
							+ " WHERE " + MapColumn("P1989_2_19") + "=?";



						Command.Parameters["@P1989_2_19"].Value = pid;
						DataReader = Command.ExecuteReader();
						if (false == DataReader.HasRows)
						{
							DataReader.Close();
							break;
						}
						DataReader.Read();
						pid = DataReader[0];
						object i = DataReader[1];
						DataReader.Close();
						xpath = "." + i + xpath;
					}


					changes["P1989_2_24"] = "0" + xpath;
				}
				string oldXPath = _xpath + "." + id;
				string newXPath = changes["P1989_2_24"] + "." + id;
				Command.CommandText = "UPDATE " + MapTable("O1989_2") + " SET "
					+ MapColumn("P1989_2_24") + "='" + newXPath + "' + Right("
					+ MapColumn("P1989_2_24") + ",Len(" + MapColumn("P1989_2_24") + ") - " + oldXPath.Length + ") "
					+ "WHERE " + MapColumn("P1989_2_24") + "='" + oldXPath + "' OR " + MapColumn("P1989_2_24") + " LIKE '" + oldXPath + ".%'";




				Command.ExecuteNonQuery();
			}

			// The id parameter is added after those from PrepareParameters so it matches the
			// trailing WHERE "?".
			StringBuilder cmdText = new StringBuilder("UPDATE " + MapTable("O1989_2") + " SET ");
			Command.Parameters.Clear();
			PrepareParameters(cmdText, changes);
			Command.Parameters.Add("@P1989_2_20", MapType("P1989_2_20")).Value = id;




			Command.CommandText = cmdText + " WHERE " + MapColumn("P1989_2_20") + "=?";

			Command.ExecuteNonQuery();

		}

		/// <summary>
		/// Deletes the row and every row whose path contains its id, the whole subtree, in one
		/// statement. Only the first condition is a parameter; the LIKE patterns embed the int id.
		/// </summary>
		public void Delete(int id)
		{
			Command.CommandText = "DELETE FROM " + MapTable("O1989_2") + " WHERE " + MapColumn("P1989_2_20") + "=? "
					+ "OR " + MapColumn("P1989_2_24") + " LIKE '%." + id + "' OR "
					+ MapColumn("P1989_2_24") + " LIKE '%." + id + ".%'";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_2_20", MapType("P1989_2_20")).Value = id;



			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Makes from a sibling of to under to's parent and places it next to to in the position
		/// order. It returns unchanged when from equals to or when to lies inside from's subtree.
		/// </summary>
		public void Move(int from, int to)
		{
			if (from == to) { return; }
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_2_20", MapType("P1989_2_20"));
			// This queries row to: a match means to's path contains from, so the move would put
			// from under its own descendant.
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1989_2") + " WHERE " + MapColumn("P1989_2_20") + "=?"
				+ " AND (" + MapColumn("P1989_2_24") + " LIKE '%." + from + "' OR " + MapColumn("P1989_2_24") + " LIKE '%." + from + ".%')";



			Command.Parameters["@P1989_2_20"].Value = to;
			if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
			{
				return;
			}


			// The parameter still holds to, so this reads to's parent and position.
			Command.CommandText = "SELECT " + MapColumn("P1989_2_21") + "," + MapColumn("P1989_2_23") + " FROM " + MapTable("O1989_2")
				+ " WHERE " + MapColumn("P1989_2_20") + "=?";



			DataReader = Command.ExecuteReader();
			DataReader.Read();
			object PID = DataReader[0];
			int to_p = Convert.ToInt32(DataReader[1]);
			DataReader.Close();

			// Next come from's inner id and position, then from's current path while the parameter
			// still holds from.
			Command.CommandText = "SELECT " + MapColumn("P1989_2_20") + "," + MapColumn("P1989_2_23") + " FROM " + MapTable("O1989_2")
				+ " WHERE " + MapColumn("P1989_2_20") + "=?";



			Command.Parameters["@P1989_2_20"].Value = from;
			DataReader = Command.ExecuteReader();
			DataReader.Read();
			object from_id = DataReader[0];
			int from_p = Convert.ToInt32(DataReader[1]);
			DataReader.Close();

			Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_2_24")
				+ " FROM " + MapTable("O1989_2") + " WHERE " + MapColumn("P1989_2_20") + "=?";



			object _oldXPath = Command.ExecuteScalar();
			string newXPath;
			// from takes to's parent, and its new path is built from that parent as in Add.
			if (PID == DBNull.Value)
			{
				newXPath = "0";
			}
			else
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_2_19", MapType("P1989_2_19"));
				string xpath = "";
				object pid = PID;
				while (false == Convert.IsDBNull(pid))
				{
					Command.CommandText = "SELECT TOP 1 "
						+ MapColumn("P1989_2_21") + "," + MapColumn("P1989_2_20")
						+ " FROM " + MapTable("O1989_2")
						+ " WHERE " + MapColumn("P1989_2_19") + "=?";



					Command.Parameters["@P1989_2_19"].Value = pid;
					DataReader = Command.ExecuteReader();
					if (false == DataReader.HasRows)
					{
						DataReader.Close();
						break;
					}
					DataReader.Read();
					pid = DataReader[0];
					object i = DataReader[1];
					DataReader.Close();
					xpath = "." + i + xpath;
				}


				newXPath = "0" + xpath;

			}

			// Descendants of from get their prefix swapped as in Modify before from's own parent
			// and path are set.
			string oldXPath = _oldXPath + "." + from_id;
			string movedXPath = newXPath + "." + from_id;

			Command.CommandText = "UPDATE " + MapTable("O1989_2") + " SET "
				+ MapColumn("P1989_2_24") + "='" + movedXPath + "' + Right("
				+ MapColumn("P1989_2_24") + ",Len(" + MapColumn("P1989_2_24") + ") - " + oldXPath.Length + ") "
				+ "WHERE " + MapColumn("P1989_2_24") + "='" + oldXPath + "' OR " + MapColumn("P1989_2_24") + " LIKE '" + oldXPath + ".%'";




			Command.ExecuteNonQuery();


			Command.CommandText = "UPDATE " + MapTable("O1989_2") + " SET "
				 + MapColumn("P1989_2_21") + "=?," + MapColumn("P1989_2_24") + "='" + newXPath + "' "
				 + "WHERE " + MapColumn("P1989_2_20") + "=?";



			Command.Parameters.Clear();
			// Parameter order matches the SET "?" first, then the WHERE "?".
			Command.Parameters.Add("@P1989_2_21", MapType("P1989_2_21")).Value = PID;
			Command.Parameters.Add("@P1989_2_20", MapType("P1989_2_20")).Value = from;
			Command.ExecuteNonQuery();

			// The shift applies to the whole table, with no parent filter. Example with from_p 5
			// and to_p 2: rows at 2, 3 and 4 move to 3, 4 and 5, and from takes 2, so from lands
			// just before to.
			if (from_p > to_p)
			{

				Command.CommandText = "UPDATE " + MapTable("O1989_2") + " SET " + MapColumn("P1989_2_23") + "=" + MapColumn("P1989_2_23") + "+1 WHERE "
					 + MapColumn("P1989_2_23") + ">=" + to_p + " AND " + MapColumn("P1989_2_23") + " < " + from_p;



				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_2") + " SET " + MapColumn("P1989_2_23") + "=" + to_p + " "
					+ "WHERE " + MapColumn("P1989_2_20") + "=?";



				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_2_20", MapType("P1989_2_20")).Value = from;
				Command.ExecuteNonQuery();
			}
			else if (from_p == to_p)
			{
				// With equal positions, every row at or after to_p moves up by one, from and to
				// included, and from's position is not set separately.
				Command.CommandText = "UPDATE " + MapTable("O1989_2") + " SET " + MapColumn("P1989_2_23") + "=" + MapColumn("P1989_2_23") + "+1 WHERE "
					 + MapColumn("P1989_2_23") + ">=" + to_p;



				Command.ExecuteNonQuery();

			}
			else
			{
				// Here from_p is below to_p. Example with from_p 2 and to_p 5: rows at 3, 4 and 5
				// move to 2, 3 and 4, and from takes 5, so from lands just after to.
				Command.CommandText = "UPDATE " + MapTable("O1989_2") + " SET " + MapColumn("P1989_2_23") + "=" + MapColumn("P1989_2_23") + "-1 WHERE "
					 + MapColumn("P1989_2_23") + "<=" + to_p + " AND " + MapColumn("P1989_2_23") + " > " + from_p;



				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_2") + " SET " + MapColumn("P1989_2_23") + "=" + to_p + " "
					+ "WHERE " + MapColumn("P1989_2_20") + "=?";



				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_2_20", MapType("P1989_2_20")).Value = from;
				Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns one page of rows in the current language. The database returns the first
		/// page*pageSize rows, and earlier pages are skipped while reading. Example: page 3 with
		/// pageSize 10 gives TOP 30, skips 20 and keeps 10. With pageSize -1 no TOP is added and
		/// every matching row is kept.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable result = new DataTable();
			result.Columns.Add("P1989_2_19", MapCSType("P1989_2_19"));
			result.Columns.Add("P1989_2_20", MapCSType("P1989_2_20"));
			result.Columns.Add("P1989_2_21", MapCSType("P1989_2_21"));
			result.Columns.Add("P1989_2_22", MapCSType("P1989_2_22"));
			result.Columns.Add("P1989_2_387", MapCSType("P1989_2_387"));
			result.Columns.Add("P1989_2_388", MapCSType("P1989_2_388"));
			result.Columns.Add("P1989_2_389", MapCSType("P1989_2_389"));
			result.Columns.Add("P1989_2_390", MapCSType("P1989_2_390"));


			Command.Parameters.Clear();

			StringBuilder cStr = new StringBuilder();
			// Rows are limited to those whose language list holds |Lang|. A caller condition is
			// ANDed inside parentheses and then handed to ParseCondition together with cStr.
			if (false == string.IsNullOrEmpty(condition))
			{
				cStr.Append(" WHERE P1989_2_25 LIKE '%|" + Lang + "|%' AND ");

				cStr.Append("(" + condition + ")");
				ParseCondition(cStr, "");
			}else
				cStr.Append(" WHERE " + MapColumn("P1989_2_25") + " LIKE '%|" + Lang + "|%'");
			if (false == string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + ParseSort(sort, "");
			}
			else
			{
				// The default order is the position column.
				sort = " ORDER BY " + MapColumn("P1989_2_23") + " ASC";
			}
			StringBuilder cmdText = new StringBuilder("SELECT");
			if (page > 0 && pageSize > 0)
			{
				cmdText.Append(" TOP " + (page * pageSize));
			}
			cmdText.Append(" " + MapColumn("P1989_2_19"));
			cmdText.Append("," + MapColumn("P1989_2_20"));
			cmdText.Append("," + MapColumn("P1989_2_21"));
			cmdText.Append("," + MapColumn("P1989_2_22", Lang));
			cmdText.Append("," + MapColumn("P1989_2_387"));
			cmdText.Append("," + MapColumn("P1989_2_388"));
			cmdText.Append("," + MapColumn("P1989_2_389"));
			cmdText.Append("," + MapColumn("P1989_2_390"));


			cmdText.Append(" FROM " + MapTable("O1989_2"));
			cmdText.Append(cStr + sort);




			Command.CommandText = cmdText.ToString();
			int skiped = 0;
			int selected = 0;
			int skip = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				if (pageSize != -1)
				{
					// Rows before the page are skipped, and reading stops once pageSize rows are
					// taken.
					if (skiped < skip) { skiped++; continue; } else if (selected == pageSize) { break; }
				}

				DataRow item = result.NewRow();
				// The column order here, with 21 before 22, follows this SELECT, not the one in
				// Get. A DBNull parent and an empty P1989_2_389 are replaced as in Get.
				int i = 0;
				item["P1989_2_19"] = DataReader[i++];
				item["P1989_2_20"] = DataReader[i++];
				item["P1989_2_21"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
				item["P1989_2_22"] = DataReader[i++];
				item["P1989_2_387"] = DataReader[i++];
				item["P1989_2_388"] = DataReader[i++];
				item["P1989_2_389"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
				item["P1989_2_390"] = DataReader[i++];






				result.Rows.Add(item);
				selected++;
			}
			DataReader.Close();


			return result;
		}

		/// <summary>
		/// Counts rows with the same language filter and condition handling as List, giving the
		/// total for paging.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();

			StringBuilder cmdText = new StringBuilder();
			if (false == string.IsNullOrEmpty(condition))
			{
				cmdText.Append(" WHERE P1989_2_25 LIKE '%|" + Lang + "|%' AND ");

				cmdText.Append("(" + condition + ")");
				ParseCondition(cmdText, "");
			}else
				cmdText.Append(" WHERE " + MapColumn("P1989_2_25") + " LIKE '%|" + Lang + "|%'");
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1989_2") + cmdText;



			return Convert.ToInt32(Command.ExecuteScalar());
		}

		#endregion

		/// <summary>
		/// Explicit IDalBase member that forwards to the CheckRight of OleDbBase.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get { return base.CheckRight; }
			set { base.CheckRight = value; }
		}

	}
}
