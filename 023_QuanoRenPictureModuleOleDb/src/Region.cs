/*
 * Reads and writes rows of table O2218_10 over OleDb, keeping them as a tree tagged with
 * languages. Each row points to its parent through P2218_10_19, which holds a parent's P2218_10_17
 * value. It keeps a sibling order number in P2218_10_21 and a dotted path of its ancestors'
 * P2218_10_18 ids in P2218_10_22, such as "0.3.7". Add, Modify and Move rebuild that path by
 * walking up the parent chain, and Modify and Move rewrite the paths of the moved row's whole
 * subtree. Get, List and GetRecordCount read with the current Lang, and the list queries only
 * match rows whose P2218_10_23 contains "|Lang|".
 */
using System;

using System.Collections.Generic;
using System.Data;
using System.Text;
using QuanoRen.PictureModule.Dal;
using System.Data.OleDb;

namespace QuanoRen.PictureModule.OleDb
{
    /// <summary>
    /// Every method shares the Command and DataReader inherited from OleDbBase, so each clears the
    /// parameters before building a query and closes the reader before running the next command.
    /// OleDb binds "?" markers by position, not by name, so the parameters must be added in the
    /// same order as the markers appear in the text.
    /// </summary>
    public class Region:OleDbBase,QuanoRen.PictureModule.Dal.IRegion,IDalBase
    {
        #region IRegion Members

        /// <summary>
        /// Looks up the P2218_10_18 value of the row whose P2218_10_17 equals the given guid.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_10_17", MapType("P2218_10_17")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2218_10_18") + " FROM " + MapTable("O2218_10") +
            " WHERE " + MapColumn("P2218_10_17") + "=?";
            object result = Command.ExecuteScalar();
            // ExecuteScalar returns null when no row matches, so an unknown guid yields 0 instead
            // of failing the cast.
            if (result == null)
            {
                return 0;
            }
            return (int)result;

        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: returns the P2218_10_17 value of the row with the given
        /// P2218_10_18 id, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_10_18", MapType("P2218_10_18")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2218_10_17") + " FROM " + MapTable("O2218_10") +
            " WHERE " + MapColumn("P2218_10_18") + "=?";
            object result = Command.ExecuteScalar();
            if (result == null)
            {
                return Guid.Empty;
            }
            return (Guid)result;
        }

		/// <summary>
		/// Fetches one row as a dictionary keyed by column name, or null when nothing matches. The
		/// id may be a string matched against P2218_10_336, a Guid matched against P2218_10_17, or
		/// anything else matched against P2218_10_18. The shared column list is built first, and a
		/// WHERE clause is chosen afterwards.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			StringBuilder sb = new StringBuilder("SELECT TOP 1");
			sb.Append(" " + MapColumn("P2218_10_17"));
			sb.Append("," + MapColumn("P2218_10_18"));
			sb.Append("," + MapColumn("P2218_10_20", Lang));
			sb.Append("," + MapColumn("P2218_10_19"));
			sb.Append("," + MapColumn("P2218_10_334"));
			sb.Append("," + MapColumn("P2218_10_335"));
			sb.Append("," + MapColumn("P2218_10_336"));
			sb.Append("," + MapColumn("P2218_10_337"));
			sb.Append(" FROM " + MapTable("O2218_10"));
			bool found = false;
			// A string id is first tried as a P2218_10_336 value. The reader stays open when that
			// lookup finds a row, so the code below can read it directly.
			if (id is string)
			{
				Command.CommandText = sb + " WHERE " + MapColumn("P2218_10_336") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2218_10_336", MapType("P2218_10_336")).Value = id;
				DataReader = Command.ExecuteReader();
				if (DataReader.HasRows != true)
				{
					DataReader.Close();
                    // If the string has the form of a GUID, with or without braces and dashes, it
                    // becomes a Guid and is retried against P2218_10_17. For example, "{…}" is
                    // converted, while "about" is not.
                    if (System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\d+$"))
                    {
                        return null;
                    }
				}
				else
				{
					found = true;
				}
			}
			// Reached for non-string ids, and for strings converted or passed through above.
			if (!found)
			{
				if (id is Guid)
				{
					sb.Append(" WHERE " + MapColumn("P2218_10_17") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2218_10_17", MapType("P2218_10_17")).Value = id;
				}
				else
				{
					sb.Append(" WHERE " + MapColumn("P2218_10_18") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2218_10_18", MapType("P2218_10_18")).Value = id;
				}
				Command.CommandText = sb.ToString();
				DataReader = Command.ExecuteReader();
				if (DataReader.HasRows != true)
				{
					DataReader.Close();
					return null;
				}
			}
			// Columns are read by position in the order they were appended to the SELECT, so the
			// two lists must be kept in step.
			DataReader.Read();
			int j = 0;
			result["P2218_10_17"] = DataReader[j++];
			result["P2218_10_18"] = DataReader[j++];
			result["P2218_10_20"] = DataReader[j++];
			// A row with no parent reports Guid.Empty rather than DBNull.
			result["P2218_10_19"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j];
			j++;
			result["P2218_10_334"] = DataReader[j++];
			result["P2218_10_335"] = DataReader[j++];
			// When P2218_10_336 is empty, the row's P2218_10_18 value (ordinal 1) is returned in
			// its place.
			result["P2218_10_336"] = DataReader[j] == DBNull.Value ? DataReader[1] : DataReader[j];
			j++;
			result["P2218_10_337"] = DataReader[j++];
			DataReader.Close();
			return result;
		}

        /// <summary>
        /// Inserts a new row and fills in the derived columns first. The caller's dictionary is
        /// changed in place, and because Dictionary.Add throws on an existing key, it must not
        /// already hold P2218_10_21 or P2218_10_23.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // MAX over an empty table is NULL, which OleDb returns as DBNull, so the first row
            // gets order 1 and later rows get the largest order plus one.
            Command.CommandText = "SELECT MAX(" + MapColumn("P2218_10_21") + ") + 1 FROM " + MapTable("O2218_10");
            object max = Command.ExecuteScalar();
            if (max == DBNull.Value)
            {
                item.Add("P2218_10_21", (int)1);
            }
            else
            {
                item.Add("P2218_10_21", max);
            }
			// Marks the row as existing in the current language, for example "|en|". The list
			// queries test for that pattern.
			item.Add("P2218_10_23", "|" + Lang + "|");
            // When a parent is given as DBNull, the row is a root and its path is "0". When the
            // key is absent, the else branch stores DBNull as the parent.
            if (item.ContainsKey("P2218_10_19"))
            {
                if (item["P2218_10_19"] == DBNull.Value)
                {
                    item["P2218_10_22"] = "0";
                }
                else
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_10_17", MapType("P2218_10_17"));
                    string path = "";
                    object parentId = item["P2218_10_19"];
                    // Walks up from the parent, prepending each ancestor's P2218_10_18 id. For
                    // example, a parent with id 7 whose parent has id 3, which itself has no
                    // parent, gives ".3.7" and then "0.3.7". The walk stops at a null parent or at
                    // a reference with no matching row.
                    while (!Convert.IsDBNull(parentId))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_10_19") + "," + MapColumn("P2218_10_18") + " FROM " + MapTable("O2218_10") +
                             " WHERE " + MapColumn("P2218_10_17") + "=?";
                        Command.Parameters["@P2218_10_17"].Value = parentId;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        parentId = DataReader[0];
                        object innerId = DataReader[1];
                        DataReader.Close();
                        path = "." + innerId + path;
                    }
                    item["P2218_10_22"] = "0" + path;
                }
            }
            else
            {
                item["P2218_10_19"] = DBNull.Value;
                item["P2218_10_22"] = "0";
            }
            StringBuilder fieldBuilder = new StringBuilder();
            StringBuilder valueBuilder = new StringBuilder();
            Command.Parameters.Clear();
            // PrepareParameters fills the field list, the value list and the command parameters
            // from the item, and the INSERT is then assembled from those lists.
            this.PrepareParameters(fieldBuilder, valueBuilder, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2218_10") + "(" + fieldBuilder + ") VALUES(" + valueBuilder + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row with P2218_10_18 equal to id. Language-specific and extra columns go to
        /// table O2218_13. A parent change is refused if it would create a cycle, the language list
        /// is extended, and the paths of the row and its subtree are rebuilt before the remaining
        /// changes are written.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            string fields = null;
            // The key is the column name with the language appended, for example "P2218_10_20" +
            // Lang. It maps to the language-specific O2218_13 column.
            if (changes.ContainsKey("P2218_10_20" + Lang))
            {
                Command.Parameters.Add("@P2218_13_68", MapType("P2218_13_68")).Value = changes["P2218_10_20" + Lang];
                fields = MapColumn("P2218_13_68", Lang) + "=?";
            }
            if (changes.ContainsKey("P2218_10_334"))
            {
                Command.Parameters.Add("@P2218_13_296", MapType("P2218_13_296")).Value = changes["P2218_10_334"];
                if(fields != null) {
                    fields += ",";
                }
                fields += MapColumn("P2218_13_296") + "=?";
            }
            if (changes.ContainsKey("P2218_10_335"))
            {
                Command.Parameters.Add("@P2218_13_297", MapType("P2218_13_297")).Value = changes["P2218_10_335"];
                if(fields != null) {
                    fields += ",";
                }
                fields += MapColumn("P2218_13_297") + "=?";
            }
            if (changes.ContainsKey("P2218_10_336"))
            {
                Command.Parameters.Add("@P2218_13_298", MapType("P2218_13_298")).Value = changes["P2218_10_336"];
                if(fields != null) {
                    fields += ",";
                }
                fields += MapColumn("P2218_13_298") + "=?";
            }
            if (changes.ContainsKey("P2218_10_337"))
            {
                Command.Parameters.Add("@P2218_13_299", MapType("P2218_13_299")).Value = changes["P2218_10_337"];
                if(fields != null) {
                    fields += ",";
                }
                fields += MapColumn("P2218_13_299") + "=?";
            }
            // The lookup of the row's P2218_10_17 has no "?" markers, so the parameters already
            // added are ignored. Its result is then appended last, to match the final "?" in the
            // UPDATE's WHERE clause.
            if (fields != null)
            {
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_10_17") + " FROM " + MapTable("O2218_10") +
                " WHERE " + MapColumn("P2218_10_18") + "=" + id;
                Command.Parameters.Add("@P2218_13_42", MapType("P2218_13_42")).Value = Command.ExecuteScalar();
                Command.CommandText = "UPDATE " + MapTable("O2218_13") + " SET " + fields +
                " WHERE " + MapColumn("P2218_13_42") + "=?";
                Command.ExecuteNonQuery();
            }
            // Counts whether the new parent is the row itself, or a row whose path ends with ".id"
            // or contains ".id.", that is, one of its descendants. For id 5, a parent with path
            // "0.2.5" matches, and the parent change is dropped.
            if (changes.ContainsKey("P2218_10_19") && !Convert.IsDBNull(changes["P2218_10_19"]))
            {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_10") +
                    " WHERE " + MapColumn("P2218_10_17") + "=? AND (" +
                    MapColumn("P2218_10_18") + "=" + id + " OR " +
                    MapColumn("P2218_10_22") + " LIKE '%." + id + "' OR " +
                    MapColumn("P2218_10_22") + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P2218_10_17", MapType("P2218_10_17")).Value = changes["P2218_10_19"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                {
                    changes.Remove("P2218_10_19");
                }
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_10_18", MapType("P2218_10_18")).Value = id;
            Command.CommandText = "SELECT " + 
                MapColumn("P2218_10_23") + " FROM " + 
                MapTable("O2218_10") + " WHERE " +
                MapColumn("P2218_10_18") + "=?";
            // The current language list is read first. When it lacks this Lang, the Lang is
            // appended, so "|en|" becomes "|en|fr|".
            string regions = Convert.ToString(Command.ExecuteScalar());
			if (!regions.Contains("|" + Lang + "|"))
			{
				changes.Add("P2218_10_23", regions + Lang + "|");
			}
            // The old path must be read before the new one is computed, because the subtree
            // rewrite below needs both.
            if (changes.ContainsKey("P2218_10_19"))
            {
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_10_22") + " FROM " + MapTable("O2218_10") +
                " WHERE " + MapColumn("P2218_10_18") + "=?";
                object oldpath = Command.ExecuteScalar();
                if(changes["P2218_10_19"] == DBNull.Value) {
                    changes["P2218_10_22"] = "0";
                } else {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_10_17", MapType("P2218_10_17"));
                    string path = "";
                    object parentId = changes["P2218_10_19"];
                    while (!Convert.IsDBNull(parentId))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_10_19") + "," + MapColumn("P2218_10_18") + " FROM " + MapTable("O2218_10") +
                         " WHERE " + MapColumn("P2218_10_17") + "=?";
                        Command.Parameters["@P2218_10_17"].Value = parentId;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        parentId = DataReader[0];
                        object innerId = DataReader[1];
                        DataReader.Close();
                        path = "." + innerId + path;
                    }
                    changes["P2218_10_22"] = "0" + path;
                }

            	string oldpathprefix = oldpath + "." + id;
            	string newpath = changes["P2218_10_22"] + "." + id;
            	Command.CommandText = "UPDATE " + MapTable("O2218_10") +
                " SET " + MapColumn("P2218_10_22") + "='" + newpath +
				"' + Right(" + MapColumn("P2218_10_22") + ",Len(" + MapColumn("P2218_10_22") + ") - " +
				oldpathprefix.Length +
                ") WHERE " + MapColumn("P2218_10_22") + "='" + oldpathprefix + "' OR " + MapColumn("P2218_10_22") + " LIKE '" + oldpathprefix + ".%'";
            	Command.ExecuteNonQuery();
			}
			// Writes every remaining entry of changes to the row, including the P2218_10_22 and
			// P2218_10_23 values added above. The id parameter is added after PrepareParameters so
			// that it lines up with the final "?".
			StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O2218_10") + " SET ");
			Command.Parameters.Clear();
			this.PrepareParameters(sb, changes);
			Command.Parameters.Add("@P2218_10_18", MapType("P2218_10_18")).Value = id;
			Command.CommandText = sb + " WHERE " + MapColumn("P2218_10_18") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes the row together with every row whose path ends with ".id" or contains ".id.".
		/// Because paths list ancestor ids, this deletes the whole subtree.
		/// </summary>
		public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O2218_10") +
                " WHERE " + MapColumn("P2218_10_18") + "=? OR " +
                MapColumn("P2218_10_22") + " LIKE '%." + id + "' OR " +
                MapColumn("P2218_10_22") + " LIKE '%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_10_18", MapType("P2218_10_18")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves row from so that it becomes a sibling of row to and takes to's order number.
        /// Nothing happens when the ids are equal or when to lies inside from's subtree.
        /// </summary>
        public void Move(int from, int to)
        {
            if (from == to)
            {
                return;
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_10_18", MapType("P2218_10_18"));
            // The single parameter is set to to here. The next query reuses it, so oldPid and
            // oldOrder are to's parent and order.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_10") +
                " WHERE " + MapColumn("P2218_10_18") +
                "=? AND (" + MapColumn("P2218_10_22") + " LIKE '%." + from + "' OR " +
                    MapColumn("P2218_10_22") + " LIKE '%." + from + ".%')";
            Command.Parameters["@P2218_10_18"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
            {
                return;
            }
            Command.CommandText = "SELECT " + MapColumn("P2218_10_19") + "," +
                MapColumn("P2218_10_21") + " FROM " +
                MapTable("O2218_10") + " WHERE " +
                MapColumn("P2218_10_18") + "=?";
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object oldPid = DataReader[0];
            int oldOrder = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            // With the parameter switched to from, newPid and newOrder are from's own P2218_10_18
            // id and order. The path query after it also reads from's current path.
            Command.CommandText = "SELECT " + MapColumn("P2218_10_18") + "," +
                MapColumn("P2218_10_21") + " FROM " +
                MapTable("O2218_10") + " WHERE " + 
                MapColumn("P2218_10_18") + "=?";
            Command.Parameters["@P2218_10_18"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object newPid = DataReader[0];
            int newOrder = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_10_22") + " FROM " +
                MapTable("O2218_10") + " WHERE " +
                MapColumn("P2218_10_18") + "=?";
            object oldPath = Command.ExecuteScalar();
            string newPath;
            if (oldPid == DBNull.Value)
            {
                newPath = "0";
            }
            else
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_10_17", MapType("P2218_10_17"));
                string path = "";
                object parentId = oldPid;
                while (!Convert.IsDBNull(parentId))
                {
                    Command.CommandText = "SELECT TOP 1 " +
                        MapColumn("P2218_10_19") + "," + MapColumn("P2218_10_18") + " FROM " +
                        MapTable("O2218_10") + " WHERE " +
                        MapColumn("P2218_10_17") + "=?";
                    Command.Parameters["@P2218_10_17"].Value = parentId;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows)
                    {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();
                    parentId = DataReader[0];
                    object innerId = DataReader[1];
                    DataReader.Close();
                    path = "." + innerId + path;
                }
                newPath = "0" + path;
            }
            // Moves from's descendants from the prefix oldPath.from to newPath.from, using the
            // same Right/Len rewrite as Modify.
            string oldPathPri = oldPath + "." + newPid;
            string newPathPri = newPath + "." + newPid;
            Command.CommandText = "UPDATE " + MapTable("O2218_10") +
                " SET " + MapColumn("P2218_10_22") + "='" + newPathPri + "' + Right(" + MapColumn("P2218_10_22") + ",Len(" + MapColumn("P2218_10_22") + ") - " + oldPathPri.Length + ") WHERE " +
                MapColumn("P2218_10_22") + "='" + oldPathPri + "' OR " + MapColumn("P2218_10_22") + " LIKE '" + oldPathPri + ".%'";
            Command.ExecuteNonQuery();
            // Gives from the parent of to and the path built from that parent's chain.
            Command.CommandText = "UPDATE " + MapTable("O2218_10") +
                " SET " + MapColumn("P2218_10_19") + "=?," + MapColumn("P2218_10_22") + "='" + newPath +
                "' WHERE " + MapColumn("P2218_10_18") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_10_19", MapType("P2218_10_19")).Value = oldPid;
            Command.Parameters.Add("@P2218_10_18", MapType("P2218_10_18")).Value = from;
            Command.ExecuteNonQuery();

            // When from's order is above to's, rows with orders from to's order up to, but not
            // including, from's order are shifted up by one. From then takes to's old order. For
            // example, with to at 2 and from at 5, orders 2, 3 and 4 become 3, 4 and 5, and from
            // becomes 2.
            if (newOrder > oldOrder)
            {
                Command.CommandText = "UPDATE " + MapTable("O2218_10") + " SET " +
                    MapColumn("P2218_10_21") + "=" + MapColumn("P2218_10_21") + "+1 WHERE " +
                    MapColumn("P2218_10_21") + ">=" + oldOrder + " AND " +
                    MapColumn("P2218_10_21") + " < " + newOrder;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O2218_10") +
                    " SET " + MapColumn("P2218_10_21") + "=" + oldOrder + " WHERE " +
                    MapColumn("P2218_10_18") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_10_18", MapType("P2218_10_18")).Value = from;
                Command.ExecuteNonQuery();
            }
            else if (newOrder == oldOrder)
            {
                Command.CommandText = "UPDATE " + MapTable("O2218_10") +
                    " SET " + MapColumn("P2218_10_21") + "=" + MapColumn("P2218_10_21") + "+1 WHERE " +
                    MapColumn("P2218_10_21") + ">=" + oldOrder;
                Command.ExecuteNonQuery();
            }
            else
            {
                // When from's order is below to's, rows with orders above from's and up to to's
                // are shifted down by one, and from takes to's old order. For example, with from
                // at 2 and to at 5, orders 3, 4 and 5 become 2, 3 and 4, and from becomes 5.
                Command.CommandText = "UPDATE " + MapTable("O2218_10") + " SET " +
                    MapColumn("P2218_10_21") + "=" + MapColumn("P2218_10_21") + "-1 WHERE " +
                    MapColumn("P2218_10_21") + "<=" + oldOrder + " AND " +
                    MapColumn("P2218_10_21") + " > " + newOrder;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O2218_10") +
                    " SET " + MapColumn("P2218_10_21") + "=" + oldOrder + " WHERE " +
                    MapColumn("P2218_10_18") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_10_18", MapType("P2218_10_18")).Value = from;
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns one page of rows in the current language as a DataTable. The database returns
        /// the first page * pageSize rows, and the rows of earlier pages are skipped while reading.
        /// </summary>
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
			DataTable returnCol = new DataTable();
            returnCol.Columns.Add("P2218_10_17", MapCSType("P2218_10_17"));
            returnCol.Columns.Add("P2218_10_18", MapCSType("P2218_10_18"));
            returnCol.Columns.Add("P2218_10_19", MapCSType("P2218_10_19"));
            returnCol.Columns.Add("P2218_10_20", MapCSType("P2218_10_20"));
            returnCol.Columns.Add("P2218_10_334", MapCSType("P2218_10_334"));
            returnCol.Columns.Add("P2218_10_335", MapCSType("P2218_10_335"));
            returnCol.Columns.Add("P2218_10_336", MapCSType("P2218_10_336"));
            returnCol.Columns.Add("P2218_10_337", MapCSType("P2218_10_337"));
            Command.Parameters.Clear();
            
            StringBuilder condionBuilder = new StringBuilder();
            // A caller's condition is combined with the language filter, and ParseCondition then
            // processes the whole clause. Without a condition, only the language filter applies.
            if (!string.IsNullOrEmpty(condition))
            {
                condionBuilder.Append(" WHERE P2218_10_23 LIKE '%|" + Lang + "|%' AND ");
                condionBuilder.Append("(" + condition + ")");
                this.ParseCondition(condionBuilder, "");
            }
            else
            {
            	condionBuilder.Append(" WHERE " + MapColumn("P2218_10_23") + " LIKE '%" + "|" + Lang + "|%'");
            }
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // The default sort is by the order column, so siblings come back in the order that
                // Add and Move maintain.
                sort = " ORDER BY " + MapColumn("P2218_10_21") + " ASC";
            }
            StringBuilder builder = new StringBuilder("SELECT");
            // TOP is used only for positive page and pageSize values. Otherwise every matching row
            // is fetched.
            if (page > 0 && pageSize > 0)
            {
                builder.Append(" TOP " + (page * pageSize));
            }
			builder.Append(" " + MapColumn("P2218_10_17"));
			builder.Append("," + MapColumn("P2218_10_18"));
			builder.Append("," + MapColumn("P2218_10_19"));
			builder.Append("," + MapColumn("P2218_10_20", Lang));
			builder.Append("," + MapColumn("P2218_10_334"));
			builder.Append("," + MapColumn("P2218_10_335"));
			builder.Append("," + MapColumn("P2218_10_336"));
			builder.Append("," + MapColumn("P2218_10_337"));
			builder.Append(" FROM " + MapTable("O2218_10"));
            builder.Append(condionBuilder + sort);           
            Command.CommandText = builder.ToString();
            int counter = 0;
            int ignore = 0;
            // For page 3 and pageSize 10, the query takes the top 30 rows, skips the first 20 and
            // keeps at most 10.
            int takeOut = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off skipping and the page limit, so every fetched row is
                // returned.
                if (pageSize != -1)
                {
                    if (counter < takeOut)
                    {
                        counter++;
                        continue;
                    }
                    if (ignore == pageSize)
                    {
                        break;
                    }
                }
                DataRow row = returnCol.NewRow();
				int j = 0;
				row["P2218_10_17"] = DataReader[j++];
				row["P2218_10_18"] = DataReader[j++];
				// This column order differs from Get, with P2218_10_19 before P2218_10_20,
				// matching the SELECT built above. Null parents and empty P2218_10_336 values are
				// substituted in the same way as in Get.
				row["P2218_10_19"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j];
				j++;
				row["P2218_10_20"] = DataReader[j++];
				row["P2218_10_334"] = DataReader[j++];
				row["P2218_10_335"] = DataReader[j++];
				row["P2218_10_336"] = DataReader[j] == DBNull.Value ? DataReader[1] : DataReader[j];
				j++;
				row["P2218_10_337"] = DataReader[j++];
                returnCol.Rows.Add(row);
                ignore++;
            }
            DataReader.Close();
            return returnCol;
        }

        /// <summary>
        /// Counts the rows that List would match, using the same WHERE rule of language filter plus
        /// optional condition.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                builder.Append(" WHERE P2218_10_23 LIKE '%|" + Lang + "|%' AND ");
                builder.Append("(" + condition + ")");
                this.ParseCondition(builder, "");
            }
            else
            {
            	builder.Append(" WHERE " + MapColumn("P2218_10_23") + " LIKE '%" + "|" + Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_10") + builder;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion

        #region IDalBase Members

        /// <summary>
        /// The explicit interface member forwards to the CheckRight member inherited from the base
        /// class.
        /// </summary>
        bool IDalBase.CheckRight { get { return CheckRight; } set { CheckRight = value; } }

        #endregion
    }
}
