/*
 * Reads and writes rows of the table mapped from "O2616_1" through OleDb. It converts between each
 * row's GUID key (P2616_1_2) and integer key (P2616_1_3), fetches one row by string, GUID or
 * integer, inserts, updates and deletes rows, renumbers the two order columns P2616_1_33 and
 * P2616_1_34, returns paged lists and counts, bumps a hit counter and rewrites values in bulk.
 * Every method runs on the inherited shared Command, and most use the shared DataReader, so each
 * clears or resets parameters before use and closes the reader before returning. Placeholders are
 * positional "?" marks, so parameters must be added in the same order the "?" marks appear in the
 * SQL text. When CheckRight is on and Manager.User has HasSelfLimitation set, Get, Modify, Delete,
 * List and GetRecordCount add a test that P2616_1_37 equals that user's ID.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;

using System.Collections.Generic;
using System.Text.RegularExpressions;

using QuanoRen.ClassifiedsModule.Dal;

namespace QuanoRen.ClassifiedsModule.OleDb
{
    /// <summary>
    /// Ú©Ù„Ø§Ø³ÛŒ Ø¯Ø³ØªØ±Ø³ÛŒ Ø¨Ù‡ Ø§Ø·Ù„Ø§Ø¹Ø§Øª Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ
    /// </summary>
    public class Info : OleDbBase, IInfo, IDalBase
    {

        #region Guid-ConvertId
        
        /// <summary>
        /// ØªØ¨Ø¯ÛŒÙ„ Ø´Ù†Ø§Ø³Ù‡ Ø¹Ø¯Ø¯ÛŒ Ø¨Ù‡ Ø´Ù†Ø§Ø³Ù‡ Ù…Ù†Ø­ØµØ± Ø¨Ù‡ ÙØ±Ø¯
        /// </summary>
        /// <param name="guid">GuidParameter</param>
        /// <returns></returns>
        public int GetInnerIDFromGuid(Guid guid)
        {

            // Parameter
            Command.Parameters.Clear();
            // OleDb binds "?" placeholders by position, so the "@P2616_1_2" name is only a label,
            // and this single parameter fills the single "?" in the WHERE clause.
            Command.Parameters.Add("@P2616_1_2", MapType("P2616_1_2")).Value = guid;

            // Looks up the integer key column P2616_1_3 of the row whose GUID column P2616_1_2
            // equals the argument.
            Command.CommandText = "SELECT " + MapColumn("P2616_1_3") + " FROM " + MapTable("O2616_1") + " WHERE " + MapColumn("P2616_1_2") + "=?";


            // ExecuteScalar returns null when no row matches, which becomes 0 here. A found value
            // is unboxed with a direct cast, so the provider must return it as a boxed Int32.
            object innerID = Command.ExecuteScalar();
            if (innerID == null)
                return 0;
            else
                return (int)innerID;
        }

        /// <summary>
        /// ØªØ¨Ø¯ÛŒÙ„ Ø´Ù†Ø§Ø³Ù‡ Ø¹Ø¯Ø¯ÛŒ Ø¨Ù‡ Ø´Ù†Ø§Ø³Ù‡ Ù…Ù†Ø­ØµØ± Ø¨Ù‡ ÙØ±Ø¯
        /// </summary>
        /// <param name="id">idParameter</param>
        /// <returns></returns>
        public Guid GetGuidFromInnerID(Object id)
        {

            // Parameter
            Command.Parameters.Clear();			
            // The value is passed as object, so both an int and a string of digits can be bound,
            // with MapType choosing the declared OleDb type.
            Command.Parameters.Add("@P2616_1_3", MapType("P2616_1_3")).Value = id;

            // This is the reverse of GetInnerIDFromGuid: it selects P2616_1_2 where P2616_1_3
            // matches.
            Command.CommandText = "SELECT " + MapColumn("P2616_1_2") + " FROM " + MapTable("O2616_1") + " WHERE " + MapColumn("P2616_1_3") + "=?";

            // No matching row gives null and so Guid.Empty. A found value must come back as a
            // boxed Guid for the cast to succeed.
            object guid = Command.ExecuteScalar();
            if (guid == null)
                return Guid.Empty;
            else
                return (Guid)guid;
        }

        #endregion

        /// <summary>
        /// Ø¨Ø±Ú¯Ø±Ø¯Ø§Ù†Ø¯Ù† Ù…Ù‚Ø§Ø¯ÛŒØ± Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ
        /// </summary>
        /// <param name="id">Ø´Ù†Ø§Ø³Ù‡ Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ</param>
        /// <returns></returns>
        public Dictionary<string, object> Get(object id)
        {
			// The result is keyed by the unmapped logical names (P2616_1_2 and so on), not by the
			// database column names that MapColumn produces.
			Dictionary<string, object>  item = new Dictionary<string, object>();

            // TOP 1 keeps the result to one row even when the lookup column is not unique, such as
            // the string lookup on P2616_1_47. The column order built here is the order read back
            // by position below, so the two lists must be changed together.
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P2616_1_2"));
            sql.Append("," + MapColumn("P2616_1_3"));
            sql.Append("," + MapColumn("P2616_1_6"));
            // For P2616_1_7, 14, 19, 21, 28, 50 and 51, MapColumn also receives Lang, so the
            // column read for them can depend on the current language.
            sql.Append("," + MapColumn("P2616_1_7", Lang));
            sql.Append("," + MapColumn("P2616_1_10"));
            sql.Append("," + MapColumn("P2616_1_9"));
            sql.Append("," + MapColumn("P2616_1_12"));
            sql.Append("," + MapColumn("P2616_1_11"));
            sql.Append("," + MapColumn("P2616_1_13"));
            sql.Append("," + MapColumn("P2616_1_14", Lang));
            sql.Append("," + MapColumn("P2616_1_15"));
            sql.Append("," + MapColumn("P2616_1_16"));
            sql.Append("," + MapColumn("P2616_1_17"));
            sql.Append("," + MapColumn("P2616_1_18"));
            sql.Append("," + MapColumn("P2616_1_19", Lang));
            sql.Append("," + MapColumn("P2616_1_20"));
            sql.Append("," + MapColumn("P2616_1_21", Lang));
            sql.Append("," + MapColumn("P2616_1_22"));
            sql.Append("," + MapColumn("P2616_1_23"));
            sql.Append("," + MapColumn("P2616_1_24"));
            sql.Append("," + MapColumn("P2616_1_25"));
            sql.Append("," + MapColumn("P2616_1_26"));
            sql.Append("," + MapColumn("P2616_1_27"));
            sql.Append("," + MapColumn("P2616_1_28", Lang));
            sql.Append("," + MapColumn("P2616_1_30"));
            sql.Append("," + MapColumn("P2616_1_31"));
            sql.Append("," + MapColumn("P2616_1_32"));
            sql.Append("," + MapColumn("P2616_1_33"));
            sql.Append("," + MapColumn("P2616_1_34"));
            sql.Append("," + MapColumn("P2616_1_35"));
            sql.Append("," + MapColumn("P2616_1_36"));
            sql.Append("," + MapColumn("P2616_1_37"));
            sql.Append("," + MapColumn("P2616_1_38"));
            sql.Append("," + MapColumn("P2616_1_39"));
            sql.Append("," + MapColumn("P2616_1_40"));
            sql.Append("," + MapColumn("P2616_1_41"));
            sql.Append("," + MapColumn("P2616_1_42"));
            sql.Append("," + MapColumn("P2616_1_43"));
            sql.Append("," + MapColumn("P2616_1_44"));
            sql.Append("," + MapColumn("P2616_1_45"));
            sql.Append("," + MapColumn("P2616_1_46"));
            sql.Append("," + MapColumn("P2616_1_47"));
            sql.Append("," + MapColumn("P2616_1_48"));
            sql.Append("," + MapColumn("P2616_1_49"));
            sql.Append("," + MapColumn("P2616_1_50", Lang));
            sql.Append("," + MapColumn("P2616_1_51", Lang));
            sql.Append(" FROM " + MapTable("O2616_1"));

			// Becomes true only when the string lookup already found a row, so the GUID or integer
			// lookup below is skipped and the reader already opened is reused.
			bool found = false;

			// A string id is first treated as a value of P2616_1_47. Concatenating sql into a new
			// string leaves the builder without a WHERE clause, so it can still be extended at 160
			// or 166 if this lookup fails.
			if (id is String) // SEO
			{
				Command.CommandText = sql + " WHERE " + MapColumn("P2616_1_47") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2616_1_47", MapType("P2616_1_47")).Value = id;
				// When the current user has HasSelfLimitation, the row must also have P2616_1_37
				// equal to that user's ID, so the user cannot fetch other users' rows by this
				// path.
				if (CheckRight)
				{
					Dictionary<string, string> user = Manager.User;
					if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
					{
						Command.CommandText += " AND " + MapColumn("P2616_1_37") + "=?";
						// user["ID"] must hold GUID text; new Guid throws FormatException
						// otherwise.
						Command.Parameters.Add("@P2616_1_37", MapType("P2616_1_37")).Value = new Guid(user["ID"]);
					}
				}
				// The reader stays open when rows exist, because the shared read at 192 consumes
				// it.
				DataReader = Command.ExecuteReader();

				if (DataReader.HasRows)
					found = true;
				else
				{
					// The reader must be closed before the same Command runs the next query.
					DataReader.Close();
					// A string that fails the P2616_1_47 lookup is reinterpreted. GUID-shaped text
					// becomes a Guid and is searched on P2616_1_2. Text made only of digits stays
					// a string and is searched on P2616_1_3, so "42" finds the row with integer
					// key 42. Any other text returns null.
					if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
						id = new Guid(id.ToString());
					else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
						return null;
				}

			}

			// This branch runs for Guid and non-string ids, and for strings reinterpreted above.
			if (!found)
			{
				// A Guid is matched against the GUID column P2616_1_2. Anything else, such as an
				// int or a digit string, is matched against the integer key P2616_1_3.
				if (id is Guid)
				{
					sql.Append(" WHERE " + MapColumn("P2616_1_2") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2616_1_2", MapType("P2616_1_2")).Value = id;
				}
				else
				{
					sql.Append(" WHERE " + MapColumn("P2616_1_3") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2616_1_3", MapType("P2616_1_3")).Value = id;
				}

				// The self-limitation test is repeated here because the parameters were cleared at
				// 161 or 167, which removed any owner parameter added during the string attempt.
				if (CheckRight)
				{
					Dictionary<string, string> user = Manager.User;
					if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
					{
						sql.Append(" AND " + MapColumn("P2616_1_37") + "=?");
						Command.Parameters.Add("@P2616_1_37", MapType("P2616_1_37")).Value = new Guid(user["ID"]);
					}
				}

				// At most two "?" marks exist: the key, then the optional owner. They match the
				// parameters in the order they were added.
				Command.CommandText = sql.ToString();
				DataReader = Command.ExecuteReader();

				// No row, whether the id does not exist or the row belongs to another user, gives
				// null after closing the reader.
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
			}
			

			// Both paths reach this point with an open reader that has at least one row, and TOP 1
			// means at most one row.
			DataReader.Read();

			// i walks the columns in SELECT order. Columns 10 and 9, and 12 and 11, appear in that
			// swapped order in both the SELECT and this read, so the names and values stay paired.
			int i = 0;
            item["P2616_1_2"] = DataReader[i++];
            item["P2616_1_3"] = DataReader[i++];
            // DBNull in P2616_1_6, 13, 37 and 41 is returned as Guid.Empty, so callers see a Guid
            // rather than DBNull.
            item["P2616_1_6"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P2616_1_7"] = DataReader[i++];
            item["P2616_1_10"] = DataReader[i++];
            item["P2616_1_9"] = DataReader[i++];
            item["P2616_1_12"] = DataReader[i++];
            item["P2616_1_11"] = DataReader[i++];
            item["P2616_1_13"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P2616_1_14"] = DataReader[i++];
            item["P2616_1_15"] = DataReader[i++];
            item["P2616_1_16"] = DataReader[i++];
            item["P2616_1_17"] = DataReader[i++];
            item["P2616_1_18"] = DataReader[i++];
            item["P2616_1_19"] = DataReader[i++];
            item["P2616_1_20"] = DataReader[i++];
            item["P2616_1_21"] = DataReader[i++];
            item["P2616_1_22"] = DataReader[i++];
            item["P2616_1_23"] = DataReader[i++];
            item["P2616_1_24"] = DataReader[i++];
            item["P2616_1_25"] = DataReader[i++];
            item["P2616_1_26"] = DataReader[i++];
            item["P2616_1_27"] = DataReader[i++];
            item["P2616_1_28"] = DataReader[i++];
            item["P2616_1_30"] = DataReader[i++];
            item["P2616_1_31"] = DataReader[i++];
            item["P2616_1_32"] = DataReader[i++];
            item["P2616_1_33"] = DataReader[i++];
            item["P2616_1_34"] = DataReader[i++];
            item["P2616_1_35"] = DataReader[i++];
            item["P2616_1_36"] = DataReader[i++];
            item["P2616_1_37"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P2616_1_38"] = DataReader[i++];
            item["P2616_1_39"] = DataReader[i++];
            item["P2616_1_40"] = DataReader[i++];
            item["P2616_1_41"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P2616_1_42"] = DataReader[i++];
            item["P2616_1_43"] = DataReader[i++];
            item["P2616_1_44"] = DataReader[i++];
            item["P2616_1_45"] = DataReader[i++];
            item["P2616_1_46"] = DataReader[i++];
            // When P2616_1_47 is DBNull, column 1, the P2616_1_3 integer key, is returned in its
            // place. A row with no P2616_1_47 value therefore reports its integer key, which the
            // digit branch at 148 can resolve again.
            item["P2616_1_47"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
            i++;
            item["P2616_1_48"] = DataReader[i++];
            item["P2616_1_49"] = DataReader[i++];
            item["P2616_1_50"] = DataReader[i++];
            item["P2616_1_51"] = DataReader[i++];
            // Closing the shared reader lets the next method on this object run commands on the
            // same connection.
            DataReader.Close();


            return item;
        }

        /// <summary>
        /// Ø§ÙØ²ÙˆØ¯Ù† ÛŒÚ© Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ Ø¬Ø¯ÛŒØ¯ Ø¨Ù‡ Ù¾Ø§ÛŒÚ¯Ø§Ù‡ Ø¯Ø§Ø¯Ù‡
        /// </summary>
        /// <param name="item">Ù„ÛŒØ³Øª Ù…Ù‚Ø§Ø¯ÛŒØ± Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ</param>
		public void Add(Dictionary<string, object> item)
		{
			// Marks the new row as written in the current language, for example "|en|" for Lang
			// "en". List and GetRecordCount test this column with LIKE '%|Lang|%'. Dictionary.Add
			// throws if the caller already supplied P2616_1_52, and the caller's dictionary is
			// changed in place.
			item.Add("P2616_1_52", "|" + Lang + "|");
			object temp;

            // P2616_1_114 is a flag, not a value: true gives P2616_1_33 the next order number,
            // false gives 0. List and GetRecordCount treat P2616_1_33 > 0 as the flag being true.
            if (item.ContainsKey("P2616_1_114"))
            {
                if (Convert.ToBoolean(item["P2616_1_114"]))
                {
                    // The next number is the current maximum plus one, so a maximum of 7 gives 8.
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2616_1_33") + ") + 1 FROM " + MapTable("O2616_1");
                    temp = Command.ExecuteScalar();
                    // MAX over an empty table or all-NULL values yields NULL, which arrives as
                    // DBNull, so the first flagged row starts at 1.
                    if (temp == DBNull.Value)
                        item["P2616_1_33"] = 1;
                    else
                        item["P2616_1_33"] = temp;
                }
                else
                    item["P2616_1_33"] = 0;
                // The flag key is removed so that PrepareParameters does not turn it into a column
                // of the INSERT.
                item.Remove("P2616_1_114");
            }
            // This repeats the 114 handling for flag P2616_1_115 and order column P2616_1_34.
            if (item.ContainsKey("P2616_1_115"))
            {
                if (Convert.ToBoolean(item["P2616_1_115"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2616_1_34") + ") + 1 FROM " + MapTable("O2616_1");
                    temp = Command.ExecuteScalar();
                    if (temp == DBNull.Value)
                        item["P2616_1_34"] = 1;
                    else
                        item["P2616_1_34"] = temp;
                }
                else
                    item["P2616_1_34"] = 0;
                item.Remove("P2616_1_115");
            }
            // PrepareParameters, which is inherited, fills these two builders with the column list
            // and the matching placeholders from item, and adds one Command parameter for each.
            StringBuilder columns = new StringBuilder();
			StringBuilder values = new StringBuilder();

            // Clearing first ensures that only the parameters PrepareParameters adds are bound to
            // the INSERT placeholders.
            Command.Parameters.Clear();

            PrepareParameters(columns, values, item);

            // The INSERT has no self-limitation test, unlike Modify and Delete.
            Command.CommandText = "INSERT INTO " + MapTable("O2616_1") + "(" + columns + ") VALUES(" + values + ")";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Ø§ØµÙ„Ø§Ø­ Ù…Ù‚Ø§Ø¯ÛŒØ± ÛŒÚ© Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ
        /// </summary>
        /// <param name="id">Ø´Ù†Ø§Ø³Ù‡ Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ</param>
        /// <param name="changes">Ù…Ù‚Ø§Ø¯ÛŒØ± Ø¬Ø¯ÛŒØ¯</param>
		public void Modify(Int32 id, Dictionary<string, object> changes)
		{
			// The current language list is read first so that the UPDATE can add Lang to it if it
			// is missing.
			Command.Parameters.Clear();
            Command.Parameters.Add("@P2616_1_3", MapType("P2616_1_3")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2616_1_52") + " FROM " + MapTable("O2616_1") + " WHERE " + MapColumn("P2616_1_3") + "=?";
			// Convert.ToString gives an empty string for both null (no row) and DBNull, so the
			// Contains test below never receives null.
			string modified = Convert.ToString(Command.ExecuteScalar());

			// Appends the language to the stored list, so "|en|" edited under Lang "fa" becomes
			// "|en|fa|". Add throws if changes already contains P2616_1_52 and the language is
			// missing.
			if (!modified.Contains("|" + Lang + "|"))
				changes.Add("P2616_1_52", modified + Lang + "|");

            object temp;
            // Applies the same flag-to-order conversion as in Add, on the changes dictionary.
            if (changes.ContainsKey("P2616_1_114"))
            {
                if (Convert.ToBoolean(changes["P2616_1_114"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2616_1_33") + ") + 1 FROM " + MapTable("O2616_1");
                    temp = Command.ExecuteScalar();
                    if (temp == DBNull.Value)
                        changes["P2616_1_33"] = 1;
                    else
                        changes["P2616_1_33"] = temp;
                }
                else
                    changes["P2616_1_33"] = 0;
                changes.Remove("P2616_1_114");
            }
            if (changes.ContainsKey("P2616_1_115"))
            {
                if (Convert.ToBoolean(changes["P2616_1_115"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2616_1_34") + ") + 1 FROM " + MapTable("O2616_1");
                    temp = Command.ExecuteScalar();
                    if (temp == DBNull.Value)
                        changes["P2616_1_34"] = 1;
                    else
                        changes["P2616_1_34"] = temp;
                }
                else
                    changes["P2616_1_34"] = 0;
                changes.Remove("P2616_1_115");
            }
            // The SET list comes first and the WHERE clause after it. This fixes the parameter
            // order: the change values, then the key, then the owner.
            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O2616_1") + " SET ");

            Command.Parameters.Clear();

            // This overload of PrepareParameters appends assignments to sql and adds their
            // parameters. It must run before the key parameter is added so that the parameter
            // order matches the placeholder order.
            PrepareParameters(sql, changes);

            // The key parameter comes after all SET parameters because its "?" comes after them in
            // the SQL.
            Command.Parameters.Add("@P2616_1_3", MapType("P2616_1_3")).Value = id;
            sql.Append(" WHERE " + MapColumn("P2616_1_3") + "=?");		

            // With self-limitation, an id owned by another user matches no row, so the update
            // silently changes nothing.
            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    sql.Append(" AND " + MapColumn("P2616_1_37") + "=?");
                    Command.Parameters.Add("@P2616_1_37", MapType("P2616_1_37")).Value = new Guid(user["ID"]);
                }
            }

			Command.CommandText = sql.ToString();

			// No error is raised when zero rows match.
			Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Ø­Ø°Ù Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ
        /// </summary>
        /// <param name="id">Ø´Ù†Ø§Ø³Ù‡ Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ</param>
        public void Delete(int id)
        {
			// Delete uses the same parameter pattern as Modify: the key first, then the owner if
			// needed.
			Command.Parameters.Clear();
            Command.Parameters.Add("@P2616_1_3", MapType("P2616_1_3")).Value = id;

            // A StringBuilder is used so that the owner test can be appended below.
            StringBuilder sql = new StringBuilder("DELETE FROM " + MapTable("O2616_1") + " WHERE " + MapColumn("P2616_1_3") + "=?");

            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    sql.Append(" AND " + MapColumn("P2616_1_37") + "=?");
                    Command.Parameters.Add("@P2616_1_37", MapType("P2616_1_37")).Value = new Guid(user["ID"]);
                }
            }

            Command.CommandText = sql.ToString();
			// No error is raised if no row matches, for example a missing id or another user's
			// row.
			Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves row from, given by its integer key, to the P2616_1_33 position that row to
        /// currently holds, and shifts the rows between them by one. Unlike Get, Modify and Delete,
        /// it applies no self-limitation test.
        /// </summary>
        public void MoveRecommend(Int32 from, Int32 to)
		{
			// If from and to are the same row, nothing needs to move.
			if (from == to)
				return;
			
			// A single parameter is created once and only its value changes, so it still holds
			// from (set at 409) when the UPDATEs that place row from run.
			Command.Parameters.Clear();
            Command.Parameters.Add("@P2616_1_3", MapType("P2616_1_3"));
			Command.CommandText = "SELECT " + MapColumn("P2616_1_33") + " FROM " + MapTable("O2616_1") + " WHERE " + MapColumn("P2616_1_3") + "=?";
			Command.Parameters["@P2616_1_3"].Value = to;
			// Convert.ToInt32 gives 0 when the to row does not exist and ExecuteScalar returns
			// null.
			Int32 toRecommendOrder = Convert.ToInt32(Command.ExecuteScalar());
			Command.CommandText = "SELECT " + MapColumn("P2616_1_33") + " FROM " + MapTable("O2616_1") + " WHERE " + MapColumn("P2616_1_3") + "=?";
			Command.Parameters["@P2616_1_3"].Value = from;
			// This query must run second: the parameter keeps the from key, and the final UPDATE
			// in each branch relies on it.
			Int32 fromRecommendOrder = Convert.ToInt32(Command.ExecuteScalar());
			
			// Moving up: with from at order 5 and to at order 2, rows at 2, 3 and 4 become 3, 4
			// and 5, and row from takes 2. The range stops below fromRecommendOrder so that row
			// from itself is not shifted.
			if (fromRecommendOrder > toRecommendOrder)
			{
				// Order values are Int32, so they are written into the SQL as literals. The only
				// "?" in these statements is the row key in the second UPDATE.
				Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_33") + "=" + MapColumn("P2616_1_33") + "+1 WHERE " + MapColumn("P2616_1_33") + ">=" + toRecommendOrder + " AND " + MapColumn("P2616_1_33") + " < " + fromRecommendOrder;
				Command.ExecuteNonQuery();
				// The "?" here is bound to the from key, which is still in the parameter.
				Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_33") + "=" + toRecommendOrder +" WHERE " + MapColumn("P2616_1_3") + "=?";
				Command.ExecuteNonQuery();
			}
			else
				if (fromRecommendOrder == toRecommendOrder)
				{
					// Equal orders, for example both 3: every row above 3 moves up by one and row
					// from takes 4, so it lands directly after row to.
					Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_33") + "=" + MapColumn("P2616_1_33") + "+1 WHERE " + MapColumn("P2616_1_33") + ">" + toRecommendOrder;
					Command.ExecuteNonQuery();
					Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_33") + "=" + (toRecommendOrder + 1) + " WHERE " + MapColumn("P2616_1_3") + "=?";
					Command.ExecuteNonQuery();
				}
			else
			{
				// Moving down: with from at 2 and to at 5, rows at 3, 4 and 5 become 2, 3 and 4,
				// and row from takes 5. Row to is included in the shift, so it ends just before
				// row from.
				Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_33") + "=" + MapColumn("P2616_1_33") + "-1 WHERE " + MapColumn("P2616_1_33") + "<=" + toRecommendOrder + " AND " + MapColumn("P2616_1_33") + " > " + fromRecommendOrder;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_33") + "=" + toRecommendOrder +" WHERE " + MapColumn("P2616_1_3") + "=?";
				Command.ExecuteNonQuery();
			}
		}
        /// <summary>
        /// Same algorithm as MoveRecommend, applied to order column P2616_1_34. Keep the two
        /// methods in step when changing either one.
        /// </summary>
        public void MoveHold(Int32 from, Int32 to)
		{
			if (from == to)
				return;
			
			Command.Parameters.Clear();
            Command.Parameters.Add("@P2616_1_3", MapType("P2616_1_3"));
			Command.CommandText = "SELECT " + MapColumn("P2616_1_34") + " FROM " + MapTable("O2616_1") + " WHERE " + MapColumn("P2616_1_3") + "=?";
			Command.Parameters["@P2616_1_3"].Value = to;
			Int32 toHoldOrder = Convert.ToInt32(Command.ExecuteScalar());
			Command.CommandText = "SELECT " + MapColumn("P2616_1_34") + " FROM " + MapTable("O2616_1") + " WHERE " + MapColumn("P2616_1_3") + "=?";
			Command.Parameters["@P2616_1_3"].Value = from;
			Int32 fromHoldOrder = Convert.ToInt32(Command.ExecuteScalar());
			
			// The three cases mirror MoveRecommend: shift the range up, bump everything above a
			// tie, or shift the range down, then place row from.
			if (fromHoldOrder > toHoldOrder)
			{
				Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_34") + "=" + MapColumn("P2616_1_34") + "+1 WHERE " + MapColumn("P2616_1_34") + ">=" + toHoldOrder + " AND " + MapColumn("P2616_1_34") + " < " + fromHoldOrder;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_34") + "=" + toHoldOrder +" WHERE " + MapColumn("P2616_1_3") + "=?";
				Command.ExecuteNonQuery();
			}
			else
				if (fromHoldOrder == toHoldOrder)
				{
					// A tie puts row from at toHoldOrder + 1, after bumping every row above that
					// value.
					Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_34") + "=" + MapColumn("P2616_1_34") + "+1 WHERE " + MapColumn("P2616_1_34") + ">" + toHoldOrder;
					Command.ExecuteNonQuery();
					Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_34") + "=" + (toHoldOrder + 1) + " WHERE " + MapColumn("P2616_1_3") + "=?";
					Command.ExecuteNonQuery();
				}
			else
			{
				// Rows in (fromHoldOrder, toHoldOrder] move down by one before row from takes
				// toHoldOrder.
				Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_34") + "=" + MapColumn("P2616_1_34") + "-1 WHERE " + MapColumn("P2616_1_34") + "<=" + toHoldOrder + " AND " + MapColumn("P2616_1_34") + " > " + fromHoldOrder;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_34") + "=" + toHoldOrder +" WHERE " + MapColumn("P2616_1_3") + "=?";
				Command.ExecuteNonQuery();
			}
		}

        /// <summary>
        /// Ù„ÛŒØ³Øª Ù‡Ù…Ù‡ Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ Ù‡Ø§ 
        /// </summary>
        /// <returns></returns>
        public DataTable List(Int32 page, Int32 pageSize, string condition, string sort)
        {
            // The result table uses the same logical names as Get, with column types supplied by
            // MapCSType, so a DataRow and a Get dictionary share their keys.
            DataTable items = new DataTable();
            items.Columns.Add("P2616_1_2", MapCSType("P2616_1_2"));
            items.Columns.Add("P2616_1_3", MapCSType("P2616_1_3"));
            items.Columns.Add("P2616_1_6", MapCSType("P2616_1_6"));
            items.Columns.Add("P2616_1_7", MapCSType("P2616_1_7"));
            items.Columns.Add("P2616_1_10", MapCSType("P2616_1_10"));
            items.Columns.Add("P2616_1_9", MapCSType("P2616_1_9"));
            items.Columns.Add("P2616_1_12", MapCSType("P2616_1_12"));
            items.Columns.Add("P2616_1_11", MapCSType("P2616_1_11"));
            items.Columns.Add("P2616_1_13", MapCSType("P2616_1_13"));
            items.Columns.Add("P2616_1_14", MapCSType("P2616_1_14"));
            items.Columns.Add("P2616_1_15", MapCSType("P2616_1_15"));
            items.Columns.Add("P2616_1_16", MapCSType("P2616_1_16"));
            items.Columns.Add("P2616_1_17", MapCSType("P2616_1_17"));
            items.Columns.Add("P2616_1_18", MapCSType("P2616_1_18"));
            items.Columns.Add("P2616_1_19", MapCSType("P2616_1_19"));
            items.Columns.Add("P2616_1_20", MapCSType("P2616_1_20"));
            items.Columns.Add("P2616_1_21", MapCSType("P2616_1_21"));
            items.Columns.Add("P2616_1_22", MapCSType("P2616_1_22"));
            items.Columns.Add("P2616_1_23", MapCSType("P2616_1_23"));
            items.Columns.Add("P2616_1_24", MapCSType("P2616_1_24"));
            items.Columns.Add("P2616_1_25", MapCSType("P2616_1_25"));
            items.Columns.Add("P2616_1_26", MapCSType("P2616_1_26"));
            items.Columns.Add("P2616_1_27", MapCSType("P2616_1_27"));
            items.Columns.Add("P2616_1_28", MapCSType("P2616_1_28"));
            items.Columns.Add("P2616_1_30", MapCSType("P2616_1_30"));
            items.Columns.Add("P2616_1_31", MapCSType("P2616_1_31"));
            items.Columns.Add("P2616_1_32", MapCSType("P2616_1_32"));
            items.Columns.Add("P2616_1_33", MapCSType("P2616_1_33"));
            items.Columns.Add("P2616_1_34", MapCSType("P2616_1_34"));
            items.Columns.Add("P2616_1_35", MapCSType("P2616_1_35"));
            items.Columns.Add("P2616_1_36", MapCSType("P2616_1_36"));
            items.Columns.Add("P2616_1_37", MapCSType("P2616_1_37"));
            items.Columns.Add("P2616_1_38", MapCSType("P2616_1_38"));
            items.Columns.Add("P2616_1_39", MapCSType("P2616_1_39"));
            items.Columns.Add("P2616_1_40", MapCSType("P2616_1_40"));
            items.Columns.Add("P2616_1_41", MapCSType("P2616_1_41"));
            items.Columns.Add("P2616_1_42", MapCSType("P2616_1_42"));
            items.Columns.Add("P2616_1_43", MapCSType("P2616_1_43"));
            items.Columns.Add("P2616_1_44", MapCSType("P2616_1_44"));
            items.Columns.Add("P2616_1_45", MapCSType("P2616_1_45"));
            items.Columns.Add("P2616_1_46", MapCSType("P2616_1_46"));
            items.Columns.Add("P2616_1_47", MapCSType("P2616_1_47"));
            items.Columns.Add("P2616_1_48", MapCSType("P2616_1_48"));
            items.Columns.Add("P2616_1_49", MapCSType("P2616_1_49"));
            items.Columns.Add("P2616_1_50", MapCSType("P2616_1_50"));
            items.Columns.Add("P2616_1_51", MapCSType("P2616_1_51"));


            // Parameters are cleared before the lookups at 572 and 594, so those lookups run with
            // an empty parameter list. The owner parameter is only added afterwards, at 613.
            Command.Parameters.Clear();

            // join collects one "(" for each table joined and join2 collects the matching "INNER
            // JOIN ... )" text. With both joins, the FROM clause becomes "FROM ((table AS a INNER
            // JOIN ... AS r ON ...) INNER JOIN ... AS ac ON ...)".
            string join = string.Empty, join2 = string.Empty;
            StringBuilder where = new StringBuilder();
            
            // A caller's condition is wrapped in parentheses and ANDed with the language filter,
            // and the whole text passes through the rewrites below. With no condition, only the
            // language filter is written, already mapped and qualified with "a.".
            if (!string.IsNullOrEmpty(condition))
            {
				where.Append(" WHERE P2616_1_52 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");

                // Finds the first "P2616_1_114 = value", where value is true, false, 0 or 1 in any
                // case, preceded by the start, whitespace or "(", and followed by whitespace, ")"
                // or the end. It is replaced in place with a test on P2616_1_33, so
                // "(P2616_1_114=1)" becomes "(P2616_1_33>0)". This runs before ParseCondition, so
                // the new name is processed like any other.
                Match match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2616_1_114\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);
                    // IgnoreCase lets "TRUE" match, and ToLower lets it compare equal to "true".
                    // Any other matched value, false or 0, becomes "=0", the value Add and Modify
                    // store for an unflagged row.
                    if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
                        where.Insert(match.Index, "P2616_1_33>0");
                    else
                        where.Insert(match.Index, "P2616_1_33=0");
                }

                // Does the same for flag P2616_1_115, rewriting it into a test on P2616_1_34.
                match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2616_1_115\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);
                    if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
                        where.Insert(match.Index, "P2616_1_34>0");
                    else
                        where.Insert(match.Index, "P2616_1_34=0");
                }

				// ParseCondition runs on the text with the flags rewritten but before the
				// P2616_1_111 and P2616_1_112 rewrites. The r. and ac. text inserted below is
				// therefore added after it and not processed by it.
				ParseCondition(where, "a");

                // Matches "P2616_1_111 = x", where x is either digits or a GUID that may be
                // wrapped in braces, quotes or both. A match is replaced with a test against the
                // table joined as r.
                match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2616_1_111\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);
                    object RelatedProduct = null;
                    // Digits are used as the value directly. A GUID is first resolved to that
                    // row's P2616_2_54 value.
                    if (match.Groups["InnerID"].Success)
                        RelatedProduct = match.Groups["InnerID"].Value;
                    else
                    {
                        // A GUID with no leading brace or quote is wrapped in braces before being
                        // spliced into the lookup, so bare "xxxxxxxx-..." is written as
                        // "{xxxxxxxx-...}".
                        string guid = match.Groups["Guid"].Value;
                        if (!guid.StartsWith("{") && !guid.StartsWith("'"))
                            guid = "{" + guid + "}";
                        // The lookup runs on the shared Command while it still has no parameters.
                        Command.CommandText = "SELECT " + MapColumn("P2616_2_54") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_53") + "=" + guid;
                        RelatedProduct = Command.ExecuteScalar();
                    }
                    join += "(";
                    // Each row is joined to its r row through a.P2616_1_6. The inserted test
                    // accepts the value itself or the value as a dot-separated segment of
                    // P2616_2_63 that is not the first segment: for 12, "3.12" and "3.12.40" match
                    // but "312" does not.
                    join2 = join2 + " INNER JOIN " + MapTable("O2616_2") + " AS r ON r." + MapColumn("P2616_2_53") + "=a." + MapColumn("P2616_1_6") + ")";
                    where.Insert(match.Index, "(r." + MapColumn("P2616_2_54") + "=" + RelatedProduct + " OR r." + MapColumn("P2616_2_63") + " LIKE '%." + RelatedProduct + "' OR r." + MapColumn("P2616_2_63") + " LIKE '%." + RelatedProduct + ".%')");
                }



                // Does the same for P2616_1_112, joining the table aliased ac on a.P2616_1_13 and
                // testing P2616_3_66 and P2616_3_88.
                match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2616_1_112\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);
                    object RelatedProduct = null;
                    if (match.Groups["InnerID"].Success)
                        RelatedProduct = match.Groups["InnerID"].Value;
                    else
                    {
                        string guid = match.Groups["Guid"].Value;
                        if (!guid.StartsWith("{") && !guid.StartsWith("'"))
                            guid = "{" + guid + "}";
                        // A GUID value is resolved to the ac table's P2616_3_66 before it is
                        // spliced into the condition.
                        Command.CommandText = "SELECT " + MapColumn("P2616_3_66") + " FROM " + MapTable("O2616_3") + " WHERE " + MapColumn("P2616_3_65") + "=" + guid;
                        RelatedProduct = Command.ExecuteScalar();
                    }
                    join += "(";
                    // Appending to join2 after any r join keeps the nested parentheses balanced
                    // with the "(" characters collected in join.
                    join2 = join2 + " INNER JOIN " + MapTable("O2616_3") + " AS ac ON ac." + MapColumn("P2616_3_65") + "=a." + MapColumn("P2616_1_13") + ")";
                    where.Insert(match.Index, "(ac." + MapColumn("P2616_3_66") + "=" + RelatedProduct + " OR ac." + MapColumn("P2616_3_88") + " LIKE '%." + RelatedProduct + "' OR ac." + MapColumn("P2616_3_88") + " LIKE '%." + RelatedProduct + ".%')");
                }
            }
            else
                where.Append(" WHERE a." + MapColumn("P2616_1_52") + " LIKE '%|" + Lang + "|%'");

            // The owner test uses the only "?" the method itself adds, and its parameter is added
            // after all lookups have run.
            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    if (where.Length > 0)
                        where.Append(" AND ");
                    where.Append("a." + MapColumn("P2616_1_37") + "=?");
                    // user["ID"] must be GUID text, or new Guid throws.
                    Command.Parameters.Add("@P2616_1_37", MapType("P2616_1_37")).Value = new Guid(user["ID"]);
                }
            }

            // With no sort given, rows come newest integer key first, that is P2616_1_3
            // descending.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "a");
            else
                sort = " ORDER BY a." + MapColumn("P2616_1_3") + " DESC";

			// The column list below must match the positional reads at 700 to 750.
			StringBuilder sql = new StringBuilder("SELECT");

            // Paging fetches only up to the end of the requested page and skips earlier rows while
            // reading: page 3 with pageSize 10 gives TOP 30, skips 20 rows and keeps 10.
            if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + page * pageSize);
				

			// Every column is qualified with alias a, so the same names in joined tables cannot
			// make them ambiguous.
			sql.Append(" a." + MapColumn("P2616_1_2"));
                    sql.Append(",a." + MapColumn("P2616_1_3"));
                    sql.Append(",a." + MapColumn("P2616_1_6"));
                    sql.Append(",a." + MapColumn("P2616_1_7", Lang));
                    sql.Append(",a." + MapColumn("P2616_1_10"));
                    sql.Append(",a." + MapColumn("P2616_1_9"));
                    sql.Append(",a." + MapColumn("P2616_1_12"));
                    sql.Append(",a." + MapColumn("P2616_1_11"));
                    sql.Append(",a." + MapColumn("P2616_1_13"));
                    sql.Append(",a." + MapColumn("P2616_1_14", Lang));
                    sql.Append(",a." + MapColumn("P2616_1_15"));
                    sql.Append(",a." + MapColumn("P2616_1_16"));
                    sql.Append(",a." + MapColumn("P2616_1_17"));
                    sql.Append(",a." + MapColumn("P2616_1_18"));
                    sql.Append(",a." + MapColumn("P2616_1_19", Lang));
                    sql.Append(",a." + MapColumn("P2616_1_20"));
                    sql.Append(",a." + MapColumn("P2616_1_21", Lang));
                    sql.Append(",a." + MapColumn("P2616_1_22"));
                    sql.Append(",a." + MapColumn("P2616_1_23"));
                    sql.Append(",a." + MapColumn("P2616_1_24"));
                    sql.Append(",a." + MapColumn("P2616_1_25"));
                    sql.Append(",a." + MapColumn("P2616_1_26"));
                    sql.Append(",a." + MapColumn("P2616_1_27"));
                    sql.Append(",a." + MapColumn("P2616_1_28", Lang));
                    sql.Append(",a." + MapColumn("P2616_1_30"));
                    sql.Append(",a." + MapColumn("P2616_1_31"));
                    sql.Append(",a." + MapColumn("P2616_1_32"));
                    sql.Append(",a." + MapColumn("P2616_1_33"));
                    sql.Append(",a." + MapColumn("P2616_1_34"));
                    sql.Append(",a." + MapColumn("P2616_1_35"));
                    sql.Append(",a." + MapColumn("P2616_1_36"));
                    sql.Append(",a." + MapColumn("P2616_1_37"));
                    sql.Append(",a." + MapColumn("P2616_1_38"));
                    sql.Append(",a." + MapColumn("P2616_1_39"));
                    sql.Append(",a." + MapColumn("P2616_1_40"));
                    sql.Append(",a." + MapColumn("P2616_1_41"));
                    sql.Append(",a." + MapColumn("P2616_1_42"));
                    sql.Append(",a." + MapColumn("P2616_1_43"));
                    sql.Append(",a." + MapColumn("P2616_1_44"));
                    sql.Append(",a." + MapColumn("P2616_1_45"));
                    sql.Append(",a." + MapColumn("P2616_1_46"));
                    sql.Append(",a." + MapColumn("P2616_1_47"));
                    sql.Append(",a." + MapColumn("P2616_1_48"));
                    sql.Append(",a." + MapColumn("P2616_1_49"));
                    sql.Append(",a." + MapColumn("P2616_1_50", Lang));
                    sql.Append(",a." + MapColumn("P2616_1_51", Lang));
            // join holds the opening parentheses that must come before the base table, for example
            // "((".
            sql.Append(" FROM " + join + MapTable("O2616_1") + " AS a");
			// join2 closes each parenthesis after its INNER JOIN, then the WHERE clause and ORDER
			// BY follow.
			sql.Append(join2 + where + sort);

            Command.CommandText = sql.ToString();

            // start is the number of rows to skip, (page - 1) * pageSize. cursor counts skipped
            // rows and counter counts kept rows.
            int cursor = 0, counter = 0, start = (page - 1) * pageSize;
            // The reader stays open for the whole loop and is closed at 756.
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // ØµÙØ­Ø§ØªÛŒ Ú©Ù‡ Ø±Ú©ÙˆØ±Ø¯ Ø¢Ù†Ù‡Ø§ Ù…ÙˆØ±Ø¯ Ù†Ø¸Ø± Ù†ÛŒØ³Øª
                if (pageSize != -1)
                {
                    // A pageSize of -1 turns off skipping and the row limit, so every row returned
                    // by the query is kept.
                    if (cursor < start)
                    {
                        cursor++;
                        continue;
                    }

                    // Ø¨Ø±Ø±Ø³ÛŒ ØªØ¹Ø¯Ø§Ø¯ Ø±Ú©ÙˆØ±Ø¯Ù‡Ø§ÛŒ Ø¨Ø±Ú¯Ø´ØªÛŒ
                    if (counter == pageSize)
                        break;
                }

                // Each row is filled by position in the same way as Get, with the same DBNull
                // substitutions.
                DataRow item = items.NewRow();

				// i must follow the SELECT order, including the swapped 10/9 and 12/11 pairs.
				int i = 0;
            item["P2616_1_2"] = DataReader[i++];
            item["P2616_1_3"] = DataReader[i++];
            // DBNull in the Guid columns 6, 13, 37 and 41 is stored as Guid.Empty.
            item["P2616_1_6"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P2616_1_7"] = DataReader[i++];
            item["P2616_1_10"] = DataReader[i++];
            item["P2616_1_9"] = DataReader[i++];
            item["P2616_1_12"] = DataReader[i++];
            item["P2616_1_11"] = DataReader[i++];
            item["P2616_1_13"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P2616_1_14"] = DataReader[i++];
            item["P2616_1_15"] = DataReader[i++];
            item["P2616_1_16"] = DataReader[i++];
            item["P2616_1_17"] = DataReader[i++];
            item["P2616_1_18"] = DataReader[i++];
            item["P2616_1_19"] = DataReader[i++];
            item["P2616_1_20"] = DataReader[i++];
            item["P2616_1_21"] = DataReader[i++];
            item["P2616_1_22"] = DataReader[i++];
            item["P2616_1_23"] = DataReader[i++];
            item["P2616_1_24"] = DataReader[i++];
            item["P2616_1_25"] = DataReader[i++];
            item["P2616_1_26"] = DataReader[i++];
            item["P2616_1_27"] = DataReader[i++];
            item["P2616_1_28"] = DataReader[i++];
            item["P2616_1_30"] = DataReader[i++];
            item["P2616_1_31"] = DataReader[i++];
            item["P2616_1_32"] = DataReader[i++];
            item["P2616_1_33"] = DataReader[i++];
            item["P2616_1_34"] = DataReader[i++];
            item["P2616_1_35"] = DataReader[i++];
            item["P2616_1_36"] = DataReader[i++];
            item["P2616_1_37"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P2616_1_38"] = DataReader[i++];
            item["P2616_1_39"] = DataReader[i++];
            item["P2616_1_40"] = DataReader[i++];
            item["P2616_1_41"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P2616_1_42"] = DataReader[i++];
            item["P2616_1_43"] = DataReader[i++];
            item["P2616_1_44"] = DataReader[i++];
            item["P2616_1_45"] = DataReader[i++];
            item["P2616_1_46"] = DataReader[i++];
            // A missing P2616_1_47 falls back to column 1, the integer key, as in Get.
            item["P2616_1_47"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
            i++;
            item["P2616_1_48"] = DataReader[i++];
            item["P2616_1_49"] = DataReader[i++];
            item["P2616_1_50"] = DataReader[i++];
            item["P2616_1_51"] = DataReader[i++];

                // counter rises only for kept rows, and the check at 693 uses it to stop after
                // pageSize rows.
                items.Rows.Add(item);
                counter++;
            }

            // The shared reader is closed before the table is returned.
            DataReader.Close();

            return items;

        }

        /// <summary>
        /// ØªØ¹Ø¯Ø§Ø¯ Ø±Ú©ÙˆØ±Ø¯Ù‡Ø§ÛŒ Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ 
        /// </summary>
        /// <param name="condition">Ø´Ø±Ø§ÛŒØ· Ø¬Ø³ØªØ¬Ùˆ</param>
        /// <returns></returns>
        public int GetRecordCount(string condition)
        {
			// The WHERE clause is built with the same steps as List, so the count matches the rows
			// List pages through. Change both methods together.
			Command.Parameters.Clear();
			
			// Uses the same nested join scheme as List: "(" characters in join, "INNER JOIN ... )"
			// text in join2.
			string join = string.Empty, join2 = string.Empty;
            StringBuilder where = new StringBuilder();
            
            // Without a condition, only the language filter and possibly the owner test apply.
            if (!string.IsNullOrEmpty(condition))
            {
				where.Append(" WHERE P2616_1_52 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");

                Match match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2616_1_114\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);
                    if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
                        where.Insert(match.Index, "P2616_1_33>0");
                    else
                        where.Insert(match.Index, "P2616_1_33=0");
                }

                match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2616_1_115\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);
                    if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
                        where.Insert(match.Index, "P2616_1_34>0");
                    else
                        where.Insert(match.Index, "P2616_1_34=0");
                }

				// ParseCondition runs at the same point as in List, after the flag rewrites and
				// before the join rewrites.
				ParseCondition(where, "a");

                // P2616_1_111 becomes a test on the joined r table, as in List.
                match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2616_1_111\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);
                    object RelatedProduct = null;
                    if (match.Groups["InnerID"].Success)
                        RelatedProduct = match.Groups["InnerID"].Value;
                    else
                    {
                        string guid = match.Groups["Guid"].Value;
                        if (!guid.StartsWith("{") && !guid.StartsWith("'"))
                            guid = "{" + guid + "}";
                        Command.CommandText = "SELECT " + MapColumn("P2616_2_54") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_53") + "=" + guid;
                        RelatedProduct = Command.ExecuteScalar();
                    }
                    join += "(";
                    join2 = join2 + " INNER JOIN " + MapTable("O2616_2") + " AS r ON r." + MapColumn("P2616_2_53") + "=a." + MapColumn("P2616_1_6") + ")";
                    where.Insert(match.Index, "(r." + MapColumn("P2616_2_54") + "=" + RelatedProduct + " OR r." + MapColumn("P2616_2_63") + " LIKE '%." + RelatedProduct + "' OR r." + MapColumn("P2616_2_63") + " LIKE '%." + RelatedProduct + ".%')");
                }



                // P2616_1_112 becomes a test on the joined ac table, as in List.
                match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2616_1_112\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    where.Remove(match.Index, match.Length);
                    object RelatedProduct = null;
                    if (match.Groups["InnerID"].Success)
                        RelatedProduct = match.Groups["InnerID"].Value;
                    else
                    {
                        string guid = match.Groups["Guid"].Value;
                        if (!guid.StartsWith("{") && !guid.StartsWith("'"))
                            guid = "{" + guid + "}";
                        Command.CommandText = "SELECT " + MapColumn("P2616_3_66") + " FROM " + MapTable("O2616_3") + " WHERE " + MapColumn("P2616_3_65") + "=" + guid;
                        RelatedProduct = Command.ExecuteScalar();
                    }
                    join += "(";
                    join2 = join2 + " INNER JOIN " + MapTable("O2616_3") + " AS ac ON ac." + MapColumn("P2616_3_65") + "=a." + MapColumn("P2616_1_13") + ")";
                    where.Insert(match.Index, "(ac." + MapColumn("P2616_3_66") + "=" + RelatedProduct + " OR ac." + MapColumn("P2616_3_88") + " LIKE '%." + RelatedProduct + "' OR ac." + MapColumn("P2616_3_88") + " LIKE '%." + RelatedProduct + ".%')");
                }
            }
            else
                where.Append(" WHERE a." + MapColumn("P2616_1_52") + " LIKE '%|" + Lang + "|%'");

            // The owner test is added after the lookups, so the only bound parameter is the owner
            // GUID.
            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    if (where.Length > 0)
                        where.Append(" AND ");
                    where.Append("a." + MapColumn("P2616_1_37") + "=?");
                    Command.Parameters.Add("@P2616_1_37", MapType("P2616_1_37")).Value = new Guid(user["ID"]);
                }
            }
			// The FROM clause is assembled exactly as in List, so the joins limit the count in the
			// same way.
			Command.CommandText = "SELECT COUNT(*) FROM " + join + MapTable("O2616_1") + " AS a" + join2 + where;
            	
			// COUNT(*) always returns one row, so the conversion receives a number.
			return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Ø§ÙØ²Ø§ÛŒØ´ ÛŒÚ© ÙˆØ§Ø­Ø¯ ØªØ¹Ø¯Ø§Ø¯ Ø¨Ø§Ø²Ø¯ÛŒØ¯ Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ
        /// </summary>
        /// <param name="id">Ø´Ù†Ø§Ø³Ù‡ Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ</param>
        public void IncrementHitCount(int id)
        {
            // The hit count is not restricted to the owner, unlike Modify and Delete.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2616_1_3", MapType("P2616_1_3")).Value = id;
            // The increment is done in a single UPDATE statement, so the count is never read into
            // the program and written back.
            Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_32") + "=" + MapColumn("P2616_1_32") + "+1 WHERE " + MapColumn("P2616_1_3") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Ø¨Ø±Ú¯Ø±Ø¯Ø§Ù†Ø¯Ù† ØªØ¹Ø¯Ø§Ø¯ Ø¨Ø§Ø²Ø¯ÛŒØ¯ Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ
        /// </summary>
        /// <param name="id">Ø´Ù†Ø§Ø³Ù‡ Ø¯Ø³ØªÙ‡ Ø¨Ù†Ø¯ÛŒ</param>
        /// <returns></returns>
        public int GetHitCount(int id)
        {
            // There is no owner test here either.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2616_1_3", MapType("P2616_1_3")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2616_1_32") + " FROM " + MapTable("O2616_1") + " WHERE " + MapColumn("P2616_1_3") + "=?";
            // A missing row gives null from ExecuteScalar, which Convert.ToInt32 turns into 0.
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Bulk edit chosen by property. RegionID and CategoryID move every row from one related
        /// record (from) to another (to) and copy that record's fields. Title, Thumbnail, Picture
        /// and Content replace text in every row that contains from. Any other property does
        /// nothing.
        /// </summary>
        public void Replace(string property, string from, string to)
		{
			// The case labels are matched exactly, including letter case.
			switch (property)
			{
				// Copies five fields of the O2616_2 row identified by to into every row whose
				// P2616_1_6 equals from.
				case "RegionID":					
					Command.Parameters.Clear();
					// This parameter is not cleared before the UPDATE, so it stays first in the
					// collection and fills the first "?" at 909, setting P2616_1_6 to the to GUID.
					Command.Parameters.Add("@P2616_2_53", MapType("P2616_2_53")).Value = new Guid(to);
					Command.CommandText = "SELECT " + MapColumn("P2616_2_55", Lang) + "," + MapColumn("P2616_2_57") + "," + MapColumn("P2616_2_58") + "," + MapColumn("P2616_2_59") + "," + MapColumn("P2616_2_60") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_53") + "=?";			
					DataReader = Command.ExecuteReader();
					// The to row must exist: if Read finds no row, reading column 0 throws.
					DataReader.Read();
					object P2616_1_7 = DataReader[0];
                    object P2616_1_10 = DataReader[1];
                    object P2616_1_9 = DataReader[2];
                    object P2616_1_12 = DataReader[3];
                    object P2616_1_11 = DataReader[4];
					DataReader.Close();
					// The five copied values are added in the same order as their "?" marks in the
					// SET list at 909.
					Command.Parameters.Add("@P2616_1_7", MapType("P2616_1_7")).Value = P2616_1_7;
                    Command.Parameters.Add("@P2616_1_10", MapType("P2616_1_10")).Value = P2616_1_10;
                    Command.Parameters.Add("@P2616_1_9", MapType("P2616_1_9")).Value = P2616_1_9;
                    Command.Parameters.Add("@P2616_1_12", MapType("P2616_1_12")).Value = P2616_1_12;
                    Command.Parameters.Add("@P2616_1_11", MapType("P2616_1_11")).Value = P2616_1_11;
					// The from GUID is added last, to fill the WHERE "?".
					Command.Parameters.Add("@P2616_1_6", MapType("P2616_1_6")).Value = new Guid(from);
					// The binding order is P2616_1_6 = to, then the five copied fields, then WHERE
					// P2616_1_6 = from.
					Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_6") + "=?," + MapColumn("P2616_1_7", Lang) + "=?," + MapColumn("P2616_1_10") + "=?," + MapColumn("P2616_1_9") + "=?," + MapColumn("P2616_1_12") + "=?," + MapColumn("P2616_1_11") + "=? WHERE " + MapColumn("P2616_1_6") + "=?";
					Command.ExecuteNonQuery();
					break;				
				
				// Same pattern as RegionID, using O2616_3 and P2616_1_13. The P2616_3_65 parameter
				// stays first and becomes the new P2616_1_13.
				case "CategoryID":					
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2616_3_65", MapType("P2616_3_65")).Value = new Guid(to);
					Command.CommandText = "SELECT " + MapColumn("P2616_3_74", Lang) + "," + MapColumn("P2616_3_80") + "," + MapColumn("P2616_3_81") + "," + MapColumn("P2616_3_82") + "," + MapColumn("P2616_3_83") + " FROM " + MapTable("O2616_3") + " WHERE " + MapColumn("P2616_3_65") + "=?";			
					DataReader = Command.ExecuteReader();
					DataReader.Read();
					object P2616_1_14 = DataReader[0];
                    object P2616_1_15 = DataReader[1];
                    object P2616_1_16 = DataReader[2];
                    object P2616_1_17 = DataReader[3];
                    object P2616_1_18 = DataReader[4];
					DataReader.Close();
					Command.Parameters.Add("@P2616_1_14", MapType("P2616_1_14")).Value = P2616_1_14;
                    Command.Parameters.Add("@P2616_1_15", MapType("P2616_1_15")).Value = P2616_1_15;
                    Command.Parameters.Add("@P2616_1_16", MapType("P2616_1_16")).Value = P2616_1_16;
                    Command.Parameters.Add("@P2616_1_17", MapType("P2616_1_17")).Value = P2616_1_17;
                    Command.Parameters.Add("@P2616_1_18", MapType("P2616_1_18")).Value = P2616_1_18;
					Command.Parameters.Add("@P2616_1_13", MapType("P2616_1_13")).Value = new Guid(from);
					Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_13") + "=?," + MapColumn("P2616_1_14", Lang) + "=?," + MapColumn("P2616_1_15") + "=?," + MapColumn("P2616_1_16") + "=?," + MapColumn("P2616_1_17") + "=?," + MapColumn("P2616_1_18") + "=? WHERE " + MapColumn("P2616_1_13") + "=?";
					Command.ExecuteNonQuery();
					break;				
				// Every row whose P2616_1_19 contains from is rewritten with all occurrences
				// replaced, so with from "old" and to "new", "old old x" becomes "new new x".
				case "Title":					
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2616_1_19", MapType("P2616_1_19")).Value = from;
					// A data adapter loads all matching rows into memory before any update, so no
					// reader is left open on the Command the updates reuse.
					OleDbDataAdapter Adapter = new OleDbDataAdapter();
                    Adapter.SelectCommand = Command;
                    DataTable P2616_1_19List = new DataTable();
					// The pattern is built in SQL as '%' + ? + '%', so the parameter from is
					// matched anywhere inside the text.
					Command.CommandText = "SELECT " + MapColumn("P2616_1_19", Lang) + "," + MapColumn("P2616_1_3") + " FROM " + MapTable("O2616_1") + " WHERE " + MapColumn("P2616_1_19", Lang) + " LIKE '%' + ? + '%'";					
					// string.Replace at 947 throws ArgumentException when from is empty.
					Adapter.Fill(P2616_1_19List);
					
					
					// Parameter 0, left over from the search, is reused for the new text and
					// parameter 1 for the key, matching the two "?" marks of the UPDATE.
					Command.Parameters.Add("@P2616_1_3", MapType("P2616_1_3"));
					foreach (DataRow P2616_1_19Row in P2616_1_19List.Rows)
					{
						// String.Replace compares ordinally, so letter case must match exactly for
						// a row's text to change.
						Command.Parameters[0].Value = P2616_1_19Row[0].ToString().Replace(from, to);
						Command.Parameters[1].Value = P2616_1_19Row[1];
						Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_19", Lang) + "=? WHERE " + MapColumn("P2616_1_3") + "=?";
						Command.ExecuteNonQuery();
					}
					break;				
				// Same search-and-replace as Title, on P2616_1_26, which is mapped without Lang.
				case "Thumbnail":					
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2616_1_26", MapType("P2616_1_26")).Value = from;
					Adapter = new OleDbDataAdapter();
                    Adapter.SelectCommand = Command;
                    DataTable P2616_1_26List = new DataTable();
					Command.CommandText = "SELECT " + MapColumn("P2616_1_26") + "," + MapColumn("P2616_1_3") + " FROM " + MapTable("O2616_1") + " WHERE " + MapColumn("P2616_1_26") + " LIKE '%' + ? + '%'";					
					Adapter.Fill(P2616_1_26List);
					
					
					Command.Parameters.Add("@P2616_1_3", MapType("P2616_1_3"));
					foreach (DataRow P2616_1_26Row in P2616_1_26List.Rows)
					{
						Command.Parameters[0].Value = P2616_1_26Row[0].ToString().Replace(from, to);
						Command.Parameters[1].Value = P2616_1_26Row[1];
						Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_26") + "=? WHERE " + MapColumn("P2616_1_3") + "=?";
						Command.ExecuteNonQuery();
					}
					break;				
				// Same search-and-replace on P2616_1_27.
				case "Picture":					
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2616_1_27", MapType("P2616_1_27")).Value = from;
					Adapter = new OleDbDataAdapter();
                    Adapter.SelectCommand = Command;
                    DataTable P2616_1_27List = new DataTable();
					Command.CommandText = "SELECT " + MapColumn("P2616_1_27") + "," + MapColumn("P2616_1_3") + " FROM " + MapTable("O2616_1") + " WHERE " + MapColumn("P2616_1_27") + " LIKE '%' + ? + '%'";					
					Adapter.Fill(P2616_1_27List);
					
					
					Command.Parameters.Add("@P2616_1_3", MapType("P2616_1_3"));
					foreach (DataRow P2616_1_27Row in P2616_1_27List.Rows)
					{
						Command.Parameters[0].Value = P2616_1_27Row[0].ToString().Replace(from, to);
						Command.Parameters[1].Value = P2616_1_27Row[1];
						Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_27") + "=? WHERE " + MapColumn("P2616_1_3") + "=?";
						Command.ExecuteNonQuery();
					}
					break;				
				// Same search-and-replace on the language-specific P2616_1_28.
				case "Content":					
					Command.Parameters.Clear();
					// This parameter is typed explicitly as VarWChar instead of going through
					// MapType as the other cases do.
					Command.Parameters.Add("@P2616_1_28", OleDbType.VarWChar).Value = from;
					Adapter = new OleDbDataAdapter();
                    Adapter.SelectCommand = Command;
                    DataTable P2616_1_28List = new DataTable();
					Command.CommandText = "SELECT " + MapColumn("P2616_1_28", Lang) + "," + MapColumn("P2616_1_3") + " FROM " + MapTable("O2616_1") + " WHERE " + MapColumn("P2616_1_28", Lang) + " LIKE '%' + ? + '%'";					
					Adapter.Fill(P2616_1_28List);
					
					
					Command.Parameters.Add("@P2616_1_3", MapType("P2616_1_3"));
					foreach (DataRow P2616_1_28Row in P2616_1_28List.Rows)
					{
						Command.Parameters[0].Value = P2616_1_28Row[0].ToString().Replace(from, to);
						Command.Parameters[1].Value = P2616_1_28Row[1];
						Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + MapColumn("P2616_1_28", Lang) + "=? WHERE " + MapColumn("P2616_1_3") + "=?";
						Command.ExecuteNonQuery();
					}
					break;				
			}
				
		}

        /// <summary>
        /// Forwards IDalBase.CheckRight to the base class property, so turning it on through the
        /// interface enables the owner tests that every method here reads from CheckRight.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
	}
}
