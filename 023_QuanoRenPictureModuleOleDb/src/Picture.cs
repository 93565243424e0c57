/*
 * Reads and writes picture records in the O2218_4 table through OLE DB, and the link rows that tie
 * pictures to albums, persons and tags through nested classes for O2218_6, O2218_16 and O2218_5.
 * The inherited MapTable and MapColumn turn logical keys such as P2218_4_148 into real table and
 * column names, with a language argument for per-language columns. The dictionaries and DataTables
 * handed back are keyed by the logical names. Each class works on the Command and DataReader it
 * inherits, so statements reset the parameters before they are built, close the reader before the
 * command runs again, and add parameters in the order of their positional ? markers. Picture
 * records also carry a pipe-delimited list of languages, two order columns set from flags, and an
 * optional restriction to the current user's own records.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace QuanoRen.PictureModule.OleDb
{
	/// <summary>
	/// Data access for picture records in O2218_4, plus the nested link-table classes. Per-language
	/// columns are read and written through this.Lang, so one instance works in one language at a
	/// time.
	/// </summary>
	public class Picture : OleDbBase, QuanoRen.PictureModule.Dal.IPicture, IDalBase
	{
		#region IPicture Members

		/// <summary>
		/// Maps a record's GUID key P2218_4_147 to its numeric key P2218_4_148. When no row
		/// matches, ExecuteScalar gives null and the method returns 0. Otherwise the cast needs the
		/// provider to return the column as an int.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_4_147", MapType("P2218_4_147")).Value = guid;
			this.Command.CommandText = "SELECT " + MapColumn("P2218_4_148") + " FROM " + MapTable("O2218_4") + " WHERE " + MapColumn("P2218_4_147") + "=?";
			object result = this.Command.ExecuteScalar();
			// 0 serves as the not-found value, so callers can't tell it apart from a record whose
			// key really is 0.
			if (result == null) return 0;
			else return (int)result;
		}

		/// <summary>
		/// The reverse of GetInnerIDFromGuid. id is bound as given, so an int or a numeric string
		/// both work if the provider can convert it. Guid.Empty means no row matched.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = id;
			this.Command.CommandText = "SELECT " + MapColumn("P2218_4_147") + " FROM " + MapTable("O2218_4") + " WHERE " + MapColumn("P2218_4_148") + "=?";
			object result = this.Command.ExecuteScalar();
			if (result == null) return Guid.Empty;
			else return (Guid)result;
		}

		/// <summary>
		/// Fetches one record as a dictionary keyed by logical column names, or null when nothing
		/// matches. A string id is tried first as a P2218_4_261 value and then parsed. A Guid id
		/// selects by P2218_4_147, and any other value selects by P2218_4_148. The owner
		/// restriction from AppendSelfLimitation applies to every lookup path.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();

			// The SELECT list order is the read order below. The value at each reader index is
			// stored under the key at the same position. Adding, removing or moving a column here
			// needs the same change in the reads after DataReader.Read, or values land under the
			// wrong keys.
			StringBuilder builder = new StringBuilder("SELECT TOP 1");
			builder.Append(" " + this.MapColumn("P2218_4_147"));
			builder.Append("," + this.MapColumn("P2218_4_148"));
			// Columns mapped with this.Lang resolve to the variant for the current language, so
			// the item holds that language's text only.
			builder.Append("," + this.MapColumn("P2218_4_149", this.Lang));
			builder.Append("," + this.MapColumn("P2218_4_264"));
			builder.Append("," + this.MapColumn("P2218_4_150"));
			builder.Append("," + this.MapColumn("P2218_4_173", this.Lang));
			builder.Append("," + this.MapColumn("P2218_4_265"));
			builder.Append("," + this.MapColumn("P2218_4_266"));
			builder.Append("," + this.MapColumn("P2218_4_267"));
			builder.Append("," + this.MapColumn("P2218_4_268"));
			builder.Append("," + this.MapColumn("P2218_4_151"));
			builder.Append("," + this.MapColumn("P2218_4_152"));
			builder.Append("," + this.MapColumn("P2218_4_153", this.Lang));
			builder.Append("," + this.MapColumn("P2218_4_164", this.Lang));
			builder.Append("," + this.MapColumn("P2218_4_165", this.Lang));
			builder.Append("," + this.MapColumn("P2218_4_154"));
			builder.Append("," + this.MapColumn("P2218_4_155"));
			builder.Append("," + this.MapColumn("P2218_4_156"));
			builder.Append("," + this.MapColumn("P2218_4_180"));
			builder.Append("," + this.MapColumn("P2218_4_157"));
			builder.Append("," + this.MapColumn("P2218_4_181"));
			builder.Append("," + this.MapColumn("P2218_4_158"));
			builder.Append("," + this.MapColumn("P2218_4_159"));
			builder.Append("," + this.MapColumn("P2218_4_160"));
			builder.Append("," + this.MapColumn("P2218_4_161"));
			builder.Append("," + this.MapColumn("P2218_4_162"));
			builder.Append("," + this.MapColumn("P2218_4_163"));
			builder.Append("," + this.MapColumn("P2218_4_166"));
			builder.Append("," + this.MapColumn("P2218_4_167"));
			builder.Append("," + this.MapColumn("P2218_4_179", this.Lang));
			builder.Append("," + this.MapColumn("P2218_4_269"));
			builder.Append("," + this.MapColumn("P2218_4_270"));
			builder.Append("," + this.MapColumn("P2218_4_271"));
			builder.Append("," + this.MapColumn("P2218_4_272"));
			builder.Append("," + this.MapColumn("P2218_4_177", this.Lang));
			builder.Append("," + this.MapColumn("P2218_4_273"));
			builder.Append("," + this.MapColumn("P2218_4_274"));
			builder.Append("," + this.MapColumn("P2218_4_275"));
			builder.Append("," + this.MapColumn("P2218_4_276"));
			builder.Append("," + this.MapColumn("P2218_4_175", this.Lang));
			builder.Append("," + this.MapColumn("P2218_4_277"));
			builder.Append("," + this.MapColumn("P2218_4_278"));
			builder.Append("," + this.MapColumn("P2218_4_279"));
			builder.Append("," + this.MapColumn("P2218_4_280"));
			builder.Append("," + this.MapColumn("P2218_4_259"));
			builder.Append("," + this.MapColumn("P2218_4_260"));
			builder.Append("," + this.MapColumn("P2218_4_261"));
			builder.Append("," + this.MapColumn("P2218_4_262"));
			builder.Append("," + this.MapColumn("P2218_4_263"));
			// builder stays without a WHERE here because the two lookup paths below each append
			// their own condition to it.
			builder.Append(" FROM " + this.MapTable("O2218_4"));

			bool found = false;
			// A string id is first tried as a value of P2218_4_261. Only when no row has it is the
			// string parsed as a GUID or a number. So a string that happens to equal some record's
			// P2218_4_261 wins over its GUID or numeric meaning.
			if (id is string)
			{
				StringBuilder byPage = new StringBuilder(builder + " WHERE " + this.MapColumn("P2218_4_261") + "=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_4_261", MapType("P2218_4_261")).Value = id;
				// The owner term comes after the page term, and its parameter is added after the
				// page parameter, matching the order of the two ? markers.
				this.AppendSelfLimitation(byPage, "");
				this.Command.CommandText = byPage.ToString();
				this.DataReader = this.Command.ExecuteReader();
				// On a hit the reader stays open and found skips the second query. The single row
				// is then read further down from this same reader.
				if (this.DataReader.HasRows) found = true;
				else
				{
					// The reader has to be closed before the Command runs again, since the next
					// query uses the same Command and the same DataReader property.
					this.DataReader.Close();

					// Accepts 32 hex digits grouped 8-4-4-4-12, with optional braces and optional
					// dashes. For example, {0123abcd-4567-89ab-cdef-0123456789ab} becomes a Guid
					// and takes the P2218_4_147 path. A digit-only string such as "42" stays a
					// string and falls through to the P2218_4_148 lookup. Anything else returns
					// null at once.
					if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
						id = new Guid(id.ToString());
					else if (!Regex.IsMatch(id.ToString(), @"^\d+$")) return null;
				}
			}
			// Reached for every non-string id, and for strings that missed the P2218_4_261 lookup
			// and were not rejected above.
			if (!found)
			{
				// Only a real Guid value chooses the GUID column. Ints, numeric strings and any
				// other objects are bound against P2218_4_148.
				if (id is Guid)
				{
					builder.Append(" WHERE " + this.MapColumn("P2218_4_147") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_4_147", MapType("P2218_4_147")).Value = id;
				}
				else
				{
					builder.Append(" WHERE " + this.MapColumn("P2218_4_148") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = id;
				}
				// AppendSelfLimitation appends with AND, so it has to run after the WHERE above
				// has been added to builder.
				this.AppendSelfLimitation(builder, "");
				this.Command.CommandText = builder.ToString();
				this.DataReader = this.Command.ExecuteReader();
				// No row can mean the id doesn't exist or that the owner restriction filtered the
				// record out. Both give null, and the reader is closed first.
				if (!this.DataReader.HasRows) { this.DataReader.Close(); return null; }
			}
			// TOP 1 limits the result to one row, so a single Read positions the reader on it.
			this.DataReader.Read();
			int i = 0;
			item["P2218_4_147"] = this.DataReader[i++];
			item["P2218_4_148"] = this.DataReader[i++];
			item["P2218_4_149"] = this.DataReader[i++];
			item["P2218_4_264"] = this.DataReader[i++];
			// A null GUID reference comes back as Guid.Empty rather than DBNull, here and for
			// P2218_4_156 and P2218_4_157, so callers can compare GUIDs without a DBNull check.
			item["P2218_4_150"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
			// The index moves forward on its own line because the ternary reads index i twice.
			// Writing i++ inside it would shift every later column by one.
			i++;
			item["P2218_4_173"] = this.DataReader[i++];
			item["P2218_4_265"] = this.DataReader[i++];
			item["P2218_4_266"] = this.DataReader[i++];
			item["P2218_4_267"] = this.DataReader[i++];
			item["P2218_4_268"] = this.DataReader[i++];
			item["P2218_4_151"] = this.DataReader[i++];
			item["P2218_4_152"] = this.DataReader[i++];
			item["P2218_4_153"] = this.DataReader[i++];
			item["P2218_4_164"] = this.DataReader[i++];
			item["P2218_4_165"] = this.DataReader[i++];
			item["P2218_4_154"] = this.DataReader[i++];
			item["P2218_4_155"] = this.DataReader[i++];
			// P2218_4_156 is the column AppendSelfLimitation compares with the user's ID, so an
			// unowned record shows Guid.Empty here.
			item["P2218_4_156"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
			i++;
			item["P2218_4_180"] = this.DataReader[i++];
			item["P2218_4_157"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
			i++;
			item["P2218_4_181"] = this.DataReader[i++];
			item["P2218_4_158"] = this.DataReader[i++];
			item["P2218_4_159"] = this.DataReader[i++];
			item["P2218_4_160"] = this.DataReader[i++];
			item["P2218_4_161"] = this.DataReader[i++];
			item["P2218_4_162"] = this.DataReader[i++];
			item["P2218_4_163"] = this.DataReader[i++];
			item["P2218_4_166"] = this.DataReader[i++];
			item["P2218_4_167"] = this.DataReader[i++];
			item["P2218_4_179"] = this.DataReader[i++];
			item["P2218_4_269"] = this.DataReader[i++];
			item["P2218_4_270"] = this.DataReader[i++];
			item["P2218_4_271"] = this.DataReader[i++];
			item["P2218_4_272"] = this.DataReader[i++];
			item["P2218_4_177"] = this.DataReader[i++];
			item["P2218_4_273"] = this.DataReader[i++];
			item["P2218_4_274"] = this.DataReader[i++];
			item["P2218_4_275"] = this.DataReader[i++];
			item["P2218_4_276"] = this.DataReader[i++];
			item["P2218_4_175"] = this.DataReader[i++];
			item["P2218_4_277"] = this.DataReader[i++];
			item["P2218_4_278"] = this.DataReader[i++];
			item["P2218_4_279"] = this.DataReader[i++];
			item["P2218_4_280"] = this.DataReader[i++];
			item["P2218_4_259"] = this.DataReader[i++];
			item["P2218_4_260"] = this.DataReader[i++];
			// An empty P2218_4_261 falls back to reader column 1, the P2218_4_148 value, so the
			// key always holds something. If that int is passed back to Get, it takes the
			// P2218_4_148 path.
			item["P2218_4_261"] = this.DataReader[i] == DBNull.Value ? this.DataReader[1] : this.DataReader[i];
			i++;
			item["P2218_4_262"] = this.DataReader[i++];
			item["P2218_4_263"] = this.DataReader[i++];

			// The reader is closed before returning so the next call on this instance can execute
			// the Command.
			this.DataReader.Close();
			return item;
		}

		/// <summary>
		/// Inserts a new record tagged with the current language only. The flag keys P2218_4_169
		/// and P2218_4_170 are turned into order values by SetOrder and are not written themselves.
		/// The caller's dictionary is changed in place.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			// The language list is pipe-delimited with a pipe on both sides, e.g. "|en|", so
			// BuildCondition can match "%|en|%" without hitting a longer code. Dictionary.Add
			// throws if the caller already set this key.
			item.Add("P2218_4_168", "|" + this.Lang + "|");
			// SetOrder runs its own query and clears the parameters, so both calls must come
			// before the INSERT's parameter list is built below.
			this.SetOrder(item, "P2218_4_169", "P2218_4_159");
			this.SetOrder(item, "P2218_4_170", "P2218_4_160");

			StringBuilder columns = new StringBuilder();
			StringBuilder values = new StringBuilder();
			// Clearing here drops anything SetOrder left behind, so only the item's values are
			// bound to the INSERT.
			this.Command.Parameters.Clear();
			// The column list and value list come back in the two builders, and the matching
			// parameters are added to the Command. Their order is the order of the ? markers in
			// the VALUES list.
			this.PrepareParameters(columns, values, item);
			this.Command.CommandText = "INSERT INTO " + this.MapTable("O2218_4") + "(" + columns + ") VALUES(" + values + ")";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates a record in three steps. First it adds the current language to the record's
		/// language list if missing. Then it turns the flag keys into order values. Finally it
		/// writes changes under the owner restriction. changes is modified in place.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = id;
			// Reads the stored language list so the record can be marked as also having text in
			// this.Lang.
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_4_168") + " FROM " + this.MapTable("O2218_4") + " WHERE " + this.MapColumn("P2218_4_148") + "=?";
			// Convert.ToString turns the scalar into a string, so a missing record yields an empty
			// string rather than null.
			string lang = Convert.ToString(this.Command.ExecuteScalar());
			// Example: the stored list "|en|" under Lang "de" becomes "|en|de|". The list already
			// ends with a pipe, so only the code and a closing pipe are added. When the language
			// is already listed, P2218_4_168 is not put into changes.
			if (!lang.Contains("|" + this.Lang + "|")) changes["P2218_4_168"] = lang + this.Lang + "|";
			this.SetOrder(changes, "P2218_4_169", "P2218_4_159");
			this.SetOrder(changes, "P2218_4_170", "P2218_4_160");
			StringBuilder builder = new StringBuilder("UPDATE " + this.MapTable("O2218_4") + " SET ");
			this.Command.Parameters.Clear();
			// Parameter order follows the statement. The SET values from PrepareParameters come
			// first, then the id for the WHERE, then the owner GUID that AppendSelfLimitation
			// adds. OleDb binds ? markers by position, not by name.
			this.PrepareParameters(builder, changes);
			// The id parameter is added after PrepareParameters because the WHERE marker comes
			// after every SET marker.
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = id;
			builder.Append(" WHERE " + this.MapColumn("P2218_4_148") + "=?");
			// Under the owner restriction, an update on another owner's record matches no row and
			// changes nothing, without an error.
			this.AppendSelfLimitation(builder, "");
			this.Command.CommandText = builder.ToString();
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Removes one record by P2218_4_148. The owner restriction applies as in Modify, so a
		/// restricted user's delete of a record they don't own affects no rows.
		/// </summary>
		public void Delete(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = id;
			StringBuilder builder = new StringBuilder("DELETE FROM " + this.MapTable("O2218_4") + " WHERE " + this.MapColumn("P2218_4_148") + "=?");
			// The restriction's parameter is added after the id parameter, matching the marker
			// order of WHERE id=? AND owner=?.
			this.AppendSelfLimitation(builder, "");
			this.Command.CommandText = builder.ToString();
			this.Command.ExecuteNonQuery();
		}

		/// <summary>Turns the virtual IsRecommended/IsHeld flag into its order column: the next order, or 0.</summary>
		private void SetOrder(Dictionary<string, object> item, string flag, string order)
		{
			// With no flag key the order column is left as the caller gave it. In Modify it stays
			// unchanged in the database unless the caller set it directly.
			if (!item.ContainsKey(flag)) return;
			// Convert.ToBoolean accepts bool values and strings such as "true"; a value it can't
			// convert throws.
			if (Convert.ToBoolean(item[flag]))
			{
				this.Command.Parameters.Clear();
				// Example: if the largest order value is 7, the record gets 8, one past every
				// existing position. The query runs with parameters cleared, which is why callers
				// build their own statement only afterwards.
				this.Command.CommandText = "SELECT MAX(" + this.MapColumn(order) + ") + 1 FROM " + this.MapTable("O2218_4");
				object result = this.Command.ExecuteScalar();
				// MAX over an empty table, or over a column with only nulls, comes back as DBNull,
				// so the first flagged record gets position 1.
				if (result == DBNull.Value || result == null) item[order] = 1;
				else item[order] = result;
			}
			else item[order] = 0;
			// The flag is not written as a column, so it is removed before PrepareParameters
			// builds the statement from the dictionary.
			item.Remove(flag);
		}

		/// <summary>A user limited to his own records sees and changes only those.</summary>
		private void AppendSelfLimitation(StringBuilder builder, string alias)
		{
			// The restriction applies only when CheckRight is on and a user is present whose
			// HasSelfLimitation entry converts to true. Otherwise builder and parameters are left
			// as they are.
			if (this.CheckRight)
			{
				// Manager.User is a string dictionary, so both the flag and the ID are converted
				// from text below.
				System.Collections.Generic.Dictionary<string, string> u = this.Manager.User;
				if (u != null)
				{
					// Reading HasSelfLimitation with the indexer throws KeyNotFoundException if
					// the user dictionary lacks that entry.
					if (Convert.ToBoolean(u["HasSelfLimitation"]))
					{
						// alias lets BuildCondition qualify the column as "a."; callers with no
						// alias pass an empty string. The term begins with AND, so builder must
						// already hold a WHERE.
						builder.Append(" AND " + alias + this.MapColumn("P2218_4_156") + "=?");
						// The parameter is added last, so this has to be the last ? in the
						// statement. new Guid throws a FormatException if the user's ID is not a
						// GUID string.
						this.Command.Parameters.Add("@P2218_4_156", MapType("P2218_4_156")).Value = new Guid(u["ID"]);
					}
				}
			}
		}

		/// <summary>
		/// Reorders within the P2218_4_159 positions. from and to are P2218_4_148 keys of records,
		/// not positions.
		/// </summary>
		public void MoveRecommend(int from, int to)
		{
			this.Move("P2218_4_159", from, to);
		}

		/// <summary>
		/// The same move within the P2218_4_160 positions.
		/// </summary>
		public void MoveHold(int from, int to)
		{
			this.Move("P2218_4_160", from, to);
		}

		/// <summary>Moves record from to the order place of record to, shifting the records between.</summary>
		private void Move(string order, int from, int to)
		{
			// Moving a record onto itself would shift other records for nothing, so it returns
			// early.
			if (from == to) return;
			this.Command.Parameters.Clear();
			// One parameter serves both lookups: its value is switched between the two
			// ExecuteScalar calls while the text stays the same.
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148"));
			this.Command.CommandText = "SELECT " + this.MapColumn(order) + " FROM " + this.MapTable("O2218_4") + " WHERE " + this.MapColumn("P2218_4_148") + "=?";
			this.Command.Parameters["@P2218_4_148"].Value = to;
			// start is the target's current position and end the moving record's. A record that
			// doesn't exist reads as 0 through Convert.ToInt32.
			int start = Convert.ToInt32(this.Command.ExecuteScalar());
			this.Command.Parameters["@P2218_4_148"].Value = from;
			// The order matters: start must hold the target's position before the shifting
			// statements below use it.
			int end = Convert.ToInt32(this.Command.ExecuteScalar());
			this.Command.Parameters.Clear();
			// Moving up, e.g. target at 2 and mover at 5. Positions 2, 3 and 4 shift to 3, 4 and
			// 5, which frees 2, and the mover is set to 2 at the end. The mover's own 5 is left
			// out by the < test.
			if (end > start)
			{
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_4") + " SET " + this.MapColumn(order) + "=" + this.MapColumn(order) + "+1 WHERE " + this.MapColumn(order) + ">=? AND " + this.MapColumn(order) + "<?";
				this.Command.Parameters.Add("@start", MapType(order)).Value = start;
				this.Command.Parameters.Add("@end", MapType(order)).Value = end;
				this.Command.ExecuteNonQuery();
			}
			else if (end == start)
			{
				// Both records share a position, e.g. 4. Every record above 4 moves up one, start
				// becomes 5, and the mover takes 5, landing right after the target.
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_4") + " SET " + this.MapColumn(order) + "=" + this.MapColumn(order) + "+1 WHERE " + this.MapColumn(order) + ">?";
				this.Command.Parameters.Add("@start", MapType(order)).Value = start;
				this.Command.ExecuteNonQuery();
				// start is raised because the final UPDATE writes start, which now names the slot
				// just freed above the target.
				start++;
			}
			else
			{
				// Moving down, e.g. target at 5 and mover at 2. Positions 3, 4 and 5 drop to 2, 3
				// and 4, and the mover is set to 5 at the end. The mover's own 2 is left out by
				// the > test.
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_4") + " SET " + this.MapColumn(order) + "=" + this.MapColumn(order) + "-1 WHERE " + this.MapColumn(order) + "<=? AND " + this.MapColumn(order) + ">?";
				this.Command.Parameters.Add("@start", MapType(order)).Value = start;
				this.Command.Parameters.Add("@end", MapType(order)).Value = end;
				this.Command.ExecuteNonQuery();
			}
			this.Command.Parameters.Clear();
			// Finally the mover takes start, the freed position. The records it passed keep their
			// relative order, and the positions stay gap-free if they were before.
			this.Command.CommandText = "UPDATE " + this.MapTable("O2218_4") + " SET " + this.MapColumn(order) + "=? WHERE " + this.MapColumn("P2218_4_148") + "=?";
			this.Command.Parameters.Add("@" + order, MapType(order)).Value = start;
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = from;
			this.Command.ExecuteNonQuery();
		}

		/// <summary>The WHERE of List and GetRecordCount: the language, the caller's condition, the self limitation.</summary>
		private StringBuilder BuildCondition(string condition)
		{
			// Starting from an empty parameter list lets the caller append the returned text to a
			// SELECT that has no ? markers of its own.
			this.Command.Parameters.Clear();
			// The language test comes first and its parameter is added first. The list in
			// P2218_4_168 is wrapped in pipes, so "%|de|%" only matches a whole code.
			StringBuilder builder = new StringBuilder(" WHERE a." + this.MapColumn("P2218_4_168") + " LIKE ?");
			this.Command.Parameters.Add("@P2218_4_168", MapType("P2218_4_168")).Value = "%|" + this.Lang + "|%";
			if (!string.IsNullOrEmpty(condition))
			{
				// The caller's condition is wrapped in parentheses so an OR inside it can't escape
				// the AND with the language and owner terms. The opening parenthesis also
				// satisfies the lookbehind below when a flag is the first term.
				StringBuilder where = new StringBuilder("(" + condition + ")");
				// P2218_4_169 is not written as a column, since SetOrder removes it before writes,
				// so a test on it is rewritten to its order column. The lookarounds stop it from
				// matching inside a longer name. Only the first occurrence is rewritten, because
				// Regex.Match returns one match.
				Match match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2218_4_169\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase);
				if (match.Success)
				{
					where.Remove(match.Index, match.Length);
					// The value group matches case-insensitively, so "TRUE" is lowered before the
					// compare. Example: "(P2218_4_169 = true AND x)" becomes "(P2218_4_159>0 AND
					// x)", and "=0" or "=false" becomes "P2218_4_159=0".
					if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1") where.Insert(match.Index, "P2218_4_159>0");
					else where.Insert(match.Index, "P2218_4_159=0");
				}
				// The same rewrite for P2218_4_170 onto P2218_4_160, run on the text already
				// changed above.
				match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P2218_4_170\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase);
				if (match.Success)
				{
					where.Remove(match.Index, match.Length);
					if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1") where.Insert(match.Index, "P2218_4_160>0");
					else where.Insert(match.Index, "P2218_4_160=0");
				}
				// ParseCondition works on the rewritten text with the table alias a, which List
				// and GetRecordCount give the table.
				this.ParseCondition(where, "a");
				builder.Append(" AND " + where);
			}
			// The owner term is appended last, after the caller's condition, so its parameter sits
			// after the language parameter.
			this.AppendSelfLimitation(builder, "a.");
			return builder;
		}

		/// <summary>
		/// Returns one page of records for the current language as a DataTable, filtered by
		/// BuildCondition and sorted by sort. Paging is done by asking for TOP page*pageSize rows
		/// and skipping the earlier ones while reading.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();
			// The table has the same keys as Get's item except P2218_4_153, P2218_4_164 and
			// P2218_4_165, which List neither selects nor fills.
			dt.Columns.Add("P2218_4_147", MapCSType("P2218_4_147"));
			dt.Columns.Add("P2218_4_148", MapCSType("P2218_4_148"));
			dt.Columns.Add("P2218_4_149", MapCSType("P2218_4_149"));
			dt.Columns.Add("P2218_4_264", MapCSType("P2218_4_264"));
			dt.Columns.Add("P2218_4_150", MapCSType("P2218_4_150"));
			dt.Columns.Add("P2218_4_173", MapCSType("P2218_4_173"));
			dt.Columns.Add("P2218_4_265", MapCSType("P2218_4_265"));
			dt.Columns.Add("P2218_4_266", MapCSType("P2218_4_266"));
			dt.Columns.Add("P2218_4_267", MapCSType("P2218_4_267"));
			dt.Columns.Add("P2218_4_268", MapCSType("P2218_4_268"));
			dt.Columns.Add("P2218_4_151", MapCSType("P2218_4_151"));
			dt.Columns.Add("P2218_4_152", MapCSType("P2218_4_152"));
			dt.Columns.Add("P2218_4_154", MapCSType("P2218_4_154"));
			dt.Columns.Add("P2218_4_155", MapCSType("P2218_4_155"));
			dt.Columns.Add("P2218_4_156", MapCSType("P2218_4_156"));
			dt.Columns.Add("P2218_4_180", MapCSType("P2218_4_180"));
			dt.Columns.Add("P2218_4_157", MapCSType("P2218_4_157"));
			dt.Columns.Add("P2218_4_181", MapCSType("P2218_4_181"));
			dt.Columns.Add("P2218_4_158", MapCSType("P2218_4_158"));
			dt.Columns.Add("P2218_4_159", MapCSType("P2218_4_159"));
			dt.Columns.Add("P2218_4_160", MapCSType("P2218_4_160"));
			dt.Columns.Add("P2218_4_161", MapCSType("P2218_4_161"));
			dt.Columns.Add("P2218_4_162", MapCSType("P2218_4_162"));
			dt.Columns.Add("P2218_4_163", MapCSType("P2218_4_163"));
			dt.Columns.Add("P2218_4_166", MapCSType("P2218_4_166"));
			dt.Columns.Add("P2218_4_167", MapCSType("P2218_4_167"));
			dt.Columns.Add("P2218_4_179", MapCSType("P2218_4_179"));
			dt.Columns.Add("P2218_4_269", MapCSType("P2218_4_269"));
			dt.Columns.Add("P2218_4_270", MapCSType("P2218_4_270"));
			dt.Columns.Add("P2218_4_271", MapCSType("P2218_4_271"));
			dt.Columns.Add("P2218_4_272", MapCSType("P2218_4_272"));
			dt.Columns.Add("P2218_4_177", MapCSType("P2218_4_177"));
			dt.Columns.Add("P2218_4_273", MapCSType("P2218_4_273"));
			dt.Columns.Add("P2218_4_274", MapCSType("P2218_4_274"));
			dt.Columns.Add("P2218_4_275", MapCSType("P2218_4_275"));
			dt.Columns.Add("P2218_4_276", MapCSType("P2218_4_276"));
			dt.Columns.Add("P2218_4_175", MapCSType("P2218_4_175"));
			dt.Columns.Add("P2218_4_277", MapCSType("P2218_4_277"));
			dt.Columns.Add("P2218_4_278", MapCSType("P2218_4_278"));
			dt.Columns.Add("P2218_4_279", MapCSType("P2218_4_279"));
			dt.Columns.Add("P2218_4_280", MapCSType("P2218_4_280"));
			dt.Columns.Add("P2218_4_259", MapCSType("P2218_4_259"));
			dt.Columns.Add("P2218_4_260", MapCSType("P2218_4_260"));
			dt.Columns.Add("P2218_4_261", MapCSType("P2218_4_261"));
			dt.Columns.Add("P2218_4_262", MapCSType("P2218_4_262"));
			dt.Columns.Add("P2218_4_263", MapCSType("P2218_4_263"));
			// BuildCondition clears the parameters and adds its own. It has to run before the
			// command executes, and no parameter is added after it because the SELECT list has no
			// ? markers.
			StringBuilder conditionBuilder = this.BuildCondition(condition);
			// A caller's sort goes through ParseSort with the alias a. Without one, the highest
			// P2218_4_148 comes first.
			if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + this.ParseSort(sort, "a");
			else sort = " ORDER BY a." + this.MapColumn("P2218_4_148") + " DESC";
			StringBuilder selectBuilder = new StringBuilder("SELECT");
			// TOP is only added when both numbers are positive, since page*pageSize would
			// otherwise be zero or negative.
			if (page > 0 && pageSize > 0)
			{
				// Example: page 3 and pageSize 10 give TOP 30, enough rows to reach the end of
				// that page.
				selectBuilder.Append(" TOP " + (page * pageSize));
			}
			selectBuilder.Append(" a." + this.MapColumn("P2218_4_147"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_148"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_149", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_264"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_150"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_173", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_265"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_266"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_267"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_268"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_151"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_152"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_154"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_155"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_156"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_180"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_157"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_181"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_158"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_159"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_160"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_161"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_162"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_163"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_166"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_167"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_179", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_269"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_270"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_271"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_272"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_177", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_273"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_274"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_275"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_276"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_175", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_277"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_278"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_279"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_280"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_259"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_260"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_261"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_262"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_4_263"));
			selectBuilder.Append(" FROM " + this.MapTable("O2218_4") + " AS a");
			// The condition and sort are appended after the FROM, and the WHERE text from
			// BuildCondition starts with a space.
			this.Command.CommandText = selectBuilder.ToString() + conditionBuilder + sort;
			int index = 0;
			int count = 0;
			// Example: page 3 and pageSize 10 skip 20 rows and keep rows 21 to 30. With page 0 and
			// a positive pageSize, start is negative, so nothing is skipped and the first pageSize
			// rows are kept.
			int start = (page - 1) * pageSize;
			this.DataReader = this.Command.ExecuteReader();
			while (this.DataReader.Read())
			{
				// pageSize -1 turns paging off: every row is kept, and TOP was not added because
				// pageSize isn't positive.
				if (pageSize != -1)
				{
					// Skipped rows are read but not copied. count only grows for kept rows, and
					// the loop stops once a page is full.
					if (index < start)
					{
						index++;
						continue;
					}
					else if (count == pageSize) break;
				}
				DataRow dr = dt.NewRow();
				int i = 0;
				dr["P2218_4_147"] = this.DataReader[i++];
				dr["P2218_4_148"] = this.DataReader[i++];
				dr["P2218_4_149"] = this.DataReader[i++];
				dr["P2218_4_264"] = this.DataReader[i++];
				// Null GUIDs become Guid.Empty here as in Get, so the row looks the same as the
				// dictionary Get returns.
				dr["P2218_4_150"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
				i++;
				dr["P2218_4_173"] = this.DataReader[i++];
				dr["P2218_4_265"] = this.DataReader[i++];
				dr["P2218_4_266"] = this.DataReader[i++];
				dr["P2218_4_267"] = this.DataReader[i++];
				dr["P2218_4_268"] = this.DataReader[i++];
				dr["P2218_4_151"] = this.DataReader[i++];
				dr["P2218_4_152"] = this.DataReader[i++];
				dr["P2218_4_154"] = this.DataReader[i++];
				dr["P2218_4_155"] = this.DataReader[i++];
				dr["P2218_4_156"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
				i++;
				dr["P2218_4_180"] = this.DataReader[i++];
				dr["P2218_4_157"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
				i++;
				dr["P2218_4_181"] = this.DataReader[i++];
				dr["P2218_4_158"] = this.DataReader[i++];
				dr["P2218_4_159"] = this.DataReader[i++];
				dr["P2218_4_160"] = this.DataReader[i++];
				dr["P2218_4_161"] = this.DataReader[i++];
				dr["P2218_4_162"] = this.DataReader[i++];
				dr["P2218_4_163"] = this.DataReader[i++];
				dr["P2218_4_166"] = this.DataReader[i++];
				dr["P2218_4_167"] = this.DataReader[i++];
				dr["P2218_4_179"] = this.DataReader[i++];
				dr["P2218_4_269"] = this.DataReader[i++];
				dr["P2218_4_270"] = this.DataReader[i++];
				dr["P2218_4_271"] = this.DataReader[i++];
				dr["P2218_4_272"] = this.DataReader[i++];
				dr["P2218_4_177"] = this.DataReader[i++];
				dr["P2218_4_273"] = this.DataReader[i++];
				dr["P2218_4_274"] = this.DataReader[i++];
				dr["P2218_4_275"] = this.DataReader[i++];
				dr["P2218_4_276"] = this.DataReader[i++];
				dr["P2218_4_175"] = this.DataReader[i++];
				dr["P2218_4_277"] = this.DataReader[i++];
				dr["P2218_4_278"] = this.DataReader[i++];
				dr["P2218_4_279"] = this.DataReader[i++];
				dr["P2218_4_280"] = this.DataReader[i++];
				dr["P2218_4_259"] = this.DataReader[i++];
				dr["P2218_4_260"] = this.DataReader[i++];
				// As in Get, an empty P2218_4_261 falls back to column 1, the P2218_4_148 value.
				dr["P2218_4_261"] = this.DataReader[i] == DBNull.Value ? this.DataReader[1] : this.DataReader[i];
				i++;
				dr["P2218_4_262"] = this.DataReader[i++];
				dr["P2218_4_263"] = this.DataReader[i++];
				dt.Rows.Add(dr);
				count++;
			}
			// Closing ends the read early when the page filled before the last row.
			this.DataReader.Close();
			return dt;
		}

		/// <summary>
		/// Counts the records matching the same WHERE that List uses, so it gives the unpaged total
		/// for the same condition, language and owner.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			StringBuilder builder = this.BuildCondition(condition);
			// The table is given the alias a because BuildCondition qualifies its columns with
			// "a.".
			this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O2218_4") + " AS a" + builder;
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		/// <summary>
		/// Adds 1 to P2218_4_158 in the database in one UPDATE, with no read first, so concurrent
		/// calls each count. An id with no record changes nothing.
		/// </summary>
		public void IncrementHitCount(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = id;
			this.Command.CommandText = "UPDATE " + this.MapTable("O2218_4") + " SET " + this.MapColumn("P2218_4_158") + "=" + this.MapColumn("P2218_4_158") + "+1 WHERE " + this.MapColumn("P2218_4_148") + "=?";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Reads P2218_4_158 for one record. With no matching record, ExecuteScalar returns null
		/// and Convert.ToInt32 turns it into 0.
		/// </summary>
		public int GetHitCount(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_4_158") + " FROM " + this.MapTable("O2218_4") + " WHERE " + this.MapColumn("P2218_4_148") + "=?";
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		/// <summary>
		/// Adds 1 to P2218_4_161 in one UPDATE, in the same way as IncrementHitCount.
		/// </summary>
		public void IncrementUp(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = id;
			this.Command.CommandText = "UPDATE " + this.MapTable("O2218_4") + " SET " + this.MapColumn("P2218_4_161") + "=" + this.MapColumn("P2218_4_161") + "+1 WHERE " + this.MapColumn("P2218_4_148") + "=?";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns the P2218_4_161 count, or 0 when the id matches no record.
		/// </summary>
		public int GetUp(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_4_161") + " FROM " + this.MapTable("O2218_4") + " WHERE " + this.MapColumn("P2218_4_148") + "=?";
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		/// <summary>
		/// Adds 1 to P2218_4_162 in one UPDATE; an unknown id changes nothing.
		/// </summary>
		public void IncrementDown(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = id;
			this.Command.CommandText = "UPDATE " + this.MapTable("O2218_4") + " SET " + this.MapColumn("P2218_4_162") + "=" + this.MapColumn("P2218_4_162") + "+1 WHERE " + this.MapColumn("P2218_4_148") + "=?";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns the P2218_4_162 count, or 0 for an unknown id.
		/// </summary>
		public int GetDown(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_4_162") + " FROM " + this.MapTable("O2218_4") + " WHERE " + this.MapColumn("P2218_4_148") + "=?";
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		/// <summary>
		/// Adds 1 to P2218_4_163 in one UPDATE, the last of the four counters.
		/// </summary>
		public void IncrementError(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = id;
			this.Command.CommandText = "UPDATE " + this.MapTable("O2218_4") + " SET " + this.MapColumn("P2218_4_163") + "=" + this.MapColumn("P2218_4_163") + "+1 WHERE " + this.MapColumn("P2218_4_148") + "=?";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns the P2218_4_163 count, or 0 for an unknown id.
		/// </summary>
		public int GetError(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_4_163") + " FROM " + this.MapTable("O2218_4") + " WHERE " + this.MapColumn("P2218_4_148") + "=?";
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		/// <summary>
		/// Bulk replaces a value across all records, chosen by property name. Any property name not
		/// listed below does nothing. None of these statements add the owner restriction.
		/// </summary>
		public void Replace(string property, string from, string to)
		{
			switch (property)
			{
				// Moves every picture from category from to category to, copying the new
				// category's fields into each picture. Both strings must be GUIDs, or new Guid
				// throws.
				case "CategoryID":
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_3_125", MapType("P2218_3_125")).Value = new Guid(to);
					// Reads the target category's name in the current language and four more
					// columns from O2218_3. The row is expected to exist, since its values are
					// read right after Read.
					this.Command.CommandText = "SELECT " + this.MapColumn("P2218_3_128", this.Lang) + "," + this.MapColumn("P2218_3_312") + "," + this.MapColumn("P2218_3_313") + "," + this.MapColumn("P2218_3_314") + "," + this.MapColumn("P2218_3_315") + " FROM " + MapTable("O2218_3") + " WHERE " + this.MapColumn("P2218_3_125") + "=?";
					this.DataReader = this.Command.ExecuteReader();
					this.DataReader.Read();
					// The five values are held in locals because the reader has to be closed
					// before the UPDATE can run on the same command.
					object p2218_4_173_value = this.DataReader[0];
					object p2218_4_265_value = this.DataReader[1];
					object p2218_4_266_value = this.DataReader[2];
					object p2218_4_267_value = this.DataReader[3];
					object p2218_4_268_value = this.DataReader[4];
					// Closing here frees the Command for the UPDATE below.
					this.DataReader.Close();
					this.Command.Parameters.Clear();
					// The name @P2218_4_150 is used twice. The first binds the SET value (to) and
					// the last binds the WHERE value (from). OleDb binds by position, so the order
					// of these adds is what counts.
					this.Command.Parameters.Add("@P2218_4_150", MapType("P2218_4_150")).Value = new Guid(to);
					this.Command.Parameters.Add("@P2218_4_173", MapType("P2218_4_173")).Value = p2218_4_173_value;
					this.Command.Parameters.Add("@P2218_4_265", MapType("P2218_4_265")).Value = p2218_4_265_value;
					this.Command.Parameters.Add("@P2218_4_266", MapType("P2218_4_266")).Value = p2218_4_266_value;
					this.Command.Parameters.Add("@P2218_4_267", MapType("P2218_4_267")).Value = p2218_4_267_value;
					this.Command.Parameters.Add("@P2218_4_268", MapType("P2218_4_268")).Value = p2218_4_268_value;
					// Added last because the WHERE marker comes after the six SET markers.
					this.Command.Parameters.Add("@P2218_4_150", MapType("P2218_4_150")).Value = new Guid(from);
					// Only the P2218_4_173 column is the current language's variant. Other
					// languages' copies of that text are not touched.
					this.Command.CommandText = "UPDATE " + this.MapTable("O2218_4") + " SET " + this.MapColumn("P2218_4_150") + "=?," + this.MapColumn("P2218_4_173", this.Lang) + "=?," + this.MapColumn("P2218_4_265") + "=?," + this.MapColumn("P2218_4_266") + "=?," + this.MapColumn("P2218_4_267") + "=?," + this.MapColumn("P2218_4_268") + "=? WHERE " + this.MapColumn("P2218_4_150") + "=?";
					this.Command.ExecuteNonQuery();
					break;

				// Name and Description are per-language columns, so only the current language's
				// text changes.
				case "Name":
					this.ReplaceText("P2218_4_149", true, from, to);
					break;

				case "Description":
					this.ReplaceText("P2218_4_153", true, from, to);
					break;

				// URL and Thumbnail are single columns shared by all languages.
				case "URL":
					this.ReplaceText("P2218_4_151", false, from, to);
					break;

				case "Thumbnail":
					this.ReplaceText("P2218_4_152", false, from, to);
					break;
			}
		}

		/// <summary>Replaces from by to in a text column of every record that holds it.</summary>
		private void ReplaceText(string column, bool lang, string from, string to)
		{
			// The text column for the current language when lang is true, or the plain column
			// otherwise.
			string mapped = lang ? this.MapColumn(column, this.Lang) : this.MapColumn(column);
			this.Command.Parameters.Clear();
			// The LIKE pattern finds every record whose text contains from. Parameter 0 later
			// carries the new text, since both statements have the text as their first ?.
			this.Command.Parameters.Add("@" + column, MapType(column)).Value = "%" + from + "%";
			// The matching rows are loaded into a DataTable first, so the updates below don't run
			// while a reader on the same command is open.
			OleDbDataAdapter adapter = new OleDbDataAdapter();
			// The adapter runs the shared Command, so CommandText must be set before Fill.
			adapter.SelectCommand = this.Command;
			DataTable dt = new DataTable();
			this.Command.CommandText = "SELECT " + mapped + "," + this.MapColumn("P2218_4_148") + " FROM " + this.MapTable("O2218_4") + " WHERE " + mapped + " LIKE ?";
			adapter.Fill(dt);
			// The id parameter is added only after Fill, so the SELECT ran with the pattern alone.
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148"));
			foreach (DataRow row in dt.Rows)
			{
				// String.Replace changes every occurrence. For example, with from "old" and to
				// "new", "old/a/old.jpg" is written back as "new/a/new.jpg".
				this.Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
				this.Command.Parameters[1].Value = row[1];
				// Each row is updated by its own P2218_4_148 key, the second column of the SELECT,
				// so rows are changed one at a time.
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_4") + " SET " + mapped + "=? WHERE " + this.MapColumn("P2218_4_148") + "=?";
				this.Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Explicit IDalBase implementation that forwards to the inherited CheckRight. Code that
		/// holds the object as IDalBase therefore switches the same flag AppendSelfLimitation
		/// reads.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get { return base.CheckRight; }
			set { base.CheckRight = value; }
		}

		#endregion

		#region Classes

		/// <summary>
		/// Data access for the link table O2218_6, which ties a picture to a row of O2218_1. It
		/// offers the same CRUD calls as Picture without language lists, order columns or owner
		/// restriction, plus FilterList, which groups the links by O2218_1 row.
		/// </summary>
		public class Album : OleDbBase, QuanoRen.PictureModule.Dal.Picture.IAlbum, IDalBase
		{
			#region IAlbum Members

			/// <summary>
			/// Maps the GUID key P2218_6_190 to the numeric key P2218_6_191, returning 0 when no
			/// row matches.
			/// </summary>
			public int GetInnerIDFromGuid(Guid guid)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_6_190", MapType("P2218_6_190")).Value = guid;
				this.Command.CommandText = "SELECT " + MapColumn("P2218_6_191") + " FROM " + MapTable("O2218_6") + " WHERE " + MapColumn("P2218_6_190") + "=?";
				object result = this.Command.ExecuteScalar();
				if (result == null) return 0;
				else return (int)result;
			}

			/// <summary>
			/// Maps a numeric key back to its P2218_6_190 GUID, or returns Guid.Empty when none
			/// matches.
			/// </summary>
			public Guid GetGuidFromInnerID(object id)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_6_191", MapType("P2218_6_191")).Value = id;
				this.Command.CommandText = "SELECT " + MapColumn("P2218_6_190") + " FROM " + MapTable("O2218_6") + " WHERE " + MapColumn("P2218_6_191") + "=?";
				object result = this.Command.ExecuteScalar();
				if (result == null) return Guid.Empty;
				else return (Guid)result;
			}

			/// <summary>
			/// Unlike Picture.Get, a string id is not parsed. Only a Guid value selects by
			/// P2218_6_190, and any other value is bound to P2218_6_191. There is no language or
			/// owner filter.
			/// </summary>
			public Dictionary<string, object> Get(object id)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();

				StringBuilder builder = new StringBuilder("SELECT TOP 1");
				builder.Append(" " + MapColumn("P2218_6_190"));
				builder.Append("," + MapColumn("P2218_6_191"));
				builder.Append("," + MapColumn("P2218_6_193"));
				builder.Append("," + MapColumn("P2218_6_192"));
				builder.Append(" FROM " + MapTable("O2218_6"));

				// The parameter list is cleared inside each branch, so whatever an earlier call
				// left is dropped before binding.
				if (id is Guid)
				{
					builder.Append(" WHERE " + MapColumn("P2218_6_190") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_6_190", MapType("P2218_6_190")).Value = id;
				}
				else
				{
					builder.Append(" WHERE " + MapColumn("P2218_6_191") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_6_191", MapType("P2218_6_191")).Value = id;
				}
				this.Command.CommandText = builder.ToString();
				this.DataReader = this.Command.ExecuteReader();
				// No row gives null, with the reader closed first so the instance can run its next
				// command.
				if (!this.DataReader.HasRows) { this.DataReader.Close(); return null; }
				this.DataReader.Read();
				int i = 0;
				item["P2218_6_190"] = this.DataReader[i++];
				item["P2218_6_191"] = this.DataReader[i++];
				item["P2218_6_193"] = this.DataReader[i++];
				item["P2218_6_192"] = this.DataReader[i++];

				this.DataReader.Close();
				return item;
			}

			/// <summary>
			/// Inserts the item's keys as given. Unlike Picture.Add, there is no language tag or
			/// order handling, and the dictionary is not changed.
			/// </summary>
			public void Add(Dictionary<string, object> item)
			{
				this.Command.Parameters.Clear();
				StringBuilder columns = new StringBuilder();
				StringBuilder values = new StringBuilder();
				this.PrepareParameters(columns, values, item);
				this.Command.CommandText = "INSERT INTO " + MapTable("O2218_6") + "(" + columns + ") VALUES(" + values + ")";
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Writes changes to one link row by its numeric key. No row matching the id changes
			/// nothing.
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				StringBuilder builder = new StringBuilder("UPDATE " + MapTable("O2218_6") + " SET ");
				this.Command.Parameters.Clear();
				this.PrepareParameters(builder, changes);
				// The id parameter is added after PrepareParameters so it binds to the WHERE
				// marker, which comes after all SET markers.
				this.Command.Parameters.Add("@P2218_6_191", MapType("P2218_6_191")).Value = id;
				builder.Append(" WHERE " + MapColumn("P2218_6_191") + "=?");
				this.Command.CommandText = builder.ToString();
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Deletes one link row by its numeric key.
			/// </summary>
			public void Delete(int id)
			{
				this.Command.CommandText = "DELETE FROM " + MapTable("O2218_6") + " WHERE " + MapColumn("P2218_6_191") + "=?";
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_6_191", MapType("P2218_6_191")).Value = id;
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Removes the link between a picture and a row of O2218_1 by the pair of GUIDs. Every
			/// matching row goes, so duplicate links are removed together.
			/// </summary>
			public void Delete(Guid pictureID, Guid albumID)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_6_193", MapType("P2218_6_193")).Value = pictureID;
				this.Command.Parameters.Add("@P2218_6_192", MapType("P2218_6_192")).Value = albumID;
				this.Command.CommandText = "DELETE FROM " + MapTable("O2218_6") + " WHERE " + MapColumn("P2218_6_193") + "=? AND " + MapColumn("P2218_6_192") + "=?";
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Pages through link rows joined to their O2218_1 rows. The caller's condition and
			/// sort are qualified with the alias mt, and paging works as in Picture.List.
			/// </summary>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2218_6_191", MapCSType("P2218_6_191"));
				dt.Columns.Add("P2218_6_192", MapCSType("P2218_6_192"));
				dt.Columns.Add("P2218_6_194", MapCSType("P2218_6_194"));
				dt.Columns.Add("P2218_6_195", MapCSType("P2218_6_195"));
				dt.Columns.Add("P2218_6_361", MapCSType("P2218_6_361"));
				dt.Columns.Add("P2218_6_362", MapCSType("P2218_6_362"));
				dt.Columns.Add("P2218_6_363", MapCSType("P2218_6_363"));
				this.Command.Parameters.Clear();

				// The inner join keeps only link rows whose P2218_6_192 has a row in O2218_1, and
				// the t columns come from that row.
				string join = " INNER JOIN " + MapTable("O2218_1") + " AS t ON t." + MapColumn("P2218_1_85") + "=mt." + MapColumn("P2218_6_192");

				StringBuilder conditionBuilder = new StringBuilder();
				// The caller's condition is appended as written after WHERE and then handed to
				// ParseCondition with the alias mt. Without a condition, no WHERE is added.
				if (!string.IsNullOrEmpty(condition))
				{
					conditionBuilder.Append(" WHERE " + condition);
					ParseCondition(conditionBuilder, "mt");
				}

				// Without a sort, the highest link key comes first.
				if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + this.ParseSort(sort, "mt");
				else sort = " ORDER BY mt." + this.MapColumn("P2218_6_191") + " DESC";


				StringBuilder selectBuilder = new StringBuilder("SELECT");
				// TOP page*pageSize covers every row up to the end of the requested page, and
				// earlier rows are skipped while reading below.
				if (page > 0 && pageSize > 0)
				{
					selectBuilder.Append(" TOP " + (page * pageSize));
				}

				selectBuilder.Append(" mt." + this.MapColumn("P2218_6_191"));
				selectBuilder.Append(",mt." + this.MapColumn("P2218_6_192"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_1_87", this.Lang));
				selectBuilder.Append(",t." + this.MapColumn("P2218_1_278"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_1_279"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_1_280"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_1_281"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_1_86"));

				selectBuilder.Append(" FROM " + this.MapTable("O2218_6") + " AS mt");

				selectBuilder.Append(join + conditionBuilder + sort);


				this.Command.CommandText = selectBuilder.ToString();
				int index = 0;
				int count = 0;
				// Example: page 2 and pageSize 5 give TOP 10; rows 1 to 5 are skipped and rows 6
				// to 10 kept.
				int start = (page - 1) * pageSize;

				this.DataReader = this.Command.ExecuteReader();
				while (this.DataReader.Read())
				{
					if (pageSize != -1)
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

					dr["P2218_6_191"] = this.DataReader[i++];
					dr["P2218_6_192"] = this.DataReader[i++];
					dr["P2218_6_194"] = this.DataReader[i++];
					dr["P2218_6_195"] = this.DataReader[i++];
					dr["P2218_6_361"] = this.DataReader[i++];
					// Reader index 7 is t.P2218_1_86, the last selected column, which the row
					// doesn't otherwise store. It fills P2218_6_362 when that column is null.
					dr["P2218_6_362"] = this.DataReader[i] == DBNull.Value ? this.DataReader[7] : this.DataReader[i];
					i++;
					dr["P2218_6_363"] = this.DataReader[i++];

					dt.Rows.Add(dr);
					count++;
				}

				this.DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Uses the same join and condition as List, so the count covers exactly the link rows
			/// List would page through.
			/// </summary>
			public int GetRecordCount(string condition)
			{
				this.Command.Parameters.Clear();

				string join = " INNER JOIN " + MapTable("O2218_1") + " AS t ON t." + MapColumn("P2218_1_85") + "=mt." + MapColumn("P2218_6_192");

				StringBuilder builder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					builder.Append(" WHERE " + condition);
					ParseCondition(builder, "mt");
				}

				this.Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_6") + " AS mt" + join + builder;
				return Convert.ToInt32(this.Command.ExecuteScalar());
			}

			/// <summary>
			/// Lists each linked O2218_1 row once, with the number of link rows pointing at it.
			/// Paging works as in List, and sort accepts only column positions or the two names
			/// replaced below.
			/// </summary>
			public DataTable FilterList(int page, int pageSize, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2218_6_194", MapCSType("P2218_6_194"));
				dt.Columns.Add("P2218_6_195", MapCSType("P2218_6_195"));
				dt.Columns.Add("P2218_6_361", MapCSType("P2218_6_361"));
				dt.Columns.Add("P2218_6_362", MapCSType("P2218_6_362"));
				dt.Columns.Add("P2218_6_363", MapCSType("P2218_6_363"));
				dt.Columns.Add("P2218_6_196", MapCSType("P2218_6_196"));
				dt.Columns.Add("P2218_6_197", MapCSType("P2218_6_197"));

				if (!string.IsNullOrEmpty(sort))
				{
					// Sort names become select-list positions. UsedTimes becomes 7, the COUNT(*),
					// and HitCount becomes 6, t.P2218_1_95. Example: "UsedTimes desc, HitCount"
					// turns into "7 desc, 6".
					sort = sort.Replace("UsedTimes", "7").Replace("HitCount" ,"6");
					// After the replacement only position numbers with an optional asc or desc,
					// separated by commas, may remain. Anything else throws ArgumentException
					// before any SQL runs.
					if (!Regex.IsMatch(sort, @"^\s*\d+(\s+(asc|desc))?(\s*,\s*\d+(\s+(asc|desc))?)*\s*$", RegexOptions.IgnoreCase))
						throw new ArgumentException("Invalid sort expression.", "sort");
					// SQL ORDER BY with numbers sorts by the 1-based position in the select list,
					// so 7 is the link count.
					sort = " ORDER BY " + sort;
				}
				else sort = " ORDER BY 7 DESC";


				StringBuilder selectBuilder = new StringBuilder("SELECT");
				if (page > 0 && pageSize > 0)
				{
					selectBuilder.Append(" TOP " + (page * pageSize));
				}

				selectBuilder.Append(" t." + this.MapColumn("P2218_1_87", this.Lang));
				selectBuilder.Append(",t." + this.MapColumn("P2218_1_278"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_1_279"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_1_280"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_1_281"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_1_95"));
				// COUNT(*) counts the link rows in each group, i.e. how many pictures use this
				// O2218_1 row.
				selectBuilder.Append(",COUNT(*)");
				selectBuilder.Append(",t." + this.MapColumn("P2218_1_86"));

				// Every non-aggregate selected column is listed in GROUP BY, as SQL requires for
				// it to appear beside COUNT(*). The grouping key P2218_6_192 keeps one row per
				// linked record.
				selectBuilder.Append(" FROM " + this.MapTable("O2218_6") + " AS vtr INNER JOIN " + this.MapTable("O2218_1") + " AS t ON t." + this.MapColumn("P2218_1_85") + "=vtr." + this.MapColumn("P2218_6_192") + " GROUP BY vtr." + this.MapColumn("P2218_6_192") + ",t." + this.MapColumn("P2218_1_87", this.Lang) + ",t." + this.MapColumn("P2218_1_278") + ",t." + this.MapColumn("P2218_1_279") + ",t." + this.MapColumn("P2218_1_280") + ",t." + this.MapColumn("P2218_1_281") + ",t." + this.MapColumn("P2218_1_95") + ",t." + this.MapColumn("P2218_1_86") + sort);


				this.Command.CommandText = selectBuilder.ToString();
				int index = 0;
				int count = 0;
				// Paging works as in List: start rows are skipped, then up to pageSize rows are
				// kept.
				int start = (page - 1) * pageSize;

				this.DataReader = this.Command.ExecuteReader();
				while (this.DataReader.Read())
				{
					if (pageSize != -1)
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

					dr["P2218_6_194"] = this.DataReader[i++];
					dr["P2218_6_195"] = this.DataReader[i++];
					dr["P2218_6_361"] = this.DataReader[i++];
					// As in List, index 7 is t.P2218_1_86 and stands in for a null P2218_6_362.
					dr["P2218_6_362"] = this.DataReader[i] == DBNull.Value ? this.DataReader[7] : this.DataReader[i];
					i++;
					dr["P2218_6_363"] = this.DataReader[i++];
					// Index 5 is t.P2218_1_95 and index 6 is the link count, the two columns the
					// sort names refer to.
					dr["P2218_6_196"] = this.DataReader[i++];
					dr["P2218_6_197"] = this.DataReader[i++];

					dt.Rows.Add(dr);
					count++;
				}

				this.DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Counts the distinct P2218_6_192 values in the link table, the key that FilterList
			/// groups by.
			/// </summary>
			public int GetFilterRecordCount()
			{
				// The derived table has no alias, and the command's parameters are left as the
				// previous call set them, since the statement has no ? markers.
				this.Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + this.MapColumn("P2218_6_192") + " FROM " + this.MapTable("O2218_6") + ")";
				return Convert.ToInt32(this.Command.ExecuteScalar());
			}

			#endregion

			/// <summary>
			/// Forwards IDalBase.CheckRight to the inherited property, as in Picture.
			/// </summary>
			bool IDalBase.CheckRight
			{
				get { return base.CheckRight; }
				set { base.CheckRight = value; }
			}
		}


		/// <summary>
		/// Data access for the link table O2218_16, tying a picture to a row of O2218_13. It
		/// mirrors Album column for column, with its own table and column keys.
		/// </summary>
		public class Person : OleDbBase, QuanoRen.PictureModule.Dal.Picture.IPerson, IDalBase
		{
			#region IPerson Members

			/// <summary>
			/// Maps the GUID key P2218_16_182 to the numeric key P2218_16_183, returning 0 when no
			/// row matches.
			/// </summary>
			public int GetInnerIDFromGuid(Guid guid)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_16_182", MapType("P2218_16_182")).Value = guid;
				this.Command.CommandText = "SELECT " + MapColumn("P2218_16_183") + " FROM " + MapTable("O2218_16") + " WHERE " + MapColumn("P2218_16_182") + "=?";
				object result = this.Command.ExecuteScalar();
				if (result == null) return 0;
				else return (int)result;
			}

			/// <summary>
			/// Maps a numeric key to its P2218_16_182 GUID, or returns Guid.Empty when none
			/// matches.
			/// </summary>
			public Guid GetGuidFromInnerID(object id)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_16_183", MapType("P2218_16_183")).Value = id;
				this.Command.CommandText = "SELECT " + MapColumn("P2218_16_182") + " FROM " + MapTable("O2218_16") + " WHERE " + MapColumn("P2218_16_183") + "=?";
				object result = this.Command.ExecuteScalar();
				if (result == null) return Guid.Empty;
				else return (Guid)result;
			}

			/// <summary>
			/// Returns one link row as a dictionary, or null. A Guid id selects by P2218_16_182,
			/// and any other value by P2218_16_183.
			/// </summary>
			public Dictionary<string, object> Get(object id)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();

				StringBuilder builder = new StringBuilder("SELECT TOP 1");
				builder.Append(" " + MapColumn("P2218_16_182"));
				builder.Append("," + MapColumn("P2218_16_183"));
				builder.Append("," + MapColumn("P2218_16_184"));
				builder.Append("," + MapColumn("P2218_16_185"));
				builder.Append(" FROM " + MapTable("O2218_16"));

				// Only the runtime type decides the column: a GUID passed as a string is bound
				// against the numeric key.
				if (id is Guid)
				{
					builder.Append(" WHERE " + MapColumn("P2218_16_182") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_16_182", MapType("P2218_16_182")).Value = id;
				}
				else
				{
					builder.Append(" WHERE " + MapColumn("P2218_16_183") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_16_183", MapType("P2218_16_183")).Value = id;
				}
				this.Command.CommandText = builder.ToString();
				this.DataReader = this.Command.ExecuteReader();
				if (!this.DataReader.HasRows) { this.DataReader.Close(); return null; }
				this.DataReader.Read();
				int i = 0;
				item["P2218_16_182"] = this.DataReader[i++];
				item["P2218_16_183"] = this.DataReader[i++];
				item["P2218_16_184"] = this.DataReader[i++];
				item["P2218_16_185"] = this.DataReader[i++];

				this.DataReader.Close();
				return item;
			}

			/// <summary>
			/// Inserts the item's keys as given, with the parameters cleared first so only this
			/// item's values are bound.
			/// </summary>
			public void Add(Dictionary<string, object> item)
			{
				this.Command.Parameters.Clear();
				StringBuilder columns = new StringBuilder();
				StringBuilder values = new StringBuilder();
				this.PrepareParameters(columns, values, item);
				this.Command.CommandText = "INSERT INTO " + MapTable("O2218_16") + "(" + columns + ") VALUES(" + values + ")";
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Updates one row by P2218_16_183. The SET parameters come before the id parameter, in
			/// marker order.
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				StringBuilder builder = new StringBuilder("UPDATE " + MapTable("O2218_16") + " SET ");
				this.Command.Parameters.Clear();
				this.PrepareParameters(builder, changes);
				// Added after PrepareParameters because the WHERE ? is the last marker.
				this.Command.Parameters.Add("@P2218_16_183", MapType("P2218_16_183")).Value = id;
				builder.Append(" WHERE " + MapColumn("P2218_16_183") + "=?");
				this.Command.CommandText = builder.ToString();
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Deletes one link row by its numeric key; an unknown id deletes nothing.
			/// </summary>
			public void Delete(int id)
			{
				this.Command.CommandText = "DELETE FROM " + MapTable("O2218_16") + " WHERE " + MapColumn("P2218_16_183") + "=?";
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_16_183", MapType("P2218_16_183")).Value = id;
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Removes every link row between the given picture and the O2218_13 row, matching both
			/// GUIDs.
			/// </summary>
			public void Delete(Guid pictureID, Guid personID)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_16_184", MapType("P2218_16_184")).Value = pictureID;
				this.Command.Parameters.Add("@P2218_16_185", MapType("P2218_16_185")).Value = personID;
				this.Command.CommandText = "DELETE FROM " + MapTable("O2218_16") + " WHERE " + MapColumn("P2218_16_184") + "=? AND " + MapColumn("P2218_16_185") + "=?";
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Pages through link rows joined to O2218_13, qualifying the caller's condition and
			/// sort with mt. Paging follows the same TOP-and-skip scheme as the other lists.
			/// </summary>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2218_16_183", MapCSType("P2218_16_183"));
				dt.Columns.Add("P2218_16_185", MapCSType("P2218_16_185"));
				dt.Columns.Add("P2218_16_186", MapCSType("P2218_16_186"));
				dt.Columns.Add("P2218_16_187", MapCSType("P2218_16_187"));
				dt.Columns.Add("P2218_16_358", MapCSType("P2218_16_358"));
				dt.Columns.Add("P2218_16_359", MapCSType("P2218_16_359"));
				dt.Columns.Add("P2218_16_360", MapCSType("P2218_16_360"));
				this.Command.Parameters.Clear();

				// The inner join drops link rows whose P2218_16_185 has no row in O2218_13.
				string join = " INNER JOIN " + MapTable("O2218_13") + " AS t ON t." + MapColumn("P2218_13_40") + "=mt." + MapColumn("P2218_16_185");

				StringBuilder conditionBuilder = new StringBuilder();
				// An empty or null condition leaves the statement without a WHERE, so every joined
				// row is listed.
				if (!string.IsNullOrEmpty(condition))
				{
					conditionBuilder.Append(" WHERE " + condition);
					ParseCondition(conditionBuilder, "mt");
				}

				// The default order puts the highest P2218_16_183 first.
				if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + this.ParseSort(sort, "mt");
				else sort = " ORDER BY mt." + this.MapColumn("P2218_16_183") + " DESC";


				StringBuilder selectBuilder = new StringBuilder("SELECT");
				if (page > 0 && pageSize > 0)
				{
					selectBuilder.Append(" TOP " + (page * pageSize));
				}

				selectBuilder.Append(" mt." + this.MapColumn("P2218_16_183"));
				selectBuilder.Append(",mt." + this.MapColumn("P2218_16_185"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_45", this.Lang));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_291"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_292"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_293"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_294"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_41"));

				selectBuilder.Append(" FROM " + this.MapTable("O2218_16") + " AS mt");

				selectBuilder.Append(join + conditionBuilder + sort);


				this.Command.CommandText = selectBuilder.ToString();
				int index = 0;
				int count = 0;
				// Example: page 4 and pageSize 25 select TOP 100, skip 75 rows and keep the last
				// 25.
				int start = (page - 1) * pageSize;

				this.DataReader = this.Command.ExecuteReader();
				while (this.DataReader.Read())
				{
					if (pageSize != -1)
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

					dr["P2218_16_183"] = this.DataReader[i++];
					dr["P2218_16_185"] = this.DataReader[i++];
					dr["P2218_16_186"] = this.DataReader[i++];
					dr["P2218_16_187"] = this.DataReader[i++];
					dr["P2218_16_358"] = this.DataReader[i++];
					dr["P2218_16_359"] = this.DataReader[i] == DBNull.Value ? this.DataReader[7] : this.DataReader[i];
					i++;
					dr["P2218_16_360"] = this.DataReader[i++];

					dt.Rows.Add(dr);
					count++;
				}

				this.DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Counts the joined link rows under the same condition as List, giving List's unpaged
			/// total.
			/// </summary>
			public int GetRecordCount(string condition)
			{
				this.Command.Parameters.Clear();

				// The join is built the same way as in List so both counts and lists drop the same
				// unmatched rows.
				string join = " INNER JOIN " + MapTable("O2218_13") + " AS t ON t." + MapColumn("P2218_13_40") + "=mt." + MapColumn("P2218_16_185");

				StringBuilder builder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					builder.Append(" WHERE " + condition);
					ParseCondition(builder, "mt");
				}

				this.Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_16") + " AS mt" + join + builder;
				return Convert.ToInt32(this.Command.ExecuteScalar());
			}

			/// <summary>
			/// Lists each O2218_13 row that has links once, with its link count as the seventh
			/// column.
			/// </summary>
			public DataTable FilterList(int page, int pageSize, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2218_16_186", MapCSType("P2218_16_186"));
				dt.Columns.Add("P2218_16_187", MapCSType("P2218_16_187"));
				dt.Columns.Add("P2218_16_358", MapCSType("P2218_16_358"));
				dt.Columns.Add("P2218_16_359", MapCSType("P2218_16_359"));
				dt.Columns.Add("P2218_16_360", MapCSType("P2218_16_360"));
				dt.Columns.Add("P2218_16_188", MapCSType("P2218_16_188"));
				dt.Columns.Add("P2218_16_189", MapCSType("P2218_16_189"));

				if (!string.IsNullOrEmpty(sort))
				{
					// UsedTimes maps to position 7, the COUNT(*), and HitCount to position 6,
					// t.P2218_13_54, before the check below.
					sort = sort.Replace("UsedTimes", "7").Replace("HitCount" ,"6");
					// A sort that still holds anything but positions and asc or desc, such as a
					// column name, throws ArgumentException.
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

				selectBuilder.Append(" t." + this.MapColumn("P2218_13_45", this.Lang));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_291"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_292"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_293"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_294"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_54"));
				// The count of link rows per O2218_13 row; the default ORDER BY 7 DESC puts the
				// most-linked first.
				selectBuilder.Append(",COUNT(*)");
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_41"));

				// GROUP BY lists the key P2218_16_185 and every t column in the select list, so
				// each O2218_13 row appears once.
				selectBuilder.Append(" FROM " + this.MapTable("O2218_16") + " AS vtr INNER JOIN " + this.MapTable("O2218_13") + " AS t ON t." + this.MapColumn("P2218_13_40") + "=vtr." + this.MapColumn("P2218_16_185") + " GROUP BY vtr." + this.MapColumn("P2218_16_185") + ",t." + this.MapColumn("P2218_13_45", this.Lang) + ",t." + this.MapColumn("P2218_13_291") + ",t." + this.MapColumn("P2218_13_292") + ",t." + this.MapColumn("P2218_13_293") + ",t." + this.MapColumn("P2218_13_294") + ",t." + this.MapColumn("P2218_13_54") + ",t." + this.MapColumn("P2218_13_41") + sort);


				this.Command.CommandText = selectBuilder.ToString();
				int index = 0;
				int count = 0;
				int start = (page - 1) * pageSize;

				this.DataReader = this.Command.ExecuteReader();
				while (this.DataReader.Read())
				{
					if (pageSize != -1)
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

					dr["P2218_16_186"] = this.DataReader[i++];
					dr["P2218_16_187"] = this.DataReader[i++];
					dr["P2218_16_358"] = this.DataReader[i++];
					// Index 7, t.P2218_13_41, fills P2218_16_359 when that value is null.
					dr["P2218_16_359"] = this.DataReader[i] == DBNull.Value ? this.DataReader[7] : this.DataReader[i];
					i++;
					dr["P2218_16_360"] = this.DataReader[i++];
					// P2218_16_188 gets t.P2218_13_54 and P2218_16_189 the link count, matching
					// positions 6 and 7 of the sort.
					dr["P2218_16_188"] = this.DataReader[i++];
					dr["P2218_16_189"] = this.DataReader[i++];

					dt.Rows.Add(dr);
					count++;
				}

				this.DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Counts the distinct P2218_16_185 values, the grouping key of FilterList.
			/// </summary>
			public int GetFilterRecordCount()
			{
				this.Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + this.MapColumn("P2218_16_185") + " FROM " + this.MapTable("O2218_16") + ")";
				return Convert.ToInt32(this.Command.ExecuteScalar());
			}

			#endregion

			/// <summary>
			/// Forwards IDalBase.CheckRight to the inherited property.
			/// </summary>
			bool IDalBase.CheckRight
			{
				get { return base.CheckRight; }
				set { base.CheckRight = value; }
			}
		}


		/// <summary>
		/// Data access for the link table O2218_5, tying a picture to a row of O2218_8. It has the
		/// same shape as Album and Person, with its own table and column keys.
		/// </summary>
		public class Tag : OleDbBase, QuanoRen.PictureModule.Dal.Picture.ITag, IDalBase
		{
			#region ITag Members

			/// <summary>
			/// Maps the GUID key P2218_5_139 to the numeric key P2218_5_140, or returns 0 when no
			/// row matches.
			/// </summary>
			public int GetInnerIDFromGuid(Guid guid)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_5_139", MapType("P2218_5_139")).Value = guid;
				this.Command.CommandText = "SELECT " + MapColumn("P2218_5_140") + " FROM " + MapTable("O2218_5") + " WHERE " + MapColumn("P2218_5_139") + "=?";
				object result = this.Command.ExecuteScalar();
				if (result == null) return 0;
				else return (int)result;
			}

			public Guid GetGuidFromInnerID(object id)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_5_140", MapType("P2218_5_140")).Value = id;
				this.Command.CommandText = "SELECT " + MapColumn("P2218_5_139") + " FROM " + MapTable("O2218_5") + " WHERE " + MapColumn("P2218_5_140") + "=?";
				object result = this.Command.ExecuteScalar();
				if (result == null) return Guid.Empty;
				else return (Guid)result;
			}

			/// <summary>
			/// Returns one link row as a dictionary, or null when none matches. Only a Guid value
			/// selects by P2218_5_139, and everything else binds to P2218_5_140.
			/// </summary>
			public Dictionary<string, object> Get(object id)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();

				StringBuilder builder = new StringBuilder("SELECT TOP 1");
				builder.Append(" " + MapColumn("P2218_5_139"));
				builder.Append("," + MapColumn("P2218_5_140"));
				builder.Append("," + MapColumn("P2218_5_141"));
				builder.Append("," + MapColumn("P2218_5_142"));
				builder.Append(" FROM " + MapTable("O2218_5"));

				if (id is Guid)
				{
					builder.Append(" WHERE " + MapColumn("P2218_5_139") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_5_139", MapType("P2218_5_139")).Value = id;
				}
				else
				{
					builder.Append(" WHERE " + MapColumn("P2218_5_140") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_5_140", MapType("P2218_5_140")).Value = id;
				}
				this.Command.CommandText = builder.ToString();
				this.DataReader = this.Command.ExecuteReader();
				if (!this.DataReader.HasRows) { this.DataReader.Close(); return null; }
				this.DataReader.Read();
				int i = 0;
				item["P2218_5_139"] = this.DataReader[i++];
				item["P2218_5_140"] = this.DataReader[i++];
				item["P2218_5_141"] = this.DataReader[i++];
				item["P2218_5_142"] = this.DataReader[i++];

				this.DataReader.Close();
				return item;
			}

			/// <summary>
			/// Inserts the item's keys as given, after clearing the parameters.
			/// </summary>
			public void Add(Dictionary<string, object> item)
			{
				this.Command.Parameters.Clear();
				StringBuilder columns = new StringBuilder();
				StringBuilder values = new StringBuilder();
				this.PrepareParameters(columns, values, item);
				this.Command.CommandText = "INSERT INTO " + MapTable("O2218_5") + "(" + columns + ") VALUES(" + values + ")";
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Updates one row by P2218_5_140, adding the id parameter after the SET parameters to
			/// follow marker order.
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				StringBuilder builder = new StringBuilder("UPDATE " + MapTable("O2218_5") + " SET ");
				this.Command.Parameters.Clear();
				this.PrepareParameters(builder, changes);
				this.Command.Parameters.Add("@P2218_5_140", MapType("P2218_5_140")).Value = id;
				builder.Append(" WHERE " + MapColumn("P2218_5_140") + "=?");
				this.Command.CommandText = builder.ToString();
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Deletes one link row by its numeric key.
			/// </summary>
			public void Delete(int id)
			{
				this.Command.CommandText = "DELETE FROM " + MapTable("O2218_5") + " WHERE " + MapColumn("P2218_5_140") + "=?";
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_5_140", MapType("P2218_5_140")).Value = id;
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Removes every link row between the given picture and the O2218_8 row.
			/// </summary>
			public void Delete(Guid pictureID, Guid tagID)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_5_141", MapType("P2218_5_141")).Value = pictureID;
				this.Command.Parameters.Add("@P2218_5_142", MapType("P2218_5_142")).Value = tagID;
				this.Command.CommandText = "DELETE FROM " + MapTable("O2218_5") + " WHERE " + MapColumn("P2218_5_141") + "=? AND " + MapColumn("P2218_5_142") + "=?";
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Pages through link rows joined to O2218_8, with the caller's condition and sort
			/// qualified by mt.
			/// </summary>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2218_5_140", MapCSType("P2218_5_140"));
				dt.Columns.Add("P2218_5_142", MapCSType("P2218_5_142"));
				dt.Columns.Add("P2218_5_143", MapCSType("P2218_5_143"));
				dt.Columns.Add("P2218_5_144", MapCSType("P2218_5_144"));
				dt.Columns.Add("P2218_5_355", MapCSType("P2218_5_355"));
				dt.Columns.Add("P2218_5_356", MapCSType("P2218_5_356"));
				dt.Columns.Add("P2218_5_357", MapCSType("P2218_5_357"));
				this.Command.Parameters.Clear();

				// The inner join keeps only link rows whose P2218_5_142 has a row in O2218_8.
				string join = " INNER JOIN " + MapTable("O2218_8") + " AS t ON t." + MapColumn("P2218_8_212") + "=mt." + MapColumn("P2218_5_142");

				StringBuilder conditionBuilder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					conditionBuilder.Append(" WHERE " + condition);
					ParseCondition(conditionBuilder, "mt");
				}

				if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + this.ParseSort(sort, "mt");
				else sort = " ORDER BY mt." + this.MapColumn("P2218_5_140") + " DESC";


				StringBuilder selectBuilder = new StringBuilder("SELECT");
				if (page > 0 && pageSize > 0)
				{
					selectBuilder.Append(" TOP " + (page * pageSize));
				}

				selectBuilder.Append(" mt." + this.MapColumn("P2218_5_140"));
				selectBuilder.Append(",mt." + this.MapColumn("P2218_5_142"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_214", this.Lang));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_326"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_327"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_328"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_329"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_213"));

				selectBuilder.Append(" FROM " + this.MapTable("O2218_5") + " AS mt");

				// join, WHERE and ORDER BY are appended in that order, the order SQL requires
				// after the FROM.
				selectBuilder.Append(join + conditionBuilder + sort);


				this.Command.CommandText = selectBuilder.ToString();
				int index = 0;
				int count = 0;
				int start = (page - 1) * pageSize;

				this.DataReader = this.Command.ExecuteReader();
				while (this.DataReader.Read())
				{
					if (pageSize != -1)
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

					dr["P2218_5_140"] = this.DataReader[i++];
					dr["P2218_5_142"] = this.DataReader[i++];
					dr["P2218_5_143"] = this.DataReader[i++];
					dr["P2218_5_144"] = this.DataReader[i++];
					dr["P2218_5_355"] = this.DataReader[i++];
					// Index 7 is t.P2218_8_213, used only when P2218_5_356 is null.
					dr["P2218_5_356"] = this.DataReader[i] == DBNull.Value ? this.DataReader[7] : this.DataReader[i];
					i++;
					dr["P2218_5_357"] = this.DataReader[i++];

					dt.Rows.Add(dr);
					count++;
				}

				this.DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Counts the joined link rows under the same condition as List.
			/// </summary>
			public int GetRecordCount(string condition)
			{
				this.Command.Parameters.Clear();

				string join = " INNER JOIN " + MapTable("O2218_8") + " AS t ON t." + MapColumn("P2218_8_212") + "=mt." + MapColumn("P2218_5_142");

				StringBuilder builder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					builder.Append(" WHERE " + condition);
					ParseCondition(builder, "mt");
				}

				this.Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_5") + " AS mt" + join + builder;
				return Convert.ToInt32(this.Command.ExecuteScalar());
			}

			/// <summary>
			/// Lists each O2218_8 row that has links once, with the number of link rows as the
			/// seventh column, paged like List.
			/// </summary>
			public DataTable FilterList(int page, int pageSize, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2218_5_143", MapCSType("P2218_5_143"));
				dt.Columns.Add("P2218_5_144", MapCSType("P2218_5_144"));
				dt.Columns.Add("P2218_5_355", MapCSType("P2218_5_355"));
				dt.Columns.Add("P2218_5_356", MapCSType("P2218_5_356"));
				dt.Columns.Add("P2218_5_357", MapCSType("P2218_5_357"));
				dt.Columns.Add("P2218_5_145", MapCSType("P2218_5_145"));
				dt.Columns.Add("P2218_5_146", MapCSType("P2218_5_146"));

				if (!string.IsNullOrEmpty(sort))
				{
					// UsedTimes becomes position 7, the COUNT(*), and HitCount becomes position 6,
					// t.P2218_8_215; the check below then allows only positions with asc or desc.
					sort = sort.Replace("UsedTimes", "7").Replace("HitCount" ,"6");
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
				// The link count per O2218_8 row, which the default ORDER BY 7 DESC sorts on.
				selectBuilder.Append(",COUNT(*)");
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_213"));

				selectBuilder.Append(" FROM " + this.MapTable("O2218_5") + " AS vtr INNER JOIN " + this.MapTable("O2218_8") + " AS t ON t." + this.MapColumn("P2218_8_212") + "=vtr." + this.MapColumn("P2218_5_142") + " GROUP BY vtr." + this.MapColumn("P2218_5_142") + ",t." + this.MapColumn("P2218_8_214", this.Lang) + ",t." + this.MapColumn("P2218_8_326") + ",t." + this.MapColumn("P2218_8_327") + ",t." + this.MapColumn("P2218_8_328") + ",t." + this.MapColumn("P2218_8_329") + ",t." + this.MapColumn("P2218_8_215") + ",t." + this.MapColumn("P2218_8_213") + sort);


				this.Command.CommandText = selectBuilder.ToString();
				int index = 0;
				int count = 0;
				int start = (page - 1) * pageSize;

				this.DataReader = this.Command.ExecuteReader();
				while (this.DataReader.Read())
				{
					if (pageSize != -1)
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

					dr["P2218_5_143"] = this.DataReader[i++];
					dr["P2218_5_144"] = this.DataReader[i++];
					dr["P2218_5_355"] = this.DataReader[i++];
					// Index 7, t.P2218_8_213, fills P2218_5_356 when that column is null.
					dr["P2218_5_356"] = this.DataReader[i] == DBNull.Value ? this.DataReader[7] : this.DataReader[i];
					i++;
					dr["P2218_5_357"] = this.DataReader[i++];
					// P2218_5_145 gets t.P2218_8_215 and P2218_5_146 the link count, the columns
					// at sort positions 6 and 7.
					dr["P2218_5_145"] = this.DataReader[i++];
					dr["P2218_5_146"] = this.DataReader[i++];

					dt.Rows.Add(dr);
					count++;
				}

				this.DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Counts the distinct P2218_5_142 values, the key FilterList groups by.
			/// </summary>
			public int GetFilterRecordCount()
			{
				this.Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + this.MapColumn("P2218_5_142") + " FROM " + this.MapTable("O2218_5") + ")";
				return Convert.ToInt32(this.Command.ExecuteScalar());
			}

			#endregion

			/// <summary>
			/// Forwards IDalBase.CheckRight to the inherited property.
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
