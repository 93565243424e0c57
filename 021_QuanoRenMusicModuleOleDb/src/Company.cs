/*
 * Reads and writes rows of the table mapped from O1999_18 through the Command and DataReader
 * inherited from OleDbBase, turning logical names into physical tables, columns and types with
 * MapTable, MapColumn, MapType and MapCSType. Each method clears the shared parameter collection,
 * adds values in the same order as the "?" placeholders in its SQL, and then executes. A row can
 * be reached by the Guid in P1999_18_280 or by the inner id in P1999_18_281. P1999_18_288 holds a
 * pipe-delimited list of Lang values that Add and Modify extend and that List and GetRecordCount
 * filter on. Because the command and reader are shared, one call must finish before the next one
 * starts on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace QuanoRen.MusicModule.OleDb
{
    using System.Text;
    using System.Text.RegularExpressions;
    using Dal;

    /// <summary>
    /// Carries no fields of its own. All query state lives in the base class's Command and
    /// DataReader.
    /// </summary>
    public class Company : OleDbBase, ICompany, IDalBase
    {
        /// <summary>
        /// Returns the P1999_18_281 value for the given Guid, or 0 when ExecuteScalar finds no row.
        /// The unboxing cast only works if the provider returns an Int32.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_18_280", MapType("P1999_18_280")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1999_18_281") + " FROM " + MapTable("O1999_18") + " WHERE " + MapColumn("P1999_18_280") + "=?";

            var dbResult = Command.ExecuteScalar();
            if (dbResult == null)
            {
                return 0;
            }
            return (int)dbResult;
        }

        /// <summary>
        /// Does the reverse lookup of GetInnerIDFromGuid. It returns Guid.Empty when no row
        /// matches, and the cast expects the provider to return a Guid.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_18_281", MapType("P1999_18_281")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_18_280") + " FROM " + MapTable("O1999_18") + " WHERE " + MapColumn("P1999_18_281") + "=?";

            var dbResult = Command.ExecuteScalar();
            if (dbResult == null)
            {
                return Guid.Empty;
            }
            return (Guid)dbResult;
        }

        /// <summary>
        /// Returns one row as a dictionary, or null if nothing matches. A string id is first tried
        /// against P1999_18_420. If that fails, the string is tried as a Guid and then as an inner
        /// id.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> resultItem = new Dictionary<string, object>();
            var sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1999_18_280"));
            sb.Append("," + MapColumn("P1999_18_281"));
            // MapColumn is given Lang for these three columns, so the language in use picks which
            // physical columns are read.
            sb.Append("," + MapColumn("P1999_18_282", Lang));
            sb.Append("," + MapColumn("P1999_18_283", Lang));
            sb.Append("," + MapColumn("P1999_18_284", Lang));
            sb.Append("," + MapColumn("P1999_18_285"));
            sb.Append("," + MapColumn("P1999_18_286"));
            sb.Append("," + MapColumn("P1999_18_287"));
            sb.Append("," + MapColumn("P1999_18_418"));
            sb.Append("," + MapColumn("P1999_18_419"));
            sb.Append("," + MapColumn("P1999_18_420"));
            sb.Append("," + MapColumn("P1999_18_421"));

            sb.Append(" FROM " + MapTable("O1999_18"));
            bool foundByKey = false;
            // A Guid or a non-string id skips the P1999_18_420 lookup and goes straight to the key
            // lookup below.
            if (id is string)
            {
                Command.CommandText = sb + " WHERE " + MapColumn("P1999_18_420") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_18_420", MapType("P1999_18_420")).Value = id;
                // The reader stays open when it has rows, so the shared read code after the if
                // blocks can consume it.
                DataReader = Command.ExecuteReader();
                if (DataReader.HasRows)
                {
                    foundByKey = true;
                }
                else
                {
                    DataReader.Close();
                    // Accepts 32 hex digits in 8-4-4-4-12 groups, with optional hyphens and
                    // optional braces. A match is converted so that the Guid branch below is
                    // taken.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                    {
                        return null;
                    }
                }
            }

            if (!foundByKey)
            {
                // Only the WHERE clause differs between the two cases; the column list is the
                // same.
                if (id is Guid)
                {
                    sb.Append(" WHERE " + MapColumn("P1999_18_280") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_18_280", MapType("P1999_18_280")).Value = id;
                }
                else
                {
                    sb.Append(" WHERE " + MapColumn("P1999_18_281") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_18_281", MapType("P1999_18_281")).Value = id;
                }


                Command.CommandText = sb.ToString();

                DataReader = Command.ExecuteReader();

                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Fields are read by position, so this order must match the order of the SELECT list
            // above.
            DataReader.Read();
            int columnNumber = 0;

            resultItem["P1999_18_280"] = DataReader[columnNumber++];
            resultItem["P1999_18_281"] = DataReader[columnNumber++];
            resultItem["P1999_18_282"] = DataReader[columnNumber++];
            resultItem["P1999_18_283"] = DataReader[columnNumber++];
            resultItem["P1999_18_284"] = DataReader[columnNumber++];
            resultItem["P1999_18_285"] = DataReader[columnNumber++];
            resultItem["P1999_18_286"] = DataReader[columnNumber++];
            resultItem["P1999_18_287"] = DataReader[columnNumber++];
            resultItem["P1999_18_418"] = DataReader[columnNumber++];
            resultItem["P1999_18_419"] = DataReader[columnNumber++];
            // A null P1999_18_420 falls back to column 1, the P1999_18_281 value. The caller
            // therefore always gets a non-null value in this key whenever P1999_18_281 is set.
            resultItem["P1999_18_420"] = DataReader[columnNumber] == DBNull.Value ? DataReader[1] : DataReader[columnNumber];
            columnNumber++;
            resultItem["P1999_18_421"] = DataReader[columnNumber++];
            DataReader.Close();
            return resultItem;
        }

        /// <summary>
        /// Inserts a row and records the current Lang as the row's only language in P1999_18_288.
        /// The caller's dictionary is changed by this, and Dictionary.Add throws if it already
        /// holds P1999_18_288.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1999_18_288", "|" + Lang + "|");
            StringBuilder sb = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            // PrepareParameters fills sb with the column list and sb2 with the VALUES part, and
            // binds the matching parameters.
            PrepareParameters(sb, sb2, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1999_18") + "(" + sb + ") VALUES(" + sb2 + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row whose P1999_18_281 equals id. Some keys are also copied to the related
        /// O1999_6 row, and Lang is added to the row's language list if it is missing.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();

            string tableChanges = null;
            // The first key includes the Lang suffix but is written to the Lang-specific
            // P1999_6_110 column. The other four keys are mapped to fixed P1999_6 columns.
            if (changes.ContainsKey("P1999_18_282" + Lang))
            {
                Command.Parameters.Add("@P1999_6_110", MapType("P1999_6_110")).Value = changes["P1999_18_282" + Lang];
                tableChanges = MapColumn("P1999_6_110", Lang) + "=?";
            }
            if (changes.ContainsKey("P1999_18_418"))
            {
                Command.Parameters.Add("@P1999_6_387", MapType("P1999_6_387")).Value = changes["P1999_18_418"];
                // Commas go only between items, so tableChanges stays null when none of the five
                // keys is present.
                if (tableChanges != null)
                {
                    tableChanges += ",";
                }
                tableChanges += MapColumn("P1999_6_387") + "=?";
            }
            if (changes.ContainsKey("P1999_18_419"))
            {
                Command.Parameters.Add("@P1999_6_388", MapType("P1999_6_388")).Value = changes["P1999_18_419"];
                if (tableChanges != null)
                {
                    tableChanges += ",";
                }
                tableChanges += MapColumn("P1999_6_388") + "=?";
            }
            if (changes.ContainsKey("P1999_18_420"))
            {
                Command.Parameters.Add("@P1999_6_389", MapType("P1999_6_389")).Value = changes["P1999_18_420"];
                if (tableChanges != null)
                {
                    tableChanges += ",";
                }
                tableChanges += MapColumn("P1999_6_389") + "=?";
            }
            if (changes.ContainsKey("P1999_18_421"))
            {
                Command.Parameters.Add("@P1999_6_390", MapType("P1999_6_390")).Value = changes["P1999_18_421"];
                if (tableChanges != null)
                {
                    tableChanges += ",";
                }
                tableChanges += MapColumn("P1999_6_390") + "=?";
            }
            if (tableChanges != null)
            {
                // Looks up the row's P1999_18_280 value and binds it last as P1999_6_93. This
                // matches the final "?" of the UPDATE, because OleDb binds parameters by position.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_18_280") + " FROM " + MapTable("O1999_18") + " WHERE " + MapColumn("P1999_18_281") + "=" + id;
                Command.Parameters.Add("@P1999_6_93", MapType("P1999_6_93")).Value = Command.ExecuteScalar();
                Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + tableChanges + " WHERE " + MapColumn("P1999_6_93") + "=?";
                Command.ExecuteNonQuery();
            }
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1999_18_281", MapType("P1999_18_281")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_18_288") + " FROM " + MapTable("O1999_18") + " WHERE " + MapColumn("P1999_18_281") + "=?";
            // Convert.ToString turns a missing value into an empty string. The Contains check
            // looks for the value with pipes on both sides.
            var dbResult = Convert.ToString(Command.ExecuteScalar());
            if (!dbResult.Contains("|" + Lang + "|"))
            {
                // Adds the language to the existing list, so a stored "|en|" with Lang "de"
                // becomes "|en|de|". Changes must not already contain P1999_18_288, or Add throws.
                changes.Add("P1999_18_288", dbResult + Lang + "|");
            }

            var sb = new StringBuilder("UPDATE " + MapTable("O1999_18") + " SET ");
            Command.Parameters.Clear();
            // The id parameter is added after PrepareParameters so it lines up with the trailing
            // WHERE placeholder.
            PrepareParameters(sb, changes);
            Command.Parameters.Add("@P1999_18_281", MapType("P1999_18_281")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1999_18_281") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes the row by inner id and does nothing else.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1999_18") + " WHERE " + MapColumn("P1999_18_281") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_18_281", MapType("P1999_18_281")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows that carry the current Lang, with P1999_18_283 left out. The
        /// page is taken on the client: TOP limits the query to page × pageSize rows, and the first
        /// (page - 1) × pageSize of them are skipped.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable resultTable = new DataTable();
            resultTable.Columns.Add("P1999_18_280", MapCSType("P1999_18_280"));
            resultTable.Columns.Add("P1999_18_281", MapCSType("P1999_18_281"));
            resultTable.Columns.Add("P1999_18_282", MapCSType("P1999_18_282"));
            resultTable.Columns.Add("P1999_18_284", MapCSType("P1999_18_284"));
            resultTable.Columns.Add("P1999_18_285", MapCSType("P1999_18_285"));
            resultTable.Columns.Add("P1999_18_286", MapCSType("P1999_18_286"));
            resultTable.Columns.Add("P1999_18_287", MapCSType("P1999_18_287"));
            resultTable.Columns.Add("P1999_18_418", MapCSType("P1999_18_418"));
            resultTable.Columns.Add("P1999_18_419", MapCSType("P1999_18_419"));
            resultTable.Columns.Add("P1999_18_420", MapCSType("P1999_18_420"));
            resultTable.Columns.Add("P1999_18_421", MapCSType("P1999_18_421"));
            Command.Parameters.Clear();
            var wherePart = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // User conditions are combined with the language filter, and ParseCondition then
                // rewrites the text in wherePart.
                wherePart.Append(" WHERE P1999_18_288 LIKE '%|" + Lang + "|%' AND ");
                wherePart.Append("(" + condition + ")");
                ParseCondition(wherePart, "");
            }
            else
            {
                wherePart.Append(" WHERE " + MapColumn("P1999_18_288") + " LIKE '%|" + Lang + "|%'");
            }

            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // When no sort is given, the newest inner ids come first.
                sort = " ORDER BY " + MapColumn("P1999_18_281") + " DESC";
            }
            var sb = new StringBuilder("SELECT");
            // For example, page 3 with pageSize 10 asks for TOP 30. The loop skips 20 rows and
            // keeps the next 10. If page or pageSize is not positive, no TOP is added.
            if (page > 0 && pageSize > 0)
            {
                sb.Append(" TOP " + (page * pageSize));
            }
            sb.Append(" " + MapColumn("P1999_18_280"));
            sb.Append("," + MapColumn("P1999_18_281"));
            sb.Append("," + MapColumn("P1999_18_282", Lang));
            sb.Append("," + MapColumn("P1999_18_284", Lang));
            sb.Append("," + MapColumn("P1999_18_285"));
            sb.Append("," + MapColumn("P1999_18_286"));
            sb.Append("," + MapColumn("P1999_18_287"));
            sb.Append("," + MapColumn("P1999_18_418"));
            sb.Append("," + MapColumn("P1999_18_419"));
            sb.Append("," + MapColumn("P1999_18_420"));
            sb.Append("," + MapColumn("P1999_18_421"));

            sb.Append(" FROM " + MapTable("O1999_18"));
            sb.Append(wherePart + sort);
            Command.CommandText = sb.ToString();
            int recordNumber = 0;
            int added = 0;
            int showBegin = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();

            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the stop check, so every returned
                // row is kept.
                if (pageSize != -1)
                {
                    if (recordNumber < showBegin)
                    {
                        recordNumber++;
                        continue;
                    }
                    if (added == pageSize)
                    {
                        break;
                    }
                }
                DataRow row = resultTable.NewRow();
                int fieldCount = 0;
                row["P1999_18_280"] = DataReader[fieldCount++];
                row["P1999_18_281"] = DataReader[fieldCount++];
                row["P1999_18_282"] = DataReader[fieldCount++];
                row["P1999_18_284"] = DataReader[fieldCount++];
                row["P1999_18_285"] = DataReader[fieldCount++];
                row["P1999_18_286"] = DataReader[fieldCount++];
                row["P1999_18_287"] = DataReader[fieldCount++];
                row["P1999_18_418"] = DataReader[fieldCount++];
                row["P1999_18_419"] = DataReader[fieldCount++];
                // Uses the same P1999_18_420 fallback to column 1 as Get, so list rows and single
                // rows agree.
                row["P1999_18_420"] = DataReader[fieldCount] == DBNull.Value ? DataReader[1] : DataReader[fieldCount];
                fieldCount++;
                row["P1999_18_421"] = DataReader[fieldCount++];
                resultTable.Rows.Add(row);
                added++;
            }
            DataReader.Close();
            return resultTable;
        }

        /// <summary>
        /// Builds the same language filter and condition as List, so the count matches the full set
        /// that List pages through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            var wherePart = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                wherePart.Append(" WHERE P1999_18_288 LIKE '%|" + Lang + "|%' AND ");
                wherePart.Append("(" + condition + ")");
                ParseCondition(wherePart, "");
            }
            else
            {
                wherePart.Append(" WHERE " + MapColumn("P1999_18_288") + " LIKE '%|" + Lang + "|%'");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_18") + wherePart;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Both accessors go through to the CheckRight inherited from OleDbBase, since the simple
        /// name inside the class cannot refer to this explicit implementation.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { CheckRight = value; }
        }
    }
}
