/*
 * Reads and writes the records of table O2218_11 over OleDb, using the Command and DataReader that
 * OleDbBase shares with every method. Each method therefore clears the parameters before adding
 * its own, and closes any reader it opens before it returns. OleDb binds ? markers by position, so
 * parameters are added in the same order as their markers appear in the SQL. List and
 * GetRecordCount share BuildCondition, which keeps only records whose P2218_11_27 list holds the
 * current Lang; Add and Modify write that list. Modify also copies some changed values onto the
 * O2218_13 rows that hold this record's guid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using QuanoRen.PictureModule.Dal;

namespace QuanoRen.PictureModule.OleDb
{
    public class Language : OleDbBase, QuanoRen.PictureModule.Dal.ILanguage, IDalBase
    {
        #region ILanguage Members

        /// <summary>
        /// Returns the P2218_11_25 value of the record with this guid, or 0 when no row matches,
        /// because ExecuteScalar then gives null.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_11_24", MapType("P2218_11_24")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2218_11_25") + " FROM " + MapTable("O2218_11") +
            " WHERE " + MapColumn("P2218_11_24") + "=?";
            object result = Command.ExecuteScalar();
            if (result == null)
            {
                return 0;
            }
            return (int)result;
        }

        /// <summary>
        /// Returns Guid.Empty when no record has this inner id, because ExecuteScalar then gives
        /// null.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_11_25", MapType("P2218_11_25")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2218_11_24") + " FROM " + MapTable("O2218_11") +
            " WHERE " + MapColumn("P2218_11_25") + "=?";
            object result = Command.ExecuteScalar();
            if (result == null)
            {
                return Guid.Empty;
            }
            return (Guid)result;
        }

        /// <summary>
        /// Takes an int inner id, a Guid or a string. A string is first matched against
        /// P2218_11_332. If no row has it, a string shaped like a GUID (braces and hyphens
        /// optional) becomes a Guid, a string of digits is kept and matched against P2218_11_25,
        /// and any other string gives null. Example: "17" with no P2218_11_332 match is looked up
        /// as P2218_11_25 = "17".
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            // Built without a WHERE, so that the string lookup and the fallback lookup can each
            // append their own.
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P2218_11_24"));
            sb.Append("," + MapColumn("P2218_11_25"));
            sb.Append("," + MapColumn("P2218_11_26", Lang));
            sb.Append("," + MapColumn("P2218_11_330"));
            sb.Append("," + MapColumn("P2218_11_331"));
            sb.Append("," + MapColumn("P2218_11_332"));
            sb.Append("," + MapColumn("P2218_11_333"));
            sb.Append(" FROM " + MapTable("O2218_11"));
            bool found = false;
            if (id is string)
            {
                // CommandText is composed from sb without changing it, so sb is still bare if the
                // fallback query runs.
                Command.CommandText = sb + " WHERE " + MapColumn("P2218_11_332") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_11_332", MapType("P2218_11_332")).Value = id;
                DataReader = Command.ExecuteReader();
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
                    // The reader stays open and positioned before its row, and the shared read
                    // below uses it.
                    found = true;
                }
            }
            if (!found)
            {
                if (id is Guid)
                {
                    sb.Append(" WHERE " + MapColumn("P2218_11_24") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_11_24", MapType("P2218_11_24")).Value = id;
                }
                else
                {
                    sb.Append(" WHERE " + MapColumn("P2218_11_25") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_11_25", MapType("P2218_11_25")).Value = id;
                }
                Command.CommandText = sb.ToString();
                DataReader = Command.ExecuteReader();
                if (DataReader.HasRows != true)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Values are read by position, so this order must match the SELECT list built above
            // exactly.
            DataReader.Read();
            int j = 0;
            result["P2218_11_24"] = DataReader[j++];
            result["P2218_11_25"] = DataReader[j++];
            result["P2218_11_26"] = DataReader[j++];
            result["P2218_11_330"] = DataReader[j++];
            result["P2218_11_331"] = DataReader[j++];
            // An empty P2218_11_332 falls back to column 1, the P2218_11_25 value, so the caller
            // gets a key that Get accepts.
            result["P2218_11_332"] = DataReader[j] == DBNull.Value ? DataReader[1] : DataReader[j];
            j++;
            result["P2218_11_333"] = DataReader[j++];
            DataReader.Close();
            return result;
        }

        public void Add(Dictionary<string, object> item)
        {
            // Marks the new record as present in the current language. This changes the caller's
            // dictionary, and item.Add throws if the caller already set P2218_11_27.
            item.Add("P2218_11_27", "|" + Lang + "|");
            StringBuilder fieldBuilder = new StringBuilder();
            StringBuilder valueBuilder = new StringBuilder();
            Command.Parameters.Clear();
            this.PrepareParameters(fieldBuilder, valueBuilder, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2218_11") + "(" + fieldBuilder + ") VALUES(" + valueBuilder + ")";
            Command.ExecuteNonQuery();
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            // The guid is read first because the O2218_13 rows to update are found by it, not by
            // the inner id.
            Guid guid = GetGuidFromInnerID(id);
            Command.Parameters.Clear();
            string fields = null;
            // Pairs a key in changes with the O2218_13 column that receives the same value. The
            // first key carries Lang as a suffix, and its target column is mapped with Lang.
            string[,] copies = { { "P2218_11_26" + Lang, "P2218_13_70" }, { "P2218_11_330", "P2218_13_304" }, { "P2218_11_331", "P2218_13_305" }, { "P2218_11_332", "P2218_13_306" }, { "P2218_11_333", "P2218_13_307" } };
            for (int k = 0; k < copies.GetLength(0); k++)
            {
                if (changes.ContainsKey(copies[k, 0]))
                {
                    Command.Parameters.Add("@" + copies[k, 1], MapType(copies[k, 1])).Value = changes[copies[k, 0]];
                    if (fields != null)
                    {
                        fields += ",";
                    }
                    // Example: if only P2218_11_330 and P2218_11_333 changed, fields holds the
                    // mapped P2218_13_304 and P2218_13_307, each with =?, comma separated, and the
                    // parameters are in the same order.
                    fields += (k == 0 ? MapColumn(copies[k, 1], Lang) : MapColumn(copies[k, 1])) + "=?";
                }
            }
            // Skipped when none of the copied keys changed, so O2218_13 is touched only when
            // needed.
            if (fields != null)
            {
                // Added last because its marker is the last one in the UPDATE.
                Command.Parameters.Add("@P2218_13_43", MapType("P2218_13_43")).Value = guid;
                Command.CommandText = "UPDATE " + MapTable("O2218_13") + " SET " + fields +
                " WHERE " + MapColumn("P2218_13_43") + "=?";
                Command.ExecuteNonQuery();
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_11_25", MapType("P2218_11_25")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2218_11_27") + " FROM " + MapTable("O2218_11") + " WHERE " + MapColumn("P2218_11_25") + "=?";
            // Convert.ToString gives an empty string when the record or its list is missing.
            string languages = Convert.ToString(Command.ExecuteScalar());
            if (!languages.Contains("|" + Lang + "|"))
            {
                // Example: "|a|" with Lang b becomes "|a|b|", so that BuildCondition's LIKE
                // "%|b|%" finds the record from then on.
                changes["P2218_11_27"] = languages + Lang + "|";
            }
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O2218_11") + " SET ");
            Command.Parameters.Clear();
            this.PrepareParameters(sb, changes);
            // Added after the SET parameters from PrepareParameters, matching the WHERE marker at
            // the end.
            Command.Parameters.Add("@P2218_11_25", MapType("P2218_11_25")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P2218_11_25") + "=?";
            Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O2218_11") + " WHERE " + MapColumn("P2218_11_25") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_11_25", MapType("P2218_11_25")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Pages by asking for the TOP page*pageSize rows and then skipping the first
        /// (page-1)*pageSize rows in the reader. Example: page 3 with pageSize 10 gives TOP 30,
        /// skips 20 and keeps 10. With pageSize -1 there is no TOP and every row is kept.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable returnCol = new DataTable();
            returnCol.Columns.Add("P2218_11_24", MapCSType("P2218_11_24"));
            returnCol.Columns.Add("P2218_11_25", MapCSType("P2218_11_25"));
            returnCol.Columns.Add("P2218_11_26", MapCSType("P2218_11_26"));
            returnCol.Columns.Add("P2218_11_330", MapCSType("P2218_11_330"));
            returnCol.Columns.Add("P2218_11_331", MapCSType("P2218_11_331"));
            returnCol.Columns.Add("P2218_11_332", MapCSType("P2218_11_332"));
            returnCol.Columns.Add("P2218_11_333", MapCSType("P2218_11_333"));
            // Called before the SELECT is built: it clears the parameters and adds the language
            // parameter, which must stay in place for the query below.
            StringBuilder conditionBuilder = this.BuildCondition(condition);
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // Without a sort, records come in ascending inner id order.
                sort = " ORDER BY " + MapColumn("P2218_11_25") + " ASC";
            }
            StringBuilder builder = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
            {
                builder.Append(" TOP " + (page * pageSize));
            }
            builder.Append(" " + MapColumn("P2218_11_24"));
            builder.Append("," + MapColumn("P2218_11_25"));
            builder.Append("," + MapColumn("P2218_11_26", Lang));
            builder.Append("," + MapColumn("P2218_11_330"));
            builder.Append("," + MapColumn("P2218_11_331"));
            builder.Append("," + MapColumn("P2218_11_332"));
            builder.Append("," + MapColumn("P2218_11_333"));
            builder.Append(" FROM " + MapTable("O2218_11"));
            builder.Append(conditionBuilder + sort);
            Command.CommandText = builder.ToString();
            int counter = 0;
            int ignore = 0;
            int takeOut = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (counter < takeOut)
                    {
                        counter++;
                        continue;
                    }
                    // ignore counts the rows already kept and ends the loop once a page is full.
                    if (ignore == pageSize)
                    {
                        break;
                    }
                }
                DataRow row = returnCol.NewRow();
                int j = 0;
                row["P2218_11_24"] = DataReader[j++];
                row["P2218_11_25"] = DataReader[j++];
                row["P2218_11_26"] = DataReader[j++];
                row["P2218_11_330"] = DataReader[j++];
                row["P2218_11_331"] = DataReader[j++];
                // Same fallback as in Get: an empty P2218_11_332 takes the P2218_11_25 value.
                row["P2218_11_332"] = DataReader[j] == DBNull.Value ? DataReader[1] : DataReader[j];
                j++;
                row["P2218_11_333"] = DataReader[j++];
                returnCol.Rows.Add(row);
                ignore++;
            }
            DataReader.Close();
            return returnCol;
        }

        /// <summary>
        /// Uses the same condition as List, so the count matches the full unpaged list.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            StringBuilder builder = this.BuildCondition(condition);
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_11") + builder;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>The WHERE of List and GetRecordCount: the records of the language, with the caller's condition.</summary>
        private StringBuilder BuildCondition(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder builder = new StringBuilder(" WHERE " + MapColumn("P2218_11_27") + " LIKE ?");
            // The pipes around Lang keep one language code from matching inside a longer one in
            // the list.
            Command.Parameters.Add("@P2218_11_27", MapType("P2218_11_27")).Value = "%|" + Lang + "|%";
            if (!string.IsNullOrEmpty(condition))
            {
                StringBuilder where = new StringBuilder("(" + condition + ")");
                this.ParseCondition(where, "");
                builder.Append(" AND " + where);
            }
            return builder;
        }

        #endregion

        #region IDalBase Members

        /// <summary>
        /// Forwards to the CheckRight inherited from OleDbBase.
        /// </summary>
        bool IDalBase.CheckRight { get { return CheckRight; } set { CheckRight = value; } }

        #endregion
    }
}
