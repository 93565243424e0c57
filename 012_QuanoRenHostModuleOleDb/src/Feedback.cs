/*
 * Reads and writes rows of table O1900_16 through the OLE DB command and reader shared from the
 * base class, in the same style as the other table classes. Rows are identified by the Guid
 * P1900_16_270 or the integer key P1900_16_271, and P1900_16_278 holds the pipe-delimited language
 * list maintained by Add and Modify and filtered by List and GetRecordCount. When CheckRight is on
 * and Manager.User reports HasSelfLimitation, Get, List and GetRecordCount join O1900_9 on
 * P1900_9_163 = P1900_16_272 and keep only rows whose P1900_9_167 equals the user's ID. List and
 * GetRecordCount also left join O1900_10, and List returns three joined columns under the names
 * P1900_16_279 to P1900_16_281. The nullable Guid columns P1900_16_273 and P1900_16_276 are read
 * back as Guid.Empty in place of DBNull.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
namespace QuanoRen.HostModule.OleDb
{
    public partial class Feedback :
        OleDbBase, global::QuanoRen.HostModule.Dal.IFeedback
    {
        /// <summary>
        /// Returns the integer key of the row with this Guid, or 0 when no row matches.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1900_16_270", base.MapType("P1900_16_270")).Value = guid;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1900_16_271") + " FROM " + base.MapTable("O1900_16") + " WHERE " + base.MapColumn("P1900_16_270") + "=?";
            object o = base.Command.ExecuteScalar();
            if (o == null)
                return 0;
            return (int)o;
        }
        /// <summary>
        /// Returns the Guid of the row with this integer key, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1900_16_271", base.MapType("P1900_16_271")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1900_16_270") + " FROM " + base.MapTable("O1900_16") + " WHERE " + base.MapColumn("P1900_16_271") + "=?";
            object o = base.Command.ExecuteScalar();
            if (o == null)
                return Guid.Empty;
            return (Guid)o;
        }
        /// <summary>
        /// Returns null when no row matches or, for a self-limited user, when the matching row is
        /// linked to another user's O1900_9 row; the integer key P1900_16_271 is not part of the
        /// result.
        /// </summary>
        public global::System.Collections.Generic.Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> h = new Dictionary<string, object>();
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1900_16_271", base.MapType("P1900_16_271")).Value = id;
            StringBuilder sb = new StringBuilder(@"SELECT TOP 1");
            sb.Append(" f." + base.MapColumn("P1900_16_270"));
            sb.Append(",f." + base.MapColumn("P1900_16_272"));
            sb.Append(",f." + base.MapColumn("P1900_16_273"));
            sb.Append(",f." + base.MapColumn("P1900_16_274"));
            sb.Append(",f." + base.MapColumn("P1900_16_275"));
            sb.Append(",f." + base.MapColumn("P1900_16_276"));
            sb.Append(",f." + base.MapColumn("P1900_16_277"));
            sb.Append(" FROM " + base.MapTable("O1900_16") + " AS f");
            // A Guid argument is matched against P1900_16_270 and any other value against
            // P1900_16_271. In the limited case the key parameter is added before the user ID so
            // the two parameters follow the order of the two "?" markers.
            if (id is Guid)
            {
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1900_16_270", base.MapType("P1900_16_270")).Value = id;
                Dictionary<string, string> l = base.Manager.User;
                // l is tested for null before it is indexed. A missing "HasSelfLimitation" or "ID"
                // entry makes the indexer throw, and an ID that does not parse as a Guid makes the
                // Guid constructor throw.
                if (base.CheckRight && l != null && Convert.ToBoolean(l["HasSelfLimitation"]))
                {
                    sb.Append(" INNER JOIN " + base.MapTable("O1900_9") + " AS o ON o." + base.MapColumn("P1900_9_163") + "=f." + base.MapColumn("P1900_16_272"));
                    sb.Append(" WHERE f." + base.MapColumn("P1900_16_270") + "=?");
                    sb.Append(" AND o." + base.MapColumn("P1900_9_167") + "=?");
                    base.Command.Parameters.Add("@P1900_9_167", base.MapType("P1900_9_167")).Value = new Guid(l["ID"]);
                }
                else
                    sb.Append(" WHERE f." + base.MapColumn("P1900_16_270") + "=?");
            }
            else
            {
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1900_16_271", base.MapType("P1900_16_271")).Value = id;
                Dictionary<string, string> l = base.Manager.User;
                if (base.CheckRight && l != null && Convert.ToBoolean(l["HasSelfLimitation"]))
                {
                    sb.Append(" INNER JOIN " + base.MapTable("O1900_9") + " AS o ON o." + base.MapColumn("P1900_9_163") + "=f." + base.MapColumn("P1900_16_272"));
                    sb.Append(" WHERE f." + base.MapColumn("P1900_16_271") + "=?");
                    sb.Append(" AND o." + base.MapColumn("P1900_9_167") + "=?");
                    base.Command.Parameters.Add("@P1900_9_167", base.MapType("P1900_9_167")).Value = new Guid(l["ID"]);
                }
                else
                    sb.Append(" WHERE f." + base.MapColumn("P1900_16_271") + "=?");
            }
            base.Command.CommandText = sb.ToString();
            base.DataReader = base.Command.ExecuteReader();
            if (!base.DataReader.HasRows)
            {
                base.DataReader.Close();
                return null;
            }
            base.DataReader.Read();
            // Ordinals follow the SELECT list: Guid, 272, 273, 274, 275, 276, 277.
            int k_ = 0;
            h["P1900_16_270"] = base.DataReader[k_++];
            h["P1900_16_272"] = base.DataReader[k_++];
            // The ordinal is read twice in the conditional, so k_ is advanced on its own
            // afterwards.
            h["P1900_16_273"] = base.DataReader[k_] == DBNull.Value ? System.Guid.Empty : base.DataReader[k_]; k_++;
            h["P1900_16_274"] = base.DataReader[k_++];
            h["P1900_16_275"] = base.DataReader[k_++];
            h["P1900_16_276"] = base.DataReader[k_] == DBNull.Value ? System.Guid.Empty : base.DataReader[k_]; k_++;
            h["P1900_16_277"] = base.DataReader[k_++];
            base.DataReader.Close();
            return h;
        }
        /// <summary>
        /// Seeds the language list P1900_16_278 with "|" + Lang + "|" in the caller's dictionary
        /// before the INSERT; Add throws if that key is already present.
        /// </summary>
        public void Add(global::System.Collections.Generic.Dictionary<string, object> item)
        {
            base.Command.Parameters.Clear();
            item.Add("P1900_16_278", "|" + base.Lang + "|");
            StringBuilder name = new StringBuilder();
            StringBuilder value = new StringBuilder();
            base.PrepareParameters(name, value, item);
            base.Command.CommandText = "INSERT INTO " + base.MapTable("O1900_16") + "(" + name + ") VALUES(" + value + ")";
            base.Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Appends Lang to the stored language list when it is missing, then updates the row with
        /// the given integer key. As in the SET statement, the key parameter goes last to match the
        /// final "?".
        /// </summary>
        public void Modify(int id, global::System.Collections.Generic.Dictionary<string, object> changes)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1900_16_271", base.MapType("P1900_16_271")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1900_16_278") + " FROM " + base.MapTable("O1900_16") + " WHERE " + base.MapColumn("P1900_16_271") + "=?";
            string lang = Convert.ToString(base.Command.ExecuteScalar());
            if (lang.Contains("|" + base.Lang + "|") == false)
                changes.Add("P1900_16_278", lang + base.Lang + "|");
            StringBuilder name = new StringBuilder("UPDATE " + base.MapTable("O1900_16") + " SET ");
            base.Command.Parameters.Clear();
            base.PrepareParameters(name, changes);
            base.Command.Parameters.Add("@P1900_16_271", base.MapType("P1900_16_271")).Value = id;
            base.Command.CommandText = name + " WHERE " + base.MapColumn("P1900_16_271") + "=?";
            base.Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Removes the row with this integer key.
        /// </summary>
        public void Delete(int id)
        {
            base.Command.CommandText = "DELETE FROM " + base.MapTable("O1900_16") + " WHERE " + base.MapColumn("P1900_16_271") + "=?";
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1900_16_271", base.MapType("P1900_16_271")).Value = id;
            base.Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns eight columns of O1900_16 plus three from the joined tables; paging works as in
        /// the other List methods, with page 1-based and pageSize -1 meaning every row.
        /// </summary>
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable d = new DataTable();
            d.Columns.Add("P1900_16_270", base.MapCSType("P1900_16_270"));
            d.Columns.Add("P1900_16_271", base.MapCSType("P1900_16_271"));
            d.Columns.Add("P1900_16_272", base.MapCSType("P1900_16_272"));
            d.Columns.Add("P1900_16_273", base.MapCSType("P1900_16_273"));
            d.Columns.Add("P1900_16_274", base.MapCSType("P1900_16_274"));
            d.Columns.Add("P1900_16_275", base.MapCSType("P1900_16_275"));
            d.Columns.Add("P1900_16_276", base.MapCSType("P1900_16_276"));
            d.Columns.Add("P1900_16_277", base.MapCSType("P1900_16_277"));
            d.Columns.Add("P1900_16_279", base.MapCSType("P1900_16_279"));
            d.Columns.Add("P1900_16_280", base.MapCSType("P1900_16_280"));
            d.Columns.Add("P1900_16_281", base.MapCSType("P1900_16_281"));
            base.Command.Parameters.Clear();
            // The INNER JOIN leaves out rows with no matching O1900_9 row, while the LEFT JOIN
            // keeps rows whose P1900_16_273 has no O1900_10 match and leaves P1900_10_194 null for
            // them.
            string join = "((" + base.MapTable("O1900_16") + " AS i" + " INNER JOIN " + base.MapTable("O1900_9") + " AS o ON o." + base.MapColumn("P1900_9_163") + "=i." + base.MapColumn("P1900_16_272") + ")" + " LEFT JOIN " + base.MapTable("O1900_10") + " AS od ON od." + base.MapColumn("P1900_10_188") + "=i." + base.MapColumn("P1900_16_273") + ")";
            StringBuilder where = new StringBuilder();
            if (string.IsNullOrEmpty(condition) == false)
            {
                where.Append(" WHERE P1900_16_278 LIKE '%|" + base.Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                // The "i" prefix passed here and to ParseSort matches the alias given to O1900_16
                // in the join.
                base.ParseCondition(where, "i");
            }
            else
                where.Append(" WHERE i." + base.MapColumn("P1900_16_278") + " LIKE '%|" + base.Lang + "|%'");
            if (base.CheckRight)
            {
                var u = base.Manager.User;
                if (u != null && Convert.ToBoolean(u["HasSelfLimitation"]))
                {
                    // Both branches above have already written the language filter, so " AND " is
                    // always added before the user condition.
                    if (where.Length > 0)
                        where.Append(" AND ");
                    where.Append("o." + base.MapColumn("P1900_9_167") + "=?");
                    // This is the only parameter of the query and it binds to the single "?" at
                    // the end of the WHERE clause.
                    base.Command.Parameters.Add("@P1900_9_167", base.MapType("P1900_9_167")).Value = new Guid(u["ID"]);
                }
            }
            if (string.IsNullOrEmpty(sort) == false)
                sort = " ORDER BY " + base.ParseSort(sort, "i");
            else
                sort = " ORDER BY i." + base.MapColumn("P1900_16_271") + " DESC";
            StringBuilder select = new StringBuilder("SELECT");
            // For page 2 and pageSize 25 the query asks for TOP 50, and the loop skips the first
            // 25 rows (s = 25) and keeps the next 25.
            if (page > 0 && pageSize > 0)
                select.Append(" TOP " + (page * pageSize));
            select.Append(" i." + base.MapColumn("P1900_16_270"));
            select.Append(",i." + base.MapColumn("P1900_16_271"));
            select.Append(",i." + base.MapColumn("P1900_16_272"));
            select.Append(",i." + base.MapColumn("P1900_16_273"));
            select.Append(",i." + base.MapColumn("P1900_16_274"));
            select.Append(",i." + base.MapColumn("P1900_16_275"));
            select.Append(",i." + base.MapColumn("P1900_16_276"));
            select.Append(",i." + base.MapColumn("P1900_16_277"));
            select.Append(",o." + base.MapColumn("P1900_9_165"));
            select.Append(",od." + base.MapColumn("P1900_10_194"));
            select.Append(",o." + base.MapColumn("P1900_9_166"));
            select.Append(" FROM " + join);
            select.Append(where + sort);
            int i = 0, e = 0;
            base.Command.CommandText = select.ToString();
            int s = (page - 1) * pageSize;
            base.DataReader = base.Command.ExecuteReader();
            while (base.DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (i < s)
                    {
                        i++;
                        continue;
                    }
                    if (e == pageSize)
                        break;
                }
                DataRow r = d.NewRow();
                int k_ = 0;
                r["P1900_16_270"] = base.DataReader[k_++];
                r["P1900_16_271"] = base.DataReader[k_++];
                r["P1900_16_272"] = base.DataReader[k_++];
                // A null P1900_16_273 is stored as Guid.Empty, and the same happens for
                // P1900_16_276 below.
                r["P1900_16_273"] = base.DataReader[k_] == DBNull.Value ? System.Guid.Empty : base.DataReader[k_]; k_++;
                r["P1900_16_274"] = base.DataReader[k_++];
                r["P1900_16_275"] = base.DataReader[k_++];
                r["P1900_16_276"] = base.DataReader[k_] == DBNull.Value ? System.Guid.Empty : base.DataReader[k_]; k_++;
                r["P1900_16_277"] = base.DataReader[k_++];
                // The last three row columns take the joined O1900_9 and O1900_10 values in SELECT
                // order; P1900_10_194 can be DBNull when the left join found no match.
                r["P1900_16_279"] = base.DataReader[k_++];
                r["P1900_16_280"] = base.DataReader[k_++];
                r["P1900_16_281"] = base.DataReader[k_++];
                d.Rows.Add(r);
                e++;
            }
            base.DataReader.Close();
            return d;
        }
        /// <summary>
        /// Uses the same joins, language filter and self-limitation condition as List, so the count
        /// agrees with the rows List pages through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            base.Command.Parameters.Clear();
            string join = "((" + base.MapTable("O1900_16") + " AS i" + " INNER JOIN " + base.MapTable("O1900_9") + " AS o ON o." + base.MapColumn("P1900_9_163") + "=i." + base.MapColumn("P1900_16_272") + ")" + " LEFT JOIN " + base.MapTable("O1900_10") + " AS od ON od." + base.MapColumn("P1900_10_188") + "=i." + base.MapColumn("P1900_16_273") + ")";
            StringBuilder where = new StringBuilder();
            if (string.IsNullOrEmpty(condition) == false)
            {
                where.Append(" WHERE P1900_16_278 LIKE '%|" + base.Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                base.ParseCondition(where, "i");
            }
            else
                where.Append(" WHERE i." + base.MapColumn("P1900_16_278") + " LIKE '%|" + base.Lang + "|%'");
            if (base.CheckRight)
            {
                var u = base.Manager.User;
                if (u != null && Convert.ToBoolean(u["HasSelfLimitation"]))
                {
                    if (where.Length > 0)
                        where.Append(" AND ");
                    where.Append("o." + base.MapColumn("P1900_9_167") + "=?");
                    // As in List, the user ID is the sole parameter and binds to the last "?" of
                    // the WHERE clause.
                    base.Command.Parameters.Add("@P1900_9_167", base.MapType("P1900_9_167")).Value = new Guid(u["ID"]);
                }
            }
            base.Command.CommandText = "SELECT COUNT(*) FROM " + join + where;
            int c = Convert.ToInt32(base.Command.ExecuteScalar());
            return c;
        }
    }
}
