/*
 * Provides the same lookup, insert, update, delete and paging operations as Spec, but for rows of
 * O1896_26, through an Option class nested in Spec that derives from OleDbBase itself. The
 * pipe-delimited language list lives in P1896_26_395, and the title column P1896_26_394 is
 * resolved for the current Lang. When an option is retitled or deleted, Modify and Delete rewrite
 * the O1896_24 lists P1896_24_108 of IDs and P1896_24_109 of titles, which must stay aligned by
 * position. Each query method clears the parameter list before binding, because ? placeholders
 * bind in the order in which parameters are added.
 */
using System;
using System.Data;
using QuanoRen.Base;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;
using System.Security.Cryptography;
using System.Security.Permissions;

namespace QuanoRen.ShopModule.OleDb
{
    public partial class Spec
    {
        /// <summary>
        /// Uses the Command, DataReader, Lang and mapping helpers it inherits from OleDbBase, and
        /// implements the Dal.Spec.IOption contract; none of the enclosing Spec's members are used.
        /// </summary>
        public class Option : OleDbBase, QuanoRen.ShopModule.Dal.Spec.IOption
        {
            /// <summary>
            ///     Gets ID from option GUID
            /// </summary>
            /// <param name="guid">Option GUID</param>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // Clearing first removes values left on the reused Command by a previous call, so
                // the single ? gets this GUID.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_26_391", MapType("P1896_26_391")).Value = guid;
                Command.CommandText = @"SELECT " + MapColumn("P1896_26_392") + @" FROM " + MapTable("O1896_26") + @" WHERE " + MapColumn("P1896_26_391") + @"=?";
                var result = Command.ExecuteScalar();
                // A GUID with no option row yields 0, because ExecuteScalar returns null when
                // nothing matches.
                if (result == null) return 0;
                return (int)result;
            }

            /// <summary>
            ///     Gets option GUID from ID
            /// </summary>
            /// <param name="id">ID</param>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_26_392", MapType("P1896_26_392")).Value = id;
                Command.CommandText = @"SELECT " + MapColumn("P1896_26_391") + @" FROM " + MapTable("O1896_26") + @" WHERE " + MapColumn("P1896_26_392") + @"=?";
                var result = Command.ExecuteScalar();
                // Guid.Empty means that no option row has this ID.
                if (result == null) return Guid.Empty;
                return (Guid)result;
            }

            /// <summary>
            ///     Gets a record by GUID or ID
            /// </summary>
            /// <param name="id">GUID or ID</param>
            public Dictionary<string, object> Get(object id)
            {
                var item = new Dictionary<string, object>();
                var sbCmdText = new StringBuilder(@"SELECT TOP 1");
                sbCmdText.Append(@" " + MapColumn("P1896_26_391") + @"");
                sbCmdText.Append(@"," + MapColumn("P1896_26_392") + @"");
                sbCmdText.Append(@"," + MapColumn("P1896_26_394", Lang) + @"");
                sbCmdText.Append(@" FROM " + MapTable("O1896_26") + @"");
                // Only a real Guid value takes the P1896_26_391 branch; an int, or a GUID held in
                // a string, is compared against P1896_26_392.
                if (id is Guid)
                {
                    sbCmdText.Append(@" WHERE " + MapColumn("P1896_26_391") + @"=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_26_391", MapType("P1896_26_391")).Value = id;
                }
                else
                {
                    sbCmdText.Append(@" WHERE " + MapColumn("P1896_26_392") + @"=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_26_392", MapType("P1896_26_392")).Value = id;
                }

                Command.CommandText = sbCmdText.ToString();
                DataReader = Command.ExecuteReader();
                // No match closes the reader and returns null, so callers must handle a missing
                // option.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                DataReader.Read();

                // Reads are positional and must follow the column order of the SELECT; the keys
                // stay unmapped, so P1896_26_394 holds the title for the current Lang.
                var col = 0;
                item["P1896_26_391"] = DataReader[col++];
                item["P1896_26_392"] = DataReader[col++];
                item["P1896_26_394"] = DataReader[col++];

                DataReader.Close();
                return item;
            }

            /// <summary>
            ///     Adds a record
            /// </summary>
            /// <param name="item">Item</param>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                // The indexer replaces any language list the caller put in the item instead of
                // throwing, and the caller's dictionary is changed in place; with Lang "en" the
                // stored list is "|en|".
                item["P1896_26_395"] = "|" + Lang + "|";
                var sbCols = new StringBuilder();
                var sbValues = new StringBuilder();
                PrepareParameters(sbCols, sbValues, item);
                Command.CommandText = @"INSERT INTO " + MapTable("O1896_26") + @"(" + sbCols + @") VALUES(" + sbValues + @")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            ///     Updates a record
            /// </summary>
            /// <param name="id">ID</param>
            /// <param name="changes">Changes</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // A retitle in the current language is recognised by the key made from
                // P1896_26_394 and Lang; other changes skip the cascade.
                if (changes.ContainsKey("P1896_26_394" + Lang))
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_26_392", MapType("P1896_26_392")).Value = id;
                    Command.CommandText = @"SELECT " + MapColumn("P1896_26_394", Lang) + @" FROM " + MapTable("O1896_26") + @" WHERE " + MapColumn("P1896_26_392") + @"=?";
                    // The old title is read before any write, because the O1896_24 title lists are
                    // searched for its exact pipe-wrapped text.
                    var orignalTitle = Convert.ToString(Command.ExecuteScalar());
                    if (!orignalTitle.Equals(changes["P1896_26_394" + Lang]))
                    {
                        // Fill runs the reused Command while its parameter list still holds only
                        // the id, which is the one value available to the LIKE pattern that finds
                        // O1896_24 rows whose P1896_24_108 list contains this option's ID.
                        var da = new OleDbDataAdapter();
                        da.SelectCommand = Command;
                        var dt = new DataTable();

                        Command.CommandText = @"SELECT " + MapColumn("P1896_24_99") + @"," + MapColumn("P1896_24_109", Lang) + @"" +
                          @" FROM " + MapTable("O1896_24") + @"" +
                          @" WHERE " + MapColumn("P1896_24_108") + @" LIKE '%|' + CStr(@P1896_24_99) + '|%'";
                        da.Fill(dt);
                        // The UPDATE parameters are created once and filled for each row, title
                        // list first and row key second, to match the order of the ? marks.
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1896_24_109", MapType("P1896_24_109"));
                        Command.Parameters.Add("@P1896_24_99", MapType("P1896_24_99"));
                        foreach (DataRow row in dt.Rows)
                        {
                            // Example: "|Small|Large|" with old title "Large" and new "XL" becomes
                            // "|Small|XL|"; the surrounding pipes keep "Large" from matching
                            // inside a longer entry.
                            Command.Parameters[0].Value = row[1].ToString().Replace("|" + orignalTitle + "|", "|" + changes["P1896_26_394" + Lang] + "|");
                            Command.Parameters[1].Value = row[0];

                            Command.CommandText = @"UPDATE " + MapTable("O1896_24") + @" SET " + MapColumn("P1896_24_109", Lang) + @"=? WHERE " + MapColumn("P1896_24_99") + @"=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                }
                // After any cascade the language list is read; if it lacks Lang, Lang and a
                // closing pipe are appended, so "|en|" becomes "|en|fr|" for Lang "fr", and the
                // new list goes out with the other changes.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_26_392", MapType("P1896_26_392")).Value = id;
                Command.CommandText = @"SELECT " + MapColumn("P1896_26_395") + @" FROM " + MapTable("O1896_26") + @"" +
                  @" WHERE " + MapColumn("P1896_26_392") + @"=?";
                var oldValue = Convert.ToString(Command.ExecuteScalar());
                if (!oldValue.Contains("|" + Lang + "|"))
                {
                    changes.Add("P1896_26_395", oldValue + Lang + "|");
                }

                var sbCols = new StringBuilder(@"UPDATE " + MapTable("O1896_26") + @" SET ");
                Command.Parameters.Clear();
                // The id is added after the SET parameters because the WHERE ? is the last marker
                // in the command text.
                PrepareParameters(sbCols, changes);
                Command.Parameters.Add("@P1896_26_392", MapType("P1896_26_392")).Value = id;
                Command.CommandText = sbCols + @" WHERE " + MapColumn("P1896_26_392") + @"=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            ///     Deletes a record
            /// </summary>
            /// <param name="id">ID</param>
            public void Delete(int id)
            {
                // References in O1896_24 are cleaned out before the option row itself is deleted.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_26_392", MapType("P1896_26_392")).Value = id;
                var da = new OleDbDataAdapter();
                da.SelectCommand = Command;
                var dt = new DataTable();

                Command.CommandText = @"SELECT " + MapColumn("P1896_24_99") + @"," + MapColumn("P1896_24_108") + @"," + MapColumn("P1896_24_109", Lang) + @"" +
                  @" FROM " + MapTable("O1896_24") + @"" +
                  @" WHERE " + MapColumn("P1896_24_108") + @" LIKE '%|' + CStr(@P1896_26_392) + '|%'";
                // Fill uses the id parameter bound above for the LIKE pattern, so only lists that
                // hold this ID between pipes come back.
                da.Fill(dt);
                
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_24_108", MapType("P1896_24_108"));
                Command.Parameters.Add("@P1896_24_109", MapType("P1896_24_109"));
                Command.Parameters.Add("@P1896_24_99", MapType("P1896_24_99"));
                // For each referencing row, the ID list and the title list are walked by the same
                // index and rebuilt without each position whose ID text equals id.ToString(),
                // which keeps the remaining IDs and titles paired.
                foreach (DataRow row in dt.Rows)
                {
                    string newContentIDValue = null;
                    string newContentTitleValue = null;

                    var oldContentIDValue = row[1].ToString();
                    var oldContentIDValues = oldContentIDValue.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    var oldContentTitleValue = row[2].ToString();
                    var oldContentTitleValues = oldContentTitleValue.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    // Example: IDs "|4|12|" and titles "|S|M|" with id 4 give "|12|" and "|M|"; if
                    // the title list is shorter than the ID list, a kept position gets an empty
                    // title.
                    for (var i = 0; i < oldContentIDValues.Length; i++)
                    {
                        if (oldContentIDValues[i] != id.ToString())
                        {
                            if (newContentIDValue == null)
                            {
                                newContentIDValue = "|";
                                newContentTitleValue = "|";
                            }
                            newContentIDValue += oldContentIDValues[i] + "|";
                            newContentTitleValue += (i < oldContentTitleValues.Length ? oldContentTitleValues[i] : "") + "|";
                        }
                    }
                    // If the only entry was removed, both strings are still null and are stored as
                    // DBNull rather than as an empty list.
                    Command.Parameters[0].Value = (object)newContentIDValue ?? DBNull.Value;
                    Command.Parameters[1].Value = (object)newContentTitleValue ?? DBNull.Value;
                    Command.Parameters[2].Value = row[0];
                    Command.CommandText = @"UPDATE " + MapTable("O1896_24") + @" SET " + MapColumn("P1896_24_108") + @"=?," + MapColumn("P1896_24_109", Lang) + @"=? WHERE " + MapColumn("P1896_24_99") + @"=?";
                    Command.ExecuteNonQuery();
                }

                // Setting CommandText before rebuilding the parameters is harmless, because
                // nothing runs until ExecuteNonQuery; the three positional parameters left by the
                // loop are cleared before the id is bound.
                Command.CommandText = @"DELETE FROM " + MapTable("O1896_26") + @" WHERE " + MapColumn("P1896_26_392") + @"=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_26_392", MapType("P1896_26_392")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            ///     Gets a list of records
            /// </summary>
            /// <param name="page">Page number</param>
            /// <param name="pageSize">Page size</param>
            /// <param name="condition">Condition</param>
            /// <param name="sort">Sort</param>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // Result columns carry the unmapped names with .NET types from MapCSType, matching
                // the keys returned by Get.
                var dt = new DataTable();
                dt.Columns.Add("P1896_26_391", MapCSType("P1896_26_391"));
                dt.Columns.Add("P1896_26_392", MapCSType("P1896_26_392"));
                dt.Columns.Add("P1896_26_394", MapCSType("P1896_26_394"));
                Command.Parameters.Clear();
                var sbCondition = new StringBuilder();
                // Rows are always limited to those whose language list contains Lang; a caller's
                // condition is ANDed in parentheses and the whole builder is then passed to
                // ParseCondition.
                if (!string.IsNullOrEmpty(condition))
                {
                    sbCondition.Append(" WHERE P1896_26_395 LIKE '%|" + Lang + "|%' AND ");
                    sbCondition.Append("(" + condition + ")");
                    ParseCondition(sbCondition);

                }
                else
                {
                    sbCondition.Append(" WHERE " + MapColumn("P1896_26_395") + " LIKE '%|" + Lang + "|%'");
                }
                // Without a sort, options come in descending order of P1896_26_392.
                if (!string.IsNullOrEmpty(sort))
                {
                    sort = " ORDER BY " + ParseSort(sort);
                }
                else
                {
                    sort = " ORDER BY " + MapColumn("P1896_26_392") + " DESC";
                }

                var sbCmdText = new StringBuilder(@"SELECT");
                // The database returns the first page * pageSize rows and the loop below drops the
                // earlier pages: page 2 with pageSize 25 asks for TOP 50, skips 25 rows and keeps
                // 25.
                if (page > 0 && pageSize > 0)
                {
                    sbCmdText.Append(" TOP " + page * pageSize);
                }

                sbCmdText.Append(@" " + MapColumn("P1896_26_391") + @"");
                sbCmdText.Append(@"," + MapColumn("P1896_26_392") + @"");
                sbCmdText.Append(@"," + MapColumn("P1896_26_394", Lang) + @"");
                sbCmdText.Append(@" FROM " + MapTable("O1896_26") + @"");
                sbCmdText.Append(sbCondition + sort);
                Command.CommandText = sbCmdText.ToString();
                var matched = 0;
                var cntr = 0;
                var startIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    // A pageSize of -1 adds no TOP and bypasses both the skip and the cap, so all
                    // matching rows are returned. With page 0, startIndex is negative, so nothing
                    // is skipped and up to pageSize rows are kept; a pageSize of 0 breaks on the
                    // first row and returns an empty table.
                    if (pageSize != -1)
                    {
                        if (matched < startIndex)
                        {
                            matched++;
                            continue;
                        }

                        if (cntr == pageSize)
                        {
                            break;
                        }
                    }

                    var dr = dt.NewRow();
                    var col = 0;
                    dr["P1896_26_391"] = DataReader[col++];
                    dr["P1896_26_392"] = DataReader[col++];
                    dr["P1896_26_394"] = DataReader[col++];
                    dt.Rows.Add(dr);
                    cntr++;
                }

                // The reader is closed before returning so that the next call on this Command can
                // open a new one.
                DataReader.Close();
                return dt;
            }

            /// <summary>
            ///     Gets number of records
            /// </summary>
            /// <param name="condition">Condition</param>
            public int GetRecordCount(string condition)
            {
                // The count applies the same language filter and condition as List, without ORDER
                // BY or TOP, so it matches the rows List can page through.
                Command.Parameters.Clear();
                var sbCondition = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    sbCondition.Append(" WHERE P1896_26_395 LIKE '%|" + Lang + "|%' AND ");
                    sbCondition.Append("(" + condition + ")");
                    ParseCondition(sbCondition);
                }
                else
                {
                    sbCondition.Append(" WHERE " + MapColumn("P1896_26_395") + " LIKE '%|" + Lang + "|%'");
                }

                Command.CommandText = @"SELECT COUNT(*) FROM " + MapTable("O1896_26") + sbCondition;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            #region IDalBase Members

            /// <summary>
            /// The explicit IDalBase property forwards to the CheckRight inherited from OleDbBase.
            /// </summary>
            bool IDalBase.CheckRight { get { return CheckRight; } set { CheckRight = value; } }

            #endregion
        }
    }
}
