/*
 * Reads and writes the records of table O2218_13 over OleDb. Through the nested Tag class it also
 * handles the O2218_14 rows that link them to O2218_8 records. Every method works on the Command
 * and DataReader shared through OleDbBase: it clears the parameters, adds them in the order of the
 * ? markers because OleDb binds by position, and closes any reader it opens. When CheckRight is
 * set, AppendSelfLimitation narrows Get, Modify, Delete, List and GetRecordCount. The order
 * columns P2218_13_55 and P2218_13_56 are kept by SetOrder and Move, and Modify first copies
 * changed fields onto O2218_1 and O2218_4 through CopyOnto.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace QuanoRen.PictureModule.OleDb
{
	public class Person : OleDbBase, QuanoRen.PictureModule.Dal.IPerson, IDalBase
	{
		#region IPerson Members

		/// <summary>
		/// Returns 0 when no record has this guid, because ExecuteScalar then gives null.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_13_40", MapType("P2218_13_40")).Value = guid;
			this.Command.CommandText = "SELECT " + MapColumn("P2218_13_41") + " FROM " + MapTable("O2218_13") + " WHERE " + MapColumn("P2218_13_40") + "=?";
			object result = this.Command.ExecuteScalar();
			if (result == null) return 0;
			else return (int)result;
		}

		/// <summary>
		/// Returns Guid.Empty when no record has this inner id.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41")).Value = id;
			this.Command.CommandText = "SELECT " + MapColumn("P2218_13_40") + " FROM " + MapTable("O2218_13") + " WHERE " + MapColumn("P2218_13_41") + "=?";
			object result = this.Command.ExecuteScalar();
			if (result == null) return Guid.Empty;
			else return (Guid)result;
		}

		/// <summary>
		/// Takes an int, a Guid or a string. A string is first matched against P2218_13_293. If
		/// that finds nothing, a GUID-shaped string is turned into a Guid and matched against
		/// P2218_13_40, a digit string is matched against P2218_13_41, and any other string gives
		/// null. Both queries carry the self limitation, so a record outside it reads as not found.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();

			// Left without a WHERE so that the string lookup and the fallback each append their
			// own.
			StringBuilder builder = new StringBuilder("SELECT TOP 1");
			builder.Append(" " + this.MapColumn("P2218_13_40"));
			builder.Append("," + this.MapColumn("P2218_13_41"));
			builder.Append("," + this.MapColumn("P2218_13_45", this.Lang));
			builder.Append("," + this.MapColumn("P2218_13_46", this.Lang));
			builder.Append("," + this.MapColumn("P2218_13_344"));
			builder.Append("," + this.MapColumn("P2218_13_42"));
			builder.Append("," + this.MapColumn("P2218_13_68", this.Lang));
			builder.Append("," + this.MapColumn("P2218_13_296"));
			builder.Append("," + this.MapColumn("P2218_13_297"));
			builder.Append("," + this.MapColumn("P2218_13_298"));
			builder.Append("," + this.MapColumn("P2218_13_299"));
			builder.Append("," + this.MapColumn("P2218_13_44"));
			builder.Append("," + this.MapColumn("P2218_13_72", this.Lang));
			builder.Append("," + this.MapColumn("P2218_13_300"));
			builder.Append("," + this.MapColumn("P2218_13_301"));
			builder.Append("," + this.MapColumn("P2218_13_302"));
			builder.Append("," + this.MapColumn("P2218_13_303"));
			builder.Append("," + this.MapColumn("P2218_13_43"));
			builder.Append("," + this.MapColumn("P2218_13_70", this.Lang));
			builder.Append("," + this.MapColumn("P2218_13_304"));
			builder.Append("," + this.MapColumn("P2218_13_305"));
			builder.Append("," + this.MapColumn("P2218_13_306"));
			builder.Append("," + this.MapColumn("P2218_13_307"));
			builder.Append("," + this.MapColumn("P2218_13_47"));
			builder.Append("," + this.MapColumn("P2218_13_48"));
			builder.Append("," + this.MapColumn("P2218_13_53", this.Lang));
			builder.Append("," + this.MapColumn("P2218_13_59", this.Lang));
			builder.Append("," + this.MapColumn("P2218_13_60", this.Lang));
			builder.Append("," + this.MapColumn("P2218_13_49"));
			builder.Append("," + this.MapColumn("P2218_13_50"));
			builder.Append("," + this.MapColumn("P2218_13_51"));
			builder.Append("," + this.MapColumn("P2218_13_75"));
			builder.Append("," + this.MapColumn("P2218_13_52"));
			builder.Append("," + this.MapColumn("P2218_13_76"));
			builder.Append("," + this.MapColumn("P2218_13_54"));
			builder.Append("," + this.MapColumn("P2218_13_55"));
			builder.Append("," + this.MapColumn("P2218_13_56"));
			builder.Append("," + this.MapColumn("P2218_13_57"));
			builder.Append("," + this.MapColumn("P2218_13_58"));
			builder.Append("," + this.MapColumn("P2218_13_61"));
			builder.Append("," + this.MapColumn("P2218_13_62"));
			builder.Append("," + this.MapColumn("P2218_13_74", this.Lang));
			builder.Append("," + this.MapColumn("P2218_13_308"));
			builder.Append("," + this.MapColumn("P2218_13_309"));
			builder.Append("," + this.MapColumn("P2218_13_310"));
			builder.Append("," + this.MapColumn("P2218_13_311"));
			builder.Append("," + this.MapColumn("P2218_13_291"));
			builder.Append("," + this.MapColumn("P2218_13_292"));
			builder.Append("," + this.MapColumn("P2218_13_293"));
			builder.Append("," + this.MapColumn("P2218_13_294"));
			builder.Append("," + this.MapColumn("P2218_13_295"));
			builder.Append(" FROM " + this.MapTable("O2218_13"));

			bool found = false;
			if (id is string)
			{
				// A copy of builder gets the WHERE, so builder itself stays bare for the fallback
				// query.
				StringBuilder byPage = new StringBuilder(builder + " WHERE " + this.MapColumn("P2218_13_293") + "=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_13_293", MapType("P2218_13_293")).Value = id;
				// Appended after the P2218_13_293 parameter, matching the order of the markers.
				this.AppendSelfLimitation(byPage, "");
				this.Command.CommandText = byPage.ToString();
				this.DataReader = this.Command.ExecuteReader();
				// On a hit the reader stays open before its row, and the shared read below uses
				// it.
				if (this.DataReader.HasRows) found = true;
				else
				{
					this.DataReader.Close();

					if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
						id = new Guid(id.ToString());
					else if (!Regex.IsMatch(id.ToString(), @"^\d+$")) return null;
				}
			}
			if (!found)
			{
				if (id is Guid)
				{
					builder.Append(" WHERE " + this.MapColumn("P2218_13_40") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_13_40", MapType("P2218_13_40")).Value = id;
				}
				else
				{
					builder.Append(" WHERE " + this.MapColumn("P2218_13_41") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41")).Value = id;
				}
				// The self-limitation parameter goes after the id parameter, as its AND follows
				// the id test.
				this.AppendSelfLimitation(builder, "");
				this.Command.CommandText = builder.ToString();
				this.DataReader = this.Command.ExecuteReader();
				if (!this.DataReader.HasRows) { this.DataReader.Close(); return null; }
			}
			// Values are read by position, so each line here must keep the place of its column in
			// the SELECT list above.
			this.DataReader.Read();
			int i = 0;
			item["P2218_13_40"] = this.DataReader[i++];
			item["P2218_13_41"] = this.DataReader[i++];
			item["P2218_13_45"] = this.DataReader[i++];
			item["P2218_13_46"] = this.DataReader[i++];
			item["P2218_13_344"] = this.DataReader[i++];
			// A NULL guid column comes back as Guid.Empty rather than DBNull; the same holds below
			// for P2218_13_44, P2218_13_43, P2218_13_51 and P2218_13_52.
			item["P2218_13_42"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
			i++;
			item["P2218_13_68"] = this.DataReader[i++];
			item["P2218_13_296"] = this.DataReader[i++];
			item["P2218_13_297"] = this.DataReader[i++];
			item["P2218_13_298"] = this.DataReader[i++];
			item["P2218_13_299"] = this.DataReader[i++];
			item["P2218_13_44"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
			i++;
			item["P2218_13_72"] = this.DataReader[i++];
			item["P2218_13_300"] = this.DataReader[i++];
			item["P2218_13_301"] = this.DataReader[i++];
			item["P2218_13_302"] = this.DataReader[i++];
			item["P2218_13_303"] = this.DataReader[i++];
			item["P2218_13_43"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
			i++;
			item["P2218_13_70"] = this.DataReader[i++];
			item["P2218_13_304"] = this.DataReader[i++];
			item["P2218_13_305"] = this.DataReader[i++];
			item["P2218_13_306"] = this.DataReader[i++];
			item["P2218_13_307"] = this.DataReader[i++];
			item["P2218_13_47"] = this.DataReader[i++];
			item["P2218_13_48"] = this.DataReader[i++];
			item["P2218_13_53"] = this.DataReader[i++];
			item["P2218_13_59"] = this.DataReader[i++];
			item["P2218_13_60"] = this.DataReader[i++];
			item["P2218_13_49"] = this.DataReader[i++];
			item["P2218_13_50"] = this.DataReader[i++];
			item["P2218_13_51"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
			i++;
			item["P2218_13_75"] = this.DataReader[i++];
			item["P2218_13_52"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
			i++;
			item["P2218_13_76"] = this.DataReader[i++];
			item["P2218_13_54"] = this.DataReader[i++];
			item["P2218_13_55"] = this.DataReader[i++];
			item["P2218_13_56"] = this.DataReader[i++];
			item["P2218_13_57"] = this.DataReader[i++];
			item["P2218_13_58"] = this.DataReader[i++];
			item["P2218_13_61"] = this.DataReader[i++];
			item["P2218_13_62"] = this.DataReader[i++];
			item["P2218_13_74"] = this.DataReader[i++];
			item["P2218_13_308"] = this.DataReader[i++];
			item["P2218_13_309"] = this.DataReader[i++];
			item["P2218_13_310"] = this.DataReader[i++];
			item["P2218_13_311"] = this.DataReader[i++];
			item["P2218_13_291"] = this.DataReader[i++];
			item["P2218_13_292"] = this.DataReader[i++];
			// An empty P2218_13_293 falls back to column 1, the P2218_13_41 value; CopyOnto uses
			// the same fallback when it searches the lists.
			item["P2218_13_293"] = this.DataReader[i] == DBNull.Value ? this.DataReader[1] : this.DataReader[i];
			i++;
			item["P2218_13_294"] = this.DataReader[i++];
			item["P2218_13_295"] = this.DataReader[i++];

			this.DataReader.Close();
			return item;
		}

		/// <summary>
		/// This changes the caller's dictionary before the INSERT, and item.Add throws if
		/// P2218_13_63 is already set.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			item.Add("P2218_13_63", "|" + this.Lang + "|");
			// P2218_13_64 and P2218_13_65 are not written themselves: SetOrder replaces each with
			// a value for P2218_13_55 or P2218_13_56.
			this.SetOrder(item, "P2218_13_64", "P2218_13_55");
			this.SetOrder(item, "P2218_13_65", "P2218_13_56");

			StringBuilder columns = new StringBuilder();
			StringBuilder values = new StringBuilder();
			this.Command.Parameters.Clear();
			this.PrepareParameters(columns, values, item);
			this.Command.CommandText = "INSERT INTO " + this.MapTable("O2218_13") + "(" + columns + ") VALUES(" + values + ")";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// CopyOnto runs before the UPDATE, so it still reads the record's old P2218_13_293 and can
		/// find the entries that name the person in O2218_1 and O2218_4.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			this.CopyOnto("O2218_1", "P2218_1_86", "P2218_1_114", new string[] { "P2218_1_287", "P2218_1_288", "P2218_1_289", "P2218_1_290" }, id, changes);
			this.CopyOnto("O2218_4", "P2218_4_148", "P2218_4_177", new string[] { "P2218_4_273", "P2218_4_274", "P2218_4_275", "P2218_4_276" }, id, changes);
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_13_63") + " FROM " + this.MapTable("O2218_13") + " WHERE " + this.MapColumn("P2218_13_41") + "=?";
			string lang = Convert.ToString(this.Command.ExecuteScalar());
			// Example: "|a|" with Lang b becomes "|a|b|", so BuildCondition's LIKE "%|b|%" finds
			// the record.
			if (!lang.Contains("|" + this.Lang + "|")) changes["P2218_13_63"] = lang + this.Lang + "|";
			this.SetOrder(changes, "P2218_13_64", "P2218_13_55");
			this.SetOrder(changes, "P2218_13_65", "P2218_13_56");
			StringBuilder builder = new StringBuilder("UPDATE " + this.MapTable("O2218_13") + " SET ");
			this.Command.Parameters.Clear();
			this.PrepareParameters(builder, changes);
			// The id parameter follows the SET parameters, and AppendSelfLimitation adds its
			// parameter last, matching the markers of the WHERE.
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41")).Value = id;
			builder.Append(" WHERE " + this.MapColumn("P2218_13_41") + "=?");
			this.AppendSelfLimitation(builder, "");
			this.Command.CommandText = builder.ToString();
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// With the self limitation on, a record outside it is simply not deleted.
		/// </summary>
		public void Delete(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41")).Value = id;
			StringBuilder builder = new StringBuilder("DELETE FROM " + this.MapTable("O2218_13") + " WHERE " + this.MapColumn("P2218_13_41") + "=?");
			this.AppendSelfLimitation(builder, "");
			this.Command.CommandText = builder.ToString();
			this.Command.ExecuteNonQuery();
		}

		/// <summary>Turns the virtual IsRecommended/IsHeld flag into its order column: the next order, or 0.</summary>
		private void SetOrder(Dictionary<string, object> item, string flag, string order)
		{
			// Nothing happens when the flag is absent, so a Modify that leaves it out keeps the
			// current order.
			if (!item.ContainsKey(flag)) return;
			if (Convert.ToBoolean(item[flag]))
			{
				this.Command.Parameters.Clear();
				// The next order is one past the highest in the whole table. Example: a highest
				// value of 7 gives 8, and an empty or all-NULL column gives 1. A false flag sets
				// the order to 0.
				this.Command.CommandText = "SELECT MAX(" + this.MapColumn(order) + ") + 1 FROM " + this.MapTable("O2218_13");
				object result = this.Command.ExecuteScalar();
				if (result == DBNull.Value || result == null) item[order] = 1;
				else item[order] = result;
			}
			else item[order] = 0;
			// Removed so that PrepareParameters never sees the flag as a column.
			item.Remove(flag);
		}

		/// <summary>A user limited to his own records sees and changes only those.</summary>
		private void AppendSelfLimitation(StringBuilder builder, string alias)
		{
			// Nothing is added unless CheckRight is on, Manager.User is set and its
			// HasSelfLimitation is true; u["ID"] must then parse as a Guid.
			if (this.CheckRight)
			{
				System.Collections.Generic.Dictionary<string, string> u = this.Manager.User;
				if (u != null)
				{
					if (Convert.ToBoolean(u["HasSelfLimitation"]))
					{
						// The condition starts with AND, so the builder must already hold a WHERE.
						// Its parameter goes last, so this must be called after every other
						// parameter has been added.
						builder.Append(" AND " + alias + this.MapColumn("P2218_13_51") + "=?");
						this.Command.Parameters.Add("@P2218_13_51", MapType("P2218_13_51")).Value = new Guid(u["ID"]);
					}
				}
			}
		}

		public void MoveRecommend(int from, int to)
		{
			// P2218_13_55 is the order column that SetOrder fills from P2218_13_64.
			this.Move("P2218_13_55", from, to);
		}

		public void MoveHold(int from, int to)
		{
			// P2218_13_56 is the order column that SetOrder fills from P2218_13_65.
			this.Move("P2218_13_56", from, to);
		}

		/// <summary>Moves record from to the order place of record to, shifting the records between.</summary>
		private void Move(string order, int from, int to)
		{
			if (from == to) return;
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41"));
			this.Command.CommandText = "SELECT " + this.MapColumn(order) + " FROM " + this.MapTable("O2218_13") + " WHERE " + this.MapColumn("P2218_13_41") + "=?";
			this.Command.Parameters["@P2218_13_41"].Value = to;
			// start is the order of record to, and end that of record from. A missing record reads
			// as 0, because Convert.ToInt32 turns null into 0.
			int start = Convert.ToInt32(this.Command.ExecuteScalar());
			// The same command runs twice with only the parameter value changed.
			this.Command.Parameters["@P2218_13_41"].Value = from;
			int end = Convert.ToInt32(this.Command.ExecuteScalar());
			this.Command.Parameters.Clear();
			// Example: to at 3, from at 6: rows at 3, 4 and 5 become 4, 5 and 6, then from takes
			// 3. The range stops before end, so from itself is not shifted.
			if (end > start)
			{
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_13") + " SET " + this.MapColumn(order) + "=" + this.MapColumn(order) + "+1 WHERE " + this.MapColumn(order) + ">=? AND " + this.MapColumn(order) + "<?";
				this.Command.Parameters.Add("@start", MapType(order)).Value = start;
				this.Command.Parameters.Add("@end", MapType(order)).Value = end;
				this.Command.ExecuteNonQuery();
			}
			else if (end == start)
			{
				// When both records share one order value, every row above it moves up one and
				// from takes start+1. Example: both at 4: rows above 4 move up, and from gets 5.
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_13") + " SET " + this.MapColumn(order) + "=" + this.MapColumn(order) + "+1 WHERE " + this.MapColumn(order) + ">?";
				this.Command.Parameters.Add("@start", MapType(order)).Value = start;
				this.Command.ExecuteNonQuery();
				start++;
			}
			else
			{
				// Example: from at 2, to at 5: rows at 3, 4 and 5 become 2, 3 and 4, then from
				// takes 5.
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_13") + " SET " + this.MapColumn(order) + "=" + this.MapColumn(order) + "-1 WHERE " + this.MapColumn(order) + "<=? AND " + this.MapColumn(order) + ">?";
				this.Command.Parameters.Add("@start", MapType(order)).Value = start;
				this.Command.Parameters.Add("@end", MapType(order)).Value = end;
				this.Command.ExecuteNonQuery();
			}
			// These updates cover the whole table; they do not apply the self limitation.
			this.Command.Parameters.Clear();
			this.Command.CommandText = "UPDATE " + this.MapTable("O2218_13") + " SET " + this.MapColumn(order) + "=? WHERE " + this.MapColumn("P2218_13_41") + "=?";
			this.Command.Parameters.Add("@" + order, MapType(order)).Value = start;
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41")).Value = from;
			this.Command.ExecuteNonQuery();
		}

		/// <summary>The WHERE of List and GetRecordCount: the language, the caller's condition, the self limitation.</summary>
		private StringBuilder BuildCondition(string condition)
		{
			this.Command.Parameters.Clear();
			// Columns carry the alias a because List and GetRecordCount query the table AS a.
			StringBuilder builder = new StringBuilder(" WHERE a." + this.MapColumn("P2218_13_63") + " LIKE ?");
			this.Command.Parameters.Add("@P2218_13_63", MapType("P2218_13_63")).Value = "%|" + this.Lang + "|%";
			if (!string.IsNullOrEmpty(condition))
			{
				StringBuilder where = new StringBuilder("(" + condition + ")");
				// Rewrites the first P2218_13_64=true, false, 0 or 1 (any case) into a test on
				// P2218_13_55, since only the order column is stored. Example: "(P2218_13_64=1 AND
				// x)" becomes "(P2218_13_55>0 AND x)", and false or 0 gives P2218_13_55=0. The
				// lookarounds need a start, space or parenthesis before the name and a space,
				// parenthesis or end after the value.
				Match match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2218_13_64\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase);
				if (match.Success)
				{
					where.Remove(match.Index, match.Length);
					if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1") where.Insert(match.Index, "P2218_13_55>0");
					else where.Insert(match.Index, "P2218_13_55=0");
				}
				// Same rewrite for P2218_13_65 onto P2218_13_56; only the first match of each is
				// changed.
				match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2218_13_65\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase);
				if (match.Success)
				{
					where.Remove(match.Index, match.Length);
					if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1") where.Insert(match.Index, "P2218_13_56>0");
					else where.Insert(match.Index, "P2218_13_56=0");
				}
				this.ParseCondition(where, "a");
				builder.Append(" AND " + where);
			}
			// Added after the language and condition parameters, matching where its AND lands in
			// the WHERE.
			this.AppendSelfLimitation(builder, "a.");
			return builder;
		}

		/// <summary>
		/// Pages as Language.List does, with TOP page*pageSize and then skipping (page-1)*pageSize
		/// rows in the reader; page or pageSize -1 returns every row. Example: page 2 with pageSize
		/// 20 gives TOP 40, skips 20 and keeps 20. P2218_13_53, P2218_13_59 and P2218_13_60 are
		/// read by Get but are not part of this list.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("P2218_13_40", MapCSType("P2218_13_40"));
			dt.Columns.Add("P2218_13_41", MapCSType("P2218_13_41"));
			dt.Columns.Add("P2218_13_45", MapCSType("P2218_13_45"));
			dt.Columns.Add("P2218_13_46", MapCSType("P2218_13_46"));
			dt.Columns.Add("P2218_13_344", MapCSType("P2218_13_344"));
			dt.Columns.Add("P2218_13_42", MapCSType("P2218_13_42"));
			dt.Columns.Add("P2218_13_68", MapCSType("P2218_13_68"));
			dt.Columns.Add("P2218_13_296", MapCSType("P2218_13_296"));
			dt.Columns.Add("P2218_13_297", MapCSType("P2218_13_297"));
			dt.Columns.Add("P2218_13_298", MapCSType("P2218_13_298"));
			dt.Columns.Add("P2218_13_299", MapCSType("P2218_13_299"));
			dt.Columns.Add("P2218_13_44", MapCSType("P2218_13_44"));
			dt.Columns.Add("P2218_13_72", MapCSType("P2218_13_72"));
			dt.Columns.Add("P2218_13_300", MapCSType("P2218_13_300"));
			dt.Columns.Add("P2218_13_301", MapCSType("P2218_13_301"));
			dt.Columns.Add("P2218_13_302", MapCSType("P2218_13_302"));
			dt.Columns.Add("P2218_13_303", MapCSType("P2218_13_303"));
			dt.Columns.Add("P2218_13_43", MapCSType("P2218_13_43"));
			dt.Columns.Add("P2218_13_70", MapCSType("P2218_13_70"));
			dt.Columns.Add("P2218_13_304", MapCSType("P2218_13_304"));
			dt.Columns.Add("P2218_13_305", MapCSType("P2218_13_305"));
			dt.Columns.Add("P2218_13_306", MapCSType("P2218_13_306"));
			dt.Columns.Add("P2218_13_307", MapCSType("P2218_13_307"));
			dt.Columns.Add("P2218_13_47", MapCSType("P2218_13_47"));
			dt.Columns.Add("P2218_13_48", MapCSType("P2218_13_48"));
			dt.Columns.Add("P2218_13_49", MapCSType("P2218_13_49"));
			dt.Columns.Add("P2218_13_50", MapCSType("P2218_13_50"));
			dt.Columns.Add("P2218_13_51", MapCSType("P2218_13_51"));
			dt.Columns.Add("P2218_13_75", MapCSType("P2218_13_75"));
			dt.Columns.Add("P2218_13_52", MapCSType("P2218_13_52"));
			dt.Columns.Add("P2218_13_76", MapCSType("P2218_13_76"));
			dt.Columns.Add("P2218_13_54", MapCSType("P2218_13_54"));
			dt.Columns.Add("P2218_13_55", MapCSType("P2218_13_55"));
			dt.Columns.Add("P2218_13_56", MapCSType("P2218_13_56"));
			dt.Columns.Add("P2218_13_57", MapCSType("P2218_13_57"));
			dt.Columns.Add("P2218_13_58", MapCSType("P2218_13_58"));
			dt.Columns.Add("P2218_13_61", MapCSType("P2218_13_61"));
			dt.Columns.Add("P2218_13_62", MapCSType("P2218_13_62"));
			dt.Columns.Add("P2218_13_74", MapCSType("P2218_13_74"));
			dt.Columns.Add("P2218_13_308", MapCSType("P2218_13_308"));
			dt.Columns.Add("P2218_13_309", MapCSType("P2218_13_309"));
			dt.Columns.Add("P2218_13_310", MapCSType("P2218_13_310"));
			dt.Columns.Add("P2218_13_311", MapCSType("P2218_13_311"));
			dt.Columns.Add("P2218_13_291", MapCSType("P2218_13_291"));
			dt.Columns.Add("P2218_13_292", MapCSType("P2218_13_292"));
			dt.Columns.Add("P2218_13_293", MapCSType("P2218_13_293"));
			dt.Columns.Add("P2218_13_294", MapCSType("P2218_13_294"));
			dt.Columns.Add("P2218_13_295", MapCSType("P2218_13_295"));
			// Called before the SELECT is built; the parameters it adds must stay in place for the
			// query below.
			StringBuilder conditionBuilder = this.BuildCondition(condition);
			// Without a sort, the highest inner id comes first.
			if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + this.ParseSort(sort, "a");
			else sort = " ORDER BY a." + this.MapColumn("P2218_13_41") + " DESC";
			StringBuilder selectBuilder = new StringBuilder("SELECT");
			if (page > 0 && pageSize > 0)
			{
				selectBuilder.Append(" TOP " + (page * pageSize));
			}
			selectBuilder.Append(" a." + this.MapColumn("P2218_13_40"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_41"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_45", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_46", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_344"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_42"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_68", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_296"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_297"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_298"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_299"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_44"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_72", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_300"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_301"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_302"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_303"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_43"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_70", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_304"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_305"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_306"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_307"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_47"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_48"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_49"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_50"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_51"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_75"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_52"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_76"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_54"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_55"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_56"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_57"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_58"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_61"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_62"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_74", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_308"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_309"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_310"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_311"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_291"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_292"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_293"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_294"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_13_295"));
			selectBuilder.Append(" FROM " + this.MapTable("O2218_13") + " AS a");
			// The condition's parameters were already added by BuildCondition, and the sort adds
			// none here.
			this.Command.CommandText = selectBuilder.ToString() + conditionBuilder + sort;
			int index = 0;
			int count = 0;
			int start = (page - 1) * pageSize;
			this.DataReader = this.Command.ExecuteReader();
			while (this.DataReader.Read())
			{
				// A page of 0 gives a negative start, so the first pageSize rows are kept without
				// a TOP.
				if (page != -1 && pageSize != -1)
				{
					if (index < start)
					{
						index++;
						continue;
					}
					else if (count == pageSize) break;
				}
				// Read by position, so this must follow the order of selectBuilder, not the order
				// of the table columns.
				DataRow dr = dt.NewRow();
				int i = 0;
				dr["P2218_13_40"] = this.DataReader[i++];
				dr["P2218_13_41"] = this.DataReader[i++];
				dr["P2218_13_45"] = this.DataReader[i++];
				dr["P2218_13_46"] = this.DataReader[i++];
				dr["P2218_13_344"] = this.DataReader[i++];
				dr["P2218_13_42"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
				i++;
				dr["P2218_13_68"] = this.DataReader[i++];
				dr["P2218_13_296"] = this.DataReader[i++];
				dr["P2218_13_297"] = this.DataReader[i++];
				dr["P2218_13_298"] = this.DataReader[i++];
				dr["P2218_13_299"] = this.DataReader[i++];
				dr["P2218_13_44"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
				i++;
				dr["P2218_13_72"] = this.DataReader[i++];
				dr["P2218_13_300"] = this.DataReader[i++];
				dr["P2218_13_301"] = this.DataReader[i++];
				dr["P2218_13_302"] = this.DataReader[i++];
				dr["P2218_13_303"] = this.DataReader[i++];
				dr["P2218_13_43"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
				i++;
				dr["P2218_13_70"] = this.DataReader[i++];
				dr["P2218_13_304"] = this.DataReader[i++];
				dr["P2218_13_305"] = this.DataReader[i++];
				dr["P2218_13_306"] = this.DataReader[i++];
				dr["P2218_13_307"] = this.DataReader[i++];
				dr["P2218_13_47"] = this.DataReader[i++];
				dr["P2218_13_48"] = this.DataReader[i++];
				dr["P2218_13_49"] = this.DataReader[i++];
				dr["P2218_13_50"] = this.DataReader[i++];
				dr["P2218_13_51"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
				i++;
				dr["P2218_13_75"] = this.DataReader[i++];
				dr["P2218_13_52"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
				i++;
				dr["P2218_13_76"] = this.DataReader[i++];
				dr["P2218_13_54"] = this.DataReader[i++];
				dr["P2218_13_55"] = this.DataReader[i++];
				dr["P2218_13_56"] = this.DataReader[i++];
				dr["P2218_13_57"] = this.DataReader[i++];
				dr["P2218_13_58"] = this.DataReader[i++];
				dr["P2218_13_61"] = this.DataReader[i++];
				dr["P2218_13_62"] = this.DataReader[i++];
				dr["P2218_13_74"] = this.DataReader[i++];
				dr["P2218_13_308"] = this.DataReader[i++];
				dr["P2218_13_309"] = this.DataReader[i++];
				dr["P2218_13_310"] = this.DataReader[i++];
				dr["P2218_13_311"] = this.DataReader[i++];
				dr["P2218_13_291"] = this.DataReader[i++];
				dr["P2218_13_292"] = this.DataReader[i++];
				dr["P2218_13_293"] = this.DataReader[i] == DBNull.Value ? this.DataReader[1] : this.DataReader[i];
				i++;
				dr["P2218_13_294"] = this.DataReader[i++];
				dr["P2218_13_295"] = this.DataReader[i++];
				dt.Rows.Add(dr);
				count++;
			}
			this.DataReader.Close();
			return dt;
		}

		/// <summary>
		/// Uses the same condition and alias as List, so the count matches the full unpaged list.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			StringBuilder builder = this.BuildCondition(condition);
			this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O2218_13") + " AS a" + builder;
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		/// <summary>
		/// Adds one in a single UPDATE instead of reading the count and writing it back.
		/// </summary>
		public void IncrementHitCount(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41")).Value = id;
			this.Command.CommandText = "UPDATE " + this.MapTable("O2218_13") + " SET " + this.MapColumn("P2218_13_54") + "=" + this.MapColumn("P2218_13_54") + "+1 WHERE " + this.MapColumn("P2218_13_41") + "=?";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Convert.ToInt32 turns a missing row, where ExecuteScalar gives null, into 0.
		/// </summary>
		public int GetHitCount(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_13_54") + " FROM " + this.MapTable("O2218_13") + " WHERE " + this.MapColumn("P2218_13_41") + "=?";
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		/// <summary>
		/// Same pattern on P2218_13_57.
		/// </summary>
		public void IncrementUp(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41")).Value = id;
			this.Command.CommandText = "UPDATE " + this.MapTable("O2218_13") + " SET " + this.MapColumn("P2218_13_57") + "=" + this.MapColumn("P2218_13_57") + "+1 WHERE " + this.MapColumn("P2218_13_41") + "=?";
			this.Command.ExecuteNonQuery();
		}

		public int GetUp(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_13_57") + " FROM " + this.MapTable("O2218_13") + " WHERE " + this.MapColumn("P2218_13_41") + "=?";
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		/// <summary>
		/// Same pattern on P2218_13_58.
		/// </summary>
		public void IncrementDown(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41")).Value = id;
			this.Command.CommandText = "UPDATE " + this.MapTable("O2218_13") + " SET " + this.MapColumn("P2218_13_58") + "=" + this.MapColumn("P2218_13_58") + "+1 WHERE " + this.MapColumn("P2218_13_41") + "=?";
			this.Command.ExecuteNonQuery();
		}

		public int GetDown(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_13_58") + " FROM " + this.MapTable("O2218_13") + " WHERE " + this.MapColumn("P2218_13_41") + "=?";
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		/// <summary>
		/// property names a field, not a column; a name that matches none of the five cases does
		/// nothing.
		/// </summary>
		public void Replace(string property, string from, string to)
		{
			switch (property)
			{
				case "RegionID":
					this.Command.Parameters.Clear();
					// new Guid(to) throws a FormatException when to is not a GUID string.
					this.Command.Parameters.Add("@P2218_10_17", MapType("P2218_10_17")).Value = new Guid(to);
					// Reads the O2218_10 record with guid to, including one column mapped with
					// Lang, to copy its values onto the persons.
					this.Command.CommandText = "SELECT " + this.MapColumn("P2218_10_20", this.Lang) + "," + this.MapColumn("P2218_10_334") + "," + this.MapColumn("P2218_10_335") + "," + this.MapColumn("P2218_10_336") + "," + this.MapColumn("P2218_10_337") + " FROM " + MapTable("O2218_10") + " WHERE " + this.MapColumn("P2218_10_17") + "=?";
					this.DataReader = this.Command.ExecuteReader();
					this.DataReader.Read();
					object p2218_13_68_value = this.DataReader[0];
					object p2218_13_296_value = this.DataReader[1];
					object p2218_13_297_value = this.DataReader[2];
					object p2218_13_298_value = this.DataReader[3];
					object p2218_13_299_value = this.DataReader[4];
					this.DataReader.Close();
					this.Command.Parameters.Clear();
					// The same parameter name appears twice. OleDb binds by position, so the first
					// is the new P2218_13_42 in SET and the last is the old one in the WHERE.
					this.Command.Parameters.Add("@P2218_13_42", MapType("P2218_13_42")).Value = new Guid(to);
					this.Command.Parameters.Add("@P2218_13_68", MapType("P2218_13_68")).Value = p2218_13_68_value;
					this.Command.Parameters.Add("@P2218_13_296", MapType("P2218_13_296")).Value = p2218_13_296_value;
					this.Command.Parameters.Add("@P2218_13_297", MapType("P2218_13_297")).Value = p2218_13_297_value;
					this.Command.Parameters.Add("@P2218_13_298", MapType("P2218_13_298")).Value = p2218_13_298_value;
					this.Command.Parameters.Add("@P2218_13_299", MapType("P2218_13_299")).Value = p2218_13_299_value;
					this.Command.Parameters.Add("@P2218_13_42", MapType("P2218_13_42")).Value = new Guid(from);
					// Every record that holds the old P2218_13_42 gets the new one together with
					// the copied region values.
					this.Command.CommandText = "UPDATE " + this.MapTable("O2218_13") + " SET " + this.MapColumn("P2218_13_42") + "=?," + this.MapColumn("P2218_13_68", this.Lang) + "=?," + this.MapColumn("P2218_13_296") + "=?," + this.MapColumn("P2218_13_297") + "=?," + this.MapColumn("P2218_13_298") + "=?," + this.MapColumn("P2218_13_299") + "=? WHERE " + this.MapColumn("P2218_13_42") + "=?";
					this.Command.ExecuteNonQuery();
					break;

				case "Name":
					// Name and Description are mapped with Lang; Picture and Thumbnail are not.
					this.ReplaceText("P2218_13_45", true, from, to);
					break;

				case "Description":
					this.ReplaceText("P2218_13_53", true, from, to);
					break;

				case "Picture":
					this.ReplaceText("P2218_13_47", false, from, to);
					break;

				case "Thumbnail":
					this.ReplaceText("P2218_13_48", false, from, to);
					break;
			}
		}

		/// <summary>Copies a changed name and page fields of the person onto the lists of the records (albums, pictures) that name the person.</summary>
		private void CopyOnto(string table, string idColumn, string nameColumn, string[] pageColumns, int id, Dictionary<string, object> changes)
		{
			// The changes keys CopyOnto reacts to. The name key carries Lang as a suffix, and
			// position c here pairs with columns[c] below.
			string[] personColumns = { "P2218_13_45" + this.Lang, "P2218_13_291", "P2218_13_292", "P2218_13_293", "P2218_13_294" };
			bool changed = false;
			foreach (string key in personColumns) if (changes.ContainsKey(key)) changed = true;
			if (!changed) return;
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41")).Value = id;
			// The stored P2218_13_293 is the entry that names this person in the target lists; an
			// empty value falls back to the inner id, as in Get.
			this.Command.CommandText = "SELECT TOP 1 " + this.MapColumn("P2218_13_293") + " FROM " + this.MapTable("O2218_13") + " WHERE " + this.MapColumn("P2218_13_41") + "=?";
			string person = Convert.ToString(this.Command.ExecuteScalar());
			if (person == "")
				person = id.ToString();
			string[] columns = { this.MapColumn(nameColumn, this.Lang), this.MapColumn(pageColumns[0]), this.MapColumn(pageColumns[1]), this.MapColumn(pageColumns[2]), this.MapColumn(pageColumns[3]) };
			// Fill loads every matching row into a DataTable first, so the same Command can then
			// run the UPDATEs.
			OleDbDataAdapter adapter = new OleDbDataAdapter();
			adapter.SelectCommand = this.Command;
			DataTable dt = new DataTable();
			this.Command.Parameters.Clear();
			// The LIKE is only a coarse filter; the exact entry is found by splitting below.
			this.Command.Parameters.Add("@" + pageColumns[2], MapType(pageColumns[2])).Value = "%|" + person + "|%";
			this.Command.CommandText = "SELECT " + this.MapColumn(idColumn) + "," + string.Join(",", columns) + " FROM " + this.MapTable(table) + " WHERE " + this.MapColumn(pageColumns[2]) + " LIKE ?";
			adapter.Fill(dt);
			foreach (DataRow row in dt.Rows)
			{
				// row[4] is the pageColumns[2] list, since row[0] is the id and row[1] the name
				// list. Example: "|a|b|c|" splits into "", "a", "b", "c", "", so person b has
				// index 2.
				int index = Array.IndexOf(row[4].ToString().Split('|'), person);
				if (index < 0) continue;
				StringBuilder builder = new StringBuilder();
				this.Command.Parameters.Clear();
				for (int c = 0; c < personColumns.Length; c++)
				{
					if (!changes.ContainsKey(personColumns[c])) continue;
					string[] parts = row[c + 1].ToString().Split('|');
					// Only entry index of each changed list is overwritten, and a list too short
					// to have it is written back unchanged. Example: the name list "|X|Y|Z|" with
					// index 2 and the new name W becomes "|X|W|Z|".
					if (index < parts.Length) parts[index] = Convert.ToString(changes[personColumns[c]]);
					if (builder.Length > 0) builder.Append(",");
					builder.Append(columns[c] + "=?");
					// c of 0 maps to nameColumn, and c of 1 to 4 maps to pageColumns[0] to [3],
					// following the order of personColumns.
					this.Command.Parameters.Add("@" + columns[c], MapType(c == 0 ? nameColumn : pageColumns[c - 1])).Value = string.Join("|", parts);
				}
				// The id parameter goes last to match the WHERE marker.
				this.Command.Parameters.Add("@" + idColumn, MapType(idColumn)).Value = row[0];
				this.Command.CommandText = "UPDATE " + this.MapTable(table) + " SET " + builder + " WHERE " + this.MapColumn(idColumn) + "=?";
				this.Command.ExecuteNonQuery();
			}
		}

		/// <summary>Replaces from by to in a text column of every record that holds it.</summary>
		private void ReplaceText(string column, bool lang, string from, string to)
		{
			// The lang flag tells whether the column is mapped with Lang.
			string mapped = lang ? this.MapColumn(column, this.Lang) : this.MapColumn(column);
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@" + column, MapType(column)).Value = "%" + from + "%";
			OleDbDataAdapter adapter = new OleDbDataAdapter();
			adapter.SelectCommand = this.Command;
			DataTable dt = new DataTable();
			this.Command.CommandText = "SELECT " + mapped + "," + this.MapColumn("P2218_13_41") + " FROM " + this.MapTable("O2218_13") + " WHERE " + mapped + " LIKE ?";
			adapter.Fill(dt);
			// After Fill, Parameters[0] is reused for the new text and Parameters[1] holds the id,
			// in the order of the UPDATE markers.
			this.Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41"));
			foreach (DataRow row in dt.Rows)
			{
				// string.Replace swaps every occurrence. Example: from "old" and to "new" turn
				// "old and old" into "new and new".
				this.Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
				this.Command.Parameters[1].Value = row[1];
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_13") + " SET " + mapped + "=? WHERE " + this.MapColumn("P2218_13_41") + "=?";
				this.Command.ExecuteNonQuery();
			}
		}

		bool IDalBase.CheckRight
		{
			// Forwards to the CheckRight of OleDbBase, which AppendSelfLimitation reads.
			get { return base.CheckRight; }
			set { base.CheckRight = value; }
		}

		#endregion

		#region Classes

		/// <summary>
		/// Reads and writes O2218_14 rows, each holding a P2218_14_34 and a P2218_14_35 guid, which
		/// Delete(Guid, Guid) names personID and tagID; List and FilterList join O2218_8 on
		/// P2218_14_35.
		/// </summary>
		public class Tag : OleDbBase, QuanoRen.PictureModule.Dal.Person.ITag, IDalBase
		{
			#region ITag Members

			public int GetInnerIDFromGuid(Guid guid)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_14_32", MapType("P2218_14_32")).Value = guid;
				this.Command.CommandText = "SELECT " + MapColumn("P2218_14_33") + " FROM " + MapTable("O2218_14") + " WHERE " + MapColumn("P2218_14_32") + "=?";
				object result = this.Command.ExecuteScalar();
				if (result == null) return 0;
				else return (int)result;
			}

			public Guid GetGuidFromInnerID(object id)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_14_33", MapType("P2218_14_33")).Value = id;
				this.Command.CommandText = "SELECT " + MapColumn("P2218_14_32") + " FROM " + MapTable("O2218_14") + " WHERE " + MapColumn("P2218_14_33") + "=?";
				object result = this.Command.ExecuteScalar();
				if (result == null) return Guid.Empty;
				else return (Guid)result;
			}

			/// <summary>
			/// Unlike the outer Get, there is no string lookup and no self limitation: a Guid is
			/// matched against P2218_14_32 and any other value against P2218_14_33.
			/// </summary>
			public Dictionary<string, object> Get(object id)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();

				StringBuilder builder = new StringBuilder("SELECT TOP 1");
				builder.Append(" " + MapColumn("P2218_14_32"));
				builder.Append("," + MapColumn("P2218_14_33"));
				builder.Append("," + MapColumn("P2218_14_34"));
				builder.Append("," + MapColumn("P2218_14_35"));
				builder.Append(" FROM " + MapTable("O2218_14"));

				if (id is Guid)
				{
					builder.Append(" WHERE " + MapColumn("P2218_14_32") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_14_32", MapType("P2218_14_32")).Value = id;
				}
				else
				{
					builder.Append(" WHERE " + MapColumn("P2218_14_33") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_14_33", MapType("P2218_14_33")).Value = id;
				}
				this.Command.CommandText = builder.ToString();
				this.DataReader = this.Command.ExecuteReader();
				if (!this.DataReader.HasRows) { this.DataReader.Close(); return null; }
				this.DataReader.Read();
				int i = 0;
				item["P2218_14_32"] = this.DataReader[i++];
				item["P2218_14_33"] = this.DataReader[i++];
				item["P2218_14_34"] = this.DataReader[i++];
				item["P2218_14_35"] = this.DataReader[i++];

				this.DataReader.Close();
				return item;
			}

			public void Add(Dictionary<string, object> item)
			{
				this.Command.Parameters.Clear();
				StringBuilder columns = new StringBuilder();
				StringBuilder values = new StringBuilder();
				// item goes straight into the INSERT, with no language marker and no order
				// columns.
				this.PrepareParameters(columns, values, item);
				this.Command.CommandText = "INSERT INTO " + MapTable("O2218_14") + "(" + columns + ") VALUES(" + values + ")";
				this.Command.ExecuteNonQuery();
			}

			public void Modify(int id, Dictionary<string, object> changes)
			{
				StringBuilder builder = new StringBuilder("UPDATE " + MapTable("O2218_14") + " SET ");
				this.Command.Parameters.Clear();
				this.PrepareParameters(builder, changes);
				this.Command.Parameters.Add("@P2218_14_33", MapType("P2218_14_33")).Value = id;
				builder.Append(" WHERE " + MapColumn("P2218_14_33") + "=?");
				this.Command.CommandText = builder.ToString();
				this.Command.ExecuteNonQuery();
			}

			public void Delete(int id)
			{
				this.Command.CommandText = "DELETE FROM " + MapTable("O2218_14") + " WHERE " + MapColumn("P2218_14_33") + "=?";
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_14_33", MapType("P2218_14_33")).Value = id;
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Removes every row for this pair of guids.
			/// </summary>
			public void Delete(Guid personID, Guid tagID)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_14_34", MapType("P2218_14_34")).Value = personID;
				this.Command.Parameters.Add("@P2218_14_35", MapType("P2218_14_35")).Value = tagID;
				this.Command.CommandText = "DELETE FROM " + MapTable("O2218_14") + " WHERE " + MapColumn("P2218_14_34") + "=? AND " + MapColumn("P2218_14_35") + "=?";
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Rows come from an inner join with O2218_8, so links whose P2218_14_35 has no O2218_8
			/// row are left out. The result columns carry P2218_14 names but hold O2218_8 values.
			/// </summary>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2218_14_33", MapCSType("P2218_14_33"));
				dt.Columns.Add("P2218_14_35", MapCSType("P2218_14_35"));
				dt.Columns.Add("P2218_14_36", MapCSType("P2218_14_36"));
				dt.Columns.Add("P2218_14_37", MapCSType("P2218_14_37"));
				dt.Columns.Add("P2218_14_364", MapCSType("P2218_14_364"));
				dt.Columns.Add("P2218_14_365", MapCSType("P2218_14_365"));
				dt.Columns.Add("P2218_14_366", MapCSType("P2218_14_366"));
				this.Command.Parameters.Clear();

				// mt is the alias of O2218_14 and t that of O2218_8; the condition and the sort
				// are parsed with mt.
				string join = " INNER JOIN " + MapTable("O2218_8") + " AS t ON t." + MapColumn("P2218_8_212") + "=mt." + MapColumn("P2218_14_35");

				StringBuilder conditionBuilder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					conditionBuilder.Append(" WHERE " + condition);
					ParseCondition(conditionBuilder, "mt");
				}

				if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + this.ParseSort(sort, "mt");
				else sort = " ORDER BY mt." + this.MapColumn("P2218_14_33") + " DESC";


				StringBuilder selectBuilder = new StringBuilder("SELECT");
				// Paging works as in the outer List, with TOP page*pageSize and then skipping in
				// the reader.
				if (page > 0 && pageSize > 0)
				{
					selectBuilder.Append(" TOP " + (page * pageSize));
				}

				selectBuilder.Append(" mt." + this.MapColumn("P2218_14_33"));
				selectBuilder.Append(",mt." + this.MapColumn("P2218_14_35"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_214", this.Lang));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_326"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_327"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_328"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_329"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_213"));

				selectBuilder.Append(" FROM " + this.MapTable("O2218_14") + " AS mt");

				selectBuilder.Append(join + conditionBuilder + sort);


				this.Command.CommandText = selectBuilder.ToString();
				int index = 0;
				int count = 0;
				int start = (page - 1) * pageSize;

				this.DataReader = this.Command.ExecuteReader();
				while (this.DataReader.Read())
				{
					if (page != -1 && pageSize != -1)
					{
						if (index < start)
						{
							index++;
							continue;
						}
						else if (count == pageSize) break;
					}

					DataRow dr = dt.NewRow();
					int i = 0;

					dr["P2218_14_33"] = this.DataReader[i++];
					dr["P2218_14_35"] = this.DataReader[i++];
					dr["P2218_14_36"] = this.DataReader[i++];
					dr["P2218_14_37"] = this.DataReader[i++];
					dr["P2218_14_364"] = this.DataReader[i++];
					// An empty P2218_8_328 falls back to reader column 7, the P2218_8_213 value;
					// that column is selected last and is used only here.
					dr["P2218_14_365"] = this.DataReader[i] == DBNull.Value ? this.DataReader[7] : this.DataReader[i];
					i++;
					dr["P2218_14_366"] = this.DataReader[i++];

					dt.Rows.Add(dr);
					count++;
				}

				this.DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Uses the same join and condition as List, so the count matches the full unpaged
			/// list.
			/// </summary>
			public int GetRecordCount(string condition)
			{
				this.Command.Parameters.Clear();

				string join = " INNER JOIN " + MapTable("O2218_8") + " AS t ON t." + MapColumn("P2218_8_212") + "=mt." + MapColumn("P2218_14_35");

				StringBuilder builder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					builder.Append(" WHERE " + condition);
					ParseCondition(builder, "mt");
				}

				this.Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_14") + " AS mt" + join + builder;
				return Convert.ToInt32(this.Command.ExecuteScalar());
			}

			/// <summary>
			/// Groups the links by P2218_14_35 and returns, for each linked record, its O2218_8
			/// fields, with P2218_8_215 as P2218_14_38 and the number of links as P2218_14_39.
			/// Paging works as in List.
			/// </summary>
			public DataTable FilterList(int page, int pageSize, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2218_14_36", MapCSType("P2218_14_36"));
				dt.Columns.Add("P2218_14_37", MapCSType("P2218_14_37"));
				dt.Columns.Add("P2218_14_364", MapCSType("P2218_14_364"));
				dt.Columns.Add("P2218_14_365", MapCSType("P2218_14_365"));
				dt.Columns.Add("P2218_14_366", MapCSType("P2218_14_366"));
				dt.Columns.Add("P2218_14_38", MapCSType("P2218_14_38"));
				dt.Columns.Add("P2218_14_39", MapCSType("P2218_14_39"));

				// Without a sort, position 7 DESC puts the records with the most links first.
				if (!string.IsNullOrEmpty(sort))
				{
					// Sort names become positions in the SELECT list: UsedTimes becomes 7, the
					// COUNT(*), and HitCount becomes 6, P2218_8_215. The replacement is
					// case-sensitive. Example: "UsedTimes desc, HitCount" becomes "7 desc, 6".
					sort = sort.Replace("UsedTimes", "7").Replace("HitCount" ,"6");
					// After the replacement, only positions with an optional asc or desc,
					// separated by commas, are accepted, and anything else throws
					// ArgumentException. Example: "7 desc, 6" passes, while "usedtimes" stays as
					// it is and throws.
					if (!Regex.IsMatch(sort, @"^\s*\d+(\s+(asc|desc))?(\s*,\s*\d+(\s+(asc|desc))?)*\s*$", RegexOptions.IgnoreCase))
						throw new ArgumentException("Invalid sort expression.", "sort");
					sort = " ORDER BY " + sort;
				}
				else sort = " ORDER BY 7 DESC";


				StringBuilder selectBuilder = new StringBuilder("SELECT");
				if (page > 0 && pageSize > 0)
				{
					selectBuilder.Append(" TOP " + (page * pageSize));
				}

				selectBuilder.Append(" t." + this.MapColumn("P2218_8_214", this.Lang));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_326"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_327"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_328"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_329"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_215"));
				selectBuilder.Append(",COUNT(*)");
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_213"));

				// Every selected t column is also in the GROUP BY, so they can be selected next to
				// COUNT(*).
				selectBuilder.Append(" FROM " + this.MapTable("O2218_14") + " AS vtr INNER JOIN " + this.MapTable("O2218_8") + " AS t ON t." + this.MapColumn("P2218_8_212") + "=vtr." + this.MapColumn("P2218_14_35") + " GROUP BY vtr." + this.MapColumn("P2218_14_35") + ",t." + this.MapColumn("P2218_8_214", this.Lang) + ",t." + this.MapColumn("P2218_8_326") + ",t." + this.MapColumn("P2218_8_327") + ",t." + this.MapColumn("P2218_8_328") + ",t." + this.MapColumn("P2218_8_329") + ",t." + this.MapColumn("P2218_8_215") + ",t." + this.MapColumn("P2218_8_213") + sort);


				this.Command.CommandText = selectBuilder.ToString();
				int index = 0;
				int count = 0;
				int start = (page - 1) * pageSize;

				this.DataReader = this.Command.ExecuteReader();
				while (this.DataReader.Read())
				{
					if (page != -1 && pageSize != -1)
					{
						if (index < start)
						{
							index++;
							continue;
						}
						else if (count == pageSize) break;
					}

					DataRow dr = dt.NewRow();
					int i = 0;

					dr["P2218_14_36"] = this.DataReader[i++];
					dr["P2218_14_37"] = this.DataReader[i++];
					dr["P2218_14_364"] = this.DataReader[i++];
					// Same fallback as List: an empty P2218_8_328 takes the P2218_8_213 value from
					// column 7.
					dr["P2218_14_365"] = this.DataReader[i] == DBNull.Value ? this.DataReader[7] : this.DataReader[i];
					i++;
					dr["P2218_14_366"] = this.DataReader[i++];
					dr["P2218_14_38"] = this.DataReader[i++];
					dr["P2218_14_39"] = this.DataReader[i++];

					dt.Rows.Add(dr);
					count++;
				}

				this.DataReader.Close();
				return dt;
			}

			public int GetFilterRecordCount()
			{
				// Counts the distinct P2218_14_35 values, which is the number of groups FilterList
				// can return across all pages.
				this.Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + this.MapColumn("P2218_14_35") + " FROM " + this.MapTable("O2218_14") + ")";
				return Convert.ToInt32(this.Command.ExecuteScalar());
			}

			#endregion

			bool IDalBase.CheckRight
			{
				// Forwards to the CheckRight of OleDbBase.
				get { return base.CheckRight; }
				set { base.CheckRight = value; }
			}
		}


		#endregion
	}
}
