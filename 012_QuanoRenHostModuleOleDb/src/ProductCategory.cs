/*
 * Stores and queries a tree of rows in the table mapped from O1900_5 over OLE DB, using the
 * Command, DataReader and Lang it gets from OleDbBase. Each row points at its parent through
 * P1900_5_83, which holds the parent's P1900_5_81 Guid. P1900_5_92 holds a dotted path such as
 * "0.3.7" of ancestor P1900_5_82 ids. Add, Modify and Move rebuild that path by walking up the
 * parents, while Delete and the cycle checks match it with LIKE patterns. P1900_5_91 is one
 * ordering across the whole table that Move shifts. Every method clears and refills the shared
 * Command's parameters before each statement, and OLE DB binds the ? placeholders by position, so
 * parameters must be added in placeholder order.
 */
namespace QuanoRen.HostModule.OleDb {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Data;
    using System.Text.RegularExpressions;
    using System.Data.OleDb;
    using QuanoRen.HostModule.Dal;

    /// <summary>
    /// All methods rewrite the one inherited Command and DataReader, so calls on the same instance
    /// must not overlap, and a reader must be closed before the next statement runs.
    /// </summary>
    public class ProductCategory : OleDbBase, IProductCategory, IDalBase {
        /// <summary>
        /// 根据guid获得内部ID
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid) {
            // Clearing first drops parameters left over from whatever statement this shared
            // Command ran last.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_5_81", MapType("P1900_5_81")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1900_5_82") + " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_81") + "=?";
            object obj = Command.ExecuteScalar();
            // ExecuteScalar yields null when no row matches, so 0 means "no row has this Guid"; a
            // found value is unboxed straight to int, which needs the provider to return an Int32.
            if (obj == null) {
                return 0;
            } else {
                return (int) (obj);
            }
        }
    
        /// <summary>
        /// 根据inner id获得guid
        /// </summary>
        public Guid GetGuidFromInnerID(object id) {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_5_82", MapType("P1900_5_82")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_5_81") + " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_82") + "=?";
            object obj = Command.ExecuteScalar();
            // No matching row gives Guid.Empty; id is passed through as an object, so its type is
            // whatever MapType("P1900_5_82") accepts.
            if (obj == null) {
                return Guid.Empty;
            } else {
                return (Guid) (obj);
            }
        }

    
        /// <summary>
        /// 根据id获得一个数据列表
        /// </summary>
        public Dictionary<string, object> Get(object id) {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            // The order of these ten columns fixes the positional reads further down, so adding or
            // moving a column here means changing the index sequence below as well; the four
            // columns mapped with Lang read the text for the current language.
            StringBuilder filter = new StringBuilder(@"SELECT TOP 1");
            filter.Append(" " + MapColumn("P1900_5_81"));
			filter.Append("," + MapColumn("P1900_5_82"));
			filter.Append("," + MapColumn("P1900_5_83"));
			filter.Append("," + MapColumn("P1900_5_84", Lang));
			filter.Append("," + MapColumn("P1900_5_85"));
			filter.Append("," + MapColumn("P1900_5_86", Lang));
			filter.Append("," + MapColumn("P1900_5_87", Lang));
			filter.Append("," + MapColumn("P1900_5_88", Lang));
			filter.Append("," + MapColumn("P1900_5_89"));
			filter.Append("," + MapColumn("P1900_5_90"));
            filter.Append(" FROM " + MapTable("O1900_5"));

            // A Guid argument is matched against P1900_5_81, and any other value is matched
            // against P1900_5_82, so Get(someGuid) and Get(7) find the row by different keys.
            if (id is Guid) {
                filter.Append(" WHERE " + MapColumn("P1900_5_81") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_5_81", MapType("P1900_5_81")).Value = id;
            } else {
                filter.Append(" WHERE " + MapColumn("P1900_5_82") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_5_82", MapType("P1900_5_82")).Value = id;
            }
            
            Command.CommandText = filter.ToString();

            DataReader = Command.ExecuteReader();
            // A missing row returns null rather than an empty dictionary, and the reader is closed
            // first so the shared Command can run again.
            if (!DataReader.HasRows) {
                DataReader.Close();
                return null;
            }
           
            DataReader.Read();

            int index = 0;
            dict["P1900_5_81"] = DataReader[index++];
			dict["P1900_5_82"] = DataReader[index++];
			// A root row has a DBNull parent, which is reported as Guid.Empty; the index is
			// advanced on its own line because it is read twice in the conditional.
			dict["P1900_5_83"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
			++index;
			dict["P1900_5_84"] = DataReader[index++];
			dict["P1900_5_85"] = DataReader[index++];
			dict["P1900_5_86"] = DataReader[index++];
			dict["P1900_5_87"] = DataReader[index++];
			dict["P1900_5_88"] = DataReader[index++];
			dict["P1900_5_89"] = DataReader[index++];
			dict["P1900_5_90"] = DataReader[index++];
        
            // The dictionary keys are the logical names without the Lang suffix, even for the
            // language-mapped columns.
            DataReader.Close();

            return dict;
        }
    
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public void Add(Dictionary<string, object> item) {
            Command.Parameters.Clear();
            // The new row's P1900_5_91 is the current maximum plus one; on an empty table MAX
            // returns NULL, which arrives as DBNull, so the first row gets 1. item.Add throws if
            // the caller already supplied this key or P1900_5_93.
            Command.CommandText = "SELECT MAX(" + MapColumn("P1900_5_91") + ") + 1 FROM " + MapTable("O1900_5");
            object max = Command.ExecuteScalar();
            if (max == DBNull.Value) {
                item.Add("P1900_5_91", 1);
            } else {
                item.Add("P1900_5_91", max);
            }
            // The language list starts as the current language between bars, e.g. Lang "en" gives
            // "|en|", which is the shape List and GetRecordCount match with LIKE '%|en|%'.
            item.Add("P1900_5_93", "|" + Lang + "|");
            // With no parent key, or a DBNull parent, the row becomes a root with path "0"; only a
            // real parent Guid triggers the walk up the tree.
            if (item.ContainsKey("P1900_5_83")) {
                if (item["P1900_5_83"] == DBNull.Value) {
                    item["P1900_5_92"] = "0";
                } else {
                    Command.Parameters.Clear();
                    // The parameter is added once and only its value changes on each pass, so the
                    // loop reuses one placeholder.
                    Command.Parameters.Add("@P1900_5_81", MapType("P1900_5_81"));

                    string jerarchy = "";
                    object cur = item["P1900_5_83"];
                    // Each pass reads a row's own parent and its P1900_5_82 id and prepends the
                    // id. For example, parent A (id 7) whose parent is B (id 3, a root): pass one
                    // gives ".7", pass two gives ".3.7", then cur is DBNull and the path is
                    // "0.3.7". A Guid with no row ends the walk with the path built so far.
                    while (!Convert.IsDBNull(cur)) {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1900_5_83") + "," + MapColumn("P1900_5_82") +
                                              " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_81") + "=?";
                        Command.Parameters["@P1900_5_81"].Value = cur;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows) {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        cur = DataReader[0];
                        object id = DataReader[1];
                        DataReader.Close();
                        jerarchy = "." + id + jerarchy;
                    }
                    item["P1900_5_92"] = "0" + jerarchy;
                }
            } else {
                item["P1900_5_83"] = DBNull.Value;
                item["P1900_5_92"] = "0";
            }
            // P1900_5_94 is a flag, not a column. When true, P1900_5_89 gets the next MAX+1 (1 on
            // an empty table); when false, it gets 0. The flag is then removed so
            // PrepareParameters does not write it.
            if (item.ContainsKey("P1900_5_94")) {
                if (Convert.ToBoolean(item["P1900_5_94"])) {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1900_5_89") + ") + 1 FROM " + MapTable("O1900_5");
                    object maxitem = Command.ExecuteScalar();
                    if (maxitem == DBNull.Value) {
                        item["P1900_5_89"] = 1;
                    } else {
                        item["P1900_5_89"] = maxitem;
                    }
                } else {
                    item["P1900_5_89"] = 0;
                }
                item.Remove("P1900_5_94");
            }
            // P1900_5_95 is handled the same way as the flag above, but drives P1900_5_90.
            if (item.ContainsKey("P1900_5_95")) {
                if (Convert.ToBoolean(item["P1900_5_95"])) {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1900_5_90") + ") + 1 FROM " + MapTable("O1900_5");
                    object maxfeatureditem = Command.ExecuteScalar();
                    if (maxfeatureditem == DBNull.Value) {
                        item["P1900_5_90"] = 1;
                    } else {
                        item["P1900_5_90"] = maxfeatureditem;
                    }
                } else {
                    item["P1900_5_90"] = 0;
                }
                item.Remove("P1900_5_95");
            }

            StringBuilder column = new StringBuilder();
            StringBuilder value = new StringBuilder();
            // Clearing here removes the parent-walk parameter so that only the parameters
            // PrepareParameters builds from item bind to the INSERT's placeholders.
            Command.Parameters.Clear();
            PrepareParameters(column, value, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1900_5") + "(" + column + ") VALUES(" + value + ")";
            Command.ExecuteNonQuery();
        }
    
        /// <summary>
        /// 修改数据
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes) {
            // The changed text arrives under the key name plus Lang, e.g. "P1900_5_84en". When it
            // differs from the stored value, the row in O1900_8 whose P1900_8_138 equals id gets
            // the same text in its P1900_8_139 column for that language.
            if (changes.ContainsKey("P1900_5_84" + Lang)) {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_5_82", this.MapType("P1900_5_82")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1900_5_84", Lang) + " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_82") + "=?";
                string oldvalue = Convert.ToString(Command.ExecuteScalar());
                if (!oldvalue.Equals(changes["P1900_5_84" + Lang])) {
                    // The new text goes in at position 0 because the UPDATE's SET placeholder
                    // comes before its WHERE placeholder, and the id parameter added above becomes
                    // the second one.
                    Command.Parameters.Insert(0, new QuanoRen.OleDbParameter("@P1900_5_84", OleDbType.VarWChar));
                    Command.Parameters[0].Value = changes["P1900_5_84" + Lang];
                    Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_139", Lang) + "=? WHERE " + MapColumn("P1900_8_138") + "=?";
                    Command.ExecuteNonQuery();
                }
            }

            // This guards against making a row its own ancestor. It counts rows that have the
            // proposed parent Guid and are either this row or have id as an ancestor in their
            // path. For id 7, a parent with path "0.3.7" matches '%.7', so the parent change is
            // dropped while the other changes still apply.
            if (changes.ContainsKey("P1900_5_83") && !Convert.IsDBNull(changes["P1900_5_83"])) {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_81") + "=? AND (" +
                                                                     MapColumn("P1900_5_82") + "=" + id + " OR " + MapColumn("P1900_5_92") + " LIKE '%." + id + "' OR " + MapColumn("P1900_5_92") +
                                                                     " LIKE '%." + id + ".%')"
                                                                     ;
                Command.Parameters.Add("@P1900_5_81", MapType("P1900_5_81")).Value = changes["P1900_5_83"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0) {
                    changes.Remove("P1900_5_83");
                }
            }

            // The id parameter set here is also used by the old-path query below, which has the
            // same WHERE placeholder.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_5_82", this.MapType("P1900_5_82")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_5_93") + " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_82") + "=?";
            string laglist = Convert.ToString(Command.ExecuteScalar());
            // The current language is appended to the stored bar list if it is missing, e.g.
            // "|en|" with Lang "fr" becomes "|en|fr|". changes.Add throws if the caller already
            // put P1900_5_93 in changes.
            if (!laglist.Contains("|" + Lang + "|")) {
                changes.Add("P1900_5_93", laglist + Lang + "|");
            }
            if (changes.ContainsKey("P1900_5_83")) {
                // The old path must be read before the new one is built, because it forms the
                // prefix that descendants are re-rooted from.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1900_5_92") + " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_82") + "=?";
                object oldjerearchy = Command.ExecuteScalar();
                if (changes["P1900_5_83"] == DBNull.Value) {
                    changes["P1900_5_92"] = "0";
                } else {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1900_5_81", MapType("P1900_5_81"));

                    string jerarchy = "";
                    object cur = changes["P1900_5_83"];
                    while (!Convert.IsDBNull(cur)) {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1900_5_83") + "," + MapColumn("P1900_5_82") +
                                              " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_81") + "=?";
                        Command.Parameters["@P1900_5_81"].Value = cur;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows) {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        cur = DataReader[0];
                        object nid = DataReader[1];
                        DataReader.Close();
                        jerarchy = "." + nid + jerarchy;
                    }
                    changes["P1900_5_92"] = "0" + jerarchy;
                }

                string oldptr = oldjerearchy + "." + id;
                string ptr = changes["P1900_5_92"] + "." + id;
                Command.CommandText = "UPDATE " + MapTable("O1900_5") + " SET " + MapColumn("P1900_5_92") + "='" + ptr + "' + Right(" + MapColumn("P1900_5_92") +
                                      ",Len(" + MapColumn("P1900_5_92") + ") - " + oldptr.Length + ") WHERE " + MapColumn("P1900_5_92") + "='" + oldptr + "' OR " + MapColumn("P1900_5_92") + " LIKE '" + oldptr + ".%'";
                Command.ExecuteNonQuery();
            }

            // The flags are resolved the same way as in Add: true takes the next MAX+1, false sets
            // 0, and the flag key is removed before the UPDATE is built.
            if (changes.ContainsKey("P1900_5_94")) {
                if (Convert.ToBoolean(changes["P1900_5_94"])) {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1900_5_89") + ") + 1 FROM " + MapTable("O1900_5");
                    object maxitem = Command.ExecuteScalar();
                    if (maxitem == DBNull.Value) {
                        changes["P1900_5_89"] = 1;
                    } else {
                        changes["P1900_5_89"] = maxitem;
                    }
                } else {
                    changes["P1900_5_89"] = 0;
                }
                changes.Remove("P1900_5_94");
            }
            if (changes.ContainsKey("P1900_5_95")) {
                if (Convert.ToBoolean(changes["P1900_5_95"])) {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1900_5_90") + ") + 1 FROM " + MapTable("O1900_5");
                    object maxfeatureditem = Command.ExecuteScalar();
                    if (maxfeatureditem == DBNull.Value) {
                        changes["P1900_5_90"] = 1;
                    } else {
                        changes["P1900_5_90"] = maxfeatureditem;
                    }
                } else {
                    changes["P1900_5_90"] = 0;
                }
                changes.Remove("P1900_5_95");
            }

            StringBuilder setclause = new StringBuilder(@"UPDATE " + MapTable("O1900_5") + " SET ");
            Command.Parameters.Clear();
            // PrepareParameters appends the SET assignments and their parameters. The id parameter
            // is added after them so that it binds to the trailing WHERE placeholder.
            this.PrepareParameters(setclause, changes);
            
            Command.Parameters.Add("@P1900_5_82", this.MapType("P1900_5_82")).Value = id;
            Command.CommandText = setclause + " WHERE " + MapColumn("P1900_5_82") + "=?";
            Command.ExecuteNonQuery();
        }
    
        /// <summary>
        /// 删除一条数据
        /// </summary>
        public void Delete(int id) {
            Command.CommandText = "DELETE FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_82") + "=? OR " + MapColumn("P1900_5_92") + " LIKE '%." + id + "' OR " +
                                    MapColumn("P1900_5_92") + " LIKE '%." + id + ".%'"
                                    ;
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_5_82", this.MapType("P1900_5_82")).Value = id;
            Command.ExecuteNonQuery();
        }
    
        /// <summary>
        /// 移动一条数据
        /// </summary>
        public void Move(int from, int to) {

            // Moving a row onto itself changes nothing.
            if (from == to) {
                return;
            }

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_5_82", MapType("P1900_5_82"));
            // Move returns if the target to is a descendant of from, i.e. its path contains from.
            // Otherwise from would be placed under its own subtree.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_82") + "=? AND (" + MapColumn("P1900_5_92") +
                                     " LIKE '%." + from + "' OR " + MapColumn("P1900_5_92")  + " LIKE '%." + from + ".%')"
                                     ;
            Command.Parameters["@P1900_5_82"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0) {
                return;
            }

            // The parameter still holds to, so this reads the target's parent and order. from will
            // take that parent and that order position. Read is not checked, so both rows must
            // exist or the indexer throws.
            Command.CommandText = "SELECT " + MapColumn("P1900_5_83") + "," + MapColumn("P1900_5_91") + " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_82") + "=?";
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object fatherid = DataReader[0];
            int parentorder = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            Command.CommandText = "SELECT " + MapColumn("P1900_5_82") + "," + MapColumn("P1900_5_91") + " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_82") + "=?";
            Command.Parameters["@P1900_5_82"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object curid = DataReader[0];
            int curorder = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            // The parameter now holds from, so this reads from's current path before it changes.
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1900_5_92") + " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_82") + "=?";
            object oldjerearchy = Command.ExecuteScalar();
            string newjerarchy; 
            if (fatherid == DBNull.Value) {
                newjerarchy = "0";
            } else {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_5_81", MapType("P1900_5_81"));

                string jerarchy = "";
                object cur = fatherid;
                while (!Convert.IsDBNull(cur)) {
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P1900_5_83") + "," + MapColumn("P1900_5_82") +
                                          " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_81") + "=?";
                    Command.Parameters["@P1900_5_81"].Value = cur;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows) {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();
                    cur = DataReader[0];
                    object id = DataReader[1];
                    DataReader.Close();
                    jerarchy = "." + id + jerarchy;
                }
                newjerarchy = "0" + jerarchy;
            }
            
            // Descendants of from are re-rooted with the same prefix-replacement as in Modify,
            // before from's own row is updated.
            string oldptr = oldjerearchy + "." + curid;
            string ptr = newjerarchy + "." + curid;
            Command.CommandText = "UPDATE " + MapTable("O1900_5") + " SET " + MapColumn("P1900_5_92") + "='" + ptr + "' + Right(" + MapColumn("P1900_5_92") +
                                  ",Len(" + MapColumn("P1900_5_92") + ") - " + oldptr.Length + ") WHERE " + MapColumn("P1900_5_92") + "='" + oldptr + "' OR " + MapColumn("P1900_5_92") + " LIKE '" + oldptr + ".%'";
            Command.ExecuteNonQuery();

            // The positional placeholders need the parent parameter first and the id second,
            // matching SET ...=? and then WHERE ...=?.
            Command.CommandText = "UPDATE " + MapTable("O1900_5") + " SET " + MapColumn("P1900_5_83") + "=?," + MapColumn("P1900_5_92") + "='" + newjerarchy + "' WHERE " +
                                    MapColumn("P1900_5_82") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_5_83", MapType("P1900_5_83")).Value = fatherid;
            Command.Parameters.Add("@P1900_5_82", MapType("P1900_5_82")).Value = from;
            Command.ExecuteNonQuery();

            // Moving up, e.g. from at 5 and to at 2: orders 2, 3 and 4 become 3, 4 and 5, and from
            // takes 2, so it sits just before to. The shift covers the whole table, not only
            // siblings.
            if (curorder > parentorder) {
                Command.CommandText = "UPDATE " + MapTable("O1900_5") + " SET " + MapColumn("P1900_5_91") + "=" + MapColumn("P1900_5_91") + "+1 WHERE " +
                                        MapColumn("P1900_5_91") + ">=" + parentorder + " AND " + MapColumn("P1900_5_91") + " < " + curorder;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1900_5") + " SET " + MapColumn("P1900_5_91") + "=" + parentorder + " WHERE " + MapColumn("P1900_5_82") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_5_82", MapType("P1900_5_82")).Value = from;
                Command.ExecuteNonQuery();
            } else if (curorder == parentorder) {
                Command.CommandText = "UPDATE " + MapTable("O1900_5") + " SET " + MapColumn("P1900_5_91") + "=" + MapColumn("P1900_5_91") + "+1 WHERE " +
                                        MapColumn("P1900_5_91") + ">=" + parentorder;
                Command.ExecuteNonQuery();
            } else {
                // Moving down, e.g. from at 2 and to at 5: orders 3, 4 and 5 become 2, 3 and 4,
                // and from takes 5, so it lands just after to.
                Command.CommandText = "UPDATE " + MapTable("O1900_5") + " SET " + MapColumn("P1900_5_91") + "=" + MapColumn("P1900_5_91") + "-1 WHERE " +
                                        MapColumn("P1900_5_91") + "<=" + parentorder + " AND " + MapColumn("P1900_5_91") + " > " + curorder;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1900_5") + " SET " + MapColumn("P1900_5_91") + "=" + parentorder + " WHERE " + MapColumn("P1900_5_82") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_5_82", MapType("P1900_5_82")).Value = from;
                Command.ExecuteNonQuery();
            }
        }
    
        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort) {
            // The table leaves out P1900_5_87 and P1900_5_88 and takes its column types from
            // MapCSType. The SELECT below lists the same eight columns in the same order as the
            // reads.
            DataTable dataTable = new DataTable();
			dataTable.Columns.Add("P1900_5_81", MapCSType("P1900_5_81"));
			dataTable.Columns.Add("P1900_5_82", MapCSType("P1900_5_82"));
			dataTable.Columns.Add("P1900_5_83", MapCSType("P1900_5_83"));
			dataTable.Columns.Add("P1900_5_84", MapCSType("P1900_5_84"));
			dataTable.Columns.Add("P1900_5_85", MapCSType("P1900_5_85"));
			dataTable.Columns.Add("P1900_5_86", MapCSType("P1900_5_86"));
			dataTable.Columns.Add("P1900_5_89", MapCSType("P1900_5_89"));
			dataTable.Columns.Add("P1900_5_90", MapCSType("P1900_5_90"));

            Command.Parameters.Clear();
            StringBuilder filter = new StringBuilder();
            // Rows are always limited to those whose language list contains Lang. A caller's
            // condition is wrapped in parentheses and ANDed after that test.
            if (!string.IsNullOrEmpty(condition)) {
                Match m = null;
                filter.Append(" WHERE P1900_5_93 LIKE '%|" + Lang + "|%' AND ");
                filter.Append("(" + condition +")");

                // This rewrites the pseudo-field P1900_5_94 into a test on P1900_5_89, e.g.
                // "(P1900_5_94 = true)" becomes "(P1900_5_89>0)". The match is case-insensitive,
                // allows at most one space on each side of "=", and only the first occurrence is
                // rewritten.
                m = Regex.Match(filter.ToString(), @"(?<=(^|\s|\())P1900_5_94\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success) {
                    filter.Remove(m.Index,m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1") {
                        filter.Insert(m.Index,"P1900_5_89>0");
                    } else {
                        filter.Insert(m.Index, "P1900_5_89=0");
                    }
                }
                // P1900_5_95 is rewritten the same way into a test on P1900_5_90.
                m = Regex.Match(filter.ToString(), @"(?<=(^|\s|\())P1900_5_95\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success) {
                    filter.Remove(m.Index,m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1") {
                        filter.Insert(m.Index,"P1900_5_90>0");
                    } else {
                        filter.Insert(m.Index, "P1900_5_90=0");
                    }
                }

                this.ParseCondition(filter, "");
            } else {
                filter.Append(" WHERE " + MapColumn("P1900_5_93") + " LIKE '%|" + this.Lang + "|%'");
            }

            if (!string.IsNullOrEmpty(sort)) {
                sort = " ORDER BY " + this.ParseSort(sort, "");
            } else {
                 sort = " ORDER BY " + MapColumn("P1900_5_91") + " ASC";
            }

            StringBuilder sql = new StringBuilder("SELECT");

            // The query fetches the first page*pageSize rows and the loop skips the earlier pages.
            // For page 3 and pageSize 10, TOP 30 is sent, 20 rows are skipped and 10 are kept. If
            // page or pageSize is not positive, no TOP is sent.
            if (page > 0 && pageSize > 0) {
                sql.Append(" TOP " + (page * pageSize));
            }

            sql.Append(" " + MapColumn("P1900_5_81"));
			sql.Append("," + MapColumn("P1900_5_82"));
			sql.Append("," + MapColumn("P1900_5_83"));
			sql.Append("," + MapColumn("P1900_5_84", Lang));
			sql.Append("," + MapColumn("P1900_5_85"));
			sql.Append("," + MapColumn("P1900_5_86", Lang));
			sql.Append("," + MapColumn("P1900_5_89"));
			sql.Append("," + MapColumn("P1900_5_90"));
            sql.Append(" FROM " + MapTable("O1900_5"));
            sql.Append(filter + sort);
            Command.CommandText = sql.ToString();

            int index = 0;
            int idx2 = 0;
            int pageStart = (page -1)* pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read()) {
                // Skip the number of records present in the previous pages of recordset
                if (pageSize != -1) {
                    if (index < pageStart) {
                        ++index;
                        continue;
                    } else {
                        // Only for pageSize records
                        if (idx2 == pageSize) {
                            break;
                        }
                    }
                }

                // Create row for current record
                DataRow dataRow = dataTable.NewRow();
                
                int i = 0;
                dataRow["P1900_5_81"] = DataReader[i++];
				dataRow["P1900_5_82"] = DataReader[i++];
				// A DBNull parent becomes Guid.Empty here too, so List and Get report root rows
				// the same way.
				dataRow["P1900_5_83"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
				++i;
				dataRow["P1900_5_84"] = DataReader[i++];
				dataRow["P1900_5_85"] = DataReader[i++];
				dataRow["P1900_5_86"] = DataReader[i++];
				dataRow["P1900_5_89"] = DataReader[i++];
				dataRow["P1900_5_90"] = DataReader[i++];
                dataTable.Rows.Add(dataRow);
                ++idx2;

            }
            DataReader.Close();

            return dataTable;
    
        }
    
        /// <summary>
        /// 获得数据列表Count
        /// </summary>
        public int GetRecordCount(string condition) {
            // The filter is built exactly as in List, so the count matches the rows that List
            // pages over; any change to one filter must be copied to the other.
            Command.Parameters.Clear();
            StringBuilder filter = new StringBuilder();
            if (!string.IsNullOrEmpty(condition)) {
                Match m = null;
                filter.Append(" WHERE P1900_5_93 LIKE '%|" + Lang + "|%' AND ");
                filter.Append("(" + condition +")");

                m = Regex.Match(filter.ToString(), @"(?<=(^|\s|\())P1900_5_94\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success) {
                    filter.Remove(m.Index,m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1") {
                        filter.Insert(m.Index,"P1900_5_89>0");
                    } else {
                        filter.Insert(m.Index, "P1900_5_89=0");
                    }
                }
                m = Regex.Match(filter.ToString(), @"(?<=(^|\s|\())P1900_5_95\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success) {
                    filter.Remove(m.Index,m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1") {
                        filter.Insert(m.Index,"P1900_5_90>0");
                    } else {
                        filter.Insert(m.Index, "P1900_5_90=0");
                    }
                }

                this.ParseCondition(filter, "");
            } else {
                filter.Append(" WHERE " + MapColumn("P1900_5_93") + " LIKE '%|" + this.Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1900_5") + filter;
            return Convert.ToInt32(Command.ExecuteScalar());
    
        }

        /// <summary>
        /// The explicit IDalBase property forwards reads and writes to the CheckRight member this
        /// class gets from OleDbBase.
        /// </summary>
        bool IDalBase.CheckRight {
            get {
                return CheckRight;
            }
            set {
                CheckRight = value;
            }
        }
    }
}
