/*
 * Reads and writes tag rows in O1896_10 over OleDb, and keeps rows of O1896_2 that refer to a tag
 * in step with it. Every method clears and refills the one Command inherited from OleDbBase and
 * builds its SQL through MapTable, MapColumn and MapType, so calls on one instance must run one at
 * a time. Get and List read through the shared DataReader and close it on their normal paths
 * before returning. O1896_2 rows hold pipe-delimited lists such as |a|b|, and Modify and Delete
 * edit the element at the tag's position. Each tag also keeps a language list in P1896_10_247,
 * which Add writes and Modify extends, and List and GetRecordCount return only rows whose list
 * contains Lang.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;
using System.Data.OleDb;
using QuanoRen.Base;

namespace QuanoRen.ShopModule.OleDb
{
	/// <summary>
	/// The ITag members below use only the state inherited from OleDbBase; the class keeps no
	/// fields of its own.
	/// </summary>
	public class Tag : OleDbBase, QuanoRen.ShopModule.Dal.ITag, IDalBase
	{
		#region ITag Members

		/// <summary>
		/// Returns P1896_10_244 for the row whose P1896_10_243 equals guid, or 0 when ExecuteScalar
		/// finds no row and returns null.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			// OleDb binds ? placeholders by position, not by name, so the order of Parameters.Add
			// calls must match the order of ? in the command text.
			Command.Parameters.Add("@P1896_10_243", MapType("P1896_10_243")).Value = guid;

			Command.CommandText = "SELECT " +
				MapColumn("P1896_10_244") + " FROM " +
				MapTable("O1896_10") + " WHERE " +
				MapColumn("P1896_10_243") + "=?";

			Object ret = Command.ExecuteScalar();
			if (ret == null) return 0;
			return (int)ret;
		}

		/// <summary>
		/// Reverse of GetInnerIDFromGuid; returns Guid.Empty when no row matches id.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_10_244", MapType("P1896_10_244")).Value = id;

			Command.CommandText = "SELECT " +
				MapColumn("P1896_10_243") + " FROM " +
				MapTable("O1896_10") + " WHERE " +
				MapColumn("P1896_10_244") + "=?";

			Object ret = Command.ExecuteScalar();
			if (ret == null) return Guid.Empty;
			return (Guid)ret;
		}

		/// <summary>
		/// The key is chosen by the runtime type of id. A string is first matched against
		/// P1896_10_437; if no row matches, a Guid is matched against P1896_10_243, and anything
		/// else is matched against P1896_10_244. Returns null when nothing matches. For example,
		/// "12" with no alias "12" falls back to P1896_10_244 = 12, while "abc" with no alias
		/// returns null.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();

			StringBuilder sb = new StringBuilder("SELECT TOP 1");
			sb.Append(" " + MapColumn("P1896_10_243"));
			sb.Append("," + MapColumn("P1896_10_244"));
			// The Lang variant of P1896_10_245 is selected, but the result dictionary stores it
			// under the plain key.
			sb.Append("," + MapColumn("P1896_10_245", Lang));
			sb.Append("," + MapColumn("P1896_10_246"));
			sb.Append("," + MapColumn("P1896_10_435"));
			sb.Append("," + MapColumn("P1896_10_436"));
			sb.Append("," + MapColumn("P1896_10_437"));
			sb.Append("," + MapColumn("P1896_10_438"));
			sb.Append(" FROM " + MapTable("O1896_10"));

			// found becomes true only when the alias query returned rows; its still-open reader is
			// then read below instead of running a second query.
			bool found = false;
			if (id is string)
			{
				Command.CommandText = sb + " WHERE " + MapColumn("P1896_10_437") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1896_10_437", MapType("P1896_10_437")).Value = id;
				DataReader = Command.ExecuteReader();
				// The reader must be closed before the same Command runs the fallback query.
				if (!DataReader.HasRows)
				{
					DataReader.Close();
				}
				else
				{
					found = true;
				}
			}

			if (!found)
			{
				if (id is Guid)
				{
					// sb still has no WHERE clause, because the alias branch built its text as sb
					// plus a suffix without appending to sb.
					sb.Append(" WHERE " + MapColumn("P1896_10_243") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1896_10_243", MapType("P1896_10_243")).Value = id;
				}
				else
				{
					int numericId;
					// The parse only filters out non-numeric strings; the original string, not
					// numericId, is bound as the parameter value.
					if (id is string && !int.TryParse((string)id, out numericId)) return null;
					sb.Append(" WHERE " + MapColumn("P1896_10_244") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1896_10_244", MapType("P1896_10_244")).Value = id;
				}
				Command.CommandText = sb.ToString();
				DataReader = Command.ExecuteReader();

				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
			}

			// Values are read by ordinal, so this order must match the order of the SELECT list
			// built above.
			DataReader.Read();
			int n = 0;
			dic["P1896_10_243"] = DataReader[n++];
			dic["P1896_10_244"] = DataReader[n++];
			dic["P1896_10_245"] = DataReader[n++];
			dic["P1896_10_246"] = DataReader[n++];
			dic["P1896_10_435"] = DataReader[n++];
			dic["P1896_10_436"] = DataReader[n++];
			// When P1896_10_437 is null, ordinal 1 (P1896_10_244) is used instead, so a row with
			// id 7 and no alias reports alias 7. This matches the id.ToString() fallback in Modify
			// and Delete.
			dic["P1896_10_437"] = (DataReader[n] == DBNull.Value) ? DataReader[1] : DataReader[n];
			n++;
			dic["P1896_10_438"] = DataReader[n++];

			DataReader.Close();
			return dic;
		}

		/// <summary>
		/// Mutates the caller's item by adding P1896_10_247; Dictionary.Add throws
		/// ArgumentException if item already holds that key.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();

			// stores language string like this: |fa|
			item.Add("P1896_10_247", "|" + Lang + "|");

			StringBuilder Columns = new StringBuilder();
			StringBuilder Params = new StringBuilder();

			// The column and value lists for the INSERT come from PrepareParameters, which is
			// given the whole item, including the language entry.
			PrepareParameters(Columns, Params, item);

			Command.CommandText = "INSERT INTO " + MapTable("O1896_10") +
				"(" + Columns + ") VALUES(" + Params + ")";

			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Works in two phases. If changes holds any mirrored key (P1896_10_245 plus Lang, _435,
		/// _436, _437, _438), every O1896_2 row whose P1896_2_423 list contains this tag's alias
		/// has the element at the tag's position replaced. Then the tag row itself is updated.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();

			// creating update command for title/icon/url alias
			string Alist = null;
			// These two columns are ordinals 0 and 1 of the O1896_2 query; the loop reads them as
			// r[0] (row key) and r[1] (alias list).
			string ColumnsToRetrieve = MapColumn("P1896_2_25") + "," + MapColumn("P1896_2_423");

			// In changes this key carries the Lang suffix. Each matched key adds its parameter and
			// its col=? to Alist in the same order, so the positional placeholders line up.
			if (changes.ContainsKey("P1896_10_245" + Lang))
			{
				Command.Parameters.Add("@P1896_2_74", MapType("P1896_2_74")).Value = changes["P1896_10_245" + Lang];
				ColumnsToRetrieve += "," + MapColumn("P1896_2_74", Lang);
				Alist = MapColumn("P1896_2_74", Lang) + "=?";
			}
			if (changes.ContainsKey("P1896_10_435"))
			{
				Command.Parameters.Add("@P1896_2_441", MapType("P1896_2_441")).Value = changes["P1896_10_435"];
				ColumnsToRetrieve += "," + MapColumn("P1896_2_441");
				if (Alist != null) Alist += ",";
				Alist += MapColumn("P1896_2_441") + "=?";
			}
			if (changes.ContainsKey("P1896_10_436"))
			{
				Command.Parameters.Add("@P1896_2_424", MapType("P1896_2_424")).Value = changes["P1896_10_436"];
				ColumnsToRetrieve += "," + MapColumn("P1896_2_424");
				if (Alist != null) Alist += ",";
				Alist += MapColumn("P1896_2_424") + "=?";
			}
			// P1896_2_423 is not appended to ColumnsToRetrieve because it is already ordinal 1.
			if (changes.ContainsKey("P1896_10_437"))
			{
				Command.Parameters.Add("@P1896_2_423", MapType("P1896_2_423")).Value = changes["P1896_10_437"];
				if (Alist != null) Alist += ",";
				Alist += MapColumn("P1896_2_423") + "=?";
			}
			if (changes.ContainsKey("P1896_10_438"))
			{
				Command.Parameters.Add("@P1896_2_425", MapType("P1896_2_425")).Value = changes["P1896_10_438"];
				ColumnsToRetrieve += "," + MapColumn("P1896_2_425");
				if (Alist != null) Alist += ",";
				Alist += MapColumn("P1896_2_425") + "=?";
			}

			// A non-zero count means at least one mirrored key was present; otherwise O1896_2 is
			// left untouched.
			if (Command.Parameters.Count > 0)
			{
				// check for contents which are using alias to this tag
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_10_437") +
				" FROM " + MapTable("O1896_10") + " WHERE " + MapColumn("P1896_10_244") + "=" + id;
				// Convert.ToString turns null or DBNull into "", so a tag without an alias is
				// searched by its id digits, the same fallback Get reports.
				string tagalias = Convert.ToString(Command.ExecuteScalar());
				if (tagalias == "") tagalias = id.ToString();

				OleDbDataAdapter oda = new OleDbDataAdapter();
				oda.SelectCommand = Command;
				DataTable dt = new DataTable();

				// Wrapping the alias in pipes matches only a whole list element: "red" matches
				// |blue|red| but not |reddish|. Quotes are doubled to keep the alias inside the
				// literal.
				Command.CommandText = "SELECT " + ColumnsToRetrieve + " FROM " +
				MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_423") + " LIKE '%|" + tagalias.Replace("'", "''") + "|%'";

				oda.Fill(dt);

				Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25"));
				foreach (DataRow r in dt.Rows)
				{
					int FoundAt = 0; // helper to know where at vars the link is found at
					string SubaliasChunk = null;
					string[] Chunks = null;

					// Splitting |a|b| gives "", a, b, "", so the loops over 1 to Length-2 visit
					// only the real elements.
					Chunks = r[1].ToString().Split('|');

					// updating page alias chunk
					for (int i = 1; i < Chunks.Length - 1; i++)
					{
						// FoundAt ends as the last index holding the alias, and 0 means no
						// position is replaced. The other lists are rewritten at the same index,
						// so they are parallel to P1896_2_423: |x|tag|y| with the new alias t2
						// becomes |x|t2|y|.
						if (Chunks[i] == tagalias) FoundAt = i;
						if (SubaliasChunk == null) SubaliasChunk = "|";
						if (FoundAt == i && changes.ContainsKey("P1896_10_437"))
							SubaliasChunk += changes["P1896_10_437"] + "|";
						else SubaliasChunk += Chunks[i] + "|";
					}
					if (changes.ContainsKey("P1896_10_437"))
						Command.Parameters["@P1896_2_423"].Value = SubaliasChunk;

					// updating title/icon/url alias chunk
					if (changes.ContainsKey("P1896_10_245" + Lang))
					{
						SubaliasChunk = null;
						// The brackets around the mapped name are trimmed to look the column up by
						// name in the DataRow.
						Chunks = r[MapColumn("P1896_2_74", Lang).TrimStart('[').TrimEnd(']')].ToString().Split('|');
						for (int i = 1; i < Chunks.Length - 1; i++)
						{
							if (SubaliasChunk == null) SubaliasChunk = "|";
							if (FoundAt == i)
								SubaliasChunk += changes["P1896_10_245" + Lang] + "|";
							else SubaliasChunk += Chunks[i] + "|";
						}
						// A list with no elements leaves SubaliasChunk null, and DBNull is
						// written.
						Command.Parameters["@P1896_2_74"].Value = (object)SubaliasChunk ?? DBNull.Value;
					}

					if (changes.ContainsKey("P1896_10_435"))
					{
						SubaliasChunk = null;
						Chunks = r[MapColumn("P1896_2_441").TrimStart('[').TrimEnd(']')].ToString().Split('|');
						for (int i = 1; i < Chunks.Length - 1; i++)
						{
							if (SubaliasChunk == null) SubaliasChunk = "|";
							if (FoundAt == i)
								SubaliasChunk += changes["P1896_10_435"] + "|";
							else SubaliasChunk += Chunks[i] + "|";
						}
						Command.Parameters["@P1896_2_441"].Value = (object)SubaliasChunk ?? DBNull.Value;
					}

					if (changes.ContainsKey("P1896_10_436"))
					{
						SubaliasChunk = null;
						Chunks = r[MapColumn("P1896_2_424").TrimStart('[').TrimEnd(']')].ToString().Split('|');
						for (int i = 1; i < Chunks.Length - 1; i++)
						{
							if (SubaliasChunk == null) SubaliasChunk = "|";
							if (FoundAt == i)
								SubaliasChunk += changes["P1896_10_436"] + "|";
							else SubaliasChunk += Chunks[i] + "|";
						}
						Command.Parameters["@P1896_2_424"].Value = (object)SubaliasChunk ?? DBNull.Value;
					}

					if (changes.ContainsKey("P1896_10_438"))
					{
						SubaliasChunk = null;
						Chunks = r[MapColumn("P1896_2_425").TrimStart('[').TrimEnd(']')].ToString().Split('|');
						for (int i = 1; i < Chunks.Length - 1; i++)
						{
							if (SubaliasChunk == null) SubaliasChunk = "|";
							if (FoundAt == i)
								SubaliasChunk += changes["P1896_10_438"] + "|";
							else SubaliasChunk += Chunks[i] + "|";
						}
						Command.Parameters["@P1896_2_425"].Value = (object)SubaliasChunk ?? DBNull.Value;
					}

					// Each O1896_2 row gets its own UPDATE, with the SET list built once in Alist.
					Command.Parameters[Command.Parameters.Count - 1].Value = r[0];
					Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " +
						Alist + " WHERE " + MapColumn("P1896_2_25") + "=?";
					Command.ExecuteNonQuery();
				}
			}

			// Phase two: the tag row itself.
			Command.Parameters.Clear();

			// first checking if language list is up to date
			Command.Parameters.Add("@P1896_10_244", MapType("P1896_10_244")).Value = id;
			Command.CommandText = "SELECT " +
				MapColumn("P1896_10_247") + " FROM " +
				MapTable("O1896_10") + " WHERE " +
				MapColumn("P1896_10_244") + "=?";
			// A missing list reads as "". If Lang is absent, it is appended: |en| becomes |en|fa|
			// for Lang fa. changes.Add throws if changes already holds P1896_10_247.
			string Xml = Convert.ToString(Command.ExecuteScalar());
			if (!Xml.Contains("|" + Lang + "|"))
				changes.Add("P1896_10_247", Xml + Lang + "|");

			StringBuilder Sql = new StringBuilder("UPDATE " + MapTable("O1896_10") + " SET ");
			Command.Parameters.Clear();
			// The id parameter is added after the SET parameters so it binds to the last ? in the
			// WHERE clause.
			PrepareParameters(Sql, changes);

			Command.Parameters.Add("@P1896_10_244", MapType("P1896_10_244")).Value = id;
			Command.CommandText = Sql + " WHERE " + MapColumn("P1896_10_244") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Drops the tag's element from P1896_2_423 and from the four parallel lists of every
		/// O1896_2 row that contains it, and only then deletes the tag row.
		/// </summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();

			// check for contents which are using alias to this tag
			Command.Parameters.Add("@P1896_10_244", MapType("P1896_10_244")).Value = id;
			Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_10_437") +
				" FROM " + MapTable("O1896_10") + " WHERE " + MapColumn("P1896_10_244") + "=" + id;
			// If no tag has this id, ExecuteScalar returns null and ToString throws before
			// anything is changed.
			string tagalias = Command.ExecuteScalar().ToString();
			if (tagalias == "") tagalias = id.ToString();

			OleDbDataAdapter oda = new OleDbDataAdapter();
			oda.SelectCommand = Command;
			DataTable dt = new DataTable();

			Command.CommandText = "SELECT " +
				MapColumn("P1896_2_25") + "," + MapColumn("P1896_2_74", Lang) + "," +
				MapColumn("P1896_2_441") + "," + MapColumn("P1896_2_424") + "," +
				MapColumn("P1896_2_423") + "," + MapColumn("P1896_2_425") + " FROM " +
				MapTable("O1896_2") + " WHERE " + MapColumn("P1896_2_423") +
				" LIKE '%|" + tagalias.Replace("'", "''") + "|%'";

			oda.Fill(dt);

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_2_74", MapType("P1896_2_74"));
			Command.Parameters.Add("@P1896_2_441", MapType("P1896_2_441"));
			Command.Parameters.Add("@P1896_2_424", MapType("P1896_2_424"));
			Command.Parameters.Add("@P1896_2_423", MapType("P1896_2_423"));
			Command.Parameters.Add("@P1896_2_425", MapType("P1896_2_425"));
			Command.Parameters.Add("@P1896_2_25", MapType("P1896_2_25"));
			foreach (DataRow r in dt.Rows)
			{
				string Alias = null;
				string TitleIconAlias = null;
				string CultureAlias = null;
				string SubAlias = null;
				string JsAlias = null;
				string[] AliasChunk = null;
				string[] TitleIconAliasChunk = null;
				string[] CultureAliasChunk = null;
				string[] SubAliasChunk = null;
				string[] JsAliasChunk = null;

				// The variable names do not follow the columns, but the positions do: r[n] is
				// written back through parameter n-1.
				AliasChunk = r[1].ToString().Split('|');
				CultureAliasChunk = r[2].ToString().Split('|');
				TitleIconAliasChunk = r[3].ToString().Split('|');
				SubAliasChunk = r[4].ToString().Split('|');
				JsAliasChunk = r[5].ToString().Split('|');

				// rebuilding new alias chunk without removed tag alias
				for (int a = 1; a < SubAliasChunk.Length - 1; a++)
				{
					if (SubAliasChunk[a] != tagalias)
					{
						if (SubAlias == null)
						{
							Alias = "|";
							TitleIconAlias = "|";
							CultureAlias = "|";
							SubAlias = "|";
							JsAlias = "|";
						}

						Alias += (a < AliasChunk.Length ? AliasChunk[a] : "") + "|";
						TitleIconAlias += (a < TitleIconAliasChunk.Length ? TitleIconAliasChunk[a] : "") + "|";
						CultureAlias += (a < CultureAliasChunk.Length ? CultureAliasChunk[a] : "") + "|";
						SubAlias += SubAliasChunk[a] + "|";
						JsAlias += (a < JsAliasChunk.Length ? JsAliasChunk[a] : "") + "|";
					}
				}

				// If the alias was the only element, every list stays null and is written as
				// DBNull.
				Command.Parameters[0].Value = (Alias != null) ? Alias : (object)DBNull.Value;
				Command.Parameters[1].Value = (CultureAlias != null) ? CultureAlias : (object)DBNull.Value;
				Command.Parameters[2].Value = (TitleIconAlias != null) ? TitleIconAlias : (object)DBNull.Value;
				Command.Parameters[3].Value = (SubAlias != null) ? SubAlias : (object)DBNull.Value;
				Command.Parameters[4].Value = (JsAlias != null) ? JsAlias : (object)DBNull.Value;
				Command.Parameters[5].Value = r[0];
				Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " +
					MapColumn("P1896_2_74", Lang) + "=?," + MapColumn("P1896_2_441") + "=?," +
					MapColumn("P1896_2_424") + "=?," + MapColumn("P1896_2_423") + "=?," +
					MapColumn("P1896_2_425") + "=? WHERE " + MapColumn("P1896_2_25") + "=?";
				Command.ExecuteNonQuery();
			}

			// The tag row is deleted only after every reference to it has been rewritten.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_10_244", MapType("P1896_10_244")).Value = id;
			Command.CommandText = "DELETE FROM " + MapTable("O1896_10") + " WHERE " +
				MapColumn("P1896_10_244") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Fetches TOP page*pageSize rows and skips the first (page-1)*pageSize in the reader. Page
		/// 3 of size 10 fetches 30 rows, skips 20 and keeps up to 10. A pageSize of -1 adds no TOP
		/// and no skipping, so every matching row is returned.
		/// </summary>
		public DataTable List(int page, int pageSize,
			string condition, string sort)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("P1896_10_243", MapCSType("P1896_10_243"));
			dt.Columns.Add("P1896_10_244", MapCSType("P1896_10_244"));
			dt.Columns.Add("P1896_10_245", MapCSType("P1896_10_245"));
			dt.Columns.Add("P1896_10_246", MapCSType("P1896_10_246"));
			dt.Columns.Add("P1896_10_435", MapCSType("P1896_10_435"));
			dt.Columns.Add("P1896_10_436", MapCSType("P1896_10_436"));
			dt.Columns.Add("P1896_10_437", MapCSType("P1896_10_437"));
			dt.Columns.Add("P1896_10_438", MapCSType("P1896_10_438"));

			Command.Parameters.Clear();

			StringBuilder Where = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				Where.Append(" WHERE P1896_10_247 LIKE '%|" + Lang + "|%' AND ");
				Where.Append("(" + condition + ")");
				ParseCondition(Where, "");
			}
			else Where.Append(" WHERE " + MapColumn("P1896_10_247") + " LIKE '%|" + Lang + "|%'");

			// With no sort given, rows come in descending P1896_10_244 order.
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else sort = " ORDER BY " +
					MapColumn("P1896_10_244") + " DESC";

			StringBuilder sql = new StringBuilder("SELECT");
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + (page * pageSize));
			sql.Append(" " + MapColumn("P1896_10_243"));
			sql.Append("," + MapColumn("P1896_10_244"));
			sql.Append("," + MapColumn("P1896_10_245", Lang));
			sql.Append("," + MapColumn("P1896_10_246"));
			sql.Append("," + MapColumn("P1896_10_435"));
			sql.Append("," + MapColumn("P1896_10_436"));
			sql.Append("," + MapColumn("P1896_10_437"));
			sql.Append("," + MapColumn("P1896_10_438"));
			sql.Append(" FROM " + MapTable("O1896_10"));
			sql.Append(Where + sort);
			Command.CommandText = sql.ToString();

			int n = 0, n2 = 0;
			int Start = (page - 1) * pageSize;

			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				if (pageSize != -1)
				{
					if (n < Start) { n++; continue; }
					if (n2 == pageSize) break;
				}

				DataRow r = dt.NewRow();
				int i = 0;
				r["P1896_10_243"] = DataReader[i++];
				r["P1896_10_244"] = DataReader[i++];
				r["P1896_10_245"] = DataReader[i++];
				r["P1896_10_246"] = DataReader[i++];
				r["P1896_10_435"] = DataReader[i++];
				r["P1896_10_436"] = DataReader[i++];
				// Same null-alias fallback to P1896_10_244 as Get.
				r["P1896_10_437"] = (DataReader[i] == DBNull.Value) ?
					DataReader[1] : DataReader[i];
				i++;
				r["P1896_10_438"] = DataReader[i++];
				dt.Rows.Add(r);
				n2++;
			}
			DataReader.Close();
			return dt;
		}

		/// <summary>
		/// Uses the same language filter as List, so the count is the total that List pages over.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder Where = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				Where.Append(" WHERE P1896_10_247 LIKE '%|" + Lang + "|%' AND ");
				Where.Append("(" + condition + ")");
				ParseCondition(Where, "");
			}
			else Where.Append(" WHERE " + MapColumn("P1896_10_247") + " LIKE '%|" + Lang + "|%'");

			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_10") + Where;
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		/// <summary>
		/// The increment is done inside the UPDATE statement, so there is no separate read followed
		/// by a write.
		/// </summary>
		public void IncrementHitCount(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_10_244", MapType("P1896_10_244")).Value = id;
			Command.CommandText = "UPDATE " +
				MapTable("O1896_10") + " SET " + MapColumn("P1896_10_246") +
				"=" + MapColumn("P1896_10_246") + "+1 WHERE " +
				MapColumn("P1896_10_244") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Convert.ToInt32 returns 0 when no row matches and ExecuteScalar returns null.
		/// </summary>
		public int GetHitCount(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_10_244", MapType("P1896_10_244")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1896_10_246") +
				" FROM " + MapTable("O1896_10") + " WHERE " + MapColumn("P1896_10_244") + "=?";
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		#endregion

		/// <summary>
		/// This explicit interface implementation forwards to base.CheckRight, so both views share
		/// one flag.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get { return base.CheckRight; }
			set { base.CheckRight = value; }
		}
	}
}
