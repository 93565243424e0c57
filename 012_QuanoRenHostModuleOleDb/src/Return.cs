/*
 * Reads and writes rows of the table mapped from O1900_20 through the inherited Command and
 * DataReader. SQL is built from mapped table and column names with positional ? placeholders. Each
 * method clears Command.Parameters before binding because the one command object is reused across
 * calls, and the methods that open DataReader close it before returning. Rows carry a Guid key
 * (P1900_20_324) and an integer key (P1900_20_325), and the two lookup methods convert between
 * them. Add and Modify keep a pipe-delimited language list in P1900_20_334, and List and
 * GetRecordCount only see rows whose list holds the current Lang.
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
    /// باز گشت‌ها
    /// </summary>
    public class Return : OleDbBase, IDalBase, IReturn
    {
        /// <summary>
        /// دریافت شماره داخلی از روی شماره جهانی
        /// </summary>
        /// <param name="guid">شماره جهانی</param>
        /// <returns>شماره داخلی</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // OleDb binds parameters by position rather than by name, so clearing first stops a
            // parameter left from an earlier call from taking the single ? placeholder.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_20_324", MapType("P1900_20_324")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1900_20_325") + " FROM " + MapTable("O1900_20") +
                " WHERE " + MapColumn("P1900_20_324") + "=?";
            // ExecuteScalar yields null when no row matches, which becomes 0; otherwise the first
            // column of the first row is unboxed as int.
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
            Command.Parameters.Add("@P1900_20_325", MapType("P1900_20_325")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_20_324") + " FROM " + MapTable("O1900_20") +
                " WHERE " + MapColumn("P1900_20_325") + "=?";
            // A missing row gives Guid.Empty rather than an exception.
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

            // TOP 1 keeps a single row even if several match, and the column order listed here
            // fixes the indexes read further down.
            StringBuilder commandText = new StringBuilder(@"SELECT TOP 1");
            commandText.Append(" " + MapColumn("P1900_20_324"));
            commandText.Append("," + MapColumn("P1900_20_325"));
            commandText.Append("," + MapColumn("P1900_20_326"));
            commandText.Append("," + MapColumn("P1900_20_327"));
            commandText.Append("," + MapColumn("P1900_20_328"));
            commandText.Append("," + MapColumn("P1900_20_329"));
            commandText.Append("," + MapColumn("P1900_20_330"));
            commandText.Append("," + MapColumn("P1900_20_331"));
            commandText.Append("," + MapColumn("P1900_20_332"));
            commandText.Append("," + MapColumn("P1900_20_333"));
            commandText.Append(" FROM " + MapTable("O1900_20"));
            // A Guid argument selects by the Guid column P1900_20_324; any other value, such as an
            // int, is bound to the integer column P1900_20_325.
            if (id is Guid)
            {
                commandText.Append(" WHERE " + MapColumn("P1900_20_324") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_20_324", MapType("P1900_20_324")).Value = id;
            }
            else
            {
                commandText.Append(" WHERE " + MapColumn("P1900_20_325") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_20_325", MapType("P1900_20_325")).Value = id;
            }

            Command.CommandText = commandText.ToString();
            DataReader = Command.ExecuteReader();
            // An empty result closes the reader and returns null rather than an empty dictionary,
            // so callers must test for null.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int index = 0;
            retVal["P1900_20_324"] = DataReader[index++];
            retVal["P1900_20_325"] = DataReader[index++];
            retVal["P1900_20_326"] = DataReader[index++];
            retVal["P1900_20_327"] = DataReader[index++];
            // A database null in P1900_20_328 is stored as Guid.Empty, as is P1900_20_333 below,
            // while every other column keeps DBNull.
            retVal["P1900_20_328"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
            index++;
            retVal["P1900_20_329"] = DataReader[index++];
            retVal["P1900_20_330"] = DataReader[index++];
            retVal["P1900_20_331"] = DataReader[index++];
            retVal["P1900_20_332"] = DataReader[index++];
            retVal["P1900_20_333"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
            index++;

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
            // Tags the new row with the current language, e.g. Lang "en" gives "|en|". This
            // changes the caller's dictionary, and Dictionary.Add throws if item already holds
            // that key.
            item.Add("P1900_20_334", "|" + Lang + "|");
            StringBuilder colList = new StringBuilder();
            StringBuilder valList = new StringBuilder();
            // PrepareParameters is given both builders and the dictionary, and the INSERT text
            // below wraps their contents as the column list and the value list.
            PrepareParameters(colList, valList, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1900_20") + "(" + 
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
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_20_325", MapType("P1900_20_325")).Value = id;
            // The stored language list is read first so the current Lang is appended only once.
            Command.CommandText = "SELECT " + MapColumn("P1900_20_334") + " FROM " + MapTable("O1900_20") + 
                " WHERE " + MapColumn("P1900_20_325") + "=?";
            string langList = Convert.ToString(Command.ExecuteScalar());
            // Example: stored "|fa|" with Lang "en" becomes "|fa|en|". A null or missing value
            // converts to an empty string, giving "en|". changes.Add throws if changes already has
            // P1900_20_334.
            if (!langList.Contains("|" + Lang + "|"))
                changes.Add("P1900_20_334", langList + Lang + "|");
            StringBuilder commandText = new StringBuilder("UPDATE " + MapTable("O1900_20") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(commandText, changes);
            // The id parameter is added after the SET parameters because positional binding must
            // match the WHERE ? that comes last in the text.
            Command.Parameters.Add("@P1900_20_325", MapType("P1900_20_325")).Value = id;
            Command.CommandText = commandText + " WHERE " + MapColumn("P1900_20_325") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// حذف یک رکورد
        /// </summary>
        /// <param name="id">شماره رکورد</param>
        public void Delete(int id)
        {
            // An id with no row affects zero rows and raises no error here.
            Command.CommandText = "DELETE FROM " + MapTable("O1900_20") + " WHERE " + MapColumn("P1900_20_325") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_20_325", MapType("P1900_20_325")).Value = id;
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
            // Column types come from MapCSType. Besides the ten own columns, the table carries
            // three values taken from the joined tables as P1900_20_335 to P1900_20_337.
            DataTable retVal = new DataTable();
            retVal.Columns.Add("P1900_20_324", MapCSType("P1900_20_324"));
            retVal.Columns.Add("P1900_20_325", MapCSType("P1900_20_325"));
            retVal.Columns.Add("P1900_20_326", MapCSType("P1900_20_326"));
            retVal.Columns.Add("P1900_20_327", MapCSType("P1900_20_327"));
            retVal.Columns.Add("P1900_20_328", MapCSType("P1900_20_328"));
            retVal.Columns.Add("P1900_20_329", MapCSType("P1900_20_329"));
            retVal.Columns.Add("P1900_20_330", MapCSType("P1900_20_330"));
            retVal.Columns.Add("P1900_20_331", MapCSType("P1900_20_331"));
            retVal.Columns.Add("P1900_20_332", MapCSType("P1900_20_332"));
            retVal.Columns.Add("P1900_20_333", MapCSType("P1900_20_333"));
            retVal.Columns.Add("P1900_20_335", MapCSType("P1900_20_335"));
            retVal.Columns.Add("P1900_20_336", MapCSType("P1900_20_336"));
            retVal.Columns.Add("P1900_20_337", MapCSType("P1900_20_337"));
            Command.Parameters.Clear();

            // Each join sits inside its own parentheses. The INNER JOIN drops rows with no
            // matching O1900_9 row, and the LEFT JOIN keeps rows whose P1900_20_328 has no
            // O1900_10 match, giving DBNull for P1900_20_336.
            string j = @"((" + MapTable("O1900_20") + " AS i";
            j += " INNER JOIN " + MapTable("O1900_9") + " AS o ON o." + MapColumn("P1900_9_163") +
                "=i." + MapColumn("P1900_20_327") + ")";
            j += " LEFT JOIN " + MapTable("O1900_10") + " AS od ON od." + MapColumn("P1900_10_188") +
                "=i." + MapColumn("P1900_20_328") + ")";

            StringBuilder whereClause = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The language filter is always present, so rows whose list lacks |Lang| never
                // appear. A caller condition is ANDed in parentheses, and the whole clause is
                // passed to ParseCondition with alias i.
                whereClause.Append(" WHERE P1900_20_334 LIKE '%|" + Lang + "|%' AND ");
                whereClause.Append("(" + condition + ")");
                ParseCondition(whereClause, "i");
            }
            else
                whereClause.Append(" WHERE i." + MapColumn("P1900_20_334") + " LIKE '%|" + Lang + "|%'");
            // With no sort given, rows come highest P1900_20_325 first.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "i");
            else
                sort = " ORDER BY i." + MapColumn("P1900_20_325") + " DESC";

            StringBuilder commandText = new StringBuilder(@"SELECT");
            // TOP fetches every row up to the end of the requested page, because the loop below
            // does the skipping; e.g. page 3 with pageSize 10 gives TOP 30.
            if (page > 0 && pageSize > 0)
                commandText.Append(" TOP " + (page * pageSize));
            commandText.Append(" i." + MapColumn("P1900_20_324"));
            commandText.Append(",i." + MapColumn("P1900_20_325"));
            commandText.Append(",i." + MapColumn("P1900_20_326"));
            commandText.Append(",i." + MapColumn("P1900_20_327"));
            commandText.Append(",i." + MapColumn("P1900_20_328"));
            commandText.Append(",i." + MapColumn("P1900_20_329"));
            commandText.Append(",i." + MapColumn("P1900_20_330"));
            commandText.Append(",i." + MapColumn("P1900_20_331"));
            commandText.Append(",i." + MapColumn("P1900_20_332"));
            commandText.Append(",i." + MapColumn("P1900_20_333"));
            commandText.Append(",o." + MapColumn("P1900_9_165"));
            commandText.Append(",od." + MapColumn("P1900_10_194"));
            commandText.Append(",o." + MapColumn("P1900_9_166"));
            commandText.Append(" FROM " + j);
            commandText.Append(whereClause + sort);
            Command.CommandText = commandText.ToString();

            int index = 0;
            int rec = 0;
            // Rows before start are read and discarded: page 3, pageSize 10 gives start 20, so
            // rows 0 to 19 are skipped and rows 20 to 29 are copied. pageSize -1 disables both TOP
            // and skipping and returns every row, while pageSize 0 breaks on the first row and
            // returns an empty table.
            int start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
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
                row["P1900_20_324"] = DataReader[column++];
                row["P1900_20_325"] = DataReader[column++];
                row["P1900_20_326"] = DataReader[column++];
                row["P1900_20_327"] = DataReader[column++];
                // These reads follow the SELECT column order exactly, with the same
                // DBNull-to-Guid.Empty rule as Get for P1900_20_328 and P1900_20_333.
                row["P1900_20_328"] = DataReader[column] == DBNull.Value ? Guid.Empty : DataReader[column];
                column++;
                row["P1900_20_329"] = DataReader[column++];
                row["P1900_20_330"] = DataReader[column++];
                row["P1900_20_331"] = DataReader[column++];
                row["P1900_20_332"] = DataReader[column++];
                row["P1900_20_333"] = DataReader[column] == DBNull.Value ? Guid.Empty : DataReader[column];
                column++;
                row["P1900_20_335"] = DataReader[column++];
                row["P1900_20_336"] = DataReader[column++];
                row["P1900_20_337"] = DataReader[column++];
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
            string j = @"((" + MapTable("O1900_20") + " AS i";
            j += " INNER JOIN " + MapTable("O1900_9") + " AS o ON o." + MapColumn("P1900_9_163") +
                "=i." + MapColumn("P1900_20_327") + ")";
            j += " LEFT JOIN " + MapTable("O1900_10") + " AS od ON od." + MapColumn("P1900_10_188") +
                "=i." + MapColumn("P1900_20_328") + ")";

            StringBuilder whereClause = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                whereClause.Append(" WHERE P1900_20_334 LIKE '%|" + Lang + "|%' AND ");
                whereClause.Append("(" + condition + ")");
                ParseCondition(whereClause, "i");
            }
            else
                whereClause.Append(" WHERE i." + MapColumn("P1900_20_334") + " LIKE '%|" + Lang + "|%'");

            // Uses the same joins and language filter as List, so the count matches the rows List
            // can page through.
            Command.CommandText = "SELECT COUNT(*) FROM " + j + whereClause;
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
