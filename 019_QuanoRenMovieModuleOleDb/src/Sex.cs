/*
 * Reads and writes the records of the table mapped from O1998_4 through the Command and DataReader
 * inherited from OleDbBase. Logical keys such as P1998_4_25 are turned into real column, table and
 * type names by MapColumn, MapTable and MapType. Each method clears the shared command's
 * parameters before it binds its own, and every method that opens DataReader closes it on each of
 * its return paths. Records carry the languages they exist in as a pipe-delimited list in
 * P1998_4_28: Add starts it, Modify extends it, and List and GetRecordCount filter on it. Modify
 * also writes Lang-mapped values into O1998_5, keyed by the record's P1998_4_25 value.
 */
using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Data.OleDb;

namespace QuanoRen.MovieModule.OleDb
{
    /// <summary>
    /// Implements Dal.ISex and IDalBase on top of OleDbBase; Command, DataReader, Lang and
    /// CheckRight all come from the base class.
    /// </summary>
    public class Sex : OleDbBase, Dal.ISex, IDalBase
    {
        /// <summary>
        /// Gets inner id of item based on its guid
        /// </summary>
        /// <param name="guid">GUID of item</param>
        /// <returns></returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Parameters are cleared first because every method here uses the same command object,
            // and it still holds the previous call's bindings.
            Command.Parameters.Clear();

            // Data Table : QuanoRen - Movie Sex
            Command.Parameters.Add("@P1998_4_25", MapType("P1998_4_25")).Value = guid;
            // OleDb binds ? placeholders by position, so the single parameter added above fills
            // this one whatever its name.
            Command.CommandText = "SELECT " + MapColumn("P1998_4_26") + " FROM " + MapTable("O1998_4") +
                                  " WHERE " + MapColumn("P1998_4_25") + "=?";
            var result = Command.ExecuteScalar();
            // ExecuteScalar yields null when no row matches, which is reported as 0; a match is
            // cast directly to int.
            if (result == null)
                return 0;
            else
                return (int)result;
        }

        /// <summary>
        /// Gets GUID of item based on its inner id
        /// </summary>
        /// <param name="id">Inner id of item</param>
        /// <returns></returns>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();

            // Data Table : QuanoRen - Movie Sex
            Command.Parameters.Add("@P1998_4_26", MapType("P1998_4_26")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_4_25") + " FROM " + MapTable("O1998_4") +
                                  " WHERE " + MapColumn("P1998_4_26") + "=?";
            var result = this.Command.ExecuteScalar();
            // No matching row gives Guid.Empty rather than an exception.
            if (result == null)
                return Guid.Empty;
            else
                return (Guid)result;
        }

        /// <summary>
        /// Gets information of a record
        /// </summary>
        /// <param name="id">Id (GUID/Integer/String) of the item to get</param>
        /// <returns>Item(s) that matches the given criteria</returns>
        public System.Collections.Generic.Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();

            // The column order is fixed and must match the index-based reads below; P1998_4_27 is
            // mapped with the current Lang.
            StringBuilder sb = new StringBuilder(System.String.Concat("SELECT TOP 1",
                " ", MapColumn("P1998_4_25"),
                ",", MapColumn("P1998_4_26"),
                ",", MapColumn("P1998_4_27", this.Lang),
                ",", MapColumn("P1998_4_292"),
                ",", MapColumn("P1998_4_293"),
                ",", MapColumn("P1998_4_294"),
                ",", MapColumn("P1998_4_295"), 
                " FROM ", MapTable("O1998_4")));
            bool found = false;
            // A string id is first tried as a value of P1998_4_294, and it is reinterpreted only
            // if that query finds nothing.
            if (id is string)
            {
                // Data Table : QuanoRen - Movie Sex
                Command.CommandText = String.Concat(sb, " WHERE ", MapColumn("P1998_4_294"), "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_4_294", MapType("P1998_4_294")).Value = id;
                DataReader = Command.ExecuteReader();
                if (DataReader.HasRows)
                    found = true;
                else
                {
                    // The empty reader is closed before a second query runs on the same command.
                    DataReader.Close();
                    // A GUID-shaped string, with or without braces and hyphens, becomes a Guid and
                    // is looked up by P1998_4_25. An all-digit string such as "42" stays a string
                    // and falls through to the P1998_4_26 lookup, and any other string returns
                    // null.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                        id = new Guid(id.ToString());
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                        return null;
                }
            }
            if (!found)
            {
                // Guid ids match P1998_4_25; every other id, including ints and digit strings,
                // matches P1998_4_26.
                if (id is Guid)
                {
                    // Data Table : QuanoRen - Movie Sex
                    sb.Append(" WHERE " + MapColumn("P1998_4_25") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_4_25", MapType("P1998_4_25")).Value = id;
                }
                else
                {
                    // Data Table : QuanoRen - Movie Sex
                    sb.Append(" WHERE " + MapColumn("P1998_4_26") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_4_26", MapType("P1998_4_26")).Value = id;
                }
                Command.CommandText = sb.ToString();
                DataReader = Command.ExecuteReader();
                // No row for the chosen key returns null, the same result as an unrecognised
                // string.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Only the first row is read, which is all that TOP 1 can return.
            DataReader.Read();
            int i = 0;

            // Data Table : QuanoRen - Movie Sex
            dic["P1998_4_25"] = DataReader[i++];
            dic["P1998_4_26"] = DataReader[i++];
            dic["P1998_4_27"] = DataReader[i++];
            dic["P1998_4_292"] = DataReader[i++];
            dic["P1998_4_293"] = DataReader[i++];
            // When P1998_4_294 is DBNull, column 1 (the P1998_4_26 value) is used instead, so a
            // missing P1998_4_294 reads as the record's inner id.
            dic["P1998_4_294"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
            // The index is advanced separately because the conditional above reads index i twice.
            i++;
            dic["P1998_4_295"] = DataReader[i++];
            DataReader.Close();
            return dic;
        }

        /// <summary>
        /// Adds a record
        /// </summary>
        /// <param name="item">Values of record to add</param>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // Marks the new record as existing in the current language, e.g. "|en|" when Lang is
            // "en". This changes the caller's dictionary in place, and Dictionary.Add throws if
            // P1998_4_28 was already supplied.
            item.Add("P1998_4_28", "|" + this.Lang + "|");
            var name = new StringBuilder();
            var value = new StringBuilder();

            // PrepareParameters receives item with the language marker already added, so the
            // marker is part of the insert.
            base.PrepareParameters(name, value, item);
            // Data Table : QuanoRen - Movie Sex
            Command.CommandText = System.String.Concat("INSERT INTO ", MapTable("O1998_4"), "(", name, ") VALUES(", value, ")");

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Modifies a record
        /// </summary>
        /// <param name="id">Internal id of item to modify</param>
        /// <param name="changes">Values of columns to change</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {

            Command.Parameters.Clear();

            // set stays null until some O1998_5 column is changed, so the O1998_5 update below
            // runs only when there is at least one.
            string set = null;

            // The value is looked up under P1998_4_27 with Lang appended, e.g. key "P1998_4_27en"
            // when Lang is "en", and is written to P1998_5_69 mapped for that Lang.
            if (changes.ContainsKey("P1998_4_27" + this.Lang))
            {
                Command.Parameters.Add("@P1998_5_69", MapType("P1998_5_69")).Value = changes["P1998_4_27" + this.Lang];
                set = MapColumn("P1998_5_69", this.Lang) + "=?";
            }
            // Each later column adds a comma only when set already has content. Parameters are
            // added in the same order as their ? placeholders because OleDb binds them by
            // position.
            if (changes.ContainsKey("P1998_4_292"))
            {
                Command.Parameters.Add("@P1998_5_257", MapType("P1998_5_257")).Value = changes["P1998_4_292"];
                if (set != null)
                    set += ",";
                set += MapColumn("P1998_5_257") + "=?";
            }
            if (changes.ContainsKey("P1998_4_293"))
            {
                Command.Parameters.Add("@P1998_5_258", MapType("P1998_5_258")).Value = changes["P1998_4_293"];
                if (set != null)
                    set += ",";
                set += MapColumn("P1998_5_258") + "=?";
            }
            if (changes.ContainsKey("P1998_4_294"))
            {
                Command.Parameters.Add("@P1998_5_259", MapType("P1998_5_259")).Value = changes["P1998_4_294"];
                if (set != null)
                    set += ",";
                set += MapColumn("P1998_5_259") + "=?";
            }
            if (changes.ContainsKey("P1998_4_295"))
            {
                Command.Parameters.Add("@P1998_5_260", MapType("P1998_5_260")).Value = changes["P1998_4_295"];
                if (set != null)
                    set += ",";
                set += MapColumn("P1998_5_260") + "=?";
            }

            if (set != null)
            {
                Command.CommandText = System.String.Concat("SELECT TOP 1 ",
                       MapColumn("P1998_4_25"), " FROM ", MapTable("O1998_4"), " WHERE ", MapColumn("P1998_4_26"),
                       "=", id);
                // The record's P1998_4_25 value, found by its inner id, is added as the last
                // parameter so it fills the final ? in the WHERE clause of the O1998_5 update.
                Command.Parameters.Add("@P1998_5_41", MapType("P1998_5_41")).Value = Command.ExecuteScalar();

                Command.CommandText = System.String.Concat("UPDATE ", MapTable("O1998_5"), " SET ", set, " WHERE ",
                    MapColumn("P1998_5_41"), "=?");

                Command.ExecuteNonQuery();
            }

            // Data Table : QuanoRen - Movie Sex
            Command.Parameters.Clear();
            // The O1998_5 bindings are discarded first, and only id is bound for reading back the
            // language list.
            Command.Parameters.Add("@P1998_4_26", MapType("P1998_4_26")).Value = id;
            Command.CommandText = String.Concat("SELECT ", MapColumn("P1998_4_28"), " FROM ", MapTable("O1998_4"),
                " WHERE ", MapColumn("P1998_4_26"), "=?");
            // Convert.ToString turns a null or DBNull result into an empty string, so the Contains
            // check below does not throw.
            string data = Convert.ToString(Command.ExecuteScalar());
            // If the current language is missing it is appended, e.g. "|en|" with Lang "fr"
            // becomes "|en|fr|". Like Add, this throws if changes already holds P1998_4_28.
            if (!data.Contains("|" + this.Lang + "|"))
                changes.Add("P1998_4_28", data + this.Lang + "|");

            #region Update Sex Item
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1998_4") + " SET ");
            Command.Parameters.Clear();
            base.PrepareParameters(sb, changes);
            // id is added after PrepareParameters so it fills the trailing ? of the WHERE clause,
            // after all the SET placeholders.
            Command.Parameters.Add("@P1998_4_26", MapType("P1998_4_26")).Value = id;
            // Data Table : QuanoRen - Movie Sex
            Command.CommandText = System.String.Concat(sb, " WHERE ", MapColumn("P1998_4_26"), "=?");
            Command.ExecuteNonQuery();
            #endregion
        }

        /// <summary>
        /// Deletes a record
        /// </summary>
        /// <param name="id">Internal id of item to delete</param>
        public void Delete(int id)
        {
            // Data Table : QuanoRen - Movie Sex
            Command.CommandText = String.Concat("DELETE FROM ", MapTable("O1998_4"), " WHERE ",MapColumn("P1998_4_26"), "=?");
            // Setting CommandText before clearing parameters is harmless, since nothing runs until
            // ExecuteNonQuery.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_4_26", MapType("P1998_4_26")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Retrieves list of items
        /// </summary>
        /// <param name="page">Page number</param>
        /// <param name="pageSize">Records per page</param>
        /// <param name="condition">Filtering condition</param>
        /// <param name="sort">Sorting fields</param>
        /// <returns>List of selected records</returns>
        public DataTable List(int page, int pageSize, string condition,  string sort)
        {
            // The default columns of table
            var dt = new DataTable();
            // Data Table : QuanoRen - Movie Sex
            dt.Columns.Add("P1998_4_25", MapCSType("P1998_4_25"));
            // Data Table : QuanoRen - Movie Sex
            dt.Columns.Add("P1998_4_26", MapCSType("P1998_4_26"));
            // Data Table : QuanoRen - Movie Sex
            dt.Columns.Add("P1998_4_27", MapCSType("P1998_4_27"));
            // Data Table : QuanoRen - Movie Sex
            dt.Columns.Add("P1998_4_292", MapCSType("P1998_4_292"));
            // Data Table : QuanoRen - Movie Sex
            dt.Columns.Add("P1998_4_293", MapCSType("P1998_4_293"));
            // Data Table : QuanoRen - Movie Sex
            dt.Columns.Add("P1998_4_294", MapCSType("P1998_4_294"));
            // Data Table : QuanoRen - Movie Sex
            dt.Columns.Add("P1998_4_295", MapCSType("P1998_4_295"));

            Command.Parameters.Clear();

            StringBuilder conditionBuilder = new StringBuilder();
            // Only records whose P1998_4_28 list contains the current language are listed. The
            // caller's condition is wrapped in parentheses so an OR inside it cannot bypass the
            // language filter, and ParseCondition then processes the whole clause.
            if (!string.IsNullOrEmpty(condition))
            {
                conditionBuilder.Append(
                    " WHERE P1998_4_28 LIKE '%|" + this.Lang + "|%' AND ");
                conditionBuilder.Append("(" + condition + ")");
                base.ParseCondition(conditionBuilder, "");
            }
            else
                conditionBuilder.Append(" WHERE " + MapColumn("P1998_4_28") + " LIKE '%|" + this.Lang + "|%'");

            // Without a sort, rows come ordered by P1998_4_26 from highest to lowest.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + base.ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1998_4_26") + " DESC";

            // Data Table : QuanoRen - Movie Sex
            StringBuilder sb = new StringBuilder(System.String.Concat("SELECT",
                                                 ((page > 0 && pageSize > 0) ? System.String.Concat(" TOP ", page * pageSize) : ""),
                                                 " ", MapColumn("P1998_4_25"),
                                                 ",", MapColumn("P1998_4_26"),
                                                 ",", MapColumn("P1998_4_27", this.Lang),
                                                 ",", MapColumn("P1998_4_292"),
                                                 ",", MapColumn("P1998_4_293"),
                                                 ",", MapColumn("P1998_4_294"),
                                                 ",", MapColumn("P1998_4_295"), 
                                                 " FROM ", MapTable("O1998_4"), conditionBuilder, sort));
            Command.CommandText = sb.ToString();

            int i = 0;
            int j = 0;
            // start is the number of rows skipped while reading; for page 3 and pageSize 10 it is
            // 20, so rows 21 to 30 are returned.
            int start = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the page limit and returns every
                // row. With page 0 and pageSize 10, start is -10, nothing is skipped and the first
                // 10 rows are returned.
                if (pageSize != -1)
                {
                    if (i < start)
                    {
                        i++;
                        continue;
                    }
                    else if (j == pageSize)
                        break;
                }

                var dr = dt.NewRow();
                int k = 0;
                // Data Table : QuanoRen - Movie Sex
                dr["P1998_4_25"] = DataReader[k++];
                dr["P1998_4_26"] = DataReader[k++];
                dr["P1998_4_27"] = DataReader[k++];
                dr["P1998_4_292"] = DataReader[k++];
                dr["P1998_4_293"] = DataReader[k++];
                // Uses the same null fallback to column 1 (P1998_4_26) as Get.
                dr["P1998_4_294"] = DataReader[k] == DBNull.Value ? DataReader[1] : DataReader[k];
                k++;
                dr["P1998_4_295"] = DataReader[k++];
                dt.Rows.Add(dr);
                j++;
            }
            DataReader.Close();
            return dt;
        }

        /// <summary>
        /// Returns count of records available in data source
        /// </summary>
        /// <param name="condition">Filtering condition</param>
        /// <returns></returns>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            StringBuilder sb = new StringBuilder();
            // Builds the same language filter and condition wrapping as List, so the count matches
            // the unpaged list.
            if (!string.IsNullOrEmpty(condition))
            {
                sb.Append(
                    " WHERE P1998_4_28 LIKE '%|" + this.Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                base.ParseCondition(sb, "");
            }
            else
                sb.Append(" WHERE " + MapColumn("P1998_4_28") + " LIKE '%|" + this.Lang + "|%'");

            // Data Table : QuanoRen - Movie Sex
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_4") + sb;
            // Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// This explicit IDalBase implementation forwards to the base property, so reading or
        /// setting it through the interface uses the same flag as OleDbBase.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
