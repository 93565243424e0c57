/*
 * Reads and maintains platform records in table O1894_7 over OleDb, and keeps the pipe-delimited
 * lists in table O1894_1 that refer to a platform in step when that platform is modified or
 * deleted. The data methods share the inherited Command and DataReader and clear Command's
 * parameters before building their own SQL, so calls on one instance must not overlap. Table and
 * column names go through MapTable and MapColumn, and parameter types through MapType. OleDb binds
 * '?' placeholders by position, so parameters are added in the order their placeholders appear.
 * Get and List read the same seven columns and both substitute the numeric key when P1894_7_220 is
 * empty; List and GetRecordCount share the language filter on P1894_7_149.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Data;
using System.Data.OleDb;

using QuanoRen.DownModule.Dal;

namespace QuanoRen.DownModule.OleDb
{
    /// <summary>
    /// متد های پایگاه داده پلتفرم بر روی اکسس
    /// </summary>
    public class Platform : OleDbBase, IPlatform, IDalBase
    {
        /// <summary>
        /// Looks up P1894_7_146 for the row whose P1894_7_145 equals the Guid; when no row matches,
        /// ExecuteScalar yields null and 0 is returned.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Command is shared, so a parameter left from an earlier call would shift the
            // positional binding of the single '?'.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_7_145", MapType("P1894_7_145")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1894_7_146") + " FROM " + MapTable("O1894_7") + " WHERE " + MapColumn("P1894_7_145") + "=?";
            object value = Command.ExecuteScalar();
            if (value == null)
            {
                return 0;
            }
            else
            {
                return (int)value;
            }
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: matches on P1894_7_146 and returns P1894_7_145, or
        /// Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_7_146", MapType("P1894_7_146")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1894_7_145") + " FROM " + MapTable("O1894_7") + " WHERE " + MapColumn("P1894_7_146") + "=?";
            object value = Command.ExecuteScalar();
            if (value == null)
            {
                return Guid.Empty;
            }
            else
            {
                return (Guid)value;
            }
        }

        /// <summary>
        /// Resolves one record from an id that may be a system name, a Guid, a Guid-shaped string,
        /// a number or a digit string, and returns the seven columns keyed by their unmapped names,
        /// or null. Example: "12" finds no system name, is all digits, and is looked up by
        /// P1894_7_146; "abc" with no matching system name returns null.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // The column order here is what the positional reads at the end depend on.
            StringBuilder query = new StringBuilder("SELECT TOP 1");
            query.Append(" " + MapColumn("P1894_7_145"));
            query.Append("," + MapColumn("P1894_7_146"));
            // The name column is mapped with Lang, so only the current language's name is returned
            // under P1894_7_147.
            query.Append("," + MapColumn("P1894_7_147", Lang));
            query.Append("," + MapColumn("P1894_7_218"));
            query.Append("," + MapColumn("P1894_7_219"));
            query.Append("," + MapColumn("P1894_7_220"));
            query.Append("," + MapColumn("P1894_7_221"));
            query.Append(" FROM " + MapTable("O1894_7"));
            bool found = false;
            // در این بخش مشخص می گردد که آیا نام سیستمی جستجو شده است یا خیر
            if (id is string)
            {
                // The string is tried as a system name first; query itself is left unchanged so it
                // can take a different WHERE if this lookup fails.
                Command.CommandText = query + " WHERE " + MapColumn("P1894_7_220") + "=?";
                // پیاده سازی شناسه ورودی
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_7_220", MapType("P1894_7_220")).Value = id;
                // اجرای فرمان جستجو
                DataReader = Command.ExecuteReader();
                // اگر یک سطر یافت شد
                if (DataReader.HasRows)
                {
                    // The open reader is kept, so the second lookup is skipped and this row is
                    // read below.
                    found = true;
                }
                else
                {
                    // بستن پرس و جوی اول
                    DataReader.Close();
                    // The reader must be closed before Command runs again. The pattern accepts 32
                    // hex digits in 8-4-4-4-12 groups, hyphens and braces optional; such a string
                    // becomes a Guid so the lookup below uses P1894_7_145.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                    {
                        // A string that is not a known system name, not Guid-shaped and not all
                        // digits cannot match any key, so no second query is run. A digit string
                        // stays a string and is bound to P1894_7_146 below.
                        return null;
                    }
                }
            }
            // Any id that is not a Guid at this point, including an int or a digit string, is
            // matched against P1894_7_146.
            if (!found)
            {
                // در صورتی که شناسه یک شیء گوید
                if (id is Guid)
                {
                    query.Append(" WHERE " + MapColumn("P1894_7_145") + "=?");
                    Command.Parameters.Clear();
                    // پیاده سازی شناسه ورودی
                    Command.Parameters.Add("@P1894_7_145", MapType("P1894_7_145")).Value = id;
                }
                else
                {
                    // در صورتی که شناسه یک شماره باشد
                    query.Append(" WHERE " + MapColumn("P1894_7_146") + "=?");
                    Command.Parameters.Clear();
                    // پیاده سازی شناسه ورودی
                    Command.Parameters.Add("@P1894_7_146", MapType("P1894_7_146")).Value = id;
                }
                Command.CommandText = query.ToString();
                // اجرای فرمان جستجو
                DataReader = Command.ExecuteReader();
                // اگر یک سطر یافت شد
                if (!DataReader.HasRows)
                {
                    // پایان درخواست راه دور
                    DataReader.Close();
                    // برگشت هیچ رکوردی
                    return null;
                }
            }
            // تعیین رکورد
            DataReader.Read();
            // شمارنده پارامتر های ورودی
            int fieldIndex = 0;
            // Values are taken by position, so this order must match the SELECT list above.
            item["P1894_7_145"] = DataReader[fieldIndex++];
            item["P1894_7_146"] = DataReader[fieldIndex++];
            item["P1894_7_147"] = DataReader[fieldIndex++];
            item["P1894_7_218"] = DataReader[fieldIndex++];
            item["P1894_7_219"] = DataReader[fieldIndex++];
            // When no system name is stored, the numeric key at index 1 is returned in its place,
            // so callers see an identifier there.
            item["P1894_7_220"] = (DataReader[fieldIndex] == DBNull.Value) ? DataReader[1] : DataReader[fieldIndex]; fieldIndex++;
            item["P1894_7_221"] = DataReader[fieldIndex++];
            // پایان درخواست راه دور
            DataReader.Close();
            // برگشت دیتاست رکورد
            return item;
        }
        /// <summary>
        /// Inserts a platform and records the current language in P1894_7_149 wrapped in pipes,
        /// e.g. Lang "en" gives "|en|". Dictionary.Add changes the caller's dictionary and throws
        /// ArgumentException if it already holds P1894_7_149.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1894_7_149", "|" + Lang + "|");
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // PrepareParameters is expected to fill the column list, the placeholder list and
            // Command's parameters from item in matching order, which the INSERT text depends on.
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1894_7") + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Updates a platform. It first rewrites each O1894_1 row whose P1894_1_189 list names this
        /// platform, replacing the entry at the platform's position in the parallel pipe-delimited
        /// columns, then updates the O1894_7 row and adds the current language to its P1894_7_149
        /// list if missing.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            string set = null;
            // P1894_1_18 and P1894_1_189 come first in this SELECT list, so in the loop row[0] is
            // the row key and row[1] is the list searched for the platform.
            string mapTable = MapColumn("P1894_1_18") + "," + MapColumn("P1894_1_189");
            // در صورتی که نام تغییر پیدا کرده باشد
            if (changes.ContainsKey("P1894_7_147" + Lang))
            {
                // These blocks add parameters and "=?" fragments of set in the same order, and
                // P1894_1_18 is added last for the WHERE; because binding is positional, the
                // blocks must stay in step.
                Command.Parameters.Add("@P1894_1_64", MapType("P1894_1_64")).Value = changes["P1894_7_147" + Lang];
                mapTable += "," + MapColumn("P1894_1_64", Lang);
                set += MapColumn("P1894_1_64", Lang) + "=?";
            }
            if (changes.ContainsKey("P1894_7_218"))
            {
                Command.Parameters.Add("@P1894_1_187", MapType("P1894_1_187")).Value = changes["P1894_7_218"];
                mapTable += "," + MapColumn("P1894_1_187");
                // A comma is only added when an earlier block has already written to set.
                if (set != null) set += ",";
                set += MapColumn("P1894_1_187") + "=?";
            }
            if (changes.ContainsKey("P1894_7_219"))
            {
                Command.Parameters.Add("@P1894_1_188", MapType("P1894_1_188")).Value = changes["P1894_7_219"];
                mapTable += "," + MapColumn("P1894_1_188");
                if (set != null) set += ",";
                set += MapColumn("P1894_1_188") + "=?";
            }
            // در صورتی که نام سیستمی تغییر پیدا کرده باشد
            if (changes.ContainsKey("P1894_7_220"))
            {
                // P1894_1_189 is already in the SELECT list, so only the parameter and SET
                // fragment are added here.
                Command.Parameters.Add("@P1894_1_189", MapType("P1894_1_189")).Value = changes["P1894_7_220"];
                if (set != null) set += ",";
                set += MapColumn("P1894_1_189") + "=?";
            }
            // در صورتی که عنوان پلتفرم تغییر پیدا کرده فراخوانی های آن نیز باید تغییر پیدا کند
            if (changes.ContainsKey("P1894_7_221"))
            {
                Command.Parameters.Add("@P1894_1_190", MapType("P1894_1_190")).Value = changes["P1894_7_221"];
                mapTable += "," + MapColumn("P1894_1_190");
                if (set != null) set += ",";
                set += MapColumn("P1894_1_190") + "=?";
            }
            // در صورتی که پارامتری برای به روز رسانی وجود داشته
            if (Command.Parameters.Count > 0)
            {
                // The O1894_1 lists refer to a platform by its system name. Convert.ToString turns
                // both a missing row and DBNull into "", and then the numeric id is used instead,
                // matching the fallback in Get and List. id is an int, so concatenating it adds
                // only digits.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_7_220") + " FROM " + MapTable("O1894_7") + " WHERE " + MapColumn("P1894_7_146") + "=" + id;
                string id2 = Convert.ToString(Command.ExecuteScalar());
                if (id2 == "")
                {
                    id2 = id.ToString();
                }
                OleDbDataAdapter dataAdapter = new OleDbDataAdapter();
                dataAdapter.SelectCommand = Command;
                DataTable table = new DataTable();
                // Quotes are doubled to keep the name inside the literal, and the surrounding
                // pipes match only a whole list entry: "|mac|" matches "|win|mac|" but not
                // "|macos|".
                Command.CommandText =
                    "SELECT " + mapTable + " FROM " + MapTable("O1894_1") +
                    " WHERE " + MapColumn("P1894_1_189") + " LIKE " + "'%|" + id2.Replace("'", "''") + "|%'";
                dataAdapter.Fill(table);
                // Added after the Fill so it is the last parameter and binds to the WHERE
                // placeholder; its value is set for each row.
                Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18"));
                // به روز رسانی فراخوانی های پلتفرم
                foreach (DataRow row in table.Rows)
                {
                    // type keeps the platform's position in the row's list so the same position
                    // can be replaced in the parallel columns.
                    int type = 0;
                    string value = null;
                    string[] parts = row[1].ToString().Split('|');
                    // Lists start and end with a pipe, so Split gives empty first and last
                    // entries, which this loop skips. Example: "|win|mac|" with id2 "mac" and new
                    // name "osx" gives type 2 and value "|win|osx|".
                    for (int i = 1; i < parts.Length - 1; i++)
                    {
                        if (parts[i] == id2)
                        {
                            type = i;
                        }
                        // value stays null when the list has no entries, because the loop body
                        // never runs.
                        if (value == null)
                        {
                            value = "|";
                        }
                        if (type == i && changes.ContainsKey("P1894_7_220"))
                        {
                            value += changes["P1894_7_220"] + "|";
                        }
                        else
                        {
                            value += parts[i] + "|";
                        }
                    }
                    if (changes.ContainsKey("P1894_7_220"))
                    {
                        Command.Parameters["@P1894_1_189"].Value = value;
                    }
                    // Rebuilds the name list for the current language, replacing only the entry at
                    // position type; e.g. "|Windows|Mac|" with type 2 and new name "macOS" gives
                    // "|Windows|macOS|".
                    if (changes.ContainsKey("P1894_7_147" + Lang))
                    {
                        value = null;
                        // Square brackets are trimmed from the MapColumn result so it matches the
                        // column name that Fill gave the DataTable.
                        parts = row[MapColumn("P1894_1_64", Lang).TrimStart('[').TrimEnd(']')].ToString().Split('|');
                        for (int i = 1; i < parts.Length - 1; i++)
                        {
                            if (value == null)
                            {
                                value = "|";
                            }
                            if (type == i)
                            {
                                value += changes["P1894_7_147" + Lang] + "|";
                            }
                            else
                            {
                                value += parts[i] + "|";
                            }
                        }
                        Command.Parameters["@P1894_1_64"].Value = value;
                    }
                    // Same position-based replacement for P1894_1_187; entries at other positions
                    // are copied unchanged.
                    if (changes.ContainsKey("P1894_7_218"))
                    {
                        value = null;
                        parts = row[MapColumn("P1894_1_187").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                        for (int i = 1; i < parts.Length - 1; i++)
                        {
                            if (value == null)
                            {
                                value = "|";
                            }
                            if (type == i)
                            {
                                value += changes["P1894_7_218"] + "|";
                            }
                            else
                            {
                                value += parts[i] + "|";
                            }
                        }
                        Command.Parameters["@P1894_1_187"].Value = value;
                    }
                    // Same position-based replacement for P1894_1_188.
                    if (changes.ContainsKey("P1894_7_219"))
                    {
                        value = null;
                        parts = row[MapColumn("P1894_1_188").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                        for (int i = 1; i < parts.Length - 1; i++)
                        {
                            if (value == null)
                            {
                                value = "|";
                            }
                            if (type == i)
                            {
                                value += changes["P1894_7_219"] + "|";
                            }
                            else
                            {
                                value += parts[i] + "|";
                            }
                        }
                        Command.Parameters["@P1894_1_188"].Value = value;
                    }
                    // Same position-based replacement for P1894_1_190.
                    if (changes.ContainsKey("P1894_7_221"))
                    {
                        value = null;
                        parts = row[MapColumn("P1894_1_190").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                        for (int i = 1; i < parts.Length - 1; i++)
                        {
                            if (value == null)
                            {
                                value = "|";
                            }
                            if (type == i)
                            {
                                value += changes["P1894_7_221"] + "|";
                            }
                            else
                            {
                                value += parts[i] + "|";
                            }
                        }
                        Command.Parameters["@P1894_1_190"].Value = value;
                    }
                    // The last parameter is P1894_1_18, set to this row's key.
                    Command.Parameters[Command.Parameters.Count - 1].Value = row[0];
                    // CommandText still holds the Fill SELECT, so it is replaced with the UPDATE;
                    // set was fixed before the loop and is the same for each row.
                    Command.CommandText = 
                        "UPDATE " + MapTable("O1894_1") + " SET " + set +
                        " WHERE " + MapColumn("P1894_1_18") + "=?";
                    Command.ExecuteNonQuery();
                }
            }
            // The O1894_1 parameters are dropped before the platform's own update is built.
            Command.Parameters.Clear();
            // پیاده سازی شماره رکورد
            Command.Parameters.Add("@P1894_7_146", MapType("P1894_7_146")).Value = id;
            // خواندن پارامتر های فعلی
            Command.CommandText = "SELECT " + MapColumn("P1894_7_149") + " FROM " + MapTable("O1894_7") + " WHERE " + MapColumn("P1894_7_146") + "=?";
            // Convert.ToString turns a missing row or DBNull into "", which contains no language
            // entry.
            string name = Convert.ToString(Command.ExecuteScalar());
            if (!name.Contains("|" + Lang + "|"))
            {
                // Example: "|fa|" with Lang "en" becomes "|fa|en|". changes.Add changes the
                // caller's dictionary and throws if it already holds P1894_7_149.
                changes.Add("P1894_7_149", name + Lang + "|");
            }
            // مرتب سازی پارامتر های پرس و جو
            StringBuilder set2 = new StringBuilder("UPDATE " + MapTable("O1894_7") + " SET ");
            Command.Parameters.Clear();
            // مرتب سازی پارامتر های پرس و جو
            PrepareParameters(set2, changes);
            // پیاده سازی شماره رکورد
            Command.Parameters.Add("@P1894_7_146", MapType("P1894_7_146")).Value = id;
            // متن تسوال
            Command.CommandText = set2 + " WHERE " + MapColumn("P1894_7_146") + "=?";
            // اجرای فرمان
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Deletes a platform. It first removes the platform's entry from each O1894_1 row whose
        /// P1894_1_189 list names it, dropping the same position from the four parallel lists, then
        /// deletes the O1894_7 row.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_7_146", MapType("P1894_7_146")).Value = id;
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_7_220") + " FROM " + MapTable("O1894_7") + " WHERE " + MapColumn("P1894_7_146") + "=" + id;
            string name = Command.ExecuteScalar().ToString();
            // As in Modify, the numeric id stands in when no system name is stored, since that is
            // how the lists refer to the platform.
            if (name == "")
            {
                name = id.ToString();
            }
            OleDbDataAdapter dataAdapter = new OleDbDataAdapter();
            dataAdapter.SelectCommand = Command;
            DataTable table = new DataTable();
            // This column order gives row indexes 0 for the key, 1 for the language name, and 2 to
            // 5 for the remaining lists, which the loop reads by index.
            Command.CommandText =
                "SELECT " + MapColumn("P1894_1_18") + "," + MapColumn("P1894_1_64", Lang) +
                "," + MapColumn("P1894_1_187") + "," + MapColumn("P1894_1_188") +
                "," + MapColumn("P1894_1_189") + "," + MapColumn("P1894_1_190") +
                " FROM " + MapTable("O1894_1") +
                " WHERE " + MapColumn("P1894_1_189") + " LIKE " + "'%|" + name.Replace("'", "''") + "|%'";
            dataAdapter.Fill(table);
            Command.Parameters.Clear();
            // Added in the order of the UPDATE placeholders below, with the key last.
            Command.Parameters.Add("@P1894_1_64", MapType("P1894_1_64"));
            Command.Parameters.Add("@P1894_1_187", MapType("P1894_1_187"));
            Command.Parameters.Add("@P1894_1_188", MapType("P1894_1_188"));
            Command.Parameters.Add("@P1894_1_189", MapType("P1894_1_189"));
            Command.Parameters.Add("@P1894_1_190", MapType("P1894_1_190"));
            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18"));
            // به روز رسانی فراخوانی های پلتفرم
            foreach (DataRow row in table.Rows)
            {
                string _1 = null;
                string _2 = null;
                string _3 = null;
                string _4 = null;
                string _5 = null;
                string[] arr1 = row[1].ToString().Split('|');
                string[] arr2 = row[2].ToString().Split('|');
                string[] arr3 = row[3].ToString().Split('|');
                string[] arr4 = row[4].ToString().Split('|');
                string[] arr5 = row[5].ToString().Split('|');
                // Walks the positions of the P1894_1_189 list (arr4), drops each position equal to
                // name and copies the same position from the other lists, using an empty entry
                // where a list is shorter. Example: "|win|mac|" and "|W|M|" with name "mac" give
                // "|win|" and "|W|".
                for (int i = 1; i < arr4.Length - 1; i++)
                {
                    if (arr4[i] == name) continue;
                    // All five lists start together at the first kept entry, so they stay null
                    // when nothing is kept.
                    if (_4 == null)
                    {
                        _1 = "|";
                        _2 = "|";
                        _3 = "|";
                        _4 = "|";
                        _5 = "|";
                    }
                    _1 += (i < arr1.Length ? arr1[i] : "") + "|";
                    _2 += (i < arr2.Length ? arr2[i] : "") + "|";
                    _3 += (i < arr3.Length ? arr3[i] : "") + "|";
                    _4 += arr4[i] + "|";
                    _5 += (i < arr5.Length ? arr5[i] : "") + "|";
                }
                // When the platform was the only entry, each list is set to DBNull rather than to
                // a bare pipe.
                Command.Parameters[0].Value = _1 == null ? DBNull.Value : (object)_1;
                Command.Parameters[1].Value = _2 == null ? DBNull.Value : (object)_2;
                Command.Parameters[2].Value = _3 == null ? DBNull.Value : (object)_3;
                Command.Parameters[3].Value = _4 == null ? DBNull.Value : (object)_4;
                Command.Parameters[4].Value = _5 == null ? DBNull.Value : (object)_5;
                Command.Parameters[5].Value = row[0];
                Command.CommandText =
                    "UPDATE " + MapTable("O1894_1") + " SET " +
                    MapColumn("P1894_1_64", Lang) + "=?," +
                    MapColumn("P1894_1_187") + "=?," +
                    MapColumn("P1894_1_188") + "=?," +
                    MapColumn("P1894_1_189") + "=?," +
                    MapColumn("P1894_1_190") + "=? WHERE " +
                    MapColumn("P1894_1_18") + "=?";
                Command.ExecuteNonQuery();
            }

            // The platform row is deleted only after the references to it have been rewritten.
            Command.CommandText = "DELETE FROM " + MapTable("O1894_7") + " WHERE " + MapColumn("P1894_7_146") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_7_146", MapType("P1894_7_146")).Value = id;
            // اجرای فرمان
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns one page of platforms that have the current language in P1894_7_149, ordered by
        /// sort or by P1894_7_146 descending. Rows have the same columns and the same system-name
        /// fallback as Get.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // ساختن جدول موقت برای نگهداری اطلاعات
            DataTable items = new DataTable();
            // Columns use the unmapped names as keys, and their .NET types come from MapCSType.
            items.Columns.Add("P1894_7_145", MapCSType("P1894_7_145"));
            items.Columns.Add("P1894_7_146", MapCSType("P1894_7_146"));
            items.Columns.Add("P1894_7_147", MapCSType("P1894_7_147"));
            items.Columns.Add("P1894_7_218", MapCSType("P1894_7_218"));
            items.Columns.Add("P1894_7_219", MapCSType("P1894_7_219"));
            items.Columns.Add("P1894_7_220", MapCSType("P1894_7_220"));
            items.Columns.Add("P1894_7_221", MapCSType("P1894_7_221"));
            Command.Parameters.Clear();
            // ساختن شرط پرسو جو
            StringBuilder cnd = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The language filter is always applied, and the caller's condition is wrapped in
                // parentheses so an OR inside it cannot bypass the filter; ParseCondition then
                // works on the whole clause.
                cnd.Append(" WHERE P1894_7_149 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd, "");
            }
            else
            {
                cnd.Append(" WHERE " + MapColumn("P1894_7_149") + " LIKE '%|" + Lang + "|%'");
            }
            // ساخت دستور مرتب سازی
            if (!string.IsNullOrEmpty(sort))
            {
                // ParseSort converts the caller's sort text before it is appended after ORDER BY.
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                sort = " ORDER BY " + MapColumn("P1894_7_146") + " DESC";
            }

            StringBuilder query = new StringBuilder("SELECT");
            // ساختن فرمان جستجو
            if (page > 0 && pageSize > 0)
                query.Append(" TOP " + page * pageSize);

            query.Append(" " + MapColumn("P1894_7_145"));
            query.Append("," + MapColumn("P1894_7_146"));
            query.Append("," + MapColumn("P1894_7_147", Lang));
            query.Append("," + MapColumn("P1894_7_218"));
            query.Append("," + MapColumn("P1894_7_219"));
            query.Append("," + MapColumn("P1894_7_220"));
            query.Append("," + MapColumn("P1894_7_221"));
            query.Append(" FROM " + MapTable("O1894_7"));
            query.Append(cnd + sort);
            Command.CommandText = query.ToString();

            // ایجاد شمارنده و محاسبه سطر ابتدا
            int listIndex = 0;
            int readCount = 0;
            // Page 1 gives offset 0, so no rows are skipped.
            int offset = (page - 1) * pageSize;

            // ارسال فرمان به بانک
            DataReader = Command.ExecuteReader();
            // جمع آوری اطلاعات
            while (DataReader.Read())
            {
                // pageSize -1 turns paging off: TOP is not added because pageSize is not above 0,
                // and every row is kept.
                if (pageSize != -1)
                {
                    // تا رسیدن به سطزی که باید شروع به خواندن شود
                    if (listIndex < offset)
                    {
                        listIndex++;
                        continue;
                    }
                    // اگر بیشتر از حد مورد نظر رکورد خوانده شده بود متوقف شو
                    if (readCount == pageSize)
                        break;
                }
                DataRow row = items.NewRow();

                int fieldIndex = 0;
                row["P1894_7_145"] = DataReader[fieldIndex++];
                row["P1894_7_146"] = DataReader[fieldIndex++];
                row["P1894_7_147"] = DataReader[fieldIndex++];
                row["P1894_7_218"] = DataReader[fieldIndex++];
                row["P1894_7_219"] = DataReader[fieldIndex++];
                // Same fallback as in Get: the numeric key stands in for an empty system name.
                row["P1894_7_220"] = (DataReader[fieldIndex] == DBNull.Value) ? DataReader[1] :
                    DataReader[fieldIndex]; fieldIndex++;
                row["P1894_7_221"] = DataReader[fieldIndex++];
                items.Rows.Add(row);
                readCount++;
            }
            DataReader.Close();
            return items;
        }
        /// <summary>
        /// Counts rows with the same language filter and condition handling as List, so page counts
        /// agree with the pages List returns.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            // ساختن شرط پرسو جو
            StringBuilder cnd = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                cnd.Append(" WHERE P1894_7_149 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd, "");
            }
            else
            {
                cnd.Append(" WHERE " + MapColumn("P1894_7_149") + " LIKE '%|" + Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_7") + cnd.ToString();
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        /// <summary>
        /// Explicit IDalBase implementation that reads and writes the inherited CheckRight member.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get
            {
                return CheckRight;
            }
            set
            {
                CheckRight = value;
            }
        }
    }
}
