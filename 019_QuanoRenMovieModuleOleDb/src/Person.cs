/*
 * Reads and writes rows of the O1998_5 table through one inherited OLE DB Command and DataReader,
 * which every method reuses. Logical names such as P1998_5_38 are turned into real columns, tables
 * and parameter types by MapColumn, MapTable and MapType, and MapColumn(name, Lang) selects the
 * column for the current Lang value. Placeholders are positional "?", so parameters must be added
 * in the same order as the "?" appear in the SQL text; that is why methods clear the shared
 * parameter list before building a statement and close the reader before the Command runs again.
 * When CheckRight is on and the current user has HasSelfLimitation set, Get, Modify, Delete, List
 * and GetRecordCount only reach rows whose P1998_5_48 equals that user's ID. Add and Modify turn
 * the request flags P1998_5_61 and P1998_5_62 into ordering numbers in P1998_5_51 and P1998_5_52;
 * MoveRecommend and MoveHold shift those numbers, and List and GetRecordCount rewrite filters on
 * the flags into tests on the numbers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuanoRen.MovieModule.Dal;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Data;

namespace QuanoRen.MovieModule.OleDb
{
    /// <summary>
    /// 人物（导演、演员）：O1998_5，带有性别、地区、语言和标签的冗余数据
    /// </summary>
    public partial class Person : OleDbBase, IPerson, IDalBase
    {
        /// <summary>
        /// 获得对象内部id
        /// </summary>
        /// <param name="guid">对象guid</param>
        /// <returns>内部id</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // The Command and its parameter list are shared by every method, so a parameter left
            // over from an earlier call would take the first "?" position and bind the wrong
            // value.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_5_37", MapType("P1998_5_37")).Value = guid;
            // OLE DB binds "?" by position, not by name, so the "@P1998_5_37" name only labels the
            // parameter and the single parameter above fills the single placeholder.
            Command.CommandText = "SELECT " + MapColumn("P1998_5_38") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_37") + "=?";
            // ExecuteScalar gives the first column of the first row, or null when no row matches
            // the Guid.
            object innerIDObject = Command.ExecuteScalar();
            // A Guid with no row is reported as 0, so callers treat 0 as "not found".
            if (innerIDObject == null)
            {
                return 0;
            }
            else
            {
                // The value is unboxed directly, so the column mapped from P1998_5_38 has to come
                // back as an Int32 for this cast to succeed.
                return (int)innerIDObject;
            }
        }

        /// <summary>
        /// 通过对象内部id获得对象guid
        /// </summary>
        /// <param name="id">对象内部id</param>
        /// <returns>对象guid</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            // Mirror of GetInnerIDFromGuid: the inner id is bound as the one parameter and the
            // Guid column is selected.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_5_37") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_38") + "=?";
            // No matching row gives null from ExecuteScalar, which is reported as Guid.Empty.
            object guidObject = Command.ExecuteScalar();
            if (guidObject == null)
            {
                return Guid.Empty;
            }
            else
            {
                return (Guid)guidObject;
            }
        }

        /// <summary>
        /// 根据内部id，guid或者页面id获得Person对象数据
        /// </summary>
        /// <param name="id">内部id，guid或者页面id</param>
        /// <returns>Person对象数据或者空</returns>
        public Dictionary<string, object> Get(object id)
        {
            // Get accepts three kinds of key: a string, tried first against the P1998_5_250
            // column; a Guid, matched on P1998_5_37; or any other value, such as an int or a
            // string of digits, matched on P1998_5_38. It returns null when nothing matches and
            // otherwise a dictionary keyed by the logical column names.
            var item = new Dictionary<string, object>();
            // The select list is built without a WHERE clause so both lookup branches below can
            // reuse it, and TOP 1 keeps only the first match. The order of columns here is the
            // order in which the row is copied into item further down, so the two lists must
            // change together.
            var sqlBuilder = new StringBuilder("SELECT TOP 1");
            sqlBuilder.Append(" " + MapColumn("P1998_5_37"));
            sqlBuilder.Append("," + MapColumn("P1998_5_38"));
            // The Lang overload selects the column for the current Lang value, so the fields read
            // this way come back in that language.
            sqlBuilder.Append("," + MapColumn("P1998_5_42", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_5_298"));
            sqlBuilder.Append("," + MapColumn("P1998_5_43", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_5_41"));
            sqlBuilder.Append("," + MapColumn("P1998_5_69", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_5_257"));
            sqlBuilder.Append("," + MapColumn("P1998_5_258"));
            sqlBuilder.Append("," + MapColumn("P1998_5_259"));
            sqlBuilder.Append("," + MapColumn("P1998_5_260"));
            sqlBuilder.Append("," + MapColumn("P1998_5_39"));
            sqlBuilder.Append("," + MapColumn("P1998_5_65", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_5_253"));
            sqlBuilder.Append("," + MapColumn("P1998_5_254"));
            sqlBuilder.Append("," + MapColumn("P1998_5_255"));
            sqlBuilder.Append("," + MapColumn("P1998_5_256"));
            sqlBuilder.Append("," + MapColumn("P1998_5_40"));
            sqlBuilder.Append("," + MapColumn("P1998_5_67", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_5_261"));
            sqlBuilder.Append("," + MapColumn("P1998_5_262"));
            sqlBuilder.Append("," + MapColumn("P1998_5_263"));
            sqlBuilder.Append("," + MapColumn("P1998_5_264"));
            sqlBuilder.Append("," + MapColumn("P1998_5_44"));
            sqlBuilder.Append("," + MapColumn("P1998_5_45"));
            sqlBuilder.Append("," + MapColumn("P1998_5_55", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_5_56", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_5_57", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_5_46"));
            sqlBuilder.Append("," + MapColumn("P1998_5_47"));
            sqlBuilder.Append("," + MapColumn("P1998_5_48"));
            sqlBuilder.Append("," + MapColumn("P1998_5_72"));
            sqlBuilder.Append("," + MapColumn("P1998_5_49"));
            sqlBuilder.Append("," + MapColumn("P1998_5_73"));
            sqlBuilder.Append("," + MapColumn("P1998_5_50"));
            sqlBuilder.Append("," + MapColumn("P1998_5_51"));
            sqlBuilder.Append("," + MapColumn("P1998_5_52"));
            sqlBuilder.Append("," + MapColumn("P1998_5_53"));
            sqlBuilder.Append("," + MapColumn("P1998_5_54"));
            sqlBuilder.Append("," + MapColumn("P1998_5_58"));
            sqlBuilder.Append("," + MapColumn("P1998_5_59"));
            sqlBuilder.Append("," + MapColumn("P1998_5_71", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_5_265"));
            sqlBuilder.Append("," + MapColumn("P1998_5_266"));
            sqlBuilder.Append("," + MapColumn("P1998_5_267"));
            sqlBuilder.Append("," + MapColumn("P1998_5_268"));
            sqlBuilder.Append("," + MapColumn("P1998_5_248"));
            sqlBuilder.Append("," + MapColumn("P1998_5_249"));
            sqlBuilder.Append("," + MapColumn("P1998_5_250"));
            sqlBuilder.Append("," + MapColumn("P1998_5_251"));
            sqlBuilder.Append("," + MapColumn("P1998_5_252"));
            sqlBuilder.Append(" FROM " + MapTable("O1998_5"));
            // foundByName records whether the P1998_5_250 lookup already left an open reader
            // positioned before a matching row. In that case the second query is skipped and the
            // same reader is read by the shared copy step.
            bool foundByName = false;
            if (id is string)
            {
                // The WHERE clause is concatenated into CommandText rather than appended to
                // sqlBuilder, so sqlBuilder still ends at FROM and can be extended differently by
                // the fallback query.
                Command.CommandText = sqlBuilder + " WHERE " + MapColumn("P1998_5_250") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_5_250", MapType("P1998_5_250")).Value = id;
                // With rights checked and HasSelfLimitation true, only rows whose P1998_5_48
                // equals the user's ID are visible. Convert.ToBoolean and new Guid throw
                // FormatException if the profile holds text that is not a boolean or a Guid.
                if (CheckRight)
                {
                    Dictionary<string, string> myProfile = Manager.User;
                    if (myProfile != null && Convert.ToBoolean(myProfile["HasSelfLimitation"]))
                    {
                        Command.CommandText += " AND " + MapColumn("P1998_5_48") + "=?";
                        Command.Parameters.Add("@P1998_5_48", MapType("P1998_5_48")).Value = new Guid(myProfile["ID"]);
                    }
                }
                // The reader is kept in the shared DataReader field so the copy step below can
                // read it whichever branch opened it.
                DataReader = Command.ExecuteReader();
                // HasRows is checked without calling Read, so the reader stays before its first
                // row and the later single Read positions it correctly.
                foundByName = DataReader.HasRows;
                if (!foundByName)
                {
                    // The reader must be closed before the shared Command can execute another
                    // statement.
                    DataReader.Close();
                    // A string that found no P1998_5_250 match is reinterpreted. Thirty-two hex
                    // digits, with optional hyphens and braces, become a Guid. An all-digit string
                    // such as "42" stays a string and falls through to the P1998_5_38 lookup.
                    // Anything else, for example "abc", returns null at once.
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
            // This branch handles ids that are not strings and strings that were not found by
            // P1998_5_250.
            if (!foundByName)
            {
                if (id is Guid)
                {
                    sqlBuilder.Append(" WHERE " + MapColumn("P1998_5_37") + "=?");
                    // Clearing drops the P1998_5_250 and P1998_5_48 parameters of the first
                    // attempt, which would otherwise hold the first "?" positions of this query.
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_5_37", MapType("P1998_5_37")).Value = id;
                }
                else
                {
                    sqlBuilder.Append(" WHERE " + MapColumn("P1998_5_38") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38")).Value = id;
                }
                // The owner parameter is added after the key parameter, matching the order of the
                // two "?" in the text: key first, then P1998_5_48.
                if (CheckRight)
                {
                    Dictionary<string, string> myProfile = Manager.User;
                    if (myProfile != null && Convert.ToBoolean(myProfile["HasSelfLimitation"]))
                    {
                        sqlBuilder.Append(" AND " + MapColumn("P1998_5_48") + "=?");
                        Command.Parameters.Add("@P1998_5_48", MapType("P1998_5_48")).Value = new Guid(myProfile["ID"]);
                    }
                }
                Command.CommandText = sqlBuilder.ToString();
                DataReader = Command.ExecuteReader();
                // No row means either the key is unknown or, under self-limitation, the row
                // belongs to another user; both cases return null.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Whichever branch produced it, the reader here has at least one row, and this single
            // Read moves onto it.
            DataReader.Read();
            // i walks the columns in select-list order. Inserting or moving a column in the select
            // list needs the same change in this sequence, or every later entry receives the wrong
            // value.
            int i = 0;
            item["P1998_5_37"] = DataReader[i++];
            item["P1998_5_38"] = DataReader[i++];
            item["P1998_5_42"] = DataReader[i++];
            item["P1998_5_298"] = DataReader[i++];
            item["P1998_5_43"] = DataReader[i++];
            // DBNull in P1998_5_41 becomes Guid.Empty, so callers can always treat this entry as a
            // Guid. The same is done for P1998_5_39, P1998_5_40, P1998_5_48 and P1998_5_49. Here i
            // is advanced on its own line because the column is read twice.
            item["P1998_5_41"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1998_5_69"] = DataReader[i++];
            item["P1998_5_257"] = DataReader[i++];
            item["P1998_5_258"] = DataReader[i++];
            item["P1998_5_259"] = DataReader[i++];
            item["P1998_5_260"] = DataReader[i++];
            item["P1998_5_39"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1998_5_65"] = DataReader[i++];
            item["P1998_5_253"] = DataReader[i++];
            item["P1998_5_254"] = DataReader[i++];
            item["P1998_5_255"] = DataReader[i++];
            item["P1998_5_256"] = DataReader[i++];
            item["P1998_5_40"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1998_5_67"] = DataReader[i++];
            item["P1998_5_261"] = DataReader[i++];
            item["P1998_5_262"] = DataReader[i++];
            item["P1998_5_263"] = DataReader[i++];
            item["P1998_5_264"] = DataReader[i++];
            item["P1998_5_44"] = DataReader[i++];
            item["P1998_5_45"] = DataReader[i++];
            item["P1998_5_55"] = DataReader[i++];
            item["P1998_5_56"] = DataReader[i++];
            item["P1998_5_57"] = DataReader[i++];
            item["P1998_5_46"] = DataReader[i++];
            item["P1998_5_47"] = DataReader[i++];
            item["P1998_5_48"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1998_5_72"] = DataReader[i++];
            item["P1998_5_49"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1998_5_73"] = DataReader[i++];
            item["P1998_5_50"] = DataReader[i++];
            item["P1998_5_51"] = DataReader[i++];
            item["P1998_5_52"] = DataReader[i++];
            item["P1998_5_53"] = DataReader[i++];
            item["P1998_5_54"] = DataReader[i++];
            item["P1998_5_58"] = DataReader[i++];
            item["P1998_5_59"] = DataReader[i++];
            item["P1998_5_71"] = DataReader[i++];
            item["P1998_5_265"] = DataReader[i++];
            item["P1998_5_266"] = DataReader[i++];
            item["P1998_5_267"] = DataReader[i++];
            item["P1998_5_268"] = DataReader[i++];
            item["P1998_5_248"] = DataReader[i++];
            item["P1998_5_249"] = DataReader[i++];
            // When P1998_5_250 is DBNull, the value of column 1 (P1998_5_38) is used instead, so
            // this entry is never DBNull. For example, a row with inner id 17 and no P1998_5_250
            // value yields 17 here.
            item["P1998_5_250"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
            i++;
            item["P1998_5_251"] = DataReader[i++];
            item["P1998_5_252"] = DataReader[i++];
            // Closing the reader frees the shared Command for the next call. The dictionary holds
            // every selected column under its logical name.
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// 添加Person对象
        /// </summary>
        /// <param name="item">对象数据</param>
        public void Add(Dictionary<string, object> item)
        {
            // Add changes the caller's dictionary. It adds P1998_5_60, may set P1998_5_51 and
            // P1998_5_52, and removes the flags P1998_5_61 and P1998_5_62 before inserting, so the
            // dictionary differs from what was passed in once the call returns.
            Command.Parameters.Clear();
            // P1998_5_60 is a bar-delimited list of Lang values that List and GetRecordCount
            // filter on with LIKE '%|Lang|%'. A new row starts with only the current one, for
            // example "|en|" when Lang is "en". Dictionary.Add throws if the caller already
            // supplied this key.
            item.Add("P1998_5_60", "|" + Lang + "|");
            // P1998_5_61 is a request flag, not a stored column. True gives the row the next
            // number in P1998_5_51, one past the current maximum; false gives 0. The flag is then
            // removed so it is not inserted.
            if (item.ContainsKey("P1998_5_61"))
            {
                if (Convert.ToBoolean(item["P1998_5_61"]))
                {
                    // The MAX query adds no parameters, so the parameter list is still empty when
                    // PrepareParameters runs below.
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1998_5_51") + ") + 1 FROM " + MapTable("O1998_5");
                    object serialNumberObject = Command.ExecuteScalar();
                    // MAX over an empty table, or over a column holding only NULLs, yields NULL,
                    // which ExecuteScalar returns as DBNull, so numbering then starts at 1. With
                    // an existing maximum of 7, the new row gets 8.
                    if (serialNumberObject == System.DBNull.Value)
                    {
                        item["P1998_5_51"] = 1;
                    }
                    else
                    {
                        item["P1998_5_51"] = serialNumberObject;
                    }
                }
                else
                {
                    item["P1998_5_51"] = 0;
                }
                item.Remove("P1998_5_61");
            }
            // Same scheme for the P1998_5_62 flag and the P1998_5_52 number.
            if (item.ContainsKey("P1998_5_62"))
            {
                if (Convert.ToBoolean(item["P1998_5_62"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1998_5_52") + ") + 1 FROM " + MapTable("O1998_5");
                    object serialNumberObject = Command.ExecuteScalar();
                    if (serialNumberObject == System.DBNull.Value)
                    {
                        item["P1998_5_52"] = 1;
                    }
                    else
                    {
                        item["P1998_5_52"] = serialNumberObject;
                    }
                }
                else
                {
                    item["P1998_5_52"] = 0;
                }
                item.Remove("P1998_5_62");
            }
            var namesBuilder = new StringBuilder();
            var valuesBuilder = new StringBuilder();
            // PrepareParameters receives both builders and the finished dictionary, and its output
            // is used below as the column list and the value list of the INSERT.
            PrepareParameters(namesBuilder, valuesBuilder, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1998_5") + "(" + namesBuilder + ") VALUES(" + valuesBuilder + ")";
            // No self-limitation filter applies to inserts; whatever P1998_5_48 the caller put in
            // item is stored as given.
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 修改带有指定内部id的Person对象
        /// </summary>
        /// <param name="id">内部id</param>
        /// <param name="changes">改变的对象数据</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Modify first reads the row's P1998_5_60 list so the current Lang can be added to it
            // when missing.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_5_60") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_38") + "=?";
            // Convert.ToString turns the null that ExecuteScalar gives for a missing row into an
            // empty string.
            string languages = Convert.ToString(Command.ExecuteScalar());
            // The surrounding bars make the test exact rather than a partial match. With languages
            // "|zh|" and Lang "en", the new value is "|zh|en|"; a list that already holds "|en|"
            // is left alone. changes.Add throws if the caller already put P1998_5_60 in changes.
            if (!languages.Contains("|" + Lang + "|"))
            {
                changes.Add("P1998_5_60", languages + Lang + "|");
            }
            // As in Add, the request flags become numbers in P1998_5_51 and P1998_5_52 and are
            // removed from changes, which is the caller's dictionary and stays modified. A flag
            // set to true renumbers the row to one past the current maximum even if it already had
            // a number.
            if (changes.ContainsKey("P1998_5_61"))
            {
                if (Convert.ToBoolean(changes["P1998_5_61"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1998_5_51") + ") + 1 FROM " + MapTable("O1998_5");
                    object serialNumberObject = Command.ExecuteScalar();
                    if (serialNumberObject == System.DBNull.Value)
                    {
                        changes["P1998_5_51"] = 1;
                    }
                    else
                    {
                        changes["P1998_5_51"] = serialNumberObject;
                    }
                }
                else
                {
                    changes["P1998_5_51"] = 0;
                }
                changes.Remove("P1998_5_61");
            }
            if (changes.ContainsKey("P1998_5_62"))
            {
                if (Convert.ToBoolean(changes["P1998_5_62"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1998_5_52") + ") + 1 FROM " + MapTable("O1998_5");
                    object serialNumberObject = Command.ExecuteScalar();
                    if (serialNumberObject == System.DBNull.Value)
                    {
                        changes["P1998_5_52"] = 1;
                    }
                    else
                    {
                        changes["P1998_5_52"] = serialNumberObject;
                    }
                }
                else
                {
                    changes["P1998_5_52"] = 0;
                }
                changes.Remove("P1998_5_62");
            }
            // Only the SET list and WHERE clause are built here, so changes decides which columns
            // are updated and any column it does not name is left as stored.
            var sqlBuilder = new StringBuilder("UPDATE " + MapTable("O1998_5") + " SET ");

            // The parameter from the P1998_5_60 lookup is cleared so the SET parameters from
            // PrepareParameters come first, then the inner id, then the owner. This is the order
            // of the "?" in the finished statement.
            Command.Parameters.Clear();
            PrepareParameters(sqlBuilder, changes);

            // The id parameter is added only after PrepareParameters, because its "?" comes after
            // every SET placeholder.
            Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38")).Value = id;
            sqlBuilder.Append(" WHERE " + MapColumn("P1998_5_38") + "=?");
            if (CheckRight)
            {
                Dictionary<string, string> myProfile = Manager.User;
                if (myProfile != null && Convert.ToBoolean(myProfile["HasSelfLimitation"]))
                {
                    sqlBuilder.Append(" AND " + MapColumn("P1998_5_48") + "=?");
                    // The owner Guid is parsed from the profile's ID text and binds to the last
                    // "?".
                    Command.Parameters.Add("@P1998_5_48", MapType("P1998_5_48")).Value = new Guid(myProfile["ID"]);
                }
            }
            Command.CommandText = sqlBuilder.ToString();
            // Under self-limitation, a row owned by another user matches no WHERE clause, so the
            // update changes nothing and raises no error.
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 删除带有指定内部id的Person对象
        /// </summary>
        /// <param name="id">内部id</param>
        public void Delete(int id)
        {
            // Deletes by inner id. The owner filter below narrows the DELETE exactly as it narrows
            // Modify.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38")).Value = id;
            // A StringBuilder is used so the optional owner clause can be appended after the id
            // test, keeping the "?" order the same as the parameter order.
            var sqlBuilder = new StringBuilder("DELETE FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_38") + "=?");
            if (CheckRight)
            {
                Dictionary<string, string> myProfile = Manager.User;
                if (myProfile != null && Convert.ToBoolean(myProfile["HasSelfLimitation"]))
                {
                    sqlBuilder.Append(" AND " + MapColumn("P1998_5_48") + "=?");
                    Command.Parameters.Add("@P1998_5_48", MapType("P1998_5_48")).Value = new Guid(myProfile["ID"]);
                }
            }
            Command.CommandText = sqlBuilder.ToString();
            // A row outside the user's scope, or an unknown id, is simply not deleted;
            // ExecuteNonQuery's affected count is not inspected.
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 移动推荐级别
        /// </summary>
        /// <param name="from">移动开始内部id</param>
        /// <param name="to">移动到达内部id</param>
        public void MoveRecommend(int from, int to)
        {
            // Moves the row whose inner id is from to the P1998_5_51 position now held by the row
            // whose inner id is to, shifting the rows in between by one so the numbers stay
            // consecutive. Equal ids need no change and return at once.
            if (from == to)
            {
                return;
            }
            Command.Parameters.Clear();
            // One parameter is added without a value and reused. It is set first to to, then to
            // from, and it still holds from when each UPDATE below binds its single "?".
            Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38"));
            Command.CommandText = "SELECT " + MapColumn("P1998_5_51") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_38") + "=?";
            Command.Parameters["@P1998_5_38"].Value = to;
            // ExecuteScalar returns null for a missing row, and Convert.ToInt32 turns that into 0.
            int to_serialNumber = System.Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT " + MapColumn("P1998_5_51") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_38") + "=?";
            Command.Parameters["@P1998_5_38"].Value = from;
            int from_serialNumber = System.Convert.ToInt32(Command.ExecuteScalar());
            // Moving up. With from at 5 and to at 2, rows numbered 2 through 4 become 3 through 5,
            // then the from row is set to 2. The numbers are written into the SQL text as integers
            // rather than bound, so the only parameter is the id.
            if (from_serialNumber > to_serialNumber)
            {
                Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_51") + "=" + MapColumn("P1998_5_51") + "+1 WHERE "
                    + MapColumn("P1998_5_51") + ">=" + to_serialNumber + " AND " + MapColumn("P1998_5_51") + " < " + from_serialNumber;
                Command.ExecuteNonQuery();
                // The single "?" is bound to from, the last value assigned, so only the moving row
                // receives to's old number.
                Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_51") + "=" + to_serialNumber + " WHERE "
                    + MapColumn("P1998_5_38") + "=?";
                Command.ExecuteNonQuery();
                return;
            }
            else if (from_serialNumber == to_serialNumber)
            {
                Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_51") + "=" + MapColumn("P1998_5_51") + "+1 WHERE "
                    + MapColumn("P1998_5_51") + ">=" + to_serialNumber + " AND " + MapColumn("P1998_5_38") + "<>?";
                Command.ExecuteNonQuery();
                return;
            }
            else
            {
                // Moving down. With from at 2 and to at 5, rows numbered 3 through 5 become 2
                // through 4, then the from row takes 5.
                Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_51") + "=" + MapColumn("P1998_5_51") + "-1 WHERE "
                    + MapColumn("P1998_5_51") + "<=" + to_serialNumber + " AND " + MapColumn("P1998_5_51") + " > " + from_serialNumber;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_51") + "=" + to_serialNumber + " WHERE "
                    + MapColumn("P1998_5_38") + "=?";
                // As in the upward case, the "?" still holds from.
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 移动精品级别
        /// </summary>
        /// <param name="from">移动开始内部id</param>
        /// <param name="to">移动到达内部id</param>
        public void MoveHold(int from, int to)
        {
            // Same algorithm as MoveRecommend, applied to P1998_5_52 instead of P1998_5_51, with
            // the same reuse of one id parameter that ends up holding from.
            if (from == to)
            {
                return;
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38"));
            Command.CommandText = "SELECT " + MapColumn("P1998_5_52") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_38") + "=?";
            Command.Parameters["@P1998_5_38"].Value = to;
            // A missing to row reads as 0, because Convert.ToInt32 turns the null from
            // ExecuteScalar into 0.
            int to_serialNumber = System.Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT " + MapColumn("P1998_5_52") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_38") + "=?";
            Command.Parameters["@P1998_5_38"].Value = from;
            int from_serialNumber = System.Convert.ToInt32(Command.ExecuteScalar());
            // Moving up. With from at 4 and to at 1, rows 1 through 3 become 2 through 4, then the
            // from row takes 1.
            if (from_serialNumber > to_serialNumber)
            {
                Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_52") + "=" + MapColumn("P1998_5_52") + "+1 WHERE "
                    + MapColumn("P1998_5_52") + ">=" + to_serialNumber + " AND " + MapColumn("P1998_5_52") + " < " + from_serialNumber;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_52") + "=" + to_serialNumber + " WHERE "
                    + MapColumn("P1998_5_38") + "=?";
                Command.ExecuteNonQuery();
                return;
            }
            else if (from_serialNumber == to_serialNumber)
            {
                // Equal numbers: every other row at or above the shared number moves up by one,
                // and the from row keeps that number.
                Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_52") + "=" + MapColumn("P1998_5_52") + "+1 WHERE "
                    + MapColumn("P1998_5_52") + ">=" + to_serialNumber + " AND " + MapColumn("P1998_5_38") + "<>?";
                Command.ExecuteNonQuery();
                return;
            }
            else
            {
                // Moving down. With from at 1 and to at 3, rows 2 and 3 become 1 and 2, then the
                // from row takes 3.
                Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_52") + "=" + MapColumn("P1998_5_52") + "-1 WHERE "
                    + MapColumn("P1998_5_52") + "<=" + to_serialNumber + " AND " + MapColumn("P1998_5_52") + " > " + from_serialNumber;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_52") + "=" + to_serialNumber + " WHERE "
                    + MapColumn("P1998_5_38") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 遍历Person对象列表
        /// </summary>
        /// <param name="page">起始页码</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="condition">条件表达式</param>
        /// <param name="sort">排序表达式</param>
        /// <returns>Person对象数据列表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // List returns one page of rows as a DataTable whose columns carry the logical names
            // and are typed by MapCSType. The column set and order match Get, and every row is
            // filled in that same order.
            var objects = new DataTable();
            objects.Columns.Add("P1998_5_37", MapCSType("P1998_5_37"));
            objects.Columns.Add("P1998_5_38", MapCSType("P1998_5_38"));
            objects.Columns.Add("P1998_5_42", MapCSType("P1998_5_42"));
            objects.Columns.Add("P1998_5_298", MapCSType("P1998_5_298"));
            objects.Columns.Add("P1998_5_43", MapCSType("P1998_5_43"));
            objects.Columns.Add("P1998_5_41", MapCSType("P1998_5_41"));
            objects.Columns.Add("P1998_5_69", MapCSType("P1998_5_69"));
            objects.Columns.Add("P1998_5_257", MapCSType("P1998_5_257"));
            objects.Columns.Add("P1998_5_258", MapCSType("P1998_5_258"));
            objects.Columns.Add("P1998_5_259", MapCSType("P1998_5_259"));
            objects.Columns.Add("P1998_5_260", MapCSType("P1998_5_260"));
            objects.Columns.Add("P1998_5_39", MapCSType("P1998_5_39"));
            objects.Columns.Add("P1998_5_65", MapCSType("P1998_5_65"));
            objects.Columns.Add("P1998_5_253", MapCSType("P1998_5_253"));
            objects.Columns.Add("P1998_5_254", MapCSType("P1998_5_254"));
            objects.Columns.Add("P1998_5_255", MapCSType("P1998_5_255"));
            objects.Columns.Add("P1998_5_256", MapCSType("P1998_5_256"));
            objects.Columns.Add("P1998_5_40", MapCSType("P1998_5_40"));
            objects.Columns.Add("P1998_5_67", MapCSType("P1998_5_67"));
            objects.Columns.Add("P1998_5_261", MapCSType("P1998_5_261"));
            objects.Columns.Add("P1998_5_262", MapCSType("P1998_5_262"));
            objects.Columns.Add("P1998_5_263", MapCSType("P1998_5_263"));
            objects.Columns.Add("P1998_5_264", MapCSType("P1998_5_264"));
            objects.Columns.Add("P1998_5_44", MapCSType("P1998_5_44"));
            objects.Columns.Add("P1998_5_45", MapCSType("P1998_5_45"));
            objects.Columns.Add("P1998_5_55", MapCSType("P1998_5_55"));
            objects.Columns.Add("P1998_5_56", MapCSType("P1998_5_56"));
            objects.Columns.Add("P1998_5_57", MapCSType("P1998_5_57"));
            objects.Columns.Add("P1998_5_46", MapCSType("P1998_5_46"));
            objects.Columns.Add("P1998_5_47", MapCSType("P1998_5_47"));
            objects.Columns.Add("P1998_5_48", MapCSType("P1998_5_48"));
            objects.Columns.Add("P1998_5_72", MapCSType("P1998_5_72"));
            objects.Columns.Add("P1998_5_49", MapCSType("P1998_5_49"));
            objects.Columns.Add("P1998_5_73", MapCSType("P1998_5_73"));
            objects.Columns.Add("P1998_5_50", MapCSType("P1998_5_50"));
            objects.Columns.Add("P1998_5_51", MapCSType("P1998_5_51"));
            objects.Columns.Add("P1998_5_52", MapCSType("P1998_5_52"));
            objects.Columns.Add("P1998_5_53", MapCSType("P1998_5_53"));
            objects.Columns.Add("P1998_5_54", MapCSType("P1998_5_54"));
            objects.Columns.Add("P1998_5_58", MapCSType("P1998_5_58"));
            objects.Columns.Add("P1998_5_59", MapCSType("P1998_5_59"));
            objects.Columns.Add("P1998_5_71", MapCSType("P1998_5_71"));
            objects.Columns.Add("P1998_5_265", MapCSType("P1998_5_265"));
            objects.Columns.Add("P1998_5_266", MapCSType("P1998_5_266"));
            objects.Columns.Add("P1998_5_267", MapCSType("P1998_5_267"));
            objects.Columns.Add("P1998_5_268", MapCSType("P1998_5_268"));
            objects.Columns.Add("P1998_5_248", MapCSType("P1998_5_248"));
            objects.Columns.Add("P1998_5_249", MapCSType("P1998_5_249"));
            objects.Columns.Add("P1998_5_250", MapCSType("P1998_5_250"));
            objects.Columns.Add("P1998_5_251", MapCSType("P1998_5_251"));
            objects.Columns.Add("P1998_5_252", MapCSType("P1998_5_252"));
            // Parameters are cleared because the owner filter below may add the only positional
            // parameter of the query, and it must be first.
            Command.Parameters.Clear();
            #region 解析条件表达式
            var condition1 = new StringBuilder();
            // A caller condition is wrapped in parentheses and ANDed with the language filter.
            // Only rows whose P1998_5_60 contains |Lang| are returned, and an OR inside the
            // condition stays inside the parentheses instead of bypassing that filter.
            if (!string.IsNullOrEmpty(condition))
            {
                Match m1 = null;
                condition1.Append(" WHERE P1998_5_60 LIKE '%|" + Lang + "|%' AND ");
                condition1.Append("(" + condition + ")");
                // P1998_5_61 is not stored, so a test on it is rewritten as a test on P1998_5_51.
                // "P1998_5_61=true" or "=1" becomes "P1998_5_51>0"; "false" or "0" becomes
                // "P1998_5_51=0". The name must follow the start, whitespace or "(" and precede
                // whitespace, ")" or the end, with at most one space on each side of "=". Only the
                // first occurrence is rewritten.
                m1 = Regex.Match(condition1.ToString(), @"(?<=(^|\s|\())P1998_5_61\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m1.Success)
                {
                    // Removing the match and inserting at the same index keeps the rest of the
                    // condition in place; "(P1998_5_61 = True)" becomes "(P1998_5_51>0)".
                    condition1.Remove(m1.Index, m1.Length);
                    if (m1.Groups["v"].Value.ToLower() == "true" || m1.Groups["v"].Value == "1")
                    {
                        condition1.Insert(m1.Index, "P1998_5_51>0");
                    }
                    else
                    {
                        condition1.Insert(m1.Index, "P1998_5_51=0");
                    }
                }
                // The same rewrite maps the P1998_5_62 flag onto P1998_5_52, applied to the text
                // already changed above.
                m1 = Regex.Match(condition1.ToString(), @"(?<=(^|\s|\())P1998_5_62\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m1.Success)
                {
                    condition1.Remove(m1.Index, m1.Length);
                    if (m1.Groups["v"].Value.ToLower() == "true" || m1.Groups["v"].Value == "1")
                    {
                        condition1.Insert(m1.Index, "P1998_5_52>0");
                    }
                    else
                    {
                        condition1.Insert(m1.Index, "P1998_5_52=0");
                    }
                }
                // The builder, still holding logical names such as P1998_5_60, is handed to
                // ParseCondition together with the alias p used in the FROM clause below.
                ParseCondition(condition1, "p");
            }
            else
            {
                // Without a condition only the language filter applies, and here it is written
                // with the mapped column and the p alias directly.
                condition1.Append(" WHERE p." + MapColumn("P1998_5_60") + " LIKE '%|" + Lang + "|%'");
            }
            #region 限制只能获得自己的数据
            // The owner filter is appended after any caller condition and its parentheses, so it
            // always narrows the final result.
            if (CheckRight)
            {
                Dictionary<string, string> myProfile1 = Manager.User;
                if (myProfile1 != null && Convert.ToBoolean(myProfile1["HasSelfLimitation"]))
                {
                    condition1.Append(" AND p." + MapColumn("P1998_5_48") + "=?");
                    Command.Parameters.Add("@P1998_5_48", MapType("P1998_5_48")).Value = new Guid(myProfile1["ID"]);
                }
            }
            #endregion
            #endregion
            // A caller sort is passed through ParseSort with alias p; otherwise rows come with the
            // highest inner id first.
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "p");
            }
            else
            {
                sort = " ORDER BY p." + MapColumn("P1998_5_38") + " DESC";
            }
            var sqlBuilder = new StringBuilder("SELECT");
            // The database is asked only for the rows up to the end of the requested page. Page 3
            // of size 10 fetches TOP 30, and the first 20 are skipped below. When page or pageSize
            // is not positive, no TOP is added.
            if (page > 0 && pageSize > 0)
            {
                sqlBuilder.Append(" TOP " + page * pageSize);
            }
            sqlBuilder.Append(" p." + MapColumn("P1998_5_37"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_38"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_42", Lang));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_298"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_43", Lang));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_41"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_69", Lang));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_257"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_258"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_259"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_260"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_39"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_65", Lang));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_253"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_254"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_255"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_256"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_40"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_67", Lang));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_261"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_262"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_263"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_264"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_44"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_45"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_55", Lang));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_56", Lang));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_57", Lang));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_46"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_47"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_48"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_72"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_49"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_73"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_50"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_51"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_52"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_53"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_54"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_58"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_59"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_71", Lang));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_265"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_266"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_267"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_268"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_248"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_249"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_250"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_251"));
            sqlBuilder.Append(",p." + MapColumn("P1998_5_252"));
            sqlBuilder.Append(" FROM " + MapTable("O1998_5") + " AS p");
            // condition1 already starts with " WHERE", so it is appended directly after the FROM
            // clause and the sort follows it.
            sqlBuilder.Append(condition1 + sort);
            Command.CommandText = sqlBuilder.ToString();
            // counter counts skipped rows and pageCounter counts kept rows; start_recordIndex is
            // the zero-based index of the first row of the page, for example 20 for page 3 of size
            // 10.
            int counter = 0, pageCounter = 0;
            int start_recordIndex = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                #region 推动记录指针至当前记录
                // A pageSize of -1 turns paging off, so every row is kept. With page 0 and a
                // positive size, the start index is negative, nothing is skipped and the first
                // pageSize rows are kept.
                if (pageSize != -1)
                {
                    if (counter < start_recordIndex)
                    {
                        counter++;
                        continue;
                    }
                    // Once a full page has been kept, the loop stops instead of reading the rest
                    // of the reader.
                    if (pageCounter == pageSize)
                    {
                        break;
                    }
                }
                #endregion
                #region 读取一行数据
                // columnIndex follows the select-list order. Null handling matches Get:
                // P1998_5_41, P1998_5_39, P1998_5_40, P1998_5_48 and P1998_5_49 become Guid.Empty,
                // and a null P1998_5_250 falls back to column 1.
                int columnIndex = 0;
                // NewRow creates a row with the table's schema but does not attach it; Rows.Add
                // below attaches it once all columns are set.
                var item = objects.NewRow();
                item["P1998_5_37"] = DataReader[columnIndex++];
                item["P1998_5_38"] = DataReader[columnIndex++];
                item["P1998_5_42"] = DataReader[columnIndex++];
                item["P1998_5_298"] = DataReader[columnIndex++];
                item["P1998_5_43"] = DataReader[columnIndex++];
                item["P1998_5_41"] = DataReader[columnIndex] == DBNull.Value ? Guid.Empty : DataReader[columnIndex];
                columnIndex++;
                item["P1998_5_69"] = DataReader[columnIndex++];
                item["P1998_5_257"] = DataReader[columnIndex++];
                item["P1998_5_258"] = DataReader[columnIndex++];
                item["P1998_5_259"] = DataReader[columnIndex++];
                item["P1998_5_260"] = DataReader[columnIndex++];
                item["P1998_5_39"] = DataReader[columnIndex] == DBNull.Value ? Guid.Empty : DataReader[columnIndex];
                columnIndex++;
                item["P1998_5_65"] = DataReader[columnIndex++];
                item["P1998_5_253"] = DataReader[columnIndex++];
                item["P1998_5_254"] = DataReader[columnIndex++];
                item["P1998_5_255"] = DataReader[columnIndex++];
                item["P1998_5_256"] = DataReader[columnIndex++];
                item["P1998_5_40"] = DataReader[columnIndex] == DBNull.Value ? Guid.Empty : DataReader[columnIndex];
                columnIndex++;
                item["P1998_5_67"] = DataReader[columnIndex++];
                item["P1998_5_261"] = DataReader[columnIndex++];
                item["P1998_5_262"] = DataReader[columnIndex++];
                item["P1998_5_263"] = DataReader[columnIndex++];
                item["P1998_5_264"] = DataReader[columnIndex++];
                item["P1998_5_44"] = DataReader[columnIndex++];
                item["P1998_5_45"] = DataReader[columnIndex++];
                item["P1998_5_55"] = DataReader[columnIndex++];
                item["P1998_5_56"] = DataReader[columnIndex++];
                item["P1998_5_57"] = DataReader[columnIndex++];
                item["P1998_5_46"] = DataReader[columnIndex++];
                item["P1998_5_47"] = DataReader[columnIndex++];
                item["P1998_5_48"] = DataReader[columnIndex] == DBNull.Value ? Guid.Empty : DataReader[columnIndex];
                columnIndex++;
                item["P1998_5_72"] = DataReader[columnIndex++];
                item["P1998_5_49"] = DataReader[columnIndex] == DBNull.Value ? Guid.Empty : DataReader[columnIndex];
                columnIndex++;
                item["P1998_5_73"] = DataReader[columnIndex++];
                item["P1998_5_50"] = DataReader[columnIndex++];
                item["P1998_5_51"] = DataReader[columnIndex++];
                item["P1998_5_52"] = DataReader[columnIndex++];
                item["P1998_5_53"] = DataReader[columnIndex++];
                item["P1998_5_54"] = DataReader[columnIndex++];
                item["P1998_5_58"] = DataReader[columnIndex++];
                item["P1998_5_59"] = DataReader[columnIndex++];
                item["P1998_5_71"] = DataReader[columnIndex++];
                item["P1998_5_265"] = DataReader[columnIndex++];
                item["P1998_5_266"] = DataReader[columnIndex++];
                item["P1998_5_267"] = DataReader[columnIndex++];
                item["P1998_5_268"] = DataReader[columnIndex++];
                item["P1998_5_248"] = DataReader[columnIndex++];
                item["P1998_5_249"] = DataReader[columnIndex++];
                // Falls back to the P1998_5_38 value in column 1, as in Get, so this cell is never
                // DBNull.
                item["P1998_5_250"] = DataReader[columnIndex] == DBNull.Value ? DataReader[1] : DataReader[columnIndex];
                columnIndex++;
                item["P1998_5_251"] = DataReader[columnIndex++];
                item["P1998_5_252"] = DataReader[columnIndex++];
                objects.Rows.Add(item);
                // pageCounter grows only for kept rows, so the break above fires after exactly
                // pageSize of them.
                pageCounter++;
                #endregion
            }
            // The reader is closed before returning so the shared Command can be reused.
            DataReader.Close();
            return objects;
        }

        /// <summary>
        /// 获得满足条件的Person对象的总数
        /// </summary>
        /// <param name="condition">条件表达式</param>
        /// <returns>Person对象的总数</returns>
        public int GetRecordCount(string condition)
        {
            // Builds the same WHERE clause as List, including the flag rewrites, the language
            // filter and the owner filter. The count therefore equals the number of rows List can
            // page through for the same condition, and a change to one method must be repeated in
            // the other.
            Command.Parameters.Clear();
            #region 解析条件表达式
            var condition1 = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                Match m1 = null;
                condition1.Append(" WHERE P1998_5_60 LIKE '%|" + Lang + "|%' AND ");
                condition1.Append("(" + condition + ")");
                // Same P1998_5_61 to P1998_5_51 rewrite as in List, first occurrence only.
                m1 = Regex.Match(condition1.ToString(), @"(?<=(^|\s|\())P1998_5_61\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m1.Success)
                {
                    condition1.Remove(m1.Index, m1.Length);
                    if (m1.Groups["v"].Value.ToLower() == "true" || m1.Groups["v"].Value == "1")
                    {
                        condition1.Insert(m1.Index, "P1998_5_51>0");
                    }
                    else
                    {
                        condition1.Insert(m1.Index, "P1998_5_51=0");
                    }
                }
                // Same P1998_5_62 to P1998_5_52 rewrite as in List.
                m1 = Regex.Match(condition1.ToString(), @"(?<=(^|\s|\())P1998_5_62\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m1.Success)
                {
                    condition1.Remove(m1.Index, m1.Length);
                    if (m1.Groups["v"].Value.ToLower() == "true" || m1.Groups["v"].Value == "1")
                    {
                        condition1.Insert(m1.Index, "P1998_5_52>0");
                    }
                    else
                    {
                        condition1.Insert(m1.Index, "P1998_5_52=0");
                    }
                }
                // The alias p passed here matches the "AS p" in the COUNT query below.
                ParseCondition(condition1, "p");
            }
            else
            {
                condition1.Append(" WHERE p." + MapColumn("P1998_5_60") + " LIKE '%|" + Lang + "|%'");
            }
            #region 限制只能获得自己的数据
            if (CheckRight)
            {
                Dictionary<string, string> myProfile1 = Manager.User;
                if (myProfile1 != null && Convert.ToBoolean(myProfile1["HasSelfLimitation"]))
                {
                    condition1.Append(" AND p." + MapColumn("P1998_5_48") + "=?");
                    // As in List, the owner Guid is the only bound parameter, since the language
                    // value is written into the text.
                    Command.Parameters.Add("@P1998_5_48", MapType("P1998_5_48")).Value = new Guid(myProfile1["ID"]);
                }
            }
            #endregion
            #endregion
            // COUNT(*) needs no ORDER BY or paging; it counts every row the WHERE clause admits.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_5") + " AS p" + condition1;
            // COUNT(*) always returns one row, so ExecuteScalar yields a number here, 0 when
            // nothing matches.
            return System.Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// 增加Person对象点击计数
        /// </summary>
        /// <param name="id">内部id</param>
        public void IncrementHitCount(int id)
        {
            // The increment is done inside one UPDATE, so the database adds 1 to the stored
            // P1998_5_50 value without a separate read. An unknown id changes no row.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_50") + "=" + MapColumn("P1998_5_50") + "+1 WHERE " + MapColumn("P1998_5_38") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 增加Person对象推荐计数
        /// </summary>
        /// <param name="id">内部id</param>
        public void IncrementUp(int id)
        {
            // Same single-statement increment as IncrementHitCount, applied to P1998_5_53.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_53") + "=" + MapColumn("P1998_5_53") + "+1 WHERE " + MapColumn("P1998_5_38") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 增加Person对象反对计数
        /// </summary>
        /// <param name="id">内部id</param>
        public void IncrementDown(int id)
        {
            // Same single-statement increment, applied to P1998_5_54.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_54") + "=" + MapColumn("P1998_5_54") + "+1 WHERE " + MapColumn("P1998_5_38") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 取得Person对象点击总计
        /// </summary>
        /// <param name="id">内部id</param>
        /// <returns>Person对象点击总计</returns>
        public int GetHitCount(int id)
        {
            // A missing row gives null from ExecuteScalar, which Convert.ToInt32 turns into 0, so
            // an unknown id reads as a zero count.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_5_50") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_38") + "=?";
            return System.Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// 取得Person对象推荐总计
        /// </summary>
        /// <param name="id">内部id</param>
        /// <returns>Person对象推荐总计</returns>
        public int GetUp(int id)
        {
            // Reads P1998_5_53, the column IncrementUp adds to; a missing row reads as 0.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_5_53") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_38") + "=?";
            return System.Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// 取得Person对象反对总计
        /// </summary>
        /// <param name="id">内部id</param>
        /// <returns>Person对象反对总计</returns>
        public int GetDown(int id)
        {
            // Reads P1998_5_54, the column IncrementDown adds to; a missing row reads as 0.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_5_54") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_38") + "=?";
            return System.Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// 替换Person对象的相关属性值
        /// </summary>
        /// <param name="property">属性名</param>
        /// <param name="from">源属性值</param>
        /// <param name="to">需要替换的属性值</param>
        public void Replace(string property, string from, string to)
        {
            // Replace rewrites values across all O1998_5 rows, with no owner filter. A property
            // name not listed below matches no case and nothing happens. The three id cases move
            // rows from one referenced id to another and copy that id's related fields; the four
            // text cases replace substrings.
            switch (property)
            {
                // For SexID, from and to are Guid strings; new Guid throws FormatException
                // otherwise. Rows whose P1998_5_41 equals from are moved to to, and the copied
                // values (P1998_4_27 for the current Lang and P1998_4_292 through P1998_4_295)
                // come from the to row in O1998_4.
                case "SexID":
                    {
                        #region 读取要替换的性别属性
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1998_4_25", MapType("P1998_4_25")).Value = new Guid(to);
                        Command.CommandText = "SELECT " + MapColumn("P1998_4_27", Lang) + "," + MapColumn("P1998_4_292") + "," + MapColumn("P1998_4_293") + "," + MapColumn("P1998_4_294") + "," + MapColumn("P1998_4_295") + " FROM " + MapTable("O1998_4") + " WHERE " + MapColumn("P1998_4_25") + "=?";
                        DataReader = Command.ExecuteReader();
                        // The to row has to exist, because the five values are read straight after
                        // this Read without a check.
                        DataReader.Read();
                        object value0 = DataReader[0];
                        object value1 = DataReader[1];
                        object value2 = DataReader[2];
                        object value3 = DataReader[3];
                        object value4 = DataReader[4];
                        // The reader is closed before the same Command runs the UPDATE.
                        DataReader.Close();
                        #endregion
                        // Parameters are not cleared after the lookup, so @P1998_4_25, holding to,
                        // stays first. Because "?" binds by position, it fills SET P1998_5_41=?,
                        // followed by the five copied values and finally from in the WHERE.
                        // Clearing or reordering parameters here would break that pairing.
                        Command.Parameters.Add("@P1998_5_69", MapType("P1998_5_69")).Value = value0;
                        Command.Parameters.Add("@P1998_5_257", MapType("P1998_5_257")).Value = value1;
                        Command.Parameters.Add("@P1998_5_258", MapType("P1998_5_258")).Value = value2;
                        Command.Parameters.Add("@P1998_5_259", MapType("P1998_5_259")).Value = value3;
                        Command.Parameters.Add("@P1998_5_260", MapType("P1998_5_260")).Value = value4;
                        Command.Parameters.Add("@P1998_5_41", MapType("P1998_5_41")).Value = new Guid(from);
                        // Seven placeholders pair with the seven parameters in the order they were
                        // added: the new reference, the Lang column, the four other copies, then
                        // the old reference.
                        Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_41") + "=?," + MapColumn("P1998_5_69", Lang) + "=?," + MapColumn("P1998_5_257") + "=?," + MapColumn("P1998_5_258") + "=?," + MapColumn("P1998_5_259") + "=?," + MapColumn("P1998_5_260") + "=? WHERE "
                            + MapColumn("P1998_5_41") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    return;
                // Same scheme for RegionID. O1998_2 supplies the values, P1998_5_39 is the
                // reference that changes, and P1998_5_65 (per Lang) and P1998_5_253 through
                // P1998_5_256 receive the copies.
                case "RegionID":
                    {
                        #region 读取要替换的地区属性
                        Command.Parameters.Clear();
                        // As in the SexID case, this parameter holding to is kept and binds to the
                        // first SET placeholder of the UPDATE.
                        Command.Parameters.Add("@P1998_2_14", MapType("P1998_2_14")).Value = new Guid(to);
                        Command.CommandText = "SELECT " + MapColumn("P1998_2_17", Lang) + "," + MapColumn("P1998_2_288") + "," + MapColumn("P1998_2_289") + "," + MapColumn("P1998_2_290") + "," + MapColumn("P1998_2_291") + " FROM " + MapTable("O1998_2") + " WHERE " + MapColumn("P1998_2_14") + "=?";
                        DataReader = Command.ExecuteReader();
                        DataReader.Read();
                        object value0 = DataReader[0];
                        object value1 = DataReader[1];
                        object value2 = DataReader[2];
                        object value3 = DataReader[3];
                        object value4 = DataReader[4];
                        DataReader.Close();
                        #endregion
                        Command.Parameters.Add("@P1998_5_65", MapType("P1998_5_65")).Value = value0;
                        Command.Parameters.Add("@P1998_5_253", MapType("P1998_5_253")).Value = value1;
                        Command.Parameters.Add("@P1998_5_254", MapType("P1998_5_254")).Value = value2;
                        Command.Parameters.Add("@P1998_5_255", MapType("P1998_5_255")).Value = value3;
                        Command.Parameters.Add("@P1998_5_256", MapType("P1998_5_256")).Value = value4;
                        Command.Parameters.Add("@P1998_5_39", MapType("P1998_5_39")).Value = new Guid(from);
                        Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_39") + "=?," + MapColumn("P1998_5_65", Lang) + "=?," + MapColumn("P1998_5_253") + "=?," + MapColumn("P1998_5_254") + "=?," + MapColumn("P1998_5_255") + "=?," + MapColumn("P1998_5_256") + "=? WHERE "
                            + MapColumn("P1998_5_39") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    return;
                // Same scheme for LanguageID. O1998_3 supplies the values, P1998_5_40 is the
                // reference, and P1998_5_67 (per Lang) and P1998_5_261 through P1998_5_264 receive
                // the copies.
                case "LanguageID":
                    {
                        #region 读取要替换的语言属性
                        Command.Parameters.Clear();
                        // This parameter, holding to, stays first and later fills SET
                        // P1998_5_40=?.
                        Command.Parameters.Add("@P1998_3_21", MapType("P1998_3_21")).Value = new Guid(to);
                        Command.CommandText = "SELECT " + MapColumn("P1998_3_24", Lang) + "," + MapColumn("P1998_3_284") + "," + MapColumn("P1998_3_285") + "," + MapColumn("P1998_3_286") + "," + MapColumn("P1998_3_287") + " FROM " + MapTable("O1998_3") + " WHERE " + MapColumn("P1998_3_21") + "=?";
                        DataReader = Command.ExecuteReader();
                        DataReader.Read();
                        object value0 = DataReader[0];
                        object value1 = DataReader[1];
                        object value2 = DataReader[2];
                        object value3 = DataReader[3];
                        object value4 = DataReader[4];
                        DataReader.Close();
                        #endregion
                        Command.Parameters.Add("@P1998_5_67", MapType("P1998_5_67")).Value = value0;
                        Command.Parameters.Add("@P1998_5_261", MapType("P1998_5_261")).Value = value1;
                        Command.Parameters.Add("@P1998_5_262", MapType("P1998_5_262")).Value = value2;
                        Command.Parameters.Add("@P1998_5_263", MapType("P1998_5_263")).Value = value3;
                        Command.Parameters.Add("@P1998_5_264", MapType("P1998_5_264")).Value = value4;
                        Command.Parameters.Add("@P1998_5_40", MapType("P1998_5_40")).Value = new Guid(from);
                        Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_40") + "=?," + MapColumn("P1998_5_67", Lang) + "=?," + MapColumn("P1998_5_261") + "=?," + MapColumn("P1998_5_262") + "=?," + MapColumn("P1998_5_263") + "=?," + MapColumn("P1998_5_264") + "=? WHERE "
                            + MapColumn("P1998_5_40") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    return;
                // For Name, every row whose P1998_5_42 text for the current Lang contains from is
                // loaded first. Each one is then updated with every occurrence of from replaced by
                // to, so from "ab" and to "x" turn "cabab" into "cxx".
                case "Name":
                    {
                        #region 查找要被替换对象
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1998_5_42", MapType("P1998_5_42")).Value = from;
                        // The adapter runs the shared Command with its single parameter holding
                        // from, which fills the "?" inside '%' + ? + '%'.
                        var DataAdapter = new OleDbDataAdapter();
                        DataAdapter.SelectCommand = Command;
                        var DataTable = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1998_5_42", Lang) + "," + MapColumn("P1998_5_38") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_42", Lang) + " LIKE '%' + ? + '%'";
                        // Fill loads all matching rows into memory before any UPDATE runs, so the
                        // later updates on the same Command cannot disturb the row set being
                        // walked.
                        DataAdapter.Fill(DataTable);
                        // After Fill, the from parameter is reused for the new text and the added
                        // parameter carries each row's id, matching the two "?" of the UPDATE in
                        // order.
                        Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38"));
                        foreach (DataRow item in DataTable.Rows)
                        {
                            // string.Replace is ordinal and case-sensitive, while the LIKE match
                            // is made by the database, so the text written back is exactly the
                            // stored text with each exact occurrence of from swapped for to.
                            Command.Parameters[0].Value = item[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = item[1];
                            Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_42", Lang) + "=? WHERE " + MapColumn("P1998_5_38") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        #endregion
                        // Unlike the id cases, which return, the text cases leave the switch with
                        // break; the method ends either way.
                        break;
                    }
                // Same replace-in-text scheme for the P1998_5_55 column of the current Lang.
                case "Description":
                    {
                        #region 查找要被替换对象
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1998_5_55", MapType("P1998_5_55")).Value = from;
                        var DataAdapter = new OleDbDataAdapter();
                        DataAdapter.SelectCommand = Command;
                        var DataTable = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1998_5_55", Lang) + "," + MapColumn("P1998_5_38") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_55", Lang) + " LIKE '%' + ? + '%'";
                        DataAdapter.Fill(DataTable);
                        Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38"));
                        foreach (DataRow item in DataTable.Rows)
                        {
                            Command.Parameters[0].Value = item[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = item[1];
                            Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_55", Lang) + "=? WHERE " + MapColumn("P1998_5_38") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        #endregion
                        break;
                    }
                // Same scheme for P1998_5_44, which is not per language, so the search and update
                // touch one shared column for every Lang.
                case "Picture":
                    {
                        #region 查找要被替换对象
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1998_5_44", MapType("P1998_5_44")).Value = from;
                        var DataAdapter = new OleDbDataAdapter();
                        DataAdapter.SelectCommand = Command;
                        var DataTable = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1998_5_44") + "," + MapColumn("P1998_5_38") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_44") + " LIKE '%' + ? + '%'";
                        DataAdapter.Fill(DataTable);
                        Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38"));
                        foreach (DataRow item in DataTable.Rows)
                        {
                            Command.Parameters[0].Value = item[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = item[1];
                            Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_44") + "=? WHERE " + MapColumn("P1998_5_38") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        #endregion
                        break;
                    }
                // Same scheme for P1998_5_45, also not per language.
                case "Thumbnail":
                    {
                        #region 查找要被替换对象
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1998_5_45", MapType("P1998_5_45")).Value = from;
                        var DataAdapter = new OleDbDataAdapter();
                        DataAdapter.SelectCommand = Command;
                        var DataTable = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1998_5_45") + "," + MapColumn("P1998_5_38") + " FROM " + MapTable("O1998_5") + " WHERE " + MapColumn("P1998_5_45") + " LIKE '%' + ? + '%'";
                        DataAdapter.Fill(DataTable);
                        Command.Parameters.Add("@P1998_5_38", MapType("P1998_5_38"));
                        foreach (DataRow item in DataTable.Rows)
                        {
                            Command.Parameters[0].Value = item[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = item[1];
                            Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + MapColumn("P1998_5_45") + "=? WHERE " + MapColumn("P1998_5_38") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        #endregion
                        break;
                    }
            }
        }

        /// <summary>
        /// 将过滤列表的排序表达式转换为列序号排序
        /// </summary>
        /// <param name="sort">排序表达式</param>
        /// <returns>列序号排序表达式</returns>
        private static string MapFilterSort(string sort)
        {
            // Turns a sort over the names UsedTimes and HitCount into the column ordinals 7 and 6,
            // so "HitCount DESC, UsedTimes" becomes "6 DESC, 7". UsedTimes is replaced before
            // HitCount, and any other text is left as it is.
            string ordinals = sort.Replace("UsedTimes", "7").Replace("HitCount", "6");
            // The result may contain only comma-separated integers, each with an optional ASC or
            // DESC in any letter case, and surrounding spaces. A leftover column name or any extra
            // SQL fails the pattern.
            if (!Regex.IsMatch(ordinals, @"^\s*\d+(\s+(ASC|DESC))?(\s*,\s*\d+(\s+(ASC|DESC))?)*\s*$", RegexOptions.IgnoreCase))
            {
                // Rejected input throws ArgumentException naming the sort parameter instead of
                // being returned, so only checked ordinal lists reach the caller.
                throw new ArgumentException("Invalid sort expression.", "sort");
            }
            return ordinals;
        }
    }
}
