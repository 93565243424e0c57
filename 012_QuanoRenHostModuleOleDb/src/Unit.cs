/*
 * Reads and writes rows of the table mapped from O1900_6 through the inherited Command and
 * DataReader, each row having a Guid key (P1900_6_77), an integer key (P1900_6_78) and a
 * pipe-delimited language list (P1900_6_80). P1900_6_79 is mapped per language by passing Lang to
 * MapColumn, yet reads and the DataTable return it under the plain key P1900_6_79. List fetches
 * with TOP and skips earlier pages in its read loop, and GetRecordCount counts with the same
 * filter. Modify works in order: it may first copy a changed P1900_6_79 value into O1900_8 rows
 * that hold this row's Guid, then updates the language list, and then applies the changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using QuanoRen.HostModule.Dal;

namespace QuanoRen.HostModule.OleDb
{
    /// <summary>
    /// واحد‌های تجاری
    /// </summary>
    public class Unit : OleDbBase, IDalBase, IUnit
    {
        /// <summary>
        /// دریافت شماره داخلی از روی شماره جهانی
        /// </summary>
        /// <param name="guid">شماره جهانی</param>
        /// <returns>شماره داخلی</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Command is reused by every method, so stale parameters are removed before the one
            // positional ? is bound.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_6_77", MapType("P1900_6_77")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1900_6_78") + " FROM " + MapTable("O1900_6") +
                " WHERE " + MapColumn("P1900_6_77") + "=?";
            // No match returns 0.
            object data = Command.ExecuteScalar();
            if (data == null)
                return 0;
            return (int)data;
        }

        /// <summary>
        /// دریافت شماره جهانی از روی شماره داخلی
        /// </summary>
        /// <param name="id">شماره داخلی</param>
        /// <returns>شماره جهانی</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_6_78", MapType("P1900_6_78")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_6_77") + " FROM " + MapTable("O1900_6") +
                " WHERE " + MapColumn("P1900_6_78") + "=?";
            // No match returns Guid.Empty.
            object data = Command.ExecuteScalar();
            if (data == null)
                return Guid.Empty;
            return (Guid)data;
        }

        /// <summary>
        /// گرفتن یک رکورد
        /// </summary>
        /// <param name="id">شماره رکورد</param>
        /// <returns>رکورد</returns>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> retVal = new Dictionary<string, object>();

            StringBuilder commandText = new StringBuilder(@"SELECT TOP 1");
            commandText.Append(" " + MapColumn("P1900_6_77"));
            commandText.Append("," + MapColumn("P1900_6_78"));
            // Only P1900_6_79 gets Lang in MapColumn, so the current language's column is read,
            // while the dictionary key stays P1900_6_79.
            commandText.Append("," + MapColumn("P1900_6_79", Lang));
            commandText.Append(" FROM " + MapTable("O1900_6"));
            // A Guid is matched against P1900_6_77; any other value is bound to the integer column
            // P1900_6_78.
            if (id is Guid)//تشخیص شماره داخلی و جهانی
            {
                commandText.Append(" WHERE " + MapColumn("P1900_6_77") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_6_77", MapType("P1900_6_77")).Value = id;
            }
            else
            {
                commandText.Append(" WHERE " + MapColumn("P1900_6_78") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_6_78", MapType("P1900_6_78")).Value = id;
            }

            Command.CommandText = commandText.ToString();
            DataReader = Command.ExecuteReader();
            // With no row, the reader is closed and null is returned.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int index = 0;
            retVal["P1900_6_77"] = DataReader[index++];
            retVal["P1900_6_78"] = DataReader[index++];
            retVal["P1900_6_79"] = DataReader[index++];

            DataReader.Close();
            return retVal;
        }

        /// <summary>
        /// افزودن یک رکورد جدید
        /// </summary>
        /// <param name="item">آیتم دیکشنری</param>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // Tags the new row with the current language, e.g. "|en|". The caller's dictionary is
            // changed, and Dictionary.Add throws if P1900_6_80 is already in it.
            item.Add("P1900_6_80", "|" + Lang + "|");
            StringBuilder colList = new StringBuilder();
            StringBuilder valList = new StringBuilder();
            PrepareParameters(colList, valList, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1900_6") + "(" +
                colList + ") VALUES(" + valList + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// ویرایش یک رکورد
        /// </summary>
        /// <param name="id">شماره رکورد</param>
        /// <param name="changes">تغییرات</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // The change key carries the language suffix, e.g. Lang "en" gives "P1900_6_79en".
            // Only when it is present are the row's Guid and current value read.
            if (changes.ContainsKey("P1900_6_79" + Lang))
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_6_78", MapType("P1900_6_78")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1900_6_77") + "," +
                    MapColumn("P1900_6_79", Lang) + " FROM " + MapTable("O1900_6") + " WHERE " +
                    MapColumn("P1900_6_78") + "=?";
                DataReader = Command.ExecuteReader();
                DataReader.Read();
                object unitGuid = DataReader[0];
                object oldName = DataReader[1];
                // The reader is closed at once so the following commands can run on the same
                // Command.
                DataReader.Close();

                // When the new value differs from the stored one, it is written into the Lang
                // column P1900_8_137 of every O1900_8 row whose P1900_8_106 equals this row's
                // Guid. The value is bound first and the Guid second, matching the two ? in order.
                if (!object.Equals(oldName, changes["P1900_6_79" + Lang]))
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1900_6_79", MapType("P1900_6_79")).Value = changes["P1900_6_79" + Lang];
                    Command.Parameters.Add("@P1900_6_77", MapType("P1900_6_77")).Value = unitGuid;
                    Command.CommandText = "UPDATE " + MapTable("O1900_8") + " SET " +
                        MapColumn("P1900_8_137", Lang) + "=? WHERE " + MapColumn("P1900_8_106") + "=?";
                    Command.ExecuteNonQuery();
                }
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_6_78", MapType("P1900_6_78")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_6_80") + " FROM " + MapTable("O1900_6") +
                " WHERE " + MapColumn("P1900_6_78") + "=?";
            // Same language-list rule: "|fa|" with Lang "en" becomes "|fa|en|", and a list already
            // holding |en| is left unchanged.
            string langList = Convert.ToString(Command.ExecuteScalar());
            if (!langList.Contains("|" + Lang + "|"))
                changes.Add("P1900_6_80", langList + Lang + "|");
            StringBuilder commandText = new StringBuilder("UPDATE " + MapTable("O1900_6") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(commandText, changes);
            // The id is bound last to match the final ? after the SET parameters.
            Command.Parameters.Add("@P1900_6_78", MapType("P1900_6_78")).Value = id;
            Command.CommandText = commandText + " WHERE " + MapColumn("P1900_6_78") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// حذف یک رکورد
        /// </summary>
        /// <param name="id">شماره رکورد</param>
        public void Delete(int id)
        {
            // Only the O1900_6 row is deleted, and an unknown id affects no rows.
            Command.CommandText = "DELETE FROM " + MapTable("O1900_6") + " WHERE " + MapColumn("P1900_6_78") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_6_78", MapType("P1900_6_78")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// دریافت لیست رکورد ها
        /// </summary>
        /// <param name="page">شماره صفحه</param>
        /// <param name="pageSize">تعداد رکورد در هر صفحه</param>
        /// <param name="condition">شرط</param>
        /// <param name="sort">مرتب سازی</param>
        /// <returns>لیست رکورد ها</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable retVal = new DataTable();
            retVal.Columns.Add("P1900_6_77", MapCSType("P1900_6_77"));
            retVal.Columns.Add("P1900_6_78", MapCSType("P1900_6_78"));
            retVal.Columns.Add("P1900_6_79", MapCSType("P1900_6_79"));
            Command.Parameters.Clear();

            StringBuilder whereClause = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The language filter is always applied. A caller condition is ANDed in
                // parentheses and handed to ParseCondition with an empty alias, since this query
                // has no join.
                whereClause.Append(" WHERE P1900_6_80 LIKE '%|" + Lang + "|%' AND ");
                whereClause.Append("(" + condition + ")");
                ParseCondition(whereClause, "");
            }
            else
                whereClause.Append(" WHERE " + MapColumn("P1900_6_80") + " LIKE '%|" + Lang + "|%'");
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1900_6_78") + " DESC";

            StringBuilder commandText = new StringBuilder(@"SELECT");
            // TOP page*pageSize, then the loop skips rows before (page-1)*pageSize; e.g. page 2
            // with pageSize 25 gives TOP 50, skips 25 and keeps 25.
            if (page > 0 && pageSize > 0)
                commandText.Append(" TOP " + (page * pageSize));
            commandText.Append(" " + MapColumn("P1900_6_77"));
            commandText.Append("," + MapColumn("P1900_6_78"));
            commandText.Append("," + MapColumn("P1900_6_79", Lang));
            commandText.Append(" FROM " + MapTable("O1900_6"));
            commandText.Append(whereClause + sort);
            Command.CommandText = commandText.ToString();

            int index = 0;
            int rec = 0;
            int start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // pageSize -1 adds no TOP and no skipping, so every matching row is returned.
                if (pageSize != -1)
                {
                    if (index < start)
                    {
                        index++;
                        continue;
                    }
                    else if (rec == pageSize)
                        break;
                }
                DataRow row = retVal.NewRow();
                int column = 0;
                row["P1900_6_77"] = DataReader[column++];
                row["P1900_6_78"] = DataReader[column++];
                row["P1900_6_79"] = DataReader[column++];
                retVal.Rows.Add(row);
                rec++;
            }
            DataReader.Close();
            return retVal;
        }

        /// <summary>
        /// شمردن تعداد رکوردها
        /// </summary>
        /// <param name="condition">شرط</param>
        /// <returns>تعداد رکوردها</returns>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder whereClause = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                whereClause.Append(" WHERE P1900_6_80 LIKE '%|" + Lang + "|%' AND ");
                whereClause.Append("(" + condition + ")");
                ParseCondition(whereClause, "");
            }
            else
                whereClause.Append(" WHERE " + MapColumn("P1900_6_80") + " LIKE '%|" + Lang + "|%'");

            // Counts with the same language filter and condition as List, but without paging.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1900_6") + whereClause;
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
