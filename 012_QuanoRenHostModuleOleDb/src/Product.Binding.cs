/*
 * Data access for the product-binding table O1900_7, whose rows pair a product with another
 * product (P1900_7_143 and P1900_7_144) and carry an amount and a sequence value. All methods
 * share the inherited Command, and each one clears its parameter list before adding its own. OleDb
 * binds '?' placeholders by position, so parameters are always added in the order their
 * placeholders appear in the SQL text. Set is an upsert built on Add and Modify. List and
 * GetRecordCount join each binding row to its bound product in O1900_8 and share the same
 * condition handling.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using QuanoRen.Base;

namespace QuanoRen.HostModule.OleDb
{
    public partial class Product
    {
        /// <summary>
        /// Nested in Product and built on OleDbBase, so Command, DataReader, Lang and the
        /// MapTable/MapColumn/MapType/MapCSType helpers are inherited state. Calls on one instance
        /// reuse the same command object.
        /// </summary>
        public class Binding: OleDbBase, QuanoRen.HostModule.Dal.Product.IBinding, IDalBase
        {
            #region 实现方法
            /// <summary>
            /// Returns the inner ID of the binding row whose GUID column equals the argument, or 0
            /// when no row matches.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_7_141", MapType("P1900_7_141")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1900_7_142") + " FROM " + MapTable("O1900_7") + " WHERE " + MapColumn("P1900_7_141") + "=?";
                // ExecuteScalar gives null when the query returns no row, which becomes 0 below. A
                // matching row is cast straight to int, so the column must come back as an Int32.
                object id = Command.ExecuteScalar();
                if (id == null)
                    return 0;
                else
                    return (int)id;
            }

            /// <summary>
            /// Reverse lookup of GetInnerIDFromGuid. It returns Guid.Empty when no row has this
            /// inner ID.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_7_142", MapType("P1900_7_142")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1900_7_141") + " FROM " + MapTable("O1900_7") + " WHERE " + MapColumn("P1900_7_142") + "=?";
                object guid = Command.ExecuteScalar();
                if (guid == null)
                    return Guid.Empty;
                else
                    return (Guid)guid;
            }

            /// <summary>
            /// Reads one binding row into a dictionary keyed by the unmapped column names, or
            /// returns null when no row matches. The id may be a Guid, which is matched against
            /// P1900_7_141, or any other value, which is matched against P1900_7_142.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                StringBuilder SQL = new StringBuilder("SELECT TOP 1");

                SQL.Append(" " + MapColumn("P1900_7_141")); //GUID
                SQL.Append("," + MapColumn("P1900_7_142")); //InnerID
                SQL.Append("," + MapColumn("P1900_7_143")); //ProductID
                SQL.Append("," + MapColumn("P1900_7_144")); //BindingID
                SQL.Append("," + MapColumn("P1900_7_145")); //BindingAmount
                SQL.Append("," + MapColumn("P1900_7_146")); //SEQ

                SQL.Append(" FROM " + MapTable("O1900_7"));
                // The runtime type picks the key column. A boxed Guid searches by GUID; an int, or
                // any other value, is bound to the inner-ID parameter.
                if (id is Guid)
                {
                    SQL.Append(" WHERE " + MapColumn("P1900_7_141") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1900_7_141", MapType("P1900_7_141")).Value = id;
                }
                else
                {
                    SQL.Append(" WHERE " + MapColumn("P1900_7_142") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1900_7_142", MapType("P1900_7_142")).Value = id;
                }
                Command.CommandText = SQL.ToString();

                DataReader = Command.ExecuteReader();
                // When no row matches, the reader is closed before returning, so the shared
                // DataReader is left free for the next call.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
                // Values are read by position, so this order must follow the column order of the
                // SELECT list above; adding a column means changing both places.
                int i = 0;
                item["P1900_7_141"] = DataReader[i++];
                item["P1900_7_142"] = DataReader[i++];
                item["P1900_7_143"] = DataReader[i++];
                item["P1900_7_144"] = DataReader[i++];
                item["P1900_7_145"] = DataReader[i++];
                item["P1900_7_146"] = DataReader[i++];

                DataReader.Close();

                return item;
            }

            /// <summary>
            /// Inserts one binding row. PrepareParameters fills the column list and the placeholder
            /// list from the dictionary and adds the parameters in the same order. The inner-ID
            /// column is written only if the caller supplies it.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();

                StringBuilder Columns = new StringBuilder();
                StringBuilder Placeholder = new StringBuilder();

                PrepareParameters(Columns, Placeholder, item);

                Command.CommandText = "INSERT INTO " + MapTable("O1900_7") + "(" + Columns + ") VALUES(" + Placeholder + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Updates the row with the given inner ID, setting only the columns present in
            /// changes.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_7_142", MapType("P1900_7_142")).Value = id;

                StringBuilder SQL = new StringBuilder("UPDATE " + MapTable("O1900_7") + " SET ");

                // Clearing here drops the id parameter added above. PrepareParameters then adds
                // one parameter for each SET placeholder first, and the id is added again last so
                // that it lines up with the trailing WHERE '?'.
                Command.Parameters.Clear();
                PrepareParameters(SQL, changes);

                Command.Parameters.Add("@P1900_7_142", MapType("P1900_7_142")).Value = id;
                Command.CommandText = SQL + " WHERE " + MapColumn("P1900_7_142") + "=?";

                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Upsert keyed on the (product, binding) pair. If a row already exists, only its
            /// amount is overwritten; otherwise a new row is inserted with a fresh GUID. The
            /// sequence column is left untouched in both branches.
            /// </summary>
            public void Set(Guid productID, Guid bindingID, int amount)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_7_143", MapType("P1900_7_143")).Value = productID;
                Command.Parameters.Add("@P1900_7_144", MapType("P1900_7_144")).Value = bindingID;
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1900_7_142") + " FROM " + MapTable("O1900_7") + " WHERE " + MapColumn("P1900_7_143") + "=? AND " + MapColumn("P1900_7_144") + "=?";
                object Index = Command.ExecuteScalar();

                // The SELECT returns the inner ID of the first matching row. A null result means
                // the pair has no row yet, which leads to the insert branch. A value found here
                // goes to Modify through an int cast.
                if (Index == null)
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["P1900_7_141"] = Guid.NewGuid();
                    item["P1900_7_143"] = productID;
                    item["P1900_7_144"] = bindingID;
                    item["P1900_7_145"] = amount;
                    Add(item);
                }
                else
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["P1900_7_145"] = amount;
                    Modify((int)Index, item);
                }
            }

            /// <summary>
            /// Removes one binding row by inner ID. Setting CommandText before the parameters is
            /// fine here, because the command only runs at ExecuteNonQuery.
            /// </summary>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1900_7") + " WHERE " + MapColumn("P1900_7_142") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_7_142", MapType("P1900_7_142")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Removes every row for the pair, including duplicates if more than one exists.
            /// </summary>
            public void Delete(Guid productID, Guid bindingID)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_7_143", MapType("P1900_7_143")).Value = productID;
                Command.Parameters.Add("@P1900_7_144", MapType("P1900_7_144")).Value = bindingID;
                Command.CommandText = "DELETE FROM " + MapTable("O1900_7") + " WHERE " + MapColumn("P1900_7_143") + "=? AND " + MapColumn("P1900_7_144") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Returns one page of bindings joined to their bound product, as a DataTable with
            /// P1900_7_* column names. Several of those columns hold product fields from O1900_8
            /// rather than binding fields. Any page or pageSize that is 0 or less turns off the TOP
            /// clause; a pageSize of -1 also turns off the row skipping, so every matching row is
            /// returned.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("P1900_7_142", MapCSType("P1900_7_142"));
                dt.Columns.Add("P1900_7_143", MapCSType("P1900_7_143"));
                dt.Columns.Add("P1900_7_144", MapCSType("P1900_7_144"));
                dt.Columns.Add("P1900_7_147", MapCSType("P1900_7_147"));
                dt.Columns.Add("P1900_7_154", MapCSType("P1900_7_154"));
                dt.Columns.Add("P1900_7_148", MapCSType("P1900_7_148"));
                dt.Columns.Add("P1900_7_149", MapCSType("P1900_7_149"));
                dt.Columns.Add("P1900_7_150", MapCSType("P1900_7_150"));
                dt.Columns.Add("P1900_7_151", MapCSType("P1900_7_151"));
                dt.Columns.Add("P1900_7_152", MapCSType("P1900_7_152"));
                dt.Columns.Add("P1900_7_153", MapCSType("P1900_7_153"));
                dt.Columns.Add("P1900_7_155", MapCSType("P1900_7_155"));
                dt.Columns.Add("P1900_7_156", MapCSType("P1900_7_156"));
                dt.Columns.Add("P1900_7_157", MapCSType("P1900_7_157"));
                dt.Columns.Add("P1900_7_158", MapCSType("P1900_7_158"));
                dt.Columns.Add("P1900_7_159", MapCSType("P1900_7_159"));
                dt.Columns.Add("P1900_7_160", MapCSType("P1900_7_160"));
                dt.Columns.Add("P1900_7_161", MapCSType("P1900_7_161"));
                dt.Columns.Add("P1900_7_162", MapCSType("P1900_7_162"));
                dt.Columns.Add("P1900_7_145", MapCSType("P1900_7_145"));
                dt.Columns.Add("P1900_7_146", MapCSType("P1900_7_146"));

                Command.Parameters.Clear();

                // The bound product (alias p) is matched on its GUID column against the binding
                // column P1900_7_144, and the binding table is aliased b. Because this is an inner
                // join, bindings whose product row no longer exists are left out.
                string joins = " INNER JOIN " + MapTable("O1900_8") + " AS p ON p." + MapColumn("P1900_8_96") + "=b." + MapColumn("P1900_7_144");

                StringBuilder where = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    Match match = null;
                    where.Append(" WHERE " + condition);
                    ParseCondition(where, "b");

                    //价格
                    match = Regex.Match(where.ToString(), @"(?<!\w)P1900_7_151(?<a>(\s?=\s?)|(\s+LIKE\s+))('|"")(?<v>.*)\3", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    // After ParseCondition has rewritten the clause, a P1900_7_151 comparison (=
                    // or LIKE, with a single- or double-quoted value) is replaced by the same
                    // comparison on the product column P1900_8_104. The backreference \3 requires
                    // the closing quote to match the opening one. Because .* is greedy, the
                    // captured value runs to the last such quote in the clause.
                    if (match.Success)
                    {
                        where.Remove(match.Index, match.Length);
                        where.Insert(match.Index, " p." + MapColumn("P1900_8_104") + match.Groups["a"].Value + "'" + match.Groups["v"].Value + "' ");
                    }
                }

                // With no caller sort, rows come back in ascending binding inner-ID order.
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "b");
                else
                    sort = " ORDER BY b." + MapColumn("P1900_7_142") + " ASC";

                StringBuilder SQL = new StringBuilder("SELECT");
                // TOP fetches every row up to the end of the requested page, and earlier pages are
                // skipped in the loop below. For example, page 3 with pageSize 10 gives TOP 30.
                if (page > 0 && pageSize > 0)
                    SQL.Append(" TOP " + (page * pageSize));

                SQL.Append(" b." + MapColumn("P1900_7_142")); //InnerID
                SQL.Append(",b." + MapColumn("P1900_7_143")); //ProductID
                SQL.Append(",p." + MapColumn("P1900_8_96")); //GUID
                SQL.Append(",p." + MapColumn("P1900_8_97")); //InnerID
                SQL.Append(",p." + MapColumn("P1900_8_98")); //代码
                SQL.Append(",p." + MapColumn("P1900_8_99", Lang)); //名称
                SQL.Append(",p." + MapColumn("P1900_8_103")); //头图
                SQL.Append(",p." + MapColumn("P1900_8_137", Lang)); //品牌名（冗余）
                SQL.Append(",p." + MapColumn("P1900_8_104")); //价格
                SQL.Append(",p." + MapColumn("P1900_8_105")); //销售价格
                SQL.Append(",p." + MapColumn("P1900_8_106")); //品牌
                SQL.Append(",p." + MapColumn("P1900_8_124")); //促销方式
                SQL.Append(",p." + MapColumn("P1900_8_125")); //随机赠品
                SQL.Append(",p." + MapColumn("P1900_8_107")); //尺寸
                SQL.Append(",p." + MapColumn("P1900_8_108")); //毛重
                SQL.Append(",p." + MapColumn("P1900_8_109")); //SKU
                SQL.Append(",p." + MapColumn("P1900_8_110")); //ISBN
                SQL.Append(",p." + MapColumn("P1900_8_111")); //ASIN
                SQL.Append(",p." + MapColumn("P1900_8_112")); //单页
                SQL.Append(",b." + MapColumn("P1900_7_145")); //BindingAmount
                SQL.Append(",b." + MapColumn("P1900_7_146")); //SEQ

                SQL.Append(" FROM " + MapTable("O1900_7") + " AS b");
                SQL.Append(joins + where + sort);
                Command.CommandText = SQL.ToString();

                int i = 0;
                int j = 0;
                // Number of leading rows to discard. Page 3 with pageSize 10 gives (3-1)*10 = 20
                // skipped rows, and the loop then stops after 10 more. Page 0 makes this value
                // negative, so nothing is skipped.
                int over = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    // When pageSize is 0, j equals pageSize on the first kept row, so the table
                    // comes back empty.
                    if (pageSize != -1)
                    {
                        if (i < over)
                        {
                            i++;
                            continue;
                        }
                        else if (j == pageSize)
                            break;
                    }
                    DataRow item = dt.NewRow();
                    int f = 0;
                    item["P1900_7_142"] = DataReader[f++];
                    item["P1900_7_143"] = DataReader[f++];
                    // The product's GUID (p.P1900_8_96) goes into the column named P1900_7_144.
                    // From here to P1900_7_162, the table columns are filled from the p.* select
                    // columns in order.
                    item["P1900_7_144"] = DataReader[f++];
                    item["P1900_7_147"] = DataReader[f++];
                    item["P1900_7_154"] = DataReader[f++];
                    item["P1900_7_148"] = DataReader[f++];
                    item["P1900_7_149"] = DataReader[f++];
                    item["P1900_7_150"] = DataReader[f++];
                    item["P1900_7_151"] = DataReader[f++];
                    item["P1900_7_152"] = DataReader[f++];
                    // A null in these three product columns becomes Guid.Empty rather than DBNull.
                    item["P1900_7_153"] = (DataReader[f] == DBNull.Value) ? Guid.Empty : DataReader[f];
                    f++;
                    item["P1900_7_155"] = (DataReader[f] == DBNull.Value) ? Guid.Empty : DataReader[f];
                    f++;
                    item["P1900_7_156"] = (DataReader[f] == DBNull.Value) ? Guid.Empty : DataReader[f];
                    f++;
                    item["P1900_7_157"] = DataReader[f++];
                    item["P1900_7_158"] = DataReader[f++];
                    item["P1900_7_159"] = DataReader[f++];
                    item["P1900_7_160"] = DataReader[f++];
                    item["P1900_7_161"] = DataReader[f++];
                    item["P1900_7_162"] = DataReader[f++];
                    item["P1900_7_145"] = DataReader[f++];
                    item["P1900_7_146"] = DataReader[f++];
                    dt.Rows.Add(item);
                    j++;
                }
                DataReader.Close();

                return dt;
            }

            /// <summary>
            /// Counts the rows that List would page over, using the same join and ParseCondition
            /// call. The P1900_7_151 rewrite done in List is not applied here.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();

                string joins = " INNER JOIN " + MapTable("O1900_8") + " AS p ON p." + MapColumn("P1900_8_96") + "=b." + MapColumn("P1900_7_144");
                StringBuilder where = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE " + condition);
                    ParseCondition(where, "b");
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1900_7") + " AS b" + joins + where;

                return Convert.ToInt32(Command.ExecuteScalar());
            }

            #endregion

            /// <summary>
            /// Explicit interface implementation that passes the flag through to the inherited
            /// CheckRight, so IDalBase callers and the base class read and write the same value.
            /// </summary>
            bool IDalBase.CheckRight
            {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }
        }
    }
}
