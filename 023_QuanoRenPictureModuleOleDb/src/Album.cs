/*
 * Stores albums through OleDb. The nested Person and Tag classes do the same for the rows that
 * link an album to an O2218_13 or an O2218_8 entry. Methods turn dictionaries keyed by column keys
 * into SQL and read results back into dictionaries and DataTables. Every method goes through the
 * Command and DataReader inherited from OleDbBase, so each one sets its own command text and
 * parameters before it runs. Because OleDb binds "?" placeholders by position, parameters must be
 * added in the same order as their placeholders appear in the SQL. Album edits and deletions also
 * rewrite pipe-delimited lists in matching O2218_4 rows, and album listing and counting build
 * their WHERE clause the same way, including the language filter and the per-user restriction used
 * when CheckRight is on.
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
	/// Album rows live in O2218_1 and are addressed either by the integer P2218_1_86 or by the Guid
	/// P2218_1_85; some text columns are requested through MapColumn together with this.Lang. When
	/// CheckRight is on and the current user's HasSelfLimitation entry is true, Get, Modify,
	/// Delete, List and GetRecordCount add a condition that P2218_1_93 equals that user's ID,
	/// parsed as a Guid.
	/// </summary>
	public class Album : OleDbBase, QuanoRen.PictureModule.Dal.IAlbum, IDalBase
	{
		#region IAlbum Members

		/// <summary>
		/// Looks up P2218_1_86 for the row whose P2218_1_85 equals the Guid. ExecuteScalar gives
		/// null when no row matches, which becomes 0, and the unboxing cast requires the column to
		/// come back as an Int32.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_1_85", MapType("P2218_1_85")).Value = guid;
			this.Command.CommandText = "SELECT " + MapColumn("P2218_1_86") + " FROM " + MapTable("O2218_1") + " WHERE " + MapColumn("P2218_1_85") + "=?";
			object result = this.Command.ExecuteScalar();
			if (result == null) return 0;
			else return (int)result;
		}

		/// <summary>
		/// Inverse of GetInnerIDFromGuid: an unmatched id yields Guid.Empty and a match is unboxed
		/// directly to Guid.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86")).Value = id;
			this.Command.CommandText = "SELECT " + MapColumn("P2218_1_85") + " FROM " + MapTable("O2218_1") + " WHERE " + MapColumn("P2218_1_86") + "=?";
			object result = this.Command.ExecuteScalar();
			if (result == null) return Guid.Empty;
			else return (Guid)result;
		}

		/// <summary>
		/// Returns one album as a dictionary keyed by column key, or null when nothing matches. A
		/// Guid id matches P2218_1_85 and any other non-string id matches P2218_1_86. A string is
		/// first tried against P2218_1_280; only when that finds nothing is it reinterpreted: a
		/// GUID-shaped string becomes a Guid lookup, an all-digit string is looked up as
		/// P2218_1_86, and any other string returns null. Example: "12" with no P2218_1_280 match
		/// is retried as P2218_1_86 = "12".
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();

			// The reads further down take these columns by index in exactly this order, so adding,
			// removing or moving a column here needs the same change in the read sequence.
			StringBuilder builder = new StringBuilder("SELECT TOP 1");
			builder.Append(" " + this.MapColumn("P2218_1_85"));
			builder.Append("," + this.MapColumn("P2218_1_86"));
			builder.Append("," + this.MapColumn("P2218_1_87", this.Lang));
			builder.Append("," + this.MapColumn("P2218_1_345"));
			builder.Append("," + this.MapColumn("P2218_1_105"));
			builder.Append("," + this.MapColumn("P2218_1_110", this.Lang));
			builder.Append("," + this.MapColumn("P2218_1_283"));
			builder.Append("," + this.MapColumn("P2218_1_284"));
			builder.Append("," + this.MapColumn("P2218_1_285"));
			builder.Append("," + this.MapColumn("P2218_1_286"));
			builder.Append("," + this.MapColumn("P2218_1_88", this.Lang));
			builder.Append("," + this.MapColumn("P2218_1_89"));
			builder.Append("," + this.MapColumn("P2218_1_90"));
			builder.Append("," + this.MapColumn("P2218_1_100", this.Lang));
			builder.Append("," + this.MapColumn("P2218_1_101", this.Lang));
			builder.Append("," + this.MapColumn("P2218_1_115"));
			builder.Append("," + this.MapColumn("P2218_1_93"));
			builder.Append("," + this.MapColumn("P2218_1_91"));
			builder.Append("," + this.MapColumn("P2218_1_116"));
			builder.Append("," + this.MapColumn("P2218_1_94"));
			builder.Append("," + this.MapColumn("P2218_1_92"));
			builder.Append("," + this.MapColumn("P2218_1_95"));
			builder.Append("," + this.MapColumn("P2218_1_96"));
			builder.Append("," + this.MapColumn("P2218_1_97"));
			builder.Append("," + this.MapColumn("P2218_1_98"));
			builder.Append("," + this.MapColumn("P2218_1_99"));
			builder.Append("," + this.MapColumn("P2218_1_102"));
			builder.Append("," + this.MapColumn("P2218_1_103"));
			builder.Append("," + this.MapColumn("P2218_1_112", this.Lang));
			builder.Append("," + this.MapColumn("P2218_1_291"));
			builder.Append("," + this.MapColumn("P2218_1_292"));
			builder.Append("," + this.MapColumn("P2218_1_293"));
			builder.Append("," + this.MapColumn("P2218_1_294"));
			builder.Append("," + this.MapColumn("P2218_1_114", this.Lang));
			builder.Append("," + this.MapColumn("P2218_1_287"));
			builder.Append("," + this.MapColumn("P2218_1_288"));
			builder.Append("," + this.MapColumn("P2218_1_289"));
			builder.Append("," + this.MapColumn("P2218_1_290"));
			builder.Append("," + this.MapColumn("P2218_1_278"));
			builder.Append("," + this.MapColumn("P2218_1_279"));
			builder.Append("," + this.MapColumn("P2218_1_280"));
			builder.Append("," + this.MapColumn("P2218_1_281"));
			builder.Append("," + this.MapColumn("P2218_1_282"));
			builder.Append(" FROM " + this.MapTable("O2218_1"));

			// found records that the string lookup already left an open reader with rows, so the
			// fallback query below is skipped and that reader is read instead.
			bool found = false;
			if (id is string)
			{
				// CommandText is built from the builder plus a WHERE here, leaving the builder
				// itself without a WHERE so the fallback query can still append its own if this
				// one misses.
				this.Command.CommandText = builder + " WHERE " + this.MapColumn("P2218_1_280") + "=?";
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_1_280", MapType("P2218_1_280")).Value = id;
				// The user restriction comes after the P2218_1_280 placeholder and its parameter
				// is added second, keeping the parameter order equal to the placeholder order.
				if (this.CheckRight)
				{
					System.Collections.Generic.Dictionary<string, string> u = this.Manager.User;
					if (u != null && Convert.ToBoolean(u["HasSelfLimitation"]))
					{
						this.Command.CommandText += " AND " + this.MapColumn("P2218_1_93") + "=?";
						this.Command.Parameters.Add("@P2218_1_93", MapType("P2218_1_93")).Value = new Guid(u["ID"]);
					}
				}
				this.DataReader = this.Command.ExecuteReader();
				if (this.DataReader.HasRows) found = true;
				else
				{
					// The first reader is closed before the command is executed again for the
					// fallback lookup.
					this.DataReader.Close();

					// The pattern takes 32 hex digits grouped 8-4-4-4-12 with optional hyphens and
					// optional surrounding braces. A digit-only string is left as a string, so the
					// branch below binds it to P2218_1_86.
					if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
						id = new Guid(id.ToString());
					else if (!Regex.IsMatch(id.ToString(), @"^\d+$")) return null;
				}
			}
			// Reached for non-string ids and for a string that missed on P2218_1_280 and was
			// either converted to a Guid or kept as digits.
			if (!found)
			{
				if (id is Guid)
				{
					builder.Append(" WHERE " + this.MapColumn("P2218_1_85") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_1_85", MapType("P2218_1_85")).Value = id;
				}
				else
				{
					builder.Append(" WHERE " + this.MapColumn("P2218_1_86") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86")).Value = id;
				}
				// Same user restriction as the string path, appended to the builder this time
				// because CommandText is assigned from the builder only afterwards.
				if (this.CheckRight)
				{
					System.Collections.Generic.Dictionary<string, string> u = this.Manager.User;
					if (u != null)
					{
						if (Convert.ToBoolean(u["HasSelfLimitation"]))
						{
							builder.Append(" AND " + this.MapColumn("P2218_1_93") + "=?");
							this.Command.Parameters.Add("@P2218_1_93", MapType("P2218_1_93")).Value = new Guid(u["ID"]);
						}
					}
				}
				this.Command.CommandText = builder.ToString();
				this.DataReader = this.Command.ExecuteReader();
				// A miss closes the reader before returning null, so no reader stays open on the
				// shared command.
				if (!this.DataReader.HasRows) { this.DataReader.Close(); return null; }
			}
			// Only the first row is read, and TOP 1 already limits the result to it.
			this.DataReader.Read();
			int i = 0;
			item["P2218_1_85"] = this.DataReader[i++];
			item["P2218_1_86"] = this.DataReader[i++];
			item["P2218_1_87"] = this.DataReader[i++];
			item["P2218_1_345"] = this.DataReader[i++];
			// A null P2218_1_105 is returned as Guid.Empty, as are P2218_1_93 and P2218_1_94
			// below, so callers can treat these three as Guid values; all other columns keep
			// DBNull.
			item["P2218_1_105"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
			i++;
			item["P2218_1_110"] = this.DataReader[i++];
			item["P2218_1_283"] = this.DataReader[i++];
			item["P2218_1_284"] = this.DataReader[i++];
			item["P2218_1_285"] = this.DataReader[i++];
			item["P2218_1_286"] = this.DataReader[i++];
			item["P2218_1_88"] = this.DataReader[i++];
			item["P2218_1_89"] = this.DataReader[i++];
			item["P2218_1_90"] = this.DataReader[i++];
			item["P2218_1_100"] = this.DataReader[i++];
			item["P2218_1_101"] = this.DataReader[i++];
			item["P2218_1_115"] = this.DataReader[i++];
			item["P2218_1_93"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
			i++;
			item["P2218_1_91"] = this.DataReader[i++];
			item["P2218_1_116"] = this.DataReader[i++];
			item["P2218_1_94"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
			i++;
			item["P2218_1_92"] = this.DataReader[i++];
			item["P2218_1_95"] = this.DataReader[i++];
			item["P2218_1_96"] = this.DataReader[i++];
			item["P2218_1_97"] = this.DataReader[i++];
			item["P2218_1_98"] = this.DataReader[i++];
			item["P2218_1_99"] = this.DataReader[i++];
			item["P2218_1_102"] = this.DataReader[i++];
			item["P2218_1_103"] = this.DataReader[i++];
			item["P2218_1_112"] = this.DataReader[i++];
			item["P2218_1_291"] = this.DataReader[i++];
			item["P2218_1_292"] = this.DataReader[i++];
			item["P2218_1_293"] = this.DataReader[i++];
			item["P2218_1_294"] = this.DataReader[i++];
			item["P2218_1_114"] = this.DataReader[i++];
			item["P2218_1_287"] = this.DataReader[i++];
			item["P2218_1_288"] = this.DataReader[i++];
			item["P2218_1_289"] = this.DataReader[i++];
			item["P2218_1_290"] = this.DataReader[i++];
			item["P2218_1_278"] = this.DataReader[i++];
			item["P2218_1_279"] = this.DataReader[i++];
			// A null P2218_1_280 falls back to reader column 1, which is P2218_1_86. Modify and
			// Delete use the same fallback, taking the id's text when the stored P2218_1_280 is
			// empty. Example: id 7 with no P2218_1_280 returns 7 under this key.
			item["P2218_1_280"] = this.DataReader[i] == DBNull.Value ? this.DataReader[1] : this.DataReader[i];
			i++;
			item["P2218_1_281"] = this.DataReader[i++];
			item["P2218_1_282"] = this.DataReader[i++];

			this.DataReader.Close();
			return item;
		}

		/// <summary>
		/// Inserts a new album from the column keys in item. First P2218_1_104 is added as "|" +
		/// Lang + "|" and the two flag keys are turned into values for P2218_1_96 and P2218_1_97.
		/// The caller's dictionary is changed in place, and because Dictionary.Add is used, an item
		/// that already holds P2218_1_104 throws ArgumentException.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			this.Command.Parameters.Clear();
			item.Add("P2218_1_104", "|" + this.Lang + "|");
			// P2218_1_106 is a flag, not a column. True gives the album the next P2218_1_96 value:
			// MAX plus 1, or 1 when MAX comes back as DBNull on an empty table. False gives 0. The
			// flag key is then removed so it never reaches PrepareParameters. Example: a current
			// maximum of 5 stores 6.
			if (item.ContainsKey("P2218_1_106"))
			{
				if (Convert.ToBoolean(item["P2218_1_106"]))
				{
					this.Command.CommandText = "SELECT MAX(" + this.MapColumn("P2218_1_96") + ") + 1 FROM " + this.MapTable("O2218_1");
					object result = this.Command.ExecuteScalar();
					if (result == DBNull.Value) item["P2218_1_96"] = 1;
					else item["P2218_1_96"] = result;
				}
				else item["P2218_1_96"] = 0;
				item.Remove("P2218_1_106");
			}
			// Same conversion for the P2218_1_107 flag, which sets P2218_1_97.
			if (item.ContainsKey("P2218_1_107"))
			{
				if (Convert.ToBoolean(item["P2218_1_107"]))
				{
					this.Command.CommandText = "SELECT MAX(" + this.MapColumn("P2218_1_97") + ") + 1 FROM " + this.MapTable("O2218_1");
					object result = this.Command.ExecuteScalar();
					if (result == DBNull.Value) item["P2218_1_97"] = 1;
					else item["P2218_1_97"] = result;
				}
				else item["P2218_1_97"] = 0;
				item.Remove("P2218_1_107");
			}


			// PrepareParameters receives both builders together with item; their contents become
			// the column list and the VALUES list of the INSERT.
			StringBuilder columns = new StringBuilder();
			StringBuilder values = new StringBuilder();
			this.PrepareParameters(columns, values, item);
			this.Command.CommandText = "INSERT INTO " + this.MapTable("O2218_1") + "(" + columns + ") VALUES(" + values + ")";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates album id with the given changes. When a change touches this language's name (key
		/// "P2218_1_87" + Lang) or any of P2218_1_278 to P2218_1_281, it first rewrites the
		/// matching segment in every O2218_4 row whose P2218_4_271 list contains the album's
		/// current folder path. It then adds this.Lang to P2218_1_104 if missing, converts the flag
		/// keys as Add does, and runs the UPDATE. The changes dictionary is modified in place.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			this.Command.Parameters.Clear();
			string folderPathChanges = null;
			// columnsAlbum always starts with P2218_4_148 and P2218_4_271. In the loaded table,
			// row[0] is therefore the key used in each UPDATE's WHERE, and row[1] is the path list
			// used to find the album's position.
			string columnsAlbum = this.MapColumn("P2218_4_148") + "," + this.MapColumn("P2218_4_271");
			// Each present change adds one parameter, in the same order as its "column=?" piece is
			// appended to folderPathChanges, so the SET placeholders and parameters stay aligned.
			// The parameter's value is replaced per row in the loop. The name key carries the
			// language suffix, so only the current language's name list is touched.
			if (changes.ContainsKey("P2218_1_87" + this.Lang))
			{
				this.Command.Parameters.Add("@P2218_4_179", this.MapType("P2218_4_179")).Value = changes["P2218_1_87" + this.Lang];
				columnsAlbum += "," + this.MapColumn("P2218_4_179", this.Lang);
				folderPathChanges = this.MapColumn("P2218_4_179", this.Lang) + "=?";
			}
			// Each later key follows the same pattern, prefixing a comma when folderPathChanges
			// already holds a piece.
			if (changes.ContainsKey("P2218_1_278"))
			{
				this.Command.Parameters.Add("@P2218_4_269", this.MapType("P2218_4_269")).Value = changes["P2218_1_278"];
				columnsAlbum += "," + this.MapColumn("P2218_4_269");
				if (folderPathChanges != null) folderPathChanges += ",";
				folderPathChanges += this.MapColumn("P2218_4_269") + "=?";
			}
			if (changes.ContainsKey("P2218_1_279"))
			{
				this.Command.Parameters.Add("@P2218_4_270", this.MapType("P2218_4_270")).Value = changes["P2218_1_279"];
				columnsAlbum += "," + this.MapColumn("P2218_4_270");
				if (folderPathChanges != null) folderPathChanges += ",";
				folderPathChanges += this.MapColumn("P2218_4_270") + "=?";
			}
			// P2218_4_271 is already part of columnsAlbum, so only its SET piece and its parameter
			// are added here.
			if (changes.ContainsKey("P2218_1_280"))
			{
				this.Command.Parameters.Add("@P2218_4_271", this.MapType("P2218_4_271")).Value = changes["P2218_1_280"];
				if (folderPathChanges != null) folderPathChanges += ",";
				folderPathChanges += this.MapColumn("P2218_4_271") + "=?";
			}
			if (changes.ContainsKey("P2218_1_281"))
			{
				this.Command.Parameters.Add("@P2218_4_272", this.MapType("P2218_4_272")).Value = changes["P2218_1_281"];
				columnsAlbum += "," + this.MapColumn("P2218_4_272");
				if (folderPathChanges != null) folderPathChanges += ",";
				folderPathChanges += this.MapColumn("P2218_4_272") + "=?";
			}
			// Parameters exist at this point only if one of the five keys above was present;
			// otherwise the O2218_4 rewrite is skipped.
			if (this.Command.Parameters.Count > 0)
			{
				this.Command.CommandText = "SELECT TOP 1 " + this.MapColumn("P2218_1_280") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_86") + "=" + id;
				// Convert.ToString turns DBNull or a missing row into "", and the album's id text
				// is then used as its path segment, the same fallback Get applies.
				string originalAlbumFolderPath = Convert.ToString(this.Command.ExecuteScalar());
				if (originalAlbumFolderPath == "")
					originalAlbumFolderPath = id.ToString();
				OleDbDataAdapter albumAdapter = new OleDbDataAdapter();
				albumAdapter.SelectCommand = this.Command;

				DataTable ps = new DataTable();
				// The LIKE pattern surrounds the path with pipes, so only a whole segment matches;
				// single quotes are doubled to keep the literal intact. Example: path "b" matches
				// "|a|b|c|" but not "|a|bc|".
				this.Command.CommandText = "SELECT " + columnsAlbum + " FROM " + this.MapTable("O2218_4") + " WHERE " + this.MapColumn("P2218_4_271") + " LIKE '%|" + originalAlbumFolderPath.Replace("'", "''") + "|%'";
				albumAdapter.Fill(ps);

				// The key parameter is added after all SET parameters because its placeholder ends
				// the UPDATE; the per-row assignment of row[0] relies on it being the last
				// parameter.
				this.Command.Parameters.Add("@P2218_4_148", this.MapType("P2218_4_148"));

				foreach (DataRow row in ps.Rows)
				{
					// albumIndex is the album's position in the P2218_4_271 list, reused to pick
					// the same position in the parallel name and P2218_4_269, 270 and 272 lists.
					int albumIndex = 0;
					string path = null;

					// Splitting "|a|b|c|" on '|' yields empty first and last elements, so the
					// loops run over indexes 1 to Length-2 and rebuild the string with leading and
					// trailing pipes. Example: old path b and new P2218_1_280 value x give
					// albumIndex 2 and the list "|a|x|c|".
					string[] paths = row[1].ToString().Split('|');
					for (int i = 1; i < paths.Length - 1; i++)
					{
						if (paths[i] == originalAlbumFolderPath) albumIndex = i;
						if (path == null) path = "|";
						// In this loop the new value is swapped in at the same step where
						// albumIndex is set, so it replaces the segment wherever the old path
						// appears.
						if (albumIndex == i && changes.ContainsKey("P2218_1_280"))
							path += changes["P2218_1_280"] + "|";
						else
							path += paths[i] + "|";
					}

					// The P2218_4_271 parameter and SET piece exist only when P2218_1_280 changed,
					// so the rebuilt list is assigned only then.
					if (changes.ContainsKey("P2218_1_280"))
						this.Command.Parameters["@P2218_4_271"].Value = path;

					// The name list for this.Lang is rewritten at albumIndex, and all other
					// positions are copied unchanged.
					if (changes.ContainsKey("P2218_1_87" + this.Lang))
					{
						path = null;
						// The square brackets are trimmed from the MapColumn result so the name
						// can index the DataTable column produced by Fill.
						string[] pathsL = row[MapColumn("P2218_4_179", this.Lang).TrimStart('[').TrimEnd(']')].ToString().Split('|');
						for (int i = 1; i < pathsL.Length - 1; i++)
						{
							if (path == null) path = "|";
							if (albumIndex == i)
								path += changes["P2218_1_87" + this.Lang] + "|";
							else
								path += pathsL[i] + "|";
						}
						this.Command.Parameters["@P2218_4_179"].Value = path;
					}

					// Same positional rewrite for P2218_4_269, using the P2218_1_278 change.
					if (changes.ContainsKey("P2218_1_278"))
					{
						path = null;
						string[] pathsL = row[MapColumn("P2218_4_269").TrimStart('[').TrimEnd(']')].ToString().Split('|');
						for (int i = 1; i < pathsL.Length - 1; i++)
						{
							if (path == null) path = "|";
							if (albumIndex == i)
								path += changes["P2218_1_278"] + "|";
							else
								path += pathsL[i] + "|";
						}
						this.Command.Parameters["@P2218_4_269"].Value = path;
					}

					// Same positional rewrite for P2218_4_270, using the P2218_1_279 change.
					if (changes.ContainsKey("P2218_1_279"))
					{
						path = null;
						string[] pathsL = row[MapColumn("P2218_4_270").TrimStart('[').TrimEnd(']')].ToString().Split('|');
						for (int i = 1; i < pathsL.Length - 1; i++)
						{
							if (path == null) path = "|";
							if (albumIndex == i)
								path += changes["P2218_1_279"] + "|";
							else
								path += pathsL[i] + "|";
						}
						this.Command.Parameters["@P2218_4_270"].Value = path;
					}
					
					// Same positional rewrite for P2218_4_272, using the P2218_1_281 change.
					if (changes.ContainsKey("P2218_1_281"))
					{
						path = null;
						string[] pathsL = row[MapColumn("P2218_4_272").TrimStart('[').TrimEnd(']')].ToString().Split('|');
						for (int i = 1; i < pathsL.Length - 1; i++)
						{
							if (path == null) path = "|";
							if (albumIndex == i)
								path += changes["P2218_1_281"] + "|";
							else
								path += pathsL[i] + "|";
						}
						this.Command.Parameters["@P2218_4_272"].Value = path;
					}

					// The last parameter is the P2218_4_148 one added before the loop, so row[0]
					// fills the WHERE placeholder. The SET text is reassigned on each pass but is
					// identical every time.
					this.Command.Parameters[this.Command.Parameters.Count - 1].Value = row[0];
					this.Command.CommandText = "UPDATE " + this.MapTable("O2218_4") + " SET " + folderPathChanges + " WHERE " + this.MapColumn("P2218_4_148") + "=?";
					this.Command.ExecuteNonQuery();
				}
			}


			// Clears the O2218_4 parameters, because the album's own statements bind theirs from
			// scratch.
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_1_104") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
			// P2218_1_104 holds a pipe-delimited list of Lang values. When this.Lang is not yet in
			// it, the extended list is added to changes so the UPDATE writes it. Example: "|en|"
			// becomes "|en|fr|" when Lang is fr.
			string lang = Convert.ToString(this.Command.ExecuteScalar());
			if (!lang.Contains("|" + this.Lang + "|")) changes.Add("P2218_1_104", lang + this.Lang + "|");
			// Same flag conversion as Add. The MAX query covers the whole table, including this
			// album's own current value. Example: if this album already holds the top value 5,
			// setting the flag stores 6.
			if (changes.ContainsKey("P2218_1_106"))
			{
				if (Convert.ToBoolean(changes["P2218_1_106"]))
				{
					this.Command.CommandText = "SELECT MAX(" + this.MapColumn("P2218_1_96") + ") + 1 FROM " + this.MapTable("O2218_1");
					object result = this.Command.ExecuteScalar();
					if (result == DBNull.Value) changes["P2218_1_96"] = 1;
					else changes["P2218_1_96"] = result;
				}
				else changes["P2218_1_96"] = 0;
				changes.Remove("P2218_1_106");
			}
			if (changes.ContainsKey("P2218_1_107"))
			{
				if (Convert.ToBoolean(changes["P2218_1_107"]))
				{
					this.Command.CommandText = "SELECT MAX(" + this.MapColumn("P2218_1_97") + ") + 1 FROM " + this.MapTable("O2218_1");
					object result = this.Command.ExecuteScalar();
					if (result == DBNull.Value) changes["P2218_1_97"] = 1;
					else changes["P2218_1_97"] = result;
				}
				else changes["P2218_1_97"] = 0;
				changes.Remove("P2218_1_107");
			}
			// Parameters are added in placeholder order: PrepareParameters' SET values first, then
			// the id, then the optional user restriction.
			StringBuilder builder = new StringBuilder("UPDATE " + this.MapTable("O2218_1") + " SET ");
			this.Command.Parameters.Clear();
			this.PrepareParameters(builder, changes);
			this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86")).Value = id;
			builder.Append(" WHERE " + this.MapColumn("P2218_1_86") + "=?");
			if (this.CheckRight)
			{
				System.Collections.Generic.Dictionary<string, string> u = this.Manager.User;
				if (u != null)
				{
					if (Convert.ToBoolean(u["HasSelfLimitation"]))
					{
						builder.Append(" AND " + this.MapColumn("P2218_1_93") + "=?");
						this.Command.Parameters.Add("@P2218_1_93", MapType("P2218_1_93")).Value = new Guid(u["ID"]);
					}
				}
			}
			this.Command.CommandText = builder.ToString();
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes album id. Before that, it removes the album's segment from every O2218_4 row
		/// whose P2218_4_271 list contains the album's folder path, so the five parallel lists in
		/// those rows stay aligned. The self-limitation condition is added only to the final DELETE
		/// statement.
		/// </summary>
		public void Delete(int id)
		{
			// Prepare some information
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86")).Value = id;
			this.Command.CommandText = "SELECT TOP 1 " + this.MapColumn("P2218_1_280") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_86") + "=" + id;
			// Same folder-path fallback as Modify: an empty P2218_1_280 means the id's text is the
			// segment to remove.
			string originalAlbumFolderPath = this.Command.ExecuteScalar().ToString();
			if (originalAlbumFolderPath == "")
				originalAlbumFolderPath = id.ToString();
			OleDbDataAdapter adapter = new OleDbDataAdapter();
			adapter.SelectCommand = this.Command;

			DataTable ps = new DataTable();
			// The fixed column order makes row[0] the key and row[1] to row[5] the name list for
			// this.Lang and the P2218_4_269, 270, 271 and 272 lists.
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_4_148") + "," + this.MapColumn("P2218_4_179", this.Lang) + "," + this.MapColumn("P2218_4_269") + "," + this.MapColumn("P2218_4_270") + "," + this.MapColumn("P2218_4_271") + "," + this.MapColumn("P2218_4_272") + " FROM " + this.MapTable("O2218_4") + " WHERE " + this.MapColumn("P2218_4_271") + " LIKE '%|" + originalAlbumFolderPath.Replace("'", "''") + "|%'";
			adapter.Fill(ps);
			// Six parameters in the same order as the six placeholders of the per-row UPDATE;
			// their values are set by index in the loop.
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_4_179", MapType("P2218_4_179"));
			this.Command.Parameters.Add("@P2218_4_269", MapType("P2218_4_269"));
			this.Command.Parameters.Add("@P2218_4_270", MapType("P2218_4_270"));
			this.Command.Parameters.Add("@P2218_4_271", MapType("P2218_4_271"));
			this.Command.Parameters.Add("@P2218_4_272", MapType("P2218_4_272"));
			this.Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148"));
			foreach (DataRow row in ps.Rows)
			{
				string remainingNames = null;
				string remainingPageGenerates = null;
				string remainingPageTemplates = null;
				string remainingPageIDs = null;
				string remainingPageExtensions = null;

				// The P2218_4_271 list (pageIDs) drives the loop and the other lists are read at
				// the same index. The names list is guarded with "" for indexes past its end.
				string[] names = row[1].ToString().Split('|');
				string[] pageGenerates = row[2].ToString().Split('|');
				string[] pageTemplates = row[3].ToString().Split('|');
				string[] pageIDs = row[4].ToString().Split('|');
				string[] pageExtensions = row[5].ToString().Split('|');


				// Every segment whose P2218_4_271 value differs from the album's path is kept in
				// all five lists, and the matching one is dropped. Example: "|a|b|c|" with path b
				// becomes "|a|c|", and each other list loses its second segment too.
				for (int i = 1; i < pageIDs.Length - 1; i++)
				{
					if (pageIDs[i] != originalAlbumFolderPath)
					{
						// The lists start as null and get their leading pipe only when a first
						// segment survives. A row whose only segment was this album therefore ends
						// with all five lists null.
						if (remainingPageIDs == null)
						{
							remainingNames = "|";
							remainingPageGenerates = "|";
							remainingPageTemplates = "|";
							remainingPageIDs = "|";
							remainingPageExtensions = "|";
						}

						remainingNames += (i < names.Length ? names[i] : "") + "|";
						remainingPageGenerates += pageGenerates[i] + "|";
						remainingPageTemplates += pageTemplates[i] + "|";
						remainingPageIDs += pageIDs[i] + "|";
						remainingPageExtensions += pageExtensions[i] + "|";
					}
				}


				// A null list is written as DBNull, clearing the column instead of storing an
				// empty string.
				this.Command.Parameters[0].Value = remainingNames ?? (object)DBNull.Value;
				this.Command.Parameters[1].Value = remainingPageGenerates ?? (object)DBNull.Value;
				this.Command.Parameters[2].Value = remainingPageTemplates ?? (object)DBNull.Value;
				this.Command.Parameters[3].Value = remainingPageIDs ?? (object)DBNull.Value;
				this.Command.Parameters[4].Value = remainingPageExtensions ?? (object)DBNull.Value;
				this.Command.Parameters[5].Value = row[0];
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_4") + " SET " + this.MapColumn("P2218_4_179", this.Lang) + "=?," + this.MapColumn("P2218_4_269") + "=?," + this.MapColumn("P2218_4_270") + "=?," + this.MapColumn("P2218_4_271") + "=?," + this.MapColumn("P2218_4_272") + "=? WHERE " + this.MapColumn("P2218_4_148") + "=?";

				this.Command.ExecuteNonQuery();
			}

			// Perform the delete
			this.Command.Parameters.Clear();
			// The id parameter comes before the optional user ID, matching the order of the two
			// placeholders in the DELETE.
			this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86")).Value = id;
			StringBuilder builder = new StringBuilder("DELETE FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_86") + "=?");
			if (this.CheckRight)
			{
				System.Collections.Generic.Dictionary<string, string> u = this.Manager.User;
				if (u != null)
				{
					if (Convert.ToBoolean(u["HasSelfLimitation"]))
					{
						builder.Append(" AND " + this.MapColumn("P2218_1_93") + "=?");
						this.Command.Parameters.Add("@P2218_1_93", MapType("P2218_1_93")).Value = new Guid(u["ID"]);
					}
				}
			}
			this.Command.CommandText = builder.ToString();
			this.Command.ExecuteNonQuery();
		}

		public void MoveRecommend(int from, int to)
		{
			if (from == to) return;
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86"));
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_1_96") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
			this.Command.Parameters["@P2218_1_86"].Value = to;
			int start = Convert.ToInt32(this.Command.ExecuteScalar());
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_1_96") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
			this.Command.Parameters["@P2218_1_86"].Value = from;
			int end = Convert.ToInt32(this.Command.ExecuteScalar());
			// Moving to a lower value: values in [start, end) rise by one, then from takes start.
			// Example: to at 2, from at 5: values 2, 3 and 4 become 3, 4 and 5, and from becomes
			// 2.
			if (end > start)
			{
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_96") + "=" + this.MapColumn("P2218_1_96") + "+1 WHERE " + this.MapColumn("P2218_1_96") + ">=" + start + " AND " + this.MapColumn("P2218_1_96") + " < " + end;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_96") + "=" + start + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
				this.Command.ExecuteNonQuery();
			}
			else if (end == start)
			{
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_96") + "=" + this.MapColumn("P2218_1_96") + "+1 WHERE " + this.MapColumn("P2218_1_96") + ">" + start;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_96") + "=" + (start + 1) + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
				this.Command.ExecuteNonQuery();
			}
			else
			{
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_96") + "=" + this.MapColumn("P2218_1_96") + "-1 WHERE " + this.MapColumn("P2218_1_96") + "<=" + start + " AND " + this.MapColumn("P2218_1_96") + " > " + end;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_96") + "=" + start + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
				this.Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Same three-branch reordering as MoveRecommend, applied to P2218_1_97 instead of
		/// P2218_1_96.
		/// </summary>
		public void MoveHold(int from, int to)
		{
			if (from == to) return;
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86"));
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_1_97") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
			this.Command.Parameters["@P2218_1_86"].Value = to;
			int start = Convert.ToInt32(this.Command.ExecuteScalar());
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_1_97") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
			this.Command.Parameters["@P2218_1_86"].Value = from;
			int end = Convert.ToInt32(this.Command.ExecuteScalar());
			if (end > start)
			{
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_97") + "=" + this.MapColumn("P2218_1_97") + "+1 WHERE " + this.MapColumn("P2218_1_97") + ">=" + start + " AND " + this.MapColumn("P2218_1_97") + " < " + end;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_97") + "=" + start + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
				this.Command.ExecuteNonQuery();
			}
			else if (end == start)
			{
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_97") + "=" + this.MapColumn("P2218_1_97") + "+1 WHERE " + this.MapColumn("P2218_1_97") + ">" + start;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_97") + "=" + (start + 1) + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
				this.Command.ExecuteNonQuery();
			}
			else
			{
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_97") + "=" + this.MapColumn("P2218_1_97") + "-1 WHERE " + this.MapColumn("P2218_1_97") + "<=" + start + " AND " + this.MapColumn("P2218_1_97") + " > " + end;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_97") + "=" + start + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
				this.Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns one page of the albums listed for this.Lang as a DataTable, using a subset of
		/// Get's keys as column names. The SQL fetches the first page * pageSize rows with TOP, and
		/// the loop skips the earlier pages on the client. Example: page 3, pageSize 10 selects TOP
		/// 30, skips 20 and keeps the next 10. A pageSize of -1 drops both TOP and skipping and
		/// returns every row.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			// DataTable columns are typed through MapCSType and filled by name. The SELECT list
			// further down and the index-based reads must still stay in the same order as each
			// other.
			DataTable dt = new DataTable();
			dt.Columns.Add("P2218_1_85", MapCSType("P2218_1_85"));
			dt.Columns.Add("P2218_1_86", MapCSType("P2218_1_86"));
			dt.Columns.Add("P2218_1_87", MapCSType("P2218_1_87"));
			dt.Columns.Add("P2218_1_345", MapCSType("P2218_1_345"));
			dt.Columns.Add("P2218_1_105", MapCSType("P2218_1_105"));
			dt.Columns.Add("P2218_1_110", MapCSType("P2218_1_110"));
			dt.Columns.Add("P2218_1_283", MapCSType("P2218_1_283"));
			dt.Columns.Add("P2218_1_284", MapCSType("P2218_1_284"));
			dt.Columns.Add("P2218_1_285", MapCSType("P2218_1_285"));
			dt.Columns.Add("P2218_1_286", MapCSType("P2218_1_286"));
			dt.Columns.Add("P2218_1_115", MapCSType("P2218_1_115"));
			dt.Columns.Add("P2218_1_93", MapCSType("P2218_1_93"));
			dt.Columns.Add("P2218_1_91", MapCSType("P2218_1_91"));
			dt.Columns.Add("P2218_1_116", MapCSType("P2218_1_116"));
			dt.Columns.Add("P2218_1_94", MapCSType("P2218_1_94"));
			dt.Columns.Add("P2218_1_92", MapCSType("P2218_1_92"));
			dt.Columns.Add("P2218_1_95", MapCSType("P2218_1_95"));
			dt.Columns.Add("P2218_1_98", MapCSType("P2218_1_98"));
			dt.Columns.Add("P2218_1_99", MapCSType("P2218_1_99"));
			dt.Columns.Add("P2218_1_90", MapCSType("P2218_1_90"));
			dt.Columns.Add("P2218_1_89", MapCSType("P2218_1_89"));
			dt.Columns.Add("P2218_1_112", MapCSType("P2218_1_112"));
			dt.Columns.Add("P2218_1_291", MapCSType("P2218_1_291"));
			dt.Columns.Add("P2218_1_292", MapCSType("P2218_1_292"));
			dt.Columns.Add("P2218_1_293", MapCSType("P2218_1_293"));
			dt.Columns.Add("P2218_1_294", MapCSType("P2218_1_294"));
			dt.Columns.Add("P2218_1_114", MapCSType("P2218_1_114"));
			dt.Columns.Add("P2218_1_287", MapCSType("P2218_1_287"));
			dt.Columns.Add("P2218_1_288", MapCSType("P2218_1_288"));
			dt.Columns.Add("P2218_1_289", MapCSType("P2218_1_289"));
			dt.Columns.Add("P2218_1_290", MapCSType("P2218_1_290"));
			dt.Columns.Add("P2218_1_278", MapCSType("P2218_1_278"));
			dt.Columns.Add("P2218_1_279", MapCSType("P2218_1_279"));
			dt.Columns.Add("P2218_1_280", MapCSType("P2218_1_280"));
			dt.Columns.Add("P2218_1_281", MapCSType("P2218_1_281"));
			dt.Columns.Add("P2218_1_282", MapCSType("P2218_1_282"));
			this.Command.Parameters.Clear();
			string join = string.Empty;
			string joinCondition = string.Empty;
			StringBuilder conditionBuilder = new StringBuilder();
			// The caller's condition is wrapped in parentheses and ANDed after the language
			// filter, so an OR inside it cannot bypass that filter. The pseudo-columns P2218_1_106
			// and P2218_1_107 are then rewritten into tests on P2218_1_96 and P2218_1_97.
			if (!string.IsNullOrEmpty(condition))
			{
				Match match = null;
				conditionBuilder.Append(" WHERE P2218_1_104 LIKE '%|" + this.Lang + "|%' AND ");
				conditionBuilder.Append("(" + condition + ")");
				// The look-arounds accept the term only when preceded by start, whitespace or "("
				// and followed by whitespace, ")" or end. Only the first occurrence is rewritten.
				// Example: "(P2218_1_106 = true)" becomes "(P2218_1_96>0)", while false or 0 gives
				// "P2218_1_96=0".
				match = Regex.Match(conditionBuilder.ToString(), @"(?<=(^|\s|\())P2218_1_106\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				if (match.Success)
				{
					conditionBuilder.Remove(match.Index, match.Length);
					if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1") conditionBuilder.Insert(match.Index, "P2218_1_96>0");
					else conditionBuilder.Insert(match.Index, "P2218_1_96=0");
				}
				match = Regex.Match(conditionBuilder.ToString(), @"(?<=(^|\s|\())P2218_1_107\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				if (match.Success)
				{
					conditionBuilder.Remove(match.Index, match.Length);
					if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1") conditionBuilder.Insert(match.Index, "P2218_1_97>0");
					else conditionBuilder.Insert(match.Index, "P2218_1_97=0");
				}
				// ParseCondition runs after the flag rewrites, so the substituted column names
				// pass through it too, and before the P2218_1_108 term is handled. "a" is the
				// alias given to O2218_1 in the FROM clause.
				this.ParseCondition(conditionBuilder, "a");
				// P2218_1_108 may be compared with a number or with a GUID literal wrapped in
				// braces, quotes, both or neither. A GUID is first turned into the P2218_7_199
				// value of the O2218_7 row whose P2218_7_198 equals it, with braces added when the
				// literal has neither braces nor quotes.
				match = Regex.Match(conditionBuilder.ToString(), @"(?<=(^|\s|\())P2218_1_108\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				if (match.Success)
				{
					conditionBuilder.Remove(match.Index, match.Length);
					object value = null;
					if (match.Groups["InnerID"].Success) value = match.Groups["InnerID"].Value;
					else
					{
						string g = match.Groups["Guid"].Value;
						if (!g.StartsWith("{") && !g.StartsWith("'")) g = "{" + g + "}";
						this.Command.CommandText = "SELECT " + this.MapColumn("P2218_7_199") + " FROM " + this.MapTable("O2218_7") + " WHERE " + this.MapColumn("P2218_7_198") + "=" + g;
						value = this.Command.ExecuteScalar();
					}
					join += "(";
					joinCondition = joinCondition + " INNER JOIN " + MapTable("O2218_7") + " AS ac ON ac." + MapColumn("P2218_7_198") + "=a." + MapColumn("P2218_1_105") + ")";
					conditionBuilder.Insert(match.Index, "(ac." + this.MapColumn("P2218_7_199") + "=" + value + " OR ac." + this.MapColumn("P2218_7_208") + " LIKE '%." + value + "' OR ac." + this.MapColumn("P2218_7_208") + " LIKE '%." + value + ".%')");
				}
			}
			else conditionBuilder.Append(" WHERE a." + this.MapColumn("P2218_1_104") + " LIKE '%|" + this.Lang + "|%'");
			// Under self-limitation, only albums whose P2218_1_93 equals the user's ID are
			// returned; the ID is bound as a Guid parameter.
			if (this.CheckRight)
			{
				System.Collections.Generic.Dictionary<string, string> u = this.Manager.User;
				if (u != null)
				{
					if (Convert.ToBoolean(u["HasSelfLimitation"]))
					{
						if (conditionBuilder.Length > 0) conditionBuilder.Append(" AND ");
						conditionBuilder.Append("a." + this.MapColumn("P2218_1_93") + "=?");
						this.Command.Parameters.Add("@P2218_1_93", MapType("P2218_1_93")).Value = new Guid(u["ID"]);
					}
				}
			}
			// A caller sort goes through ParseSort with alias "a". Without one, the highest
			// P2218_1_86 values come first.
			if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + this.ParseSort(sort, "a");
			else sort = " ORDER BY a." + this.MapColumn("P2218_1_86") + " DESC";
			StringBuilder selectBuilder = new StringBuilder("SELECT");
			if (page > 0 && pageSize > 0)
			{
				selectBuilder.Append(" TOP " + (page * pageSize));
			}
			selectBuilder.Append(" a." + this.MapColumn("P2218_1_85"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_86"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_87", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_345"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_105"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_110", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_283"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_284"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_285"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_286"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_115"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_93"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_91"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_116"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_94"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_92"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_95"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_98"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_99"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_90"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_89"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_112", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_291"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_292"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_293"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_294"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_114", this.Lang));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_287"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_288"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_289"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_290"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_278"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_279"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_280"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_281"));
			selectBuilder.Append(",a." + this.MapColumn("P2218_1_282"));
			// join is either empty or "(", so the FROM reads either the plain aliased table or
			// "(table AS a INNER JOIN ... )" once joinCondition follows.
			selectBuilder.Append(" FROM " + join + this.MapTable("O2218_1") + " AS a");
			this.Command.CommandText = selectBuilder.ToString() + joinCondition + conditionBuilder + sort;
			int index = 0;
			int count = 0;
			// start is the number of rows skipped before collecting. With page 0 it is negative,
			// so nothing is skipped and the first pageSize rows are kept.
			int start = (page - 1) * pageSize;
			this.DataReader = this.Command.ExecuteReader();
			while (this.DataReader.Read())
			{
				// count ends the loop once pageSize rows are kept, so surplus rows from the reader
				// are never copied.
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
				dr["P2218_1_85"] = this.DataReader[i++];
				dr["P2218_1_86"] = this.DataReader[i++];
				dr["P2218_1_87"] = this.DataReader[i++];
				dr["P2218_1_345"] = this.DataReader[i++];
				// Same Guid.Empty substitution for P2218_1_105, P2218_1_93 and P2218_1_94 as in
				// Get, so rows from List and from Get agree on these keys.
				dr["P2218_1_105"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
				i++;
				dr["P2218_1_110"] = this.DataReader[i++];
				dr["P2218_1_283"] = this.DataReader[i++];
				dr["P2218_1_284"] = this.DataReader[i++];
				dr["P2218_1_285"] = this.DataReader[i++];
				dr["P2218_1_286"] = this.DataReader[i++];
				dr["P2218_1_115"] = this.DataReader[i++];
				dr["P2218_1_93"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
				i++;
				dr["P2218_1_91"] = this.DataReader[i++];
				dr["P2218_1_116"] = this.DataReader[i++];
				dr["P2218_1_94"] = this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i];
				i++;
				dr["P2218_1_92"] = this.DataReader[i++];
				dr["P2218_1_95"] = this.DataReader[i++];
				dr["P2218_1_98"] = this.DataReader[i++];
				dr["P2218_1_99"] = this.DataReader[i++];
				dr["P2218_1_90"] = this.DataReader[i++];
				dr["P2218_1_89"] = this.DataReader[i++];
				dr["P2218_1_112"] = this.DataReader[i++];
				dr["P2218_1_291"] = this.DataReader[i++];
				dr["P2218_1_292"] = this.DataReader[i++];
				dr["P2218_1_293"] = this.DataReader[i++];
				dr["P2218_1_294"] = this.DataReader[i++];
				dr["P2218_1_114"] = this.DataReader[i++];
				dr["P2218_1_287"] = this.DataReader[i++];
				dr["P2218_1_288"] = this.DataReader[i++];
				dr["P2218_1_289"] = this.DataReader[i++];
				dr["P2218_1_290"] = this.DataReader[i++];
				dr["P2218_1_278"] = this.DataReader[i++];
				dr["P2218_1_279"] = this.DataReader[i++];
				// Same fallback as Get: a null P2218_1_280 takes the value of reader column 1,
				// P2218_1_86.
				dr["P2218_1_280"] = this.DataReader[i] == DBNull.Value ? this.DataReader[1] : this.DataReader[i];
				i++;
				dr["P2218_1_281"] = this.DataReader[i++];
				dr["P2218_1_282"] = this.DataReader[i++];
				dt.Rows.Add(dr);
				count++;
			}
			this.DataReader.Close();
			return dt;
		}

		/// <summary>
		/// Counts the albums List would return for the same condition. It builds the language
		/// filter, flag rewrites, ParseCondition call, P2218_1_108 join and user restriction with
		/// the same steps, so page totals computed from it match List; the two must be changed
		/// together.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			this.Command.Parameters.Clear();
			string join = string.Empty;
			string joinCondition = string.Empty;
			StringBuilder builder = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				Match match = null;
				builder.Append(" WHERE P2218_1_104 LIKE '%|" + this.Lang + "|%' AND ");
				builder.Append("(" + condition + ")");
				match = Regex.Match(builder.ToString(), @"(?<=(^|\s|\())P2218_1_106\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				if (match.Success)
				{
					builder.Remove(match.Index, match.Length);
					if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1") builder.Insert(match.Index, "P2218_1_96>0");
					else builder.Insert(match.Index, "P2218_1_96=0");
				}
				match = Regex.Match(builder.ToString(), @"(?<=(^|\s|\())P2218_1_107\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				if (match.Success)
				{
					builder.Remove(match.Index, match.Length);
					if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1") builder.Insert(match.Index, "P2218_1_97>0");
					else builder.Insert(match.Index, "P2218_1_97=0");
				}
				this.ParseCondition(builder, "a");
				match = Regex.Match(builder.ToString(), @"(?<=(^|\s|\())P2218_1_108\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				if (match.Success)
				{
					builder.Remove(match.Index, match.Length);
					object value = null;
					if (match.Groups["InnerID"].Success) value = match.Groups["InnerID"].Value;
					else
					{
						string g = match.Groups["Guid"].Value;
						if (!g.StartsWith("{") && !g.StartsWith("'")) g = "{" + g + "}";
						this.Command.CommandText = "SELECT " + this.MapColumn("P2218_7_199") + " FROM " + this.MapTable("O2218_7") + " WHERE " + this.MapColumn("P2218_7_198") + "=" + g;
						value = this.Command.ExecuteScalar();
					}
					join += "(";
					joinCondition = joinCondition + " INNER JOIN " + MapTable("O2218_7") + " AS ac ON ac." + MapColumn("P2218_7_198") + "=a." + MapColumn("P2218_1_105") + ")";
					builder.Insert(match.Index, "(ac." + this.MapColumn("P2218_7_199") + "=" + value + " OR ac." + this.MapColumn("P2218_7_208") + " LIKE '%." + value + "' OR ac." + this.MapColumn("P2218_7_208") + " LIKE '%." + value + ".%')");
				}
			}
			else builder.Append(" WHERE a." + this.MapColumn("P2218_1_104") + " LIKE '%|" + this.Lang + "|%'");
			if (this.CheckRight)
			{
				System.Collections.Generic.Dictionary<string, string> u = this.Manager.User;
				if (u != null)
				{
					if (Convert.ToBoolean(u["HasSelfLimitation"]))
					{
						if (builder.Length > 0) builder.Append(" AND ");
						builder.Append("a." + this.MapColumn("P2218_1_93") + "=?");
						this.Command.Parameters.Add("@P2218_1_93", MapType("P2218_1_93")).Value = new Guid(u["ID"]);
					}
				}
			}
			// COUNT(*) ignores paging and sort. The join parentheses and ON clause come from join
			// and joinCondition exactly as in List.
			this.Command.CommandText = "SELECT COUNT(*) FROM " + join + this.MapTable("O2218_1") + " AS a" + joinCondition + builder;
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		/// <summary>
		/// The increment is a single UPDATE setting P2218_1_95 to itself plus one, so no separate
		/// read is needed; an id with no row changes nothing.
		/// </summary>
		public void IncrementHitCount(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86")).Value = id;
			this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_95") + "=" + this.MapColumn("P2218_1_95") + "+1 WHERE " + this.MapColumn("P2218_1_86") + "=?";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Same single-statement increment, applied to P2218_1_98.
		/// </summary>
		public void IncrementUp(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86")).Value = id;
			this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_98") + "=" + this.MapColumn("P2218_1_98") + "+1 WHERE " + this.MapColumn("P2218_1_86") + "=?";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Same single-statement increment, applied to P2218_1_99.
		/// </summary>
		public void IncrementDown(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86")).Value = id;
			this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_99") + "=" + this.MapColumn("P2218_1_99") + "+1 WHERE " + this.MapColumn("P2218_1_86") + "=?";
			this.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Convert.ToInt32 turns the null returned for a missing row into 0.
		/// </summary>
		public int GetHitCount(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_1_95") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		/// <summary>
		/// Reads P2218_1_98 the same way GetHitCount reads P2218_1_95.
		/// </summary>
		public int GetUp(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_1_98") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		/// <summary>
		/// Reads P2218_1_99 the same way GetHitCount reads P2218_1_95.
		/// </summary>
		public int GetDown(int id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86")).Value = id;
			this.Command.CommandText = "SELECT " + this.MapColumn("P2218_1_99") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_86") + "=?";
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		/// <summary>
		/// Replaces values across all albums for the named property, and an unrecognised property
		/// does nothing. For the text properties, the rows whose column contains from are loaded
		/// first, then each is updated with String.Replace applied to its own value.
		/// </summary>
		public void Replace(string property, string from, string to)
		{
			switch (property)
			{
				// The @P2218_7_198 parameter, holding the Guid to, stays in place after the lookup
				// and so fills the UPDATE's first placeholder, P2218_1_105 = ?. The five copied
				// values fill the next five placeholders and the Guid from fills the WHERE. Every
				// album with P2218_1_105 equal to from thus moves to to and takes that O2218_7
				// row's P2218_7_201 for this.Lang and its P2218_7_319 to P2218_7_322.
				case "CategoryID":
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_7_198", MapType("P2218_7_198")).Value = new Guid(to);
					this.Command.CommandText = "SELECT " + this.MapColumn("P2218_7_201", this.Lang) + "," + this.MapColumn("P2218_7_319") + "," + this.MapColumn("P2218_7_320") + "," + this.MapColumn("P2218_7_321") + "," + this.MapColumn("P2218_7_322") + " FROM " + MapTable("O2218_7") + " WHERE " + this.MapColumn("P2218_7_198") + "=?";
					this.DataReader = this.Command.ExecuteReader();
					this.DataReader.Read();
					object p2218_1_110_value = this.DataReader[0];
					object p2218_1_283_value = this.DataReader[1];
					object p2218_1_284_value = this.DataReader[2];
					object p2218_1_285_value = this.DataReader[3];
					object p2218_1_286_value = this.DataReader[4];
					// The reader is closed before the same command runs the UPDATE.
					this.DataReader.Close();
					this.Command.Parameters.Add("@P2218_1_110", MapType("P2218_1_110")).Value = p2218_1_110_value;
					this.Command.Parameters.Add("@P2218_1_283", MapType("P2218_1_283")).Value = p2218_1_283_value;
					this.Command.Parameters.Add("@P2218_1_284", MapType("P2218_1_284")).Value = p2218_1_284_value;
					this.Command.Parameters.Add("@P2218_1_285", MapType("P2218_1_285")).Value = p2218_1_285_value;
					this.Command.Parameters.Add("@P2218_1_286", MapType("P2218_1_286")).Value = p2218_1_286_value;
					this.Command.Parameters.Add("@P2218_1_105", MapType("P2218_1_105")).Value = new Guid(from);
					this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_105") + "=?," + this.MapColumn("P2218_1_110", this.Lang) + "=?," + this.MapColumn("P2218_1_283") + "=?," + this.MapColumn("P2218_1_284") + "=?," + this.MapColumn("P2218_1_285") + "=?," + this.MapColumn("P2218_1_286") + "=? WHERE " + this.MapColumn("P2218_1_105") + "=?";
					this.Command.ExecuteNonQuery();
					break;

				case "Name":
					this.Command.Parameters.Clear();
					// from is bound for the LIKE '%' + ? + '%' search. After Fill, that same first
					// parameter slot carries each row's new text, and the id parameter added
					// second matches the UPDATE's two placeholders. Example: replacing "Old" with
					// "New" turns "Old Trip" into "New Trip".
					this.Command.Parameters.Add("@P2218_1_87", MapType("P2218_1_87")).Value = from;
					OleDbDataAdapter adpN = new OleDbDataAdapter();
					adpN.SelectCommand = this.Command;
					DataTable dtN = new DataTable();
					this.Command.CommandText = "SELECT " + this.MapColumn("P2218_1_87", this.Lang) + "," + this.MapColumn("P2218_1_86") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_87", this.Lang) + " LIKE '%' + ? + '%'";
					adpN.Fill(dtN);
					// The id parameter is added only after Fill, so the one-placeholder SELECT
					// runs with exactly one parameter.
					this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86"));
					foreach (DataRow row in dtN.Rows)
					{
						this.Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
						this.Command.Parameters[1].Value = row[1];
						this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_87", this.Lang) + "=? WHERE " + this.MapColumn("P2218_1_86") + "=?";
						this.Command.ExecuteNonQuery();
					}
					break;

				case "Description":
					this.Command.Parameters.Clear();
					// Same flow as Name, applied to P2218_1_88 for this.Lang, with the search
					// parameter typed as VarWChar instead of through MapType.
					this.Command.Parameters.Add("@P2218_1_88", System.Data.OleDb.OleDbType.VarWChar).Value = from;
					OleDbDataAdapter adpD = new OleDbDataAdapter();
					adpD.SelectCommand = this.Command;
					DataTable dtD = new DataTable();
					this.Command.CommandText = "SELECT " + this.MapColumn("P2218_1_88", this.Lang) + "," + this.MapColumn("P2218_1_86") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_88", this.Lang) + " LIKE '%' + ? + '%'";
					adpD.Fill(dtD);
					this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86"));
					foreach (DataRow row in dtD.Rows)
					{
						this.Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
						this.Command.Parameters[1].Value = row[1];
						this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_88", this.Lang) + "=? WHERE " + this.MapColumn("P2218_1_86") + "=?";
						this.Command.ExecuteNonQuery();
					}
					break;

				// Same flow for P2218_1_89, which is requested without this.Lang.
				case "Picture":
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_1_89", MapType("P2218_1_89")).Value = from;
					OleDbDataAdapter adpP = new OleDbDataAdapter();
					adpP.SelectCommand = this.Command;
					DataTable dtP = new DataTable();
					this.Command.CommandText = "SELECT " + this.MapColumn("P2218_1_89") + "," + this.MapColumn("P2218_1_86") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_89") + " LIKE '%' + ? + '%'";
					adpP.Fill(dtP);
					this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86"));
					foreach (DataRow row in dtP.Rows)
					{
						this.Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
						this.Command.Parameters[1].Value = row[1];
						this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_89") + "=? WHERE " + this.MapColumn("P2218_1_86") + "=?";
						this.Command.ExecuteNonQuery();
					}
					break;

				// Same flow for P2218_1_90, also requested without this.Lang.
				case "Thumbnail":
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_1_90", MapType("P2218_1_90")).Value = from;
					OleDbDataAdapter adpT = new OleDbDataAdapter();
					adpT.SelectCommand = this.Command;
					DataTable dtT = new DataTable();
					this.Command.CommandText = "SELECT " + this.MapColumn("P2218_1_90") + "," + this.MapColumn("P2218_1_86") + " FROM " + this.MapTable("O2218_1") + " WHERE " + this.MapColumn("P2218_1_90") + " LIKE '%' + ? + '%'";
					adpT.Fill(dtT);
					this.Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86"));
					foreach (DataRow row in dtT.Rows)
					{
						this.Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
						this.Command.Parameters[1].Value = row[1];
						this.Command.CommandText = "UPDATE " + this.MapTable("O2218_1") + " SET " + this.MapColumn("P2218_1_90") + "=? WHERE " + this.MapColumn("P2218_1_86") + "=?";
						this.Command.ExecuteNonQuery();
					}
					break;
			}
		}

		#endregion

		/// <summary>
		/// Explicit interface implementation that forwards to the inherited CheckRight, so setting
		/// it through IDalBase turns on the per-user conditions in this class.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get { return base.CheckRight; }
			set { base.CheckRight = value; }
		}

		#region Classes

		/// <summary>
		/// Stores and lists the O2218_15 rows that pair the value passed as albumID (P2218_15_119)
		/// with an O2218_13 entry (P2218_15_120); rows are keyed by the Guid P2218_15_117 and the
		/// integer P2218_15_118. None of its methods applies a per-user restriction.
		/// </summary>
		public class Person : OleDbBase, QuanoRen.PictureModule.Dal.Album.IPerson, IDalBase
		{
			#region IPerson Members

			/// <summary>
			/// Same lookup as Album.GetInnerIDFromGuid, on O2218_15: no match gives 0.
			/// </summary>
			public int GetInnerIDFromGuid(Guid guid)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_15_117", MapType("P2218_15_117")).Value = guid;
				this.Command.CommandText = "SELECT " + MapColumn("P2218_15_118") + " FROM " + MapTable("O2218_15") + " WHERE " + MapColumn("P2218_15_117") + "=?";
				object result = this.Command.ExecuteScalar();
				if (result == null) return 0;
				else return (int)result;
			}

			/// <summary>
			/// Same lookup as Album.GetGuidFromInnerID: no match gives Guid.Empty.
			/// </summary>
			public Guid GetGuidFromInnerID(object id)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_15_118", MapType("P2218_15_118")).Value = id;
				this.Command.CommandText = "SELECT " + MapColumn("P2218_15_117") + " FROM " + MapTable("O2218_15") + " WHERE " + MapColumn("P2218_15_118") + "=?";
				object result = this.Command.ExecuteScalar();
				if (result == null) return Guid.Empty;
				else return (Guid)result;
			}

			/// <summary>
			/// A Guid id matches P2218_15_117 and any other id matches P2218_15_118. A miss closes
			/// the reader and returns null, and a hit is read by index in SELECT order.
			/// </summary>
			public Dictionary<string, object> Get(object id)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();

				StringBuilder builder = new StringBuilder("SELECT TOP 1");
				builder.Append(" " + MapColumn("P2218_15_117"));
				builder.Append("," + MapColumn("P2218_15_118"));
				builder.Append("," + MapColumn("P2218_15_119"));
				builder.Append("," + MapColumn("P2218_15_120"));
				builder.Append(" FROM " + MapTable("O2218_15"));

				if (id is Guid)
				{
					builder.Append(" WHERE " + MapColumn("P2218_15_117") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_15_117", MapType("P2218_15_117")).Value = id;
				}
				else
				{
					builder.Append(" WHERE " + MapColumn("P2218_15_118") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_15_118", MapType("P2218_15_118")).Value = id;
				}
				this.Command.CommandText = builder.ToString();
				this.DataReader = this.Command.ExecuteReader();
				if (!this.DataReader.HasRows) { this.DataReader.Close(); return null; }
				this.DataReader.Read();
				int i = 0;
				item["P2218_15_117"] = this.DataReader[i++];
				item["P2218_15_118"] = this.DataReader[i++];
				item["P2218_15_119"] = this.DataReader[i++];
				item["P2218_15_120"] = this.DataReader[i++];

				this.DataReader.Close();
				return item;
			}

			/// <summary>
			/// Inserts from the item's column keys through PrepareParameters, adding no keys of its
			/// own.
			/// </summary>
			public void Add(Dictionary<string, object> item)
			{
				this.Command.Parameters.Clear();
				StringBuilder columns = new StringBuilder();
				StringBuilder values = new StringBuilder();
				this.PrepareParameters(columns, values, item);
				this.Command.CommandText = "INSERT INTO " + MapTable("O2218_15") + "(" + columns + ") VALUES(" + values + ")";
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// The SET parameters come first and the id last, matching the placeholder order of the
			/// finished UPDATE.
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				StringBuilder builder = new StringBuilder("UPDATE " + MapTable("O2218_15") + " SET ");
				this.Command.Parameters.Clear();
				this.PrepareParameters(builder, changes);
				this.Command.Parameters.Add("@P2218_15_118", MapType("P2218_15_118")).Value = id;
				builder.Append(" WHERE " + MapColumn("P2218_15_118") + "=?");
				this.Command.CommandText = builder.ToString();
				this.Command.ExecuteNonQuery();
			}

			public void Delete(int id)
			{
				this.Command.CommandText = "DELETE FROM " + MapTable("O2218_15") + " WHERE " + MapColumn("P2218_15_118") + "=?";
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_15_118", MapType("P2218_15_118")).Value = id;
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Removes every link row that pairs the given albumID and personID; the parameters
			/// follow the order of the two placeholders.
			/// </summary>
			public void Delete(Guid albumID, Guid personID)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_15_119", MapType("P2218_15_119")).Value = albumID;
				this.Command.Parameters.Add("@P2218_15_120", MapType("P2218_15_120")).Value = personID;
				this.Command.CommandText = "DELETE FROM " + MapTable("O2218_15") + " WHERE " + MapColumn("P2218_15_119") + "=? AND " + MapColumn("P2218_15_120") + "=?";
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Lists link rows joined with their O2218_13 entry and pages them the same way as
			/// Album.List: TOP page * pageSize, then (page - 1) * pageSize rows skipped on the
			/// client, or every row when pageSize is -1.
			/// </summary>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2218_15_118", MapCSType("P2218_15_118"));
				dt.Columns.Add("P2218_15_120", MapCSType("P2218_15_120"));
				dt.Columns.Add("P2218_15_121", MapCSType("P2218_15_121"));
				dt.Columns.Add("P2218_15_122", MapCSType("P2218_15_122"));
				dt.Columns.Add("P2218_15_352", MapCSType("P2218_15_352"));
				dt.Columns.Add("P2218_15_353", MapCSType("P2218_15_353"));
				dt.Columns.Add("P2218_15_354", MapCSType("P2218_15_354"));
				this.Command.Parameters.Clear();

				// The INNER JOIN matches P2218_13_40 to P2218_15_120, so link rows without a
				// matching O2218_13 row are left out of both the list and the count.
				string join = " INNER JOIN " + MapTable("O2218_13") + " AS t ON t." + MapColumn("P2218_13_40") + "=mt." + MapColumn("P2218_15_120");

				StringBuilder conditionBuilder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					// No language filter is added here. The caller's condition goes straight after
					// WHERE and is handed to ParseCondition with alias "mt".
					conditionBuilder.Append(" WHERE " + condition);
					ParseCondition(conditionBuilder, "mt");
				}

				if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + this.ParseSort(sort, "mt");
				else sort = " ORDER BY mt." + this.MapColumn("P2218_15_118") + " DESC";


				StringBuilder selectBuilder = new StringBuilder("SELECT");
				if (page > 0 && pageSize > 0)
				{
					selectBuilder.Append(" TOP " + (page * pageSize));
				}

				// Eight columns are selected for seven DataTable columns; the eighth,
				// t.P2218_13_41, is read only as a fallback.
				selectBuilder.Append(" mt." + this.MapColumn("P2218_15_118"));
				selectBuilder.Append(",mt." + this.MapColumn("P2218_15_120"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_45", this.Lang));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_291"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_292"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_293"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_294"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_41"));

				selectBuilder.Append(" FROM " + this.MapTable("O2218_15") + " AS mt");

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

					dr["P2218_15_118"] = this.DataReader[i++];
					dr["P2218_15_120"] = this.DataReader[i++];
					dr["P2218_15_121"] = this.DataReader[i++];
					dr["P2218_15_122"] = this.DataReader[i++];
					dr["P2218_15_352"] = this.DataReader[i++];
					// Reader index 5 is t.P2218_13_293. When it is null, the row takes index 7,
					// t.P2218_13_41, instead.
					dr["P2218_15_353"] = this.DataReader[i] == DBNull.Value ? this.DataReader[7] : this.DataReader[i];
					i++;
					dr["P2218_15_354"] = this.DataReader[i++];

					dt.Rows.Add(dr);
					count++;
				}

				this.DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Uses the same FROM, join and condition handling as List, so the count matches the
			/// rows List can return.
			/// </summary>
			public int GetRecordCount(string condition)
			{
				this.Command.Parameters.Clear();

				string join = " INNER JOIN " + MapTable("O2218_13") + " AS t ON t." + MapColumn("P2218_13_40") + "=mt." + MapColumn("P2218_15_120");

				StringBuilder builder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					builder.Append(" WHERE " + condition);
					ParseCondition(builder, "mt");
				}

				this.Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_15") + " AS mt" + join + builder;
				return Convert.ToInt32(this.Command.ExecuteScalar());
			}

			/// <summary>
			/// Returns one row per distinct P2218_15_120 among the link rows, with its O2218_13
			/// values and, as P2218_15_124, the number of link rows using it. The GROUP BY lists
			/// every non-aggregate selected column next to vtr.P2218_15_120.
			/// </summary>
			public DataTable FilterList(int page, int pageSize, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2218_15_121", MapCSType("P2218_15_121"));
				dt.Columns.Add("P2218_15_122", MapCSType("P2218_15_122"));
				dt.Columns.Add("P2218_15_352", MapCSType("P2218_15_352"));
				dt.Columns.Add("P2218_15_353", MapCSType("P2218_15_353"));
				dt.Columns.Add("P2218_15_354", MapCSType("P2218_15_354"));
				dt.Columns.Add("P2218_15_123", MapCSType("P2218_15_123"));
				dt.Columns.Add("P2218_15_124", MapCSType("P2218_15_124"));

				if (!string.IsNullOrEmpty(sort))
				{
					// The sort uses column ordinals: UsedTimes becomes 7, the COUNT(*) column, and
					// HitCount becomes 6, t.P2218_13_54. After substitution, only comma-separated
					// ordinals with optional asc or desc are accepted; anything else throws
					// ArgumentException. Example: "HitCount desc, UsedTimes" becomes " ORDER BY 6
					// desc, 7". The default puts the highest count first.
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

				// The SELECT order fixes the ordinals the sort relies on: 1 is t.P2218_13_45 for
				// this.Lang, 2 to 5 are P2218_13_291 to 294, 6 is P2218_13_54, 7 is COUNT(*) and 8
				// is P2218_13_41.
				selectBuilder.Append(" t." + this.MapColumn("P2218_13_45", this.Lang));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_291"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_292"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_293"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_294"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_54"));
				selectBuilder.Append(",COUNT(*)");
				selectBuilder.Append(",t." + this.MapColumn("P2218_13_41"));

				selectBuilder.Append(" FROM " + this.MapTable("O2218_15") + " AS vtr INNER JOIN " + this.MapTable("O2218_13") + " AS t ON t." + this.MapColumn("P2218_13_40") + "=vtr." + this.MapColumn("P2218_15_120") + " GROUP BY vtr." + this.MapColumn("P2218_15_120") + ",t." + this.MapColumn("P2218_13_45", this.Lang) + ",t." + this.MapColumn("P2218_13_291") + ",t." + this.MapColumn("P2218_13_292") + ",t." + this.MapColumn("P2218_13_293") + ",t." + this.MapColumn("P2218_13_294") + ",t." + this.MapColumn("P2218_13_54") + ",t." + this.MapColumn("P2218_13_41") + sort);


				this.Command.CommandText = selectBuilder.ToString();
				int index = 0;
				int count = 0;
				// Paging works as in List: TOP page * pageSize, then the earlier pages are skipped
				// here.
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

					dr["P2218_15_121"] = this.DataReader[i++];
					dr["P2218_15_122"] = this.DataReader[i++];
					dr["P2218_15_352"] = this.DataReader[i++];
					// Reader index 3 is t.P2218_13_293 and falls back to index 7, t.P2218_13_41,
					// when null. Indexes 5 and 6, P2218_13_54 and the count, fill P2218_15_123 and
					// P2218_15_124.
					dr["P2218_15_353"] = this.DataReader[i] == DBNull.Value ? this.DataReader[7] : this.DataReader[i];
					i++;
					dr["P2218_15_354"] = this.DataReader[i++];
					dr["P2218_15_123"] = this.DataReader[i++];
					dr["P2218_15_124"] = this.DataReader[i++];

					dt.Rows.Add(dr);
					count++;
				}

				this.DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Counts the distinct P2218_15_120 values in O2218_15, the key FilterList groups by.
			/// </summary>
			public int GetFilterRecordCount()
			{
				this.Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + this.MapColumn("P2218_15_120") + " FROM " + this.MapTable("O2218_15") + ")";
				return Convert.ToInt32(this.Command.ExecuteScalar());
			}

			#endregion

			/// <summary>
			/// Forwards IDalBase.CheckRight to the inherited property; no method of this class
			/// reads it.
			/// </summary>
			bool IDalBase.CheckRight
			{
				get { return base.CheckRight; }
				set { base.CheckRight = value; }
			}
		}

		/// <summary>
		/// Same structure as Person over O2218_2: each row pairs the value passed as albumID
		/// (P2218_2_79) with P2218_2_80, which joins to O2218_8 on P2218_8_212.
		/// </summary>
		public class Tag : OleDbBase, QuanoRen.PictureModule.Dal.Album.ITag, IDalBase
		{
			#region ITag Members

			/// <summary>
			/// Same Guid-to-P2218_2_78 lookup as Person, with no match giving 0.
			/// </summary>
			public int GetInnerIDFromGuid(Guid guid)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_2_77", MapType("P2218_2_77")).Value = guid;
				this.Command.CommandText = "SELECT " + MapColumn("P2218_2_78") + " FROM " + MapTable("O2218_2") + " WHERE " + MapColumn("P2218_2_77") + "=?";
				object result = this.Command.ExecuteScalar();
				if (result == null) return 0;
				else return (int)result;
			}

			/// <summary>
			/// Same P2218_2_78-to-Guid lookup, with no match giving Guid.Empty.
			/// </summary>
			public Guid GetGuidFromInnerID(object id)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_2_78", MapType("P2218_2_78")).Value = id;
				this.Command.CommandText = "SELECT " + MapColumn("P2218_2_77") + " FROM " + MapTable("O2218_2") + " WHERE " + MapColumn("P2218_2_78") + "=?";
				object result = this.Command.ExecuteScalar();
				if (result == null) return Guid.Empty;
				else return (Guid)result;
			}

			/// <summary>
			/// A Guid id matches P2218_2_77 and any other id matches P2218_2_78. A miss closes the
			/// reader and returns null.
			/// </summary>
			public Dictionary<string, object> Get(object id)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();

				StringBuilder builder = new StringBuilder("SELECT TOP 1");
				builder.Append(" " + MapColumn("P2218_2_77"));
				builder.Append("," + MapColumn("P2218_2_78"));
				builder.Append("," + MapColumn("P2218_2_79"));
				builder.Append("," + MapColumn("P2218_2_80"));
				builder.Append(" FROM " + MapTable("O2218_2"));

				if (id is Guid)
				{
					builder.Append(" WHERE " + MapColumn("P2218_2_77") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_2_77", MapType("P2218_2_77")).Value = id;
				}
				else
				{
					builder.Append(" WHERE " + MapColumn("P2218_2_78") + "=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2218_2_78", MapType("P2218_2_78")).Value = id;
				}
				this.Command.CommandText = builder.ToString();
				this.DataReader = this.Command.ExecuteReader();
				if (!this.DataReader.HasRows) { this.DataReader.Close(); return null; }
				this.DataReader.Read();
				int i = 0;
				item["P2218_2_77"] = this.DataReader[i++];
				item["P2218_2_78"] = this.DataReader[i++];
				item["P2218_2_79"] = this.DataReader[i++];
				item["P2218_2_80"] = this.DataReader[i++];

				this.DataReader.Close();
				return item;
			}

			public void Add(Dictionary<string, object> item)
			{
				this.Command.Parameters.Clear();
				StringBuilder columns = new StringBuilder();
				StringBuilder values = new StringBuilder();
				this.PrepareParameters(columns, values, item);
				this.Command.CommandText = "INSERT INTO " + MapTable("O2218_2") + "(" + columns + ") VALUES(" + values + ")";
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// The SET parameters come first and the id last, in placeholder order.
			/// </summary>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				StringBuilder builder = new StringBuilder("UPDATE " + MapTable("O2218_2") + " SET ");
				this.Command.Parameters.Clear();
				this.PrepareParameters(builder, changes);
				this.Command.Parameters.Add("@P2218_2_78", MapType("P2218_2_78")).Value = id;
				builder.Append(" WHERE " + MapColumn("P2218_2_78") + "=?");
				this.Command.CommandText = builder.ToString();
				this.Command.ExecuteNonQuery();
			}

			public void Delete(int id)
			{
				this.Command.CommandText = "DELETE FROM " + MapTable("O2218_2") + " WHERE " + MapColumn("P2218_2_78") + "=?";
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_2_78", MapType("P2218_2_78")).Value = id;
				this.Command.ExecuteNonQuery();
			}

			/// <summary>
			/// Removes every row pairing the given albumID and tagID.
			/// </summary>
			public void Delete(Guid albumID, Guid tagID)
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2218_2_79", MapType("P2218_2_79")).Value = albumID;
				this.Command.Parameters.Add("@P2218_2_80", MapType("P2218_2_80")).Value = tagID;
				this.Command.CommandText = "DELETE FROM " + MapTable("O2218_2") + " WHERE " + MapColumn("P2218_2_79") + "=? AND " + MapColumn("P2218_2_80") + "=?";
				this.Command.ExecuteNonQuery();
			}

			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2218_2_78", MapCSType("P2218_2_78"));
				// P2218_2_80 is typed from P2218_8_212, the column it is joined on, and P2218_2_81
				// from P2218_8_214, whose value it receives.
				dt.Columns.Add("P2218_2_80", MapCSType("P2218_8_212"));
				dt.Columns.Add("P2218_2_81", MapCSType("P2218_8_214"));
				dt.Columns.Add("P2218_2_82", MapCSType("P2218_2_82"));
				dt.Columns.Add("P2218_2_349", MapCSType("P2218_2_349"));
				dt.Columns.Add("P2218_2_350", MapCSType("P2218_2_350"));
				dt.Columns.Add("P2218_2_351", MapCSType("P2218_2_351"));
				this.Command.Parameters.Clear();

				// The INNER JOIN leaves out rows whose P2218_2_80 has no matching P2218_8_212.
				string join = " INNER JOIN " + MapTable("O2218_8") + " AS t ON t." + MapColumn("P2218_8_212") + "=mt." + MapColumn("P2218_2_80");

				StringBuilder conditionBuilder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					conditionBuilder.Append(" WHERE " + condition);
					ParseCondition(conditionBuilder, "mt");
				}

				if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + this.ParseSort(sort, "mt");
				else sort = " ORDER BY mt." + this.MapColumn("P2218_2_78") + " DESC";


				StringBuilder selectBuilder = new StringBuilder("SELECT");
				if (page > 0 && pageSize > 0)
				{
					selectBuilder.Append(" TOP " + (page * pageSize));
				}

				selectBuilder.Append(" mt." + this.MapColumn("P2218_2_78"));
				selectBuilder.Append(",mt." + this.MapColumn("P2218_2_80"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_214", this.Lang));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_326"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_327"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_328"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_329"));
				selectBuilder.Append(",t." + this.MapColumn("P2218_8_213"));

				selectBuilder.Append(" FROM " + this.MapTable("O2218_2") + " AS mt");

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

					dr["P2218_2_78"] = this.DataReader[i++];
					dr["P2218_2_80"] = this.DataReader[i++];
					dr["P2218_2_81"] = this.DataReader[i++];
					dr["P2218_2_82"] = this.DataReader[i++];
					dr["P2218_2_349"] = this.DataReader[i++];
					// Reader index 5 is t.P2218_8_328. When it is null, the row takes index 7,
					// t.P2218_8_213.
					dr["P2218_2_350"] = this.DataReader[i] == DBNull.Value ? this.DataReader[7] : this.DataReader[i];
					i++;
					dr["P2218_2_351"] = this.DataReader[i++];

					dt.Rows.Add(dr);
					count++;
				}

				this.DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Uses the same FROM, join and condition handling as List, so the count matches the
			/// listed rows.
			/// </summary>
			public int GetRecordCount(string condition)
			{
				this.Command.Parameters.Clear();

				string join = " INNER JOIN " + MapTable("O2218_8") + " AS t ON t." + MapColumn("P2218_8_212") + "=mt." + MapColumn("P2218_2_80");

				StringBuilder builder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					builder.Append(" WHERE " + condition);
					ParseCondition(builder, "mt");
				}

				this.Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_2") + " AS mt" + join + builder;
				return Convert.ToInt32(this.Command.ExecuteScalar());
			}

			/// <summary>
			/// Groups O2218_2 rows by P2218_2_80 and returns each group's O2218_8 values with its
			/// row count as P2218_2_84. The sort rules match Person.FilterList: UsedTimes is
			/// ordinal 7, the count, and HitCount is ordinal 6, t.P2218_8_215.
			/// </summary>
			public DataTable FilterList(int page, int pageSize, string sort)
			{
				DataTable dt = new DataTable();
				dt.Columns.Add("P2218_2_81", MapCSType("P2218_2_81"));
				dt.Columns.Add("P2218_2_82", MapCSType("P2218_2_82"));
				dt.Columns.Add("P2218_2_349", MapCSType("P2218_2_349"));
				dt.Columns.Add("P2218_2_350", MapCSType("P2218_2_350"));
				dt.Columns.Add("P2218_2_351", MapCSType("P2218_2_351"));
				dt.Columns.Add("P2218_2_83", MapCSType("P2218_2_83"));
				dt.Columns.Add("P2218_2_84", MapCSType("P2218_2_84"));

				if (!string.IsNullOrEmpty(sort))
				{
					sort = sort.Replace("UsedTimes", "7").Replace("HitCount", "6");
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

				selectBuilder.Append(" FROM " + this.MapTable("O2218_2") + " AS vtr INNER JOIN " + this.MapTable("O2218_8") + " AS t ON t." + this.MapColumn("P2218_8_212") + "=vtr." + this.MapColumn("P2218_2_80") + " GROUP BY vtr." + this.MapColumn("P2218_2_80") + ",t." + this.MapColumn("P2218_8_214", this.Lang) + ",t." + this.MapColumn("P2218_8_326") + ",t." + this.MapColumn("P2218_8_327") + ",t." + this.MapColumn("P2218_8_328") + ",t." + this.MapColumn("P2218_8_329") + ",t." + this.MapColumn("P2218_8_215") + ",t." + this.MapColumn("P2218_8_213") + sort);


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

					dr["P2218_2_81"] = this.DataReader[i++];
					dr["P2218_2_82"] = this.DataReader[i++];
					dr["P2218_2_349"] = this.DataReader[i++];
					// Reader index 3 is t.P2218_8_328 and falls back to index 7, t.P2218_8_213.
					// Indexes 5 and 6, P2218_8_215 and the count, fill P2218_2_83 and P2218_2_84.
					dr["P2218_2_350"] = this.DataReader[i] == DBNull.Value ? this.DataReader[7] : this.DataReader[i];
					i++;
					dr["P2218_2_351"] = this.DataReader[i++];
					dr["P2218_2_83"] = this.DataReader[i++];
					dr["P2218_2_84"] = this.DataReader[i++];

					dt.Rows.Add(dr);
					count++;
				}

				this.DataReader.Close();
				return dt;
			}

			/// <summary>
			/// Counts the distinct P2218_2_80 values in O2218_2, the key FilterList groups by.
			/// </summary>
			public int GetFilterRecordCount()
			{
				this.Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + this.MapColumn("P2218_2_80") + " FROM " + this.MapTable("O2218_2") + ")";
				return Convert.ToInt32(this.Command.ExecuteScalar());
			}

			#endregion

			/// <summary>
			/// Forwards IDalBase.CheckRight to the inherited property; no method of this class
			/// reads it.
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
