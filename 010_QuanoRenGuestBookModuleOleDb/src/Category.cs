/*
 * Stores categories as a tree in the O2401_3 table through OleDb. Each row keeps a parent Guid in
 * P2401_3_25, a dotted path of ancestor inner ids in P2401_3_28, an ordering position in
 * P2401_3_27 and a language list in P2401_3_29. Reads convert between Guid and inner id, fetch one
 * row, fetch a page of rows filtered to the current Lang, or count rows. Add, Modify and Move
 * rebuild a path by walking parent Guids upward, and Modify and Move also rewrite the path prefix
 * of every descendant, so Delete and the cycle checks can match whole subtrees with LIKE patterns.
 * All methods share one Command and one DataReader, so each resets parameters and text before
 * every query and closes the reader before the next one.
 */
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.Text;
using System;
using QuanoRen.GuestBookModule.Dal;

/// <summary>
/// Represents a record set of data of database
/// </summary>
namespace QuanoRen.GuestBookModule.OleDb
{
    /// <summary>
    /// Calls on one instance run one after another on the same Command and DataReader, so on a
    /// normal return each method leaves the reader closed.
    /// </summary>
    public class Category : OleDbBase, ICategory, IDalBase
    {
        /// <summary>
        /// Gets the inner identifier of category using its globally unique identifier
        /// </summary>
        /// <param name="guid">The globally unique identifier of category</param>
        /// <returns>The inner identifier of category if it founds, otherwise 0</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            this.Command.Parameters.Clear();
            // OleDb binds parameters by position, so this single added parameter fills the ?
            // placeholder regardless of its name.
            this.Command.Parameters.Add("@P2401_3_23", this.MapType("P2401_3_23")).Value = guid;
            this.Command.CommandText = "SELECT " + this.MapColumn("P2401_3_24") + " FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_23") + "=?";

            object id = this.Command.ExecuteScalar();
            // ExecuteScalar returns null when no row matches, so an unknown Guid yields 0 instead
            // of throwing on the cast.
            return id == null ? 0 : (int)id;
        }

        /// <summary>
        /// Gets the globally unique identifier of category using its inner identifier
        /// </summary>
        /// <param name="id">The inner identifier of category</param>
        /// <returns>The globally unique identifier of category if it founds, otherwise Guid.Empty</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P2401_3_24", this.MapType("P2401_3_24")).Value = id;
            this.Command.CommandText = "SELECT " + this.MapColumn("P2401_3_23") + " FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_24") + "=@P2401_3_24";

            object guid = this.Command.ExecuteScalar();
            // As in GetInnerIDFromGuid, a null scalar from an unmatched id becomes Guid.Empty.
            return guid == null ? Guid.Empty : (Guid)guid;
        }

        /// <summary>
        /// Gets a category
        /// </summary>
        /// <param name="id">The inner or globally unique identifier</param>
        /// <returns>Information of category if it founds, otherwise null</returns>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> params_ = new Dictionary<string, object>();
            // TOP 1 keeps only the first match, so at most one row is read below.
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + this.MapColumn("P2401_3_23"));
            sql.Append("," + this.MapColumn("P2401_3_24"));
            sql.Append("," + this.MapColumn("P2401_3_25"));
            // This column is resolved with the current Lang, so the value is language-specific,
            // but it is still stored under the plain key P2401_3_26 below.
            sql.Append("," + this.MapColumn("P2401_3_26", this.Lang));
            sql.Append(" FROM " + this.MapTable("O2401_3"));
            // A boxed Guid is matched against P2401_3_23; any other value, such as an int, is
            // treated as an inner id and matched against P2401_3_24.
            if (id is Guid)
            {
                sql.Append(" WHERE " + this.MapColumn("P2401_3_23") + "=@P2401_3_23");
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P2401_3_23", this.MapType("P2401_3_23")).Value = id;
            }
            else
            {
                sql.Append(" WHERE " + this.MapColumn("P2401_3_24") + "=@P2401_3_24");
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P2401_3_24", this.MapType("P2401_3_24")).Value = id;
            }
            this.Command.CommandText = sql.ToString();

            this.DataReader = this.Command.ExecuteReader();
            // With no matching row the reader is closed before returning null, so the shared
            // Command stays usable.
            if (!this.DataReader.HasRows)
            {
                this.DataReader.Close();
                return null;
            }
            this.DataReader.Read();
            int i = 0;
            params_["P2401_3_23"] = this.DataReader[i++];
            params_["P2401_3_24"] = this.DataReader[i++];
            // A NULL parent is returned as Guid.Empty, so callers see root categories as
            // Guid.Empty rather than DBNull.
            params_["P2401_3_25"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
            i++;
            params_["P2401_3_26"] = this.DataReader[i++];
            this.DataReader.Close();
            return params_;
        }

        /// <summary>
        /// Inserts a category
        /// </summary>
        /// <param name="item">Desired information</param>
        public void Add(Dictionary<string, object> item)
        {
            this.Command.Parameters.Clear();

            // The new row goes after the current highest position; for example, positions 1 to 7
            // give 8.
            this.Command.CommandText = "SELECT MAX(" + this.MapColumn("P2401_3_27") + ") + 1 FROM " + this.MapTable("O2401_3");
            object index = this.Command.ExecuteScalar();
            // On an empty table MAX returns NULL, so the first category gets position 1.
            if (index == DBNull.Value)
            {
                item.Add("P2401_3_27", 1);
            }
            else
            {
                item.Add("P2401_3_27", index);
            }

            // The language list starts as the current Lang wrapped in pipes, which is the form
            // List and GetRecordCount match with LIKE '%|Lang|%'.
            item.Add("P2401_3_29", "|" + this.Lang + "|");

            // There are three cases: an explicit DBNull parent makes a root with path "0", a
            // parent Guid gets its ancestor path computed, and an absent key is filled in as a
            // root.
            if (item.ContainsKey("P2401_3_25"))
            {
                if (item["P2401_3_25"] == DBNull.Value)
                {
                    item["P2401_3_28"] = "0";
                }
                else
                {
                    this.Command.Parameters.Clear();
                    // The parameter is added once without a value; each pass of the loop below
                    // sets its Value before executing.
                    this.Command.Parameters.Add("@P2401_3_23", this.MapType("P2401_3_23"));

                    string path = "";
                    object parent = item["P2401_3_25"];
                    // The loop walks upward from the parent, prepending each ancestor's inner id.
                    // With root A (id 1, no parent) and B (id 4, parent A), a new child of B reads
                    // B to get ".4", then reads A to get ".1.4", and stops when A's parent is
                    // DBNull.
                    while (!Convert.IsDBNull(parent))
                    {
                        this.Command.CommandText = "SELECT TOP 1 " + this.MapColumn("P2401_3_25") + "," + this.MapColumn("P2401_3_24") + " FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_23") + "=@P2401_3_23";
                        this.Command.Parameters["@P2401_3_23"].Value = parent;

                        this.DataReader = this.Command.ExecuteReader();
                        if (!this.DataReader.HasRows)
                        {
                            this.DataReader.Close();
                            // If a parent Guid matches no row, the walk stops and keeps the path
                            // built so far.
                            break;
                        }
                        this.DataReader.Read();
                        parent = this.DataReader[0];
                        object id = this.DataReader[1];
                        this.DataReader.Close();

                        path = "." + id + path;
                    }
                    // The stored path lists ancestors only, not the row itself; the example above
                    // gives "0.1.4".
                    item["P2401_3_28"] = "0" + path;
                }
            }
            else
            {
                item["P2401_3_25"] = DBNull.Value;
                item["P2401_3_28"] = "0";
            }

            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            this.Command.Parameters.Clear();
            // PrepareParameters receives both builders and item, and its output becomes the column
            // list and the VALUES list of the INSERT.
            this.PrepareParameters(columns, values, item);

            this.Command.CommandText = "INSERT INTO " + this.MapTable("O2401_3") + "(" + columns + ") VALUES(" + values + ")";
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates a category
        /// </summary>
        /// <param name="id">The inner identifier</param>
        /// <param name="changes">New information</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            this.Command.Parameters.Clear();

            string title = null;
            // The title key carries the current Lang as a suffix, so only the title for the active
            // language triggers this update.
            if (changes.ContainsKey("P2401_3_26" + this.Lang))
            {
                this.Command.Parameters.Add("@P2401_1_34", this.MapType("P2401_1_34")).Value = changes["P2401_3_26" + this.Lang];
                title = this.MapColumn("P2401_1_34") + "=@P2401_1_34";
            }

            if (title != null)
            {
                // This looks up the row's Guid in P2401_3_23, which is then used to match
                // P2401_1_33 in the O2401_1 table.
                this.Command.CommandText = "SELECT TOP 1 " + this.MapColumn("P2401_3_23") + " FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_24") + "=" + id;
                this.Command.Parameters.Add("@P2401_1_33", this.MapType("P2401_1_33")).Value = this.Command.ExecuteScalar();

                this.Command.CommandText = "UPDATE " + this.MapTable("O2401_1") + " SET " + title + " WHERE " + this.MapColumn("P2401_1_33") + "=@P2401_1_33";
                this.Command.ExecuteNonQuery();
            }

            // This check refuses a new parent that is the row itself or any of its descendants,
            // that is, any row whose path ends in ".id" or contains ".id.". An explicit DBNull
            // parent skips the check.
            if (changes.ContainsKey("P2401_3_25") && !Convert.IsDBNull(changes["P2401_3_25"]))
            {
                this.Command.Parameters.Clear();
                this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_23") + "=@P2401_3_23 AND (" + this.MapColumn("P2401_3_24") + "=" + id + " OR " + this.MapColumn("P2401_3_28") + " LIKE '%." + id + "' OR " + this.MapColumn("P2401_3_28") + " LIKE '%." + id + ".%')";
                this.Command.Parameters.Add("@P2401_3_23", this.MapType("P2401_3_23")).Value = changes["P2401_3_25"];
                if (Convert.ToInt32(this.Command.ExecuteScalar()) > 0)
                {
                    // Removing the key drops the parent change, and it also skips the path rewrite
                    // further down, so the tree stays as it was.
                    changes.Remove("P2401_3_25");
                }
            }

            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P2401_3_24", this.MapType("P2401_3_24")).Value = id;
            this.Command.CommandText = "SELECT " + this.MapColumn("P2401_3_29") + " FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_24") + "=@P2401_3_24";
            string languages = Convert.ToString(this.Command.ExecuteScalar());
            // If the current Lang is missing from the list, it is appended; for example, "|en|"
            // becomes "|en|fr|" for fr.
            if (!languages.Contains("|" + this.Lang + "|"))
            {
                changes.Add("P2401_3_29", languages + this.Lang + "|");
            }

            if (changes.ContainsKey("P2401_3_25"))
            {
                // The old path must be read before changes["P2401_3_28"] is overwritten, because
                // the prefix rewrite below needs both paths. The @P2401_3_24 parameter still holds
                // id at this point.
                this.Command.CommandText = "SELECT TOP 1 " + this.MapColumn("P2401_3_28") + " FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_24") + "=@P2401_3_24";
                object oldParentPath = this.Command.ExecuteScalar();

                if (changes["P2401_3_25"] == DBNull.Value)
                {
                    // Clearing the parent moves the row to the root, so its path becomes "0".
                    changes["P2401_3_28"] = "0";
                }
                else
                {
                    this.Command.Parameters.Clear();
                    this.Command.Parameters.Add("@P2401_3_23", this.MapType("P2401_3_23"));

                    string path = "";
                    object parent = changes["P2401_3_25"];
                    // This is the same upward walk as in Add, starting from the new parent Guid.
                    while (!Convert.IsDBNull(parent))
                    {
                        this.Command.CommandText = "SELECT TOP 1 " + this.MapColumn("P2401_3_25") + "," + this.MapColumn("P2401_3_24") + " FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_23") + "=@P2401_3_23";
                        this.Command.Parameters["@P2401_3_23"].Value = parent;

                        this.DataReader = this.Command.ExecuteReader();
                        if (!this.DataReader.HasRows)
                        {
                            this.DataReader.Close();
                            break;
                        }
                        this.DataReader.Read();
                        parent = this.DataReader[0];
                        object _id = this.DataReader[1];
                        this.DataReader.Close();

                        path = "." + _id + path;
                    }
                    changes["P2401_3_28"] = "0" + path;
                }

                // oldPath and newPath are the prefixes that the row's own children carry. With old
                // parent path "0.1" and id 4, oldPath is "0.1.4".
                string oldPath = oldParentPath + "." + id;
                string newPath = changes["P2401_3_28"] + "." + id;
                this.Command.CommandText = "UPDATE " + this.MapTable("O2401_3") + " SET " + this.MapColumn("P2401_3_28") + "='" + newPath + "' + Right(" + this.MapColumn("P2401_3_28") + ",Len(" + this.MapColumn("P2401_3_28") + ") - " + oldPath.Length + ") WHERE " + this.MapColumn("P2401_3_28") + "='" + oldPath + "' OR " + this.MapColumn("P2401_3_28") + " LIKE '" + oldPath + ".%'";
                this.Command.ExecuteNonQuery();
            }

            StringBuilder sql = new StringBuilder("UPDATE " + this.MapTable("O2401_3") + " SET ");
            this.Command.Parameters.Clear();
            // changes now also holds the path and language entries added above, so they go through
            // the same PrepareParameters call as the caller's values.
            this.PrepareParameters(sql, changes);

            // This parameter is added after those created by PrepareParameters, which keeps
            // positional binding aligned with the WHERE placeholder at the end of the SQL.
            this.Command.Parameters.Add("@P2401_3_24", this.MapType("P2401_3_24")).Value = id;
            this.Command.CommandText = sql + " WHERE " + this.MapColumn("P2401_3_24") + "=@P2401_3_24";
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes a category
        /// </summary>
        /// <param name="id">The inner identifier</param>
        public void Delete(int id)
        {
            // This removes the row together with its whole subtree: every row whose path ends in
            // ".id" or contains ".id." lies beneath it.
            this.Command.CommandText = "DELETE FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_24") + "=@P2401_3_24 OR " + this.MapColumn("P2401_3_28") + " LIKE '%." + id + "' OR " + this.MapColumn("P2401_3_28") + " LIKE '%." + id + ".%'";
            this.Command.Parameters.Clear();

            this.Command.Parameters.Add("@P2401_3_24", this.MapType("P2401_3_24")).Value = id;
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves a category
        /// </summary>
        /// <param name="from">Current position</param>
        /// <param name="to">New position</param>
        public void Move(int from, int to)
        {
            if (from == to)
            {
                return;
            }

            this.Command.Parameters.Clear();

            this.Command.Parameters.Add("@P2401_3_24", this.MapType("P2401_3_24"));

            // If to lies inside from's subtree, the move is abandoned, since from would otherwise
            // become a sibling of its own descendant.
            this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_24") + "=@P2401_3_24 AND (" + this.MapColumn("P2401_3_28") + " LIKE '%." + from + "' OR " + this.MapColumn("P2401_3_28") + " LIKE '%." + from + ".%')";
            this.Command.Parameters["@P2401_3_24"].Value = to;
            if (Convert.ToInt32(this.Command.ExecuteScalar()) > 0)
            {
                return;
            }

            // The parameter still holds to, so this reads to's parent Guid and position.
            this.Command.CommandText = "SELECT " + this.MapColumn("P2401_3_25") + "," + this.MapColumn("P2401_3_27") + " FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_24") + "=@P2401_3_24";

            this.DataReader = this.Command.ExecuteReader();
            // The reader is read without a HasRows check, so both ids are expected to exist.
            this.DataReader.Read();
            object parent = this.DataReader[0];
            int position1 = Convert.ToInt32(this.DataReader[1]);
            this.DataReader.Close();

            this.Command.CommandText = "SELECT " + this.MapColumn("P2401_3_24") + "," + this.MapColumn("P2401_3_27") + " FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_24") + "=@P2401_3_24";
            this.Command.Parameters["@P2401_3_24"].Value = from;
            this.DataReader = this.Command.ExecuteReader();
            this.DataReader.Read();
            object id = this.DataReader[0];
            int position2 = Convert.ToInt32(this.DataReader[1]);
            this.DataReader.Close();

            // The parameter now holds from, so this is from's current ancestor path.
            this.Command.CommandText = "SELECT TOP 1 " + this.MapColumn("P2401_3_28") + " FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_24") + "=@P2401_3_24";
            object oldParentPath = this.Command.ExecuteScalar();

            string newParentPath;
            // from takes to's parent, which makes it a sibling of to; the new path is that
            // parent's path.
            if (parent == DBNull.Value)
            {
                newParentPath = "0";
            }
            else
            {
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P2401_3_23", this.MapType("P2401_3_23"));

                string path = "";
                object ancestor = parent;
                while (!Convert.IsDBNull(ancestor))
                {
                    this.Command.CommandText = "SELECT TOP 1 " + this.MapColumn("P2401_3_25") + "," + this.MapColumn("P2401_3_24") + " FROM " + this.MapTable("O2401_3") + " WHERE " + this.MapColumn("P2401_3_23") + "=@P2401_3_23";
                    this.Command.Parameters["@P2401_3_23"].Value = ancestor;

                    this.DataReader = this.Command.ExecuteReader();
                    if (!this.DataReader.HasRows)
                    {
                        this.DataReader.Close();
                        break;
                    }
                    this.DataReader.Read();
                    ancestor = this.DataReader[0];
                    object _id = this.DataReader[1];
                    this.DataReader.Close();

                    path = "." + _id + path;
                }
                newParentPath = "0" + path;
            }

            // This rewrites from's descendants exactly as in Modify: each oldPath prefix is
            // replaced by newPath.
            string oldPath = oldParentPath + "." + id;
            string newPath = newParentPath + "." + id;
            this.Command.CommandText = "UPDATE " + this.MapTable("O2401_3") + " SET " + this.MapColumn("P2401_3_28") + "='" + newPath + "' + Right(" + this.MapColumn("P2401_3_28") + ",Len(" + this.MapColumn("P2401_3_28") + ") - " + oldPath.Length + ") WHERE " + this.MapColumn("P2401_3_28") + "='" + oldPath + "' OR " + this.MapColumn("P2401_3_28") + " LIKE '" + oldPath + ".%'";
            this.Command.ExecuteNonQuery();

            // from's own row gets the new parent and the parent's path; the rows below it were
            // already updated.
            this.Command.CommandText = "UPDATE " + this.MapTable("O2401_3") + " SET " + this.MapColumn("P2401_3_25") + "=@P2401_3_25," + this.MapColumn("P2401_3_28") + "='" + newParentPath + "' WHERE " + this.MapColumn("P2401_3_24") + "=@P2401_3_24";
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P2401_3_25", this.MapType("P2401_3_25")).Value = parent;
            this.Command.Parameters.Add("@P2401_3_24", this.MapType("P2401_3_24")).Value = from;
            this.Command.ExecuteNonQuery();

            // When from comes after to, for example to at 3 and from at 6, rows at 3, 4 and 5
            // shift to 4, 5 and 6, and from takes 3.
            if (position2 > position1)
            {
                this.Command.CommandText = "UPDATE " + this.MapTable("O2401_3") + " SET " + this.MapColumn("P2401_3_27") + "=" + this.MapColumn("P2401_3_27") + "+1 WHERE " + this.MapColumn("P2401_3_27") + ">=" + position1 + " AND " + this.MapColumn("P2401_3_27") + " < " + position2;
                this.Command.ExecuteNonQuery();

                this.Command.CommandText = "UPDATE " + this.MapTable("O2401_3") + " SET " + this.MapColumn("P2401_3_27") + "=" + position1 + " WHERE " + this.MapColumn("P2401_3_24") + "=@P2401_3_24";
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P2401_3_24", this.MapType("P2401_3_24")).Value = from;
                this.Command.ExecuteNonQuery();
            }
            else if (position2 == position1)
            {
                this.Command.CommandText = "UPDATE " + this.MapTable("O2401_3") + " SET " + this.MapColumn("P2401_3_27") + "=" + this.MapColumn("P2401_3_27") + "+1 WHERE " + this.MapColumn("P2401_3_27") + ">=" + position1;
                this.Command.ExecuteNonQuery();
            }
            else
            {
                // When from comes before to, for example from at 2 and to at 5, rows at 3, 4 and 5
                // shift to 2, 3 and 4, and from takes 5.
                this.Command.CommandText = "UPDATE " + this.MapTable("O2401_3") + " SET " + this.MapColumn("P2401_3_27") + "=" + this.MapColumn("P2401_3_27") + "-1 WHERE " + this.MapColumn("P2401_3_27") + "<=" + position1 + " AND " + this.MapColumn("P2401_3_27") + " > " + position2;
                this.Command.ExecuteNonQuery();

                this.Command.CommandText = "UPDATE " + this.MapTable("O2401_3") + " SET " + this.MapColumn("P2401_3_27") + "=" + position1 + " WHERE " + this.MapColumn("P2401_3_24") + "=@P2401_3_24";
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P2401_3_24", this.MapType("P2401_3_24")).Value = from;
                this.Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gets a list of categories
        /// </summary>
        /// <param name="page">Page number</param>
        /// <param name="pageSize">Page size or -1 to get all records</param>
        /// <param name="condition">Filter expression</param>
        /// <param name="sort">Sort expression</param>
        /// <returns>Information of categories</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The result columns are keyed by the unmapped names, matching the keys that Get uses.
            DataTable data = new DataTable();
            data.Columns.Add("P2401_3_23", this.MapCSType("P2401_3_23"));
            data.Columns.Add("P2401_3_24", this.MapCSType("P2401_3_24"));
            data.Columns.Add("P2401_3_25", this.MapCSType("P2401_3_25"));
            data.Columns.Add("P2401_3_26", this.MapCSType("P2401_3_26"));
            this.Command.Parameters.Clear();

            StringBuilder where = new StringBuilder();
            // Rows are always limited to those whose language list contains the current Lang; a
            // caller's condition is ANDed on and passed through ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P2401_3_29 LIKE '%|" + this.Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                this.ParseCondition(where, "");
            }
            else
            {
                where.Append(" WHERE " + this.MapColumn("P2401_3_29") + " LIKE '%|" + this.Lang + "|%'");
            }

            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + this.ParseSort(sort, "");
            }
            else
            {
                // Without a sort expression, rows come in ascending position order.
                sort = " ORDER BY " + this.MapColumn("P2401_3_27") + " ASC";
            }

            StringBuilder sql = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
            {
                // TOP fetches every row up to the end of the requested page; for example, page 3
                // of size 10 fetches 30 rows.
                sql.Append(" TOP " + (page * pageSize));
            }
            sql.Append(" " + this.MapColumn("P2401_3_23"));
            sql.Append("," + this.MapColumn("P2401_3_24"));
            sql.Append("," + this.MapColumn("P2401_3_25"));
            sql.Append("," + this.MapColumn("P2401_3_26", this.Lang));
            sql.Append(" FROM " + this.MapTable("O2401_3"));
            sql.Append(where + sort);

            this.Command.CommandText = sql.ToString();
            int i = 0;
            int j = 0;
            // Rows before start are skipped while reading; for page 3 of size 10, start is 20, so
            // rows 21 to 30 are kept.
            int start = (page - 1) * pageSize;
            this.DataReader = this.Command.ExecuteReader();
            while (this.DataReader.Read())
            {
                // A pageSize of -1 adds no TOP and skips nothing, so every matching row is
                // returned.
                if (pageSize != -1)
                {
                    if (i < start)
                    {
                        i++;
                        continue;
                    }
                    else if (j == pageSize)
                    {
                        // Reading stops once pageSize rows have been kept.
                        break;
                    }
                }

                DataRow dr = data.NewRow();
                dr["P2401_3_23"] = this.DataReader[0];
                dr["P2401_3_24"] = this.DataReader[1];
                // As in Get, a NULL parent is stored as Guid.Empty.
                dr["P2401_3_25"] = this.DataReader[2] == DBNull.Value ? Guid.Empty : this.DataReader[2];
                dr["P2401_3_26"] = this.DataReader[3];
                data.Rows.Add(dr);
                j++;
            }
            this.DataReader.Close();
            return data;
        }

        /// <summary>
        /// Gets the count of available records
        /// </summary>
        /// <param name="condition">Filter expression</param>
        /// <returns>The count of records</returns>
        public int GetRecordCount(string condition)
        {
            this.Command.Parameters.Clear();

            StringBuilder where = new StringBuilder();
            // The filter is built the same way as in List, so the count matches the rows that List
            // can page through.
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P2401_3_29 LIKE '%|" + this.Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                this.ParseCondition(where, "");
            }
            else
            {
                where.Append(" WHERE " + this.MapColumn("P2401_3_29") + " LIKE '%|" + this.Lang + "|%'");
            }

            this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O2401_3") + where;
            return Convert.ToInt32(this.Command.ExecuteScalar());
        }

        /// <summary>
        /// This is an explicit IDalBase implementation that reads and writes this class's
        /// CheckRight member, so callers using the interface see the same flag.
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
