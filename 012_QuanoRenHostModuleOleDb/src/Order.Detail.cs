/*
 * Reads and writes order detail rows in table O1900_10 over OLE DB, building each SQL text from
 * the names MapTable and MapColumn return and passing values as ? parameters typed by MapType. The
 * data methods all go through the Command and DataReader inherited from OleDbBase and clear its
 * parameter list before adding their own, so one instance serves one call at a time. Each row
 * keeps in P1900_10_210 a pipe-delimited list of the Lang values it was written under: Add starts
 * the list, Modify appends the current Lang when it is missing, and List and GetRecordCount filter
 * on it. Get and List return values keyed by the unmapped column names, and the two Calc methods
 * write counts of detail rows into O1900_2 and O1900_3.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;

namespace QuanoRen.HostModule.OleDb
{
    public partial class Order
    {
        /// <summary>
        /// 服务项目
        /// </summary>
        public class Detail : OleDbBase, QuanoRen.HostModule.Dal.Order.IDetail, IDalBase
        {
            /// <summary>
            /// Returns the P1900_10_189 value of the row whose P1900_10_188 equals guid.
            /// ExecuteScalar yields null when no row matches, and that is returned as 0, so callers
            /// read 0 as not found; Modify and Delete take this int form.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // Every query method starts by clearing the shared parameter list, since the
                // Command still holds whatever the previous call bound.
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1900_10_188", this.MapType("P1900_10_188")).Value = guid;
                this.Command.CommandText = "SELECT " + this.MapColumn("P1900_10_189") + " FROM " + this.MapTable("O1900_10") + " WHERE " + this.MapColumn("P1900_10_188") + "=?";
                object result = this.Command.ExecuteScalar();
                if (result == null)
                    return 0;
                return (int)result;
            }

            /// <summary>
            /// The reverse of GetInnerIDFromGuid: it finds P1900_10_188 by P1900_10_189 and returns
            /// Guid.Empty when no row matches. id is an object and is bound as given, typed by
            /// MapType.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1900_10_189", this.MapType("P1900_10_189")).Value = id;
                this.Command.CommandText = "SELECT " + this.MapColumn("P1900_10_188") + " FROM " + this.MapTable("O1900_10") + " WHERE " + this.MapColumn("P1900_10_189") + "=?";
                object result = this.Command.ExecuteScalar();
                if (result == null)
                    return Guid.Empty;
                return (Guid)result;
            }

            /// <summary>
            /// Returns one row as a new dictionary, or null when nothing matches. The runtime type
            /// of id picks the key column: a Guid is matched against P1900_10_188 and any other
            /// value against P1900_10_189, so a caller can pass either the Guid or the int form.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                // The column list leaves out P1900_10_210, the Lang list, so callers never see it.
                // Values are read back below by a running index, not by name, so any column added,
                // removed or reordered here must change the same way in the reads below and in
                // both the query and the reads of List.
                StringBuilder sb = new StringBuilder("SELECT TOP 1");
                sb.Append(" " + this.MapColumn("P1900_10_188"));
                sb.Append("," + this.MapColumn("P1900_10_189"));
                sb.Append("," + this.MapColumn("P1900_10_190"));
                sb.Append("," + this.MapColumn("P1900_10_191"));
                sb.Append("," + this.MapColumn("P1900_10_192"));
                sb.Append("," + this.MapColumn("P1900_10_193"));
                sb.Append("," + this.MapColumn("P1900_10_194"));
                sb.Append("," + this.MapColumn("P1900_10_195"));
                sb.Append("," + this.MapColumn("P1900_10_196"));
                sb.Append("," + this.MapColumn("P1900_10_197"));
                sb.Append("," + this.MapColumn("P1900_10_198"));
                sb.Append("," + this.MapColumn("P1900_10_199"));
                sb.Append("," + this.MapColumn("P1900_10_200"));
                sb.Append("," + this.MapColumn("P1900_10_201"));
                sb.Append("," + this.MapColumn("P1900_10_202"));
                sb.Append("," + this.MapColumn("P1900_10_203"));
                sb.Append("," + this.MapColumn("P1900_10_204"));
                sb.Append("," + this.MapColumn("P1900_10_205"));
                sb.Append("," + this.MapColumn("P1900_10_206"));
                sb.Append("," + this.MapColumn("P1900_10_207"));
                sb.Append("," + this.MapColumn("P1900_10_208"));
                sb.Append("," + this.MapColumn("P1900_10_209"));
                sb.Append("," + this.MapColumn("P1900_10_211"));
                sb.Append("," + this.MapColumn("P1900_10_212"));
                sb.Append("," + this.MapColumn("P1900_10_213"));
                sb.Append("," + this.MapColumn("P1900_10_214"));
                sb.Append("," + this.MapColumn("P1900_10_215"));
                sb.Append("," + this.MapColumn("P1900_10_216"));
                sb.Append("," + this.MapColumn("P1900_10_217"));
                sb.Append("," + this.MapColumn("P1900_10_218"));
                sb.Append("," + this.MapColumn("P1900_10_219"));
                sb.Append("," + this.MapColumn("P1900_10_220"));
                sb.Append("," + this.MapColumn("P1900_10_221"));
                sb.Append("," + this.MapColumn("P1900_10_222"));
                sb.Append("," + this.MapColumn("P1900_10_223"));
                sb.Append("," + this.MapColumn("P1900_10_224"));
                sb.Append("," + this.MapColumn("P1900_10_225"));
                sb.Append("," + this.MapColumn("P1900_10_226"));
                sb.Append(" FROM " + this.MapTable("O1900_10"));
                if (id is Guid)
                {
                    this.Command.CommandText = sb + " WHERE " + this.MapColumn("P1900_10_188") + "=?";
                    this.Command.Parameters.Clear();
                    this.Command.Parameters.Add("@P1900_10_188", this.MapType("P1900_10_188")).Value = id;
                }
                else
                {
                    this.Command.CommandText = sb + " WHERE " + this.MapColumn("P1900_10_189") + "=?";
                    this.Command.Parameters.Clear();
                    this.Command.Parameters.Add("@P1900_10_189", this.MapType("P1900_10_189")).Value = id;
                }
                // The reader is kept on the instance; both exits close it before returning so the
                // shared Command can run again.
                this.DataReader = this.Command.ExecuteReader();
                if (!this.DataReader.HasRows)
                {
                    this.DataReader.Close();
                    return null;
                }
                // Only the first row is read, and the query's TOP 1 already limits the result to
                // one row.
                this.DataReader.Read();
                int i = 0;
                item["P1900_10_188"] = this.DataReader[i++];
                item["P1900_10_189"] = this.DataReader[i++];
                item["P1900_10_190"] = this.DataReader[i++];
                // Four Guid columns, P1900_10_191, 211, 212 and 222, turn DBNull into Guid.Empty
                // so callers can cast them to Guid directly; every other column keeps DBNull.Value
                // as read. The index moves on its own line here because the expression reads the
                // same position twice.
                item["P1900_10_191"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
                i++;
                item["P1900_10_192"] = this.DataReader[i++];
                item["P1900_10_193"] = this.DataReader[i++];
                item["P1900_10_194"] = this.DataReader[i++];
                item["P1900_10_195"] = this.DataReader[i++];
                item["P1900_10_196"] = this.DataReader[i++];
                item["P1900_10_197"] = this.DataReader[i++];
                item["P1900_10_198"] = this.DataReader[i++];
                item["P1900_10_199"] = this.DataReader[i++];
                item["P1900_10_200"] = this.DataReader[i++];
                item["P1900_10_201"] = this.DataReader[i++];
                item["P1900_10_202"] = this.DataReader[i++];
                item["P1900_10_203"] = this.DataReader[i++];
                item["P1900_10_204"] = this.DataReader[i++];
                item["P1900_10_205"] = this.DataReader[i++];
                item["P1900_10_206"] = this.DataReader[i++];
                item["P1900_10_207"] = this.DataReader[i++];
                item["P1900_10_208"] = this.DataReader[i++];
                item["P1900_10_209"] = this.DataReader[i++];
                item["P1900_10_211"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
                i++;
                item["P1900_10_212"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
                i++;
                item["P1900_10_213"] = this.DataReader[i++];
                item["P1900_10_214"] = this.DataReader[i++];
                item["P1900_10_215"] = this.DataReader[i++];
                item["P1900_10_216"] = this.DataReader[i++];
                item["P1900_10_217"] = this.DataReader[i++];
                item["P1900_10_218"] = this.DataReader[i++];
                item["P1900_10_219"] = this.DataReader[i++];
                item["P1900_10_220"] = this.DataReader[i++];
                item["P1900_10_221"] = this.DataReader[i++];
                item["P1900_10_222"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
                i++;
                item["P1900_10_223"] = this.DataReader[i++];
                item["P1900_10_224"] = this.DataReader[i++];
                item["P1900_10_225"] = this.DataReader[i++];
                item["P1900_10_226"] = this.DataReader[i++];
                this.DataReader.Close();
                return item;
            }

            /// <summary>
            /// Inserts one row from item, first adding P1900_10_210 with the current Lang between
            /// pipes, so Lang x is stored as |x|. Dictionary.Add throws on a key already present,
            /// so item must not contain P1900_10_210, and the caller's dictionary still holds the
            /// added entry afterwards.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                this.Command.Parameters.Clear();
                item.Add("P1900_10_210", "|" + this.Lang + "|");
                StringBuilder fields = new StringBuilder();
                StringBuilder parameters = new StringBuilder();
                // PrepareParameters is given both empty builders and item, and the INSERT text is
                // assembled from what it leaves in them.
                this.PrepareParameters(fields, parameters, item);
                this.Command.CommandText = "INSERT INTO " + this.MapTable("O1900_10") + "(" + fields + ") VALUES(" + parameters + ")";
                this.Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Updates the row whose P1900_10_189 equals id with the values in changes. It first
            /// reads that row's P1900_10_210 and, when the current Lang is absent, adds the
            /// extended list to changes, so the row also appears in List and GetRecordCount under
            /// that Lang. Example: stored |a| with Lang b gives |a|b|; with Lang a nothing is
            /// added.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1900_10_189", this.MapType("P1900_10_189")).Value = id;
                this.Command.CommandText = "SELECT " + this.MapColumn("P1900_10_210") + " FROM " + this.MapTable("O1900_10") + " WHERE " + this.MapColumn("P1900_10_189") + "=?";
                // Convert.ToString turns a null scalar, as for an id with no row, into an empty
                // string, so Contains below does not throw.
                string langs = Convert.ToString(this.Command.ExecuteScalar());
                if (!langs.Contains("|" + this.Lang + "|"))
                {
                    // changes.Add throws if the caller already put P1900_10_210 in changes while
                    // the Lang is missing, and the caller's dictionary keeps the added entry.
                    changes.Add("P1900_10_210", langs + this.Lang + "|");
                }
                StringBuilder query = new StringBuilder("UPDATE " + this.MapTable("O1900_10") + " SET ");
                // The SELECT's id parameter must be cleared before PrepareParameters adds the SET
                // values, or it would fill the first ? of the UPDATE.
                this.Command.Parameters.Clear();
                this.PrepareParameters(query, changes);
                // OLE DB fills ? markers in the order parameters were added, not by name, so the
                // id goes last to meet the ? in the WHERE after all the SET markers.
                this.Command.Parameters.Add("@P1900_10_189", this.MapType("P1900_10_189")).Value = id;
                this.Command.CommandText = query + " WHERE " + this.MapColumn("P1900_10_189") + "=?";
                this.Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Deletes the row whose P1900_10_189 equals id; an id with no row deletes nothing,
            /// since the affected count is not checked.
            /// </summary>
            public void Delete(int id)
            {
                this.Command.CommandText = "DELETE FROM " + this.MapTable("O1900_10") + " WHERE " + this.MapColumn("P1900_10_189") + "=?";
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1900_10_189", this.MapType("P1900_10_189")).Value = id;
                this.Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Returns one page of rows whose P1900_10_210 contains the current Lang, as a
            /// DataTable with the same keys Get uses. page counts from 1, and condition and sort
            /// are optional; when given they go through ParseCondition and ParseSort.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable table = new DataTable();
                // Column types come from MapCSType, so each value copied in below must fit the
                // type the map gives for its column.
                table.Columns.Add("P1900_10_188", this.MapCSType("P1900_10_188"));
                table.Columns.Add("P1900_10_189", this.MapCSType("P1900_10_189"));
                table.Columns.Add("P1900_10_190", this.MapCSType("P1900_10_190"));
                table.Columns.Add("P1900_10_191", this.MapCSType("P1900_10_191"));
                table.Columns.Add("P1900_10_192", this.MapCSType("P1900_10_192"));
                table.Columns.Add("P1900_10_193", this.MapCSType("P1900_10_193"));
                table.Columns.Add("P1900_10_194", this.MapCSType("P1900_10_194"));
                table.Columns.Add("P1900_10_195", this.MapCSType("P1900_10_195"));
                table.Columns.Add("P1900_10_196", this.MapCSType("P1900_10_196"));
                table.Columns.Add("P1900_10_197", this.MapCSType("P1900_10_197"));
                table.Columns.Add("P1900_10_198", this.MapCSType("P1900_10_198"));
                table.Columns.Add("P1900_10_199", this.MapCSType("P1900_10_199"));
                table.Columns.Add("P1900_10_200", this.MapCSType("P1900_10_200"));
                table.Columns.Add("P1900_10_201", this.MapCSType("P1900_10_201"));
                table.Columns.Add("P1900_10_202", this.MapCSType("P1900_10_202"));
                table.Columns.Add("P1900_10_203", this.MapCSType("P1900_10_203"));
                table.Columns.Add("P1900_10_204", this.MapCSType("P1900_10_204"));
                table.Columns.Add("P1900_10_205", this.MapCSType("P1900_10_205"));
                table.Columns.Add("P1900_10_206", this.MapCSType("P1900_10_206"));
                table.Columns.Add("P1900_10_207", this.MapCSType("P1900_10_207"));
                table.Columns.Add("P1900_10_208", this.MapCSType("P1900_10_208"));
                table.Columns.Add("P1900_10_209", this.MapCSType("P1900_10_209"));
                table.Columns.Add("P1900_10_211", this.MapCSType("P1900_10_211"));
                table.Columns.Add("P1900_10_212", this.MapCSType("P1900_10_212"));
                table.Columns.Add("P1900_10_213", this.MapCSType("P1900_10_213"));
                table.Columns.Add("P1900_10_214", this.MapCSType("P1900_10_214"));
                table.Columns.Add("P1900_10_215", this.MapCSType("P1900_10_215"));
                table.Columns.Add("P1900_10_216", this.MapCSType("P1900_10_216"));
                table.Columns.Add("P1900_10_217", this.MapCSType("P1900_10_217"));
                table.Columns.Add("P1900_10_218", this.MapCSType("P1900_10_218"));
                table.Columns.Add("P1900_10_219", this.MapCSType("P1900_10_219"));
                table.Columns.Add("P1900_10_220", this.MapCSType("P1900_10_220"));
                table.Columns.Add("P1900_10_221", this.MapCSType("P1900_10_221"));
                table.Columns.Add("P1900_10_222", this.MapCSType("P1900_10_222"));
                table.Columns.Add("P1900_10_223", this.MapCSType("P1900_10_223"));
                table.Columns.Add("P1900_10_224", this.MapCSType("P1900_10_224"));
                table.Columns.Add("P1900_10_225", this.MapCSType("P1900_10_225"));
                table.Columns.Add("P1900_10_226", this.MapCSType("P1900_10_226"));
                this.Command.Parameters.Clear();
                StringBuilder append = new StringBuilder();
                // With a condition, the Lang filter and the caller's text are joined with AND, and
                // the whole clause is handed to ParseCondition; the parentheses keep an OR in the
                // condition from escaping the Lang filter. Without a condition, only the Lang
                // filter applies.
                if (!string.IsNullOrEmpty(condition))
                {
                    append.Append(" WHERE P1900_10_210 LIKE '%|" + this.Lang + "|%' AND ");
                    append.Append("(" + condition + ")");
                    this.ParseCondition(append, "");
                }
                else
                {
                    append.Append(" WHERE " + this.MapColumn("P1900_10_210") + " LIKE '%|" + this.Lang + "|%'");
                }
                // Without a sort, rows come in descending P1900_10_189 order; a sort that is given
                // is rewritten by ParseSort.
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + this.ParseSort(sort, "");
                else
                    sort = " ORDER BY " + this.MapColumn("P1900_10_189") + " DESC";
                StringBuilder query = new StringBuilder("SELECT");
                // TOP covers every row up to the end of the requested page, because the rows of
                // earlier pages are skipped while reading rather than in SQL. Example: page 3 with
                // pageSize 10 asks for TOP 30 and startRow is 20, so 20 rows are passed over and
                // rows 21 to 30 fill the table. Without a positive page and a positive pageSize,
                // no TOP is added.
                if (page > 0 && pageSize > 0)
                    query.Append(" TOP " + (page * pageSize));
                query.Append(" " + this.MapColumn("P1900_10_188"));
                query.Append("," + this.MapColumn("P1900_10_189"));
                query.Append("," + this.MapColumn("P1900_10_190"));
                query.Append("," + this.MapColumn("P1900_10_191"));
                query.Append("," + this.MapColumn("P1900_10_192"));
                query.Append("," + this.MapColumn("P1900_10_193"));
                query.Append("," + this.MapColumn("P1900_10_194"));
                query.Append("," + this.MapColumn("P1900_10_195"));
                query.Append("," + this.MapColumn("P1900_10_196"));
                query.Append("," + this.MapColumn("P1900_10_197"));
                query.Append("," + this.MapColumn("P1900_10_198"));
                query.Append("," + this.MapColumn("P1900_10_199"));
                query.Append("," + this.MapColumn("P1900_10_200"));
                query.Append("," + this.MapColumn("P1900_10_201"));
                query.Append("," + this.MapColumn("P1900_10_202"));
                query.Append("," + this.MapColumn("P1900_10_203"));
                query.Append("," + this.MapColumn("P1900_10_204"));
                query.Append("," + this.MapColumn("P1900_10_205"));
                query.Append("," + this.MapColumn("P1900_10_206"));
                query.Append("," + this.MapColumn("P1900_10_207"));
                query.Append("," + this.MapColumn("P1900_10_208"));
                query.Append("," + this.MapColumn("P1900_10_209"));
                query.Append("," + this.MapColumn("P1900_10_211"));
                query.Append("," + this.MapColumn("P1900_10_212"));
                query.Append("," + this.MapColumn("P1900_10_213"));
                query.Append("," + this.MapColumn("P1900_10_214"));
                query.Append("," + this.MapColumn("P1900_10_215"));
                query.Append("," + this.MapColumn("P1900_10_216"));
                query.Append("," + this.MapColumn("P1900_10_217"));
                query.Append("," + this.MapColumn("P1900_10_218"));
                query.Append("," + this.MapColumn("P1900_10_219"));
                query.Append("," + this.MapColumn("P1900_10_220"));
                query.Append("," + this.MapColumn("P1900_10_221"));
                query.Append("," + this.MapColumn("P1900_10_222"));
                query.Append("," + this.MapColumn("P1900_10_223"));
                query.Append("," + this.MapColumn("P1900_10_224"));
                query.Append("," + this.MapColumn("P1900_10_225"));
                query.Append("," + this.MapColumn("P1900_10_226"));
                query.Append(" FROM " + this.MapTable("O1900_10"));
                query.Append(append + sort);
                this.Command.CommandText = query.ToString();
                int i = 0;
                int counter = 0;
                // A pageSize of -1 turns paging off: no TOP was added and the skip and stop checks
                // are bypassed, so every matching row is returned. A pageSize of 0 stops on the
                // first row and yields an empty table.
                int startRow = (page - 1) * pageSize;
                this.DataReader = this.Command.ExecuteReader();
                while (this.DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        // i counts only skipped rows and counter only added ones; the loop ends
                        // once counter reaches pageSize, leaving later rows unread.
                        if (i < startRow) { i++; continue; }
                        if (counter == pageSize) break;
                    }
                    DataRow row = table.NewRow();
                    int j = 0;
                    row["P1900_10_188"] = this.DataReader[j++];
                    row["P1900_10_189"] = this.DataReader[j++];
                    row["P1900_10_190"] = this.DataReader[j++];
                    // Same DBNull-to-Guid.Empty handling and positional order as Get, with j
                    // advanced on its own line after each double read.
                    row["P1900_10_191"] = (this.DataReader[j] == DBNull.Value ? Guid.Empty : this.DataReader[j]);
                    j++;
                    row["P1900_10_192"] = this.DataReader[j++];
                    row["P1900_10_193"] = this.DataReader[j++];
                    row["P1900_10_194"] = this.DataReader[j++];
                    row["P1900_10_195"] = this.DataReader[j++];
                    row["P1900_10_196"] = this.DataReader[j++];
                    row["P1900_10_197"] = this.DataReader[j++];
                    row["P1900_10_198"] = this.DataReader[j++];
                    row["P1900_10_199"] = this.DataReader[j++];
                    row["P1900_10_200"] = this.DataReader[j++];
                    row["P1900_10_201"] = this.DataReader[j++];
                    row["P1900_10_202"] = this.DataReader[j++];
                    row["P1900_10_203"] = this.DataReader[j++];
                    row["P1900_10_204"] = this.DataReader[j++];
                    row["P1900_10_205"] = this.DataReader[j++];
                    row["P1900_10_206"] = this.DataReader[j++];
                    row["P1900_10_207"] = this.DataReader[j++];
                    row["P1900_10_208"] = this.DataReader[j++];
                    row["P1900_10_209"] = this.DataReader[j++];
                    row["P1900_10_211"] = (this.DataReader[j] == DBNull.Value ? Guid.Empty : this.DataReader[j]);
                    j++;
                    row["P1900_10_212"] = (this.DataReader[j] == DBNull.Value ? Guid.Empty : this.DataReader[j]);
                    j++;
                    row["P1900_10_213"] = this.DataReader[j++];
                    row["P1900_10_214"] = this.DataReader[j++];
                    row["P1900_10_215"] = this.DataReader[j++];
                    row["P1900_10_216"] = this.DataReader[j++];
                    row["P1900_10_217"] = this.DataReader[j++];
                    row["P1900_10_218"] = this.DataReader[j++];
                    row["P1900_10_219"] = this.DataReader[j++];
                    row["P1900_10_220"] = this.DataReader[j++];
                    row["P1900_10_221"] = this.DataReader[j++];
                    row["P1900_10_222"] = (this.DataReader[j] == DBNull.Value ? Guid.Empty : this.DataReader[j]);
                    j++;
                    row["P1900_10_223"] = this.DataReader[j++];
                    row["P1900_10_224"] = this.DataReader[j++];
                    row["P1900_10_225"] = this.DataReader[j++];
                    row["P1900_10_226"] = this.DataReader[j++];
                    table.Rows.Add(row);
                    counter++;
                }
                // Closed after the loop, whether it ended by break or by running out of rows.
                this.DataReader.Close();
                return table;
            }

            /// <summary>
            /// Counts rows under the same WHERE clause List builds, the Lang filter included, so
            /// the total agrees with what paging through List can return; combined with pageSize it
            /// gives the page count.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                this.Command.Parameters.Clear();
                StringBuilder append = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    append.Append(" WHERE P1900_10_210 LIKE '%|" + this.Lang + "|%' AND ");
                    append.Append("(" + condition + ")");
                    this.ParseCondition(append, "");
                }
                else
                {
                    append.Append(" WHERE " + this.MapColumn("P1900_10_210") + " LIKE '%|" + this.Lang + "|%'");
                }
                this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O1900_10") + append;
                return Convert.ToInt32(this.Command.ExecuteScalar());
            }

            /// <summary>
            /// 重新核算服务器上的主机数
            /// </summary>
            public void CalcServerHostCount(Guid id)
            {
                // Counts detail rows whose P1900_10_211 equals id and stores that count in
                // P1900_2_45 of the O1900_2 row whose P1900_2_32 equals id. It recounts from
                // scratch rather than adding or subtracting, so calling it after any change to the
                // details brings the stored value back in line, and calling it twice gives the
                // same result.
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1900_10_211", this.MapType("P1900_10_211")).Value = id;
                this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O1900_10") + " WHERE " + this.MapColumn("P1900_10_211") + "=?";
                int count = Convert.ToInt32(this.Command.ExecuteScalar());
                this.Command.Parameters.Clear();
                // count is added before id to match the SET marker first and then the WHERE
                // marker.
                this.Command.Parameters.Add("@P1900_2_45", this.MapType("P1900_2_45")).Value = count;
                this.Command.Parameters.Add("@P1900_2_32", this.MapType("P1900_2_32")).Value = id;
                this.Command.CommandText = "UPDATE " + this.MapTable("O1900_2") + " SET " + this.MapColumn("P1900_2_45") + "=? WHERE " + this.MapColumn("P1900_2_32") + "=?";
                this.Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 重新核算应用程序池上的主机数
            /// </summary>
            public void CalcAppPoolHostCount(Guid id)
            {
                // Same recount as CalcServerHostCount but over P1900_10_212, stored in P1900_3_71
                // of the O1900_3 row whose P1900_3_46 equals id; an id with no O1900_3 row updates
                // nothing.
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1900_10_212", this.MapType("P1900_10_212")).Value = id;
                this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O1900_10") + " WHERE " + this.MapColumn("P1900_10_212") + "=?";
                int count = Convert.ToInt32(this.Command.ExecuteScalar());
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1900_3_71", this.MapType("P1900_3_71")).Value = count;
                this.Command.Parameters.Add("@P1900_3_46", this.MapType("P1900_3_46")).Value = id;
                this.Command.CommandText = "UPDATE " + this.MapTable("O1900_3") + " SET " + this.MapColumn("P1900_3_71") + "=? WHERE " + this.MapColumn("P1900_3_46") + "=?";
                this.Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Explicit IDalBase implementation that passes reads and writes straight through to
            /// the CheckRight inherited from OleDbBase; it is reached through an IDalBase
            /// reference.
            /// </summary>
            bool IDalBase.CheckRight
            {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }
        }
    }
}
