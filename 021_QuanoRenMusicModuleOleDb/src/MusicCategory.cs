/*
 * Reads and writes category rows of the O1999_9 table through one OleDb Command and DataReader
 * inherited from OleDbBase, with column, table and type names resolved by MapColumn, MapTable and
 * MapType. Categories form a tree: each row keeps its parent's guid in P1999_9_135 and, in
 * P1999_9_143, a dot-separated path of ancestor inner ids that starts at "0". Add, Modify and Move
 * rebuild that path by walking parent guids up to the root, and Modify and Move then rewrite it by
 * prefix for every descendant. Three integer orders, P1999_9_142, P1999_9_138 and P1999_9_139, are
 * kept as sequences that Move, MoveRecommend and MoveHold shift to open and close gaps. List and
 * GetRecordCount only see rows whose P1999_9_144 language list contains the current Lang, and
 * because OleDb binds '?' placeholders by position, parameters are added in the order the SQL uses
 * them.
 */
namespace QuanoRen.MusicModule.OleDb {

    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;
    using QuanoRen.MusicModule.Dal;
    using System.Text;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// All methods work on the inherited Command and DataReader, and each method clears Parameters
    /// before its first bound statement, so no method depends on parameters left over from an
    /// earlier call. Every reader opened here is closed before Command runs its next statement.
    /// </summary>
    public class MusicCategory : OleDbBase, IMusicCategory, IDalBase {

        /// <summary>
        /// Returns the inner integer id (P1999_9_134) of the row whose guid column matches. When no
        /// row matches, ExecuteScalar yields null and the result is 0.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid) {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_9_133", MapType("P1999_9_133")).Value = guid;
            Command.CommandText = "SELECT "
                            + this.MapColumn("P1999_9_134")
                            + " FROM "
                            + this.MapTable("O1999_9")
                            + " WHERE "
                            + this.MapColumn("P1999_9_133") + "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null) {
                return 0;
            }
            return (int)obj;
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: looks up the guid column by inner id and returns
        /// Guid.Empty when no row matches. The id is taken as object and bound with the type
        /// MapType gives for P1999_9_134.
        /// </summary>
        public Guid GetGuidFromInnerID(object id) {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_9_134", MapType("P1999_9_134")).Value = id;
            Command.CommandText = "SELECT "
                            + this.MapColumn("P1999_9_133")
                            + " FROM "
                            + this.MapTable("O1999_9")
                            + " WHERE "
                            + this.MapColumn("P1999_9_134") + "=?";
            object obj = Command.ExecuteScalar();
            if (obj == null) {
                return Guid.Empty;
            }
            return (Guid)obj;
        }

        /// <summary>
        /// Get Category info
        /// </summary>
        /// <param name="id">id of Category, name of Category or Guid of Category</param>
        /// <returns>dictionary with keys [P1999_9_133,P1999_9_134,P1999_9_136,P1999_9_406,P1999_9_135,P1999_9_137,P1999_9_140,P1999_9_141,P1999_9_138,P1999_9_139,P1999_9_405,P1999_9_400,P1999_9_401,P1999_9_402,P1999_9_403,P1999_9_404]</returns>
        public Dictionary<string, object> Get(object id) {
            Dictionary<string, object> recordInfo = new Dictionary<string, object>();
            // The order of this SELECT list is the order the reads at the end use by ordinal, so
            // adding or moving a column here needs the same change there. Four columns are mapped
            // with base.Lang, so their values come from the column MapColumn picks for the current
            // language.
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + this.MapColumn("P1999_9_133"));
            sql.Append("," + this.MapColumn("P1999_9_134"));
            sql.Append("," + this.MapColumn("P1999_9_136", base.Lang));
            sql.Append("," + this.MapColumn("P1999_9_406"));
            sql.Append("," + this.MapColumn("P1999_9_135"));
            sql.Append("," + this.MapColumn("P1999_9_137", base.Lang));
            sql.Append("," + this.MapColumn("P1999_9_140", base.Lang));
            sql.Append("," + this.MapColumn("P1999_9_141", base.Lang));
            sql.Append("," + this.MapColumn("P1999_9_138"));
            sql.Append("," + this.MapColumn("P1999_9_139"));
            sql.Append("," + this.MapColumn("P1999_9_405"));
            sql.Append("," + this.MapColumn("P1999_9_400"));
            sql.Append("," + this.MapColumn("P1999_9_401"));
            sql.Append("," + this.MapColumn("P1999_9_402"));
            sql.Append("," + this.MapColumn("P1999_9_403"));
            sql.Append("," + this.MapColumn("P1999_9_404"));
            sql.Append(" FROM " + this.MapTable("O1999_9"));
            bool found = false;
            // A string id is first tried against P1999_9_402, so a stored P1999_9_402 value wins
            // over a string that could also be read as a guid or a number. When that query finds a
            // row, found is set and the still-open reader is read below without a second query.
            if (id is string) {
                Command.CommandText = sql
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_402")
                                    + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_9_402", MapType("P1999_9_402")).Value = id;
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows) {
                    DataReader.Close();
                    // With no P1999_9_402 match the string is reinterpreted. Text of 32 hex
                    // digits, with optional braces and optional hyphens between the groups,
                    // becomes a Guid. A string of digits only, such as "42", stays a string and
                    // falls through to the inner id lookup. Anything else returns null at once.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$")) {
                        id = new Guid(id.ToString());
                    } else if (!Regex.IsMatch(id.ToString(), @"^\d+$")) {
                        return null;
                    }
                } else {
                    found = true;
                }
            }
            // Reached by non-string ids, such as a Guid or an int, and by strings that failed the
            // P1999_9_402 match but look like a guid or digits. A Guid queries the guid column.
            // Every other value is bound unchanged to the inner id parameter.
            if (!found) {
                if (id is Guid) {
                    sql.Append(" WHERE "
                                    + this.MapColumn("P1999_9_133")
                                    + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_9_133", MapType("P1999_9_133")).Value = id;
                } else {
                    sql.Append(" WHERE "
                                    + this.MapColumn("P1999_9_134")
                                    + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_9_134", MapType("P1999_9_134")).Value = id;
                }
                Command.CommandText = sql.ToString();
                DataReader = Command.ExecuteReader();
                // No row for the guid or inner id gives null, the same result as an unrecognised
                // string.
                if (!DataReader.HasRows) {
                    DataReader.Close();
                    return null;
                }
            }
            // Read is called without checking its result because HasRows was true on every path
            // that gets here. The offset walks the SELECT list in order, so P1999_9_135 is at
            // ordinal 4 and P1999_9_402 at ordinal 13.
            DataReader.Read();
            int offset = 0;
            recordInfo["P1999_9_133"] = DataReader[offset++];
            recordInfo["P1999_9_134"] = DataReader[offset++];
            recordInfo["P1999_9_136"] = DataReader[offset++];
            recordInfo["P1999_9_406"] = DataReader[offset++];
            // A missing parent guid is returned as Guid.Empty instead of DBNull, so a root
            // category reads back with Guid.Empty as its parent.
            recordInfo["P1999_9_135"] = DataReader[offset] == DBNull.Value ? Guid.Empty : DataReader[offset];
            offset++;
            recordInfo["P1999_9_137"] = DataReader[offset++];
            recordInfo["P1999_9_140"] = DataReader[offset++];
            recordInfo["P1999_9_141"] = DataReader[offset++];
            recordInfo["P1999_9_138"] = DataReader[offset++];
            recordInfo["P1999_9_139"] = DataReader[offset++];
            recordInfo["P1999_9_405"] = DataReader[offset++];
            recordInfo["P1999_9_400"] = DataReader[offset++];
            recordInfo["P1999_9_401"] = DataReader[offset++];
            // When P1999_9_402 is null, the inner id at ordinal 1 is returned in its place, so a
            // category without a P1999_9_402 value reads back with its inner id, for example 7.
            recordInfo["P1999_9_402"] = DataReader[offset] == DBNull.Value ? DataReader[1] : DataReader[offset];
            offset++;
            recordInfo["P1999_9_403"] = DataReader[offset++];
            recordInfo["P1999_9_404"] = DataReader[offset++];
            DataReader.Close();
            return recordInfo;
        }

        /// <summary>
        /// Add a category
        /// </summary>
        /// <param name="item">dictionary with keys [P1999_9_135,P1999_9_136,P1999_9_405,P1999_9_137,P1999_9_138,P1999_9_139]</param>
        public void Add(Dictionary<string, object> item) {
            Command.Parameters.Clear();
            // The new row's P1999_9_142 order is one past the current maximum, which places it
            // last. With orders 1 to 4 it gets 5. On an empty table MAX is NULL, NULL + 1 is NULL
            // and ExecuteScalar returns DBNull, so the first row gets 1.
            Command.CommandText = "SELECT MAX("
                                + this.MapColumn("P1999_9_142")
                                + ") + 1 FROM "
                                + this.MapTable("O1999_9");
            object r = Command.ExecuteScalar();
            if (r == DBNull.Value) {
                item.Add("P1999_9_142", 1);
            } else {
                item.Add("P1999_9_142", r);
            }
            // The language list starts as the current language between bars, for example "|en|".
            // Modify appends further languages and List matches on "%|lang|%". Like the order key
            // above, this uses Dictionary.Add, which throws if item already holds the key, and the
            // caller's dictionary is changed in place.
            item.Add("P1999_9_144", "|" + base.Lang + "|");
            if (item.ContainsKey("P1999_9_135")) {
                // An explicit DBNull parent makes a root category, whose path is just "0".
                if (item["P1999_9_135"] == DBNull.Value) {
                    item["P1999_9_143"] = "0";
                } else {
                    // The parameter is added once and only its value is replaced at each step,
                    // because the walk runs the same one-placeholder query for every ancestor.
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_9_133", this.MapType("P1999_9_133"));
                    String path = "";
                    Object parentGuid = item["P1999_9_135"];
                    // Walks from the given parent up to the root with one query per level, putting
                    // each ancestor's inner id in front of the path. The loop ends when an
                    // ancestor's parent is DBNull or when a guid has no row. For parent 9 whose
                    // parent is 3, a root: the first step gives ".9", the second ".3.9", and the
                    // path becomes "0.3.9".
                    while (!Convert.IsDBNull(parentGuid)) {
                        Command.CommandText = "SELECT TOP 1 "
                                            + this.MapColumn("P1999_9_135")
                                            + ","
                                            + this.MapColumn("P1999_9_134")
                                            + " FROM "
                                            + this.MapTable("O1999_9")
                                            + " WHERE "
                                            + this.MapColumn("P1999_9_133") + "=?";
                        Command.Parameters["@P1999_9_133"].Value = parentGuid;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows) {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        parentGuid = DataReader[0];
                        Object parentInnerID = DataReader[1];
                        DataReader.Close();
                        path = "." + parentInnerID.ToString() + path;
                    }
                    item["P1999_9_143"] = "0" + path;
                }
            } else {
                // With no parent key the row is inserted as a root, with parent DBNull and path
                // "0".
                item["P1999_9_135"] = DBNull.Value;
                item["P1999_9_143"] = "0";
            }
            // P1999_9_145 is an input-only flag. True puts the category at the end of the
            // P1999_9_138 order (MAX + 1, or 1 when that column has no values). False stores 0,
            // which List's condition rewrite treats as flag-off. The flag key is then removed so
            // it is not passed on as a column.
            if (item.ContainsKey("P1999_9_145")) {
                if (Convert.ToBoolean(item["P1999_9_145"])) {
                    Command.CommandText = "SELECT MAX("
                                        + this.MapColumn("P1999_9_138")
                                        + ") + 1 FROM "
                                        + this.MapTable("O1999_9");
                    object r2 = Command.ExecuteScalar();
                    if (r2 == DBNull.Value) {
                        item["P1999_9_138"] = 1;
                    } else {
                        item["P1999_9_138"] = r2;
                    }
                } else {
                    item["P1999_9_138"] = 0;
                }
                item.Remove("P1999_9_145");
            }
            // Same handling for the P1999_9_146 flag against the P1999_9_139 order.
            if (item.ContainsKey("P1999_9_146")) {
                if (Convert.ToBoolean(item["P1999_9_146"])) {
                    Command.CommandText = "SELECT MAX("
                                        + this.MapColumn("P1999_9_139")
                                        + ") + 1 FROM "
                                        + this.MapTable("O1999_9");
                    object r3 = Command.ExecuteScalar();
                    if (r3 == DBNull.Value) {
                        item["P1999_9_139"] = 1;
                    } else {
                        item["P1999_9_139"] = r3;
                    }
                } else {
                    item["P1999_9_139"] = 0;
                }
                item.Remove("P1999_9_146");
            }
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            Command.Parameters.Clear();
            // Parameters is cleared so that the walk's guid parameter does not stay ahead of the
            // ones built here. PrepareParameters then builds the column and value lists from item,
            // which now also holds the derived order, language, path and parent entries.
            base.PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO "
                                + this.MapTable("O1999_9")
                                + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Modify a category
        /// </summary>
        /// <param name="id">id of Category</param>
        /// <param name="changes">value,P1999_9_136,P1999_9_145,P1999_9_135,P1999_9_400,P1999_9_401,P1999_9_402,P1999_9_403,P1999_9_137,P1999_9_138,P1999_9_146,P1999_9_139</param>
        public void Modify(int id, Dictionary<string, object> changes) {
            // Applies the changes in a fixed order. First the P1999_9_136 and P1999_9_400 to 403
            // values go to O1999_10. Next a parent change is dropped if it would place the
            // category under itself, and the language list is extended. Then a parent change
            // rewrites the subtree's paths and the flags become orders. Last, the edited
            // dictionary goes through PrepareParameters into the O1999_9 UPDATE. The changes
            // dictionary is modified in place along the way.
            Command.Parameters.Clear();
            String expression = null;
            // The P1999_9_136 key is looked up with base.Lang added to its name. Its value goes to
            // the P1999_10_202 column that MapColumn picks for that language.
            if (changes.ContainsKey("P1999_9_136" + base.Lang)) {
                Command.Parameters.Add("@P1999_10_202", this.MapType("P1999_10_202")).Value = changes["P1999_9_136" + base.Lang];
                expression = this.MapColumn("P1999_10_202", base.Lang) + "=?";
            }
            // Each block adds its parameter in the same order that its "col=?" term joins
            // expression, and adds a comma only when a term is already there. This keeps the '?'
            // positions and the Parameters collection aligned.
            if (changes.ContainsKey("P1999_9_400")) {
                Command.Parameters.Add("@P1999_10_335", this.MapType("P1999_10_335")).Value = changes["P1999_9_400"];
                if (expression != null) {
                    expression += ",";
                }
                expression += this.MapColumn("P1999_10_335") + "=?";
            }
            if (changes.ContainsKey("P1999_9_401")) {
                Command.Parameters.Add("@P1999_10_336", this.MapType("P1999_10_336")).Value = changes["P1999_9_401"];
                if (expression != null) {
                    expression += ",";
                }
                expression += this.MapColumn("P1999_10_336") + "=?";
            }
            if (changes.ContainsKey("P1999_9_402")) {
                Command.Parameters.Add("@P1999_10_337", this.MapType("P1999_10_337")).Value = changes["P1999_9_402"];
                if (expression != null) {
                    expression += ",";
                }
                expression += this.MapColumn("P1999_10_337") + "=?";
            }
            if (changes.ContainsKey("P1999_9_403")) {
                Command.Parameters.Add("@P1999_10_338", this.MapType("P1999_10_338")).Value = changes["P1999_9_403"];
                if (expression != null) {
                    expression += ",";
                }
                expression += this.MapColumn("P1999_10_338") + "=?";
            }
            // Runs only when at least one O1999_10 value was given. That row is keyed by the
            // category guid, so the guid is first fetched by inner id. The int id is written
            // directly into that SELECT, so the SET parameters stay in place, and the fetched guid
            // is added last to bind the WHERE placeholder.
            if (expression != null) {
                Command.CommandText = "SELECT TOP 1 "
                                    + this.MapColumn("P1999_9_133")
                                    + " FROM "
                                    + this.MapTable("O1999_9")
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134") + "="
                                    + id;
                Command.Parameters.Add("@P1999_10_173", this.MapType("P1999_10_173")).Value = Command.ExecuteScalar();
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_10")
                                    + " SET "
                                    + expression
                                    + " WHERE "
                                    + this.MapColumn("P1999_10_173")
                                    + "=?";
                Command.ExecuteNonQuery();
            }
            if (changes.ContainsKey("P1999_9_135") && !Convert.IsDBNull(changes["P1999_9_135"])) {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM "
                                    + this.MapTable("O1999_9")
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_133")
                                    + "=? AND ("
                                    + this.MapColumn("P1999_9_134")
                                    + "=" + id
                                    + " OR "
                                    + this.MapColumn("P1999_9_143")
                                    + " LIKE '%." + id + "'" + " OR "
                                    + this.MapColumn("P1999_9_143")
                                    + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P1999_9_133", this.MapType("P1999_9_133")).Value = changes["P1999_9_135"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0) {
                    changes.Remove("P1999_9_135");
                }
            }
            Command.Parameters.Clear();
            // Reads the stored language list. When the current language is missing it is appended,
            // so "|en|" becomes "|en|fr|" and the category also appears in List and GetRecordCount
            // for that language. changes.Add throws if the caller supplied P1999_9_144 while the
            // language is missing.
            Command.Parameters.Add("@P1999_9_134", this.MapType("P1999_9_134")).Value = id;
            Command.CommandText = "SELECT "
                                + this.MapColumn("P1999_9_144")
                                + " FROM "
                                + this.MapTable("O1999_9")
                                + " WHERE " + this.MapColumn("P1999_9_134") + "=?";
            Object languages = this.Command.ExecuteScalar();
            if (!languages.ToString().Contains("|" + base.Lang + "|")) {
                changes.Add("P1999_9_144", languages.ToString() + base.Lang + "|");
            }
            // The old path is read with the id parameter still bound from the language query. It
            // has to be read here, before the final UPDATE overwrites it with the new path.
            if (changes.ContainsKey("P1999_9_135")) {
                Command.CommandText = "SELECT TOP 1 "
                                    + this.MapColumn("P1999_9_143")
                                    + " FROM "
                                    + this.MapTable("O1999_9")
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134")
                                    + "=?";
                Object path1 = Command.ExecuteScalar();
                // A DBNull parent makes the category a root. Any other parent gets a path built by
                // the same ancestor walk as in Add.
                if (changes["P1999_9_135"] == DBNull.Value) {
                    changes["P1999_9_143"] = "0";
                } else {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_9_133", this.MapType("P1999_9_133"));
                    String path2 = "";
                    Object parentGuid = changes["P1999_9_135"];
                    while (!Convert.IsDBNull(parentGuid)) {
                        Command.CommandText = "SELECT TOP 1 "
                                            + this.MapColumn("P1999_9_135")
                                            + ","
                                            + this.MapColumn("P1999_9_134")
                                            + " FROM "
                                            + this.MapTable("O1999_9")
                                            + " WHERE "
                                            + this.MapColumn("P1999_9_133")
                                            + "=?";
                        Command.Parameters["@P1999_9_133"].Value = parentGuid;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows) {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        parentGuid = DataReader[0];
                        Object parentInnerID = DataReader[1];
                        DataReader.Close();
                        path2 = "." + parentInnerID.ToString() + path2;
                    }
                    changes["P1999_9_143"] = "0" + path2;
                }
                // oldPath and newPath are the paths the category's own children carry before and
                // after the change. For id 7 moving from under 3 to under 5, both roots, oldPath
                // is "0.3.7" and newPath is "0.5.7".
                String oldPath = path1 + "." + id.ToString();
                String newPath = changes["P1999_9_143"].ToString() + "." + id.ToString();
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_143")
                                    + "='" + newPath + "' + Right("
                                    + this.MapColumn("P1999_9_143") + ",Len("
                                    + this.MapColumn("P1999_9_143") + ") - " + oldPath.Length
                                    + ") WHERE " + this.MapColumn("P1999_9_143") + "='" + oldPath + "' OR " + this.MapColumn("P1999_9_143") + " LIKE '" + oldPath + ".%'";
                Command.ExecuteNonQuery();
            }
            // Same flag handling as in Add. True moves the category to the end of that order,
            // false sets 0, and the flag key is removed before the UPDATE.
            if (changes.ContainsKey("P1999_9_145")) {
                if (Convert.ToBoolean(changes["P1999_9_145"])) {
                    Command.CommandText = "SELECT MAX("
                                        + this.MapColumn("P1999_9_138")
                                        + ") + 1 FROM "
                                        + this.MapTable("O1999_9");
                    object r = Command.ExecuteScalar();
                    if (r == DBNull.Value) {
                        changes["P1999_9_138"] = 1;
                    } else {
                        changes["P1999_9_138"] = r;
                    }
                } else {
                    changes["P1999_9_138"] = 0;
                }
                changes.Remove("P1999_9_145");
            }
            if (changes.ContainsKey("P1999_9_146")) {
                if (Convert.ToBoolean(changes["P1999_9_146"])) {
                    Command.CommandText = "SELECT MAX("
                                        + this.MapColumn("P1999_9_139")
                                        + ") + 1 FROM "
                                        + this.MapTable("O1999_9");
                    object r = Command.ExecuteScalar();
                    if (r == DBNull.Value) {
                        changes["P1999_9_139"] = 1;
                    } else {
                        changes["P1999_9_139"] = r;
                    }
                } else {
                    changes["P1999_9_139"] = 0;
                }
                changes.Remove("P1999_9_146");
            }
            // PrepareParameters appends the SET list for whatever is left in changes. The id
            // parameter is added after it because the WHERE '?' is the last placeholder in the
            // statement.
            StringBuilder sql = new StringBuilder("UPDATE " + this.MapTable("O1999_9") + " SET ");
            Command.Parameters.Clear();
            base.PrepareParameters(sql, changes);
            Command.Parameters.Add("@P1999_9_134", this.MapType("P1999_9_134")).Value = id;
            this.Command.CommandText = sql + " WHERE " + this.MapColumn("P1999_9_134") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Delete a category
        /// </summary>
        /// <param name="id">id of Category</param>
        public void Delete(int id) {
            // Deletes the category and its whole subtree in one statement, matching rows whose
            // path ends in '.id' or contains '.id.'. For id 3 this removes rows with paths "0.3"
            // and "0.3.9", but not "0.13" or "0.5".
            Command.CommandText = "DELETE FROM "
                                + this.MapTable("O1999_9")
                                + " WHERE "
                                + this.MapColumn("P1999_9_134") + "=? OR "
                                + this.MapColumn("P1999_9_143")
                                + " LIKE '%." + id + "'" + " OR "
                                + this.MapColumn("P1999_9_143")
                                + " LIKE '%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_9_134", this.MapType("P1999_9_134")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Makes category from a sibling of category to. It takes to's parent and path, its
        /// subtree's paths are rewritten, and its P1999_9_142 order is set next to to's. Nothing
        /// happens when from equals to or when to lies inside from's subtree.
        /// </summary>
        public void Move(int from, int to) {
            if (from == to) {
                return;
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_9_134", this.MapType("P1999_9_134"));
            // Counts rows where to has from as an ancestor in its path. A positive count means the
            // move would put from under its own descendant, so the call returns without changes.
            // For from 3, a to with path "0.3" or "0.3.9" matches.
            Command.CommandText = "SELECT COUNT(*) FROM "
                                + this.MapTable("O1999_9")
                                + " WHERE "
                                + this.MapColumn("P1999_9_134")
                                + "=? AND ("
                                + this.MapColumn("P1999_9_143")
                                + " LIKE '%." + from + "'" + " OR "
                                + this.MapColumn("P1999_9_143")
                                + " LIKE '%." + from + ".%')";
            Command.Parameters["@P1999_9_134"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0) {
                return;
            }
            // Reads to's parent guid and order while the parameter is still bound to to. These
            // become from's new parent and the target order.
            Command.CommandText = "SELECT "
                                + this.MapColumn("P1999_9_135") + ","
                                + this.MapColumn("P1999_9_142")
                                + " FROM "
                                + this.MapTable("O1999_9")
                                + " WHERE "
                                + this.MapColumn("P1999_9_134")
                                + "=?";
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            Object newParentGuid = DataReader[0];
            int newOrder = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            // Switches the parameter to from and reads its inner id and current order.
            // originalParentInnerID therefore holds from's own id, which the path strings below
            // append.
            Command.CommandText = "SELECT "
                                + this.MapColumn("P1999_9_134") + ","
                                + this.MapColumn("P1999_9_142")
                                + " FROM "
                                + this.MapTable("O1999_9")
                                + " WHERE "
                                + this.MapColumn("P1999_9_134")
                                + "=?";
            Command.Parameters["@P1999_9_134"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            Object originalParentInnerID = DataReader[0];
            int originalOrder = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            // Reads from's current path, with the from parameter still bound.
            Command.CommandText = "SELECT TOP 1 "
                                + this.MapColumn("P1999_9_143")
                                + " FROM "
                                + this.MapTable("O1999_9")
                                + " WHERE "
                                + this.MapColumn("P1999_9_134")
                                + "=?";
            Object originalParentPath = Command.ExecuteScalar();
            Object newParentPath;
            // Builds the new parent path with the ancestor walk used in Add and Modify, starting
            // from to's parent. A root parent gives "0".
            if (newParentGuid == DBNull.Value) {
                newParentPath = "0";
            } else {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_9_133", this.MapType("P1999_9_133"));
                String path = "";
                Object parentGuid = newParentGuid;
                while (!Convert.IsDBNull(parentGuid)) {
                    Command.CommandText = "SELECT TOP 1 "
                                        + this.MapColumn("P1999_9_135")
                                        + ","
                                        + this.MapColumn("P1999_9_134")
                                        + " FROM "
                                        + this.MapTable("O1999_9")
                                        + " WHERE "
                                        + this.MapColumn("P1999_9_133")
                                        + "=?";
                    Command.Parameters["@P1999_9_133"].Value = parentGuid;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows) {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();
                    parentGuid = DataReader[0];
                    Object parentInnerID = DataReader[1];
                    DataReader.Close();
                    path = "." + parentInnerID.ToString() + path;
                }
                newParentPath = "0" + path;
            }
            String oldPath = originalParentPath
                                + "." + originalParentInnerID.ToString();
            String newPath = newParentPath
                                + "." + originalParentInnerID.ToString();
            //change categories' Path
            Command.CommandText = "UPDATE "
                                + this.MapTable("O1999_9")
                                + " SET "
                                + this.MapColumn("P1999_9_143")
                                + "='" + newPath + "' + Right("
                                + this.MapColumn("P1999_9_143") + ",Len("
                                + this.MapColumn("P1999_9_143") + ") - " + oldPath.Length
                                + ") WHERE " + this.MapColumn("P1999_9_143") + "='" + oldPath + "' OR " + this.MapColumn("P1999_9_143") + " LIKE '" + oldPath + ".%'";
            Command.ExecuteNonQuery();
            //set the category's ParentGuid and Path
            Command.CommandText = "UPDATE "
                                + this.MapTable("O1999_9")
                                + " SET "
                                + this.MapColumn("P1999_9_135")
                                + "=?,"
                                + this.MapColumn("P1999_9_143")
                                + "='" + newParentPath + "' WHERE "
                                + this.MapColumn("P1999_9_134")
                                + "=?";
            // The UPDATE has two placeholders, parent first and id second, so the parameters are
            // added in that order. A DBNull newParentGuid makes from a root.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_9_135", this.MapType("P1999_9_135")).Value = newParentGuid;
            Command.Parameters.Add("@P1999_9_134", this.MapType("P1999_9_134")).Value = from;
            Command.ExecuteNonQuery();
            //sort the categories
            if (originalOrder > newOrder) {
                //move down
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_142")
                                    + "=" + this.MapColumn("P1999_9_142")
                                    + "+1 WHERE "
                                    + this.MapColumn("P1999_9_142")
                                    + ">=" + newOrder
                                    + " AND " + this.MapColumn("P1999_9_142")
                                    + " < " + originalOrder;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_142")
                                    + "=" + newOrder
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134") + "=?";
                // The shift above binds no parameter. Parameters are reset here so the single '?'
                // binds from.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_9_134", this.MapType("P1999_9_134")).Value = from;
                Command.ExecuteNonQuery();
            } else if (newOrder == originalOrder) {
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_142")
                                    + "=" + this.MapColumn("P1999_9_142")
                                    + "+1 WHERE "
                                    + this.MapColumn("P1999_9_142")
                                    + ">" + newOrder;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_142")
                                    + "=" + (newOrder + 1)
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_9_134", this.MapType("P1999_9_134")).Value = from;
                Command.ExecuteNonQuery();
            } else {
                //move up
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_142")
                                    + "=" + this.MapColumn("P1999_9_142")
                                     + "-1 WHERE "
                                    + this.MapColumn("P1999_9_142")
                                    + "<=" + newOrder
                                    + " AND " + this.MapColumn("P1999_9_142")
                                    + " > " + originalOrder;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_142")
                                    + "=" + newOrder
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_9_134", this.MapType("P1999_9_134")).Value = from;
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Move a category to recommend before other categories
        /// </summary>
        /// <param name="from">id of the category that will be moved</param>
        /// <param name="to">the position where the category move to</param>
        public void MoveRecommend(int from, int to) {
            // Applies Move's reordering step to P1999_9_138 only, with no parent or path change
            // and no subtree check. from lands before to when it started at a higher value, and
            // after it otherwise.
            if (from == to) {
                return;
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_9_134", this.MapType("P1999_9_134"));
            Command.CommandText = "SELECT "
                                    + this.MapColumn("P1999_9_138")
                                    + " FROM "
                                    + this.MapTable("O1999_9")
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134")
                                    + "=?";
            // Both values are read through one parameter whose value switches from to to from. It
            // stays bound to from afterwards, which is why the final UPDATE in each branch adds no
            // parameter of its own.
            Command.Parameters["@P1999_9_134"].Value = to;
            int newRecommend = Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT "
                                    + this.MapColumn("P1999_9_138")
                                    + " FROM "
                                    + this.MapTable("O1999_9")
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134")
                                    + "=?";
            Command.Parameters["@P1999_9_134"].Value = from;
            int originalRecommend = Convert.ToInt32(Command.ExecuteScalar());
            //sort the categories
            if (originalRecommend > newRecommend) {
                //move down
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_138")
                                    + "=" + this.MapColumn("P1999_9_138")
                                    + "+1 WHERE "
                                    + this.MapColumn("P1999_9_138")
                                    + ">=" + newRecommend
                                    + " AND " + this.MapColumn("P1999_9_138")
                                    + " < " + originalRecommend;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_138")
                                    + "=" + newRecommend
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134") + "=?";
                Command.ExecuteNonQuery();
            } else if (originalRecommend == newRecommend) {
                // Equal values: every row above that value moves up by one and from takes the next
                // value, for example 4 becomes 5.
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_138")
                                    + "=" + this.MapColumn("P1999_9_138")
                                    + "+1 WHERE "
                                    + this.MapColumn("P1999_9_138")
                                    + ">" + newRecommend;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_138")
                                    + "=" + (newRecommend + 1)
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134") + "=?";
                Command.ExecuteNonQuery();
            } else {
                //move up
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_138")
                                    + "=" + this.MapColumn("P1999_9_138")
                                     + "-1 WHERE "
                                    + this.MapColumn("P1999_9_138")
                                    + "<=" + newRecommend
                                    + " AND " + this.MapColumn("P1999_9_138")
                                    + " > " + originalRecommend;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_138")
                                    + "=" + newRecommend
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Move a category to hold before other categories
        /// </summary>
        /// <param name="from">id of the category that will be moved</param>
        /// <param name="to">the position where the category move to</param>
        public void MoveHold(int from, int to) {
            // Mirror of MoveRecommend for the P1999_9_139 order. The same value examples hold with
            // that column.
            if (from == to) {
                return;
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_9_134", this.MapType("P1999_9_134"));
            Command.CommandText = "SELECT "
                                    + this.MapColumn("P1999_9_139")
                                    + " FROM "
                                    + this.MapTable("O1999_9")
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134")
                                    + "=?";
            // The shared parameter is read for to first and then for from, and it stays bound to
            // from for the UPDATEs that follow.
            Command.Parameters["@P1999_9_134"].Value = to;
            int newHold = Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT "
                                    + this.MapColumn("P1999_9_139")
                                    + " FROM "
                                    + this.MapTable("O1999_9")
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134")
                                    + "=?";
            Command.Parameters["@P1999_9_134"].Value = from;
            int originalHold = Convert.ToInt32(Command.ExecuteScalar());
            //sort the categories
            if (originalHold > newHold) {
                //move down
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_139")
                                    + "=" + this.MapColumn("P1999_9_139")
                                    + "+1 WHERE "
                                    + this.MapColumn("P1999_9_139")
                                    + ">=" + newHold
                                    + " AND " + this.MapColumn("P1999_9_139")
                                    + " < " + originalHold;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_139")
                                    + "=" + newHold
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134") + "=?";
                Command.ExecuteNonQuery();
            } else if (originalHold == newHold) {
                // Equal values: all higher values grow by one and from takes newHold + 1.
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_139")
                                    + "=" + this.MapColumn("P1999_9_139")
                                    + "+1 WHERE "
                                    + this.MapColumn("P1999_9_139")
                                    + ">" + newHold;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_139")
                                    + "=" + (newHold + 1)
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134") + "=?";
                Command.ExecuteNonQuery();
            } else {
                //move up
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_139")
                                    + "=" + this.MapColumn("P1999_9_139")
                                     + "-1 WHERE "
                                    + this.MapColumn("P1999_9_139")
                                    + "<=" + newHold
                                    + " AND " + this.MapColumn("P1999_9_139")
                                    + " > " + originalHold;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE "
                                    + this.MapTable("O1999_9")
                                    + " SET "
                                    + this.MapColumn("P1999_9_139")
                                    + "=" + newHold
                                    + " WHERE "
                                    + this.MapColumn("P1999_9_134") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// get a list of the categories
        /// </summary>
        /// <param name="page">page index of the records</param>
        /// <param name="pageSize">size of the page</param>
        /// <param name="condition">the condition to filter the categories</param>
        /// <param name="sort">sort expression</param>
        /// <returns>a dataset of the category's id, guid, parent's guid, title, recommend order, hold order</returns>
        public DataTable List(int page, int pageSize, string condition, string sort) {
            // Result columns are typed through MapCSType. Unlike Get, this table has no
            // P1999_9_140 or P1999_9_141 column.
            DataTable table = new DataTable();
            table.Columns.Add("P1999_9_133", this.MapCSType("P1999_9_133"));
            table.Columns.Add("P1999_9_134", this.MapCSType("P1999_9_134"));
            table.Columns.Add("P1999_9_135", this.MapCSType("P1999_9_135"));
            table.Columns.Add("P1999_9_136", this.MapCSType("P1999_9_136"));
            table.Columns.Add("P1999_9_406", this.MapCSType("P1999_9_406"));
            table.Columns.Add("P1999_9_137", this.MapCSType("P1999_9_137"));
            table.Columns.Add("P1999_9_138", this.MapCSType("P1999_9_138"));
            table.Columns.Add("P1999_9_139", this.MapCSType("P1999_9_139"));
            table.Columns.Add("P1999_9_405", this.MapCSType("P1999_9_405"));
            table.Columns.Add("P1999_9_400", this.MapCSType("P1999_9_400"));
            table.Columns.Add("P1999_9_401", this.MapCSType("P1999_9_401"));
            table.Columns.Add("P1999_9_402", this.MapCSType("P1999_9_402"));
            table.Columns.Add("P1999_9_403", this.MapCSType("P1999_9_403"));
            table.Columns.Add("P1999_9_404", this.MapCSType("P1999_9_404"));
            Command.Parameters.Clear();
            StringBuilder conditionSql = new StringBuilder();
            // Results are limited to rows whose language list contains the current language, and a
            // caller condition is ANDed inside parentheses.
            if (!string.IsNullOrEmpty(condition)) {
                Match m = null;
                conditionSql.Append(" WHERE P1999_9_144 LIKE '%|" + base.Lang + "|%' AND ");
                conditionSql.Append("(" + condition + ")");
                // Rewrites the first flag term such as "P1999_9_145 = true" or "p1999_9_145=0"
                // into a test on the P1999_9_138 order. True or 1 becomes P1999_9_138>0, and false
                // or 0 becomes P1999_9_138=0. The term must sit at the start or after whitespace
                // or '(', and be followed by whitespace, ')' or the end. The placeholder in the
                // pattern is replaced with the literal name before matching.
                m = Regex.Match(conditionSql.ToString(), @"(?<=(^|\s|\()){P1999_9_145}\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))".Replace("{P1999_9_145}", "P1999_9_145"), RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success) {
                    conditionSql.Remove(m.Index, m.Length);

                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1") {
                        conditionSql.Insert(m.Index, "P1999_9_138>0");
                    } else {
                        conditionSql.Insert(m.Index, "P1999_9_138=0");
                    }
                }
                // Same rewrite for the first P1999_9_146 term, mapped onto P1999_9_139.
                m = Regex.Match(conditionSql.ToString(), @"(?<=(^|\s|\()){P1999_9_146}\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))".Replace("{P1999_9_146}", "P1999_9_146"), RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success) {
                    conditionSql.Remove(m.Index, m.Length);

                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1") {
                        conditionSql.Insert(m.Index, "P1999_9_139>0");
                    } else {
                        conditionSql.Insert(m.Index, "P1999_9_139=0");
                    }
                }
                // ParseCondition receives the text after both flag rewrites, together with the
                // "{}" argument.
                base.ParseCondition(conditionSql, "{}");
            } else {
                conditionSql.Append(" WHERE "+this.MapColumn("P1999_9_144")+" LIKE '%|" + base.Lang + "|%'");
            }
            // Without a sort expression, rows come in P1999_9_142 order, the order that Move
            // maintains.
            if (!string.IsNullOrEmpty(sort)) {
                sort = " ORDER BY " + base.ParseSort(sort, "{}");
            } else {
                sort = " ORDER BY " + this.MapColumn("P1999_9_142") + " ASC";
            }
            StringBuilder sql = new StringBuilder("SELECT");
            // TOP fetches only as many rows as the requested page ends at, so page 3 of 10 asks
            // for 30 rows and the loop below skips the first 20. When page or pageSize is not
            // positive, no TOP is added.
            if (page > 0 && pageSize > 0) {
                sql.Append(" TOP " + (page * pageSize));
            }
            sql.Append(" " + this.MapColumn("P1999_9_133"));
            sql.Append("," + this.MapColumn("P1999_9_134"));
            sql.Append("," + this.MapColumn("P1999_9_135"));
            sql.Append("," + this.MapColumn("P1999_9_136", base.Lang));
            sql.Append("," + this.MapColumn("P1999_9_406"));
            sql.Append("," + this.MapColumn("P1999_9_137", base.Lang));
            sql.Append("," + this.MapColumn("P1999_9_138"));
            sql.Append("," + this.MapColumn("P1999_9_139"));
            sql.Append("," + this.MapColumn("P1999_9_405"));
            sql.Append("," + this.MapColumn("P1999_9_400"));
            sql.Append("," + this.MapColumn("P1999_9_401"));
            sql.Append("," + this.MapColumn("P1999_9_402"));
            sql.Append("," + this.MapColumn("P1999_9_403"));
            sql.Append("," + this.MapColumn("P1999_9_404"));
            sql.Append(" FROM " + this.MapTable("O1999_9"));
            sql.Append(conditionSql + sort);
            Command.CommandText = sql.ToString();
            int offset = 0;
            int readCount = 0;
            // startIndex is the number of rows to skip. pageSize -1 turns paging off and returns
            // every matching row. Page 0 with pageSize 10 gives startIndex -10, so nothing is
            // skipped and the first 10 rows come back. pageSize 0 returns an empty table, because
            // readCount already equals it.
            int startIndex = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read()) {
                if (pageSize != -1) {
                    if (offset < startIndex) {
                        offset++;
                        continue;
                    } else if (readCount == pageSize) {
                        break;
                    }
                }
                DataRow row = table.NewRow();
                int j = 0;
                row["P1999_9_133"] = DataReader[j++];
                row["P1999_9_134"] = DataReader[j++];
                // Ordinals follow this SELECT, which differs from Get's: the parent guid is at
                // ordinal 2, and DBNull becomes Guid.Empty.
                row["P1999_9_135"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j];
                j++;
                row["P1999_9_136"] = DataReader[j++];
                row["P1999_9_406"] = DataReader[j++];
                row["P1999_9_137"] = DataReader[j++];
                row["P1999_9_138"] = DataReader[j++];
                row["P1999_9_139"] = DataReader[j++];
                row["P1999_9_405"] = DataReader[j++];
                row["P1999_9_400"] = DataReader[j++];
                row["P1999_9_401"] = DataReader[j++];
                // A null P1999_9_402 falls back to the inner id at ordinal 1, as in Get.
                row["P1999_9_402"] = DataReader[j] == DBNull.Value ? DataReader[1] : DataReader[j];
                j++;
                row["P1999_9_403"] = DataReader[j++];
                row["P1999_9_404"] = DataReader[j++];
                table.Rows.Add(row);
                readCount++;
            }
            DataReader.Close();
            return table;
        }

        /// <summary>
        /// Counts rows with the same language filter and condition wrapping as List. Unlike List,
        /// it passes P1999_9_145 and P1999_9_146 terms to ParseCondition without rewriting them
        /// into order tests.
        /// </summary>
        public int GetRecordCount(string condition) {
            Command.Parameters.Clear();
            StringBuilder cs = new StringBuilder();
            if (!string.IsNullOrEmpty(condition)) {
                cs.Append(" WHERE P1999_9_144 LIKE '%|" + base.Lang + "|%' AND ");
                cs.Append("(" + condition + ")");
                base.ParseCondition(cs, "{}");
            } else {
                cs.Append(" WHERE "+this.MapColumn("P1999_9_144")+" LIKE '%|" + base.Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM "
                                + this.MapTable("O1999_9")
                                + cs.ToString();
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Explicit IDalBase implementation that forwards both get and set to the base class's
        /// CheckRight, so the interface and the base class share one value.
        /// </summary>
        bool IDalBase.CheckRight {
            get {
                return base.CheckRight;
            }
            set {
                base.CheckRight = value;
            }
        }
    }
}
