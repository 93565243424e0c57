/*
 * Reads and writes rows of table O1900_4 through the OLE DB command and data reader held by the
 * base class. Each method clears the command's parameters, builds SQL from logical names passed
 * through MapTable and MapColumn with positional "?" markers, and runs it. A row has two
 * identifiers, the Guid column P1900_4_72 and the integer key P1900_4_73, and the first two
 * methods convert between them. Column P1900_4_76 keeps a pipe-delimited list of language codes:
 * Add seeds it with Lang, Modify appends Lang when it is missing, and List and GetRecordCount
 * filter on it. Each reader is closed before its method returns so the shared command can run
 * again.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
namespace QuanoRen.HostModule.OleDb
{
    public partial class Discount :
        OleDbBase, global::QuanoRen.HostModule.Dal.IDiscount
    {
        /// <summary>
        /// Returns the integer key P1900_4_73 of the row whose Guid matches, or 0 when
        /// ExecuteScalar finds no row and returns null; the cast expects the column to come back as
        /// an Int32.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1900_4_72", base.MapType("P1900_4_72")).Value = guid;
            // OLE DB binds parameters by position, so the single "?" takes the one parameter added
            // above whatever its name.
            base.Command.CommandText = "SELECT " + base.MapColumn("P1900_4_73") + " FROM " + base.MapTable("O1900_4") + " WHERE " + base.MapColumn("P1900_4_72") + "=?";
            object o = base.Command.ExecuteScalar();
            if (o == null)
                return 0;
            return (int)o;
        }
        /// <summary>
        /// Reverse of GetInnerIDFromGuid: returns the row's Guid for an integer key, or Guid.Empty
        /// when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1900_4_73", base.MapType("P1900_4_73")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1900_4_72") + " FROM " + base.MapTable("O1900_4") + " WHERE " + base.MapColumn("P1900_4_73") + "=?";
            object o = base.Command.ExecuteScalar();
            if (o == null)
                return Guid.Empty;
            return (Guid)o;
        }
        /// <summary>
        /// Returns null when nothing matches; otherwise a dictionary keyed by logical column names
        /// holding four columns, without the language list P1900_4_76.
        /// </summary>
        public global::System.Collections.Generic.Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> h = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder(@"SELECT TOP 1");
            sb.Append(" " + base.MapColumn("P1900_4_72"));
            sb.Append("," + base.MapColumn("P1900_4_73"));
            sb.Append("," + base.MapColumn("P1900_4_74"));
            sb.Append("," + base.MapColumn("P1900_4_75"));
            sb.Append(" FROM " + base.MapTable("O1900_4"));
            // A Guid argument is matched against P1900_4_72; any other value is bound to the
            // integer key P1900_4_73.
            if (id is Guid)
            {
                base.Command.CommandText = sb + " WHERE " + base.MapColumn("P1900_4_72") + "=?";
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1900_4_72", base.MapType("P1900_4_72")).Value = id;
            }
            else
            {
                base.Command.CommandText = sb + " WHERE " + base.MapColumn("P1900_4_73") + "=?";
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1900_4_73", base.MapType("P1900_4_73")).Value = id;
            }
            base.DataReader = base.Command.ExecuteReader();
            // The reader is closed on both the empty and the found path, so the shared DataReader
            // never stays open after Get.
            if (!base.DataReader.HasRows)
            {
                base.DataReader.Close();
                return null;
            }
            base.DataReader.Read();
            // k_ walks the column ordinals in the order of the SELECT list above; reordering the
            // Append calls needs the same reordering here.
            int k_ = 0;
            h["P1900_4_72"] = base.DataReader[k_++];
            h["P1900_4_73"] = base.DataReader[k_++];
            h["P1900_4_74"] = base.DataReader[k_++];
            h["P1900_4_75"] = base.DataReader[k_++];
            base.DataReader.Close();
            return h;
        }
        /// <summary>
        /// Adds the key P1900_4_76 to the caller's dictionary, for example "|en|" when Lang is
        /// "en"; Dictionary.Add throws if the caller already supplied that key.
        /// </summary>
        public void Add(global::System.Collections.Generic.Dictionary<string, object> item)
        {
            base.Command.Parameters.Clear();
            item.Add("P1900_4_76", "|" + base.Lang + "|");
            StringBuilder name = new StringBuilder();
            StringBuilder value = new StringBuilder();
            // The column list and the value markers are built into name and value, which become
            // the INSERT's two lists.
            base.PrepareParameters(name, value, item);
            base.Command.CommandText = "INSERT INTO " + base.MapTable("O1900_4") + "(" + name + ") VALUES(" + value + ")";
            base.Command.ExecuteNonQuery();
        }
        public void Modify(int id, global::System.Collections.Generic.Dictionary<string, object> changes)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1900_4_73", base.MapType("P1900_4_73")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1900_4_76") + " FROM " + base.MapTable("O1900_4") + " WHERE " + base.MapColumn("P1900_4_73") + "=?";
            // Convert.ToString turns a null result into an empty string, so Contains below does
            // not throw when no row matches.
            string lang = Convert.ToString(base.Command.ExecuteScalar());
            // With "|en|" stored and Lang "fr", the list becomes "|en|fr|"; when the code is
            // already present nothing is added.
            if (lang.Contains("|" + base.Lang + "|") == false)
                changes.Add("P1900_4_76", lang + base.Lang + "|");
            StringBuilder name = new StringBuilder("UPDATE " + base.MapTable("O1900_4") + " SET ");
            base.Command.Parameters.Clear();
            // The key parameter is added after the SET parameters because its "?" comes last in
            // the statement and OLE DB matches markers by position.
            base.PrepareParameters(name, changes);
            base.Command.Parameters.Add("@P1900_4_73", base.MapType("P1900_4_73")).Value = id;
            base.Command.CommandText = name + " WHERE " + base.MapColumn("P1900_4_73") + "=?";
            base.Command.ExecuteNonQuery();
        }
        /// <summary>
        /// An amount of 100 deletes every row with this P1900_4_74. Any other amount updates the
        /// first matching row through Modify, or inserts a new row with a fresh Guid through Add;
        /// both reset the parameters themselves.
        /// </summary>
        public void Set(int roleInnerID, int amount)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1900_4_74", base.MapType("P1900_4_74")).Value = roleInnerID;
            if (amount == 100)
            {
                base.Command.CommandText = "DELETE FROM " + base.MapTable("O1900_4") + " WHERE " + base.MapColumn("P1900_4_74") + "=?";
                base.Command.ExecuteNonQuery();
                return;
            }
            base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P1900_4_73") + " FROM " + base.MapTable("O1900_4") + " WHERE " + base.MapColumn("P1900_4_74") + "=?";
            // TOP 1 has no ORDER BY, so when several rows share P1900_4_74 this query does not fix
            // which one is updated.
            object pk = base.Command.ExecuteScalar();
            if (pk == null)
            {
                Dictionary<string, object> h = new Dictionary<string, object>();
                h["P1900_4_72"] = Guid.NewGuid();
                h["P1900_4_74"] = roleInnerID;
                h["P1900_4_75"] = amount;
                this.Add(h);
                return;
            }
            Dictionary<string, object> ch = new Dictionary<string, object>();
            ch["P1900_4_75"] = amount;
            this.Modify((int)pk, ch);
        }
        public void Delete(int id)
        {
            // Removes the row with this integer key.
            base.Command.CommandText = "DELETE FROM " + base.MapTable("O1900_4") + " WHERE " + base.MapColumn("P1900_4_73") + "=?";
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1900_4_73", base.MapType("P1900_4_73")).Value = id;
            base.Command.ExecuteNonQuery();
        }
        /// <summary>
        /// page is 1-based. For page 3 and pageSize 10 the query asks for TOP 30, s is 20, and the
        /// loop skips 20 rows and keeps the next 10. A pageSize of -1 adds no TOP and keeps every
        /// row. A pageSize of 0 stops at the first row because e already equals pageSize, giving an
        /// empty table.
        /// </summary>
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable d = new DataTable();
            d.Columns.Add("P1900_4_72", base.MapCSType("P1900_4_72"));
            d.Columns.Add("P1900_4_73", base.MapCSType("P1900_4_73"));
            d.Columns.Add("P1900_4_74", base.MapCSType("P1900_4_74"));
            d.Columns.Add("P1900_4_75", base.MapCSType("P1900_4_75"));
            base.Command.Parameters.Clear();
            StringBuilder where = new StringBuilder();
            if (string.IsNullOrEmpty(condition) == false)
            {
                where.Append(" WHERE P1900_4_76 LIKE '%|" + base.Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                // The assembled clause is handed to ParseCondition with an empty prefix, as this
                // query uses no table alias.
                base.ParseCondition(where, "");
            }
            else
                where.Append(" WHERE "+ base.MapColumn("P1900_4_76") + " LIKE '%|" + base.Lang + "|%'");
            // Without a caller sort, rows come back with the highest integer key first.
            if (string.IsNullOrEmpty(sort) == false)
                sort = " ORDER BY " + base.ParseSort(sort,"");
            else
                sort = " ORDER BY " + base.MapColumn("P1900_4_73") + " DESC";
            StringBuilder select = new StringBuilder("SELECT");
            // TOP covers every row up to the end of the requested page; the rows of earlier pages
            // are read and skipped below.
            if (page > 0 && pageSize > 0)
                select.Append(" TOP " + (page * pageSize));
            select.Append(" " + base.MapColumn("P1900_4_72"));
            select.Append("," + base.MapColumn("P1900_4_73"));
            select.Append("," + base.MapColumn("P1900_4_74"));
            select.Append("," + base.MapColumn("P1900_4_75"));
            select.Append(" FROM " + base.MapTable("O1900_4"));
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
                r["P1900_4_72"] = base.DataReader[k_++];
                r["P1900_4_73"] = base.DataReader[k_++];
                r["P1900_4_74"] = base.DataReader[k_++];
                r["P1900_4_75"] = base.DataReader[k_++];
                d.Rows.Add(r);
                e++;
            }
            base.DataReader.Close();
            return d;
        }
        /// <summary>
        /// Builds the same WHERE clause as List, so the total agrees with the rows List pages
        /// through; Convert.ToInt32 accepts whatever numeric type the provider returns.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            base.Command.Parameters.Clear();
            StringBuilder where = new StringBuilder();
            if (string.IsNullOrEmpty(condition) == false)
            {
                where.Append(" WHERE P1900_4_76 LIKE '%|" + base.Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                base.ParseCondition(where, "");
            }
            else
                where.Append(" WHERE " + base.MapColumn("P1900_4_76") + " LIKE '%|" + base.Lang + "|%'");
            base.Command.CommandText = "SELECT COUNT(*) FROM " + base.MapTable("O1900_4") + where;
            int c = Convert.ToInt32(base.Command.ExecuteScalar());
            return c;
        }
    }
}
