/*
 * Reads and writes the records of table O2218_12 through the shared Command and DataReader of
 * OleDbBase, passing every id through MapColumn, MapTable or MapType before it reaches the SQL.
 * Lookups turn a GUID (P2218_12_28) into the inner int ID (P2218_12_29) and back, and Get also
 * accepts a P2218_12_340 value. Modify copies some changed columns into the O2218_13 rows keyed by
 * the record's GUID before it updates the record itself, and adds the current Lang to the
 * pipe-separated list in P2218_12_31, which Add seeds. List and GetRecordCount share
 * BuildCondition, so both see only the records whose language list holds Lang. Every method clears
 * the command's parameters before it binds its own, because one Command serves every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using QuanoRen.PictureModule.Dal;

namespace QuanoRen.PictureModule.OleDb
{
    public class Sex : OleDbBase, QuanoRen.PictureModule.Dal.ISex, IDalBase
    {
        #region ISex Members

        /// <summary>
        /// Returns 0 when no record has the GUID, because ExecuteScalar gives null for an empty
        /// result.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            // OleDb binds ? placeholders by position and ignores the parameter name, so this
            // single parameter fills the single ? in the WHERE.
            Command.Parameters.Add("@P2218_12_28", MapType("P2218_12_28")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2218_12_29") + " FROM " + MapTable("O2218_12") +
            " WHERE " + MapColumn("P2218_12_28") + "=?";
            object result = Command.ExecuteScalar();
            if (result == null)
            {
                return 0;
            }
            return (int)result;
        }

        /// <summary>
        /// Returns Guid.Empty when no record has this inner ID.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_12_29", MapType("P2218_12_29")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2218_12_28") + " FROM " + MapTable("O2218_12") +
            " WHERE " + MapColumn("P2218_12_29") + "=?";
            object result = Command.ExecuteScalar();
            if (result == null)
            {
                return Guid.Empty;
            }
            return (Guid)result;
        }

        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            // TOP 1 keeps only the first row, so a value that several records match still yields
            // one dictionary.
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P2218_12_28"));
            sb.Append("," + MapColumn("P2218_12_29"));
            sb.Append("," + MapColumn("P2218_12_30", Lang));
            sb.Append("," + MapColumn("P2218_12_338"));
            sb.Append("," + MapColumn("P2218_12_339"));
            sb.Append("," + MapColumn("P2218_12_340"));
            sb.Append("," + MapColumn("P2218_12_341"));
            sb.Append(" FROM " + MapTable("O2218_12"));
            bool found = false;
            if (id is string)
            {
                // Concatenating here leaves sb unchanged, so the fallback below can still append
                // its own WHERE to the bare SELECT.
                Command.CommandText = sb + " WHERE " + MapColumn("P2218_12_340") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_12_340", MapType("P2218_12_340")).Value = id;
                DataReader = Command.ExecuteReader();
                // If no record has this P2218_12_340 value, the string is retried as a GUID when
                // it has GUID form (braces and hyphens optional) or as an inner ID when it is all
                // digits, and any other string returns null. For example, "42" finds nothing here,
                // passes the digit test and stays a string, so it is looked up against
                // P2218_12_29.
                if (DataReader.HasRows != true)
                {
                    DataReader.Close();
                    if (System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\d+$"))
                    {
                        return null;
                    }
                }
                else
                {
                    // The open reader already holds the match, so the second query is skipped.
                    found = true;
                }
            }
            if (!found)
            {
                // Ids that are not Guid, such as an int or a digit string, are matched against the
                // inner-ID column.
                if (id is Guid)
                {
                    sb.Append(" WHERE " + MapColumn("P2218_12_28") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_12_28", MapType("P2218_12_28")).Value = id;
                }
                else
                {
                    sb.Append(" WHERE " + MapColumn("P2218_12_29") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_12_29", MapType("P2218_12_29")).Value = id;
                }
                Command.CommandText = sb.ToString();
                DataReader = Command.ExecuteReader();
                if (DataReader.HasRows != true)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // The ordinals follow the SELECT order above, so adding or moving a column there means
            // changing these reads as well.
            DataReader.Read();
            int j = 0;
            result["P2218_12_28"] = DataReader[j++];
            result["P2218_12_29"] = DataReader[j++];
            result["P2218_12_30"] = DataReader[j++];
            result["P2218_12_338"] = DataReader[j++];
            result["P2218_12_339"] = DataReader[j++];
            // Where no P2218_12_340 value is stored, callers get the inner ID (ordinal 1) in its
            // place.
            result["P2218_12_340"] = DataReader[j] == DBNull.Value ? DataReader[1] : DataReader[j];
            j++;
            result["P2218_12_341"] = DataReader[j++];
            DataReader.Close();
            return result;
        }

        /// <summary>
        /// Puts P2218_12_31 into the caller's dictionary, so the call changes item and throws
        /// ArgumentException if item already holds that key. The one-item list "|" + Lang + "|"
        /// marks the record as written in the current language.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            item.Add("P2218_12_31", "|" + Lang + "|");
            StringBuilder fieldBuilder = new StringBuilder();
            StringBuilder valueBuilder = new StringBuilder();
            Command.Parameters.Clear();
            this.PrepareParameters(fieldBuilder, valueBuilder, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2218_12") + "(" + fieldBuilder + ") VALUES(" + valueBuilder + ")";
            Command.ExecuteNonQuery();
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            // The GUID is read before anything changes, because it keys the O2218_13 rows updated
            // below.
            Guid guid = GetGuidFromInnerID(id);
            Command.Parameters.Clear();
            string fields = null;
            // Each pair maps a key in changes to the O2218_13 column that receives a copy. Only
            // the first key carries Lang, for example "P2218_12_30en" when Lang is "en", and its
            // target is the only column mapped with Lang (k == 0 below).
            string[,] copies = { { "P2218_12_30" + Lang, "P2218_13_72" }, { "P2218_12_338", "P2218_13_300" }, { "P2218_12_339", "P2218_13_301" }, { "P2218_12_340", "P2218_13_302" }, { "P2218_12_341", "P2218_13_303" } };
            for (int k = 0; k < copies.GetLength(0); k++)
            {
                if (changes.ContainsKey(copies[k, 0]))
                {
                    Command.Parameters.Add("@" + copies[k, 1], MapType(copies[k, 1])).Value = changes[copies[k, 0]];
                    if (fields != null)
                    {
                        fields += ",";
                    }
                    fields += (k == 0 ? MapColumn(copies[k, 1], Lang) : MapColumn(copies[k, 1])) + "=?";
                }
            }
            // O2218_13 is updated only when at least one pair's key is in changes. The GUID
            // parameter is added after the SET parameters because the WHERE's ? comes last.
            if (fields != null)
            {
                Command.Parameters.Add("@P2218_13_44", MapType("P2218_13_44")).Value = guid;
                Command.CommandText = "UPDATE " + MapTable("O2218_13") + " SET " + fields +
                " WHERE " + MapColumn("P2218_13_44") + "=?";
                Command.ExecuteNonQuery();
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_12_29", MapType("P2218_12_29")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2218_12_31") + " FROM " + MapTable("O2218_12") + " WHERE " + MapColumn("P2218_12_29") + "=?";
            // Convert.ToString turns a null or DBNull result into an empty string, so the Contains
            // check still runs.
            string languages = Convert.ToString(Command.ExecuteScalar());
            // Adds the current language when the list lacks it: "|en|" with Lang "zh" becomes
            // "|en|zh|". This writes into the caller's changes.
            if (!languages.Contains("|" + Lang + "|"))
            {
                changes["P2218_12_31"] = languages + Lang + "|";
            }
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O2218_12") + " SET ");
            Command.Parameters.Clear();
            // The WHERE parameter is added after PrepareParameters so that its position follows
            // every SET parameter.
            this.PrepareParameters(sb, changes);
            Command.Parameters.Add("@P2218_12_29", MapType("P2218_12_29")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P2218_12_29") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes only the O2218_12 row; no O2218_13 row is touched here.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O2218_12") + " WHERE " + MapColumn("P2218_12_29") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_12_29", MapType("P2218_12_29")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// page and pageSize select a window: TOP page*pageSize rows are fetched, the first
        /// (page-1)*pageSize are skipped while reading, and at most pageSize are kept. For example,
        /// page 3 with pageSize 10 fetches 30 rows and keeps rows 21 to 30.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable returnCol = new DataTable();
            returnCol.Columns.Add("P2218_12_28", MapCSType("P2218_12_28"));
            returnCol.Columns.Add("P2218_12_29", MapCSType("P2218_12_29"));
            returnCol.Columns.Add("P2218_12_30", MapCSType("P2218_12_30"));
            returnCol.Columns.Add("P2218_12_338", MapCSType("P2218_12_338"));
            returnCol.Columns.Add("P2218_12_339", MapCSType("P2218_12_339"));
            returnCol.Columns.Add("P2218_12_340", MapCSType("P2218_12_340"));
            returnCol.Columns.Add("P2218_12_341", MapCSType("P2218_12_341"));
            // BuildCondition clears the parameters and binds the language pattern, so it must run
            // before anything else is bound to the command.
            StringBuilder conditionBuilder = this.BuildCondition(condition);
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                sort = " ORDER BY " + MapColumn("P2218_12_29") + " ASC";
            }
            StringBuilder builder = new StringBuilder("SELECT");
            // Without a positive page and a positive pageSize there is no TOP, and every matching
            // row is read.
            if (page > 0 && pageSize > 0)
            {
                builder.Append(" TOP " + (page * pageSize));
            }
            builder.Append(" " + MapColumn("P2218_12_28"));
            builder.Append("," + MapColumn("P2218_12_29"));
            builder.Append("," + MapColumn("P2218_12_30", Lang));
            builder.Append("," + MapColumn("P2218_12_338"));
            builder.Append("," + MapColumn("P2218_12_339"));
            builder.Append("," + MapColumn("P2218_12_340"));
            builder.Append("," + MapColumn("P2218_12_341"));
            builder.Append(" FROM " + MapTable("O2218_12"));
            builder.Append(conditionBuilder + sort);
            Command.CommandText = builder.ToString();
            int counter = 0;
            int ignore = 0;
            int takeOut = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both the skipping and the stop, so every row is
                // returned. A pageSize of 0 returns an empty table. Page 0 with a positive
                // pageSize keeps the first pageSize rows, because takeOut is then negative.
                if (pageSize != -1)
                {
                    if (counter < takeOut)
                    {
                        counter++;
                        continue;
                    }
                    if (ignore == pageSize)
                    {
                        break;
                    }
                }
                DataRow row = returnCol.NewRow();
                int j = 0;
                row["P2218_12_28"] = DataReader[j++];
                row["P2218_12_29"] = DataReader[j++];
                row["P2218_12_30"] = DataReader[j++];
                row["P2218_12_338"] = DataReader[j++];
                row["P2218_12_339"] = DataReader[j++];
                // Same fallback as in Get: where no P2218_12_340 value is stored, the inner ID is
                // shown.
                row["P2218_12_340"] = DataReader[j] == DBNull.Value ? DataReader[1] : DataReader[j];
                j++;
                row["P2218_12_341"] = DataReader[j++];
                returnCol.Rows.Add(row);
                ignore++;
            }
            DataReader.Close();
            return returnCol;
        }

        public int GetRecordCount(string condition)
        {
            StringBuilder builder = this.BuildCondition(condition);
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_12") + builder;
            // Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>The WHERE of List and GetRecordCount: the records of the language, with the caller's condition.</summary>
        private StringBuilder BuildCondition(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder builder = new StringBuilder(" WHERE " + MapColumn("P2218_12_31") + " LIKE ?");
            // The pattern matches Lang only as a whole item of the pipe list: with Lang "zh",
            // "|en|zh|" matches.
            Command.Parameters.Add("@P2218_12_31", MapType("P2218_12_31")).Value = "%|" + Lang + "|%";
            if (!string.IsNullOrEmpty(condition))
            {
                // The parentheses keep an OR inside the caller's condition from escaping the AND
                // with the language test.
                StringBuilder where = new StringBuilder("(" + condition + ")");
                this.ParseCondition(where, "");
                builder.Append(" AND " + where);
            }
            return builder;
        }

        #endregion

        #region IDalBase Members

        /// <summary>
        /// This explicit implementation passes reads and writes through to the CheckRight member
        /// inherited from OleDbBase.
        /// </summary>
        bool IDalBase.CheckRight { get { return CheckRight; } set { CheckRight = value; } }

        #endregion
    }
}
