/*
 * Reads and writes records of the mapped O1989_5 table and, through the nested Tag class, rows of
 * O1989_17. Both classes run their SQL over the Command and DataReader inherited from OleDbBase,
 * so each method clears Command.Parameters, sets CommandText and closes the reader before the next
 * statement. Most values are bound through ? placeholders, which OleDb fills by position, so
 * parameters are added in placeholder order. Modify and Delete first rewrite matching entries in
 * the |-delimited lists held by O1989_10 and O1989_6, then update or delete the O1989_5 row. The
 * Move methods renumber P1989_5_49 and P1989_5_50, and List and GetRecordCount share one way of
 * building conditions so their results agree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
using QuanoRen.VideoModule.Dal;

namespace QuanoRen.VideoModule.OleDb
{
    /// <summary>
    /// Holds each O1989_5 record as a dictionary or DataTable row keyed by the unmapped property
    /// names, while the SQL uses the names MapColumn returns. Values are read from the reader by
    /// ordinal, so every select list and its read sequence must keep the same order. Columns mapped
    /// with Lang use their variant for the current language. P1989_5_57 holds the |-delimited list
    /// of Lang values the record was saved under, and List and GetRecordCount filter on it.
    /// </summary>
    public class Person : OleDbBase, IPerson
    {
        /// <summary>
        /// Looks up P1989_5_35 for the row whose P1989_5_34 equals guid. ExecuteScalar returns null
        /// when no row matches, and that is reported as 0. A found value is unboxed directly to
        /// int, so the column must come back as Int32.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_5_34", MapType("P1989_5_34")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1989_5_35") + " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_34") + "=?";
            object o = Command.ExecuteScalar();
            if (o == null)
                return 0;
            return (int) o;
        }

        /// <summary>
        /// Works in the other direction from GetInnerIDFromGuid: it takes P1989_5_34 from the row
        /// whose P1989_5_35 equals id, and returns Guid.Empty when no row matches. A found value is
        /// unboxed directly to Guid.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1989_5_34") + " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_35") + "=?";
            object o = Command.ExecuteScalar();
            if (o == null)
                return Guid.Empty;
            return (Guid) o;
        }

        /// <summary>
        /// Loads one record by any of three keys. A string id is first tried against P1989_5_319.
        /// If that finds nothing, a GUID-shaped string becomes a Guid, a digits-only string is kept
        /// as it is, and any other string returns null. A Guid is then matched against P1989_5_34
        /// and anything else against P1989_5_35. The result maps property names to raw values, with
        /// null GUID columns turned into Guid.Empty. Null is returned when no row qualifies.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // The select list is built once and reused. The P1989_5_319 attempt assigns sb plus
            // its WHERE clause to CommandText without changing sb, so the fallback query below can
            // still append a different WHERE to the same builder.
            StringBuilder sb = new StringBuilder(@"SELECT TOP 1");
            sb.Append(" " + MapColumn("P1989_5_34"));
            sb.Append("," + MapColumn("P1989_5_35"));
            sb.Append("," + MapColumn("P1989_5_39", Lang));
            sb.Append("," + MapColumn("P1989_5_398"));
            sb.Append("," + MapColumn("P1989_5_40", Lang));
            sb.Append("," + MapColumn("P1989_5_36"));
            sb.Append("," + MapColumn("P1989_5_62", Lang));
            sb.Append("," + MapColumn("P1989_5_322"));
            sb.Append("," + MapColumn("P1989_5_323"));
            sb.Append("," + MapColumn("P1989_5_324"));
            sb.Append("," + MapColumn("P1989_5_325"));
            sb.Append("," + MapColumn("P1989_5_37"));
            sb.Append("," + MapColumn("P1989_5_64", Lang));
            sb.Append("," + MapColumn("P1989_5_330"));
            sb.Append("," + MapColumn("P1989_5_331"));
            sb.Append("," + MapColumn("P1989_5_332"));
            sb.Append("," + MapColumn("P1989_5_333"));
            sb.Append("," + MapColumn("P1989_5_38"));
            sb.Append("," + MapColumn("P1989_5_66", Lang));
            sb.Append("," + MapColumn("P1989_5_326"));
            sb.Append("," + MapColumn("P1989_5_327"));
            sb.Append("," + MapColumn("P1989_5_328"));
            sb.Append("," + MapColumn("P1989_5_329"));
            sb.Append("," + MapColumn("P1989_5_41"));
            sb.Append("," + MapColumn("P1989_5_42"));
            sb.Append("," + MapColumn("P1989_5_47", Lang));
            sb.Append("," + MapColumn("P1989_5_53", Lang));
            sb.Append("," + MapColumn("P1989_5_54", Lang));
            sb.Append("," + MapColumn("P1989_5_69"));
            sb.Append("," + MapColumn("P1989_5_45"));
            sb.Append("," + MapColumn("P1989_5_43"));
            sb.Append("," + MapColumn("P1989_5_70"));
            sb.Append("," + MapColumn("P1989_5_46"));
            sb.Append("," + MapColumn("P1989_5_44"));
            sb.Append("," + MapColumn("P1989_5_48"));
            sb.Append("," + MapColumn("P1989_5_51"));
            sb.Append("," + MapColumn("P1989_5_52"));
            sb.Append("," + MapColumn("P1989_5_49"));
            sb.Append("," + MapColumn("P1989_5_50"));
            sb.Append("," + MapColumn("P1989_5_68", Lang));
            sb.Append("," + MapColumn("P1989_5_334"));
            sb.Append("," + MapColumn("P1989_5_335"));
            sb.Append("," + MapColumn("P1989_5_336"));
            sb.Append("," + MapColumn("P1989_5_337"));
            sb.Append("," + MapColumn("P1989_5_317"));
            sb.Append("," + MapColumn("P1989_5_318"));
            sb.Append("," + MapColumn("P1989_5_319"));
            sb.Append("," + MapColumn("P1989_5_320"));
            sb.Append("," + MapColumn("P1989_5_321"));
            sb.Append(" FROM " + MapTable("O1989_5"));
            // found becomes true only when the P1989_5_319 lookup returned a row. In that case
            // DataReader stays open on that result, the fallback block is skipped, and the row is
            // read below.
            bool found = false;
            if (id is string)
            {
                // OleDb binds ? placeholders by position. The id parameter added next must
                // therefore come before the optional restriction parameter, matching the order of
                // the two placeholders in the text.
                Command.CommandText = sb + " WHERE " + MapColumn("P1989_5_319") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1989_5_319", MapType("P1989_5_319")).Value = id;
                // This restriction applies when CheckRight is on and the current user's
                // HasSelfLimitation entry converts to true. Only rows whose P1989_5_45 equals that
                // user's ID, parsed as a Guid, can then be found. The same restriction is repeated
                // in the fallback query and in List and GetRecordCount.
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        Command.CommandText += " AND " + MapColumn("P1989_5_45") + "=?";
                        Command.Parameters.Add("@P1989_5_45", MapType("P1989_5_45")).Value = new Guid(user["ID"]);
                    }
                }
                DataReader = Command.ExecuteReader();
                // HasRows is checked before Read, so an empty result falls through to the other
                // keys instead of reading a missing row.
                found = DataReader.HasRows;
                if (!found)
                {
                    // The reader is closed before Command runs again. The pattern accepts 32 hex
                    // digits with optional hyphens between the groups and optional braces.
                    // Examples: "42" stays a string and is compared with P1989_5_35 below, while
                    // "abc" ends the lookup with null.
                    DataReader.Close();
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                        id = new Guid(id.ToString());
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                        return null;
                }
            }

            // Reached for Guid and non-string ids, and for strings that were converted or kept
            // above. Example: Get(7) and Get("7") both end here with WHERE P1989_5_35=?, while a
            // Guid id uses P1989_5_34.
            if (!found)
            {
                if (id is Guid)
                {
                    sb.Append(" WHERE " + MapColumn("P1989_5_34") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1989_5_34", MapType("P1989_5_34")).Value = id;
                }
                else
                {
                    sb.Append(" WHERE " + MapColumn("P1989_5_35") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35")).Value = id;
                }
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        sb.Append(" AND " + MapColumn("P1989_5_45") + "=?");
                        Command.Parameters.Add("@P1989_5_45", MapType("P1989_5_45")).Value = new Guid(user["ID"]);
                    }
                }
                // Unlike the string path, this path appends its WHERE and optional restriction to
                // sb itself, so they become part of the final text.
                Command.CommandText = sb.ToString();
                DataReader = Command.ExecuteReader();
                // No row under the fallback key means the record is absent or hidden by the user
                // restriction. Both cases close the reader and return null.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            
            // Values are copied by ordinal in exactly the order of the select list above. Adding
            // or moving a column needs the same change in both places, or every later key receives
            // the wrong value.
            DataReader.Read();
            int i = 0;
            item["P1989_5_34"] = DataReader[i++];
            item["P1989_5_35"] = DataReader[i++];
            item["P1989_5_39"] = DataReader[i++];
            item["P1989_5_398"] = DataReader[i++];
            item["P1989_5_40"] = DataReader[i++];
            // The GUID columns P1989_5_36, 37, 38, 45 and 46 turn a database null into Guid.Empty,
            // so callers get a Guid rather than DBNull for them.
            item["P1989_5_36"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1989_5_62"] = DataReader[i++];
            item["P1989_5_322"] = DataReader[i++];
            item["P1989_5_323"] = DataReader[i++];
            item["P1989_5_324"] = DataReader[i++];
            item["P1989_5_325"] = DataReader[i++];
            item["P1989_5_37"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1989_5_64"] = DataReader[i++];
            item["P1989_5_330"] = DataReader[i++];
            item["P1989_5_331"] = DataReader[i++];
            item["P1989_5_332"] = DataReader[i++];
            item["P1989_5_333"] = DataReader[i++];
            item["P1989_5_38"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1989_5_66"] = DataReader[i++];
            item["P1989_5_326"] = DataReader[i++];
            item["P1989_5_327"] = DataReader[i++];
            item["P1989_5_328"] = DataReader[i++];
            item["P1989_5_329"] = DataReader[i++];
            item["P1989_5_41"] = DataReader[i++];
            item["P1989_5_42"] = DataReader[i++];
            item["P1989_5_47"] = DataReader[i++];
            item["P1989_5_53"] = DataReader[i++];
            item["P1989_5_54"] = DataReader[i++];
            item["P1989_5_69"] = DataReader[i++];
            item["P1989_5_45"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1989_5_43"] = DataReader[i++];
            item["P1989_5_70"] = DataReader[i++];
            item["P1989_5_46"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1989_5_44"] = DataReader[i++];
            item["P1989_5_48"] = DataReader[i++];
            item["P1989_5_51"] = DataReader[i++];
            item["P1989_5_52"] = DataReader[i++];
            item["P1989_5_49"] = DataReader[i++];
            item["P1989_5_50"] = DataReader[i++];
            item["P1989_5_68"] = DataReader[i++];
            item["P1989_5_334"] = DataReader[i++];
            item["P1989_5_335"] = DataReader[i++];
            item["P1989_5_336"] = DataReader[i++];
            item["P1989_5_337"] = DataReader[i++];
            item["P1989_5_317"] = DataReader[i++];
            item["P1989_5_318"] = DataReader[i++];
            // A null P1989_5_319 falls back to ordinal 1, the P1989_5_35 value. Modify and Delete
            // use the same fallback when they look up the entry for this record in the key lists.
            item["P1989_5_319"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
            i++;
            item["P1989_5_320"] = DataReader[i++];
            item["P1989_5_321"] = DataReader[i++];
            DataReader.Close();

            return item;
        }

        /// <summary>
        /// Inserts a new O1989_5 record from item and changes the caller's dictionary in place.
        /// P1989_5_57 is added, and the P1989_5_58 and P1989_5_59 flags are replaced by P1989_5_49
        /// and P1989_5_50 values. Only then does PrepareParameters turn the remaining entries into
        /// the column and VALUES lists.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // Marks the record as saved under the current language only: for a Lang of X the value
            // is "|X|". Dictionary.Add throws if the caller already supplied P1989_5_57.
            item.Add("P1989_5_57", "|" + Lang + "|");

            // A true flag places the record after the current maximum of P1989_5_49. With existing
            // values 1, 2 and 5 the new value is 6. When the column holds no values, MAX yields
            // null, which comes back as DBNull, and the record gets 1. A false flag stores 0. The
            // flag key is then removed, so it does not reach PrepareParameters as a column.
            if (item.ContainsKey("P1989_5_58"))
            {
                if (Convert.ToBoolean(item["P1989_5_58"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1989_5_49") + ") + 1 FROM " + MapTable("O1989_5");
                    object o = Command.ExecuteScalar();
                    if (o == DBNull.Value)
                    {
                        item["P1989_5_49"] = 1;
                    }
                    else
                    {
                        item["P1989_5_49"] = o;
                    }
                }
                else
                {
                    item["P1989_5_49"] = 0;                    
                }
                item.Remove("P1989_5_58");
            }

            // Same numbering as above, applied to P1989_5_50 and driven by the P1989_5_59 flag.
            if (item.ContainsKey("P1989_5_59"))
            {
                if (Convert.ToBoolean(item["P1989_5_59"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1989_5_50") + ") + 1 FROM " + MapTable("O1989_5");
                    object o = Command.ExecuteScalar();
                    if (o == DBNull.Value)
                    {
                        item["P1989_5_50"] = 1;
                    }
                    else
                    {
                        item["P1989_5_50"] = o;
                    }
                }
                else
                {
                    item["P1989_5_50"] = 0;
                }
                item.Remove("P1989_5_59");
            }

            // PrepareParameters receives both builders and the adjusted item and provides the
            // column list and the VALUES list for the INSERT. The MAX queries above add no
            // parameters, so the collection is still empty from the Clear at the top when it runs.
            StringBuilder ids = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(ids, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1989_5") + "(" + ids + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Applies changes to record id in two stages. First, for O1989_10 (d == 0) and O1989_6 (d
        /// == 1), rows whose key list contains this record's P1989_5_319 entry get the entry at
        /// that position replaced in each parallel list named in changes. Then P1989_5_57 gains the
        /// current Lang if it is missing, the P1989_5_58 and P1989_5_59 flags are converted as in
        /// Add, and the O1989_5 row is updated. The list stage reads the old P1989_5_319 from
        /// O1989_5, so it has to run before the final UPDATE.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            for(int d = 0; d < 2; d++)
            {
                Command.Parameters.Clear();
                string parameterValues = null;
                // The change keys map to columns of O1989_10: P1989_5_39 plus Lang goes to
                // language-mapped P1989_10_219, P1989_5_317 to 313, 318 to 314, 319 to 315, and
                // 320 to 316. columns always starts with the row key and P1989_10_315, so dr[0]
                // and dr[1] below are those two. parameterValues collects the SET clauses in the
                // same order as their parameters.
                if (d == 0)
                {
                    string columns = MapColumn("P1989_10_177") + "," + MapColumn("P1989_10_315");
                    // Language-specific changes are keyed by the property name with Lang appended.
                    // A change keyed for another language is therefore not passed on to the lists.
                    if (changes.ContainsKey("P1989_5_39" + Lang))
                    {
                        Command.Parameters.Add("@P1989_10_219", MapType("P1989_10_219")).Value = changes["P1989_5_39" + Lang];
                        columns += "," + MapColumn("P1989_10_219", Lang);
                        parameterValues = MapColumn("P1989_10_219", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1989_5_317"))
                    {
                        Command.Parameters.Add("@P1989_10_313", MapType("P1989_10_313")).Value = changes["P1989_5_317"];
                        columns += "," + MapColumn("P1989_10_313");
                        if (parameterValues != null)
                            parameterValues += ",";
                        parameterValues += MapColumn("P1989_10_313") + "=?";
                    }
                    if (changes.ContainsKey("P1989_5_318"))
                    {
                        Command.Parameters.Add("@P1989_10_314", MapType("P1989_10_314")).Value = changes["P1989_5_318"];
                        columns += "," + MapColumn("P1989_10_314");
                        if (parameterValues != null)
                            parameterValues += ",";
                        parameterValues += MapColumn("P1989_10_314") + "=?";
                    }
                    // P1989_10_315 is not added to columns here because it is already the second
                    // selected column.
                    if (changes.ContainsKey("P1989_5_319"))
                    {
                        Command.Parameters.Add("@P1989_10_315", MapType("P1989_10_315")).Value = changes["P1989_5_319"];
                        if (parameterValues != null)
                            parameterValues += ",";
                        parameterValues += MapColumn("P1989_10_315") + "=?";
                    }
                    if (changes.ContainsKey("P1989_5_320"))
                    {
                        Command.Parameters.Add("@P1989_10_316", MapType("P1989_10_316")).Value = changes["P1989_5_320"];
                        columns += "," + MapColumn("P1989_10_316");
                        if (parameterValues != null)
                            parameterValues += ",";
                        parameterValues += MapColumn("P1989_10_316") + "=?";
                    }

                    // The lists are touched only when at least one tracked key is present in
                    // changes. The values given to the parameters above are overwritten row by row
                    // below.
                    if (Command.Parameters.Count > 0)
                    {
                        // Value is this record's current entry in the key lists. It is the
                        // record's P1989_5_319, or its id as text when that column is null, the
                        // same fallback Get uses.
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_5_319") + " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_35") + "=" + id;
                        string Value = Convert.ToString(Command.ExecuteScalar());
                        if (Value == "")
                            Value = id.ToString();

                        // Fill runs the current CommandText of the shared Command, so the SELECT
                        // must be set before Fill. Single quotes in Value are doubled for the
                        // literal. The surrounding pipes make the LIKE match only a whole entry:
                        // Value 12 matches |3|12| but not |3|123|.
                        OleDbDataAdapter oda = new OleDbDataAdapter();
                        oda.SelectCommand = Command;
                        DataTable dt = new DataTable();
                        Command.CommandText = "SELECT " + columns + " FROM " + MapTable("O1989_10") + " WHERE " + MapColumn("P1989_10_315") + " LIKE '%|" + Value.Replace("'", "''") + "|%'";
                        oda.Fill(dt);

                        // The key parameter is added last so it binds to the WHERE placeholder
                        // that follows all SET placeholders. It is then reached through
                        // Parameters[Count - 1] for each row.
                        Command.Parameters.Add("@P1989_10_177", MapType("P1989_10_177"));
                        foreach (DataRow dr in dt.Rows)
                        {
                            // index is the position of Value among the entries. Splitting "|x|y|"
                            // gives empty first and last elements, which the loop bounds skip.
                            // Example: with dr[1] "|7|x|9|", Value "x" and a new P1989_5_319 of
                            // "z", index is 2 and the rebuilt list is "|7|z|9|". Without a
                            // P1989_5_319 change, the list is rebuilt unchanged and not sent.
                            int index = 0;
                            string tValue = null;
                            string[] values = null;

                            values = dr[1].ToString().Split('|');
                            for (int i = 1; i < values.Length - 1; i++)
                            {
                                if (values[i] == Value)
                                    index = i;
                                if (tValue == null)
                                    tValue = "|";
                                // The replacement is decided in the same pass that sets index, so
                                // every occurrence of Value is replaced here. The other lists use
                                // only the last matching position.
                                if (index == i && changes.ContainsKey("P1989_5_319"))
                                    tValue += changes["P1989_5_319"] +"|";
                                else
                                    tValue += values[i] + "|";
                            }
                            if (changes.ContainsKey("P1989_5_319"))
                                Command.Parameters["@P1989_10_315"].Value = tValue;

                            // Each parallel list is rebuilt with the entry at index replaced. The
                            // mapped column name has its surrounding square brackets stripped so
                            // it can be used to look up the filled DataTable's column. Example:
                            // "|a|b|c|" with index 2 and new value "B" becomes "|a|B|c|". If index
                            // stays 0, no entry is replaced.
                            if (changes.ContainsKey("P1989_5_39" + Lang))
                            {
                                tValue = null;
                                values = dr[MapColumn("P1989_10_219", Lang).TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < values.Length - 1; i++)
                                {
                                    if (tValue == null)
                                        tValue = "|";

                                    if (index == i)
                                        tValue += changes["P1989_5_39" + Lang] + "|";
                                    else
                                        tValue += values[i] + "|";
                                }
                                Command.Parameters["@P1989_10_219"].Value = tValue;
                            }
                            // Same rebuild for the P1989_10_313 list, using the new P1989_5_317
                            // value.
                            if (changes.ContainsKey("P1989_5_317"))
                            {
                                tValue = null;
                                values = dr[MapColumn("P1989_10_313").TrimStart('[').TrimEnd(']')].ToString().Split('|');

                                for (int i = 1; i < values.Length - 1; i++)
                                {
                                    if (tValue == null)
                                        tValue = "|";

                                    if (index == i)
                                        tValue += changes["P1989_5_317"] + "|";
                                    else
                                        tValue += values[i] + "|";
                                }
                                Command.Parameters["@P1989_10_313"].Value = tValue;
                            }
                            // Same rebuild for the P1989_10_314 list, using the new P1989_5_318
                            // value.
                            if (changes.ContainsKey("P1989_5_318"))
                            {
                                tValue = null;
                                values = dr[MapColumn("P1989_10_314").TrimStart('[').TrimEnd(']')].ToString().Split('|');

                                for (int i = 1; i < values.Length - 1; i++)
                                {
                                    if (tValue == null)
                                        tValue = "|";

                                    if (index == i)
                                        tValue += changes["P1989_5_318"] + "|";
                                    else
                                        tValue += values[i] + "|";
                                }
                                Command.Parameters["@P1989_10_314"].Value = tValue;
                            }
                            // Same rebuild for the P1989_10_316 list, using the new P1989_5_320
                            // value.
                            if (changes.ContainsKey("P1989_5_320"))
                            {
                                tValue = null;
                                values = dr[MapColumn("P1989_10_316").TrimStart('[').TrimEnd(']')].ToString().Split('|');

                                for (int i = 1; i < values.Length - 1; i++)
                                {
                                    if (tValue == null)
                                        tValue = "|";

                                    if (index == i)
                                        tValue += changes["P1989_5_320"] + "|";
                                    else
                                        tValue += values[i] + "|";
                                }
                                Command.Parameters["@P1989_10_316"].Value = tValue;
                            }
                            // The SET clauses contain only the changed lists, in parameter order.
                            // The row is identified by its P1989_10_177 key taken from dr[0].
                            Command.Parameters[Command.Parameters.Count - 1].Value = dr[0];
                            Command.CommandText = "UPDATE " + MapTable("O1989_10") + " SET " + parameterValues + " WHERE " + MapColumn("P1989_10_177") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    // Second pass, over O1989_6, with the same logic as the O1989_10 pass. Here
                    // P1989_6_96 is the row key, P1989_6_355 the key list, and P1989_6_135, 353,
                    // 354 and 356 the parallel lists. Any change to one pass needs the same change
                    // in the other.
                    string columns = MapColumn("P1989_6_96") + "," + MapColumn("P1989_6_355");
                    if (changes.ContainsKey("P1989_5_39" + Lang))
                    {
                        Command.Parameters.Add("@P1989_6_135", MapType("P1989_6_135")).Value = changes["P1989_5_39" + Lang];
                        columns += "," + MapColumn("P1989_6_135", Lang);
                        parameterValues = MapColumn("P1989_6_135", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1989_5_317"))
                    {
                        Command.Parameters.Add("@P1989_6_353", MapType("P1989_6_353")).Value = changes["P1989_5_317"];
                        columns += "," + MapColumn("P1989_6_353");
                        if (parameterValues != null)
                            parameterValues += ",";
                        parameterValues += MapColumn("P1989_6_353") + "=?";
                    }
                    if (changes.ContainsKey("P1989_5_318"))
                    {
                        Command.Parameters.Add("@P1989_6_354", MapType("P1989_6_354")).Value = changes["P1989_5_318"];
                        columns += "," + MapColumn("P1989_6_354");
                        if (parameterValues != null)
                            parameterValues += ",";
                        parameterValues += MapColumn("P1989_6_354") + "=?";
                    }
                    if (changes.ContainsKey("P1989_5_319"))
                    {
                        Command.Parameters.Add("@P1989_6_355", MapType("P1989_6_355")).Value = changes["P1989_5_319"];
                        if (parameterValues != null)
                            parameterValues += ",";
                        parameterValues += MapColumn("P1989_6_355") + "=?";
                    }
                    if (changes.ContainsKey("P1989_5_320"))
                    {
                        Command.Parameters.Add("@P1989_6_356", MapType("P1989_6_356")).Value = changes["P1989_5_320"];
                        columns += "," + MapColumn("P1989_6_356");
                        if (parameterValues != null)
                            parameterValues += ",";
                        parameterValues += MapColumn("P1989_6_356") + "=?";
                    }

                    if (Command.Parameters.Count > 0)
                    {
                        // Reads the same Value as the first pass, because O1989_5 is not updated
                        // until both passes finish.
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_5_319") + " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_35") + "=" + id;
                        string Value = Convert.ToString(Command.ExecuteScalar());
                        if (Value == "")
                            Value = id.ToString();

                        OleDbDataAdapter oda = new OleDbDataAdapter();
                        oda.SelectCommand = Command;
                        DataTable dt = new DataTable();
                        Command.CommandText = "SELECT " + columns + " FROM " + MapTable("O1989_6") + " WHERE " + MapColumn("P1989_6_355") + " LIKE '%|" + Value.Replace("'", "''") + "|%'";
                        oda.Fill(dt);

                        // Key parameter for the WHERE, added after the SET parameters, exactly as
                        // in the first pass.
                        Command.Parameters.Add("@P1989_6_96", MapType("P1989_6_96"));
                        foreach (DataRow dr in dt.Rows)
                        {
                            int index = 0;
                            string tValue = null;
                            string[] values = null;

                            // Same position search and P1989_5_319 replacement as in the first
                            // pass, applied to the P1989_6_355 list.
                            values = dr[1].ToString().Split('|');
                            for (int i = 1; i < values.Length - 1; i++)
                            {
                                if (values[i] == Value)
                                    index = i;
                                if (tValue == null)
                                    tValue = "|";
                                if (index == i && changes.ContainsKey("P1989_5_319"))
                                    tValue += changes["P1989_5_319"] + "|";
                                else
                                    tValue += values[i] + "|";
                            }
                            if (changes.ContainsKey("P1989_5_319"))
                                Command.Parameters["@P1989_6_355"].Value = tValue;

                            // Rebuilds the current language's P1989_6_135 list at index.
                            if (changes.ContainsKey("P1989_5_39" + Lang))
                            {
                                tValue = null;
                                values = dr[MapColumn("P1989_6_135", Lang).TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < values.Length - 1; i++)
                                {
                                    if (tValue == null)
                                        tValue = "|";

                                    if (index == i)
                                        tValue += changes["P1989_5_39" + Lang] + "|";
                                    else
                                        tValue += values[i] + "|";
                                }
                                Command.Parameters["@P1989_6_135"].Value = tValue;
                            }
                            // Rebuilds the P1989_6_353 list with the new P1989_5_317 value.
                            if (changes.ContainsKey("P1989_5_317"))
                            {
                                tValue = null;
                                values = dr[MapColumn("P1989_6_353").TrimStart('[').TrimEnd(']')].ToString().Split('|');

                                for (int i = 1; i < values.Length - 1; i++)
                                {
                                    if (tValue == null)
                                        tValue = "|";

                                    if (index == i)
                                        tValue += changes["P1989_5_317"] + "|";
                                    else
                                        tValue += values[i] + "|";
                                }
                                Command.Parameters["@P1989_6_353"].Value = tValue;
                            }
                            // Rebuilds the P1989_6_354 list with the new P1989_5_318 value.
                            if (changes.ContainsKey("P1989_5_318"))
                            {
                                tValue = null;
                                values = dr[MapColumn("P1989_6_354").TrimStart('[').TrimEnd(']')].ToString().Split('|');

                                for (int i = 1; i < values.Length - 1; i++)
                                {
                                    if (tValue == null)
                                        tValue = "|";

                                    if (index == i)
                                        tValue += changes["P1989_5_318"] + "|";
                                    else
                                        tValue += values[i] + "|";
                                }
                                Command.Parameters["@P1989_6_354"].Value = tValue;
                            }
                            // Rebuilds the P1989_6_356 list with the new P1989_5_320 value.
                            if (changes.ContainsKey("P1989_5_320"))
                            {
                                tValue = null;
                                values = dr[MapColumn("P1989_6_356").TrimStart('[').TrimEnd(']')].ToString().Split('|');

                                for (int i = 1; i < values.Length - 1; i++)
                                {
                                    if (tValue == null)
                                        tValue = "|";

                                    if (index == i)
                                        tValue += changes["P1989_5_320"] + "|";
                                    else
                                        tValue += values[i] + "|";
                                }
                                Command.Parameters["@P1989_6_356"].Value = tValue;
                            }
                            // Binds this row's P1989_6_96 key, held by the last parameter, to the
                            // WHERE placeholder.
                            Command.Parameters[Command.Parameters.Count - 1].Value = dr[0];
                            Command.CommandText = "UPDATE " + MapTable("O1989_6") + " SET " + parameterValues + " WHERE " + MapColumn("P1989_6_96") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                }
            }

            // Reads the record's language list. If Lang is absent it is appended, so "|A|" with
            // Lang B becomes "|A|B|", and List and GetRecordCount will then include the record for
            // that language. changes.Add throws if the caller already put P1989_5_57 in changes.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1989_5_57") + " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_35") + "=?";
            string lang = Convert.ToString(Command.ExecuteScalar());
            if (!lang.Contains("|" + Lang + "|"))
                changes.Add("P1989_5_57", lang + Lang + "|");

            // Same flag conversion as in Add. A true flag moves the record after the current
            // maximum of P1989_5_49, a false flag sets it to 0, and the flag key is dropped. A
            // record that already holds the maximum still gets MAX + 1.
            if (changes.ContainsKey("P1989_5_58"))
            {
                if (Convert.ToBoolean(changes["P1989_5_58"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1989_5_49") + ") + 1 FROM " + MapTable("O1989_5");
                    object o = Command.ExecuteScalar();
                    if (o == DBNull.Value)
                    {
                        changes["P1989_5_49"] = 1;
                    }
                    else
                    {
                        changes["P1989_5_49"] = o;
                    }
                }
                else
                {
                    changes["P1989_5_49"] = 0;
                }
                changes.Remove("P1989_5_58");
            }

            // Same conversion for the P1989_5_59 flag into P1989_5_50.
            if (changes.ContainsKey("P1989_5_59"))
            {
                if (Convert.ToBoolean(changes["P1989_5_59"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1989_5_50") + ") + 1 FROM " + MapTable("O1989_5");
                    object o = Command.ExecuteScalar();
                    if (o == DBNull.Value)
                    {
                        changes["P1989_5_50"] = 1;
                    }
                    else
                    {
                        changes["P1989_5_50"] = o;
                    }
                }
                else
                {
                    changes["P1989_5_50"] = 0;
                }
                changes.Remove("P1989_5_59");
            }

            // PrepareParameters appends the SET clauses for changes, including the P1989_5_57 and
            // numbering entries added above. The id parameter is added after it so it binds to the
            // trailing WHERE placeholder.
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1989_5") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1989_5_35") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes record id after removing its entry from every key list in O1989_10 and O1989_6.
        /// In each matching row, the entries at the same position in the parallel lists are removed
        /// too. Value, the record's P1989_5_319 or its id as text, identifies the entry to remove.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35")).Value = id;
            // This lookup must run before the O1989_5 row is deleted at the end, because the key
            // lists are matched on this value.
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_5_319") + " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_35") + "=" + id;
            string Value = Command.ExecuteScalar().ToString();
            if (Value == "")
                Value = id.ToString();

            // One adapter serves both passes. It reuses Command, and each pass replaces
            // CommandText before calling Fill.
            OleDbDataAdapter oda = new OleDbDataAdapter();
            oda.SelectCommand = Command;
            for (int d = 0; d < 2; d++)
            {
                if (d == 0)
                {
                    // Selects the row key at ordinal 0 and the current language's P1989_10_219 at
                    // 1. Ordinals 2 to 5 hold P1989_10_313, P1989_10_314, P1989_10_315 (the key
                    // list) and P1989_10_316. The parameters added below follow the UPDATE's SET
                    // order, with the key last.
                    DataTable dt = new DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1989_10_177") + "," + MapColumn("P1989_10_219", Lang) + "," + MapColumn("P1989_10_313") + "," + MapColumn("P1989_10_314") + "," + MapColumn("P1989_10_315") + "," + MapColumn("P1989_10_316") + " FROM " + MapTable("O1989_10") + " WHERE " + MapColumn("P1989_10_315") + " LIKE '%|" + Value.Replace("'", "''") + "|%'";
                    oda.Fill(dt);

                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1989_10_219", MapType("P1989_10_219"));
                    Command.Parameters.Add("@P1989_10_313", MapType("P1989_10_313"));
                    Command.Parameters.Add("@P1989_10_314", MapType("P1989_10_314"));
                    Command.Parameters.Add("@P1989_10_315", MapType("P1989_10_315"));
                    Command.Parameters.Add("@P1989_10_316", MapType("P1989_10_316"));
                    Command.Parameters.Add("@P1989_10_177", MapType("P1989_10_177"));
                    foreach (DataRow dr in dt.Rows)
                    {
                        string values39 = null;
                        string valuesn39 = null;
                        string values317 = null;
                        string values318 = null;
                        string values320 = null;
                        // The language list may be shorter than the key list. It is padded to the
                        // key list's length so the positions line up, and padded slots become
                        // empty entries when they are concatenated.
                        string[] values = dr[1].ToString().Split('|');
                        if (values.Length < dr[4].ToString().Split('|').Length)
                            Array.Resize(ref values, dr[4].ToString().Split('|').Length);
                        string[] values2 = dr[2].ToString().Split('|');
                        string[] values3 = dr[3].ToString().Split('|');
                        string[] values4 = dr[4].ToString().Split('|');
                        string[] values5 = dr[5].ToString().Split('|');
                        // Copies every position except the one whose key entry equals Value into
                        // all five lists. Example: key list "|a|b|c|" with Value "b" becomes
                        // "|a|c|", and a language list "|x|y|z|" becomes "|x|z|". If Value was the
                        // only entry, nothing is copied, the builders stay null and all five
                        // columns are set to DBNull.
                        for (int i = 1; i < values4.Length - 1; i++)
                        {
                            if (values4[i] == Value)
                                continue;

                            if (values39 == null)
                            {
                                values39 = "|";
                                valuesn39 = "|";
                                values317 = "|";
                                values318 = "|";
                                values320 = "|";
                            }
                            values39 += values[i] + "|";
                            valuesn39 += values2[i] + "|";
                            values317 += values3[i] + "|";
                            values318 += values4[i] + "|";
                            values320 += values5[i] + "|";
                        }
                        // Parameters are set by index in the order they were added: the five SET
                        // placeholders first, then the WHERE key.
                        Command.Parameters[0].Value = values39 == null ? DBNull.Value : (object) values39;
                        Command.Parameters[1].Value = valuesn39 == null ? DBNull.Value : (object)valuesn39;
                        Command.Parameters[2].Value = values317 == null ? DBNull.Value : (object)values317;
                        Command.Parameters[3].Value = values318 == null ? DBNull.Value : (object)values318;
                        Command.Parameters[4].Value = values320 == null ? DBNull.Value : (object)values320;
                        Command.Parameters[5].Value = dr[0];
                        Command.CommandText = "UPDATE " + MapTable("O1989_10") + " SET " + MapColumn("P1989_10_219", Lang) + "=?," + MapColumn("P1989_10_313") + "=?," + MapColumn("P1989_10_314") + "=?," + MapColumn("P1989_10_315") + "=?," + MapColumn("P1989_10_316") + "=? WHERE " + MapColumn("P1989_10_177") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
                else
                {
                    // Second pass, over O1989_6, with the same ordinals and removal logic. Here
                    // P1989_6_96 is the row key, P1989_6_355 the key list, and P1989_6_135, 353,
                    // 354 and 356 the parallel lists.
                    DataTable dt = new DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1989_6_96") + "," + MapColumn("P1989_6_135", Lang) + "," + MapColumn("P1989_6_353") + "," + MapColumn("P1989_6_354") + "," + MapColumn("P1989_6_355") + "," + MapColumn("P1989_6_356") + " FROM " + MapTable("O1989_6") + " WHERE " + MapColumn("P1989_6_355") + " LIKE '%|" + Value.Replace("'", "''") + "|%'";
                    oda.Fill(dt);

                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1989_6_135", MapType("P1989_6_135"));
                    Command.Parameters.Add("@P1989_6_353", MapType("P1989_6_353"));
                    Command.Parameters.Add("@P1989_6_354", MapType("P1989_6_354"));
                    Command.Parameters.Add("@P1989_6_355", MapType("P1989_6_355"));
                    Command.Parameters.Add("@P1989_6_356", MapType("P1989_6_356"));
                    Command.Parameters.Add("@P1989_6_96", MapType("P1989_6_96"));
                    foreach (DataRow dr in dt.Rows)
                    {
                        string values39 = null;
                        string valuesn39 = null;
                        string values317 = null;
                        string values318 = null;
                        string values320 = null;
                        string[] values = dr[1].ToString().Split('|');
                        if (values.Length < dr[4].ToString().Split('|').Length)
                            Array.Resize(ref values, dr[4].ToString().Split('|').Length);
                        string[] values2 = dr[2].ToString().Split('|');
                        string[] values3 = dr[3].ToString().Split('|');
                        string[] values4 = dr[4].ToString().Split('|');
                        string[] values5 = dr[5].ToString().Split('|');
                        for (int i = 1; i < values4.Length - 1; i++)
                        {
                            if (values4[i] == Value)
                                continue;

                            if (values39 == null)
                            {
                                values39 = "|";
                                valuesn39 = "|";
                                values317 = "|";
                                values318 = "|";
                                values320 = "|";
                            }
                            values39 += values[i] + "|";
                            valuesn39 += values2[i] + "|";
                            values317 += values3[i] + "|";
                            values318 += values4[i] + "|";
                            values320 += values5[i] + "|";
                        }
                        Command.Parameters[0].Value = values39 == null ? DBNull.Value : (object) values39;
                        Command.Parameters[1].Value = valuesn39 == null ? DBNull.Value : (object) valuesn39;
                        Command.Parameters[2].Value = values317 == null ? DBNull.Value : (object) values317;
                        Command.Parameters[3].Value = values318 == null ? DBNull.Value : (object) values318;
                        Command.Parameters[4].Value = values320 == null ? DBNull.Value : (object) values320;
                        Command.Parameters[5].Value = dr[0];
                        Command.CommandText = "UPDATE " + MapTable("O1989_6") + " SET " + MapColumn("P1989_6_135", Lang) + "=?," + MapColumn("P1989_6_353") + "=?," + MapColumn("P1989_6_354") + "=?," + MapColumn("P1989_6_355") + "=?," + MapColumn("P1989_6_356") + "=? WHERE " + MapColumn("P1989_6_96") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
            }

            // The record itself is removed only after both tables have dropped its entries.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_35") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves record from to the P1989_5_49 position of record to, shifting the records in
        /// between so the positions stay distinct. Both arguments are P1989_5_35 values. A record
        /// with no row reads as position 0, because Convert.ToInt32 turns a null scalar into 0.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (from == to)
                return;
            Command.Parameters.Clear();
            // One parameter is reused for every statement. Its value ends as from, and the final
            // UPDATE relies on that for its WHERE placeholder.
            Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35"));
            Command.CommandText = "SELECT " + MapColumn("P1989_5_49") + " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_35") + "=?";
            Command.Parameters["@P1989_5_35"].Value = to;
            int toIndex = Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT " + MapColumn("P1989_5_49") + " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_35") + "=?";
            Command.Parameters["@P1989_5_35"].Value = from;
            int fromIndex = Convert.ToInt32(Command.ExecuteScalar());
            // Moving up: with from at 5 and to at 2, the rows at 2, 3 and 4 become 3, 4 and 5,
            // then from takes 2.
            if (fromIndex > toIndex)
            {
                Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_49") + "=" + MapColumn("P1989_5_49") + "+1 WHERE " + MapColumn("P1989_5_49") + ">=" + toIndex + " AND " + MapColumn("P1989_5_49") + " < " + fromIndex;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_49") + "=" + toIndex + " WHERE " + MapColumn("P1989_5_35") + "=?";
            }
            else if (fromIndex == toIndex)
            {
                // Equal positions: every row after toIndex shifts up by one, and from takes
                // toIndex + 1, directly after to. With both at 4, the rows at 5 and 6 become 6 and
                // 7, and from becomes 5.
                Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_49") + "=" + MapColumn("P1989_5_49") + "+1 WHERE " + MapColumn("P1989_5_49") + ">" + toIndex;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_49") + "=" + (toIndex + 1) + " WHERE " + MapColumn("P1989_5_35") + "=?";
            }
            else
            {
                // Moving down: with from at 2 and to at 5, the rows at 3, 4 and 5 become 2, 3 and
                // 4, then from takes 5.
                Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_49") + "=" + MapColumn("P1989_5_49") + "-1 WHERE " + MapColumn("P1989_5_49") + "<=" + toIndex + " AND " + MapColumn("P1989_5_49") + " > " + fromIndex;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_49") + "=" + toIndex + " WHERE " + MapColumn("P1989_5_35") + "=?";
            }
            // Runs the final UPDATE the branch chose, which places from through its P1989_5_35
            // parameter.
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Same algorithm as MoveRecommend, applied to P1989_5_50, with the same three cases and
        /// the same treatment of a missing row as position 0.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (from == to)
                return;
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35"));
            Command.CommandText = "SELECT " + MapColumn("P1989_5_50") + " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_35") + "=?";
            Command.Parameters["@P1989_5_35"].Value = to;
            int toIndex = Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT " + MapColumn("P1989_5_50") + " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_35") + "=?";
            Command.Parameters["@P1989_5_35"].Value = from;
            int fromIndex = Convert.ToInt32(Command.ExecuteScalar());
            if (fromIndex > toIndex)
            {
                Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_50") + "=" + MapColumn("P1989_5_50") + "+1 WHERE " + MapColumn("P1989_5_50") + ">=" + toIndex + " AND " + MapColumn("P1989_5_50") + " < " + fromIndex;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_50") + "=" + toIndex + " WHERE " + MapColumn("P1989_5_35") + "=?";
            }
            else if (fromIndex == toIndex)
            {
                Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_50") + "=" + MapColumn("P1989_5_50") + "+1 WHERE " + MapColumn("P1989_5_50") + ">" + toIndex;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_50") + "=" + (toIndex + 1) + " WHERE " + MapColumn("P1989_5_35") + "=?";
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_50") + "=" + MapColumn("P1989_5_50") + "-1 WHERE " + MapColumn("P1989_5_50") + "<=" + toIndex + " AND " + MapColumn("P1989_5_50") + " > " + fromIndex;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_50") + "=" + toIndex + " WHERE " + MapColumn("P1989_5_35") + "=?";
            }
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of the O1989_5 records visible in the current language. condition is
        /// wrapped in parentheses after the language filter. Three tokens are rewritten before the
        /// condition reaches SQL: P1989_5_58 and P1989_5_59 compared with true, false, 1 or 0, and
        /// P1989_5_60 compared with a number or GUID. Rows are limited with TOP page * pageSize,
        /// and earlier pages are skipped while reading.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Column types come from MapCSType. Unlike Get, this set omits P1989_5_53, 54, 49 and
            // 50 and places P1989_5_42 before 41, matching the select order below.
            DataTable dt = new DataTable();
            dt.Columns.Add("P1989_5_34", MapCSType("P1989_5_34"));
            dt.Columns.Add("P1989_5_35", MapCSType("P1989_5_35"));
            dt.Columns.Add("P1989_5_39", MapCSType("P1989_5_39"));
            dt.Columns.Add("P1989_5_398", MapCSType("P1989_5_398"));
            dt.Columns.Add("P1989_5_40", MapCSType("P1989_5_40"));
            dt.Columns.Add("P1989_5_36", MapCSType("P1989_5_36"));
            dt.Columns.Add("P1989_5_62", MapCSType("P1989_5_62"));
            dt.Columns.Add("P1989_5_322", MapCSType("P1989_5_322"));
            dt.Columns.Add("P1989_5_323", MapCSType("P1989_5_323"));
            dt.Columns.Add("P1989_5_324", MapCSType("P1989_5_324"));
            dt.Columns.Add("P1989_5_325", MapCSType("P1989_5_325"));
            dt.Columns.Add("P1989_5_37", MapCSType("P1989_5_37"));
            dt.Columns.Add("P1989_5_64", MapCSType("P1989_5_64"));
            dt.Columns.Add("P1989_5_330", MapCSType("P1989_5_330"));
            dt.Columns.Add("P1989_5_331", MapCSType("P1989_5_331"));
            dt.Columns.Add("P1989_5_332", MapCSType("P1989_5_332"));
            dt.Columns.Add("P1989_5_333", MapCSType("P1989_5_333"));
            dt.Columns.Add("P1989_5_38", MapCSType("P1989_5_38"));
            dt.Columns.Add("P1989_5_66", MapCSType("P1989_5_66"));
            dt.Columns.Add("P1989_5_326", MapCSType("P1989_5_326"));
            dt.Columns.Add("P1989_5_327", MapCSType("P1989_5_327"));
            dt.Columns.Add("P1989_5_328", MapCSType("P1989_5_328"));
            dt.Columns.Add("P1989_5_329", MapCSType("P1989_5_329"));
            dt.Columns.Add("P1989_5_42", MapCSType("P1989_5_42"));
            dt.Columns.Add("P1989_5_41", MapCSType("P1989_5_41"));
            dt.Columns.Add("P1989_5_47", MapCSType("P1989_5_47"));
            dt.Columns.Add("P1989_5_69", MapCSType("P1989_5_69"));
            dt.Columns.Add("P1989_5_45", MapCSType("P1989_5_45"));
            dt.Columns.Add("P1989_5_43", MapCSType("P1989_5_43"));
            dt.Columns.Add("P1989_5_70", MapCSType("P1989_5_70"));
            dt.Columns.Add("P1989_5_46", MapCSType("P1989_5_46"));
            dt.Columns.Add("P1989_5_44", MapCSType("P1989_5_44"));
            dt.Columns.Add("P1989_5_48", MapCSType("P1989_5_48"));
            dt.Columns.Add("P1989_5_51", MapCSType("P1989_5_51"));
            dt.Columns.Add("P1989_5_52", MapCSType("P1989_5_52"));
            dt.Columns.Add("P1989_5_68", MapCSType("P1989_5_68"));
            dt.Columns.Add("P1989_5_334", MapCSType("P1989_5_334"));
            dt.Columns.Add("P1989_5_335", MapCSType("P1989_5_335"));
            dt.Columns.Add("P1989_5_336", MapCSType("P1989_5_336"));
            dt.Columns.Add("P1989_5_337", MapCSType("P1989_5_337"));
            dt.Columns.Add("P1989_5_317", MapCSType("P1989_5_317"));
            dt.Columns.Add("P1989_5_318", MapCSType("P1989_5_318"));
            dt.Columns.Add("P1989_5_319", MapCSType("P1989_5_319"));
            dt.Columns.Add("P1989_5_320", MapCSType("P1989_5_320"));
            dt.Columns.Add("P1989_5_321", MapCSType("P1989_5_321"));

            Command.Parameters.Clear();
            string ctable = string.Empty;
            string ctablealias = string.Empty;
            StringBuilder _condition = new StringBuilder();
            // ctable and ctablealias stay empty unless a P1989_5_60 token adds the join. Either
            // branch begins the WHERE clause with the language filter.
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                _condition.Append(" WHERE P1989_5_57 LIKE '%|" +
                                  Lang + @"|%' AND ");
                _condition.Append("(" + condition + ")");

                #region 专用

                // Only the first match of each pattern is rewritten. The token must stand alone:
                // preceded by the start, a space or an opening parenthesis, and followed by a
                // space, a closing parenthesis or the end. So "P1989_5_58 = true" becomes
                // P1989_5_49>0 and "P1989_5_58=0" becomes P1989_5_49=0, and TRUE and true are
                // treated alike. The rewritten text then goes through ParseCondition with the
                // rest.
                m = Regex.Match(_condition.ToString(),
                    @"(?<=(^|\s|\())P1989_5_58\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    _condition.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        _condition.Insert(m.Index,
                                          "P1989_5_49>0");
                    else
                        _condition.Insert(m.Index,
                                          "P1989_5_49=0");
                }
                // Same rewrite for P1989_5_59, testing P1989_5_50 against 0.
                m = Regex.Match(_condition.ToString(),
                    @"(?<=(^|\s|\())P1989_5_59\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    _condition.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        _condition.Insert(m.Index,
                                          "P1989_5_50>0");
                    else
                        _condition.Insert(m.Index,
                                          "P1989_5_50=0");
                }
                // ParseCondition receives the condition, with alias s, after the flag rewrites.
                // The P1989_5_60 token is handled after it.
                ParseCondition(_condition, "s");

                // P1989_5_60 takes either digits or a GUID, which may be bare, braced, quoted, or
                // quoted and braced. A bare GUID is wrapped in braces before it is placed directly
                // in the lookup SQL, which returns the matching O1989_2 row's P1989_2_20. Digits
                // are used as given.
                m = Regex.Match(_condition.ToString(),
                    @"(?<=(^|\s|\())P1989_5_60\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    _condition.Remove(m.Index, m.Length);
                    object value = null;
                    if (m.Groups["InnerID"].Success)
                    {
                        value = m.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string g = m.Groups["Guid"].Value;
                        if (!g.StartsWith("{") && !g.StartsWith("'"))
                            g = "{" + g + "}";
                        Command.CommandText = "SELECT " + MapColumn("P1989_2_20") + " FROM " + MapTable("O1989_2") + " WHERE " + MapColumn("P1989_2_19") + "=" + g;
                        value = Command.ExecuteScalar();
                    }

                    // The opening parenthesis in ctable pairs with the closing one at the end of
                    // ctablealias, giving FROM (O1989_5 AS s INNER JOIN O1989_2 AS r ON ...). The
                    // inserted test keeps rows whose joined P1989_2_20 equals value, or whose
                    // P1989_2_24 has value after a dot. With value 12, "3.12" and "3.12.40" match
                    // through the two LIKE patterns, while "3.123" does not.
                    ctable += "(";
                    ctablealias += " INNER JOIN " + MapTable("O1989_2") + " AS r ON r." + MapColumn("P1989_2_19") + "=s." + MapColumn("P1989_5_36") + ")";
                    _condition.Insert(m.Index, "(r." + MapColumn("P1989_2_20") + "=" + value + " OR r." + MapColumn("P1989_2_24") + " LIKE '%." + value + "' OR r." + MapColumn("P1989_2_24") + " LIKE '%." + value + ".%')");
                }
                #endregion

            }
            else
                _condition.Append(" WHERE s." + MapColumn("P1989_5_57") + " LIKE '%|" + Lang + "|%'");

            // The user restriction is appended after all condition rewrites. The length check
            // always succeeds here, because both branches above start the WHERE clause.
            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    if (_condition.Length > 0)
                        _condition.Append(" AND ");
                    _condition.Append("s." + MapColumn("P1989_5_45") + "=?");
                    Command.Parameters.Add("@P1989_5_45", MapType("P1989_5_45")).Value = new Guid(user["ID"]);
                }
            }
            // Without sort, rows come with the highest P1989_5_35 first. With a sort, ParseSort
            // translates it for alias s.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "s");
            else
                sort = " ORDER BY s." + MapColumn("P1989_5_35") + " DESC";

            StringBuilder sb = new StringBuilder("SELECT");
            // Paging example: page 3 with pageSize 10 selects TOP 30, skips 20 rows while reading
            // and keeps 10. TOP is omitted when either argument is 0 or less. With pageSize -1,
            // the reader keeps every row.
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + (page*pageSize));
            sb.Append(" s." + MapColumn("P1989_5_34"));
            sb.Append(",s." + MapColumn("P1989_5_35"));
            sb.Append(",s." + MapColumn("P1989_5_39", Lang));
            sb.Append(",s." + MapColumn("P1989_5_398"));
            sb.Append(",s." + MapColumn("P1989_5_40", Lang));
            sb.Append(",s." + MapColumn("P1989_5_36"));
            sb.Append(",s." + MapColumn("P1989_5_62", Lang));
            sb.Append(",s." + MapColumn("P1989_5_322"));
            sb.Append(",s." + MapColumn("P1989_5_323"));
            sb.Append(",s." + MapColumn("P1989_5_324"));
            sb.Append(",s." + MapColumn("P1989_5_325"));
            sb.Append(",s." + MapColumn("P1989_5_37"));
            sb.Append(",s." + MapColumn("P1989_5_64", Lang));
            sb.Append(",s." + MapColumn("P1989_5_330"));
            sb.Append(",s." + MapColumn("P1989_5_331"));
            sb.Append(",s." + MapColumn("P1989_5_332"));
            sb.Append(",s." + MapColumn("P1989_5_333"));
            sb.Append(",s." + MapColumn("P1989_5_38"));
            sb.Append(",s." + MapColumn("P1989_5_66", Lang));
            sb.Append(",s." + MapColumn("P1989_5_326"));
            sb.Append(",s." + MapColumn("P1989_5_327"));
            sb.Append(",s." + MapColumn("P1989_5_328"));
            sb.Append(",s." + MapColumn("P1989_5_329"));
            sb.Append(",s." + MapColumn("P1989_5_42"));
            sb.Append(",s." + MapColumn("P1989_5_41"));
            sb.Append(",s." + MapColumn("P1989_5_47", Lang));
            sb.Append(",s." + MapColumn("P1989_5_69"));
            sb.Append(",s." + MapColumn("P1989_5_45"));
            sb.Append(",s." + MapColumn("P1989_5_43"));
            sb.Append(",s." + MapColumn("P1989_5_70"));            
            sb.Append(",s." + MapColumn("P1989_5_46"));
            sb.Append(",s." + MapColumn("P1989_5_44"));
            sb.Append(",s." + MapColumn("P1989_5_48"));
            sb.Append(",s." + MapColumn("P1989_5_51"));
            sb.Append(",s." + MapColumn("P1989_5_52"));
            sb.Append(",s." + MapColumn("P1989_5_68", Lang));
            sb.Append(",s." + MapColumn("P1989_5_334"));
            sb.Append(",s." + MapColumn("P1989_5_335"));
            sb.Append(",s." + MapColumn("P1989_5_336"));
            sb.Append(",s." + MapColumn("P1989_5_337"));
            sb.Append(",s." + MapColumn("P1989_5_317"));
            sb.Append(",s." + MapColumn("P1989_5_318"));
            sb.Append(",s." + MapColumn("P1989_5_319"));
            sb.Append(",s." + MapColumn("P1989_5_320"));
            sb.Append(",s." + MapColumn("P1989_5_321"));
            // The pieces are joined as ctable, the table with alias s, ctablealias, the WHERE text
            // and then sort. This order keeps the parenthesised join valid and the ORDER BY last.
            sb.Append(" FROM " + ctable + MapTable("O1989_5") + " AS s");
            sb.Append(ctablealias + _condition + sort);
            Command.CommandText = sb.ToString();

            int aCount = 0;
            int count = 0;
            // start is negative for page 0, in which case nothing is skipped. count stops the loop
            // once pageSize rows have been kept.
            int start = (page - 1) * pageSize;

            // The reader stays open during the loop and is closed after it, including after the
            // early break, before Command can run again.
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (aCount < start)
                    {
                        aCount++;
                        continue;
                    }
                    if (count == pageSize) break;
                }
                // Reads by ordinal in the select order above. GUID columns map null to Guid.Empty,
                // and P1989_5_319 falls back to P1989_5_35, as in Get.
                DataRow dr = dt.NewRow();
                int i = 0;
                dr["P1989_5_34"] = DataReader[i++];
                dr["P1989_5_35"] = DataReader[i++];
                dr["P1989_5_39"] = DataReader[i++];
                dr["P1989_5_398"] = DataReader[i++];
                dr["P1989_5_40"] = DataReader[i++];
                dr["P1989_5_36"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                dr["P1989_5_62"] = DataReader[i++];
                dr["P1989_5_322"] = DataReader[i++];
                dr["P1989_5_323"] = DataReader[i++];
                dr["P1989_5_324"] = DataReader[i++];
                dr["P1989_5_325"] = DataReader[i++];
                dr["P1989_5_37"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                dr["P1989_5_64"] = DataReader[i++];
                dr["P1989_5_330"] = DataReader[i++];
                dr["P1989_5_331"] = DataReader[i++];
                dr["P1989_5_332"] = DataReader[i++];
                dr["P1989_5_333"] = DataReader[i++];
                dr["P1989_5_38"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                dr["P1989_5_66"] = DataReader[i++];
                dr["P1989_5_326"] = DataReader[i++];
                dr["P1989_5_327"] = DataReader[i++];
                dr["P1989_5_328"] = DataReader[i++];
                dr["P1989_5_329"] = DataReader[i++];
                dr["P1989_5_42"] = DataReader[i++];
                dr["P1989_5_41"] = DataReader[i++];
                dr["P1989_5_47"] = DataReader[i++];
                dr["P1989_5_69"] = DataReader[i++];
                dr["P1989_5_45"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                dr["P1989_5_43"] = DataReader[i++];
                dr["P1989_5_70"] = DataReader[i++];
                dr["P1989_5_46"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                dr["P1989_5_44"] = DataReader[i++];
                dr["P1989_5_48"] = DataReader[i++];
                dr["P1989_5_51"] = DataReader[i++];
                dr["P1989_5_52"] = DataReader[i++];
                dr["P1989_5_68"] = DataReader[i++];
                dr["P1989_5_334"] = DataReader[i++];
                dr["P1989_5_335"] = DataReader[i++];
                dr["P1989_5_336"] = DataReader[i++];
                dr["P1989_5_337"] = DataReader[i++];
                dr["P1989_5_317"] = DataReader[i++];
                dr["P1989_5_318"] = DataReader[i++];
                dr["P1989_5_319"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
                i++;
                dr["P1989_5_320"] = DataReader[i++];
                dr["P1989_5_321"] = DataReader[i++];
                dt.Rows.Add(dr);
                count++;
            }
            DataReader.Close();

            return dt;
        }

        /// <summary>
        /// Counts the rows List would return without paging. The condition handling, join and user
        /// restriction repeat those in List so the totals match the pages. A change to one method
        /// needs the same change in the other.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            string ctable = string.Empty;
            string ctablealias = string.Empty;
            StringBuilder _condition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;

                _condition.Append(" WHERE P1989_5_57 LIKE '%|" + Lang + @"|%' AND ");
                _condition.Append("(" + condition + ")");

                #region 专用

                // Same P1989_5_58 and P1989_5_59 rewrites as List, done before ParseCondition.
                m = Regex.Match(_condition.ToString(),
                    @"(?<=(^|\s|\())P1989_5_58\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    _condition.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        _condition.Insert(m.Index,
                                          "P1989_5_49>0");
                    else
                        _condition.Insert(m.Index,
                                          "P1989_5_49=0");
                }
                m = Regex.Match(_condition.ToString(),
                    @"(?<=(^|\s|\())P1989_5_59\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    _condition.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        _condition.Insert(m.Index,
                                          "P1989_5_50>0");
                    else
                        _condition.Insert(m.Index,
                                          "P1989_5_50=0");
                }
                #endregion

                ParseCondition(_condition, "s");

                #region 专用

                // Same P1989_5_60 handling as List: the GUID form is resolved through O1989_2, and
                // the join is added with its paired parentheses.
                m = Regex.Match(_condition.ToString(),
                    @"(?<=(^|\s|\())P1989_5_60\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    _condition.Remove(m.Index, m.Length);
                    object value = null;
                    if (m.Groups["InnerID"].Success)
                    {
                        value = m.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string g = m.Groups["Guid"].Value;
                        if (!g.StartsWith("{") && !g.StartsWith("'"))
                            g = "{" + g + "}";
                        Command.CommandText = "SELECT " + MapColumn("P1989_2_20") + " FROM " + MapTable("O1989_2") +
                                               " WHERE " + MapColumn("P1989_2_19") + "=" + g;
                        value = Command.ExecuteScalar();
                    }

                    ctable += "(";
                    ctablealias += " INNER JOIN " + MapTable("O1989_2") + " AS r ON r." +
                                   MapColumn("P1989_2_19") + "=s." + MapColumn("P1989_5_36") + ")";
                    _condition.Insert(m.Index,
                                      "(r." + MapColumn("P1989_2_20") + "=" + value + " OR r." +
                                      MapColumn("P1989_2_24") + " LIKE '%." + value + "' OR r." +
                                      MapColumn("P1989_2_24") + " LIKE '%." + value + ".%')");
                }
                #endregion
            }
            else
            {
                _condition.Append(" WHERE s." + MapColumn("P1989_5_57") + " LIKE '%|" + Lang + "|%'");
            }
            // Same per-user restriction as List, bound to the only placeholder in the statement.
            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    if (_condition.Length > 0)
                        _condition.Append(" AND ");
                    _condition.Append("s." + MapColumn("P1989_5_45") + "=?");
                    Command.Parameters.Add("@P1989_5_45", MapType("P1989_5_45")).Value = new Guid(user["ID"]);
                }
            }

            // COUNT(*) over the same FROM and WHERE text that List builds, with no ORDER BY or
            // TOP.
            Command.CommandText = "SELECT COUNT(*) FROM " + ctable + MapTable("O1989_5") + " AS s" + ctablealias + _condition;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Adds one to P1989_5_48 in a single UPDATE, so the database does the arithmetic and no
        /// read is needed first. An id with no row changes nothing.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_48") + "=" +
                                  MapColumn("P1989_5_48") + "+1 WHERE " + MapColumn("P1989_5_35") +
                                  "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Same single-statement increment, applied to P1989_5_51.
        /// </summary>
        public void IncrementUp(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_51") + "=" +
                                  MapColumn("P1989_5_51") + "+1 WHERE " + MapColumn("P1989_5_35") +
                                  "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Same single-statement increment, applied to P1989_5_52.
        /// </summary>
        public void IncrementDown(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_52") + "=" +
                                  MapColumn("P1989_5_52") + "+1 WHERE " + MapColumn("P1989_5_35") +
                                  "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads P1989_5_48 for id. Convert.ToInt32 turns the null scalar of a missing row into 0.
        /// </summary>
        public int GetHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35")).Value = id;
            Command.CommandText = "SELECT "+ MapColumn("P1989_5_48") +" FROM "+ MapTable("O1989_5") +" WHERE "+ MapColumn("P1989_5_35")
                                  + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads P1989_5_51 for id, with 0 for a missing row.
        /// </summary>
        public int GetUp(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1989_5_51") + " FROM " + MapTable("O1989_5") +
                                  " WHERE " + MapColumn("P1989_5_35")
                                  + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads P1989_5_52 for id, with 0 for a missing row.
        /// </summary>
        public int GetDown(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1989_5_52") + " FROM " + MapTable("O1989_5") +
                                  " WHERE " + MapColumn("P1989_5_35")
                                  + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Rewrites values across all O1989_5 records. For RegionID, LanguageID and SexID, from and
        /// to are GUID strings: every record referencing from is pointed at to, and the columns
        /// copied from the referenced row are refreshed. For Name, Description, Picture and
        /// Thumbnail, every occurrence of the substring from in that column becomes to. Any other
        /// property does nothing.
        /// </summary>
        public void Replace(string property, string from, string to)
        {
            switch (property)
            {
                case "RegionID":
                    {
                        // The @P1989_2_19 parameter holding to stays first and is reused. The
                        // UPDATE's first placeholder, the SET of P1989_5_36, binds to it, the five
                        // looked-up values follow, and the from GUID added last binds to the
                        // WHERE. The lookup reads P1989_2_22 for the current language plus
                        // P1989_2_387 to 390 from the O1989_2 row whose P1989_2_19 is to.
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1989_2_19", MapType("P1989_2_19")).Value = new Guid(to);
                        Command.CommandText = "SELECT " + MapColumn("P1989_2_22", Lang) + "," + MapColumn("P1989_2_387") + "," +
                                              MapColumn("P1989_2_388") + "," + MapColumn("P1989_2_389") + "," +
                                              MapColumn("P1989_2_390") + " FROM " + MapTable("O1989_2") + " WHERE " + MapColumn("P1989_2_19")
                                              + "=?";
                        DataReader = Command.ExecuteReader();
                        // The row for to is expected to exist, because its five values are read
                        // directly after Read.
                        DataReader.Read();
                        object v62 = DataReader[0];
                        object v322 = DataReader[1];
                        object v323 = DataReader[2];
                        object v324 = DataReader[3];
                        object v325 = DataReader[4];
                        DataReader.Close();
                        Command.Parameters.Add("@P1989_5_62", MapType("P1989_5_62")).Value = v62;
                        Command.Parameters.Add("@P1989_5_322", MapType("P1989_5_322")).Value = v322;
                        Command.Parameters.Add("@P1989_5_323", MapType("P1989_5_323")).Value = v323;
                        Command.Parameters.Add("@P1989_5_324", MapType("P1989_5_324")).Value = v324;
                        Command.Parameters.Add("@P1989_5_325", MapType("P1989_5_325")).Value = v325;
                        Command.Parameters.Add("@P1989_5_36", MapType("P1989_5_36")).Value = new Guid(from);
                        Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_36") + "=?," + MapColumn("P1989_5_62", Lang) + "=?," +
                                                    MapColumn("P1989_5_322") + "=?," + MapColumn("P1989_5_323") + "=?," +
                                                    MapColumn("P1989_5_324") + "=?," + MapColumn("P1989_5_325") + "=? WHERE " + MapColumn("P1989_5_36") +
                                                    "=?";
                        Command.ExecuteNonQuery();
                    }
                    break;
                // Same pattern against O1989_3. The to parameter binds to SET P1989_5_37, the
                // values of P1989_3_28 (current language) and P1989_3_383 to 386 fill P1989_5_64
                // and 330 to 333, and from selects the records to change.
                case "LanguageID":
                    {
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1989_3_26", MapType("P1989_3_26")).Value = new Guid(to);
                        Command.CommandText = "SELECT " + MapColumn("P1989_3_28", Lang) + "," + MapColumn("P1989_3_383") + "," +
                                              MapColumn("P1989_3_384") + "," + MapColumn("P1989_3_385") + "," +
                                              MapColumn("P1989_3_386") + " FROM " + MapTable("O1989_3") + " WHERE " + MapColumn("P1989_3_26")
                                              + "=?";
                        DataReader = Command.ExecuteReader();
                        DataReader.Read();
                        object v64 = DataReader[0];
                        object v330 = DataReader[1];
                        object v331 = DataReader[2];
                        object v332 = DataReader[3];
                        object v333 = DataReader[4];
                        DataReader.Close();
                        Command.Parameters.Add("@P1989_5_64", MapType("P1989_5_64")).Value = v64;
                        Command.Parameters.Add("@P1989_5_330", MapType("P1989_5_330")).Value = v330;
                        Command.Parameters.Add("@P1989_5_331", MapType("P1989_5_331")).Value = v331;
                        Command.Parameters.Add("@P1989_5_332", MapType("P1989_5_332")).Value = v332;
                        Command.Parameters.Add("@P1989_5_333", MapType("P1989_5_333")).Value = v333;
                        Command.Parameters.Add("@P1989_5_37", MapType("P1989_5_37")).Value = new Guid(from);
                        Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_37") + "=?," + MapColumn("P1989_5_64", Lang) + "=?," +
                                                    MapColumn("P1989_5_330") + "=?," + MapColumn("P1989_5_331") + "=?," +
                                                    MapColumn("P1989_5_332") + "=?," + MapColumn("P1989_5_333") + "=? WHERE " + MapColumn("P1989_5_37") +
                                                    "=?";
                        Command.ExecuteNonQuery();
                    }
                    break;
                // Same pattern against O1989_4. It refreshes P1989_5_38, P1989_5_66 and 326 to 329
                // from P1989_4_32 (current language) and P1989_4_391 to 394.
                case "SexID":
                    {
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1989_4_30", MapType("P1989_4_30")).Value = new Guid(to);
                        Command.CommandText = "SELECT " + MapColumn("P1989_4_32", Lang) + "," + MapColumn("P1989_4_391") + "," +
                                              MapColumn("P1989_4_392") + "," + MapColumn("P1989_4_393") + "," +
                                              MapColumn("P1989_4_394") + " FROM " + MapTable("O1989_4") + " WHERE " + MapColumn("P1989_4_30")
                                              + "=?";
                        DataReader = Command.ExecuteReader();
                        DataReader.Read();
                        object v66 = DataReader[0];
                        object v326 = DataReader[1];
                        object v327 = DataReader[2];
                        object v328 = DataReader[3];
                        object v329 = DataReader[4];
                        DataReader.Close();
                        Command.Parameters.Add("@P1989_5_66", MapType("P1989_5_66")).Value = v66;
                        Command.Parameters.Add("@P1989_5_326", MapType("P1989_5_326")).Value = v326;
                        Command.Parameters.Add("@P1989_5_327", MapType("P1989_5_327")).Value = v327;
                        Command.Parameters.Add("@P1989_5_328", MapType("P1989_5_328")).Value = v328;
                        Command.Parameters.Add("@P1989_5_329", MapType("P1989_5_329")).Value = v329;
                        Command.Parameters.Add("@P1989_5_38", MapType("P1989_5_38")).Value = new Guid(from);
                        Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_38") + "=?," + MapColumn("P1989_5_66", Lang) + "=?," +
                                                    MapColumn("P1989_5_326") + "=?," + MapColumn("P1989_5_327") + "=?," +
                                                    MapColumn("P1989_5_328") + "=?," + MapColumn("P1989_5_329") + "=? WHERE " + MapColumn("P1989_5_38") +
                                                    "=?";
                        Command.ExecuteNonQuery();
                    }
                    break;
                // from is bound to the LIKE placeholder, so every row containing it anywhere in
                // the current-language P1989_5_39 is loaded. Parameter 0 is then reused for the
                // new text, and the key parameter added after Fill binds to the WHERE. Example:
                // with from "ab" and to "cd", "xabyab" becomes "xcdycd", because string.Replace
                // changes every occurrence.
                case "Name":
                    {
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1989_5_39", MapType("P1989_5_39")).Value = from;
                        OleDbDataAdapter oda = new OleDbDataAdapter();
                        oda.SelectCommand = Command;
                        DataTable dt = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1989_5_39", Lang) + "," + MapColumn("P1989_5_35") +
                                              " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_39", Lang) +
                                              " LIKE '%' + ? + '%'";
                        oda.Fill(dt);
                        Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35"));
                        foreach (DataRow dr in dt.Rows)
                        {
                            Command.Parameters[0].Value = dr[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = dr[1];
                            Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_39", Lang) +
                                                  "=? WHERE " + MapColumn("P1989_5_35") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                    break;
                // Same substring replacement for the current-language P1989_5_47.
                case "Description":
                    {
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1989_5_47", MapType("P1989_5_47")).Value = from;
                        OleDbDataAdapter oda = new OleDbDataAdapter();
                        oda.SelectCommand = Command;
                        DataTable dt = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1989_5_47", Lang) + "," + MapColumn("P1989_5_35") +
                                              " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_47", Lang) +
                                              " LIKE '%' + ? + '%'";
                        oda.Fill(dt);
                        Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35"));
                        foreach (DataRow dr in dt.Rows)
                        {
                            Command.Parameters[0].Value = dr[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = dr[1];
                            Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_47", Lang) +
                                                  "=? WHERE " + MapColumn("P1989_5_35") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                    break;
                // Same substring replacement for P1989_5_41, which is not language-mapped.
                case "Picture":
                    {
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1989_5_41", MapType("P1989_5_41")).Value = from;
                        OleDbDataAdapter oda = new OleDbDataAdapter();
                        oda.SelectCommand = Command;
                        DataTable dt = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1989_5_41") + "," + MapColumn("P1989_5_35") +
                                              " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_41") +
                                              " LIKE '%' + ? + '%'";
                        oda.Fill(dt);
                        Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35"));
                        foreach (DataRow dr in dt.Rows)
                        {
                            Command.Parameters[0].Value = dr[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = dr[1];
                            Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_41") +
                                                  "=? WHERE " + MapColumn("P1989_5_35") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                    break;
                // Same substring replacement for P1989_5_42.
                case "Thumbnail":
                    {
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1989_5_42", MapType("P1989_5_42")).Value = from;
                        OleDbDataAdapter oda = new OleDbDataAdapter();
                        oda.SelectCommand = Command;
                        DataTable dt = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1989_5_42") + "," + MapColumn("P1989_5_35") +
                                              " FROM " + MapTable("O1989_5") + " WHERE " + MapColumn("P1989_5_42") +
                                              " LIKE '%' + ? + '%'";
                        oda.Fill(dt);
                        Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35"));
                        foreach (DataRow dr in dt.Rows)
                        {
                            Command.Parameters[0].Value = dr[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = dr[1];
                            Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + MapColumn("P1989_5_42") +
                                                  "=? WHERE " + MapColumn("P1989_5_35") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                    break;
            }
        }

        #region IDalBase 成员

        /// <summary>
        /// Explicit IDalBase implementation that forwards to the inherited CheckRight. That
        /// property decides whether Get, List and GetRecordCount apply the per-user restriction.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }

        #endregion

        #region ITag

        /// <summary>
        /// Handles rows of O1989_17, each pairing a P1989_17_73 value with a P1989_17_74 value that
        /// joins to P1989_15_237 in O1989_15. Its queries apply no per-user restriction and no
        /// language filter on P1989_5_57.
        /// </summary>
        public class Tag : OleDbBase, QuanoRen.VideoModule.Dal.Person.ITag
        {
            /// <summary>
            /// Same lookup as the outer GetInnerIDFromGuid, here on O1989_17: it returns
            /// P1989_17_72 for a P1989_17_71 value, and 0 when nothing matches.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1989_17_71", MapType("P1989_17_71")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1989_17_72") + " FROM " + MapTable("O1989_17") +
                                      " WHERE " + MapColumn("P1989_17_71") + "=?";
                object o = Command.ExecuteScalar();
                if (o == null)
                    return 0;
                return (int)o;
            }

            /// <summary>
            /// Returns P1989_17_71 for a P1989_17_72 value, and Guid.Empty when nothing matches.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1989_17_72", MapType("P1989_17_72")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1989_17_71") + " FROM " + MapTable("O1989_17") +
                                      " WHERE " + MapColumn("P1989_17_72") + "=?";
                object o = Command.ExecuteScalar();
                if (o == null)
                    return Guid.Empty;
                return (Guid)o;
            }

            /// <summary>
            /// Loads one O1989_17 row and returns its four columns in select order, or null when
            /// nothing matches. Unlike the outer Get, there is no attempt on a string key.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                StringBuilder sb = new StringBuilder(@"SELECT TOP 1");
                sb.Append(" " + MapColumn("P1989_17_71"));
                sb.Append("," + MapColumn("P1989_17_72"));
                sb.Append("," + MapColumn("P1989_17_73"));
                sb.Append("," + MapColumn("P1989_17_74"));
                sb.Append(" FROM " + MapTable("O1989_17"));

                // A Guid id matches P1989_17_71, and any other value is compared with P1989_17_72.
                if (id is Guid)
                {
                    sb.Append(" WHERE " + MapColumn("P1989_17_71") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1989_17_71", MapType("P1989_17_71")).Value = id;
                }
                else
                {
                    sb.Append(" WHERE " + MapColumn("P1989_17_72") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1989_17_72", MapType("P1989_17_72")).Value = id;
                }
                Command.CommandText = sb.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                DataReader.Read();
                int i = 0;
                item["P1989_17_71"] = DataReader[i++];
                item["P1989_17_72"] = DataReader[i++];
                item["P1989_17_73"] = DataReader[i++];
                item["P1989_17_74"] = DataReader[i++];
                DataReader.Close();

                return item;
            }

            /// <summary>
            /// Inserts item as given. PrepareParameters builds the column and VALUES lists, and no
            /// extra keys are added.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                StringBuilder ids = new StringBuilder();
                StringBuilder values = new StringBuilder();
                PrepareParameters(ids, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1989_17") + "(" + ids + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Deletes the row whose P1989_17_72 is id. Setting CommandText before the parameters
            /// makes no difference, because the statement runs only at ExecuteNonQuery.
            /// </summary>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1989_17") + " WHERE " + MapColumn("P1989_17_72") +
                                      "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1989_17_72", MapType("P1989_17_72")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Removes every row pairing personID in P1989_17_73 with tagID in P1989_17_74. If that
            /// pair occurs more than once, all copies go.
            /// </summary>
            public void Delete(Guid personID, Guid tagID)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1989_17_73", MapType("P1989_17_73")).Value = personID;
                Command.Parameters.Add("@P1989_17_74", MapType("P1989_17_74")).Value = tagID;
                Command.CommandText = "DELETE FROM " + MapTable("O1989_17") + " WHERE " + MapColumn("P1989_17_73") +
                                      "=? AND " + MapColumn("P1989_17_74") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Lists O1989_17 rows joined to O1989_15, adding the joined row's current-language
            /// P1989_15_239 and P1989_15_375 to 378. Paging works as in the outer List.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("P1989_17_72", MapCSType("P1989_17_72"));
                dt.Columns.Add("P1989_17_74", MapCSType("P1989_17_74"));
                dt.Columns.Add("P1989_17_75", MapCSType("P1989_17_75"));
                dt.Columns.Add("P1989_17_76", MapCSType("P1989_17_76"));
                dt.Columns.Add("P1989_17_399", MapCSType("P1989_17_399"));
                dt.Columns.Add("P1989_17_400", MapCSType("P1989_17_400"));
                dt.Columns.Add("P1989_17_401", MapCSType("P1989_17_401"));

                Command.Parameters.Clear();
                // Because of the inner join, rows without a matching O1989_15 row are left out.
                // condition is prefixed with WHERE and passed to ParseCondition with alias st.
                string ctablealias = " INNER JOIN " + MapTable("O1989_15") + " AS t ON t." + MapColumn("P1989_15_237") + "=st." + MapColumn("P1989_17_74");
                StringBuilder _condition = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    _condition.Append(" WHERE " + condition);
                    ParseCondition(_condition, "st");
                }
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "st");
                else
                    sort = " ORDER BY st." + MapColumn("P1989_17_72") + " DESC";


                StringBuilder sb = new StringBuilder("SELECT");
                // Same TOP page * pageSize limit as the outer List. Earlier pages are skipped in
                // the read loop below.
                if (page > 0 && pageSize > 0)
                    sb.Append(" TOP " + (page * pageSize));
                sb.Append(" st." + MapColumn("P1989_17_72"));
                sb.Append(",st." + MapColumn("P1989_17_74"));
                sb.Append(",t." + MapColumn("P1989_15_239", Lang));
                sb.Append(",t." + MapColumn("P1989_15_375"));
                sb.Append(",t." + MapColumn("P1989_15_376"));
                sb.Append(",t." + MapColumn("P1989_15_377"));
                sb.Append(",t." + MapColumn("P1989_15_378"));
                sb.Append(",t." + MapColumn("P1989_15_238"));
                sb.Append(" FROM " + MapTable("O1989_17") + " AS st");
                sb.Append(ctablealias + _condition);
                Command.CommandText = sb.ToString();

                int aCount = 0;
                int count = 0;
                int start = (page - 1) * pageSize;

                // Page 2 with pageSize 5 reads up to 10 rows, skips 5 and keeps 5. pageSize -1
                // keeps every row.
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (aCount < start)
                        {
                            aCount++;
                            continue;
                        }
                        if (count == pageSize) break;
                    }

                    DataRow dr = dt.NewRow();
                    int i = 0;
                    dr["P1989_17_72"] = DataReader[i++];
                    dr["P1989_17_74"] = DataReader[i++];
                    dr["P1989_17_75"] = DataReader[i++];
                    dr["P1989_17_76"] = DataReader[i++];
                    dr["P1989_17_399"] = DataReader[i++];
                    // Ordinals 2 to 6 come from t. Ordinal 7, P1989_15_238, is read only as the
                    // fallback when P1989_15_377 is null.
                    dr["P1989_17_400"] = DataReader[i] == DBNull.Value ? DataReader[7] : DataReader[i];
                    i++;
                    dr["P1989_17_401"] = DataReader[i++];
                    dt.Rows.Add(dr);
                    count++;
                }
                DataReader.Close();


                return dt;
            }

            /// <summary>
            /// Counts the rows List would join, using the same inner join and condition handling.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                string ctablealias = " INNER JOIN " + MapTable("O1989_15") + " AS t ON t." + MapColumn("P1989_15_237") + "=st." + MapColumn("P1989_17_74");
                StringBuilder _condition = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    _condition.Append(" WHERE " + condition);
                    ParseCondition(_condition, "st");
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1989_17") + " AS st" + ctablealias + _condition;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Lists O1989_15 entries referenced from O1989_17, one row per referenced P1989_17_74,
            /// with COUNT(*) giving how many O1989_17 rows point at each. P1989_17_77 receives
            /// P1989_15_240 and P1989_17_78 receives the count.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("P1989_17_75", MapCSType("P1989_17_75"));
                dt.Columns.Add("P1989_17_76", MapCSType("P1989_17_76"));
                dt.Columns.Add("P1989_17_399", MapCSType("P1989_17_399"));
                dt.Columns.Add("P1989_17_400", MapCSType("P1989_17_400"));
                dt.Columns.Add("P1989_17_401", MapCSType("P1989_17_401"));
                dt.Columns.Add("P1989_17_77", MapCSType("P1989_17_77"));
                dt.Columns.Add("P1989_17_78", MapCSType("P1989_17_78"));

                if (!string.IsNullOrEmpty(sort))
                {
                    // ORDER BY uses select-list ordinals: UsedTimes becomes 7, the COUNT(*)
                    // column, and HitCount becomes 6, P1989_15_240. Example: "UsedTimes DESC"
                    // becomes " ORDER BY 7 DESC". The default, 7 DESC, puts the most-referenced
                    // entries first. Any other text is passed through unchanged.
                    sort = sort.Replace("UsedTimes", "7").Replace("HitCount", "6");
                    sort = " ORDER BY " + sort;
                }
                else
                {
                    sort = " ORDER BY 7 DESC";
                }


                StringBuilder sb = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0)
                    sb.Append(" TOP " + (page * pageSize));

                sb.Append(" t." + MapColumn("P1989_15_239", Lang));
                sb.Append(",t." + MapColumn("P1989_15_375"));
                sb.Append(",t." + MapColumn("P1989_15_376"));
                sb.Append(",t." + MapColumn("P1989_15_377"));
                sb.Append(",t." + MapColumn("P1989_15_378"));
                sb.Append(",t." + MapColumn("P1989_15_240"));
                sb.Append(",COUNT(*)");
                sb.Append(",t." + MapColumn("P1989_15_238"));
                // Every non-aggregate selected column is also in GROUP BY, together with
                // vtr.P1989_17_74, so each group is one referenced entry. The sort is appended
                // after GROUP BY.
                sb.Append(" FROM "+ MapTable("O1989_17") +" AS vtr INNER JOIN "+ MapTable("O1989_15") +" AS t ON t."+ MapColumn("P1989_15_237") +"=vtr."+
                    MapColumn("P1989_17_74") + " GROUP BY vtr." + MapColumn("P1989_17_74") + ",t."+ MapColumn("P1989_15_239", Lang) +",t."+ MapColumn("P1989_15_375") +",t."+
                    MapColumn("P1989_15_376") +",t."+ MapColumn("P1989_15_377") +",t."+ MapColumn("P1989_15_378") +",t."+ MapColumn("P1989_15_240") +",t."+
                    MapColumn("P1989_15_238") + sort);
                Command.CommandText = sb.ToString();

                int aCount = 0;
                int count = 0;
                int start = (page - 1) * pageSize;

                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (aCount < start)
                        {
                            aCount++;
                            continue;
                        }
                        if (count == pageSize) break;
                    }

                    DataRow dr = dt.NewRow();
                    int i = 0;
                    dr["P1989_17_75"] = DataReader[i++];
                    dr["P1989_17_76"] = DataReader[i++];
                    dr["P1989_17_399"] = DataReader[i++];
                    // Ordinal 7, P1989_15_238, is read only as the fallback for a null
                    // P1989_15_377. Ordinals 5 and 6 then fill P1989_17_77 and 78.
                    dr["P1989_17_400"] = DataReader[i] == DBNull.Value ? DataReader[7] : DataReader[i];
                    i++;
                    dr["P1989_17_401"] = DataReader[i++];
                    dr["P1989_17_77"] = DataReader[i++];
                    dr["P1989_17_78"] = DataReader[i++];
                    dt.Rows.Add(dr);
                    count++;
                }
                DataReader.Close();


                return dt;
            }

            /// <summary>
            /// Counts the distinct P1989_17_74 values in O1989_17, using a derived table because
            /// COUNT is taken over the DISTINCT result.
            /// </summary>
            public int GetFilterRecordCount()
            {
                Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1989_17_74") + " FROM " +
                                      MapTable("O1989_17") + ")";
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            #region IDalBase 成员

            /// <summary>
            /// Explicit IDalBase implementation that forwards to the inherited CheckRight. No
            /// method of this class reads it.
            /// </summary>
            bool IDalBase.CheckRight
            {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }

            #endregion
        }

        #endregion
    }
}
