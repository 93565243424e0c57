/*
 * Data access for the product table O1900_8: single-row reads and writes, filtered and paged
 * listing, reordering of two weight columns, counters, and bulk text replacement. All methods run
 * through the one inherited Command and DataReader. Each method clears and rebuilds the parameter
 * list, and parameters are added in the same order as the '?' placeholders, because OleDb binds
 * them by position. Language-specific columns are mapped through MapColumn with Lang. Column
 * P1900_8_121 stores the languages a product has been saved in as a pipe-delimited list such as
 * "|en|zh|". Add and Modify maintain that list, and List and GetRecordCount filter on it. Deleting
 * a product also removes its rows from the binding table O1900_7.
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
    public partial class Product: OleDbBase, QuanoRen.HostModule.Dal.IProduct, IDalBase
    {
        #region 实现方法

        /// <summary>
        /// Returns the product inner ID for a GUID, or 0 when no row matches. A matching value is
        /// cast directly to int.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_8_96", MapType("P1900_8_96")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1900_8_97") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_96") + "=?";
            object id = Command.ExecuteScalar();
            if (id == null)
                return 0;
            else
                return (int)id;
        }

        /// <summary>
        /// Returns the product GUID for an inner ID, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_8_96") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_97") + "=?";
            object guid = Command.ExecuteScalar();
            if (guid == null)
                return Guid.Empty;
            else
                return (Guid)guid;
        }

        /// <summary>
        /// Loads one product into a dictionary keyed by the unmapped column names, or returns null
        /// when nothing matches. Language-mapped columns are read for the current Lang, but they
        /// are stored under the plain key.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            StringBuilder SQL = new StringBuilder("SELECT TOP 1");

            SQL.Append(" " + MapColumn("P1900_8_96")); //GUID
            SQL.Append("," + MapColumn("P1900_8_97")); //InnerID
            SQL.Append("," + MapColumn("P1900_8_98")); //代码
            SQL.Append("," + MapColumn("P1900_8_99", Lang)); //名称
            SQL.Append("," + MapColumn("P1900_8_100")); //分类
            SQL.Append("," + MapColumn("P1900_8_138")); //分类名（冗余）
            SQL.Append("," + MapColumn("P1900_8_139", Lang)); //分类名（冗余）
            SQL.Append("," + MapColumn("P1900_8_101", Lang)); //描述
            SQL.Append("," + MapColumn("P1900_8_102")); //主图
            SQL.Append("," + MapColumn("P1900_8_103")); //头图
            SQL.Append("," + MapColumn("P1900_8_104")); //价格
            SQL.Append("," + MapColumn("P1900_8_105")); //销售价格
            SQL.Append("," + MapColumn("P1900_8_106")); //品牌
            SQL.Append("," + MapColumn("P1900_8_137", Lang)); //品牌名（冗余）
            SQL.Append("," + MapColumn("P1900_8_107")); //尺寸
            SQL.Append("," + MapColumn("P1900_8_108")); //毛重
            SQL.Append("," + MapColumn("P1900_8_109")); //SKU
            SQL.Append("," + MapColumn("P1900_8_110")); //ISBN
            SQL.Append("," + MapColumn("P1900_8_111")); //ASIN
            SQL.Append("," + MapColumn("P1900_8_112")); //单页
            SQL.Append("," + MapColumn("P1900_8_113")); //虚拟
            SQL.Append("," + MapColumn("P1900_8_114")); //库存
            SQL.Append("," + MapColumn("P1900_8_124")); //促销方式
            SQL.Append("," + MapColumn("P1900_8_125")); //随机赠品
            SQL.Append("," + MapColumn("P1900_8_115", Lang)); //标签
            SQL.Append("," + MapColumn("P1900_8_116", Lang)); //简介
            SQL.Append("," + MapColumn("P1900_8_117")); //推荐权重
            SQL.Append("," + MapColumn("P1900_8_118")); //置顶权重
            SQL.Append("," + MapColumn("P1900_8_119")); //点击次数
            SQL.Append("," + MapColumn("P1900_8_126")); //介绍顶
            SQL.Append("," + MapColumn("P1900_8_127")); //介绍踩
            SQL.Append("," + MapColumn("P1900_8_120")); //正文
            SQL.Append("," + MapColumn("P1900_8_132")); //相关商品
            SQL.Append("," + MapColumn("P1900_8_135")); //搭配购
            SQL.Append("," + MapColumn("P1900_8_128")); //评论数
            SQL.Append("," + MapColumn("P1900_8_129")); //上次评论
            SQL.Append("," + MapColumn("P1900_8_133")); //评论顶
            SQL.Append("," + MapColumn("P1900_8_130")); //评论踩
            SQL.Append("," + MapColumn("P1900_8_131")); //最佳评论
            SQL.Append("," + MapColumn("P1900_8_134")); //材料

            SQL.Append(" FROM " + MapTable("O1900_8"));
            // A boxed Guid is matched against the GUID column P1900_8_96; any other value is
            // matched against the inner-ID column P1900_8_97.
            if (id is Guid)
            {
                SQL.Append(" WHERE " + MapColumn("P1900_8_96") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_8_96", MapType("P1900_8_96")).Value = id;
            }
            else
            {
                SQL.Append(" WHERE " + MapColumn("P1900_8_97") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97")).Value = id;
            }
            Command.CommandText = SQL.ToString();

            DataReader = Command.ExecuteReader();
            // Closing the reader before the early return keeps the shared DataReader free for
            // later commands on the same connection.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            // Values are read strictly by position, so each assignment below must stay in the same
            // order as the SELECT list.
            DataReader.Read();
            int i = 0;
            item["P1900_8_96"] = DataReader[i++];
            item["P1900_8_97"] = DataReader[i++];
            item["P1900_8_98"] = DataReader[i++];
            item["P1900_8_99"] = DataReader[i++];
            // For the nullable reference columns P1900_8_100, 106, 124, 125, 129 and 131, a
            // database null becomes Guid.Empty.
            item["P1900_8_100"] = (DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i];
            i++;
            item["P1900_8_138"] = DataReader[i++];
            item["P1900_8_139"] = DataReader[i++];
            item["P1900_8_101"] = DataReader[i++];
            item["P1900_8_102"] = DataReader[i++];
            item["P1900_8_103"] = DataReader[i++];
            item["P1900_8_104"] = DataReader[i++];
            item["P1900_8_105"] = DataReader[i++];
            item["P1900_8_106"] = (DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i];
            i++;
            item["P1900_8_137"] = DataReader[i++];
            item["P1900_8_107"] = DataReader[i++];
            item["P1900_8_108"] = DataReader[i++];
            item["P1900_8_109"] = DataReader[i++];
            item["P1900_8_110"] = DataReader[i++];
            item["P1900_8_111"] = DataReader[i++];
            item["P1900_8_112"] = DataReader[i++];
            item["P1900_8_113"] = DataReader[i++];
            item["P1900_8_114"] = DataReader[i++];
            item["P1900_8_124"] = (DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i];
            i++;
            item["P1900_8_125"] = (DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i];
            i++;
            item["P1900_8_115"] = DataReader[i++];
            item["P1900_8_116"] = DataReader[i++];
            item["P1900_8_117"] = DataReader[i++];
            item["P1900_8_118"] = DataReader[i++];
            item["P1900_8_119"] = DataReader[i++];
            item["P1900_8_126"] = DataReader[i++];
            item["P1900_8_127"] = DataReader[i++];
            item["P1900_8_120"] = DataReader[i++];
            item["P1900_8_132"] = DataReader[i++];
            item["P1900_8_135"] = DataReader[i++];
            item["P1900_8_128"] = DataReader[i++];
            item["P1900_8_129"] = (DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i];
            i++;
            item["P1900_8_133"] = DataReader[i++];
            item["P1900_8_130"] = DataReader[i++];
            item["P1900_8_131"] = (DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i];
            i++;
            item["P1900_8_134"] = DataReader[i++];

            DataReader.Close();

            return item;
        }

        /// <summary>
        /// Inserts a product and changes the caller's dictionary in place. It adds the language
        /// list, and it turns the flags P1900_8_122 and P1900_8_123 into weight values before they
        /// are removed from the dictionary.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            // The new row starts with only the current language, for example "|en|".
            // Dictionary.Add throws if the caller already supplied this key.
            item.Add("P1900_8_121", "|" + Lang + "|"); //可用语言

            //如果添加在最前面
            if (item.ContainsKey("P1900_8_122"))
            {
                // A true flag places the product ahead of all others by giving it MAX(weight)+1; a
                // false flag stores 0. If the current maximum is 7, the new row gets 8.
                if (Convert.ToBoolean(item["P1900_8_122"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1900_8_117") + ") + 1 FROM " + MapTable("O1900_8");
                    object hits = Command.ExecuteScalar();
                    // MAX over an empty table, or over a column that is all null, returns NULL,
                    // which comes back as DBNull, so the first weighted product gets 1.
                    if (hits == DBNull.Value)
                        item["P1900_8_117"] = 1;
                    else
                        item["P1900_8_117"] = hits;
                }
                else
                {
                    item["P1900_8_117"] = 0;
                }
                // The flag is not a table column, so it is removed before PrepareParameters turns
                // every remaining key into an insert column.
                item.Remove("P1900_8_122");
            }

            //如果添加在最前面
            if (item.ContainsKey("P1900_8_123"))
            {
                if (Convert.ToBoolean(item["P1900_8_123"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1900_8_118") + ") + 1 FROM " + MapTable("O1900_8");
                    object hits = Command.ExecuteScalar();
                    if (hits == DBNull.Value)
                        item["P1900_8_118"] = 1;
                    else
                        item["P1900_8_118"] = hits;
                }
                else
                {
                    item["P1900_8_118"] = 0;
                }
                item.Remove("P1900_8_123");
            }

            StringBuilder Columns = new StringBuilder();
            StringBuilder Placeholder = new StringBuilder();

            // The parameter list was cleared at the start, and the MAX queries do not add
            // parameters, so PrepareParameters starts from an empty list.
            PrepareParameters(Columns, Placeholder, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1900_8") + "(" + Columns + ") VALUES(" + Placeholder + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the product with the given inner ID. It first adds the current language to the
        /// row's language list if it is missing, and it turns the flags P1900_8_122 and P1900_8_123
        /// into weights, as Add does. The caller's changes dictionary is modified in place.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97")).Value = id;

            // The lookup uses the id parameter added just above. Convert.ToString turns a missing
            // row's null into an empty string.
            Command.CommandText = "SELECT " + MapColumn("P1900_8_121") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_97") + "=?";
            string LangArray = Convert.ToString(Command.ExecuteScalar());
            // The current language is appended only when its delimited form is absent. For
            // example, "|en|" with Lang "zh" becomes "|en|zh|". changes.Add throws if the caller
            // already included P1900_8_121.
            if (!LangArray.Contains("|" + Lang + "|"))
                changes.Add("P1900_8_121", LangArray + Lang + "|"); //添加当前语言到可用语言数组

            //如果添加在最前面
            if (changes.ContainsKey("P1900_8_122"))
            {
                // Same rule as in Add: a true flag gives MAX(weight)+1, or 1 on an empty table,
                // and a false flag gives 0. The row's current weight is included in MAX, so an
                // already-top row is moved up by one more.
                if (Convert.ToBoolean(changes["P1900_8_122"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1900_8_117") + ") + 1 FROM " + MapTable("O1900_8");
                    object hits = Command.ExecuteScalar();
                    if (hits == DBNull.Value)
                        changes["P1900_8_117"] = 1;
                    else
                        changes["P1900_8_117"] = hits;
                }
                else
                {
                    changes["P1900_8_117"] = 0;
                }
                changes.Remove("P1900_8_122");
            }

            //如果添加在最前面
            if (changes.ContainsKey("P1900_8_123"))
            {
                if (Convert.ToBoolean(changes["P1900_8_123"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1900_8_118") + ") + 1 FROM " + MapTable("O1900_8");
                    object hits = Command.ExecuteScalar();
                    if (hits == DBNull.Value)
                        changes["P1900_8_118"] = 1;
                    else
                        changes["P1900_8_118"] = hits;
                }
                else
                {
                    changes["P1900_8_118"] = 0;
                }
                changes.Remove("P1900_8_123");
            }

            StringBuilder SQL = new StringBuilder("UPDATE " + MapTable("O1900_8") + " SET ");

            // The id parameter from the language lookup is dropped here. The SET parameters are
            // added first, and the id is added last to match the WHERE '?'.
            Command.Parameters.Clear();
            PrepareParameters(SQL, changes);

            Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97")).Value = id;
            Command.CommandText = SQL + " WHERE " + MapColumn("P1900_8_97") + "=?";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes a product together with every binding row that refers to it, either as the
        /// product or as the bound item. The product's GUID is looked up first, because the binding
        /// table refers to products by GUID.
        /// </summary>
        public void Delete(int id)
        {
            Guid guid = GetGuidFromInnerID(id);

            // Both '?' placeholders need a value, so the same GUID is added twice. Because OleDb
            // binds by position, the repeated parameter name does not matter.
            Command.CommandText = "DELETE FROM " + MapTable("O1900_7") + " WHERE " + MapColumn("P1900_7_143") + "=? OR " + MapColumn("P1900_7_144") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_8_96", MapType("P1900_8_96")).Value = guid;
            Command.Parameters.Add("@P1900_8_96", MapType("P1900_8_96")).Value = guid;
            Command.ExecuteNonQuery();

            // The product row itself is deleted last, by inner ID.
            Command.CommandText = "DELETE FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_97") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves a product to the recommend weight (P1900_8_117) that the product `to` currently
        /// holds, and shifts the rows in between by one so the order is kept. Both arguments are
        /// inner IDs, and nothing happens when they are equal.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (from == to)
                return;

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97"));

            Command.CommandText = "SELECT " + MapColumn("P1900_8_117") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_97") + "=?";
            // A single parameter is reused. `to` is read first and `from` second, so the parameter
            // still holds `from` when the final UPDATE moves the product.
            Command.Parameters["@P1900_8_97"].Value = to;
            int Index_To = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1900_8_117") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_97") + "=?";
            Command.Parameters["@P1900_8_97"].Value = from;
            // Convert.ToInt32 turns a missing row's null into 0.
            int Index_From = Convert.ToInt32(Command.ExecuteScalar());

            // Moving up the order (to a smaller weight): with from at 5 and to at 2, the weights 2
            // to 4 become 3 to 5, and the product then takes 2.
            if (Index_From > Index_To)
            {
                // TargetIndex 到 Index-1 的后移
                Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_117") + "=" + MapColumn("P1900_8_117") + "+1 WHERE " + MapColumn("P1900_8_117") + ">=" + Index_To + " AND " + MapColumn("P1900_8_117") + " < " + Index_From;
                Command.ExecuteNonQuery();

                // 将当前项目调整至 TargetIndex
                Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_117") + "=" + Index_To + " WHERE " + MapColumn("P1900_8_97") + "=?";
                // The '?' here is bound to `from`, which is the value still left in the reused
                // parameter.
                Command.ExecuteNonQuery();
            }
            else if (Index_From == Index_To)
            {
                // TargetIndex 以上的后移
                Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_117") + "=" + MapColumn("P1900_8_117") + "+1 WHERE " + MapColumn("P1900_8_117") + ">" + Index_To;
                // When both products share one weight, every weight above it is raised by one, and
                // the moved product is then placed one above the target, at Index_To+1.
                Command.ExecuteNonQuery();

                // 将当前项目调整至 TargetIndex+1
                Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_117") + "=" + (Index_To + 1) + " WHERE " + MapColumn("P1900_8_97") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                // Index+1 到 TargetIndex 的前移
                Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_117") + "=" + MapColumn("P1900_8_117") + "-1 WHERE " + MapColumn("P1900_8_117") + "<=" + Index_To + " AND " + MapColumn("P1900_8_117") + " > " + Index_From;
                // Moving down the order (to a larger weight): with from at 2 and to at 5, the
                // weights 3 to 5 become 2 to 4, and the product then takes 5.
                Command.ExecuteNonQuery();

                // 将当前项目调整至 TargetIndex
                Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_117") + "=" + Index_To + " WHERE " + MapColumn("P1900_8_97") + "=?";
                Command.ExecuteNonQuery(); 
            }
        }

        /// <summary>
        /// Same three-case reordering as MoveRecommend, applied to the P1900_8_118 weight column
        /// instead.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (from == to)
                return;

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97"));

            Command.CommandText = "SELECT " + MapColumn("P1900_8_118") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_97") + "=?";
            Command.Parameters["@P1900_8_97"].Value = to;
            // As in MoveRecommend, `from` is read last, so the shared parameter holds it for the
            // final UPDATE.
            int Index_To = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1900_8_118") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_97") + "=?";
            Command.Parameters["@P1900_8_97"].Value = from;
            int Index_From = Convert.ToInt32(Command.ExecuteScalar());

            // Greater-than, equal and less-than branches follow the same shift-then-place steps as
            // MoveRecommend, with the same numbers.
            if (Index_From > Index_To)
            {
                // TargetIndex 到 Index-1 的后移
                Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_118") + "=" + MapColumn("P1900_8_118") + "+1 WHERE " + MapColumn("P1900_8_118") + ">=" + Index_To + " AND " + MapColumn("P1900_8_118") + " < " + Index_From;
                Command.ExecuteNonQuery();

                // 将当前项目调整至 TargetIndex
                Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_118") + "=" + Index_To + " WHERE " + MapColumn("P1900_8_97") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (Index_From == Index_To)
            {
                // TargetIndex 以上的后移
                Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_118") + "=" + MapColumn("P1900_8_118") + "+1 WHERE " + MapColumn("P1900_8_118") + ">" + Index_To;
                Command.ExecuteNonQuery();

                // 将当前项目调整至 TargetIndex+1
                Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_118") + "=" + (Index_To + 1) + " WHERE " + MapColumn("P1900_8_97") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                // Index+1 到 TargetIndex 的前移
                Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_118") + "=" + MapColumn("P1900_8_118") + "-1 WHERE " + MapColumn("P1900_8_118") + "<=" + Index_To + " AND " + MapColumn("P1900_8_118") + " > " + Index_From;
                Command.ExecuteNonQuery();

                // 将当前项目调整至 TargetIndex
                Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_118") + "=" + Index_To + " WHERE " + MapColumn("P1900_8_97") + "=?";
                Command.ExecuteNonQuery(); 
            }
        }

        /// <summary>
        /// Returns one page of products in the current language as a DataTable with unmapped column
        /// names. Paging follows the same TOP-then-skip scheme as Binding.List, and a pageSize of
        /// -1 returns every row. The condition may use three pseudo-columns that are rewritten
        /// before the query is run: P1900_8_122, P1900_8_123 and P1900_8_136.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1900_8_96", MapCSType("P1900_8_96"));
            dt.Columns.Add("P1900_8_97", MapCSType("P1900_8_97"));
            dt.Columns.Add("P1900_8_98", MapCSType("P1900_8_98"));
            dt.Columns.Add("P1900_8_99", MapCSType("P1900_8_99"));
            dt.Columns.Add("P1900_8_100", MapCSType("P1900_8_100"));
            dt.Columns.Add("P1900_8_138", MapCSType("P1900_8_138"));
            dt.Columns.Add("P1900_8_139", MapCSType("P1900_8_139"));
            dt.Columns.Add("P1900_8_101", MapCSType("P1900_8_101"));
            dt.Columns.Add("P1900_8_102", MapCSType("P1900_8_102"));
            dt.Columns.Add("P1900_8_103", MapCSType("P1900_8_103"));
            dt.Columns.Add("P1900_8_104", MapCSType("P1900_8_104"));
            dt.Columns.Add("P1900_8_105", MapCSType("P1900_8_105"));
            dt.Columns.Add("P1900_8_106", MapCSType("P1900_8_106"));
            dt.Columns.Add("P1900_8_137", MapCSType("P1900_8_137"));
            dt.Columns.Add("P1900_8_107", MapCSType("P1900_8_107"));
            dt.Columns.Add("P1900_8_108", MapCSType("P1900_8_108"));
            dt.Columns.Add("P1900_8_109", MapCSType("P1900_8_109"));
            dt.Columns.Add("P1900_8_110", MapCSType("P1900_8_110"));
            dt.Columns.Add("P1900_8_111", MapCSType("P1900_8_111"));
            dt.Columns.Add("P1900_8_112", MapCSType("P1900_8_112"));
            dt.Columns.Add("P1900_8_113", MapCSType("P1900_8_113"));
            dt.Columns.Add("P1900_8_114", MapCSType("P1900_8_114"));
            dt.Columns.Add("P1900_8_124", MapCSType("P1900_8_124"));
            dt.Columns.Add("P1900_8_125", MapCSType("P1900_8_125"));
            dt.Columns.Add("P1900_8_115", MapCSType("P1900_8_115"));
            dt.Columns.Add("P1900_8_116", MapCSType("P1900_8_116"));
            dt.Columns.Add("P1900_8_117", MapCSType("P1900_8_117"));
            dt.Columns.Add("P1900_8_118", MapCSType("P1900_8_118"));
            dt.Columns.Add("P1900_8_119", MapCSType("P1900_8_119"));
            dt.Columns.Add("P1900_8_126", MapCSType("P1900_8_126"));
            dt.Columns.Add("P1900_8_127", MapCSType("P1900_8_127"));
            dt.Columns.Add("P1900_8_120", MapCSType("P1900_8_120"));
            dt.Columns.Add("P1900_8_132", MapCSType("P1900_8_132"));
            dt.Columns.Add("P1900_8_135", MapCSType("P1900_8_135"));
            dt.Columns.Add("P1900_8_128", MapCSType("P1900_8_128"));
            dt.Columns.Add("P1900_8_129", MapCSType("P1900_8_129"));
            dt.Columns.Add("P1900_8_133", MapCSType("P1900_8_133"));
            dt.Columns.Add("P1900_8_130", MapCSType("P1900_8_130"));
            dt.Columns.Add("P1900_8_131", MapCSType("P1900_8_131"));
            dt.Columns.Add("P1900_8_134", MapCSType("P1900_8_134"));

            // The parameter list starts empty. The category lookup below puts its GUID into the
            // SQL text rather than adding a parameter.
            Command.Parameters.Clear();

            // tables and joins stay empty unless a category filter is found. The category branch
            // fills them so that the FROM clause becomes "(O1900_8 AS p INNER JOIN O1900_5 AS pc
            // ON ...)".
            string tables = string.Empty;
            string joins = string.Empty;
            StringBuilder where = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The caller's condition is wrapped in parentheses and joined with AND to the
                // language filter. The language list must contain "|Lang|" for a product to be
                // listed.
                Match match = null;
                where.Append(" WHERE P1900_8_121 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");

                //是否推荐
                match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1900_8_122\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // A pseudo-flag test such as "P1900_8_122=true" or "P1900_8_122 = 0" is matched
                // only as a whole token, preceded by the start of the clause, a space or '(' and
                // followed by a space, ')' or the end.
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);
                    // A true or 1 value becomes "P1900_8_117>0", any weighted product; a false or
                    // 0 value becomes "P1900_8_117=0". This rewrite happens before ParseCondition,
                    // so the inserted text also passes through it.
                    if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
                        where.Insert(match.Index, "P1900_8_117>0");
                    else
                        where.Insert(match.Index, "P1900_8_117=0");
                }

                //是否置顶
                match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1900_8_123\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // The same rewrite is applied to P1900_8_123, turning it into a test on
                // P1900_8_118.
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);
                    if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
                        where.Insert(match.Index, "P1900_8_118>0");
                    else
                        where.Insert(match.Index, "P1900_8_118=0");
                }

                // ParseCondition runs on the clause after the flag rewrites and before the
                // category rewrite. The category text inserted below is therefore not passed
                // through it.
                ParseCondition(where, "p");

                //分类
                match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1900_8_136\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // A "P1900_8_136=<id>" test, where id is either a decimal inner ID or a GUID that
                // may be braced, quoted or written without hyphens, is replaced by a match on the
                // category or any of its descendants.
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);

                    object CategoryID = null;

                    // A numeric category ID is used as it was written, with no lookup.
                    if (match.Groups["InnerID"].Success)
                        CategoryID = match.Groups["InnerID"].Value;
                    else
                    {
                        string guid = match.Groups["Guid"].Value;
                        // A bare GUID is wrapped in braces before it is placed in the SQL. A GUID
                        // that already starts with a brace or a quote is used as written.
                        if (!guid.StartsWith("{") && !guid.StartsWith("'"))
                            guid = "{" + guid + "}";

                        // Resolves the category GUID to its P1900_5_82 value. If nothing matches,
                        // CategoryID stays null and is placed in the clause as an empty string.
                        Command.CommandText = "SELECT " + MapColumn("P1900_5_82") + " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_81") + "=" + guid;
                        CategoryID = Command.ExecuteScalar();
                    }

                    // The opening parenthesis goes before the product table and the closing one
                    // ends the join text, so together they bracket the single join.
                    tables += "(";
                    // The category filter matches pc.P1900_5_82 equal to the ID, or a P1900_5_92
                    // value that ends with ".ID" or contains ".ID.". With ID 12, "1.4.12" and
                    // "1.12.30" both match, but "1.120" does not.
                    joins = joins + " INNER JOIN " + MapTable("O1900_5") + " AS pc ON pc." + MapColumn("P1900_5_81") + "=p." + MapColumn("P1900_8_100") + ")";
                    where.Insert(match.Index, "(" +
                        "pc." + MapColumn("P1900_5_82") + "=" + CategoryID +
                        " OR " +
                        "pc." + MapColumn("P1900_5_92") + " LIKE '%." + CategoryID + "'" +
                        " OR " +
                        "pc." + MapColumn("P1900_5_92") + " LIKE '%." + CategoryID + ".%'" +
                        ")"
                        );
                }
            }
            else
                where.Append(" WHERE p." + MapColumn("P1900_8_121") + " LIKE '%|" + Lang + "|%'");


            // With no caller sort, the newest inner IDs come first.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "p");
            else
                sort = " ORDER BY p." + MapColumn("P1900_8_97") + " DESC";

            StringBuilder SQL = new StringBuilder("SELECT");
            // As in Binding.List, TOP covers every row up to the end of the requested page, and
            // only pages above 0 with a positive pageSize use it.
            if (page > 0 && pageSize > 0)
                SQL.Append(" TOP " + (page * pageSize));
            SQL.Append(" p." + MapColumn("P1900_8_96")); //GUID
            SQL.Append(",p." + MapColumn("P1900_8_97")); //InnerID
            SQL.Append(",p." + MapColumn("P1900_8_98")); //代码
            SQL.Append(",p." + MapColumn("P1900_8_99", Lang)); //名称
            SQL.Append(",p." + MapColumn("P1900_8_100")); //分类
            SQL.Append(",p." + MapColumn("P1900_8_138")); //分类名（冗余）
            SQL.Append(",p." + MapColumn("P1900_8_139", Lang)); //分类名（冗余）
            SQL.Append(",p." + MapColumn("P1900_8_101", Lang)); //描述
            SQL.Append(",p." + MapColumn("P1900_8_102")); //主图
            SQL.Append(",p." + MapColumn("P1900_8_103")); //头图
            SQL.Append(",p." + MapColumn("P1900_8_104")); //价格
            SQL.Append(",p." + MapColumn("P1900_8_105")); //销售价格
            SQL.Append(",p." + MapColumn("P1900_8_106")); //品牌
            SQL.Append(",p." + MapColumn("P1900_8_137", Lang)); //品牌名（冗余）
            SQL.Append(",p." + MapColumn("P1900_8_107")); //尺寸
            SQL.Append(",p." + MapColumn("P1900_8_108")); //毛重
            SQL.Append(",p." + MapColumn("P1900_8_109")); //SKU
            SQL.Append(",p." + MapColumn("P1900_8_110")); //ISBN
            SQL.Append(",p." + MapColumn("P1900_8_111")); //ASIN
            SQL.Append(",p." + MapColumn("P1900_8_112")); //单页
            SQL.Append(",p." + MapColumn("P1900_8_113")); //虚拟
            SQL.Append(",p." + MapColumn("P1900_8_114")); //库存
            SQL.Append(",p." + MapColumn("P1900_8_124")); //促销方式
            SQL.Append(",p." + MapColumn("P1900_8_125")); //随机赠品
            SQL.Append(",p." + MapColumn("P1900_8_115", Lang)); //标签
            SQL.Append(",p." + MapColumn("P1900_8_116", Lang)); //简介
            SQL.Append(",p." + MapColumn("P1900_8_117")); //推荐权重
            SQL.Append(",p." + MapColumn("P1900_8_118")); //置顶权重
            SQL.Append(",p." + MapColumn("P1900_8_119")); //点击次数
            SQL.Append(",p." + MapColumn("P1900_8_126")); //介绍顶
            SQL.Append(",p." + MapColumn("P1900_8_127")); //介绍踩
            SQL.Append(",p." + MapColumn("P1900_8_120")); //正文
            SQL.Append(",p." + MapColumn("P1900_8_132")); //相关商品
            SQL.Append(",p." + MapColumn("P1900_8_135")); //搭配购
            SQL.Append(",p." + MapColumn("P1900_8_128")); //评论数
            SQL.Append(",p." + MapColumn("P1900_8_129")); //上次评论
            SQL.Append(",p." + MapColumn("P1900_8_133")); //评论顶
            SQL.Append(",p." + MapColumn("P1900_8_130")); //评论踩
            SQL.Append(",p." + MapColumn("P1900_8_131")); //最佳评论
            SQL.Append(",p." + MapColumn("P1900_8_134")); //材料

            SQL.Append(" FROM " + tables + MapTable("O1900_8") + " AS p");
            SQL.Append(joins + where + sort);

            Command.CommandText = SQL.ToString();

            int i = 0;
            int j = 0;
            // Rows before the page are skipped on the client. For example, page 2 with pageSize 20
            // reads TOP 40, skips 20 rows and keeps 20.
            int over = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // When pageSize is -1, every row is kept. When pageSize is 0, the loop stops at
                // the first row it would keep.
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
                int fi = 0;
                item["P1900_8_96"] = DataReader[fi++];
                item["P1900_8_97"] = DataReader[fi++];
                item["P1900_8_98"] = DataReader[fi++];
                item["P1900_8_99"] = DataReader[fi++];
                // The same positional read and Guid.Empty substitution for nullable reference
                // columns as in Get. This order must match the SELECT list above.
                item["P1900_8_100"] = (DataReader[fi] == DBNull.Value) ? Guid.Empty : DataReader[fi];
                fi++;
                item["P1900_8_138"] = DataReader[fi++];
                item["P1900_8_139"] = DataReader[fi++];
                item["P1900_8_101"] = DataReader[fi++];
                item["P1900_8_102"] = DataReader[fi++];
                item["P1900_8_103"] = DataReader[fi++];
                item["P1900_8_104"] = DataReader[fi++];
                item["P1900_8_105"] = DataReader[fi++];
                item["P1900_8_106"] = (DataReader[fi] == DBNull.Value) ? Guid.Empty : DataReader[fi];
                fi++;
                item["P1900_8_137"] = DataReader[fi++];
                item["P1900_8_107"] = DataReader[fi++];
                item["P1900_8_108"] = DataReader[fi++];
                item["P1900_8_109"] = DataReader[fi++];
                item["P1900_8_110"] = DataReader[fi++];
                item["P1900_8_111"] = DataReader[fi++];
                item["P1900_8_112"] = DataReader[fi++];
                item["P1900_8_113"] = DataReader[fi++];
                item["P1900_8_114"] = DataReader[fi++];
                item["P1900_8_124"] = (DataReader[fi] == DBNull.Value) ? Guid.Empty : DataReader[fi];
                fi++;
                item["P1900_8_125"] = (DataReader[fi] == DBNull.Value) ? Guid.Empty : DataReader[fi];
                fi++;
                item["P1900_8_115"] = DataReader[fi++];
                item["P1900_8_116"] = DataReader[fi++];
                item["P1900_8_117"] = DataReader[fi++];
                item["P1900_8_118"] = DataReader[fi++];
                item["P1900_8_119"] = DataReader[fi++];
                item["P1900_8_126"] = DataReader[fi++];
                item["P1900_8_127"] = DataReader[fi++];
                item["P1900_8_120"] = DataReader[fi++];
                item["P1900_8_132"] = DataReader[fi++];
                item["P1900_8_135"] = DataReader[fi++];
                item["P1900_8_128"] = DataReader[fi++];
                item["P1900_8_129"] = (DataReader[fi] == DBNull.Value) ? Guid.Empty : DataReader[fi];
                fi++;
                item["P1900_8_133"] = DataReader[fi++];
                item["P1900_8_130"] = DataReader[fi++];
                item["P1900_8_131"] = (DataReader[fi] == DBNull.Value) ? Guid.Empty : DataReader[fi];
                fi++;
                item["P1900_8_134"] = DataReader[fi++];
                dt.Rows.Add(item);
                j++;
            }
            DataReader.Close();

            return dt;
        }

        /// <summary>
        /// Counts the products that List would page over. It builds the same language filter, flag
        /// rewrites, ParseCondition call and category join, so the count and the list see the same
        /// rows.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            string tables = string.Empty;
            string joins = string.Empty;
            StringBuilder where = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                Match match = null;
                where.Append(" WHERE P1900_8_121 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");

                //是否推荐
                match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1900_8_122\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);
                    if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
                        where.Insert(match.Index, "P1900_8_117>0");
                    else
                        where.Insert(match.Index, "P1900_8_117=0");
                }

                //是否置顶
                match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1900_8_123\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);
                    if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
                        where.Insert(match.Index, "P1900_8_118>0");
                    else
                        where.Insert(match.Index, "P1900_8_118=0");
                }

                ParseCondition(where, "p");

                //分类
                match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1900_8_136\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // Same category rewrite as in List, including the database lookup for a GUID.
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);

                    object CategoryID = null;

                    if (match.Groups["InnerID"].Success)
                        CategoryID = match.Groups["InnerID"].Value;
                    else
                    {
                        string guid = match.Groups["Guid"].Value;
                        if (!guid.StartsWith("{") && !guid.StartsWith("'"))
                            guid = "{" + guid + "}";

                        Command.CommandText = "SELECT " + MapColumn("P1900_5_82") + " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_81") + "=" + guid;
                        CategoryID = Command.ExecuteScalar();
                    }

                    // Brackets the category join in the same way as in List.
                    tables += "(";
                    joins = joins + " INNER JOIN " + MapTable("O1900_5") + " AS pc ON pc." + MapColumn("P1900_5_81") + "=p." + MapColumn("P1900_8_100") + ")";
                    where.Insert(match.Index, "(" +
                        "pc." + MapColumn("P1900_5_82") + "=" + CategoryID +
                        " OR " +
                        "pc." + MapColumn("P1900_5_92") + " LIKE '%." + CategoryID + "'" +
                        " OR " +
                        "pc." + MapColumn("P1900_5_92") + " LIKE '%." + CategoryID + ".%'" +
                        ")"
                        );
                }
            }
            else
                where.Append(" WHERE p." + MapColumn("P1900_8_121") + " LIKE '%|" + Lang + "|%'");

            // No ORDER BY or TOP is needed for a count. Convert.ToInt32 below handles the numeric
            // type the provider returns.
            Command.CommandText = "SELECT COUNT(*) FROM " + tables + MapTable("O1900_8") + " AS p" + joins + where;

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Adds one to the hit count inside a single UPDATE statement, so the value is never read
        /// and written back separately.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_119") + "=" + MapColumn("P1900_8_119") + "+1 WHERE " + MapColumn("P1900_8_97") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Adds one to the P1900_8_126 counter in the database.
        /// </summary>
        public void IncrementUp(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_126") + "=" + MapColumn("P1900_8_126") + "+1 WHERE " + MapColumn("P1900_8_97") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Adds one to the P1900_8_127 counter in the database.
        /// </summary>
        public void IncrementDown(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_127") + "=" + MapColumn("P1900_8_127") + "+1 WHERE " + MapColumn("P1900_8_97") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads the hit count for one product. A missing row gives 0, because Convert.ToInt32 maps
        /// null to 0.
        /// </summary>
        public int GetHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_8_119") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_97") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads the P1900_8_126 counter, with 0 for a missing product.
        /// </summary>
        public int GetUp(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_8_126") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_97") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads the P1900_8_127 counter, with 0 for a missing product.
        /// </summary>
        public int GetDown(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_8_127") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_97") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Bulk replacement across all products, chosen by a property name. An unknown name matches
        /// no case and does nothing.
        /// </summary>
        public void Replace(string property, string from, string to)
        {
            switch (property)
            {
                case "CategoryID":    //冗余：分类名
                    Command.Parameters.Clear();
                    // Both `to` and `from` must be GUID strings, because new Guid throws a
                    // FormatException otherwise. This first parameter is kept and later supplies
                    // the new category value for SET.
                    Command.Parameters.Add("@P1900_5_81", MapType("P1900_5_81")).Value = new Guid(to);
                    Command.CommandText = "SELECT " + MapColumn("P1900_5_82") + "," + MapColumn("P1900_5_84", Lang) + " FROM " + MapTable("O1900_5") + " WHERE " + MapColumn("P1900_5_81") + "=?";
                    DataReader = Command.ExecuteReader();
                    // Assumes `to` names an existing category. If Read finds no row, reading
                    // column 0 below throws.
                    DataReader.Read();
                    object cid = DataReader[0];
                    object cname = DataReader[1];
                    DataReader.Close();

                    // These parameters are added after the one holding `to`, so they bind to the
                    // second and third SET placeholders in the UPDATE below.
                    Command.Parameters.Add("@P1900_8_138", MapType("P1900_8_138")).Value = cid;
                    Command.Parameters.Add("@P1900_8_139", MapType("P1900_8_139")).Value = cname;

                    // The old category GUID is added last, so it binds to the WHERE placeholder.
                    // Every product in that category is moved to `to`, and its copied category
                    // fields are refreshed for the current language.
                    Command.Parameters.Add("@P1900_8_100", MapType("P1900_8_100")).Value = new Guid(from);
                    Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_100") + "=?," + MapColumn("P1900_8_138") + "=?," + MapColumn("P1900_8_139", Lang) + "=? WHERE " + MapColumn("P1900_8_100") + "=?";
                    Command.ExecuteNonQuery();
                    break;

                case "Name":
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1900_8_99", MapType("P1900_8_99")).Value = from;
                    OleDbDataAdapter OleDbDataAdapter1 = new OleDbDataAdapter();
                    OleDbDataAdapter1.SelectCommand = Command;
                    DataTable DataTable1 = new DataTable();
                    // Loads the current-language name and inner ID of every product whose name
                    // contains `from`, as found by the LIKE. The adapter runs the shared Command
                    // with the single `from` parameter.
                    Command.CommandText = "SELECT " + MapColumn("P1900_8_99", Lang) + "," + MapColumn("P1900_8_97") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_99", Lang) + " LIKE '%' + ? + '%'";
                    OleDbDataAdapter1.Fill(DataTable1);

                    // Parameter 0 is reused for the new name and this one for the inner ID, which
                    // matches the two placeholders in the UPDATE that follows.
                    Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97"));
                    foreach (DataRow row in DataTable1.Rows)
                    {
                        // String.Replace changes every occurrence, case-sensitively. For example,
                        // "Red Cup Red" with from "Red" and to "Blue" becomes "Blue Cup Blue".
                        Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
                        Command.Parameters[1].Value = row[1];
                        Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_99", Lang) + "=? WHERE " + MapColumn("P1900_8_97") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    break;

                // Same load-then-update pattern as Name, applied to the current-language
                // P1900_8_101 column.
                case "Description":
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1900_8_101", MapType("P1900_8_101")).Value = from;
                    OleDbDataAdapter OleDbDataAdapter2 = new OleDbDataAdapter();
                    OleDbDataAdapter2.SelectCommand = Command;
                    DataTable DataTable2 = new DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1900_8_101", Lang) + "," + MapColumn("P1900_8_97") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_101", Lang) + " LIKE '%' + ? + '%'";
                    OleDbDataAdapter2.Fill(DataTable2);

                    Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97"));
                    foreach (DataRow row in DataTable2.Rows)
                    {
                        Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
                        Command.Parameters[1].Value = row[1];
                        Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_101", Lang) + "=? WHERE " + MapColumn("P1900_8_97") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    break;

                // Same pattern as Name, applied to P1900_8_102, which is not language-mapped.
                case "Picture":
                    {
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1900_8_102", MapType("P1900_8_102")).Value = from;
                        OleDbDataAdapter OleDbDataAdapter3 = new OleDbDataAdapter();
                        OleDbDataAdapter3.SelectCommand = Command;
                        DataTable DataTable3 = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1900_8_102") + "," + MapColumn("P1900_8_97") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_102") + " LIKE '%' + ? + '%'";
                        OleDbDataAdapter3.Fill(DataTable3);

                        Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97"));
                        foreach (DataRow row in DataTable3.Rows)
                        {
                            Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = row[1];
                            Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_102") + "=? WHERE " + MapColumn("P1900_8_97") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        break;
                    }

                // Same pattern as Picture, applied to P1900_8_103.
                case "Thumbnail":
                    {
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1900_8_103", MapType("P1900_8_103")).Value = from;
                        OleDbDataAdapter OleDbDataAdapter4 = new OleDbDataAdapter();
                        OleDbDataAdapter4.SelectCommand = Command;
                        DataTable DataTable4 = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1900_8_103") + "," + MapColumn("P1900_8_97") + " FROM " + MapTable("O1900_8") + " WHERE " + MapColumn("P1900_8_103") + " LIKE '%' + ? + '%'";
                        OleDbDataAdapter4.Fill(DataTable4);

                        Command.Parameters.Add("@P1900_8_97", MapType("P1900_8_97"));
                        foreach (DataRow row in DataTable4.Rows)
                        {
                            Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = row[1];
                            Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " + MapColumn("P1900_8_103") + "=? WHERE " + MapColumn("P1900_8_97") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        break;
                    }
            }
        }
        #endregion

        /// <summary>
        /// Passes the IDalBase flag through to the inherited CheckRight, so both views of this
        /// object share one value.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
