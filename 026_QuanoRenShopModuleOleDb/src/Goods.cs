using System;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using QuanoRen.Base;
using QuanoRen.ShopModule.Dal;

namespace QuanoRen.ShopModule.OleDb
{
    public partial class Goods : OleDbBase, IGoods, IDalBase
    {
        /// <summary>
        /// اعداد شناسه داخلی را از روی شناسه گوید برگرداند
        /// </summary>
        /// <param name="guid">شناسه گوید</param>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Maps a goods GUID to its integer key. ExecuteScalar gives null when no row matches,
            // and that is returned as 0, so callers treat 0 as not found.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_2_24", MapType("P1896_2_24")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1896_2_25") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_24") + "=?";
            object innerID = Command.ExecuteScalar();
            return innerID == null ? 0 : (int)innerID;
        }

        /// <summary>
        /// اعداد شناسه جهانی را از روی شناسه داخلی برگرداند
        /// </summary>
        /// <param name="id">شناسه داخلی</param>
        public Guid GetGuidFromInnerID(object id)
        {
            // This is the reverse of GetInnerIDFromGuid; id goes into the parameter as given. A
            // missing row yields Guid.Empty instead of an exception.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_2_24") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_25") + "=?";
            object guid = Command.ExecuteScalar();
            return guid == null ? Guid.Empty : (Guid)guid;
        }

        /// <summary>
        /// مشخصات مطلب را با شناسه مشخص شده برگرداند
        /// </summary>
        /// <param name="id">شناسه داخلی یا گوید مطلب</param>
        public Dictionary<string, object> Get(object id)
        {
            // Loads one goods row by either key: a Guid argument searches P1896_2_24 and any other
            // value searches P1896_2_25. The result maps each field name, without a language
            // suffix, to its value, so callers use the same keys whatever Lang is. Returns null
            // when no row matches.
            Dictionary<string, object> result = new Dictionary<string, object>();
            // ایجاد دستور برگرداندن مشخصات مطلب
            StringBuilder commandText = new StringBuilder("SELECT TOP 1");
            // The order of this select list is what the read-out below relies on, because it
            // indexes the reader by position. Adding, removing or moving a column here needs the
            // same change after DataReader.Read, or values land under the wrong keys.
            commandText.Append(" " + MapColumn("P1896_2_24"));
            commandText.Append("," + MapColumn("P1896_2_25"));
            commandText.Append("," + MapColumn("P1896_2_26"));
            commandText.Append("," + MapColumn("P1896_2_27"));
            // Columns given Lang are mapped with the current language and the rest by name alone;
            // in both cases the result key leaves out the language.
            commandText.Append("," + MapColumn("P1896_2_70", Lang));
            commandText.Append("," + MapColumn("P1896_2_439"));
            commandText.Append("," + MapColumn("P1896_2_418"));
            commandText.Append("," + MapColumn("P1896_2_417"));
            commandText.Append("," + MapColumn("P1896_2_419"));
            commandText.Append("," + MapColumn("P1896_2_28"));
            commandText.Append("," + MapColumn("P1896_2_76"));
            commandText.Append("," + MapColumn("P1896_2_29"));
            commandText.Append("," + MapColumn("P1896_2_72", Lang));
            commandText.Append("," + MapColumn("P1896_2_440"));
            commandText.Append("," + MapColumn("P1896_2_421"));
            commandText.Append("," + MapColumn("P1896_2_420"));
            commandText.Append("," + MapColumn("P1896_2_422"));
            commandText.Append("," + MapColumn("P1896_2_30", Lang));
            commandText.Append("," + MapColumn("P1896_2_31"));
            commandText.Append("," + MapColumn("P1896_2_32"));
            commandText.Append("," + MapColumn("P1896_2_33"));
            commandText.Append("," + MapColumn("P1896_2_34"));
            commandText.Append("," + MapColumn("P1896_2_35"));
            commandText.Append("," + MapColumn("P1896_2_36"));
            commandText.Append("," + MapColumn("P1896_2_37"));
            commandText.Append("," + MapColumn("P1896_2_38"));
            commandText.Append("," + MapColumn("P1896_2_39"));
            commandText.Append("," + MapColumn("P1896_2_40"));
            commandText.Append("," + MapColumn("P1896_2_75", Lang));
            commandText.Append("," + MapColumn("P1896_2_41"));
            commandText.Append("," + MapColumn("P1896_2_42"));
            commandText.Append("," + MapColumn("P1896_2_43"));
            commandText.Append("," + MapColumn("P1896_2_44", Lang));
            commandText.Append("," + MapColumn("P1896_2_45", Lang));
            commandText.Append("," + MapColumn("P1896_2_46"));
            commandText.Append("," + MapColumn("P1896_2_47"));
            commandText.Append("," + MapColumn("P1896_2_50", Lang));
            commandText.Append("," + MapColumn("P1896_2_51", Lang));
            commandText.Append("," + MapColumn("P1896_2_52"));
            commandText.Append("," + MapColumn("P1896_2_53"));
            commandText.Append("," + MapColumn("P1896_2_54"));
            commandText.Append("," + MapColumn("P1896_2_55"));
            commandText.Append("," + MapColumn("P1896_2_56"));
            commandText.Append("," + MapColumn("P1896_2_57"));
            commandText.Append("," + MapColumn("P1896_2_58"));
            commandText.Append("," + MapColumn("P1896_2_59"));
            commandText.Append("," + MapColumn("P1896_2_60"));
            commandText.Append("," + MapColumn("P1896_2_61"));
            commandText.Append("," + MapColumn("P1896_2_62"));
            commandText.Append("," + MapColumn("P1896_2_63"));
            commandText.Append("," + MapColumn("P1896_2_64"));
            commandText.Append("," + MapColumn("P1896_2_74", Lang));
            commandText.Append("," + MapColumn("P1896_2_441"));
            commandText.Append("," + MapColumn("P1896_2_424"));
            commandText.Append("," + MapColumn("P1896_2_423"));
            commandText.Append("," + MapColumn("P1896_2_425"));
            commandText.Append("," + MapColumn("P1896_2_413"));
            commandText.Append("," + MapColumn("P1896_2_414"));
            commandText.Append("," + MapColumn("P1896_2_415"));
            commandText.Append("," + MapColumn("P1896_2_416"));
            commandText.Append(" FROM " + MapTable("O1896_2"));
            // The type test decides the lookup column. A boxed int, a long or a string all take
            // the inner-key branch, so a GUID passed as a string is compared against P1896_2_25,
            // not P1896_2_24.
            if (id is Guid)
            {
                // جستجو بر اساس شناسه گوید
                commandText.Append(" WHERE " + MapColumn("P1896_2_24") + "=?");
                // Parameters are cleared in each branch because the shared command still carries
                // the ones from whatever statement ran before.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_2_24", MapType("P1896_2_24")).Value = id;
            }
            else
            {
                // جستجو بر اساس شناسه داخلی
                commandText.Append(" WHERE " + MapColumn("P1896_2_25") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25")).Value = id;
            }
            Command.CommandText = commandText.ToString();
            DataReader = Command.ExecuteReader();
            // HasRows is checked before Read, so a missing row closes the reader and returns null
            // instead of failing at the first indexed access.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // i moves once per column in select order. The lines that test for DBNull read
            // DataReader[i] twice and step i on a separate line, which still moves it exactly once
            // per column.
            int i = 0;
            result["P1896_2_24"] = DataReader[i++];
            result["P1896_2_25"] = DataReader[i++];
            result["P1896_2_26"] = DataReader[i++];
            // Columns 27, 28, 29, 40, 53 and 56 turn DBNull into Guid.Empty, so callers can cast
            // these values to Guid without a null check.
            result["P1896_2_27"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            result["P1896_2_70"] = DataReader[i++];
            result["P1896_2_439"] = DataReader[i++];
            result["P1896_2_418"] = DataReader[i++];
            result["P1896_2_417"] = DataReader[i++];
            result["P1896_2_419"] = DataReader[i++];
            result["P1896_2_28"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            result["P1896_2_76"] = DataReader[i++];
            result["P1896_2_29"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            result["P1896_2_72"] = DataReader[i++];
            result["P1896_2_440"] = DataReader[i++];
            result["P1896_2_421"] = DataReader[i++];
            result["P1896_2_420"] = DataReader[i++];
            result["P1896_2_422"] = DataReader[i++];
            result["P1896_2_30"] = DataReader[i++];
            result["P1896_2_31"] = DataReader[i++];
            result["P1896_2_32"] = DataReader[i++];
            result["P1896_2_33"] = DataReader[i++];
            result["P1896_2_34"] = DataReader[i++];
            result["P1896_2_35"] = DataReader[i++];
            result["P1896_2_36"] = DataReader[i++];
            result["P1896_2_37"] = DataReader[i++];
            result["P1896_2_38"] = DataReader[i++];
            result["P1896_2_39"] = DataReader[i++];
            result["P1896_2_40"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            result["P1896_2_75"] = DataReader[i++];
            result["P1896_2_41"] = DataReader[i++];
            result["P1896_2_42"] = DataReader[i++];
            result["P1896_2_43"] = DataReader[i++];
            result["P1896_2_44"] = DataReader[i++];
            result["P1896_2_45"] = DataReader[i++];
            result["P1896_2_46"] = DataReader[i++];
            result["P1896_2_47"] = DataReader[i++];
            result["P1896_2_50"] = DataReader[i++];
            result["P1896_2_51"] = DataReader[i++];
            result["P1896_2_52"] = DataReader[i++];
            result["P1896_2_53"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            result["P1896_2_54"] = DataReader[i++];
            result["P1896_2_55"] = DataReader[i++];
            result["P1896_2_56"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            result["P1896_2_57"] = DataReader[i++];
            result["P1896_2_58"] = DataReader[i++];
            result["P1896_2_59"] = DataReader[i++];
            result["P1896_2_60"] = DataReader[i++];
            result["P1896_2_61"] = DataReader[i++];
            result["P1896_2_62"] = DataReader[i++];
            result["P1896_2_63"] = DataReader[i++];
            result["P1896_2_64"] = DataReader[i++];
            result["P1896_2_74"] = DataReader[i++];
            result["P1896_2_441"] = DataReader[i++];
            result["P1896_2_424"] = DataReader[i++];
            result["P1896_2_423"] = DataReader[i++];
            result["P1896_2_425"] = DataReader[i++];
            result["P1896_2_413"] = DataReader[i++];
            result["P1896_2_414"] = DataReader[i++];
            // When P1896_2_415 is empty it takes the value of reader column 1, which is
            // P1896_2_25, the inner key. For example, a row with inner key 42 and no P1896_2_415
            // reports 42 here.
            result["P1896_2_415"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
            i++;
            result["P1896_2_416"] = DataReader[i++];
            // Closing the reader frees the shared command for the next statement.
            DataReader.Close();
            return result;
        }

        /// <summary>
        /// افزودن مشخصات فرمان جدید
        /// </summary>
        /// <param name="item">مشخصات رشته</param>
        public void Add(Dictionary<string, object> item)
        {
            // Inserts a new goods row and changes the caller's dictionary in place. The language
            // tag is added with Dictionary.Add, so item must not already hold P1896_2_65, or an
            // ArgumentException is thrown. Parameters are cleared first because the MAX queries
            // below run on the same command and must carry no leftover parameters.
            Command.Parameters.Clear();
            // اضافه کردن تگ زبان
            item.Add("P1896_2_65", "|" + Lang + "|");
            // تنظیم مقدار فیلد ترتیب
            if (item.ContainsKey("P1896_2_66"))
            {
                // P1896_2_66 is read as a flag, not a column. True gives the new row the next
                // P1896_2_59 value (current maximum plus one), false gives 0, and the flag key is
                // then removed.
                if (Convert.ToBoolean(item["P1896_2_66"]))
                {
                    // MAX is taken over the whole table, not per language or per category. For
                    // example, if the largest P1896_2_59 is 7, the new row gets 8.
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1896_2_59") + ") + 1 FROM " + MapTable("O1896_2");
                    object order = Command.ExecuteScalar();
                    // With no rows, or only NULLs, MAX yields NULL, which ExecuteScalar returns as
                    // DBNull, so the first flagged row starts at 1.
                    if (order == DBNull.Value)
                        item["P1896_2_59"] = 1;
                    else
                        item["P1896_2_59"] = order;
                }
                else
                    item["P1896_2_59"] = 0;
                // Removing the key keeps the flag out of the column list that PrepareParameters
                // builds from item.
                item.Remove("P1896_2_66");
            }
            // Same treatment for the P1896_2_67 flag, which sets the P1896_2_60 column that
            // MoveHold reorders.
            if (item.ContainsKey("P1896_2_67"))
            {
                if (Convert.ToBoolean(item["P1896_2_67"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1896_2_60") + ") + 1 FROM " + MapTable("O1896_2");
                    object hold = Command.ExecuteScalar();
                    if (hold == DBNull.Value)
                        item["P1896_2_60"] = 1;
                    else
                        item["P1896_2_60"] = hold;
                }
                else
                    item["P1896_2_60"] = 0;
                item.Remove("P1896_2_67");
            }
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // PrepareParameters is handed both builders and item, which now also holds the
            // language tag and any computed order values. The INSERT text is then assembled from
            // the two builders.
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1896_2") + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// تغییر مشخصات مطلب
        /// </summary>
        /// <param name="id">شماره مطلب</param>
        /// <param name="changes">تغییرات مطلب به صورت شناسه فیلد و مقدار</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // اگر نام یا قیمت تغییر کرده نام ها به روز شده و ویژگی ها و گزینه ها پاک گردند
            if (changes.ContainsKey("P1896_2_30" + Lang) || changes.ContainsKey("P1896_2_76"))
            {
                // Runs only when the changes hold the current-language name key (P1896_2_30 plus
                // Lang) or P1896_2_76. It reads the row's GUID and its current values before
                // anything is written, so the old and new values can be compared. The row with
                // inner key id is expected to exist, because the reader is indexed right after
                // Read.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1896_2_24") + "," + MapColumn("P1896_2_30", Lang) + "," + MapColumn("P1896_2_76") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_25") + "=?";
                DataReader = Command.ExecuteReader();
                DataReader.Read();
                object guid = DataReader[0];
                // Old and new values are compared by their ToString forms, so a stored 100 and a
                // change given as "100" count as equal and trigger nothing.
                string oldName = DataReader[1].ToString();
                string oldPrice = DataReader[2].ToString();
                DataReader.Close();
                string newName = null;
                if (changes.ContainsKey("P1896_2_30" + Lang))
                    newName = changes["P1896_2_30" + Lang].ToString();
                string newPrice = null;
                if (changes.ContainsKey("P1896_2_76"))
                    newPrice = changes["P1896_2_76"].ToString();
                // A real rename first sets the language name column to the new name outright in
                // those O1896_18 rows that belong to this goods GUID and have no P1896_18_403.
                if (newName != null && oldName != newName)
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_18_411", MapType("P1896_18_411")).Value = newName;
                    Command.Parameters.Add("@P1896_18_409", MapType("P1896_18_409")).Value = guid;
                    Command.CommandText = "UPDATE " + MapTable("O1896_18") + " SET " + MapColumn("P1896_18_411", Lang) + "=? WHERE " + MapColumn("P1896_18_409") + "=? AND " + MapColumn("P1896_18_403") + " IS NULL";
                    Command.ExecuteNonQuery();
                    // The adapter uses the shared Command as its SelectCommand, so Fill runs
                    // whatever text and parameters the command holds at that moment. This is why
                    // the SELECT text and GUID parameter are set just before Fill.
                    OleDbDataAdapter adapter = new OleDbDataAdapter();
                    adapter.SelectCommand = Command;
                    DataTable results = new DataTable();
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_18_409", MapType("P1896_18_409")).Value = guid;
                    // Rows that do have a P1896_18_403 value keep their own text and only have the
                    // old name replaced inside it. For example, with old "Shirt" and new "Blue
                    // Shirt", the text "Shirt XL" becomes "Blue Shirt XL".
                    Command.CommandText = "SELECT " + MapColumn("P1896_18_401") + "," + MapColumn("P1896_18_411", Lang) + " FROM " + MapTable("O1896_18") + " WHERE " + MapColumn("P1896_18_409") + "=? AND " + MapColumn("P1896_18_403") + " IS NOT NULL";
                    adapter.Fill(results);
                    Command.Parameters.Clear();
                    // The two parameters are added once without values and refilled for each row.
                    // Their order matches the two ? in the UPDATE: new text first, row key second.
                    Command.Parameters.Add("@P1896_18_411", MapType("P1896_18_411"));
                    Command.Parameters.Add("@P1896_18_401", MapType("P1896_18_401"));
                    foreach (DataRow result in results.Rows)
                    {
                        // String.Replace is ordinal and replaces every occurrence. A row whose
                        // text no longer contains the old name is written back unchanged.
                        Command.Parameters[0].Value = result[1].ToString().Replace(oldName, newName);
                        Command.Parameters[1].Value = result[0];
                        Command.CommandText = "UPDATE " + MapTable("O1896_18") + " SET " + MapColumn("P1896_18_411", Lang) + "=? WHERE " + MapColumn("P1896_18_401") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
                // When P1896_2_76 changes, every O1896_3 row whose P1896_3_87 is this goods GUID
                // is deleted, and so is every O1896_33 row whose P1896_33_94 is this GUID. These
                // are the columns that Property.Set and Parameter.Set fill with the goods ID.
                if (newPrice != null && oldPrice != newPrice)
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_2_24", MapType("P1896_2_24")).Value = guid;
                    // Each DELETE has a single ? and both reuse the one GUID parameter. OLE DB
                    // binds by position, so the parameter name does not need to match the column.
                    Command.CommandText = "DELETE FROM " + MapTable("O1896_3") + " WHERE " + MapColumn("P1896_3_87") + "=?";
                    Command.ExecuteNonQuery();
                    Command.CommandText = "DELETE FROM " + MapTable("O1896_33") + " WHERE " + MapColumn("P1896_33_94") + "=?";
                    Command.ExecuteNonQuery();
                }
            }
            // The language tag is read and extended whichever fields changed. For example, a
            // stored "|fa|" edited under Lang "en" becomes "|fa|en|", while "|fa|en|" stays as it
            // is. The changes must not already hold P1896_2_65, since it is added with
            // Dictionary.Add.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_2_65") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_25") + "=?";
            string tags = Convert.ToString(Command.ExecuteScalar());
            if (!tags.Contains("|" + Lang + "|"))
                changes.Add("P1896_2_65", tags + Lang + "|");
            // Same flag handling as in Add. A true flag gives the row the maximum P1896_2_59 plus
            // one, and the maximum counts this row's own value, so a row already at 8 that is the
            // highest moves to 9. False sets 0, and the flag key is removed.
            if (changes.ContainsKey("P1896_2_66"))
            {
                if (Convert.ToBoolean(changes["P1896_2_66"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1896_2_59") + ") + 1 FROM " + MapTable("O1896_2");
                    object order = Command.ExecuteScalar();
                    if (order == DBNull.Value)
                        changes["P1896_2_59"] = 1;
                    else
                        changes["P1896_2_59"] = order;
                }
                else
                    changes["P1896_2_59"] = 0;
                changes.Remove("P1896_2_66");
            }
            // Same handling for the P1896_2_67 flag and column P1896_2_60.
            if (changes.ContainsKey("P1896_2_67"))
            {
                if (Convert.ToBoolean(changes["P1896_2_67"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1896_2_60") + ") + 1 FROM " + MapTable("O1896_2");
                    object hold = Command.ExecuteScalar();
                    if (hold == DBNull.Value)
                        changes["P1896_2_60"] = 1;
                    else
                        changes["P1896_2_60"] = hold;
                }
                else
                    changes["P1896_2_60"] = 0;
                changes.Remove("P1896_2_67");
            }
            // انجام به روز کردن
            StringBuilder commandText = new StringBuilder("UPDATE " + MapTable("O1896_2") + " SET ");
            // Parameters are cleared after the tag and MAX queries, so whatever PrepareParameters
            // adds for the SET list comes before the id parameter added next.
            Command.Parameters.Clear();
            PrepareParameters(commandText, changes);
            // افزودن شماره رشته به فرمان
            Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25")).Value = id;
            // The id parameter is added last to match the ? in the trailing WHERE, the last marker
            // in the text.
            Command.CommandText = commandText + " WHERE " + MapColumn("P1896_2_25") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// پاک کردن مشخصات رشته
        /// </summary>
        /// <param name="id">شماره رشته</param>
        public void Delete(int id)
        {
            // Deletes a goods row together with what depends on it. The GUID is fetched first
            // because the dependent rows are found by GUID, and looking it up needs the goods row,
            // which is removed last.
            Guid guid = GetGuidFromInnerID(id);
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_29_22", MapType("P1896_29_22")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1896_29_23") + " FROM " + MapTable("O1896_29") + " WHERE " + MapColumn("P1896_29_22") + "=?";
            DataReader = Command.ExecuteReader();
            // Each O1896_29 row for this goods holds a path in P1896_29_23. Only paths that start
            // with "/" are resolved through Manager.MapPath and deleted from disk when the file
            // exists; other values are skipped.
            while (DataReader.Read())
            {
                string plFileSrc = DataReader[0].ToString();
                if (plFileSrc.StartsWith("/") && System.IO.File.Exists(Manager.MapPath(plFileSrc)))
                    System.IO.File.Delete(Manager.MapPath(plFileSrc));
            }
            // The reader must be closed before the DELETE statements reuse the command.
            DataReader.Close();
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_18_409", MapType("P1896_18_409")).Value = guid;
            // Rows in O1896_18 tied to the goods GUID are removed before the goods row itself.
            Command.CommandText = "DELETE FROM " + MapTable("O1896_18") + " WHERE " + MapColumn("P1896_18_409") + "=?";
            Command.ExecuteNonQuery();
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_25") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// جا بجا کردن ترتیب محصولات پیشنهادی
        /// </summary>
        /// <param name="from">محصول مبدا</param>
        /// <param name="to">محصول مقصد</param>
        public void MoveRecommend(int from, int to)
        {
            // Moves the row with inner key from into the P1896_2_59 position held by the row with
            // inner key to, shifting the rows between them by one. Equal keys return at once.
            if (from == to)
                return;
            Command.Parameters.Clear();
            // One parameter is added without a value, and its value is swapped between the two
            // lookups. After the second lookup it still holds from, which is why each branch's
            // final UPDATE changes the moved row.
            Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25"));
            Command.CommandText = "SELECT " + MapColumn("P1896_2_59") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_25") + "=?";
            Command.Parameters["@P1896_2_25"].Value = to;
            // Convert.ToInt32 turns a missing row, returned as null, into 0.
            int order2 = Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT " + MapColumn("P1896_2_59") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_25") + "=?";
            Command.Parameters["@P1896_2_25"].Value = from;
            int order1 = Convert.ToInt32(Command.ExecuteScalar());
            // Moving up, where from has the larger order. For example, with orders 1 to 5, from at
            // 5 and to at 2: rows with 2 <= order < 5 become 3, 4 and 5, and the moved row takes
            // 2, so the sequence keeps no gaps.
            if (order1 > order2)
            {
                // order1 and order2 are plain ints, so they are written into the SQL text
                // directly.
                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_59") + "=" + MapColumn("P1896_2_59") + "+1 WHERE " + MapColumn("P1896_2_59") + ">=" + order2 + " AND " + MapColumn("P1896_2_59") + " < " + order1;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_59") + "=" + order2 + " WHERE " + MapColumn("P1896_2_25") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (order1 == order2)
            {
                // Equal orders: every row above the shared value moves up by one, and the moved
                // row takes order2 + 1, directly after the target. For example, with both at 3,
                // rows at 4 and 5 become 5 and 6, and the moved row becomes 4.
                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_59") + "=" + MapColumn("P1896_2_59") + "+1 WHERE " + MapColumn("P1896_2_59") + ">" + order2;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_59") + "=" + (order2 + 1) + " WHERE " + MapColumn("P1896_2_25") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                // Moving down, where from has the smaller order. For example, with from at 2 and
                // to at 5: rows with 2 < order <= 5 drop to 2, 3 and 4, and the moved row takes 5.
                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_59") + "=" + MapColumn("P1896_2_59") + "-1 WHERE " + MapColumn("P1896_2_59") + "<=" + order2 + " AND " + MapColumn("P1896_2_59") + " > " + order1;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_59") + "=" + order2 + " WHERE " + MapColumn("P1896_2_25") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// جا بجا کردن ترتیب مشخصات
        /// </summary>
        /// <param name="from">مطلب مبدا</param>
        /// <param name="to">مطلب مقصد</param>
        public void MoveHold(int from, int to)
        {
            // Same algorithm as MoveRecommend, applied to column P1896_2_60. The worked examples
            // there hold with P1896_2_60 in place of P1896_2_59.
            if (from == to)
                return;
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25"));
            Command.CommandText = "SELECT " + MapColumn("P1896_2_60") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_25") + "=?";
            Command.Parameters["@P1896_2_25"].Value = to;
            int order2 = Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT " + MapColumn("P1896_2_60") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_25") + "=?";
            Command.Parameters["@P1896_2_25"].Value = from;
            int order1 = Convert.ToInt32(Command.ExecuteScalar());
            // The three branches mirror MoveRecommend: moving up, equal orders, and moving down.
            if (order1 > order2)
            {
                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_60") + "=" + MapColumn("P1896_2_60") + "+1 WHERE " + MapColumn("P1896_2_60") + ">=" + order2 + " AND " + MapColumn("P1896_2_60") + " < " + order1;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_60") + "=" + order2 + " WHERE " + MapColumn("P1896_2_25") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (order1 == order2)
            {
                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_60") + "=" + MapColumn("P1896_2_60") + "+1 WHERE " + MapColumn("P1896_2_60") + ">" + order2;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_60") + "=" + (order2 + 1) + " WHERE " + MapColumn("P1896_2_25") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_60") + "=" + MapColumn("P1896_2_60") + "-1 WHERE " + MapColumn("P1896_2_60") + "<=" + order2 + " AND " + MapColumn("P1896_2_60") + " > " + order1;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_60") + "=" + order2 + " WHERE " + MapColumn("P1896_2_25") + "=?";
                Command.ExecuteNonQuery();
            }
        }



        /// <summary>
        /// لیست کل مشخصات رشته ها را با توجه به شماره صفحه و تعداد در هر صفحه و شرط و مرتب سازی برمی گرداند
        /// </summary>
        /// <param name="page">شماره صفحه</param>
        /// <param name="pageSize">تعدادر هر صفحه</param>
        /// <param name="condition">شرط نمایش مطالب:
        /// مثال: __ID__=2 or __ALIAS__ like 'sample%'
        /// متغییر هایی که باید در شرط بکار گرفته شوند بین دو زیر خط قرار می گیرند. این متغییرها عبارتند از
        /// 0. ID - شماره - نوع عدد
        /// 1. GUID - شماره جهانی - نوع متن
        /// 2. TITLE - عنوان - نوع متن
        /// 3. LEAD - چکیده - نوع متن
        /// 4. NAME - نام - نوع متن
        /// 5. ALIAS - نام مستعار - نوع متن
        /// 6. GROUP - گروه - نوع متن
        /// 7. CATEGORY - دسته بندی - نوع متن
        /// 8. ADD_DATE - تاریخ افزودن - نوع تاریخ
        /// 9. EDIT_DATE - تاریخ ویرایش - نوع تاریخ
        /// 10. VIEW_DATE - تاریخ نمایش - نوع تاریخ
        /// 11. VIEW_COUNT - تعداد مشاهده - نوع عدد
        /// 12. REMAIND - باقیمانده - نوع عدد
        /// 13. PRICE - قیمت - نوع عدد
        /// 14. AVAILABLE - موجود - نوع صفت هست / نیست
        /// مثال: __TITLE__ LIKE 'بانو%' AND __VIEW_COUNT__=20 AND __VIEW_DATE__='1387/4/27'
        /// </param>
        /// <param name="sort">مرتب سازی مطالب:
        /// مثال: __ID__ desc, __TITLE__, __VIEW_COUNT__
        /// و یا یکی از موارد فوق
        /// به صورت صعودی
        /// شماره-عنوان-تاریخ افزودن
        /// به صورت نزولی
        /// -شماره-عنوان-تاریخ افزودن
        /// </param>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Returns one page of goods rows as a DataTable. Its column names are the unsuffixed
            // field names and its types come from MapCSType. The table columns, the SELECT list
            // and the row read-out below share one order and must change together.
            DataTable goods = new DataTable();
            goods.Columns.Add("P1896_2_24", MapCSType("P1896_2_24"));
            goods.Columns.Add("P1896_2_25", MapCSType("P1896_2_25"));
            goods.Columns.Add("P1896_2_26", MapCSType("P1896_2_26"));
            // P1896_2_30 sits fourth here and in the SELECT list, which differs from its place in
            // Get.
            goods.Columns.Add("P1896_2_30", MapCSType("P1896_2_30"));
            goods.Columns.Add("P1896_2_27", MapCSType("P1896_2_27"));
            goods.Columns.Add("P1896_2_70", MapCSType("P1896_2_70"));
            goods.Columns.Add("P1896_2_439", MapCSType("P1896_2_439"));
            goods.Columns.Add("P1896_2_418", MapCSType("P1896_2_418"));
            goods.Columns.Add("P1896_2_417", MapCSType("P1896_2_417"));
            goods.Columns.Add("P1896_2_419", MapCSType("P1896_2_419"));
            goods.Columns.Add("P1896_2_28", MapCSType("P1896_2_28"));
            goods.Columns.Add("P1896_2_76", MapCSType("P1896_2_76"));
            goods.Columns.Add("P1896_2_29", MapCSType("P1896_2_29"));
            goods.Columns.Add("P1896_2_72", MapCSType("P1896_2_72"));
            goods.Columns.Add("P1896_2_440", MapCSType("P1896_2_440"));
            goods.Columns.Add("P1896_2_421", MapCSType("P1896_2_421"));
            goods.Columns.Add("P1896_2_420", MapCSType("P1896_2_420"));
            goods.Columns.Add("P1896_2_422", MapCSType("P1896_2_422"));
            goods.Columns.Add("P1896_2_31", MapCSType("P1896_2_31"));
            goods.Columns.Add("P1896_2_32", MapCSType("P1896_2_32"));
            goods.Columns.Add("P1896_2_33", MapCSType("P1896_2_33"));
            goods.Columns.Add("P1896_2_34", MapCSType("P1896_2_34"));
            goods.Columns.Add("P1896_2_35", MapCSType("P1896_2_35"));
            goods.Columns.Add("P1896_2_36", MapCSType("P1896_2_36"));
            goods.Columns.Add("P1896_2_37", MapCSType("P1896_2_37"));
            goods.Columns.Add("P1896_2_38", MapCSType("P1896_2_38"));
            goods.Columns.Add("P1896_2_39", MapCSType("P1896_2_39"));
            goods.Columns.Add("P1896_2_40", MapCSType("P1896_2_40"));
            goods.Columns.Add("P1896_2_75", MapCSType("P1896_2_75"));
            goods.Columns.Add("P1896_2_41", MapCSType("P1896_2_41"));
            goods.Columns.Add("P1896_2_42", MapCSType("P1896_2_42"));
            goods.Columns.Add("P1896_2_43", MapCSType("P1896_2_43"));
            goods.Columns.Add("P1896_2_44", MapCSType("P1896_2_44"));
            goods.Columns.Add("P1896_2_45", MapCSType("P1896_2_45"));
            goods.Columns.Add("P1896_2_46", MapCSType("P1896_2_46"));
            goods.Columns.Add("P1896_2_47", MapCSType("P1896_2_47"));
            goods.Columns.Add("P1896_2_50", MapCSType("P1896_2_50"));
            goods.Columns.Add("P1896_2_51", MapCSType("P1896_2_51"));
            goods.Columns.Add("P1896_2_52", MapCSType("P1896_2_52"));
            goods.Columns.Add("P1896_2_53", MapCSType("P1896_2_53"));
            goods.Columns.Add("P1896_2_54", MapCSType("P1896_2_54"));
            goods.Columns.Add("P1896_2_55", MapCSType("P1896_2_55"));
            goods.Columns.Add("P1896_2_56", MapCSType("P1896_2_56"));
            goods.Columns.Add("P1896_2_57", MapCSType("P1896_2_57"));
            goods.Columns.Add("P1896_2_58", MapCSType("P1896_2_58"));
            goods.Columns.Add("P1896_2_59", MapCSType("P1896_2_59"));
            goods.Columns.Add("P1896_2_60", MapCSType("P1896_2_60"));
            goods.Columns.Add("P1896_2_61", MapCSType("P1896_2_61"));
            goods.Columns.Add("P1896_2_62", MapCSType("P1896_2_62"));
            goods.Columns.Add("P1896_2_63", MapCSType("P1896_2_63"));
            goods.Columns.Add("P1896_2_64", MapCSType("P1896_2_64"));
            goods.Columns.Add("P1896_2_74", MapCSType("P1896_2_74"));
            goods.Columns.Add("P1896_2_441", MapCSType("P1896_2_441"));
            goods.Columns.Add("P1896_2_424", MapCSType("P1896_2_424"));
            goods.Columns.Add("P1896_2_423", MapCSType("P1896_2_423"));
            goods.Columns.Add("P1896_2_425", MapCSType("P1896_2_425"));
            goods.Columns.Add("P1896_2_413", MapCSType("P1896_2_413"));
            goods.Columns.Add("P1896_2_414", MapCSType("P1896_2_414"));
            goods.Columns.Add("P1896_2_415", MapCSType("P1896_2_415"));
            goods.Columns.Add("P1896_2_416", MapCSType("P1896_2_416"));
            // Parameters are cleared here, so the category lookup below runs on a command with no
            // parameters.
            Command.Parameters.Clear();
            // عملیات تغییر شرط
            string join = string.Empty;
            // join and joinCondition stay empty unless the condition contains a category filter;
            // in that case they wrap the FROM table in a parenthesised INNER JOIN.
            string joinCondition = string.Empty;
            StringBuilder conditionBuilder = new StringBuilder();

            if (!string.IsNullOrEmpty(condition))
            {
                Match matchTag = null;
                // The caller's condition goes in parentheses after the language filter, so an OR
                // inside it stays under the language restriction. For example, Lang "en" and "A OR
                // B" give " WHERE P1896_2_65 LIKE '%|en|%' AND (A OR B)".
                conditionBuilder.Append(" WHERE P1896_2_65 LIKE '%|" + Lang + "|%' AND ");
                conditionBuilder.Append("(" + condition + ")");
                // The P1896_2_66 pseudo-field is rewritten as a test on P1896_2_59: "=1" or
                // "=true" becomes "P1896_2_59>0", and "=0" or "=false" becomes "P1896_2_59=0". The
                // lookarounds require the token to follow the start, whitespace or "(" and to
                // precede whitespace, ")" or the end. Only the first occurrence is rewritten.
                matchTag = Regex.Match(conditionBuilder.ToString(), @"(?<=(^|\s|\())P1896_2_66\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (matchTag.Success)
                {
                    // The match is removed and the replacement is inserted at the same index, so
                    // the surrounding condition text keeps its place.
                    conditionBuilder.Remove(matchTag.Index, matchTag.Length);
                    // "true" is compared after ToLower and "1" literally. The pattern captures
                    // only true, false, 0 or 1 in any case, so every other capture takes the =0
                    // branch.
                    if (matchTag.Groups["v"].Value.ToLower() == "true" || matchTag.Groups["v"].Value == "1")
                        conditionBuilder.Insert(matchTag.Index, "P1896_2_59>0");
                    else
                        conditionBuilder.Insert(matchTag.Index, "P1896_2_59=0");
                }
                // Same rewrite for P1896_2_67 onto P1896_2_60.
                matchTag = Regex.Match(conditionBuilder.ToString(), @"(?<=(^|\s|\())P1896_2_67\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (matchTag.Success)
                {
                    conditionBuilder.Remove(matchTag.Index, matchTag.Length);
                    if (matchTag.Groups["v"].Value.ToLower() == "true" || matchTag.Groups["v"].Value == "1")
                        conditionBuilder.Insert(matchTag.Index, "P1896_2_60>0");
                    else
                        conditionBuilder.Insert(matchTag.Index, "P1896_2_60=0");
                }

                // ParseCondition rewrites the builder in place with alias "g", which matches the
                // "AS g" in the FROM clause. The category pattern below runs on its output.
                ParseCondition(conditionBuilder, "g");

                // A category filter P1896_2_68=value accepts either a decimal inner key or a GUID,
                // with optional braces, quotes or both and with or without hyphens. It is removed
                // from the text and replaced by a join-based test on O1896_6.
                matchTag = Regex.Match(conditionBuilder.ToString(), @"(?<=(^|\s|\())P1896_2_68\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (matchTag.Success)
                {
                    conditionBuilder.Remove(matchTag.Index, matchTag.Length);
                    object categoryID = null;
                    // A numeric value is used as written; a GUID is resolved to the category's
                    // inner key by a query on O1896_6.
                    if (matchTag.Groups["InnerID"].Success)
                        categoryID = matchTag.Groups["InnerID"].Value;
                    else
                    {
                        string categoryGuid = matchTag.Groups["Guid"].Value;
                        // A bare GUID is wrapped in braces before it is written into the SQL; a
                        // value that already starts with "{" or a quote is used as written.
                        if (!categoryGuid.StartsWith("{") && !categoryGuid.StartsWith("'"))
                            categoryGuid = "{" + categoryGuid + "}";
                        Command.CommandText = "SELECT " + MapColumn("P1896_6_112") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_111") + "=" + categoryGuid;
                        categoryID = Command.ExecuteScalar();
                    }
                    join += "(";
                    // join gets the opening parenthesis and joinCondition the closing one, so the
                    // clause reads FROM (O1896_2 AS g INNER JOIN O1896_6 AS gc ON ...), with the
                    // mapped table names. Each goods row is linked to the category row that
                    // matches its P1896_2_27.
                    joinCondition += " INNER JOIN " + MapTable("O1896_6") + " AS gc ON gc." + MapColumn("P1896_6_111") + "=g." + MapColumn("P1896_2_27") + ")";
                    // The inserted test matches the category itself, or any category whose
                    // P1896_6_121 text holds the key as a dot-separated segment at the end or in
                    // the middle. For example, key 7 matches "1.7" and "1.7.12" but not "1.17" or
                    // "1.70".
                    conditionBuilder.Insert(matchTag.Index, "(gc." + MapColumn("P1896_6_112") + "=" + categoryID + " OR gc." + MapColumn("P1896_6_121") + " LIKE '%." + categoryID + "' OR gc." + MapColumn("P1896_6_121") + " LIKE '%." + categoryID + ".%')");
                }
            }
            else
                conditionBuilder.Append(" WHERE g." + MapColumn("P1896_2_65") + " LIKE '%|" + Lang + "|%'");
            // عملیات تغییر مرتب سازی
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "g");
            else
                sort = " ORDER BY g." + MapColumn("P1896_2_25") + " DESC";
            // عملیات برگرداندن لیست
            StringBuilder commandText = new StringBuilder("SELECT");
            // TOP limits the query to page * pageSize rows, so the reader fetches nothing past the
            // requested page. For example, page 3 of size 10 gives TOP 30.
            if (page > 0 && pageSize > 0)
                // اگر اندیس صفحه و تعداد مطلب در هر صفحه معتبر باشند تعداد بازگشت پرس و جوی جستجو را محدود می کنیم
                commandText.Append(" TOP " + (page * pageSize));
            commandText.Append(" g." + MapColumn("P1896_2_24"));
            commandText.Append(",g." + MapColumn("P1896_2_25"));
            commandText.Append(",g." + MapColumn("P1896_2_26"));
            commandText.Append(",g." + MapColumn("P1896_2_30", Lang));
            commandText.Append(",g." + MapColumn("P1896_2_27"));
            commandText.Append(",g." + MapColumn("P1896_2_70", Lang));
            commandText.Append(",g." + MapColumn("P1896_2_439"));
            commandText.Append(",g." + MapColumn("P1896_2_418"));
            commandText.Append(",g." + MapColumn("P1896_2_417"));
            commandText.Append(",g." + MapColumn("P1896_2_419"));
            commandText.Append(",g." + MapColumn("P1896_2_28"));
            commandText.Append(",g." + MapColumn("P1896_2_76"));
            commandText.Append(",g." + MapColumn("P1896_2_29"));
            commandText.Append(",g." + MapColumn("P1896_2_72", Lang));
            commandText.Append(",g." + MapColumn("P1896_2_440"));
            commandText.Append(",g." + MapColumn("P1896_2_421"));
            commandText.Append(",g." + MapColumn("P1896_2_420"));
            commandText.Append(",g." + MapColumn("P1896_2_422"));
            commandText.Append(",g." + MapColumn("P1896_2_31"));
            commandText.Append(",g." + MapColumn("P1896_2_32"));
            commandText.Append(",g." + MapColumn("P1896_2_33"));
            commandText.Append(",g." + MapColumn("P1896_2_34"));
            commandText.Append(",g." + MapColumn("P1896_2_35"));
            commandText.Append(",g." + MapColumn("P1896_2_36"));
            commandText.Append(",g." + MapColumn("P1896_2_37"));
            commandText.Append(",g." + MapColumn("P1896_2_38"));
            commandText.Append(",g." + MapColumn("P1896_2_39"));
            commandText.Append(",g." + MapColumn("P1896_2_40"));
            commandText.Append(",g." + MapColumn("P1896_2_75", Lang));
            commandText.Append(",g." + MapColumn("P1896_2_41"));
            commandText.Append(",g." + MapColumn("P1896_2_42"));
            commandText.Append(",g." + MapColumn("P1896_2_43"));
            commandText.Append(",g." + MapColumn("P1896_2_44", Lang));
            commandText.Append(",g." + MapColumn("P1896_2_45", Lang));
            commandText.Append(",g." + MapColumn("P1896_2_46"));
            commandText.Append(",g." + MapColumn("P1896_2_47"));
            commandText.Append(",g." + MapColumn("P1896_2_50", Lang));
            commandText.Append(",g." + MapColumn("P1896_2_51", Lang));
            commandText.Append(",g." + MapColumn("P1896_2_52"));
            commandText.Append(",g." + MapColumn("P1896_2_53"));
            commandText.Append(",g." + MapColumn("P1896_2_54"));
            commandText.Append(",g." + MapColumn("P1896_2_55"));
            commandText.Append(",g." + MapColumn("P1896_2_56"));
            commandText.Append(",g." + MapColumn("P1896_2_57"));
            commandText.Append(",g." + MapColumn("P1896_2_58"));
            commandText.Append(",g." + MapColumn("P1896_2_59"));
            commandText.Append(",g." + MapColumn("P1896_2_60"));
            commandText.Append(",g." + MapColumn("P1896_2_61"));
            commandText.Append(",g." + MapColumn("P1896_2_62"));
            commandText.Append(",g." + MapColumn("P1896_2_63"));
            commandText.Append(",g." + MapColumn("P1896_2_64"));
            commandText.Append(",g." + MapColumn("P1896_2_74", Lang));
            commandText.Append(",g." + MapColumn("P1896_2_441"));
            commandText.Append(",g." + MapColumn("P1896_2_424"));
            commandText.Append(",g." + MapColumn("P1896_2_423"));
            commandText.Append(",g." + MapColumn("P1896_2_425"));
            commandText.Append(",g." + MapColumn("P1896_2_413"));
            commandText.Append(",g." + MapColumn("P1896_2_414"));
            commandText.Append(",g." + MapColumn("P1896_2_415"));
            commandText.Append(",g." + MapColumn("P1896_2_416"));
            // Without a category filter join is empty, and this is a plain FROM of O1896_2 aliased
            // g.
            commandText.Append(" FROM " + join + MapTable("O1896_2") + " AS g");
            commandText.Append(joinCondition);
            commandText.Append(conditionBuilder);
            commandText.Append(sort);
            Command.CommandText = commandText.ToString();
            int rc = 0; // تعداد سطر رد شده
            int rowCount = 0; // تعداد سطر برگشت داده شده
            // start is the number of rows skipped before the page. With page 3 and size 10, rows 1
            // to 20 are skipped and rows 21 to 30 are kept.
            int start = (page - 1) * pageSize; // سطری که خواندن از آن باید آغاز شود
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // Paging applies only when pageSize is positive; zero or a negative size returns
                // every matching row, with no TOP either. With page 0 or less and a positive size,
                // start is 0 or below, so nothing is skipped and the first pageSize rows come
                // back.
                if (pageSize > 0)
                {
                    if (rc < start)
                    {
                        rc++;
                        continue;
                    }
                    else if (rowCount == pageSize)
                        break;
                }
                // The read-out mirrors Get, including the DBNull-to-Guid.Empty columns and the
                // fallback of P1896_2_415 to the inner key in reader column 1.
                DataRow goodsRow = goods.NewRow();
                int i = 0;
                goodsRow["P1896_2_24"] = DataReader[i++];
                goodsRow["P1896_2_25"] = DataReader[i++];
                goodsRow["P1896_2_26"] = DataReader[i++];
                goodsRow["P1896_2_30"] = DataReader[i++];
                goodsRow["P1896_2_27"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                goodsRow["P1896_2_70"] = DataReader[i++];
                goodsRow["P1896_2_439"] = DataReader[i++];
                goodsRow["P1896_2_418"] = DataReader[i++];
                goodsRow["P1896_2_417"] = DataReader[i++];
                goodsRow["P1896_2_419"] = DataReader[i++];
                goodsRow["P1896_2_28"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                goodsRow["P1896_2_76"] = DataReader[i++];
                goodsRow["P1896_2_29"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                goodsRow["P1896_2_72"] = DataReader[i++];
                goodsRow["P1896_2_440"] = DataReader[i++];
                goodsRow["P1896_2_421"] = DataReader[i++];
                goodsRow["P1896_2_420"] = DataReader[i++];
                goodsRow["P1896_2_422"] = DataReader[i++];
                goodsRow["P1896_2_31"] = DataReader[i++];
                goodsRow["P1896_2_32"] = DataReader[i++];
                goodsRow["P1896_2_33"] = DataReader[i++];
                goodsRow["P1896_2_34"] = DataReader[i++];
                goodsRow["P1896_2_35"] = DataReader[i++];
                goodsRow["P1896_2_36"] = DataReader[i++];
                goodsRow["P1896_2_37"] = DataReader[i++];
                goodsRow["P1896_2_38"] = DataReader[i++];
                goodsRow["P1896_2_39"] = DataReader[i++];
                goodsRow["P1896_2_40"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                goodsRow["P1896_2_75"] = DataReader[i++];
                goodsRow["P1896_2_41"] = DataReader[i++];
                goodsRow["P1896_2_42"] = DataReader[i++];
                goodsRow["P1896_2_43"] = DataReader[i++];
                goodsRow["P1896_2_44"] = DataReader[i++];
                goodsRow["P1896_2_45"] = DataReader[i++];
                goodsRow["P1896_2_46"] = DataReader[i++];
                goodsRow["P1896_2_47"] = DataReader[i++];
                goodsRow["P1896_2_50"] = DataReader[i++];
                goodsRow["P1896_2_51"] = DataReader[i++];
                goodsRow["P1896_2_52"] = DataReader[i++];
                goodsRow["P1896_2_53"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                goodsRow["P1896_2_54"] = DataReader[i++];
                goodsRow["P1896_2_55"] = DataReader[i++];
                goodsRow["P1896_2_56"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                goodsRow["P1896_2_57"] = DataReader[i++];
                goodsRow["P1896_2_58"] = DataReader[i++];
                goodsRow["P1896_2_59"] = DataReader[i++];
                goodsRow["P1896_2_60"] = DataReader[i++];
                goodsRow["P1896_2_61"] = DataReader[i++];
                goodsRow["P1896_2_62"] = DataReader[i++];
                goodsRow["P1896_2_63"] = DataReader[i++];
                goodsRow["P1896_2_64"] = DataReader[i++];
                goodsRow["P1896_2_74"] = DataReader[i++];
                goodsRow["P1896_2_441"] = DataReader[i++];
                goodsRow["P1896_2_424"] = DataReader[i++];
                goodsRow["P1896_2_423"] = DataReader[i++];
                goodsRow["P1896_2_425"] = DataReader[i++];
                goodsRow["P1896_2_413"] = DataReader[i++];
                goodsRow["P1896_2_414"] = DataReader[i++];
                goodsRow["P1896_2_415"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
                i++;
                goodsRow["P1896_2_416"] = DataReader[i++];
                goods.Rows.Add(goodsRow);
                rowCount++;
            }
            // Closing the reader frees the shared command for the caller's next call.
            DataReader.Close();
            return goods;
        }

        /// <summary>
        /// تعداد کل مطالب را با توجه به شرایط تعیین شده برگرداند
        /// </summary>
        /// <param name="condition">
        /// </param>
        public int GetRecordCount(string condition)
        {
            // Counts the rows that List would return across all pages for the same condition. It
            // rebuilds the condition with the same steps as List, including both pseudo-field
            // rewrites and the category join. It has to stay in step with List, or page counts
            // will not agree with the listed rows.
            Command.Parameters.Clear();
            // عملیات تغییر شرط
            string join = string.Empty;
            string joinCondition = string.Empty;
            StringBuilder conditionBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                Match matchTag = null;
                conditionBuilder.Append(" WHERE P1896_2_65 LIKE '%|" + Lang + "|%' AND ");
                conditionBuilder.Append("(" + condition + ")");
                matchTag = Regex.Match(conditionBuilder.ToString(), @"(?<=(^|\s|\())P1896_2_66\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (matchTag.Success)
                {
                    conditionBuilder.Remove(matchTag.Index, matchTag.Length);
                    if (matchTag.Groups["v"].Value.ToLower() == "true" || matchTag.Groups["v"].Value == "1")
                        conditionBuilder.Insert(matchTag.Index, "P1896_2_59>0");
                    else
                        conditionBuilder.Insert(matchTag.Index, "P1896_2_59=0");
                }
                matchTag = Regex.Match(conditionBuilder.ToString(), @"(?<=(^|\s|\())P1896_2_67\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (matchTag.Success)
                {
                    conditionBuilder.Remove(matchTag.Index, matchTag.Length);
                    if (matchTag.Groups["v"].Value.ToLower() == "true" || matchTag.Groups["v"].Value == "1")
                        conditionBuilder.Insert(matchTag.Index, "P1896_2_60>0");
                    else
                        conditionBuilder.Insert(matchTag.Index, "P1896_2_60=0");
                }

                ParseCondition(conditionBuilder, "g");

                // Same category filter as in List; the GUID lookup here runs on the command before
                // the COUNT query replaces its text.
                matchTag = Regex.Match(conditionBuilder.ToString(), @"(?<=(^|\s|\())P1896_2_68\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (matchTag.Success)
                {
                    conditionBuilder.Remove(matchTag.Index, matchTag.Length);
                    object categoryID = null;
                    if (matchTag.Groups["InnerID"].Success)
                        categoryID = matchTag.Groups["InnerID"].Value;
                    else
                    {
                        string categoryGuid = matchTag.Groups["Guid"].Value;
                        if (!categoryGuid.StartsWith("{") && !categoryGuid.StartsWith("'"))
                            categoryGuid = "{" + categoryGuid + "}";
                        Command.CommandText = "SELECT " + MapColumn("P1896_6_112") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_111") + "=" + categoryGuid;
                        categoryID = Command.ExecuteScalar();
                    }
                    join += "(";
                    joinCondition += " INNER JOIN " + MapTable("O1896_6") + " AS gc ON gc." + MapColumn("P1896_6_111") + "=g." + MapColumn("P1896_2_27") + ")";
                    conditionBuilder.Insert(matchTag.Index, "(gc." + MapColumn("P1896_6_112") + "=" + categoryID + " OR gc." + MapColumn("P1896_6_121") + " LIKE '%." + categoryID + "' OR gc." + MapColumn("P1896_6_121") + " LIKE '%." + categoryID + ".%')");
                }
            }
            else
                conditionBuilder.Append(" WHERE g." + MapColumn("P1896_2_65") + " LIKE '%|" + Lang + "|%'");
            // عملیات برگرداندن لیست
            Command.CommandText = "SELECT COUNT(*) FROM " + join + MapTable("O1896_2") + " AS g" + joinCondition + conditionBuilder;
            // No ORDER BY or TOP is added, since only the number of rows is needed.
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// افزایش تعداد مشاهده مطلب مشخص شده
        /// </summary>
        /// <param name="id">شماره مطلب</param>
        public void IncrementHitCount(int id)
        {
            // The increment is done inside the UPDATE, so no value is read into code first. An id
            // with no row updates nothing.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_58") + "=" + MapColumn("P1896_2_58") + "+1 WHERE " + MapColumn("P1896_2_25") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// افزایش تعداد رای مثبت مطلب مشخص شده
        /// </summary>
        /// <param name="id">شماره مطلب</param>
        public void IncrementUp(int id)
        {
            // Same pattern, applied to P1896_2_61.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_61") + "=" + MapColumn("P1896_2_61") + "+1 WHERE " + MapColumn("P1896_2_25") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// افزایش تعداد رای منفی مطلب مشخص شده
        /// </summary>
        /// <param name="id">شماره مطلب</param>
        public void IncrementDown(int id)
        {
            // Same pattern, applied to P1896_2_62.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_62") + "=" + MapColumn("P1896_2_62") + "+1 WHERE " + MapColumn("P1896_2_25") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// دریافت تعداد مشاهده مطلب مشخص شده
        /// </summary>
        /// <param name="id">شماره مطلب</param>
        public int GetHitCount(int id)
        {
            // Returns P1896_2_58. For an id with no row, ExecuteScalar gives null, and
            // Convert.ToInt32 turns that into 0.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_2_58") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_25") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// دریافت تعداد رای مثبت مطلب مشخص شده
        /// </summary>
        /// <param name="id">شماره مطلب</param>
        public int GetUp(int id)
        {
            // Same as GetHitCount, for P1896_2_61.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_2_61") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_25") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// دریافت تعداد رای منفی مطلب مشخص شده
        /// </summary>
        /// <param name="id">شماره مطلب</param>
        public int GetDown(int id)
        {
            // Same as GetHitCount, for P1896_2_62.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_2_62") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_25") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }


        /// <summary>
        /// جا به جا کردن یک مقدار با یک مقدار دیگر
        /// </summary>
        /// <param name="property">ویژگی مورد نظر</param>
        /// <param name="from">مقدار مبدا</param>
        /// <param name="to">مقدار مقصد</param>
        public void Replace(string property, string from, string to)
        {
            // A bulk replacement chosen by property. The switch matches the names below exactly
            // and with case, and any other value does nothing.
            object categoryName, categoryPrice1, categoryPrice2, categoryPrice3, categoryPrice4;
            OleDbDataAdapter adapter;
            DataTable results;
            switch (property)
            {
                // Moves every goods row from category from to category to. Both arguments are GUID
                // strings parsed with new Guid, which throws on a malformed value. The target
                // category's language name and its four values P1896_6_426 to P1896_6_429 are
                // copied into each moved goods row.
                case "CategoryID":
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_6_111", MapType("P1896_6_111")).Value = new Guid(to);
                    // The target category must exist, because the reader is indexed right after
                    // Read.
                    Command.CommandText = "SELECT " + MapColumn("P1896_6_114", Lang) + "," + MapColumn("P1896_6_426") + "," + MapColumn("P1896_6_427") + "," + MapColumn("P1896_6_428") + "," + MapColumn("P1896_6_429") + " FROM " + MapTable("O1896_6") + " WHERE " + MapColumn("P1896_6_111") + "=?";
                    DataReader = Command.ExecuteReader();
                    DataReader.Read();
                    categoryName = DataReader[0];
                    categoryPrice1 = DataReader[1];
                    categoryPrice2 = DataReader[2];
                    categoryPrice3 = DataReader[3];
                    categoryPrice4 = DataReader[4];
                    DataReader.Close();
                    // The @P1896_6_111 parameter holding the to GUID stays first, so with
                    // positional binding it fills SET P1896_2_27=?. The five parameters added next
                    // fill the name and value columns, and the last one, from, fills the WHERE.
                    Command.Parameters.Add("@P1896_2_70", MapType("P1896_2_70")).Value = categoryName;
                    Command.Parameters.Add("@P1896_2_439", MapType("P1896_2_439")).Value = categoryPrice1;
                    Command.Parameters.Add("@P1896_2_418", MapType("P1896_2_418")).Value = categoryPrice2;
                    Command.Parameters.Add("@P1896_2_417", MapType("P1896_2_417")).Value = categoryPrice3;
                    Command.Parameters.Add("@P1896_2_419", MapType("P1896_2_419")).Value = categoryPrice4;
                    Command.Parameters.Add("@P1896_2_27", MapType("P1896_2_27")).Value = new Guid(from);
                    Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_27") + "=?," + MapColumn("P1896_2_70", Lang) + "=?," + MapColumn("P1896_2_439") + "=?," + MapColumn("P1896_2_418") + "=?," + MapColumn("P1896_2_417") + "=?," + MapColumn("P1896_2_419") + "=? WHERE " + MapColumn("P1896_2_27") + "=?";
                    Command.ExecuteNonQuery();
                    break;
                // Finds goods whose current-language name contains from, and rewrites each of them
                // by replacing from with to.
                case "Name":
                    Command.Parameters.Clear();
                    // Parameter 0 is used twice: as the search text for the LIKE, and after Fill
                    // as the new name in each UPDATE. Parameter 1 is added after Fill, so the
                    // SELECT sees only one parameter.
                    Command.Parameters.Add("@P1896_2_30", MapType("P1896_2_30")).Value = from;
                    adapter = new OleDbDataAdapter();
                    adapter.SelectCommand = Command;
                    results = new DataTable();
                    // The pattern is built in SQL by putting '%' around the parameter, so from is
                    // matched anywhere in the name.
                    Command.CommandText = "SELECT " + MapColumn("P1896_2_30", Lang) + "," + MapColumn("P1896_2_25") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_30", Lang) + " LIKE '%' + ? + '%'";
                    adapter.Fill(results);
                    Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25"));
                    foreach (DataRow result in results.Rows)
                    {
                        // Each row is updated by its inner key, and String.Replace replaces every
                        // occurrence. For example, from "Old" and to "New" turn "Old Old Stock"
                        // into "New New Stock".
                        Command.Parameters[0].Value = result[0].ToString().Replace(from, to);
                        Command.Parameters[1].Value = result[1];
                        Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_30", Lang) + "=? WHERE " + MapColumn("P1896_2_25") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    break;
                // Same as Name, for the current-language P1896_2_45 column. Here the search
                // parameter is typed VarWChar directly instead of through MapType.
                case "Description":
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_2_45", OleDbType.VarWChar).Value = from;
                    adapter = new OleDbDataAdapter();
                    adapter.SelectCommand = Command;
                    results = new DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1896_2_45", Lang) + "," + MapColumn("P1896_2_25") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_45", Lang) + " LIKE '%' + ? + '%'";
                    adapter.Fill(results);
                    Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25"));
                    foreach (DataRow result in results.Rows)
                    {
                        Command.Parameters[0].Value = result[0].ToString().Replace(from, to);
                        Command.Parameters[1].Value = result[1];
                        Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_45", Lang) + "=? WHERE " + MapColumn("P1896_2_25") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    break;
                // Same as Name, for P1896_2_42, which is mapped without Lang in both the search
                // and the update.
                case "Picture":
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_2_42", MapType("P1896_2_42")).Value = from;
                    adapter = new OleDbDataAdapter();
                    adapter.SelectCommand = Command;
                    results = new DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1896_2_42") + "," + MapColumn("P1896_2_25") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_42") + " LIKE '%' + ? + '%'";
                    adapter.Fill(results);
                    Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25"));
                    foreach (DataRow result in results.Rows)
                    {
                        Command.Parameters[0].Value = result[0].ToString().Replace(from, to);
                        Command.Parameters[1].Value = result[1];
                        Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_42") + "=? WHERE " + MapColumn("P1896_2_25") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    break;
                // Same as Picture, for P1896_2_43.
                case "Thumbnail":
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_2_43", MapType("P1896_2_43")).Value = from;
                    adapter = new OleDbDataAdapter();
                    adapter.SelectCommand = Command;
                    results = new DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1896_2_43") + "," + MapColumn("P1896_2_25") + " FROM " + MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_43") + " LIKE '%' + ? + '%'";
                    adapter.Fill(results);
                    Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25"));
                    foreach (DataRow result in results.Rows)
                    {
                        Command.Parameters[0].Value = result[0].ToString().Replace(from, to);
                        Command.Parameters[1].Value = result[1];
                        Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_43") + "=? WHERE " + MapColumn("P1896_2_25") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    break;
            }
        }

        /// <summary>
        /// Explicit IDalBase implementation that forwards to the CheckRight member inherited from
        /// OleDbBase, so code holding an IDalBase reads and sets the same flag.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return CheckRight; }
            set { CheckRight = value; }
        }
    }
}
