/*
 * Does the same record-store work as Data for table O1900_2: it maps between the Guid key
 * P1900_2_32 and the integer ID P1900_2_33, reads single records into dictionaries, inserts,
 * updates, deletes, lists pages and counts. P1900_2_44 holds the pipe-delimited language list that
 * Add seeds, Modify extends, and List and GetRecordCount filter on. Only P1900_2_34 is mapped with
 * Lang, and the other twelve selected columns are mapped without it. Get and List select columns
 * 32 to 35, then 38, 39, 40, 45, then 36, 37, 41 to 43, and reader ordinals and DataTable columns
 * follow that same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using QuanoRen.HostModule.Dal;

namespace QuanoRen.HostModule.OleDb
{
    public class Server : OleDbBase, IServer
    {
        #region DalBase Members

        /// <summary>
        /// Forwards the IDalBase property to this class's own CheckRight member in both directions,
        /// so setting either name changes both.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return CheckRight; }
            set { CheckRight = value; }
        }

        #endregion

        /// <summary>
        /// Finds the integer ID for a Guid key. No matching row yields a null scalar and thus 0,
        /// and a found value must unbox as int.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            // Only the position of this parameter matters to OLE DB; its name is not matched
            // against the "?" marker.
            Command.Parameters.Add("@P1900_2_32", MapType("P1900_2_32")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1900_2_33") + " FROM " + MapTable("O1900_2") + " WHERE " + MapColumn("P1900_2_32") + "=?";

            var result = Command.ExecuteScalar();
            if (result == null) return 0;

            return (int)result;
        }



        /// <summary>
        /// Takes the integer ID as an object, binds it with the ID column's mapped type and returns
        /// the Guid key, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_2_33", MapType("P1900_2_33")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_2_32") + " FROM " + MapTable("O1900_2") + " WHERE " + MapColumn("P1900_2_33") + "=?";

            var result = Command.ExecuteScalar();
            if (result == null) return Guid.Empty;

            return (Guid)result;
        }



        /// <summary>
        /// Loads one record as a dictionary. A Guid argument searches P1900_2_32, and any other
        /// value, such as an int, searches P1900_2_33. The method returns null when the reader has
        /// no rows.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            var sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P1900_2_32"));
            sql.Append("," + MapColumn("P1900_2_33"));
            // P1900_2_34 is the only column here mapped with Lang; its dictionary key stays
            // unsuffixed.
            sql.Append("," + MapColumn("P1900_2_34", Lang));
            sql.Append("," + MapColumn("P1900_2_35"));
            sql.Append("," + MapColumn("P1900_2_38"));
            sql.Append("," + MapColumn("P1900_2_39"));
            sql.Append("," + MapColumn("P1900_2_40"));
            sql.Append("," + MapColumn("P1900_2_45"));
            sql.Append("," + MapColumn("P1900_2_36"));
            sql.Append("," + MapColumn("P1900_2_37"));
            sql.Append("," + MapColumn("P1900_2_41"));
            sql.Append("," + MapColumn("P1900_2_42"));
            sql.Append("," + MapColumn("P1900_2_43"));
            sql.Append(" FROM " + MapTable("O1900_2"));
            if (id is Guid)
            {
                // Unlike Data.Get, the WHERE clause is appended to the builder itself, and
                // CommandText is set once after the branch; the resulting SQL has the same shape.
                sql.Append(" WHERE " + MapColumn("P1900_2_32") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_2_32", MapType("P1900_2_32")).Value = id;
            }
            else
            {
                sql.Append(" WHERE " + MapColumn("P1900_2_33") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_2_33", MapType("P1900_2_33")).Value = id;
            }
            Command.CommandText = sql.ToString();
            // The shared reader is closed before either return, including the early null return.
            DataReader = Command.ExecuteReader();
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();
            // The three blocks of reads mirror the three groups in the SELECT list; moving a
            // column in one without the other puts values under the wrong keys.
            int i = 0;
            item["P1900_2_32"] = DataReader[i++];
            item["P1900_2_33"] = DataReader[i++];
            item["P1900_2_34"] = DataReader[i++];
            item["P1900_2_35"] = DataReader[i++];

            item["P1900_2_38"] = DataReader[i++];
            item["P1900_2_39"] = DataReader[i++];
            item["P1900_2_40"] = DataReader[i++];
            item["P1900_2_45"] = DataReader[i++];

            item["P1900_2_36"] = DataReader[i++];
            item["P1900_2_37"] = DataReader[i++];
            item["P1900_2_41"] = DataReader[i++];
            item["P1900_2_42"] = DataReader[i++];
            item["P1900_2_43"] = DataReader[i++];

            DataReader.Close();

            return item;
        }




        /// <summary>
        /// Inserts a record after seeding P1900_2_44 with the current language, e.g. "|en|" for
        /// Lang "en". The key is added to the caller's dictionary, so a dictionary that already has
        /// it makes Dictionary.Add throw.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            item.Add("P1900_2_44", "|" + Lang + "|");

            var col = new StringBuilder();
            var par = new StringBuilder();
            // Produces the column names and the matching value placeholders used in the two
            // parenthesised lists of the INSERT.
            PrepareParameters(col, par, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1900_2") + "(" + col + ") VALUES(" + par + ")";
            Command.ExecuteNonQuery();
        }


        /// <summary>
        /// First reads P1900_2_44 for this ID, and if "|Lang|" is absent, adds the list with Lang
        /// appended to changes. Example: "|en|" with Lang "nl" becomes "|en|nl|", while "|en|nl|"
        /// is left alone. The caller's changes dictionary gains that key.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_2_33", MapType("P1900_2_33")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_2_44") + " FROM " + MapTable("O1900_2") + " WHERE " + MapColumn("P1900_2_33") + "=?";
            // A missing row or NULL list becomes an empty string here, which never contains the
            // marker, so the append branch is taken.
            string temp = Convert.ToString(Command.ExecuteScalar());
            if (!temp.Contains("|" + Lang + "|")) changes.Add("P1900_2_44", temp + Lang + "|");

            var sql = new StringBuilder("UPDATE " + MapTable("O1900_2") + " SET ");
            // Clearing here removes the ID used by the lookup, so the SET parameters start at the
            // first position.
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
            // Must stay after PrepareParameters: the WHERE "?" is the last marker in the UPDATE,
            // and OLE DB fills markers in parameter order.
            Command.Parameters.Add("@P1900_2_33", MapType("P1900_2_33")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P1900_2_33") + "=?";
            Command.ExecuteNonQuery();
        }



        /// <summary>
        /// Deletes by integer ID only; a missing ID simply affects no rows.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1900_2") + " WHERE " + MapColumn("P1900_2_33") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_2_33", MapType("P1900_2_33")).Value = id;
            Command.ExecuteNonQuery();
        }



        /// <summary>
        /// Pages through P1900_2 records tagged with Lang, defaulting to newest integer ID first
        /// when sort is empty. TOP fetches page*pageSize rows, and the loop discards the first
        /// (page-1)*pageSize of them. Example: page 2, pageSize 25 gives TOP 50, skips 25, and
        /// keeps rows 26–50.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable ds = new DataTable();
            ds.Columns.Add("P1900_2_32", MapCSType("P1900_2_32"));
            ds.Columns.Add("P1900_2_33", MapCSType("P1900_2_33"));
            ds.Columns.Add("P1900_2_34", MapCSType("P1900_2_34"));
            ds.Columns.Add("P1900_2_35", MapCSType("P1900_2_35"));

            ds.Columns.Add("P1900_2_38", MapCSType("P1900_2_38"));
            ds.Columns.Add("P1900_2_39", MapCSType("P1900_2_39"));
            ds.Columns.Add("P1900_2_40", MapCSType("P1900_2_40"));
            ds.Columns.Add("P1900_2_45", MapCSType("P1900_2_45"));

            ds.Columns.Add("P1900_2_36", MapCSType("P1900_2_36"));
            ds.Columns.Add("P1900_2_37", MapCSType("P1900_2_37"));
            ds.Columns.Add("P1900_2_41", MapCSType("P1900_2_41"));
            ds.Columns.Add("P1900_2_42", MapCSType("P1900_2_42"));
            ds.Columns.Add("P1900_2_43", MapCSType("P1900_2_43"));

            Command.Parameters.Clear();

            var where = new StringBuilder();
            // The language filter is ANDed with the parenthesised caller condition before
            // ParseCondition handles the clause, and GetRecordCount repeats this exactly.
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1900_2_44 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "");
            }
            else where.Append(" WHERE " + MapColumn("P1900_2_44") + " LIKE '%|" + Lang + "|%'");

            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else sort = " ORDER BY " + MapColumn("P1900_2_33") + " DESC";

            var sql = new StringBuilder("SELECT");
            // TOP is only emitted for positive page and pageSize; pageSize -1 reads every matching
            // row.
            if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));

            sql.Append(" " + MapColumn("P1900_2_32"));
            sql.Append("," + MapColumn("P1900_2_33"));
            sql.Append("," + MapColumn("P1900_2_34", Lang));
            sql.Append("," + MapColumn("P1900_2_35"));

            sql.Append("," + MapColumn("P1900_2_38"));
            sql.Append("," + MapColumn("P1900_2_39"));
            sql.Append("," + MapColumn("P1900_2_40"));
            sql.Append("," + MapColumn("P1900_2_45"));

            sql.Append("," + MapColumn("P1900_2_36"));
            sql.Append("," + MapColumn("P1900_2_37"));
            sql.Append("," + MapColumn("P1900_2_41"));
            sql.Append("," + MapColumn("P1900_2_42"));
            sql.Append("," + MapColumn("P1900_2_43"));
            sql.Append(" FROM " + MapTable("O1900_2"));
            sql.Append(where + sort);

            Command.CommandText = sql.ToString();
            int i = 0, j = 0;

            // Page 0 makes this negative, so no rows are skipped.
            int firstOffset = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // Skipping and the stop at a full page apply only when pageSize is not -1. A
                // pageSize of 0 stops at the first kept row and returns an empty table.
                if (pageSize != -1)
                {
                    if (i < firstOffset)
                    {
                        ++i;
                        continue;
                    }
                    if (j == pageSize) break;
                }

                DataRow row = ds.NewRow();
                int k = 0;
                // Row values are copied by ordinal in the SELECT order, so the grouping here must
                // match the column list above.
                row["P1900_2_32"] = DataReader[k++];
                row["P1900_2_33"] = DataReader[k++];
                row["P1900_2_34"] = DataReader[k++];
                row["P1900_2_35"] = DataReader[k++];

                row["P1900_2_38"] = DataReader[k++];
                row["P1900_2_39"] = DataReader[k++];
                row["P1900_2_40"] = DataReader[k++];
                row["P1900_2_45"] = DataReader[k++];

                row["P1900_2_36"] = DataReader[k++];
                row["P1900_2_37"] = DataReader[k++];
                row["P1900_2_41"] = DataReader[k++];
                row["P1900_2_42"] = DataReader[k++];
                row["P1900_2_43"] = DataReader[k++];

                ds.Rows.Add(row);

                j++;
            }
            DataReader.Close();

            return ds;
        }



        /// <summary>
        /// Returns the total matching rows for the same language filter and condition as List, so
        /// callers can work out page counts. The scalar goes through Convert.ToInt32 because the
        /// provider may return a numeric type other than int.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            var where = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1900_2_44 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "");
            }
            else where.Append(" WHERE " + MapColumn("P1900_2_44") + " LIKE '%|" + Lang + "|%'");

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1900_2") + where;
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
