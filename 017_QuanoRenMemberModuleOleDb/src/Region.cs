/*
 * Keeps the rows of O2086_3 as a tree. Each row has a Guid key P2086_3_43, an int key P2086_3_44,
 * a parent Guid P2086_3_45 (DBNull at the top), a path P2086_3_48 made of 0 and its ancestors' int
 * keys such as 0.1.5, a table-wide order number P2086_3_47 and a language list P2086_3_49. Add,
 * Modify and Move build paths by walking parent Guids upward, while Modify and Move rewrite
 * descendant paths by prefix. Delete and the loop checks find descendants by matching .id in
 * paths. All statements share the inherited Command and DataReader with positional ? parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using QuanoRen.MemberModule.Dal;

namespace QuanoRen.MemberModule.OleDb
{
    public class Region : OleDbBase, IRegion, IDalBase
    {
        /// <summary>
        /// Returns the int key for a Guid key, or 0 when ExecuteScalar finds no row.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P2086_3_43", base.MapType("P2086_3_43")).Value = guid;

            base.Command.CommandText = "SELECT " + base.MapColumn("P2086_3_44") + " FROM " + base.MapTable("O2086_3") + " WHERE " + base.MapColumn("P2086_3_43") + "=?";
            object result = base.Command.ExecuteScalar();
            if (result == null)
                return 0;
            else
                return (int)result;
        }

        /// <summary>
        /// Returns the Guid key for an int key, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P2086_3_44", base.MapType("P2086_3_44")).Value = id;
            
            base.Command.CommandText = "SELECT " + base.MapColumn("P2086_3_43") + " FROM " + base.MapTable("O2086_3") + " WHERE " + base.MapColumn("P2086_3_44") + "=?";
            object result = base.Command.ExecuteScalar();
            if (result == null)
                return Guid.Empty;
            else
                return (Guid)result;
        }

        /// <summary>
        /// Returns one row as a dictionary, or null when none matches. A Guid id filters on
        /// P2086_3_43; anything else filters on P2086_3_44.
        /// </summary>
        public Dictionary<string, Object> Get(object id)
        {
            Dictionary<string, Object> dict = new Dictionary<string, Object>();

            StringBuilder commandStringBuilder = new StringBuilder("SELECT TOP 1");

            commandStringBuilder.Append(" " + base.MapColumn("P2086_3_43"));
            commandStringBuilder.Append("," + base.MapColumn("P2086_3_44"));
            // P2086_3_46 is requested through the MapColumn overload that also takes Lang, while
            // the dictionary key stays P2086_3_46.
            commandStringBuilder.Append("," + base.MapColumn("P2086_3_46", base.Lang));
            commandStringBuilder.Append("," + base.MapColumn("P2086_3_45"));

            commandStringBuilder.Append(" FROM " + base.MapTable("O2086_3"));

            if (id is Guid)
            {
                commandStringBuilder.Append(" WHERE " + base.MapColumn("P2086_3_43") + "=?");
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P2086_3_43", base.MapType("P2086_3_43")).Value = id;
            }
            else
            {
                commandStringBuilder.Append(" WHERE " + base.MapColumn("P2086_3_44") + "=?");
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P2086_3_44", base.MapType("P2086_3_44")).Value = id;
            }
            base.Command.CommandText = commandStringBuilder.ToString();
            base.DataReader = base.Command.ExecuteReader();
            if (!base.DataReader.HasRows)
            {
                base.DataReader.Close();
                return null;
            }

            base.DataReader.Read();
            int index = 0;
            dict["P2086_3_43"] = base.DataReader[index++];
            dict["P2086_3_44"] = base.DataReader[index++];
            dict["P2086_3_46"] = base.DataReader[index++];
            // A top-level row's DBNull parent is handed back as Guid.Empty, whereas Add, Modify
            // and Move recognise the top level by DBNull.
            dict["P2086_3_45"] = base.DataReader[index] == DBNull.Value ? Guid.Empty : base.DataReader[index];
            
            base.DataReader.Close();
            return dict;
        }

        /// <summary>
        /// Inserts item as a new row. It adds the order number, the current Lang list and the path
        /// to the caller's dictionary, and Dictionary.Add throws if P2086_3_47 or P2086_3_49 is
        /// already present.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            base.Command.Parameters.Clear();

            // The new row goes last in the order: MAX+1, or 1 when the table is empty and MAX+1
            // comes back as DBNull.
            base.Command.CommandText = "SELECT MAX(" + base.MapColumn("P2086_3_47") + ") + 1 FROM " + base.MapTable("O2086_3");
            object orders = base.Command.ExecuteScalar();
            if (orders == DBNull.Value)
                item.Add("P2086_3_47", 1);
            else
                item.Add("P2086_3_47", orders);
            item.Add("P2086_3_49", "|" + base.Lang + "|");
            // With no parent key, or with a DBNull parent, the row is placed at the top with path
            // 0.
            if (item.ContainsKey("P2086_3_45"))
            {
                if (item["P2086_3_45"] == DBNull.Value)
                    item["P2086_3_48"] = "0";
                else
                {
                    base.Command.Parameters.Clear();
                    // The parameter is added once, and only its value changes on each step up the
                    // tree.
                    base.Command.Parameters.Add("@P2086_3_43", base.MapType("P2086_3_43"));

                    string pos = "";
                    object parentGuid = item["P2086_3_45"];
                    // Walks from the parent to the top, prepending each ancestor's int key.
                    // Example: top row A (key 1) holds B (key 5). Adding under B reads B, giving
                    // .5 and A's Guid, then reads A, giving .1.5 and DBNull, so the path is 0.1.5.
                    // A parent Guid with no row ends the walk early.
                    while (!Convert.IsDBNull(parentGuid))
                    {
                        base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P2086_3_45") + "," + base.MapColumn("P2086_3_44") + " FROM " + base.MapTable("O2086_3") + " WHERE " + base.MapColumn("P2086_3_43") + "=?";
                        base.Command.Parameters["@P2086_3_43"].Value = parentGuid;

                        base.DataReader = base.Command.ExecuteReader();
                        if (!base.DataReader.HasRows)
                        {
                            base.DataReader.Close();
                            break;
                        }
                        base.DataReader.Read();
                        parentGuid = base.DataReader[0];
                        object parentSeq = base.DataReader[1];
                        base.DataReader.Close();
                        pos = "." + parentSeq + pos;
                    }
                    item["P2086_3_48"] = "0" + pos;
                }
            }
            else
            {
                item["P2086_3_45"] = DBNull.Value;
                item["P2086_3_48"] = "0";
            }

            StringBuilder colStringBuilder = new StringBuilder();
            StringBuilder valStringBuilder = new StringBuilder();
            base.Command.Parameters.Clear();
            base.PrepareParameters(colStringBuilder, valStringBuilder, item);

            base.Command.CommandText = "INSERT INTO " + base.MapTable("O2086_3") + "(" + colStringBuilder + ") VALUES(" + valStringBuilder + ")";
            base.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Applies changes to the row with int key id. When a new parent is given, the paths of
        /// that row and of all its descendants are recomputed before the final UPDATE writes the
        /// changes.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Refuses a parent that is the row itself or one of its descendants, found by the
            // row's int key at the end of or inside the candidate's path. E.g. moving A (key 1)
            // under a row with path 0.1.5 matches %.1.%, so the parent change is dropped while the
            // other changes still apply. A DBNull parent skips this test.
            if (changes.ContainsKey("P2086_3_45") && !Convert.IsDBNull(changes["P2086_3_45"]))
            {
                base.Command.Parameters.Clear();
                base.Command.CommandText = "SELECT COUNT(*) FROM " + base.MapTable("O2086_3") + " WHERE "
                    + base.MapColumn("P2086_3_43") + "=? AND ("
                    + base.MapColumn("P2086_3_44") + "=" + id
                    + " OR " + base.MapColumn("P2086_3_48") + " LIKE '%." + id + "'"
                    + " OR " + base.MapColumn("P2086_3_48") + " LIKE '%." + id + ".%')";
                base.Command.Parameters.Add("@P2086_3_43", base.MapType("P2086_3_43")).Value = changes["P2086_3_45"];

                if (Convert.ToInt32(base.Command.ExecuteScalar()) > 0)
                    changes.Remove("P2086_3_45");
            }
            
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P2086_3_44", base.MapType("P2086_3_44")).Value = id;

            base.Command.CommandText = "SELECT " + base.MapColumn("P2086_3_49") + " FROM " + base.MapTable("O2086_3") + " WHERE " + base.MapColumn("P2086_3_44") + "=?";
            // Same language-list rule as the other Modify methods: the current Lang is appended
            // when missing, so |zh| with Lang en becomes |zh|en|.
            string content = Convert.ToString(base.Command.ExecuteScalar());
            if (!content.Contains("|" + base.Lang + "|"))
                changes.Add("P2086_3_49", content + base.Lang + "|");

            if (changes.ContainsKey("P2086_3_45"))
            {
                // The @P2086_3_44 parameter bound above still holds id, so this reads the row's
                // current path before it is replaced.
                base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P2086_3_48") + " FROM " + base.MapTable("O2086_3") + " WHERE " + base.MapColumn("P2086_3_44") + "=?";
                object oldPos = base.Command.ExecuteScalar();
                if (changes["P2086_3_45"] == DBNull.Value)
                    changes["P2086_3_48"] = "0";
                else
                {
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P2086_3_43", base.MapType("P2086_3_43"));

                    // Same upward walk as in Add, starting from the new parent.
                    string pos = "";
                    object parent = changes["P2086_3_45"];
                    while (!Convert.IsDBNull(parent))
                    {
                        base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P2086_3_45") + "," + base.MapColumn("P2086_3_44") + " FROM " + base.MapTable("O2086_3") + " WHERE " + base.MapColumn("P2086_3_43") + "=?";
                        base.Command.Parameters["@P2086_3_43"].Value = parent;

                        base.DataReader = base.Command.ExecuteReader();
                        if (!base.DataReader.HasRows)
                        {
                            base.DataReader.Close();
                            break;
                        }
                        base.DataReader.Read();
                        parent = base.DataReader[0];
                        object seq = base.DataReader[1];
                        base.DataReader.Close();
                        pos = "." + seq + pos;
                    }
                    changes["P2086_3_48"] = "0" + pos;
                }

                string old = oldPos + "." + id;
                string now = changes["P2086_3_48"] + "." + id;
                base.Command.CommandText = "UPDATE " + base.MapTable("O2086_3") + " SET " + base.MapColumn("P2086_3_48") + "='" + now
                    + "' + Right(" + base.MapColumn("P2086_3_48") + ",Len(" + base.MapColumn("P2086_3_48") + ") - " + old.Length + ") WHERE " + base.MapColumn("P2086_3_48") + "='" + old + "' OR " + base.MapColumn("P2086_3_48") + " LIKE '" + old + ".%'";
                base.Command.ExecuteNonQuery();
            }

            StringBuilder commandStringBuilder = new StringBuilder("UPDATE " + base.MapTable("O2086_3") + " SET ");
            // Parameters are cleared so that the id is bound after the SET values, matching the
            // trailing ?.
            base.Command.Parameters.Clear();
            base.PrepareParameters(commandStringBuilder, changes);

            base.Command.Parameters.Add("@P2086_3_44", base.MapType("P2086_3_44")).Value = id;
            base.Command.CommandText = commandStringBuilder + " WHERE " + base.MapColumn("P2086_3_44") + "=?";

            base.Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            base.Command.CommandText = "DELETE FROM " + base.MapTable("O2086_3") + " WHERE " + base.MapColumn("P2086_3_44") + "=? OR " + base.MapColumn("P2086_3_48") + " LIKE '%." + id + "' OR " + base.MapColumn("P2086_3_48") + " LIKE '%." + id + ".%'";

            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P2086_3_44", base.MapType("P2086_3_44")).Value = id;

            base.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves row from next to row to. from takes to's parent, and its order number is set so
        /// that it lands just before to when moving up and just after it when moving down. Both
        /// rows must exist, since the readers below are read without checking for a row.
        /// </summary>
        public void Move(int from, int to)
        {
            if (from == to)
                return;

            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P2086_3_44", base.MapType("P2086_3_44"));
            // Stops when to lies under from, which would make from its own ancestor.
            base.Command.CommandText = "SELECT COUNT(*) FROM " + base.MapTable("O2086_3") + " WHERE " + base.MapColumn("P2086_3_44") + "=? AND (" + base.MapColumn("P2086_3_48") + " LIKE '%." + from + "' OR " + base.MapColumn("P2086_3_48") + " LIKE '%." + from + ".%')";
            base.Command.Parameters["@P2086_3_44"].Value = to;
            if (Convert.ToInt32(base.Command.ExecuteScalar()) > 0)
                return;

            object newParentGuid;
            int newIndex;
            object newPos;
            object oldPos;
            object fromId;
            int oldIndex;

            base.Command.CommandText = "SELECT " + base.MapColumn("P2086_3_45") + "," + base.MapColumn("P2086_3_47") + " FROM " + base.MapTable("O2086_3") + " WHERE " + base.MapColumn("P2086_3_44") + "=?";
            base.DataReader = base.Command.ExecuteReader();
            base.DataReader.Read();
            newParentGuid = base.DataReader[0];
            newIndex = Convert.ToInt32(base.DataReader[1]);
            base.DataReader.Close();

            // The parameter object is reused: it held to above and now holds from, and the path
            // query below still uses from.
            base.Command.CommandText = "SELECT " + base.MapColumn("P2086_3_44") + "," + base.MapColumn("P2086_3_47") + " FROM " + base.MapTable("O2086_3") + " WHERE " + base.MapColumn("P2086_3_44") + "=?";
            base.Command.Parameters["@P2086_3_44"].Value = from;
            base.DataReader = base.Command.ExecuteReader();
            base.DataReader.Read();
            fromId = base.DataReader[0];
            oldIndex = Convert.ToInt32(base.DataReader[1]);
            base.DataReader.Close();

            base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P2086_3_48") + " FROM " + base.MapTable("O2086_3") + " WHERE " + base.MapColumn("P2086_3_44") + "=?";
            oldPos = base.Command.ExecuteScalar();

            // newPos is rebuilt from to's parent by the same upward walk as in Add, rather than
            // copied from to's path.
            if (newParentGuid == DBNull.Value)
                newPos = "0";
            else
            {
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P2086_3_43", base.MapType("P2086_3_43"));

                string pos = "";
                object parentGuid = newParentGuid;
                while (!Convert.IsDBNull(parentGuid))
                {
                    base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P2086_3_45") + "," + base.MapColumn("P2086_3_44") + " FROM " + base.MapTable("O2086_3") + " WHERE " + base.MapColumn("P2086_3_43") + "=?";
                    base.Command.Parameters["@P2086_3_43"].Value = parentGuid;

                    base.DataReader = base.Command.ExecuteReader();
                    if (!base.DataReader.HasRows)
                    {
                        base.DataReader.Close();
                        break;
                    }
                    base.DataReader.Read();
                    parentGuid = base.DataReader[0];
                    object parentSeq = base.DataReader[1];
                    base.DataReader.Close();
                    pos = "." + parentSeq + pos;
                }
                newPos = "0" + pos;
            }

            // Descendant paths are rewritten by prefix exactly as in Modify, before from's own
            // parent and path are set.
            string old = oldPos + "." + fromId;
            string now = newPos + "." + fromId;
            base.Command.CommandText = "UPDATE " + base.MapTable("O2086_3") + " SET " + base.MapColumn("P2086_3_48") + "='" + now
                + "' + Right(" + base.MapColumn("P2086_3_48") + ",Len(" + base.MapColumn("P2086_3_48") + ") - " + old.Length + ") WHERE " + base.MapColumn("P2086_3_48") + "='" + old + "' OR " + base.MapColumn("P2086_3_48") + " LIKE '" + old + ".%'";
            base.Command.ExecuteNonQuery();

            // Parameters are re-added in placeholder order: the parent first, then the key in the
            // WHERE clause.
            base.Command.CommandText = "UPDATE " + base.MapTable("O2086_3") + " SET " + base.MapColumn("P2086_3_45") + "=?," + base.MapColumn("P2086_3_48") + "='" + newPos + "' WHERE " + base.MapColumn("P2086_3_44") + "=?";
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P2086_3_45", base.MapType("P2086_3_45")).Value = newParentGuid;
            base.Command.Parameters.Add("@P2086_3_44", base.MapType("P2086_3_44")).Value = from;
            base.Command.ExecuteNonQuery();

            // Order numbers are shifted across the whole table, not only among siblings. Moving
            // up, e.g. from at 5 and to at 2: rows 2 to 4 become 3 to 5 and from takes 2, ahead of
            // to.
            if (oldIndex > newIndex)
            {
                base.Command.CommandText = "UPDATE " + base.MapTable("O2086_3") + " SET " + base.MapColumn("P2086_3_47") + "=" + base.MapColumn("P2086_3_47") + "+1 WHERE " + base.MapColumn("P2086_3_47") + ">=" + newIndex + " AND " + base.MapColumn("P2086_3_47") + " < " + oldIndex;
                base.Command.ExecuteNonQuery();

                base.Command.CommandText = "UPDATE " + base.MapTable("O2086_3") + " SET " + base.MapColumn("P2086_3_47") + "=" + newIndex + " WHERE " + base.MapColumn("P2086_3_44") + "=?";
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P2086_3_44", base.MapType("P2086_3_44")).Value = from;
                base.Command.ExecuteNonQuery();
            }
            else if (oldIndex == newIndex)
            {
                // Equal numbers: every row at or above newIndex, from and to included, moves up by
                // one, and no row is set explicitly.
                base.Command.CommandText = "UPDATE " + base.MapTable("O2086_3") + " SET " + base.MapColumn("P2086_3_47") + "=" + base.MapColumn("P2086_3_47") + "+1 WHERE " + base.MapColumn("P2086_3_47") + ">=" + newIndex;
                base.Command.ExecuteNonQuery();
            }
            else
            {
                // Moving down, e.g. from at 2 and to at 5: rows 3 to 5 become 2 to 4 and from
                // takes 5, right after to.
                base.Command.CommandText = "UPDATE " + base.MapTable("O2086_3") + " SET " + base.MapColumn("P2086_3_47") + "=" + base.MapColumn("P2086_3_47") + "-1 WHERE " + base.MapColumn("P2086_3_47") + "<=" + newIndex + " AND " + base.MapColumn("P2086_3_47") + " > " + oldIndex;
                base.Command.ExecuteNonQuery();

                base.Command.CommandText = "UPDATE " + base.MapTable("O2086_3") + " SET " + base.MapColumn("P2086_3_47") + "=" + newIndex + " WHERE " + base.MapColumn("P2086_3_44") + "=?";
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P2086_3_44", base.MapType("P2086_3_44")).Value = from;
                base.Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns one page of rows for the current Lang, ordered by P2086_3_47 unless sort is
        /// given. Page 2 with pageSize 20 fetches TOP 40, skips the first 20 rows and copies up to
        /// 20; pageSize -1 copies every row.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable result = new DataTable();
            result.Columns.Add("P2086_3_43", base.MapCSType("P2086_3_43"));
            result.Columns.Add("P2086_3_44", base.MapCSType("P2086_3_44"));
            result.Columns.Add("P2086_3_45", base.MapCSType("P2086_3_45"));
            result.Columns.Add("P2086_3_46", base.MapCSType("P2086_3_46"));
            
            base.Command.Parameters.Clear();

            StringBuilder conditionString = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                // The caller's condition is ANDed with the language filter, and ParseCondition
                // then runs over the whole clause.
                conditionString.Append(" WHERE P2086_3_49 LIKE '%|" + base.Lang + "|%' AND ");
                conditionString.Append("(" + condition + ")");
                base.ParseCondition(conditionString, "");
            }
            else
                conditionString.Append(" WHERE " + base.MapColumn("P2086_3_49") + " LIKE '%|" + base.Lang + "|%'");

            if (!String.IsNullOrEmpty(sort))
                sort = " ORDER BY " + base.ParseSort(sort, "");
            else
                sort = " ORDER BY " + base.MapColumn("P2086_3_47") + " ASC";

            StringBuilder commandStringBuilder = new StringBuilder("SELECT");

            if (page > 0 && pageSize > 0)
                commandStringBuilder.Append(" TOP " + (page * pageSize));

            commandStringBuilder.Append(" " + base.MapColumn("P2086_3_43"));
            commandStringBuilder.Append("," + base.MapColumn("P2086_3_44"));
            commandStringBuilder.Append("," + base.MapColumn("P2086_3_45"));
            commandStringBuilder.Append("," + base.MapColumn("P2086_3_46", base.Lang));

            commandStringBuilder.Append(" FROM " + base.MapTable("O2086_3"));

            commandStringBuilder.Append(conditionString + sort);

            base.Command.CommandText = commandStringBuilder.ToString();

            int i = 0;
            int j = 0;
            int lower = (page - 1) * pageSize;
            base.DataReader = base.Command.ExecuteReader();
            while (base.DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (i < lower)
                    {
                        i++;
                        continue;
                    }
                    else if (j == pageSize)
                        break;
                }
                DataRow newRow = result.NewRow();
                newRow["P2086_3_43"] = base.DataReader[0];
                newRow["P2086_3_44"] = base.DataReader[1];
                // DBNull parents of top rows are returned as Guid.Empty, as in Get.
                newRow["P2086_3_45"] = base.DataReader[2] == DBNull.Value ? Guid.Empty : base.DataReader[2];
                newRow["P2086_3_46"] = base.DataReader[3];
                
                result.Rows.Add(newRow);
                j++;
            }
            base.DataReader.Close();

            return result;
        }

        /// <summary>
        /// Uses the same WHERE text as List, so the count matches the rows List pages over.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            base.Command.Parameters.Clear();
            StringBuilder conditionString = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                conditionString.Append(" WHERE P2086_3_49 LIKE '%|" + base.Lang + "|%' AND ");
                conditionString.Append("(" + condition + ")");
                base.ParseCondition(conditionString, "");
            }
            else
                conditionString.Append(" WHERE " + base.MapColumn("P2086_3_49") + " LIKE '%|" + base.Lang + "|%'");

            base.Command.CommandText = "SELECT COUNT(*) FROM " + base.MapTable("O2086_3") + conditionString;
            return Convert.ToInt32(base.Command.ExecuteScalar());
        }

        /// <summary>
        /// Forwards the IDalBase property to OleDbBase.CheckRight.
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
