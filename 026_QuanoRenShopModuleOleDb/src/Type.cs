using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;

using QuanoRen;
using QuanoRen.Base;
using QuanoRen.ShopModule.Dal;

namespace QuanoRen.ShopModule.OleDb {
    /// <summary>
    /// Data access for the table mapped from O1896_23. It looks rows up by the Guid column
    /// P1896_23_125 or the integer inner id P1896_23_126, and it reads, inserts, updates, deletes,
    /// lists and counts them. It keeps no ordering column, so it has no Move, and its Add sets only
    /// the language list.
    /// </summary>
    public class Type : OleDbBase, IType, IDalBase {
        #region Methods
        /// <summary>
        /// Returns the inner id for a Guid, or 0 when no row matches and ExecuteScalar returns
        /// null. The (int) cast is an unbox, so the column must come back as a boxed Int32; a
        /// DBNull or any other numeric type throws InvalidCastException.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid) {
            Command.Parameters.Clear();
            // OLE DB binds ? markers by position, so the name given here only identifies the
            // parameter within the collection; MapType supplies the parameter's type for that
            // logical column.
            Command.Parameters.Add("@P1896_23_125", MapType("P1896_23_125")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1896_23_126") + " FROM " + MapTable("O1896_23") + " WHERE " + MapColumn("P1896_23_125") + "=?";
            object result = Command.ExecuteScalar();
            if(result == null) {
                return 0;
            } else {
                return (int)result;
            }
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: takes an inner id as object and returns its Guid, or
        /// Guid.Empty when no row matches. The result is unboxed directly to Guid, so the column
        /// must come back as a Guid value.
        /// </summary>
        public Guid GetGuidFromInnerID(object id) {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_23_126", MapType("P1896_23_126")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_23_125") + " FROM " + MapTable("O1896_23") + " WHERE " + MapColumn("P1896_23_126") + "=?";
            object result = Command.ExecuteScalar();
            if(result == null) {
                return Guid.Empty;
            } else {
                return (Guid)result;
            }
        }

        /// <summary>
        /// Reads one row by either key: a Guid argument is matched against the Guid column, and any
        /// other value against the inner-id column. Returns null when nothing matches. Otherwise
        /// returns a dictionary keyed by logical column names, with each value as the reader
        /// returned it, DBNull included.
        /// </summary>
        public Dictionary<string, object> Get(object id) {
            Dictionary<string, object> ret = new Dictionary<string, object>();

            StringBuilder selCommand = new StringBuilder("SELECT TOP 1");
            selCommand.Append(" " + MapColumn("P1896_23_125"));
            selCommand.Append("," + MapColumn("P1896_23_126"));
            // MapColumn is also given Lang for this column, so its SQL name can depend on the
            // current language, while the value is still stored under the plain logical key below.
            selCommand.Append("," + MapColumn("P1896_23_127", Lang));
            selCommand.Append("," + MapColumn("P1896_23_128"));
            selCommand.Append(" FROM " + MapTable("O1896_23"));

            // The is Guid test only matches a boxed Guid; a Guid passed as a string, for example,
            // falls to the inner-id branch.
            if(id is Guid) {
                selCommand.Append(" WHERE " + MapColumn("P1896_23_125") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_23_125", MapType("P1896_23_125")).Value = id;
            } else {
                selCommand.Append(" WHERE " + MapColumn("P1896_23_126") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_23_126", MapType("P1896_23_126")).Value = id;
            }

            Command.CommandText = selCommand.ToString();
            // The reader is kept in the inherited DataReader member and is closed on both exits
            // below, so the Command is free for the next statement.
            DataReader = Command.ExecuteReader();
            // HasRows is checked before Read so that an empty result returns null instead of
            // reading from a row that does not exist.
            if(!DataReader.HasRows) {
                DataReader.Close();
                return null;
            }

            DataReader.Read();

            // The indexes follow the SELECT list order above: 0 is the Guid column, 1 the inner
            // id, 2 the language-dependent P1896_23_127 and 3 P1896_23_128. Reordering the SELECT
            // changes which value lands under each key.
            int count = 0;
            ret["P1896_23_125"] = DataReader[count++];
            ret["P1896_23_126"] = DataReader[count++];
            ret["P1896_23_127"] = DataReader[count++];
            ret["P1896_23_128"] = DataReader[count++];

            DataReader.Close();

            return ret;
        }

        /// <summary>
        /// Inserts a row from the caller's dictionary after first adding the language list, holding
        /// only the current Lang between pipes (Lang de gives |de|). Dictionary.Add throws
        /// ArgumentException if item already contains P1896_23_129, and the added entry remains in
        /// the caller's dictionary afterwards.
        /// </summary>
        public void Add(Dictionary<string, object> item) {
            Command.Parameters.Clear();

            item.Add("P1896_23_129", "|" + Lang + "|");

            StringBuilder fields = new StringBuilder();
            StringBuilder tags = new StringBuilder();

            // PrepareParameters builds the column list and the placeholder list from item; the
            // parameter collection was cleared above, so no value from an earlier call sits in
            // front of these.
            PrepareParameters(fields, tags, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1896_23") + "(" + fields + ") VALUES(" + tags + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row with this inner id from the changes dictionary, first making sure that
        /// the row's language list includes Lang. The caller's dictionary may gain the language
        /// entry.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes) {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_23_126", MapType("P1896_23_126")).Value = id;
            // Reads the row's current pipe-delimited language list. If the id has no row, the
            // scalar is null, Convert.ToString yields an empty string, and the UPDATE below then
            // matches nothing.
            Command.CommandText = "SELECT " + MapColumn("P1896_23_129") + " FROM " + MapTable("O1896_23") + " WHERE " + MapColumn("P1896_23_126") + "=?";
            string concLang = Convert.ToString(Command.ExecuteScalar());
            // Appends Lang only when the exact |Lang| token is missing. Because a stored list ends
            // with a pipe, |en| with Lang de becomes |en|de|. changes.Add throws if the caller
            // already supplied this key and the token is missing.
            if(!concLang.Contains("|" + Lang + "|")) {
                changes.Add("P1896_23_129", concLang + Lang + "|");
            }

            StringBuilder updateCommand = new StringBuilder("UPDATE " + MapTable("O1896_23") + " SET ");
            // Cleared again so the id bound for the lookup is not left in front of the SET values
            // that PrepareParameters produces.
            Command.Parameters.Clear();

            PrepareParameters(updateCommand, changes);

            // The id is bound after PrepareParameters because its ? is the last marker, in the
            // WHERE clause, and markers are matched by position.
            Command.Parameters.Add("@P1896_23_126", MapType("P1896_23_126")).Value = id;
            Command.CommandText = updateCommand + " WHERE " + MapColumn("P1896_23_126") + "=?";
            Command.ExecuteNonQuery();

        }

        /// <summary>
        /// Deletes by inner id. Setting CommandText before clearing the parameters does not affect
        /// the outcome; only the order of parameters against ? markers matters.
        /// </summary>
        public void Delete(int id) {
            Command.CommandText = "DELETE FROM " + MapTable("O1896_23") + " WHERE " + MapColumn("P1896_23_126") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_23_126", MapType("P1896_23_126")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of the rows visible in the current language as a DataTable whose
        /// columns carry logical names and the types given by MapCSType. Paging happens partly in
        /// SQL and partly while reading: TOP page*pageSize limits the fetch, and the loop then
        /// skips the first (page-1)*pageSize rows. With pageSize -1 no TOP is added and every
        /// matching row is returned.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort) {
            DataTable ret = new DataTable();
            ret.Columns.Add("P1896_23_125", MapCSType("P1896_23_125"));
            ret.Columns.Add("P1896_23_126", MapCSType("P1896_23_126"));
            ret.Columns.Add("P1896_23_127", MapCSType("P1896_23_127"));
            ret.Columns.Add("P1896_23_128", MapCSType("P1896_23_128"));

            Command.Parameters.Clear();

            StringBuilder cond = new StringBuilder();
            // The caller's condition is appended as SQL text inside parentheses, so an OR within
            // it cannot bypass the language filter. The complete WHERE clause, in which the
            // language column appears by its logical name, is then passed to ParseCondition.
            if(!String.IsNullOrEmpty(condition)) {
                cond.Append(" WHERE P1896_23_129 LIKE '%|" + Lang + "|%' AND ");
                cond.Append("(" + condition + ")");
                ParseCondition(cond, "");
            } else {
                // With no condition, only the language filter applies. A row tagged |en|de| is
                // listed for Lang de because LIKE '%|de|%' matches, and the surrounding pipes stop
                // a code from matching inside a longer one.
                cond.Append(" WHERE " + MapColumn("P1896_23_129") + " LIKE '%|" + Lang + "|%'");
            }

            // A caller's sort string goes through ParseSort; otherwise rows come back by inner id,
            // highest first.
            if(!String.IsNullOrEmpty(sort)) {
                sort = " ORDER BY " + ParseSort(sort, "");
            } else {
                sort = " ORDER BY " + MapColumn("P1896_23_126") + " DESC";
            }

            StringBuilder selCommand = new StringBuilder("SELECT");
            // TOP is added only when both values are positive. Example: page 3 with pageSize 10
            // gives TOP 30, and the loop below then skips 20 rows and keeps 10.
            if(page > 0 && pageSize > 0) {
                selCommand.Append(" TOP " + (page * pageSize));
            }
            selCommand.Append(" " + MapColumn("P1896_23_125"));
            selCommand.Append("," + MapColumn("P1896_23_126"));
            selCommand.Append("," + MapColumn("P1896_23_127", Lang));
            selCommand.Append("," + MapColumn("P1896_23_128"));
            selCommand.Append(" FROM " + MapTable("O1896_23"));
            selCommand.Append(cond + sort);

            Command.CommandText = selCommand.ToString();
            int count = 0;
            int counter = 0;
            // start is negative when page is 0, so nothing is skipped: page 0 with pageSize 10
            // adds no TOP and keeps the first 10 rows read.
            int start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while(DataReader.Read()) {
                // pageSize -1 bypasses both the skip and the stop, so every row read is added.
                // pageSize 0 with page above 0 stops on the first row and returns an empty table,
                // because counter starts equal to pageSize.
                if(pageSize != -1) {
                    if(count < start) {
                        count++;
                        continue;
                    } else {
                        // The check comes before a row is added, so exactly pageSize rows are
                        // kept, and the loop breaks on the row after the last one kept.
                        if(counter == pageSize) {
                            break;
                        }
                    }
                }
                // Reader indexes follow the SELECT order, and each value goes into the DataTable
                // column of the same logical name created above.
                DataRow row = ret.NewRow();
                int i = 0;
                row["P1896_23_125"] = DataReader[i++];
                row["P1896_23_126"] = DataReader[i++];
                row["P1896_23_127"] = DataReader[i++];
                row["P1896_23_128"] = DataReader[i++];

                ret.Rows.Add(row);
                counter++;
            }
            // Closes the inherited reader; if the loop left through break, the rows not yet read
            // are discarded.
            DataReader.Close();

            return ret;
        }

        /// <summary>
        /// Counts rows under the same language filter and condition handling as List but without
        /// paging, so the count matches the rows List can return for the same condition.
        /// </summary>
        public int GetRecordCount(string condition) {
            Command.Parameters.Clear();

            StringBuilder cond = new StringBuilder();
            if(!String.IsNullOrEmpty(condition)) {
                cond.Append(" WHERE P1896_23_129 LIKE '%|" + Lang + "|%' AND ");
                cond.Append("(" + condition + ")");
                ParseCondition(cond, "");
            } else {
                cond.Append(" WHERE " + MapColumn("P1896_23_129") + " LIKE '%|" + Lang + "|%'");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_23") + cond;

            // Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*),
            // whereas an unboxing cast would require exactly Int32.
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        #endregion

        /// <summary>
        /// Explicit IDalBase implementation that reads and writes the inherited CheckRight, so code
        /// that holds the object as IDalBase and code that uses the base member see the same value.
        /// </summary>
        bool IDalBase.CheckRight {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }

        /// <summary>
        /// Data access for the table mapped from O1896_7, nested in Type and following Type's
        /// pattern. It is keyed by the Guid column P1896_7_130 and the inner id P1896_7_131, keeps
        /// its language list in P1896_7_136, and adds an integer ordering column, P1896_7_135,
        /// which Add fills and Move rearranges.
        /// </summary>
        public class Property : OleDbBase, QuanoRen.ShopModule.Dal.Type.IProperty, IDalBase {
            #region Methods
            /// <summary>
            /// Same lookup as Type.GetInnerIDFromGuid against this table: 0 when no row matches,
            /// and the value must unbox as Int32.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid) {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_7_130", MapType("P1896_7_130")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1896_7_131") + " FROM " + MapTable("O1896_7") + " WHERE " + MapColumn("P1896_7_130") + "=?";
                object result = Command.ExecuteScalar();
                if(result == null) {
                    return 0;
                } else {
                    return (int)result;
                }
            }

            /// <summary>
            /// Guid for an inner id in this table, or Guid.Empty when no row matches; the value is
            /// unboxed directly.
            /// </summary>
            public Guid GetGuidFromInnerID(object id) {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_7_131", MapType("P1896_7_131")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1896_7_130") + " FROM " + MapTable("O1896_7") + " WHERE " + MapColumn("P1896_7_131") + "=?";
                object result = Command.ExecuteScalar();
                if(result == null) {
                    return Guid.Empty;
                } else {
                    return (Guid)result;
                }
            }

            /// <summary>
            /// Single-row read by Guid or inner id, returning null when nothing is found. The
            /// result has three entries, the third being the Lang-dependent column P1896_7_133.
            /// </summary>
            public Dictionary<string, object> Get(object id) {
                Dictionary<string, object> ret = new Dictionary<string, object>();

                StringBuilder selCommand = new StringBuilder("SELECT TOP 1");
                selCommand.Append(" " + MapColumn("P1896_7_130"));
                selCommand.Append("," + MapColumn("P1896_7_131"));
                selCommand.Append("," + MapColumn("P1896_7_133", Lang));
                selCommand.Append(" FROM " + MapTable("O1896_7"));

                if(id is Guid) {
                    selCommand.Append(" WHERE " + MapColumn("P1896_7_130") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_7_130", MapType("P1896_7_130")).Value = id;
                } else {
                    selCommand.Append(" WHERE " + MapColumn("P1896_7_131") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_7_131", MapType("P1896_7_131")).Value = id;
                }

                Command.CommandText = selCommand.ToString();
                DataReader = Command.ExecuteReader();
                if(!DataReader.HasRows) {
                    DataReader.Close();
                    return null;
                }

                DataReader.Read();

                // The read order matches the three SELECT columns; P1896_7_134, which List
                // returns, is not part of this result.
                int count = 0;
                ret["P1896_7_130"] = DataReader[count++];
                ret["P1896_7_131"] = DataReader[count++];
                ret["P1896_7_133"] = DataReader[count++];

                DataReader.Close();

                return ret;
            }

            /// <summary>
            /// Inserts a row placed at the end of the ordering and tagged with the current
            /// language. Both entries are written through the indexer, so any values the caller put
            /// under those keys are replaced, and item itself is changed.
            /// </summary>
            public void Add(Dictionary<string, object> item) {
                Command.Parameters.Clear();

                // MAX(...)+1 computes the next order value in one query: with orders 1 to 7 it
                // returns 8. On an empty table MAX is NULL, NULL+1 stays NULL, and ExecuteScalar
                // returns DBNull, which is handled next.
                Command.CommandText = "SELECT MAX(" + MapColumn("P1896_7_135") + ") + 1 FROM " + MapTable("O1896_7");
                var maxOrder = Command.ExecuteScalar();
                if(maxOrder == DBNull.Value) {
                    item["P1896_7_135"] = 1;
                } else {
                    // The scalar is stored as the provider returned it, without conversion to int.
                    item["P1896_7_135"] = maxOrder;
                }

                item["P1896_7_136"] = "|" + Lang + "|";

                StringBuilder fields = new StringBuilder();
                StringBuilder tags = new StringBuilder();

                PrepareParameters(fields, tags, item);

                Command.CommandText = "INSERT INTO " + MapTable("O1896_7") + "(" + fields + ") VALUES(" + tags + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Same language-merging update as Type.Modify, with P1896_7_136 as the language list
            /// and P1896_7_131 as the key. The id is again bound last to match the WHERE marker.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes) {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_7_131", MapType("P1896_7_131")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1896_7_136") + " FROM " + MapTable("O1896_7") + " WHERE " + MapColumn("P1896_7_131") + "=?";
                // An id with no row gives an empty concLang, and the UPDATE below then affects
                // nothing.
                string concLang = Convert.ToString(Command.ExecuteScalar());
                if(!concLang.Contains("|" + Lang + "|")) {
                    changes.Add("P1896_7_136", concLang + Lang + "|");
                }

                StringBuilder updateCommand = new StringBuilder("UPDATE " + MapTable("O1896_7") + " SET ");
                Command.Parameters.Clear();

                PrepareParameters(updateCommand, changes);

                Command.Parameters.Add("@P1896_7_131", MapType("P1896_7_131")).Value = id;
                Command.CommandText = updateCommand + " WHERE " + MapColumn("P1896_7_131") + "=?";
                Command.ExecuteNonQuery();

            }

            /// <summary>
            /// Deletes by inner id and leaves the ordering values of the remaining rows unchanged:
            /// deleting the row at 3 from orders 1 to 5 leaves 1, 2, 4 and 5.
            /// </summary>
            public void Delete(int id) {
                Command.CommandText = "DELETE FROM " + MapTable("O1896_7") + " WHERE " + MapColumn("P1896_7_131") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_7_131", MapType("P1896_7_131")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Moves the row whose inner id is from to the ordering position now held by the row
            /// whose inner id is to, shifting the rows between them by one. Both arguments are
            /// inner ids, not order values. Example with orders 1 to 5: moving the row at 4 onto
            /// the row at 2 turns the old 2 and 3 into 3 and 4 and sets the moved row to 2.
            /// </summary>
            public void Move(int from, int to) {
                // The same row on both sides needs no change, so the method returns before any
                // query runs.
                if(from == to) {
                    return;
                }

                // One parameter serves both lookups; only its value changes between the two scalar
                // calls.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_7_131", MapType("P1896_7_131"));
                Command.CommandText = "SELECT " + MapColumn("P1896_7_135") + " FROM " + MapTable("O1896_7") + " WHERE " + MapColumn("P1896_7_131") + "=?";
                Command.Parameters["@P1896_7_131"].Value = to;
                // Convert.ToInt32 turns a null scalar into 0, so an id with no row reads as order
                // 0.
                int newOrder = Convert.ToInt32(Command.ExecuteScalar());
                // The parameter keeps this value from here on, so the final UPDATE in each branch
                // reaches the moved row through its ? marker.
                Command.Parameters["@P1896_7_131"].Value = from;
                int oldOrder = Convert.ToInt32(Command.ExecuteScalar());

                // Moving toward lower values: rows in [newOrder, oldOrder) are raised by one to
                // free newOrder, and the moved row then takes it. The order values are written
                // into the SQL as integer literals.
                if(oldOrder > newOrder) {
                    Command.CommandText = "UPDATE " + MapTable("O1896_7") + " SET " + MapColumn("P1896_7_135") + "=" + MapColumn("P1896_7_135") + "+1 WHERE " + MapColumn("P1896_7_135") + ">=" + newOrder + " AND " + MapColumn("P1896_7_135") + " < " + oldOrder;
                    Command.ExecuteNonQuery();
                    Command.CommandText = "UPDATE " + MapTable("O1896_7") + " SET " + MapColumn("P1896_7_135") + "=" + newOrder + " WHERE " + MapColumn("P1896_7_131") + "=?";
                    Command.ExecuteNonQuery();
                } else if(oldOrder == newOrder) {
                    Command.CommandText = "UPDATE " + MapTable("O1896_7") + " SET " + MapColumn("P1896_7_135") + "=" + MapColumn("P1896_7_135") + "+1 WHERE " + MapColumn("P1896_7_135") + ">=" + newOrder;
                    Command.ExecuteNonQuery();
                } else {
                    // Moving toward higher values: rows in (oldOrder, newOrder] are lowered by
                    // one, and the moved row then takes newOrder. Example: moving the row at 2
                    // onto the row at 4 turns 3 and 4 into 2 and 3 and puts the moved row at 4.
                    Command.CommandText = "UPDATE " + MapTable("O1896_7") + " SET " + MapColumn("P1896_7_135") + "=" + MapColumn("P1896_7_135") + "-1 WHERE " + MapColumn("P1896_7_135") + "<=" + newOrder + " AND " + MapColumn("P1896_7_135") + " > " + oldOrder;
                    Command.ExecuteNonQuery();
                    Command.CommandText = "UPDATE " + MapTable("O1896_7") + " SET " + MapColumn("P1896_7_135") + "=" + newOrder + " WHERE " + MapColumn("P1896_7_131") + "=?";
                    Command.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Same paging and language filtering as Type.List, but with four columns, including
            /// P1896_7_134, and a default sort by the ordering column that Add and Move maintain.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort) {
                DataTable ret = new DataTable();
                ret.Columns.Add("P1896_7_130", MapCSType("P1896_7_130"));
                ret.Columns.Add("P1896_7_131", MapCSType("P1896_7_131"));
                ret.Columns.Add("P1896_7_133", MapCSType("P1896_7_133"));
                ret.Columns.Add("P1896_7_134", MapCSType("P1896_7_134"));

                Command.Parameters.Clear();

                StringBuilder cond = new StringBuilder();
                if(!String.IsNullOrEmpty(condition)) {
                    cond.Append(" WHERE P1896_7_136 LIKE '%|" + Lang + "|%' AND ");
                    cond.Append("(" + condition + ")");
                    ParseCondition(cond, "");
                } else {
                    cond.Append(" WHERE " + MapColumn("P1896_7_136") + " LIKE '%|" + Lang + "|%'");
                }

                if(!String.IsNullOrEmpty(sort)) {
                    sort = " ORDER BY " + ParseSort(sort, "");
                } else {
                    // The default order is the position column, low to high, so a row just added
                    // through Add appears last.
                    sort = " ORDER BY " + MapColumn("P1896_7_135") + " ASC";
                }

                StringBuilder selCommand = new StringBuilder("SELECT");
                if(page > 0 && pageSize > 0) {
                    selCommand.Append(" TOP " + (page * pageSize));
                }
                selCommand.Append(" " + MapColumn("P1896_7_130"));
                selCommand.Append("," + MapColumn("P1896_7_131"));
                selCommand.Append("," + MapColumn("P1896_7_133", Lang));
                selCommand.Append("," + MapColumn("P1896_7_134"));
                selCommand.Append(" FROM " + MapTable("O1896_7"));
                selCommand.Append(cond + sort);

                Command.CommandText = selCommand.ToString();
                int count = 0;
                int counter = 0;
                // Example: page 2 with pageSize 5 fetches TOP 10, skips 5 rows and keeps the next
                // 5.
                int start = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while(DataReader.Read()) {
                    if(pageSize != -1) {
                        if(count < start) {
                            count++;
                            continue;
                        } else {
                            if(counter == pageSize) {
                                break;
                            }
                        }
                    }
                    DataRow row = ret.NewRow();
                    int i = 0;
                    row["P1896_7_130"] = DataReader[i++];
                    row["P1896_7_131"] = DataReader[i++];
                    row["P1896_7_133"] = DataReader[i++];
                    row["P1896_7_134"] = DataReader[i++];

                    ret.Rows.Add(row);
                    counter++;
                }
                DataReader.Close();

                return ret;
            }

            /// <summary>
            /// Row count with the same language filter and condition handling as this class's List.
            /// </summary>
            public int GetRecordCount(string condition) {
                Command.Parameters.Clear();

                StringBuilder cond = new StringBuilder();
                if(!String.IsNullOrEmpty(condition)) {
                    cond.Append(" WHERE P1896_7_136 LIKE '%|" + Lang + "|%' AND ");
                    cond.Append("(" + condition + ")");
                    ParseCondition(cond, "");
                } else {
                    cond.Append(" WHERE " + MapColumn("P1896_7_136") + " LIKE '%|" + Lang + "|%'");
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_7") + cond;

                return Convert.ToInt32(Command.ExecuteScalar());
            }
            #endregion

            /// <summary>
            /// Routes IDalBase.CheckRight to the inherited value, as Type does.
            /// </summary>
            bool IDalBase.CheckRight {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }

            /// <summary>
            /// Data access for the table mapped from O1896_8, nested in Property and offering the
            /// same operations: Guid column P1896_8_137, inner id P1896_8_138, ordering column
            /// P1896_8_141 and language list P1896_8_142. It derives from OleDbBase itself rather
            /// than working through an instance of its outer class.
            /// </summary>
            public class Option : OleDbBase, QuanoRen.ShopModule.Dal.Type.Property.IOption, IDalBase {
                #region Methods
                /// <summary>
                /// Inner id for a Guid in this table; 0 when no row matches, with the value unboxed
                /// as Int32.
                /// </summary>
                public int GetInnerIDFromGuid(Guid guid) {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_8_137", MapType("P1896_8_137")).Value = guid;
                    Command.CommandText = "SELECT " + MapColumn("P1896_8_138") + " FROM " + MapTable("O1896_8") + " WHERE " + MapColumn("P1896_8_137") + "=?";
                    object result = Command.ExecuteScalar();
                    if(result == null) {
                        return 0;
                    } else {
                        return (int)result;
                    }
                }

                /// <summary>
                /// Guid for an inner id, or Guid.Empty when no row matches.
                /// </summary>
                public Guid GetGuidFromInnerID(object id) {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_8_138", MapType("P1896_8_138")).Value = id;
                    Command.CommandText = "SELECT " + MapColumn("P1896_8_137") + " FROM " + MapTable("O1896_8") + " WHERE " + MapColumn("P1896_8_138") + "=?";
                    object result = Command.ExecuteScalar();
                    if(result == null) {
                        return Guid.Empty;
                    } else {
                        return (Guid)result;
                    }
                }

                /// <summary>
                /// Returns the Guid, the inner id and the Lang-dependent P1896_8_140 of one row, or
                /// null when none matches. P1896_8_139, which List returns, is not read here.
                /// </summary>
                public Dictionary<string, object> Get(object id) {
                    Dictionary<string, object> ret = new Dictionary<string, object>();

                    StringBuilder selCommand = new StringBuilder("SELECT TOP 1");
                    selCommand.Append(" " + MapColumn("P1896_8_137"));
                    selCommand.Append("," + MapColumn("P1896_8_138"));
                    selCommand.Append("," + MapColumn("P1896_8_140", Lang));
                    selCommand.Append(" FROM " + MapTable("O1896_8"));

                    if(id is Guid) {
                        selCommand.Append(" WHERE " + MapColumn("P1896_8_137") + "=?");
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1896_8_137", MapType("P1896_8_137")).Value = id;
                    } else {
                        selCommand.Append(" WHERE " + MapColumn("P1896_8_138") + "=?");
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1896_8_138", MapType("P1896_8_138")).Value = id;
                    }

                    Command.CommandText = selCommand.ToString();
                    DataReader = Command.ExecuteReader();
                    if(!DataReader.HasRows) {
                        DataReader.Close();
                        return null;
                    }

                    DataReader.Read();

                    int count = 0;
                    ret["P1896_8_137"] = DataReader[count++];
                    ret["P1896_8_138"] = DataReader[count++];
                    ret["P1896_8_140"] = DataReader[count++];

                    DataReader.Close();

                    return ret;
                }

                /// <summary>
                /// Appends a row at the next order value, or 1 on an empty table, and sets the
                /// language list to the current Lang, replacing any caller values for those two
                /// keys.
                /// </summary>
                public void Add(Dictionary<string, object> item) {
                    Command.Parameters.Clear();

                    Command.CommandText = "SELECT MAX(" + MapColumn("P1896_8_141") + ") + 1 FROM " + MapTable("O1896_8");
                    var maxOrder = Command.ExecuteScalar();
                    if(maxOrder == DBNull.Value) {
                        item["P1896_8_141"] = 1;
                    } else {
                        item["P1896_8_141"] = maxOrder;
                    }

                    item["P1896_8_142"] = "|" + Lang + "|";

                    StringBuilder fields = new StringBuilder();
                    StringBuilder tags = new StringBuilder();

                    PrepareParameters(fields, tags, item);

                    Command.CommandText = "INSERT INTO " + MapTable("O1896_8") + "(" + fields + ") VALUES(" + tags + ")";
                    Command.ExecuteNonQuery();
                }

                /// <summary>
                /// Language-merging update keyed on P1896_8_138. As in the other classes, the
                /// lookup parameter is cleared before PrepareParameters, and the id is bound again
                /// last.
                /// </summary>
                public void Modify(int id, Dictionary<string, object> changes) {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_8_138", MapType("P1896_8_138")).Value = id;
                    Command.CommandText = "SELECT " + MapColumn("P1896_8_142") + " FROM " + MapTable("O1896_8") + " WHERE " + MapColumn("P1896_8_138") + "=?";
                    string concLang = Convert.ToString(Command.ExecuteScalar());
                    if(!concLang.Contains("|" + Lang + "|")) {
                        changes.Add("P1896_8_142", concLang + Lang + "|");
                    }

                    StringBuilder updateCommand = new StringBuilder("UPDATE " + MapTable("O1896_8") + " SET ");
                    Command.Parameters.Clear();

                    PrepareParameters(updateCommand, changes);

                    Command.Parameters.Add("@P1896_8_138", MapType("P1896_8_138")).Value = id;
                    Command.CommandText = updateCommand + " WHERE " + MapColumn("P1896_8_138") + "=?";
                    Command.ExecuteNonQuery();

                }

                /// <summary>
                /// Delete by inner id; the order values of the other rows are not renumbered.
                /// </summary>
                public void Delete(int id) {
                    Command.CommandText = "DELETE FROM " + MapTable("O1896_8") + " WHERE " + MapColumn("P1896_8_138") + "=?";
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_8_138", MapType("P1896_8_138")).Value = id;
                    Command.ExecuteNonQuery();
                }

                /// <summary>
                /// Reorders the same way as Property.Move, on the P1896_8_141 column. The shift
                /// statements filter only on the order range, so every row of the table within that
                /// range moves.
                /// </summary>
                public void Move(int from, int to) {
                    if(from == to) {
                        return;
                    }

                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_8_138", MapType("P1896_8_138"));
                    Command.CommandText = "SELECT " + MapColumn("P1896_8_141") + " FROM " + MapTable("O1896_8") + " WHERE " + MapColumn("P1896_8_138") + "=?";
                    Command.Parameters["@P1896_8_138"].Value = to;
                    int newOrder = Convert.ToInt32(Command.ExecuteScalar());
                    Command.Parameters["@P1896_8_138"].Value = from;
                    int oldOrder = Convert.ToInt32(Command.ExecuteScalar());

                    // Example: moving the row at 5 onto the row at 1 raises rows 1 to 4 to 2 to 5
                    // and sets the moved row to 1.
                    if(oldOrder > newOrder) {
                        Command.CommandText = "UPDATE " + MapTable("O1896_8") + " SET " + MapColumn("P1896_8_141") + "=" + MapColumn("P1896_8_141") + "+1 WHERE " + MapColumn("P1896_8_141") + ">=" + newOrder + " AND " + MapColumn("P1896_8_141") + " < " + oldOrder;
                        Command.ExecuteNonQuery();
                        Command.CommandText = "UPDATE " + MapTable("O1896_8") + " SET " + MapColumn("P1896_8_141") + "=" + newOrder + " WHERE " + MapColumn("P1896_8_138") + "=?";
                        Command.ExecuteNonQuery();
                    } else if(oldOrder == newOrder) {
                        Command.CommandText = "UPDATE " + MapTable("O1896_8") + " SET " + MapColumn("P1896_8_141") + "=" + MapColumn("P1896_8_141") + "+1 WHERE " + MapColumn("P1896_8_141") + ">=" + newOrder;
                        Command.ExecuteNonQuery();
                    } else {
                        // Example: moving the row at 1 onto the row at 3 lowers rows 2 and 3 to 1
                        // and 2 and puts the moved row at 3.
                        Command.CommandText = "UPDATE " + MapTable("O1896_8") + " SET " + MapColumn("P1896_8_141") + "=" + MapColumn("P1896_8_141") + "-1 WHERE " + MapColumn("P1896_8_141") + "<=" + newOrder + " AND " + MapColumn("P1896_8_141") + " > " + oldOrder;
                        Command.ExecuteNonQuery();
                        Command.CommandText = "UPDATE " + MapTable("O1896_8") + " SET " + MapColumn("P1896_8_141") + "=" + newOrder + " WHERE " + MapColumn("P1896_8_138") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }

                /// <summary>
                /// Paged, language-filtered list with four columns. Here the Lang-dependent
                /// P1896_8_140 is selected last, after P1896_8_139, and the reader indexes below
                /// follow that order.
                /// </summary>
                public DataTable List(int page, int pageSize, string condition, string sort) {
                    DataTable ret = new DataTable();
                    ret.Columns.Add("P1896_8_137", MapCSType("P1896_8_137"));
                    ret.Columns.Add("P1896_8_138", MapCSType("P1896_8_138"));
                    ret.Columns.Add("P1896_8_139", MapCSType("P1896_8_139"));
                    ret.Columns.Add("P1896_8_140", MapCSType("P1896_8_140"));

                    Command.Parameters.Clear();

                    StringBuilder cond = new StringBuilder();
                    if(!String.IsNullOrEmpty(condition)) {
                        cond.Append(" WHERE P1896_8_142 LIKE '%|" + Lang + "|%' AND ");
                        cond.Append("(" + condition + ")");
                        ParseCondition(cond, "");
                    } else {
                        cond.Append(" WHERE " + MapColumn("P1896_8_142") + " LIKE '%|" + Lang + "|%'");
                    }

                    if(!String.IsNullOrEmpty(sort)) {
                        sort = " ORDER BY " + ParseSort(sort, "");
                    } else {
                        sort = " ORDER BY " + MapColumn("P1896_8_141") + " ASC";
                    }

                    StringBuilder selCommand = new StringBuilder("SELECT");
                    if(page > 0 && pageSize > 0) {
                        selCommand.Append(" TOP " + (page * pageSize));
                    }
                    selCommand.Append(" " + MapColumn("P1896_8_137"));
                    selCommand.Append("," + MapColumn("P1896_8_138"));
                    selCommand.Append("," + MapColumn("P1896_8_139"));
                    selCommand.Append("," + MapColumn("P1896_8_140", Lang));
                    selCommand.Append(" FROM " + MapTable("O1896_8"));
                    selCommand.Append(cond + sort);

                    Command.CommandText = selCommand.ToString();
                    int count = 0;
                    int counter = 0;
                    // With page 1, start is 0, so rows are kept from the first one read until
                    // pageSize is reached.
                    int start = (page - 1) * pageSize;
                    DataReader = Command.ExecuteReader();
                    while(DataReader.Read()) {
                        if(pageSize != -1) {
                            if(count < start) {
                                count++;
                                continue;
                            } else {
                                if(counter == pageSize) {
                                    break;
                                }
                            }
                        }
                        DataRow row = ret.NewRow();
                        int i = 0;
                        row["P1896_8_137"] = DataReader[i++];
                        row["P1896_8_138"] = DataReader[i++];
                        row["P1896_8_139"] = DataReader[i++];
                        row["P1896_8_140"] = DataReader[i++];

                        ret.Rows.Add(row);
                        counter++;
                    }
                    DataReader.Close();

                    return ret;
                }

                /// <summary>
                /// Counts the rows of this table that carry the current language and satisfy the
                /// optional condition, as List filters them.
                /// </summary>
                public int GetRecordCount(string condition) {
                    Command.Parameters.Clear();

                    StringBuilder cond = new StringBuilder();
                    if(!String.IsNullOrEmpty(condition)) {
                        cond.Append(" WHERE P1896_8_142 LIKE '%|" + Lang + "|%' AND ");
                        cond.Append("(" + condition + ")");
                        ParseCondition(cond, "");
                    } else {
                        cond.Append(" WHERE " + MapColumn("P1896_8_142") + " LIKE '%|" + Lang + "|%'");
                    }

                    Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_8") + cond;

                    return Convert.ToInt32(Command.ExecuteScalar());
                }
                #endregion

                /// <summary>
                /// Forwards IDalBase.CheckRight to the inherited member.
                /// </summary>
                bool IDalBase.CheckRight {
                    get { return base.CheckRight; }
                    set { base.CheckRight = value; }
                }
            }
        }

        /// <summary>
        /// Data access for the table mapped from O1896_31, nested directly in Type beside Property
        /// and offering the same operations: Guid column P1896_31_143, inner id P1896_31_144,
        /// ordering column P1896_31_147 and language list P1896_31_148. Its rows expose one
        /// Lang-dependent value column, P1896_31_146, in both Get and List.
        /// </summary>
        public class ParameterGroup : OleDbBase, QuanoRen.ShopModule.Dal.Type.IParameterGroup, IDalBase {
            #region Methods
            /// <summary>
            /// Inner id for a Guid, or 0 when no row matches.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid) {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_31_143", MapType("P1896_31_143")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1896_31_144") + " FROM " + MapTable("O1896_31") + " WHERE " + MapColumn("P1896_31_143") + "=?";
                object result = Command.ExecuteScalar();
                if(result == null) {
                    return 0;
                } else {
                    return (int)result;
                }
            }

            /// <summary>
            /// Guid for an inner id, or Guid.Empty when no row matches.
            /// </summary>
            public Guid GetGuidFromInnerID(object id) {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_31_144", MapType("P1896_31_144")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1896_31_143") + " FROM " + MapTable("O1896_31") + " WHERE " + MapColumn("P1896_31_144") + "=?";
                object result = Command.ExecuteScalar();
                if(result == null) {
                    return Guid.Empty;
                } else {
                    return (Guid)result;
                }
            }

            /// <summary>
            /// Single-row read by Guid or inner id with three entries; returns null when not found.
            /// </summary>
            public Dictionary<string, object> Get(object id) {
                Dictionary<string, object> ret = new Dictionary<string, object>();

                StringBuilder selCommand = new StringBuilder("SELECT TOP 1");
                selCommand.Append(" " + MapColumn("P1896_31_143"));
                selCommand.Append("," + MapColumn("P1896_31_144"));
                selCommand.Append("," + MapColumn("P1896_31_146", Lang));
                selCommand.Append(" FROM " + MapTable("O1896_31"));

                if(id is Guid) {
                    selCommand.Append(" WHERE " + MapColumn("P1896_31_143") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_31_143", MapType("P1896_31_143")).Value = id;
                } else {
                    selCommand.Append(" WHERE " + MapColumn("P1896_31_144") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_31_144", MapType("P1896_31_144")).Value = id;
                }

                Command.CommandText = selCommand.ToString();
                DataReader = Command.ExecuteReader();
                if(!DataReader.HasRows) {
                    DataReader.Close();
                    return null;
                }

                DataReader.Read();

                int count = 0;
                ret["P1896_31_143"] = DataReader[count++];
                ret["P1896_31_144"] = DataReader[count++];
                ret["P1896_31_146"] = DataReader[count++];

                DataReader.Close();

                return ret;
            }

            /// <summary>
            /// Sets the next order value from MAX+1, or 1 on an empty table, then the current
            /// language list; both replace any caller entries before the insert.
            /// </summary>
            public void Add(Dictionary<string, object> item) {
                Command.Parameters.Clear();

                Command.CommandText = "SELECT MAX(" + MapColumn("P1896_31_147") + ") + 1 FROM " + MapTable("O1896_31");
                var maxOrder = Command.ExecuteScalar();
                if(maxOrder == DBNull.Value) {
                    item["P1896_31_147"] = 1;
                } else {
                    item["P1896_31_147"] = maxOrder;
                }

                item["P1896_31_148"] = "|" + Lang + "|";

                StringBuilder fields = new StringBuilder();
                StringBuilder tags = new StringBuilder();

                PrepareParameters(fields, tags, item);

                Command.CommandText = "INSERT INTO " + MapTable("O1896_31") + "(" + fields + ") VALUES(" + tags + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Ensures Lang is in the row's list before the changes are applied; a missing row
            /// yields an empty concLang and an UPDATE that matches nothing.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes) {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_31_144", MapType("P1896_31_144")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1896_31_148") + " FROM " + MapTable("O1896_31") + " WHERE " + MapColumn("P1896_31_144") + "=?";
                string concLang = Convert.ToString(Command.ExecuteScalar());
                if(!concLang.Contains("|" + Lang + "|")) {
                    changes.Add("P1896_31_148", concLang + Lang + "|");
                }

                StringBuilder updateCommand = new StringBuilder("UPDATE " + MapTable("O1896_31") + " SET ");
                Command.Parameters.Clear();

                PrepareParameters(updateCommand, changes);

                Command.Parameters.Add("@P1896_31_144", MapType("P1896_31_144")).Value = id;
                Command.CommandText = updateCommand + " WHERE " + MapColumn("P1896_31_144") + "=?";
                Command.ExecuteNonQuery();

            }

            /// <summary>
            /// Delete by inner id, with no renumbering of the ordering column.
            /// </summary>
            public void Delete(int id) {
                Command.CommandText = "DELETE FROM " + MapTable("O1896_31") + " WHERE " + MapColumn("P1896_31_144") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_31_144", MapType("P1896_31_144")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Shifts a range by one and writes newOrder into the moved row, so if the order values
            /// formed a gap-free run of distinct numbers before the call, they still do afterwards.
            /// </summary>
            public void Move(int from, int to) {
                if(from == to) {
                    return;
                }

                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_31_144", MapType("P1896_31_144"));
                Command.CommandText = "SELECT " + MapColumn("P1896_31_147") + " FROM " + MapTable("O1896_31") + " WHERE " + MapColumn("P1896_31_144") + "=?";
                Command.Parameters["@P1896_31_144"].Value = to;
                int newOrder = Convert.ToInt32(Command.ExecuteScalar());
                Command.Parameters["@P1896_31_144"].Value = from;
                int oldOrder = Convert.ToInt32(Command.ExecuteScalar());

                // Example with orders 1 to 4: moving the row at 3 onto the row at 1 raises 1 and 2
                // to 2 and 3 and sets the moved row to 1.
                if(oldOrder > newOrder) {
                    Command.CommandText = "UPDATE " + MapTable("O1896_31") + " SET " + MapColumn("P1896_31_147") + "=" + MapColumn("P1896_31_147") + "+1 WHERE " + MapColumn("P1896_31_147") + ">=" + newOrder + " AND " + MapColumn("P1896_31_147") + " < " + oldOrder;
                    Command.ExecuteNonQuery();
                    Command.CommandText = "UPDATE " + MapTable("O1896_31") + " SET " + MapColumn("P1896_31_147") + "=" + newOrder + " WHERE " + MapColumn("P1896_31_144") + "=?";
                    Command.ExecuteNonQuery();
                } else if(oldOrder == newOrder) {
                    Command.CommandText = "UPDATE " + MapTable("O1896_31") + " SET " + MapColumn("P1896_31_147") + "=" + MapColumn("P1896_31_147") + "+1 WHERE " + MapColumn("P1896_31_147") + ">=" + newOrder;
                    Command.ExecuteNonQuery();
                } else {
                    Command.CommandText = "UPDATE " + MapTable("O1896_31") + " SET " + MapColumn("P1896_31_147") + "=" + MapColumn("P1896_31_147") + "-1 WHERE " + MapColumn("P1896_31_147") + "<=" + newOrder + " AND " + MapColumn("P1896_31_147") + " > " + oldOrder;
                    Command.ExecuteNonQuery();
                    Command.CommandText = "UPDATE " + MapTable("O1896_31") + " SET " + MapColumn("P1896_31_147") + "=" + newOrder + " WHERE " + MapColumn("P1896_31_144") + "=?";
                    Command.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Three-column page of language-visible rows, sorted by the ordering column ascending
            /// unless the caller passes a sort.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort) {
                DataTable ret = new DataTable();
                ret.Columns.Add("P1896_31_143", MapCSType("P1896_31_143"));
                ret.Columns.Add("P1896_31_144", MapCSType("P1896_31_144"));
                ret.Columns.Add("P1896_31_146", MapCSType("P1896_31_146"));

                Command.Parameters.Clear();

                StringBuilder cond = new StringBuilder();
                if(!String.IsNullOrEmpty(condition)) {
                    cond.Append(" WHERE P1896_31_148 LIKE '%|" + Lang + "|%' AND ");
                    cond.Append("(" + condition + ")");
                    ParseCondition(cond, "");
                } else {
                    cond.Append(" WHERE " + MapColumn("P1896_31_148") + " LIKE '%|" + Lang + "|%'");
                }

                if(!String.IsNullOrEmpty(sort)) {
                    sort = " ORDER BY " + ParseSort(sort, "");
                } else {
                    sort = " ORDER BY " + MapColumn("P1896_31_147") + " ASC";
                }

                StringBuilder selCommand = new StringBuilder("SELECT");
                if(page > 0 && pageSize > 0) {
                    selCommand.Append(" TOP " + (page * pageSize));
                }
                selCommand.Append(" " + MapColumn("P1896_31_143"));
                selCommand.Append("," + MapColumn("P1896_31_144"));
                selCommand.Append("," + MapColumn("P1896_31_146", Lang));
                selCommand.Append(" FROM " + MapTable("O1896_31"));
                selCommand.Append(cond + sort);

                Command.CommandText = selCommand.ToString();
                int count = 0;
                int counter = 0;
                // Example: page 4 with pageSize 3 fetches TOP 12, skips 9 rows and keeps 3; fewer
                // rows come back when the table runs out first.
                int start = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while(DataReader.Read()) {
                    if(pageSize != -1) {
                        if(count < start) {
                            count++;
                            continue;
                        } else {
                            if(counter == pageSize) {
                                break;
                            }
                        }
                    }
                    DataRow row = ret.NewRow();
                    int i = 0;
                    row["P1896_31_143"] = DataReader[i++];
                    row["P1896_31_144"] = DataReader[i++];
                    row["P1896_31_146"] = DataReader[i++];

                    ret.Rows.Add(row);
                    counter++;
                }
                DataReader.Close();

                return ret;
            }

            /// <summary>
            /// Count for this table under the same filter as its List.
            /// </summary>
            public int GetRecordCount(string condition) {
                Command.Parameters.Clear();

                StringBuilder cond = new StringBuilder();
                if(!String.IsNullOrEmpty(condition)) {
                    cond.Append(" WHERE P1896_31_148 LIKE '%|" + Lang + "|%' AND ");
                    cond.Append("(" + condition + ")");
                    ParseCondition(cond, "");
                } else {
                    cond.Append(" WHERE " + MapColumn("P1896_31_148") + " LIKE '%|" + Lang + "|%'");
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_31") + cond;

                return Convert.ToInt32(Command.ExecuteScalar());
            }
            #endregion

            /// <summary>
            /// Forwards IDalBase.CheckRight to the inherited member.
            /// </summary>
            bool IDalBase.CheckRight {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }

            /// <summary>
            /// Data access for the table mapped from O1896_32, nested in ParameterGroup and
            /// repeating its operations: Guid column P1896_32_149, inner id P1896_32_150, ordering
            /// column P1896_32_153 and language list P1896_32_154.
            /// </summary>
            public class Parameter : OleDbBase, QuanoRen.ShopModule.Dal.Type.ParameterGroup.IParameter, IDalBase {
                #region Methods
                /// <summary>
                /// Inner id for a Guid, or 0 when no row matches.
                /// </summary>
                public int GetInnerIDFromGuid(Guid guid) {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_32_149", MapType("P1896_32_149")).Value = guid;
                    Command.CommandText = "SELECT " + MapColumn("P1896_32_150") + " FROM " + MapTable("O1896_32") + " WHERE " + MapColumn("P1896_32_149") + "=?";
                    object result = Command.ExecuteScalar();
                    if(result == null) {
                        return 0;
                    } else {
                        return (int)result;
                    }
                }

                /// <summary>
                /// Guid for an inner id, or Guid.Empty when no row matches.
                /// </summary>
                public Guid GetGuidFromInnerID(object id) {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_32_150", MapType("P1896_32_150")).Value = id;
                    Command.CommandText = "SELECT " + MapColumn("P1896_32_149") + " FROM " + MapTable("O1896_32") + " WHERE " + MapColumn("P1896_32_150") + "=?";
                    object result = Command.ExecuteScalar();
                    if(result == null) {
                        return Guid.Empty;
                    } else {
                        return (Guid)result;
                    }
                }

                /// <summary>
                /// Reads the Guid, the inner id and the Lang-dependent P1896_32_152 of one row, or
                /// returns null.
                /// </summary>
                public Dictionary<string, object> Get(object id) {
                    Dictionary<string, object> ret = new Dictionary<string, object>();

                    StringBuilder selCommand = new StringBuilder("SELECT TOP 1");
                    selCommand.Append(" " + MapColumn("P1896_32_149"));
                    selCommand.Append("," + MapColumn("P1896_32_150"));
                    selCommand.Append("," + MapColumn("P1896_32_152", Lang));
                    selCommand.Append(" FROM " + MapTable("O1896_32"));

                    if(id is Guid) {
                        selCommand.Append(" WHERE " + MapColumn("P1896_32_149") + "=?");
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1896_32_149", MapType("P1896_32_149")).Value = id;
                    } else {
                        selCommand.Append(" WHERE " + MapColumn("P1896_32_150") + "=?");
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1896_32_150", MapType("P1896_32_150")).Value = id;
                    }

                    Command.CommandText = selCommand.ToString();
                    DataReader = Command.ExecuteReader();
                    if(!DataReader.HasRows) {
                        DataReader.Close();
                        return null;
                    }

                    DataReader.Read();

                    int count = 0;
                    ret["P1896_32_149"] = DataReader[count++];
                    ret["P1896_32_150"] = DataReader[count++];
                    ret["P1896_32_152"] = DataReader[count++];

                    DataReader.Close();

                    return ret;
                }

                /// <summary>
                /// Places the new row after the current highest order value, or at 1 on an empty
                /// table, and tags it with the current Lang.
                /// </summary>
                public void Add(Dictionary<string, object> item) {
                    Command.Parameters.Clear();

                    Command.CommandText = "SELECT MAX(" + MapColumn("P1896_32_153") + ") + 1 FROM " + MapTable("O1896_32");
                    var maxOrder = Command.ExecuteScalar();
                    if(maxOrder == DBNull.Value) {
                        item["P1896_32_153"] = 1;
                    } else {
                        item["P1896_32_153"] = maxOrder;
                    }

                    item["P1896_32_154"] = "|" + Lang + "|";

                    StringBuilder fields = new StringBuilder();
                    StringBuilder tags = new StringBuilder();

                    PrepareParameters(fields, tags, item);

                    Command.CommandText = "INSERT INTO " + MapTable("O1896_32") + "(" + fields + ") VALUES(" + tags + ")";
                    Command.ExecuteNonQuery();
                }

                /// <summary>
                /// Applies changes by inner id after adding Lang to the row's language list when it
                /// is missing; the id is bound after the SET parameters.
                /// </summary>
                public void Modify(int id, Dictionary<string, object> changes) {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_32_150", MapType("P1896_32_150")).Value = id;
                    Command.CommandText = "SELECT " + MapColumn("P1896_32_154") + " FROM " + MapTable("O1896_32") + " WHERE " + MapColumn("P1896_32_150") + "=?";
                    string concLang = Convert.ToString(Command.ExecuteScalar());
                    if(!concLang.Contains("|" + Lang + "|")) {
                        changes.Add("P1896_32_154", concLang + Lang + "|");
                    }

                    StringBuilder updateCommand = new StringBuilder("UPDATE " + MapTable("O1896_32") + " SET ");
                    Command.Parameters.Clear();

                    PrepareParameters(updateCommand, changes);

                    Command.Parameters.Add("@P1896_32_150", MapType("P1896_32_150")).Value = id;
                    Command.CommandText = updateCommand + " WHERE " + MapColumn("P1896_32_150") + "=?";
                    Command.ExecuteNonQuery();
                }

                /// <summary>
                /// Delete by inner id; the other rows keep their order values.
                /// </summary>
                public void Delete(int id) {
                    Command.CommandText = "DELETE FROM " + MapTable("O1896_32") + " WHERE " + MapColumn("P1896_32_150") + "=?";
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_32_150", MapType("P1896_32_150")).Value = id;
                    Command.ExecuteNonQuery();
                }

                /// <summary>
                /// Same reordering as the other nested classes, applied to P1896_32_153; from and
                /// to are inner ids.
                /// </summary>
                public void Move(int from, int to) {
                    if(from == to) {
                        return;
                    }

                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_32_150", MapType("P1896_32_150"));
                    Command.CommandText = "SELECT " + MapColumn("P1896_32_153") + " FROM " + MapTable("O1896_32") + " WHERE " + MapColumn("P1896_32_150") + "=?";
                    Command.Parameters["@P1896_32_150"].Value = to;
                    int newOrder = Convert.ToInt32(Command.ExecuteScalar());
                    Command.Parameters["@P1896_32_150"].Value = from;
                    int oldOrder = Convert.ToInt32(Command.ExecuteScalar());

                    if(oldOrder > newOrder) {
                        Command.CommandText = "UPDATE " + MapTable("O1896_32") + " SET " + MapColumn("P1896_32_153") + "=" + MapColumn("P1896_32_153") + "+1 WHERE " + MapColumn("P1896_32_153") + ">=" + newOrder + " AND " + MapColumn("P1896_32_153") + " < " + oldOrder;
                        Command.ExecuteNonQuery();
                        Command.CommandText = "UPDATE " + MapTable("O1896_32") + " SET " + MapColumn("P1896_32_153") + "=" + newOrder + " WHERE " + MapColumn("P1896_32_150") + "=?";
                        Command.ExecuteNonQuery();
                    } else if(oldOrder == newOrder) {
                        Command.CommandText = "UPDATE " + MapTable("O1896_32") + " SET " + MapColumn("P1896_32_153") + "=" + MapColumn("P1896_32_153") + "+1 WHERE " + MapColumn("P1896_32_153") + ">=" + newOrder;
                        Command.ExecuteNonQuery();
                    } else {
                        Command.CommandText = "UPDATE " + MapTable("O1896_32") + " SET " + MapColumn("P1896_32_153") + "=" + MapColumn("P1896_32_153") + "-1 WHERE " + MapColumn("P1896_32_153") + "<=" + newOrder + " AND " + MapColumn("P1896_32_153") + " > " + oldOrder;
                        Command.ExecuteNonQuery();
                        Command.CommandText = "UPDATE " + MapTable("O1896_32") + " SET " + MapColumn("P1896_32_153") + "=" + newOrder + " WHERE " + MapColumn("P1896_32_150") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }

                /// <summary>
                /// Three-column paged list under the language filter, sorted ascending by the
                /// ordering column by default.
                /// </summary>
                public DataTable List(int page, int pageSize, string condition, string sort) {
                    DataTable ret = new DataTable();
                    ret.Columns.Add("P1896_32_149", MapCSType("P1896_32_149"));
                    ret.Columns.Add("P1896_32_150", MapCSType("P1896_32_150"));
                    ret.Columns.Add("P1896_32_152", MapCSType("P1896_32_152"));

                    Command.Parameters.Clear();

                    StringBuilder cond = new StringBuilder();
                    if(!String.IsNullOrEmpty(condition)) {
                        cond.Append(" WHERE P1896_32_154 LIKE '%|" + Lang + "|%' AND ");
                        cond.Append("(" + condition + ")");
                        ParseCondition(cond, "");
                    } else {
                        cond.Append(" WHERE " + MapColumn("P1896_32_154") + " LIKE '%|" + Lang + "|%'");
                    }

                    if(!String.IsNullOrEmpty(sort)) {
                        sort = " ORDER BY " + ParseSort(sort, "");
                    } else {
                        sort = " ORDER BY " + MapColumn("P1896_32_153") + " ASC";
                    }

                    StringBuilder selCommand = new StringBuilder("SELECT");
                    if(page > 0 && pageSize > 0) {
                        selCommand.Append(" TOP " + (page * pageSize));
                    }
                    selCommand.Append(" " + MapColumn("P1896_32_149"));
                    selCommand.Append("," + MapColumn("P1896_32_150"));
                    selCommand.Append("," + MapColumn("P1896_32_152", Lang));
                    selCommand.Append(" FROM " + MapTable("O1896_32"));
                    selCommand.Append(cond + sort);

                    Command.CommandText = selCommand.ToString();
                    int count = 0;
                    int counter = 0;
                    int start = (page - 1) * pageSize;
                    DataReader = Command.ExecuteReader();
                    while(DataReader.Read()) {
                        if(pageSize != -1) {
                            if(count < start) {
                                count++;
                                continue;
                            } else {
                                if(counter == pageSize) {
                                    break;
                                }
                            }
                        }
                        // Fixed positions 0 to 2 are used here instead of a counter; they must
                        // stay in step with the three columns of the SELECT above.
                        DataRow row = ret.NewRow();
                        row["P1896_32_149"] = DataReader[0];
                        row["P1896_32_150"] = DataReader[1];
                        row["P1896_32_152"] = DataReader[2];

                        ret.Rows.Add(row);
                        counter++;
                    }
                    DataReader.Close();

                    return ret;
                }

                /// <summary>
                /// Count under the same language filter and condition handling as this class's
                /// List.
                /// </summary>
                public int GetRecordCount(string condition) {
                    Command.Parameters.Clear();

                    StringBuilder cond = new StringBuilder();
                    if(!String.IsNullOrEmpty(condition)) {
                        cond.Append(" WHERE P1896_32_154 LIKE '%|" + Lang + "|%' AND ");
                        cond.Append("(" + condition + ")");
                        ParseCondition(cond, "");
                    } else {
                        cond.Append(" WHERE " + MapColumn("P1896_32_154") + " LIKE '%|" + Lang + "|%'");
                    }

                    Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_32") + cond;

                    return Convert.ToInt32(Command.ExecuteScalar());
                }
                #endregion

                /// <summary>
                /// Forwards IDalBase.CheckRight to the inherited member.
                /// </summary>
                bool IDalBase.CheckRight {
                    get { return base.CheckRight; }
                    set { base.CheckRight = value; }
                }
            }
        }
    }
}
