/*
 * Reads and writes O2194_2 rows, and O2194_4 rows through the nested Tag class, by building SQL
 * text from MapTable and MapColumn names and binding values to positional ? parameters. Every
 * method reuses the inherited Command and DataReader: it clears or replaces parameters, sets new
 * text, runs it, and on a normal return leaves no reader it opened still open, so calls on one
 * instance must run one after another. With CheckRight on and the user's HasSelfLimitation true,
 * Get, List, GetRecordCount, Modify and Delete only reach rows whose P2194_2_34 equals that user's
 * ID. The P2194_2_39 and P2194_2_40 flags are never stored but become order numbers in P2194_2_37
 * and P2194_2_38.
 */
namespace QuanoRen.ArticleModule.OleDb
{
	#region عبارات توصیف فضاهای نامی وارد شده
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.OleDb;
	using System.Text;
	using System.Text.RegularExpressions;
	using QuanoRen.ArticleModule.Dal;
	using OleDbDataAdapter = QuanoRen.OleDbDataAdapter; // the Jet stand-in's adapter, not System.Data.OleDb's
	#endregion

	/// <summary>
	/// کلاس تعاملات پایگاه داده با جدول مقالات
	/// </summary>
	public class Article : OleDbBase, IArticle, IDalBase
	{
		#region اعضای واسط دسترسی به داده‌های عمومی
		/// <summary>
		/// Returns the P2194_2_27 value of the row whose P2194_2_26 equals guid. ExecuteScalar
		/// yields null when no row matches, and that case is reported as 0, so callers treat 0 as
		/// not found.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_2_26", MapType("P2194_2_26")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P2194_2_27") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_26") + "=?";
			Object o = Command.ExecuteScalar();
			if (o == null)
				return 0;
			return (int)o;
		}

		/// <summary>
		/// Reverse of GetInnerIDFromGuid: finds the row by P2194_2_27 and returns its P2194_2_26,
		/// or Guid.Empty when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2194_2_26") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_27") + "=?";
			Object o = Command.ExecuteScalar();
			if (o == null)
				return Guid.Empty;
			return (Guid)o;
		}

		/// <summary>
		/// Loads one row into a dictionary keyed by the unmapped column names. A string id is first
		/// matched against P2194_2_89; if nothing is found, a GUID-shaped string is retried as a
		/// Guid against P2194_2_26, a string of digits is retried against P2194_2_27, and any other
		/// string returns null. A Guid id goes straight to P2194_2_26 and any other value to
		/// P2194_2_27. Returns null when the final query finds no row.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> current = new Dictionary<string, object>();
			// The column order built here is the order the reader is consumed at the end of the
			// method; adding, removing or moving a column means changing both lists together, or
			// values land under the wrong keys. TOP 1 keeps only the first matching row.
			StringBuilder query = new StringBuilder("SELECT TOP 1");
			query.Append(" " + MapColumn("P2194_2_26"));
			query.Append("," + MapColumn("P2194_2_27"));
			query.Append("," + MapColumn("P2194_2_30", Lang));
			query.Append("," + MapColumn("P2194_2_92"));
			query.Append("," + MapColumn("P2194_2_28"));
			query.Append("," + MapColumn("P2194_2_53", Lang));
			query.Append("," + MapColumn("P2194_2_93"));
			query.Append("," + MapColumn("P2194_2_94"));
			query.Append("," + MapColumn("P2194_2_95"));
			query.Append("," + MapColumn("P2194_2_96"));
			query.Append("," + MapColumn("P2194_2_133"));
			query.Append("," + MapColumn("P2194_2_134", Lang));
			query.Append("," + MapColumn("P2194_2_129"));
			query.Append("," + MapColumn("P2194_2_130"));
			query.Append("," + MapColumn("P2194_2_131"));
			query.Append("," + MapColumn("P2194_2_132"));
			query.Append("," + MapColumn("P2194_2_29"));
			query.Append("," + MapColumn("P2194_2_31"));
			query.Append("," + MapColumn("P2194_2_32", Lang));
			query.Append("," + MapColumn("P2194_2_33"));
			query.Append("," + MapColumn("P2194_2_47", Lang));
			query.Append("," + MapColumn("P2194_2_113", Lang));
			query.Append("," + MapColumn("P2194_2_48", Lang));
			query.Append("," + MapColumn("P2194_2_49", Lang));
			query.Append("," + MapColumn("P2194_2_56"));
			query.Append("," + MapColumn("P2194_2_34"));
			query.Append("," + MapColumn("P2194_2_35"));
			query.Append("," + MapColumn("P2194_2_57"));
			query.Append("," + MapColumn("P2194_2_45"));
			query.Append("," + MapColumn("P2194_2_46"));
			query.Append("," + MapColumn("P2194_2_36"));
			query.Append("," + MapColumn("P2194_2_37"));
			query.Append("," + MapColumn("P2194_2_38"));
			query.Append("," + MapColumn("P2194_2_43"));
			query.Append("," + MapColumn("P2194_2_44"));
			query.Append("," + MapColumn("P2194_2_41"));
			query.Append("," + MapColumn("P2194_2_42"));
			query.Append("," + MapColumn("P2194_2_55", Lang));
			query.Append("," + MapColumn("P2194_2_97"));
			query.Append("," + MapColumn("P2194_2_98"));
			query.Append("," + MapColumn("P2194_2_99"));
			query.Append("," + MapColumn("P2194_2_100"));
			query.Append("," + MapColumn("P2194_2_87"));
			query.Append("," + MapColumn("P2194_2_88"));
			query.Append("," + MapColumn("P2194_2_89"));
			query.Append("," + MapColumn("P2194_2_90"));
			query.Append("," + MapColumn("P2194_2_91"));
			query.Append(" FROM " + MapTable("O2194_2"));
			// found tells the fallback lookup to be skipped when the P2194_2_89 match already left
			// an open reader positioned before its row.
			bool found = false;
			if (id is String)
			{
				// The WHERE text is joined onto a copy of query, so query itself stays without a
				// WHERE and can still be extended by the fallback lookup below.
				Command.CommandText = query + " WHERE " + MapColumn("P2194_2_89") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2194_2_89", MapType("P2194_2_89")).Value = id;
				// Owner filter: only rows whose P2194_2_34 equals the user's ID qualify. new Guid
				// throws if user["ID"] is not GUID text. This parameter is added after the first,
				// in the same order as the ? marks.
				if (CheckRight)
				{
					Dictionary<string, string> user = Manager.User;
					if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
					{
						Command.CommandText += " AND " + MapColumn("P2194_2_34") + "=?";
						Command.Parameters.Add("@P2194_2_34", MapType("P2194_2_34")).Value = new Guid(user["ID"]);
					}
				}
				DataReader = Command.ExecuteReader();
				// HasRows is checked without reading, so on success the reader stays open and the
				// shared read-out below consumes its first row.
				found = DataReader.HasRows;
				if (!found)
				{
					DataReader.Close();
					// The pattern accepts 32 hex digits with optional dashes and optional
					// surrounding braces; such a string becomes a Guid and is looked up by
					// P2194_2_26. A string of digits only stays a string and is bound as it is
					// against P2194_2_27.
					if (Regex.IsMatch(id.ToString(), "^\\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\\}?$"))
						id = new Guid(id.ToString());
					else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
						return null;
				}
			}
			// Reached for non-string ids and for string ids that failed the P2194_2_89 lookup; the
			// owner filter is added again because the parameters are cleared here.
			if (!found)
			{
				if (id is Guid)
				{
					query.Append(" WHERE " + MapColumn("P2194_2_26") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2194_2_26", MapType("P2194_2_26")).Value = id;
				}
				else
				{
					query.Append(" WHERE " + MapColumn("P2194_2_27") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27")).Value = id;
				}

				if (CheckRight)
				{
					Dictionary<string, string> user = Manager.User;
					if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
					{
						query.Append(" AND " + MapColumn("P2194_2_34") + "=?");
						Command.Parameters.Add("@P2194_2_34", MapType("P2194_2_34")).Value = new Guid(user["ID"]);
					}
				}

				// CommandText is assigned only after the WHERE and optional AND are appended,
				// because query is a StringBuilder and later appends would not reach a string
				// already assigned.
				Command.CommandText = query.ToString();

				DataReader = Command.ExecuteReader();
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
			}
			// Values are read by position in the SELECT order above; pos advances once per column,
			// including on the ternary lines where the increment is a separate statement.
			DataReader.Read();
			int pos = 0;
			current["P2194_2_26"] = DataReader[pos++];
			current["P2194_2_27"] = DataReader[pos++];
			current["P2194_2_30"] = DataReader[pos++];
			current["P2194_2_92"] = DataReader[pos++];
			// A null P2194_2_28 is returned as Guid.Empty instead of DBNull; the same is done for
			// P2194_2_133, P2194_2_34 and P2194_2_45, so callers can cast these four to Guid.
			current["P2194_2_28"] = DataReader[pos] == DBNull.Value ? Guid.Empty : DataReader[pos]; pos++;
			current["P2194_2_53"] = DataReader[pos++];
			current["P2194_2_93"] = DataReader[pos++];
			current["P2194_2_94"] = DataReader[pos++];
			current["P2194_2_95"] = DataReader[pos++];
			current["P2194_2_96"] = DataReader[pos++];
			current["P2194_2_133"] = DataReader[pos] == DBNull.Value ? Guid.Empty : DataReader[pos]; pos++;
			current["P2194_2_134"] = DataReader[pos++];
			current["P2194_2_129"] = DataReader[pos++];
			current["P2194_2_130"] = DataReader[pos++];
			current["P2194_2_131"] = DataReader[pos++];
			current["P2194_2_132"] = DataReader[pos++];
			current["P2194_2_29"] = DataReader[pos++];
			current["P2194_2_31"] = DataReader[pos++];
			current["P2194_2_32"] = DataReader[pos++];
			current["P2194_2_33"] = DataReader[pos++];
			current["P2194_2_47"] = DataReader[pos++];
			current["P2194_2_113"] = DataReader[pos++];
			current["P2194_2_48"] = DataReader[pos++];
			current["P2194_2_49"] = DataReader[pos++];
			current["P2194_2_56"] = DataReader[pos++];
			current["P2194_2_34"] = DataReader[pos] == DBNull.Value ? Guid.Empty : DataReader[pos]; pos++;
			current["P2194_2_35"] = DataReader[pos++];
			current["P2194_2_57"] = DataReader[pos++];
			current["P2194_2_45"] = DataReader[pos] == DBNull.Value ? Guid.Empty : DataReader[pos]; pos++;
			current["P2194_2_46"] = DataReader[pos++];
			current["P2194_2_36"] = DataReader[pos++];
			current["P2194_2_37"] = DataReader[pos++];
			current["P2194_2_38"] = DataReader[pos++];
			current["P2194_2_43"] = DataReader[pos++];
			current["P2194_2_44"] = DataReader[pos++];
			current["P2194_2_41"] = DataReader[pos++];
			current["P2194_2_42"] = DataReader[pos++];
			current["P2194_2_55"] = DataReader[pos++];
			current["P2194_2_97"] = DataReader[pos++];
			current["P2194_2_98"] = DataReader[pos++];
			current["P2194_2_99"] = DataReader[pos++];
			current["P2194_2_100"] = DataReader[pos++];
			current["P2194_2_87"] = DataReader[pos++];
			current["P2194_2_88"] = DataReader[pos++];
			// When P2194_2_89 is null, index 1 (P2194_2_27, the second selected column) is stored
			// in its place. Example: a row with P2194_2_27 = 42 and no P2194_2_89 yields 42 under
			// this key.
			current["P2194_2_89"] = DataReader[pos] == DBNull.Value ? DataReader[1] : DataReader[pos]; pos++;
			current["P2194_2_90"] = DataReader[pos++];
			current["P2194_2_91"] = DataReader[pos++];
			DataReader.Close();

			return current;
		}

		/// <summary>
		/// Inserts one O2194_2 row from item, which is changed in place: P2194_2_50 is set to the
		/// current language between pipes, e.g. Lang "xx" gives "|xx|", and the P2194_2_39 and
		/// P2194_2_40 flags are replaced by order values. Dictionary.Add throws if item already
		/// holds P2194_2_50.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			item.Add("P2194_2_50", "|" + Lang + "|");

			// A true P2194_2_39 puts the row at the end of the P2194_2_37 order: MAX+1, e.g. 6
			// when the highest is 5, or 1 when MAX is null because no row has a value. False
			// stores 0, which the List filter rewrite reads as the flag being off. The flag key is
			// then removed so it is not written as a column.
			if (item.ContainsKey("P2194_2_39"))
			{
				if (Convert.ToBoolean(item["P2194_2_39"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P2194_2_37") + ") + 1 FROM " + MapTable("O2194_2");
					object order = Command.ExecuteScalar();
					if (order == DBNull.Value)
						item["P2194_2_37"] = 1;
					else
						item["P2194_2_37"] = order;
				}
				else
					item["P2194_2_37"] = 0;
				item.Remove("P2194_2_39");
			}
			// Same scheme for the P2194_2_40 flag, producing P2194_2_38 from its own MAX.
			if (item.ContainsKey("P2194_2_40"))
			{
				if (Convert.ToBoolean(item["P2194_2_40"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P2194_2_38") + ") + 1 FROM " + MapTable("O2194_2");
					object o = Command.ExecuteScalar();
					if (o == DBNull.Value)
						item["P2194_2_38"] = 1;
					else
						item["P2194_2_38"] = o;
				}
				else
					item["P2194_2_38"] = 0;
				item.Remove("P2194_2_40");
			}

			StringBuilder columns = new StringBuilder();
			StringBuilder parameters = new StringBuilder();
			Command.Parameters.Clear();
			// PrepareParameters fills the column list and the placeholder list from item and adds
			// matching parameters; the collection was cleared just before, so only item's values
			// are bound.
			PrepareParameters(columns, parameters, item);
			Command.CommandText = "INSERT INTO " + MapTable("O2194_2") + "(" + columns + ") VALUES(" + parameters + ")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates the row with P2194_2_27 = id using changes, which is modified in place. If the
		/// row's P2194_2_50 text lacks the current language between pipes, the language is
		/// appended: "|xx|" becomes "|xx|yy|" for Lang "yy". Flags become order values as in Add,
		/// so setting a flag true again moves the row to the end of its order.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2194_2_50") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_27") + "=?";
			string languages = Convert.ToString(Command.ExecuteScalar());
			if (!languages.Contains("|" + Lang + "|"))
				changes.Add("P2194_2_50", languages + Lang + "|");

			if (changes.ContainsKey("P2194_2_39"))
			{
				if (Convert.ToBoolean(changes["P2194_2_39"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P2194_2_37") + ") + 1 FROM " + MapTable("O2194_2");
					object order = Command.ExecuteScalar();
					if (order == DBNull.Value)
						changes["P2194_2_37"] = 1;
					else
						changes["P2194_2_37"] = order;
				}
				else
					changes["P2194_2_37"] = 0;
				changes.Remove("P2194_2_39");
			}
			if (changes.ContainsKey("P2194_2_40"))
			{
				if (Convert.ToBoolean(changes["P2194_2_40"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P2194_2_38") + ") + 1 FROM " + MapTable("O2194_2");
					object hold = Command.ExecuteScalar();
					if (hold == DBNull.Value)
						changes["P2194_2_38"] = 1;
					else
						changes["P2194_2_38"] = hold;
				}
				else
					changes["P2194_2_38"] = 0;
				changes.Remove("P2194_2_40");
			}
			StringBuilder updateCommand = new StringBuilder("UPDATE " + MapTable("O2194_2") + " SET ");
			// Positional order matters: the SET parameters from PrepareParameters come first, then
			// id for the WHERE, then the optional owner ID, matching the ? marks left to right.
			// Under the owner filter, another user's row is simply not updated and no error is
			// raised.
			Command.Parameters.Clear();
			PrepareParameters(updateCommand, changes);
			Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27")).Value = id;
			updateCommand.Append(" WHERE " + MapColumn("P2194_2_27") + "=?");
			if (CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
				{
					updateCommand.Append(" AND " + MapColumn("P2194_2_34") + "=?");
					Command.Parameters.Add("@P2194_2_34", MapType("P2194_2_34")).Value = new Guid(user["ID"]);
				}
			}
			Command.CommandText = updateCommand.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes the row with P2194_2_27 = id; under the owner filter only a row owned by the
		/// current user is removed, otherwise nothing happens.
		/// </summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27")).Value = id;
			StringBuilder deleteCommand = new StringBuilder("DELETE FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_27") + "=?");
			if (CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
				{
					deleteCommand.Append(" AND " + MapColumn("P2194_2_34") + "=?");
					Command.Parameters.Add("@P2194_2_34", MapType("P2194_2_34")).Value = new Guid(user["ID"]);
				}
			}
			Command.CommandText = deleteCommand.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Moves row from to the P2194_2_37 position currently held by row to, shifting the rows in
		/// between by one. Both arguments are P2194_2_27 values, not positions; equal ids return at
		/// once.
		/// </summary>
		public void MoveRecommend(int from, int to)
		{
			if (from == to)
				return;
			// One parameter serves both SELECTs. Because from is queried second, its value stays
			// in the parameter, so each final UPDATE ... WHERE P2194_2_27=? targets the row being
			// moved.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27"));
			// دریافت مرتبه‌ی قرارگیری مقصد
			Command.CommandText = "SELECT " + MapColumn("P2194_2_37") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_27") + "=?";
			Command.Parameters["@P2194_2_27"].Value = to;
			// Convert.ToInt32 turns a null scalar into 0, so a missing row counts as position 0.
			int toIndex = Convert.ToInt32(Command.ExecuteScalar());
			Command.CommandText = "SELECT " + MapColumn("P2194_2_37") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_27") + "=?";
			Command.Parameters["@P2194_2_27"].Value = from;
			int fromIndex = Convert.ToInt32(Command.ExecuteScalar());
			if (fromIndex > toIndex) // اگر جلو برده
			{
				// جا به جای قرارگیری سطر مورد نظر با سطرهای لازم (سطرهای مشمول جا به جایی)
				Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_37") + "=" + MapColumn("P2194_2_37") + "+1 WHERE " + MapColumn("P2194_2_37") + ">=" + toIndex + " AND " + MapColumn("P2194_2_37") + " < " + fromIndex;
				Command.ExecuteNonQuery();
				// انتخاب مرتبه برای سطر فعلی
				Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_37") + "=" + toIndex + " WHERE " + MapColumn("P2194_2_27") + "=?";
				Command.ExecuteNonQuery();
			}
			else if (fromIndex == toIndex)
			{
				// Both rows share a position, e.g. both at 3: every row above 3 moves up by one,
				// then the moved row takes 4, just after row to.
				Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_37") + "=" + MapColumn("P2194_2_37") + "+1 WHERE " + MapColumn("P2194_2_37") + ">" + toIndex;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_37") + "=" + (toIndex + 1) + " WHERE " + MapColumn("P2194_2_27") + "=?";
				Command.ExecuteNonQuery();
			}
			else // اگر عقب برده
			{
				// جا به جای قرارگیری سطر مورد نظر با سطرهای لازم (سطرهای مشمول جا به جایی)
				Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_37") + "=" + MapColumn("P2194_2_37") + "-1 WHERE " + MapColumn("P2194_2_37") + "<=" + toIndex + " AND " + MapColumn("P2194_2_37") + " > " + fromIndex;
				// Example moving down: from at 2, to at 5. Rows at 3, 4 and 5 become 2, 3 and 4,
				// then the moved row takes 5, so row to ends just before it.
				Command.ExecuteNonQuery();
				// انتخاب مرتبه برای سطر فعلی
				Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_37") + "=" + toIndex + " WHERE " + MapColumn("P2194_2_27") + "=?";
				Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Same reordering as MoveRecommend applied to P2194_2_38; from is again queried second so
		/// it stays bound for the final UPDATE.
		/// </summary>
		public void MoveHold(int from, int to)
		{
			if (from == to)
				return;
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27"));
			// دریافت مرتبه‌ی قرارگیری مقصد
			Command.CommandText = "SELECT " + MapColumn("P2194_2_38") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_27") + "=?";
			Command.Parameters["@P2194_2_27"].Value = to;
			int toIndex = Convert.ToInt32(Command.ExecuteScalar());
			Command.CommandText = "SELECT " + MapColumn("P2194_2_38") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_27") + "=?";
			Command.Parameters["@P2194_2_27"].Value = from;
			int fromIndex = Convert.ToInt32(Command.ExecuteScalar());
			if (fromIndex > toIndex) // اگر جلو برده
			{
				// جا به جای قرارگیری سطر مورد نظر با سطرهای لازم (سطرهای مشمول جا به جایی)
				Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_38") + "=" + MapColumn("P2194_2_38") + "+1 WHERE " + MapColumn("P2194_2_38") + ">=" + toIndex + " AND " + MapColumn("P2194_2_38") + " < " + fromIndex;
				Command.ExecuteNonQuery();
				// انتخاب مرتبه برای سطر فعلی
				Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_38") + "=" + toIndex + " WHERE " + MapColumn("P2194_2_27") + "=?";
				Command.ExecuteNonQuery();
			}
			else if (fromIndex == toIndex)
			{
				Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_38") + "=" + MapColumn("P2194_2_38") + "+1 WHERE " + MapColumn("P2194_2_38") + ">" + toIndex;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_38") + "=" + (toIndex + 1) + " WHERE " + MapColumn("P2194_2_27") + "=?";
				Command.ExecuteNonQuery();
			}
			else // اگر عقب برده
			{
				// جا به جای قرارگیری سطر مورد نظر با سطرهای لازم (سطرهای مشمول جا به جایی)
				Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_38") + "=" + MapColumn("P2194_2_38") + "-1 WHERE " + MapColumn("P2194_2_38") + "<=" + toIndex + " AND " + MapColumn("P2194_2_38") + " > " + fromIndex;
				Command.ExecuteNonQuery();
				// انتخاب مرتبه برای سطر فعلی
				Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_38") + "=" + toIndex + " WHERE " + MapColumn("P2194_2_27") + "=?";
				Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns one page of O2194_2 rows as a DataTable whose columns use the unmapped names and
		/// MapCSType types. Unlike Get it leaves out P2194_2_48, P2194_2_49, P2194_2_41 and
		/// P2194_2_42. Rows are restricted to those whose P2194_2_50 contains the current language
		/// between pipes.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("P2194_2_26", MapCSType("P2194_2_26"));
			dt.Columns.Add("P2194_2_27", MapCSType("P2194_2_27"));
			dt.Columns.Add("P2194_2_30", MapCSType("P2194_2_30"));
			dt.Columns.Add("P2194_2_92", MapCSType("P2194_2_92"));
			dt.Columns.Add("P2194_2_28", MapCSType("P2194_2_28"));
			dt.Columns.Add("P2194_2_53", MapCSType("P2194_2_53"));
			dt.Columns.Add("P2194_2_93", MapCSType("P2194_2_93"));
			dt.Columns.Add("P2194_2_94", MapCSType("P2194_2_94"));
			dt.Columns.Add("P2194_2_95", MapCSType("P2194_2_95"));
			dt.Columns.Add("P2194_2_96", MapCSType("P2194_2_96"));
			dt.Columns.Add("P2194_2_133", MapCSType("P2194_2_133"));
			dt.Columns.Add("P2194_2_134", MapCSType("P2194_2_134"));
			dt.Columns.Add("P2194_2_129", MapCSType("P2194_2_129"));
			dt.Columns.Add("P2194_2_130", MapCSType("P2194_2_130"));
			dt.Columns.Add("P2194_2_131", MapCSType("P2194_2_131"));
			dt.Columns.Add("P2194_2_132", MapCSType("P2194_2_132"));
			dt.Columns.Add("P2194_2_29", MapCSType("P2194_2_29"));
			dt.Columns.Add("P2194_2_31", MapCSType("P2194_2_31"));
			dt.Columns.Add("P2194_2_32", MapCSType("P2194_2_32"));
			dt.Columns.Add("P2194_2_33", MapCSType("P2194_2_33"));
			dt.Columns.Add("P2194_2_47", MapCSType("P2194_2_47"));
			dt.Columns.Add("P2194_2_113", MapCSType("P2194_2_113"));
			dt.Columns.Add("P2194_2_56", MapCSType("P2194_2_56"));
			dt.Columns.Add("P2194_2_34", MapCSType("P2194_2_34"));
			dt.Columns.Add("P2194_2_35", MapCSType("P2194_2_35"));
			dt.Columns.Add("P2194_2_57", MapCSType("P2194_2_57"));
			dt.Columns.Add("P2194_2_45", MapCSType("P2194_2_45"));
			dt.Columns.Add("P2194_2_46", MapCSType("P2194_2_46"));
			dt.Columns.Add("P2194_2_36", MapCSType("P2194_2_36"));
			dt.Columns.Add("P2194_2_37", MapCSType("P2194_2_37"));
			dt.Columns.Add("P2194_2_38", MapCSType("P2194_2_38"));
			dt.Columns.Add("P2194_2_43", MapCSType("P2194_2_43"));
			dt.Columns.Add("P2194_2_44", MapCSType("P2194_2_44"));
			dt.Columns.Add("P2194_2_55", MapCSType("P2194_2_55"));
			dt.Columns.Add("P2194_2_97", MapCSType("P2194_2_97"));
			dt.Columns.Add("P2194_2_98", MapCSType("P2194_2_98"));
			dt.Columns.Add("P2194_2_99", MapCSType("P2194_2_99"));
			dt.Columns.Add("P2194_2_100", MapCSType("P2194_2_100"));
			dt.Columns.Add("P2194_2_87", MapCSType("P2194_2_87"));
			dt.Columns.Add("P2194_2_88", MapCSType("P2194_2_88"));
			dt.Columns.Add("P2194_2_89", MapCSType("P2194_2_89"));
			dt.Columns.Add("P2194_2_90", MapCSType("P2194_2_90"));
			dt.Columns.Add("P2194_2_91", MapCSType("P2194_2_91"));

			Command.Parameters.Clear();

			// join and embed stay empty unless a P2194_2_51 filter is found; then join opens a
			// parenthesis before the table name and embed closes it after the INNER JOIN, giving
			// FROM (table AS a INNER JOIN table AS ac ON ...).
			String join = string.Empty;
			String embed = string.Empty;
			StringBuilder whereClause = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				System.Text.RegularExpressions.Match regexMatch = null;
				// The caller's condition is wrapped in parentheses after the language test, so an
				// OR inside it stays inside the language restriction.
				whereClause.Append(" WHERE P2194_2_50 LIKE '%|" + Lang + "|%' AND ");
				whereClause.Append("(" + condition + ")");
				// داخل عبارت موصوفی برای انتشاریت تبدیل شده
				regexMatch = Regex.Match(whereClause.ToString(), @"(?<=(^|\s|\())P2194_2_39\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (regexMatch.Success)
				{
					whereClause.Remove(regexMatch.Index, regexMatch.Length);
					if (regexMatch.Groups["v"].Value.ToLower() == "true" || regexMatch.Groups["v"].Value == "1")
						whereClause.Insert(regexMatch.Index, "P2194_2_37>0");
					else
						whereClause.Insert(regexMatch.Index, "P2194_2_37=0");
				}
				// داخل عبارت موصوفی برای انتشاریت به حالت انتظار تبدیل شده
				regexMatch = Regex.Match(whereClause.ToString(), @"(?<=(^|\s|\())P2194_2_40\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (regexMatch.Success)
				{
					whereClause.Remove(regexMatch.Index, regexMatch.Length);
					if (regexMatch.Groups["v"].Value.ToLower() == "true" || regexMatch.Groups["v"].Value == "1")
						whereClause.Insert(regexMatch.Index, "P2194_2_38>0");
					else
						whereClause.Insert(regexMatch.Index, "P2194_2_38=0");
				}
				// ParseCondition works on the rewritten text with alias a before the P2194_2_51
				// search, so that search runs on ParseCondition's result.
				ParseCondition(whereClause, "a");

				// A P2194_2_51 comparison is replaced by a test on the joined O2194_1 row. A
				// numeric value is used as it is; a bare, braced or quoted GUID is first resolved
				// to that row's P2194_1_2. Example with 7: (ac.P2194_1_2=7 OR ac.P2194_1_13 LIKE
				// '%.7' OR ac.P2194_1_13 LIKE '%.7.%'), so rows whose P2194_2_28 points at an
				// O2194_1 row with P2194_1_13 of 1.7 or 1.7.12 also match.
				regexMatch = Regex.Match(whereClause.ToString(), @"(?<=(^|\s|\())P2194_2_51\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (regexMatch.Success)
				{
					whereClause.Remove(regexMatch.Index, regexMatch.Length);
					Object catID = null;
					if (regexMatch.Groups["InnerID"].Success)
						catID = regexMatch.Groups["InnerID"].Value;
					else
					{
						string guid = regexMatch.Groups["Guid"].Value;
						// A bare GUID is wrapped in braces before it is placed directly in the
						// lookup text; forms starting with a brace or quote are used as written.
						if (!guid.StartsWith("{") && !guid.StartsWith("'"))
							guid = "{" + guid + "}";
						Command.CommandText = "SELECT " + MapColumn("P2194_1_2") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_1") + "=" + guid;
						catID = Command.ExecuteScalar();
					}
					join += "(";
					embed += " INNER JOIN " + MapTable("O2194_1") + " AS ac ON ac." + MapColumn("P2194_1_1") + "=a." + MapColumn("P2194_2_28") + ")";
					whereClause.Insert(regexMatch.Index, "(ac." + MapColumn("P2194_1_2") + "=" + catID + " OR ac." + MapColumn("P2194_1_13") + " LIKE '%." + catID + "' OR ac." + MapColumn("P2194_1_13") + " LIKE '%." + catID + ".%')");
				}
			}
			else
				whereClause.Append(" WHERE a." + MapColumn("P2194_2_50") + " LIKE '%|" + Lang + "|%'");

			// در صورتی که این کاربر محدودیتی داشته باشد
			if (CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
				{
					// whereClause always holds a WHERE at this point, so the owner test is joined
					// with AND and bound through a parameter.
					if (whereClause.Length > 0)
						whereClause.Append(" AND ");
					whereClause.Append("a." + MapColumn("P2194_2_34") + "=?");
					Command.Parameters.Add("@P2194_2_34", MapType("P2194_2_34")).Value = new Guid(user["ID"]);
				}
			}

			// ParseSort maps the caller's sort with alias a; without one, rows come highest
			// P2194_2_27 first.
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "a");
			else
				sort = " ORDER BY a." + MapColumn("P2194_2_27") + " DESC";

			StringBuilder listCommand = new StringBuilder("SELECT");
			// Paging is split between SQL and the loop below: TOP page*pageSize fetches every row
			// up to the end of the page, and the loop skips the earlier pages. Example: page 3,
			// pageSize 10 gives TOP 30, skips 20 rows and keeps rows 21 to 30. TOP is left out
			// when page or pageSize is not positive.
			if (page > 0 && pageSize > 0)
				listCommand.Append(" TOP " + (page * pageSize));
			listCommand.Append(" a." + MapColumn("P2194_2_26"));
			listCommand.Append(",a." + MapColumn("P2194_2_27"));
			listCommand.Append(",a." + MapColumn("P2194_2_30", Lang));
			listCommand.Append(",a." + MapColumn("P2194_2_92"));
			listCommand.Append(",a." + MapColumn("P2194_2_28"));
			listCommand.Append(",a." + MapColumn("P2194_2_53", Lang));
			listCommand.Append(",a." + MapColumn("P2194_2_93"));
			listCommand.Append(",a." + MapColumn("P2194_2_94"));
			listCommand.Append(",a." + MapColumn("P2194_2_95"));
			listCommand.Append(",a." + MapColumn("P2194_2_96"));
			listCommand.Append(",a." + MapColumn("P2194_2_133"));
			listCommand.Append(",a." + MapColumn("P2194_2_134", Lang));
			listCommand.Append(",a." + MapColumn("P2194_2_129"));
			listCommand.Append(",a." + MapColumn("P2194_2_130"));
			listCommand.Append(",a." + MapColumn("P2194_2_131"));
			listCommand.Append(",a." + MapColumn("P2194_2_132"));
			listCommand.Append(",a." + MapColumn("P2194_2_29"));
			listCommand.Append(",a." + MapColumn("P2194_2_31"));
			listCommand.Append(",a." + MapColumn("P2194_2_32", Lang));
			listCommand.Append(",a." + MapColumn("P2194_2_33"));
			listCommand.Append(",a." + MapColumn("P2194_2_47", Lang));
			listCommand.Append(",a." + MapColumn("P2194_2_113", Lang));
			listCommand.Append(",a." + MapColumn("P2194_2_56"));
			listCommand.Append(",a." + MapColumn("P2194_2_34"));
			listCommand.Append(",a." + MapColumn("P2194_2_35"));
			listCommand.Append(",a." + MapColumn("P2194_2_57"));
			listCommand.Append(",a." + MapColumn("P2194_2_45"));
			listCommand.Append(",a." + MapColumn("P2194_2_46"));
			listCommand.Append(",a." + MapColumn("P2194_2_36"));
			listCommand.Append(",a." + MapColumn("P2194_2_37"));
			listCommand.Append(",a." + MapColumn("P2194_2_38"));
			listCommand.Append(",a." + MapColumn("P2194_2_43"));
			listCommand.Append(",a." + MapColumn("P2194_2_44"));
			listCommand.Append(",a." + MapColumn("P2194_2_55", Lang));
			listCommand.Append(",a." + MapColumn("P2194_2_97"));
			listCommand.Append(",a." + MapColumn("P2194_2_98"));
			listCommand.Append(",a." + MapColumn("P2194_2_99"));
			listCommand.Append(",a." + MapColumn("P2194_2_100"));
			listCommand.Append(",a." + MapColumn("P2194_2_87"));
			listCommand.Append(",a." + MapColumn("P2194_2_88"));
			listCommand.Append(",a." + MapColumn("P2194_2_89"));
			listCommand.Append(",a." + MapColumn("P2194_2_90"));
			listCommand.Append(",a." + MapColumn("P2194_2_91"));

			// The pieces are concatenated as join, table, alias, embed, WHERE, ORDER BY, so the
			// parentheses around the optional INNER JOIN pair up.
			listCommand.Append(" FROM " + join + MapTable("O2194_2") + " AS a");
			listCommand.Append(embed + whereClause + sort);
			Command.CommandText = listCommand.ToString();

			int index = 0;
			int counter = 0;
			// lastNumber is the count of rows to skip. pageSize -1 turns both the skip and the
			// page limit off and returns every fetched row; pageSize 0 returns an empty table
			// because counter already equals pageSize at the first row.
			int lastNumber = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				if (pageSize != -1)
				{
					if (index < lastNumber)
					{
						index++;
						continue;
					}
					if (counter == pageSize)
						break;
				}
				DataRow item = dt.NewRow();
				int pos = 0;
				item["P2194_2_26"] = DataReader[pos++];
				item["P2194_2_27"] = DataReader[pos++];
				item["P2194_2_30"] = DataReader[pos++];
				item["P2194_2_92"] = DataReader[pos++];
				// As in Get, null Guid columns become Guid.Empty and a null P2194_2_89 takes the
				// P2194_2_27 value at index 1; positions must follow the SELECT list above.
				item["P2194_2_28"] = DataReader[pos] == DBNull.Value ? Guid.Empty : DataReader[pos]; pos++;
				item["P2194_2_53"] = DataReader[pos++];
				item["P2194_2_93"] = DataReader[pos++];
				item["P2194_2_94"] = DataReader[pos++];
				item["P2194_2_95"] = DataReader[pos++];
				item["P2194_2_96"] = DataReader[pos++];
				item["P2194_2_133"] = DataReader[pos] == DBNull.Value ? Guid.Empty : DataReader[pos]; pos++;
				item["P2194_2_134"] = DataReader[pos++];
				item["P2194_2_129"] = DataReader[pos++];
				item["P2194_2_130"] = DataReader[pos++];
				item["P2194_2_131"] = DataReader[pos++];
				item["P2194_2_132"] = DataReader[pos++];
				item["P2194_2_29"] = DataReader[pos++];
				item["P2194_2_31"] = DataReader[pos++];
				item["P2194_2_32"] = DataReader[pos++];
				item["P2194_2_33"] = DataReader[pos++];
				item["P2194_2_47"] = DataReader[pos++];
				item["P2194_2_113"] = DataReader[pos++];
				item["P2194_2_56"] = DataReader[pos++];
				item["P2194_2_34"] = DataReader[pos] == DBNull.Value ? Guid.Empty : DataReader[pos]; pos++;
				item["P2194_2_35"] = DataReader[pos++];
				item["P2194_2_57"] = DataReader[pos++];
				item["P2194_2_45"] = DataReader[pos] == DBNull.Value ? Guid.Empty : DataReader[pos]; pos++;
				item["P2194_2_46"] = DataReader[pos++];
				item["P2194_2_36"] = DataReader[pos++];
				item["P2194_2_37"] = DataReader[pos++];
				item["P2194_2_38"] = DataReader[pos++];
				item["P2194_2_43"] = DataReader[pos++];
				item["P2194_2_44"] = DataReader[pos++];
				item["P2194_2_55"] = DataReader[pos++];
				item["P2194_2_97"] = DataReader[pos++];
				item["P2194_2_98"] = DataReader[pos++];
				item["P2194_2_99"] = DataReader[pos++];
				item["P2194_2_100"] = DataReader[pos++];
				item["P2194_2_87"] = DataReader[pos++];
				item["P2194_2_88"] = DataReader[pos++];
				item["P2194_2_89"] = DataReader[pos] == DBNull.Value ? DataReader[1] : DataReader[pos]; pos++;
				item["P2194_2_90"] = DataReader[pos++];
				item["P2194_2_91"] = DataReader[pos++];
				dt.Rows.Add(item);
				counter++;
			}

			DataReader.Close();
			return dt;
		}

		/// <summary>
		/// Counts the rows List would return before paging, building the same WHERE text: language
		/// test, flag rewrites, ParseCondition, P2194_2_51 join and owner filter. Changes to one of
		/// the two methods must be mirrored in the other to keep counts and pages consistent.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			String join = string.Empty;
			String embed = string.Empty;
			StringBuilder whereClause = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				System.Text.RegularExpressions.Match regexMatch = null;
				whereClause.Append(" WHERE P2194_2_50 LIKE '%|" + Lang + "|%' AND ");
				whereClause.Append("(" + condition + ")");
				// داخل عبارت موصوفی برای انتشاریت تبدیل شده
				regexMatch = Regex.Match(whereClause.ToString(), @"(?<=(^|\s|\())P2194_2_39\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (regexMatch.Success)
				{
					whereClause.Remove(regexMatch.Index, regexMatch.Length);
					if (regexMatch.Groups["v"].Value.ToLower() == "true" || regexMatch.Groups["v"].Value == "1")
						whereClause.Insert(regexMatch.Index, "P2194_2_37>0");
					else
						whereClause.Insert(regexMatch.Index, "P2194_2_37=0");
				}
				// داخل عبارت موصوفی برای انتشاریت به حالت انتظار تبدیل شده
				regexMatch = Regex.Match(whereClause.ToString(), @"(?<=(^|\s|\())P2194_2_40\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (regexMatch.Success)
				{
					whereClause.Remove(regexMatch.Index, regexMatch.Length);
					if (regexMatch.Groups["v"].Value.ToLower() == "true" || regexMatch.Groups["v"].Value == "1")
						whereClause.Insert(regexMatch.Index, "P2194_2_38>0");
					else
						whereClause.Insert(regexMatch.Index, "P2194_2_38=0");
				}
				ParseCondition(whereClause, "a");

				regexMatch = Regex.Match(whereClause.ToString(), @"(?<=(^|\s|\())P2194_2_51\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (regexMatch.Success)
				{
					whereClause.Remove(regexMatch.Index, regexMatch.Length);
					Object catID = null;
					if (regexMatch.Groups["InnerID"].Success)
						catID = regexMatch.Groups["InnerID"].Value;
					else
					{
						string guid = regexMatch.Groups["Guid"].Value;
						if (!guid.StartsWith("{") && !guid.StartsWith("'"))
							guid = "{" + guid + "}";
						Command.CommandText = "SELECT " + MapColumn("P2194_1_2") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_1") + "=" + guid;
						catID = Command.ExecuteScalar();
					}
					join += "(";
					embed += " INNER JOIN " + MapTable("O2194_1") + " AS ac ON ac." + MapColumn("P2194_1_1") + "=a." + MapColumn("P2194_2_28") + ")";
					whereClause.Insert(regexMatch.Index, "(ac." + MapColumn("P2194_1_2") + "=" + catID + " OR ac." + MapColumn("P2194_1_13") + " LIKE '%." + catID + "' OR ac." + MapColumn("P2194_1_13") + " LIKE '%." + catID + ".%')");
				}
			}
			else
				whereClause.Append(" WHERE a." + MapColumn("P2194_2_50") + " LIKE '%|" + Lang + "|%'");

			if (CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
				{
					if (whereClause.Length > 0)
						whereClause.Append(" AND ");
					whereClause.Append("a." + MapColumn("P2194_2_34") + "=?");
					Command.Parameters.Add("@P2194_2_34", MapType("P2194_2_34")).Value = new Guid(user["ID"]);
				}
			}
			// COUNT(*) runs over the same optional parenthesised join as List, so a P2194_2_51
			// filter counts only rows with a matching O2194_1 row.
			Command.CommandText = "SELECT COUNT(*) FROM " + join + MapTable("O2194_2") + " AS a" + embed + whereClause;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		#endregion

		#region اعضای واسط دسترسی به داده‌های اختصاصی
		/// <summary>
		/// Adds one to P2194_2_36 in a single UPDATE, so the increment is done by the database
		/// rather than read and written back; no owner filter applies and an unknown id changes
		/// nothing.
		/// </summary>
		public void IncrementHitCount(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27")).Value = id;
			Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_36") + "=" + MapColumn("P2194_2_36") + "+1 WHERE " + MapColumn("P2194_2_27") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// افزایش درجه‌ی رأی مثبت به مقاله
		/// </summary>
		/// <param name="id">شماره مقاله موردنظر</param>
		public void IncrementUp(int id)
		{
			// Same single-statement increment as IncrementHitCount, applied to P2194_2_43.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27")).Value = id;
			Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_43") + "=" + MapColumn("P2194_2_43") + "+1 WHERE " + MapColumn("P2194_2_27") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// افزایش درجه‌ی رأی منفی به مقاله
		/// </summary>
		/// <param name="id">شماره مقاله موردنظر</param>
		public void IncrementDown(int id)
		{
			// Same single-statement increment, applied to P2194_2_44.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27")).Value = id;
			Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_44") + "=" + MapColumn("P2194_2_44") + "+1 WHERE " + MapColumn("P2194_2_27") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// دریافت تعداد بازدید مقاله
		/// </summary>
		/// <param name="id">شماره مقاله موردنظر</param>
		public int GetHitCount(int id)
		{
			// Convert.ToInt32 turns the null result of a missing row into 0, so a missing row and
			// a count of zero look the same.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2194_2_36") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_27") + "=?";
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		/// <summary>
		/// دریافت تعداد رأی مثبت مقاله
		/// </summary>
		/// <param name="id">شماره مقاله موردنظر</param>
		public int GetUp(int id)
		{
			// Reads P2194_2_43 the same way GetHitCount reads P2194_2_36; a missing row gives 0.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2194_2_43") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_27") + "=?";
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		/// <summary>
		/// دریافت تعداد رأی منفی مقاله
		/// </summary>
		/// <param name="id">شماره مقاله موردنظر</param>
		public int GetDown(int id)
		{
			// Reads P2194_2_44 the same way; a missing row gives 0.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2194_2_44") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_27") + "=?";
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		#endregion

		#region عملکرد مدیریتی
		/// <summary>
		/// Bulk edit across all O2194_2 rows with no owner filter. For CategoryID, every row whose
		/// P2194_2_28 equals from is pointed at to, and its copied fields are refreshed from that
		/// O2194_1 row. For Title, Introduction, Thumbnail and Content, each row containing from
		/// has every occurrence replaced by to. Any other property does nothing.
		/// </summary>
		public void Replace(string property, string from, string to)
		{
			switch (property)
			{
				case "CategoryID":
					Command.Parameters.Clear();
					// This first parameter, holding to, stays in the collection after the SELECT;
					// since ? marks bind by position, it later fills SET P2194_2_28=? in the
					// UPDATE. new Guid throws if to or from is not GUID text.
					Command.Parameters.Add("@P2194_1_1", MapType("P2194_1_1")).Value = new Guid(to);
					Command.CommandText = "SELECT " + MapColumn("P2194_1_4", Lang) + "," + MapColumn("P2194_1_99") + "," + MapColumn("P2194_1_100") + "," + MapColumn("P2194_1_101") + "," + MapColumn("P2194_1_102") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_1") + "=?";
					DataReader = Command.ExecuteReader();
					// Precondition: to must name an existing O2194_1 row, as the five values are
					// read straight after Read.
					DataReader.Read();
					Object categoryTitle = DataReader[0];
					Object categoryDescription = DataReader[1];
					Object categoryDescription1 = DataReader[2];
					Object categoryDescription2 = DataReader[3];
					Object categoryDescription3 = DataReader[4];
					DataReader.Close();
					Command.Parameters.Add("@P2194_2_53", MapType("P2194_2_53")).Value = categoryTitle;
					Command.Parameters.Add("@P2194_2_93", MapType("P2194_2_93")).Value = categoryDescription;
					Command.Parameters.Add("@P2194_2_94", MapType("P2194_2_94")).Value = categoryDescription1;
					Command.Parameters.Add("@P2194_2_95", MapType("P2194_2_95")).Value = categoryDescription2;
					Command.Parameters.Add("@P2194_2_96", MapType("P2194_2_96")).Value = categoryDescription3;
					// from is added last so it fills the WHERE ?; the five copied values fill the
					// SET marks between to and from.
					Command.Parameters.Add("@P2194_2_28", MapType("P2194_2_28")).Value = new Guid(from);
					Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_28") + "=?," + MapColumn("P2194_2_53", Lang) + "=?," + MapColumn("P2194_2_93") + "=?," + MapColumn("P2194_2_94") + "=?," + MapColumn("P2194_2_95") + "=?," + MapColumn("P2194_2_96") + "=? WHERE " + MapColumn("P2194_2_28") + "=?";
					Command.ExecuteNonQuery();
					break;
				case "Title":
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2194_2_30", MapType("P2194_2_30")).Value = from;
					OleDbDataAdapter OleDbDataAdapter = new OleDbDataAdapter();
					OleDbDataAdapter.SelectCommand = Command;
					DataTable dt = new DataTable();
					// LIKE is built as '%' + ? + '%' in SQL, so any row containing from anywhere
					// in the text is selected.
					Command.CommandText = "SELECT " + MapColumn("P2194_2_30", Lang) + "," + MapColumn("P2194_2_27") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_30", Lang) + " LIKE '%' + ? + '%'";
					OleDbDataAdapter.Fill(dt);
					// Parameter 0 first serves the search with from and is then overwritten with
					// each row's new text; parameter 1, added after the fill, carries that row's
					// P2194_2_27 for the UPDATE.
					Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27"));
					foreach (DataRow dr in dt.Rows)
					{
						// String.Replace swaps every occurrence: from "ab" and to "x" turn "ab-ab"
						// into "x-x".
						Command.Parameters[0].Value = dr[0].ToString().Replace(from, to);
						Command.Parameters[1].Value = dr[1];
						Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_30", Lang) + "=? WHERE " + MapColumn("P2194_2_27") + "=?";
						Command.ExecuteNonQuery();
					}
					break;
				case "Introduction":
					Command.Parameters.Clear();
					// Introduction binds the search value as VarWChar directly instead of through
					// MapType; the loop then works as in Title.
					Command.Parameters.Add("@P2194_2_47", OleDbType.VarWChar).Value = from;
					OleDbDataAdapter = new OleDbDataAdapter();
					OleDbDataAdapter.SelectCommand = Command;
					dt = new DataTable();
					Command.CommandText = "SELECT " + MapColumn("P2194_2_47", Lang) + "," + MapColumn("P2194_2_27") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_47", Lang) + " LIKE '%' + ? + '%'";
					OleDbDataAdapter.Fill(dt);
					Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27"));
					foreach (DataRow dr in dt.Rows)
					{
						Command.Parameters[0].Value = dr[0].ToString().Replace(from, to);
						Command.Parameters[1].Value = dr[1];
						Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_47", Lang) + "=? WHERE " + MapColumn("P2194_2_27") + "=?";
						Command.ExecuteNonQuery();
					}
					break;
				case "Thumbnail":
					Command.Parameters.Clear();
					// Thumbnail's column is mapped without Lang, unlike the other text properties;
					// otherwise the search and row-by-row update match Title.
					Command.Parameters.Add("@P2194_2_31", MapType("P2194_2_31")).Value = from;
					OleDbDataAdapter = new OleDbDataAdapter();
					OleDbDataAdapter.SelectCommand = Command;
					dt = new DataTable();
					Command.CommandText = "SELECT " + MapColumn("P2194_2_31") + "," + MapColumn("P2194_2_27") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_31") + " LIKE '%' + ? + '%'";
					OleDbDataAdapter.Fill(dt);
					Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27"));
					foreach (DataRow dr in dt.Rows)
					{
						Command.Parameters[0].Value = dr[0].ToString().Replace(from, to);
						Command.Parameters[1].Value = dr[1];
						Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_31") + "=? WHERE " + MapColumn("P2194_2_27") + "=?";
						Command.ExecuteNonQuery();
					}
					break;
				case "Content":
					Command.Parameters.Clear();
					// Content also binds as VarWChar and uses the Lang mapping, then updates each
					// matching row as in Title.
					Command.Parameters.Add("@P2194_2_113", OleDbType.VarWChar).Value = from;
					OleDbDataAdapter = new OleDbDataAdapter();
					OleDbDataAdapter.SelectCommand = Command;
					dt = new DataTable();
					Command.CommandText = "SELECT " + MapColumn("P2194_2_113", Lang) + "," + MapColumn("P2194_2_27") + " FROM " + MapTable("O2194_2") + " WHERE " + MapColumn("P2194_2_113", Lang) + " LIKE '%' + ? + '%'";
					OleDbDataAdapter.Fill(dt);
					Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27"));
					foreach (DataRow dr in dt.Rows)
					{
						Command.Parameters[0].Value = dr[0].ToString().Replace(from, to);
						Command.Parameters[1].Value = dr[1];
						Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + MapColumn("P2194_2_113", Lang) + "=? WHERE " + MapColumn("P2194_2_27") + "=?";
						Command.ExecuteNonQuery();
					}
					break;
			}
		}
		#endregion

		/// <summary>
		/// Explicit IDalBase implementation forwarding to the inherited CheckRight, so setting it
		/// through the interface switches the owner filter used by this class's queries.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get { return base.CheckRight; }
			set { base.CheckRight = value; }
		}

		#region کمک کننده‌ها
		/// <summary>
		/// Data access for O2194_4 rows with the same shared Command and DataReader pattern as
		/// Article but no owner filter. Keyed methods use P2194_4_58 and P2194_4_59, List and
		/// GetRecordCount join O2194_5 on P2194_4_61, and FilterList groups O2194_4 rows per
		/// P2194_4_61 value with their count.
		/// </summary>
		public class Tag : OleDbBase, QuanoRen.ArticleModule.Dal.Article.ITag, IDalBase
		{
			#region اعضای واسط دسترسی به داده‌های عمومی
			/// <summary>
			/// Returns P2194_4_59 for the row whose P2194_4_58 equals guid, or 0 when none matches.
			/// </summary>
			public int GetInnerIDFromGuid(Guid guid)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2194_4_58", MapType("P2194_4_58")).Value = guid;
				Command.CommandText = "SELECT " + MapColumn("P2194_4_59") + " FROM " + MapTable("O2194_4") + " WHERE " + MapColumn("P2194_4_58") + "=?";
				Object o = Command.ExecuteScalar();
				if (o == null)
					return 0;
				return (int)o;
			}

			/// <summary>
			/// Returns P2194_4_58 for the row with P2194_4_59 = id, or Guid.Empty when none
			/// matches.
			/// </summary>
			public Guid GetGuidFromInnerID(object id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2194_4_59", MapType("P2194_4_59")).Value = id;
				Command.CommandText = "SELECT " + MapColumn("P2194_4_58") + " FROM " + MapTable("O2194_4") + " WHERE " + MapColumn("P2194_4_59") + "=?";
				Object o = Command.ExecuteScalar();
				if (o == null)
					return Guid.Empty;
				return (Guid)o;
			}

			/// <summary>
			/// Looks up by P2194_4_58 when id is a Guid and by P2194_4_59 for any other value,
			/// including a string in GUID form. Returns null when nothing matches; columns are read
			/// back in SELECT order.
			/// </summary>
			public Dictionary<string, object> Get(object id)
			{
				Dictionary<string, object> current = new Dictionary<string, object>();
				StringBuilder query = new StringBuilder("SELECT TOP 1");
				query.Append(" " + MapColumn("P2194_4_58"));
				query.Append("," + MapColumn("P2194_4_59"));
				query.Append("," + MapColumn("P2194_4_60"));
				query.Append("," + MapColumn("P2194_4_61"));
				query.Append(" FROM " + MapTable("O2194_4"));
				if (id is Guid)
				{
					Command.CommandText = query + " WHERE " + MapColumn("P2194_4_58") + "=?";
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2194_4_58", MapType("P2194_4_58")).Value = id;
				}
				else
				{
					Command.CommandText = query + " WHERE " + MapColumn("P2194_4_59") + "=?";
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2194_4_59", MapType("P2194_4_59")).Value = id;
				}
				DataReader = Command.ExecuteReader();
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
				DataReader.Read();
				int pos = 0;
				current["P2194_4_58"] = DataReader[pos++];
				current["P2194_4_59"] = DataReader[pos++];
				current["P2194_4_60"] = DataReader[pos++];
				current["P2194_4_61"] = DataReader[pos++];
				DataReader.Close();

				return current;
			}

			/// <summary>
			/// Inserts item exactly as given; unlike Article.Add, no keys are added or converted.
			/// </summary>
			public void Add(Dictionary<string, object> item)
			{
				StringBuilder columns = new StringBuilder();
				StringBuilder parameters = new StringBuilder();
				Command.Parameters.Clear();
				PrepareParameters(columns, parameters, item);
				Command.CommandText = "INSERT INTO " + MapTable("O2194_4") + "(" + columns + ") VALUES(" + parameters + ")";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// The id parameter is added after PrepareParameters so it follows the SET values in
			/// positional order, matching the WHERE ? at the end.
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				StringBuilder updateCommand = new StringBuilder("UPDATE " + MapTable("O2194_4") + " SET ");
				Command.Parameters.Clear();
				PrepareParameters(updateCommand, changes);
				Command.Parameters.Add("@P2194_4_59", MapType("P2194_4_59")).Value = id;
				updateCommand.Append(" WHERE " + MapColumn("P2194_4_59") + "=?");
				Command.CommandText = updateCommand.ToString();
				Command.ExecuteNonQuery();
			}

			public void Delete(int id)
			{
				// Setting CommandText before the parameters is harmless, as nothing runs until
				// ExecuteNonQuery.
				Command.CommandText = "DELETE FROM " + MapTable("O2194_4") + " WHERE " + MapColumn("P2194_4_59") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2194_4_59", MapType("P2194_4_59")).Value = id;
				Command.ExecuteNonQuery();
			}
			#endregion

			#region اعضای واسط دسترسی به داده‌های اختصاصی
			/// <summary>
			/// Removes every O2194_4 row whose P2194_4_60 equals articleID and P2194_4_61 equals
			/// tagID, so repeated pairs are all deleted.
			/// </summary>
			public void Delete(Guid articleID, Guid tagID)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2194_4_60", MapType("P2194_4_60")).Value = articleID;
				Command.Parameters.Add("@P2194_4_61", MapType("P2194_4_61")).Value = tagID;
				Command.CommandText = "DELETE FROM " + MapTable("O2194_4") + " WHERE " + MapColumn("P2194_4_60") + "=? AND " + MapColumn("P2194_4_61") + "=?";
				Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Pages O2194_4 rows joined with O2194_5. Result columns carry P2194_4 names, but
			/// P2194_4_61 and P2194_4_62 take their types from MapCSType of P2194_5_66 and
			/// P2194_5_68, and most values come from O2194_5 columns by position.
			/// </summary>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2194_4_59", MapCSType("P2194_4_59"));
				dt.Columns.Add("P2194_4_61", MapCSType("P2194_5_66"));
				dt.Columns.Add("P2194_4_62", MapCSType("P2194_5_68"));
				dt.Columns.Add("P2194_4_63", MapCSType("P2194_4_63"));
				dt.Columns.Add("P2194_4_123", MapCSType("P2194_4_123"));
				dt.Columns.Add("P2194_4_124", MapCSType("P2194_4_124"));
				dt.Columns.Add("P2194_4_125", MapCSType("P2194_4_125"));

				Command.Parameters.Clear();
				string join = " INNER JOIN " + MapTable("O2194_5") + " AS t ON t." + MapColumn("P2194_5_66") + "=mt." + MapColumn("P2194_4_61");
				StringBuilder whereClause = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					whereClause.Append(" WHERE " + condition);
					// No language test is added here; a given condition goes through
					// ParseCondition with alias mt, and an empty one leaves no WHERE.
					ParseCondition(whereClause, "mt");
				}

				if (!string.IsNullOrEmpty(sort))
					sort = " ORDER BY " + ParseSort(sort, "mt");
				else
					sort = " ORDER BY mt." + MapColumn("P2194_4_59") + " DESC";

				StringBuilder listCommand = new StringBuilder("SELECT");
				if (page > 0 && pageSize > 0)
					listCommand.Append(" TOP " + (page * pageSize));
				listCommand.Append(" mt." + MapColumn("P2194_4_59"));
				listCommand.Append(",mt." + MapColumn("P2194_4_61"));
				listCommand.Append(",t." + MapColumn("P2194_5_68", Lang));
				listCommand.Append(",t." + MapColumn("P2194_5_106"));
				listCommand.Append(",t." + MapColumn("P2194_5_107"));
				listCommand.Append(",t." + MapColumn("P2194_5_108"));
				listCommand.Append(",t." + MapColumn("P2194_5_109"));
				listCommand.Append(",t." + MapColumn("P2194_5_67"));
				listCommand.Append(" FROM " + MapTable("O2194_4") + " AS mt");
				listCommand.Append(join + whereClause + sort);
				Command.CommandText = listCommand.ToString();

				int index = 0;
				int counter = 0;
				// Paging works as in Article.List: TOP page*pageSize, then skip (page-1)*pageSize
				// rows and stop after pageSize; pageSize -1 returns everything fetched.
				int lastNumber = (page - 1) * pageSize;
				DataReader = Command.ExecuteReader();
				while (DataReader.Read())
				{
					if (pageSize != -1)
					{
						if (index < lastNumber)
						{
							index++;
							continue;
						}
						if (counter == pageSize)
							break;
					}
					DataRow item = dt.NewRow();
					int pos = 0;
					item["P2194_4_59"] = DataReader[pos++];
					item["P2194_4_61"] = DataReader[pos++];
					item["P2194_4_62"] = DataReader[pos++];
					item["P2194_4_63"] = DataReader[pos++];
					item["P2194_4_123"] = DataReader[pos++];
					// When t.P2194_5_108 at index 5 is null, t.P2194_5_67 at index 7 is used;
					// index 7 is selected only for this fallback.
					item["P2194_4_124"] = DataReader[pos] == DBNull.Value ? DataReader[7] : DataReader[pos]; pos++;
					item["P2194_4_125"] = DataReader[pos++];
					dt.Rows.Add(item);
					counter++;
				}

				DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Counts with the same inner join and parsed condition as List, so O2194_4 rows
			/// without a matching O2194_5 row are not counted.
			/// </summary>
			public int GetRecordCount(string condition)
			{
				Command.Parameters.Clear();
				String join = " INNER JOIN " + MapTable("O2194_5") + " AS t ON t." + MapColumn("P2194_5_66") + "=mt." + MapColumn("P2194_4_61");
				StringBuilder whereClause = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					whereClause.Append(" WHERE " + condition);
					ParseCondition(whereClause, "mt");
				}
				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2194_4") + " AS mt" + join + whereClause;
				return Convert.ToInt32(Command.ExecuteScalar());
			}

			/// <summary>
			/// Returns one row per distinct P2194_4_61 value that has a matching O2194_5 row, with
			/// the O2194_5 fields and, in P2194_4_65, how many O2194_4 rows share that value.
			/// Example: three O2194_4 rows with the same P2194_4_61 give one result row with count
			/// 3.
			/// </summary>
			public DataTable FilterList(int page, int pageSize, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2194_4_62", MapCSType("P2194_4_62"));
				dt.Columns.Add("P2194_4_63", MapCSType("P2194_4_63"));
				dt.Columns.Add("P2194_4_123", MapCSType("P2194_4_123"));
				dt.Columns.Add("P2194_4_124", MapCSType("P2194_4_124"));
				dt.Columns.Add("P2194_4_125", MapCSType("P2194_4_125"));
				dt.Columns.Add("P2194_4_64", MapCSType("P2194_4_64"));
				dt.Columns.Add("P2194_4_65", MapCSType("P2194_4_65"));

				// Sort names become ordinal positions in the SELECT list: UsedTimes becomes 7, the
				// COUNT(*), and HitCount becomes 6, t.P2194_5_69. Other text in sort passes
				// through unchanged; by default the highest counts come first.
				if (!string.IsNullOrEmpty(sort))
					sort = " ORDER BY " + sort.Replace("UsedTimes", "7").Replace("HitCount", "6");
				else
					sort = " ORDER BY 7 DESC";

				StringBuilder listCommand = new StringBuilder("SELECT");
				if (page > 0 && pageSize > 0)
					listCommand.Append(" TOP " + (page * pageSize));
				listCommand.Append(" t." + MapColumn("P2194_5_68", Lang));
				listCommand.Append(",t." + MapColumn("P2194_5_106"));
				listCommand.Append(",t." + MapColumn("P2194_5_107"));
				listCommand.Append(",t." + MapColumn("P2194_5_108"));
				listCommand.Append(",t." + MapColumn("P2194_5_109"));
				listCommand.Append(",t." + MapColumn("P2194_5_69"));
				listCommand.Append(",COUNT(*)");
				listCommand.Append(",t." + MapColumn("P2194_5_67"));
				// Every selected t column is also listed in GROUP BY, as grouping requires for
				// non-aggregated columns; grouping by vtr.P2194_4_61 keeps one row per value.
				listCommand.Append(" FROM " + MapTable("O2194_4") + " AS vtr INNER JOIN " + MapTable("O2194_5") + " AS t ON t." + MapColumn("P2194_5_66") + "=vtr." + MapColumn("P2194_4_61") + " GROUP BY vtr." + MapColumn("P2194_4_61") + ",t." + MapColumn("P2194_5_68", Lang) + ",t." + MapColumn("P2194_5_106") + ",t." + MapColumn("P2194_5_107") + ",t." + MapColumn("P2194_5_108") + ",t." + MapColumn("P2194_5_109") + ",t." + MapColumn("P2194_5_69") + ",t." + MapColumn("P2194_5_67") + sort);
				Command.CommandText = listCommand.ToString();

				int index = 0;
				int counter = 0;
				int lastNumber = (page - 1) * pageSize;
				DataReader = Command.ExecuteReader();
				while (DataReader.Read())
				{
					if (pageSize != -1)
					{
						if (index < lastNumber)
						{
							index++;
							continue;
						}
						if (counter == pageSize)
							break;
					}
					DataRow item = dt.NewRow();
					int pos = 0;
					item["P2194_4_62"] = DataReader[pos++];
					item["P2194_4_63"] = DataReader[pos++];
					item["P2194_4_123"] = DataReader[pos++];
					// Same fallback as List: a null t.P2194_5_108 at index 3 takes t.P2194_5_67
					// from index 7, the last selected column.
					item["P2194_4_124"] = DataReader[pos] == DBNull.Value ? DataReader[7] : DataReader[pos]; pos++;
					item["P2194_4_125"] = DataReader[pos++];
					item["P2194_4_64"] = DataReader[pos++];
					item["P2194_4_65"] = DataReader[pos++];
					dt.Rows.Add(item);
					counter++;
				}

				DataReader.Close();
				return dt;
			}

			public int GetFilterRecordCount()
			{
				// Counts distinct P2194_4_61 values in O2194_4 directly, without the O2194_5 join
				// that FilterList applies.
				Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P2194_4_61") + " FROM " + MapTable("O2194_4") + ")";
				return Convert.ToInt32(Command.ExecuteScalar());
			}
			#endregion

			/// <summary>
			/// Same forwarding as Article's; none of Tag's queries read CheckRight.
			/// </summary>
			bool IDalBase.CheckRight
			{
				get { return base.CheckRight; }
				set { base.CheckRight = value; }
			}
		}
		#endregion
	}
}
