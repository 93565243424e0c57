/*
 * Reads and writes rows of the O2194_5 table through the OleDb Command and DataReader inherited
 * from OleDbBase, with table and column names resolved through MapTable and MapColumn. Lookups
 * translate between the P2194_5_66 and P2194_5_67 keys, fetch one row or a page of rows, and count
 * rows, with List and GetRecordCount limited to rows whose P2194_5_70 list holds the current Lang.
 * Modify and Delete also rewrite rows of O2194_2, whose pipe-delimited columns hold parallel lists
 * in which one position refers to this row through its P2194_5_108 value or, when that is empty,
 * its P2194_5_67 value. The command object is reused, so each query clears and rebuilds the
 * parameters it binds before running.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using QuanoRen.ArticleModule.Dal;

namespace QuanoRen.ArticleModule.OleDb
{
	/// <summary>
	/// Placeholders are positional "?" marks, and OleDb binds parameters by their order in the
	/// collection rather than by name, so each query adds its parameters in the order its marks
	/// appear in the SQL.
	/// </summary>
	public class Tag : OleDbBase, ITag
	{
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_5_66", MapType("P2194_5_66")).Value = guid;
			Command.CommandText =
				"SELECT " + MapColumn("P2194_5_67") +
				" FROM " + MapTable("O2194_5") +
				" WHERE " + MapColumn("P2194_5_66") + "=?";
			object result = Command.ExecuteScalar();
			// ExecuteScalar yields null when no row matches, so 0 stands for not found; the cast
			// below expects the column to come back as an int.
			if (result == null)	return 0;
			return (int)result;
		}

		public System.Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_5_67", MapType("P2194_5_67")).Value = id;
			Command.CommandText =
				"SELECT " + MapColumn("P2194_5_66") +
				" FROM " + MapTable("O2194_5") +
				" WHERE " + MapColumn("P2194_5_67") + "=?";
			object result = Command.ExecuteScalar();
			// Same no-row rule as above, with Guid.Empty as the not-found value.
			if (result == null)	return Guid.Empty;
			return (Guid)result;
		}

		/// <summary>
		/// Accepts a string, a Guid or another key value and returns a dictionary keyed by the
		/// unsuffixed column names, or null when nothing matches.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();

			StringBuilder query = new StringBuilder("SELECT TOP 1");
			query.Append(" " + MapColumn("P2194_5_66"));
			query.Append("," + MapColumn("P2194_5_67"));
			query.Append("," + MapColumn("P2194_5_68", Lang));
			query.Append("," + MapColumn("P2194_5_69"));
			query.Append("," + MapColumn("P2194_5_106"));
			query.Append("," + MapColumn("P2194_5_107"));
			query.Append("," + MapColumn("P2194_5_108"));
			query.Append("," + MapColumn("P2194_5_109"));
			query.Append(" FROM " + MapTable("O2194_5"));

			int index;
			bool found = false;

			// A string is first tried as a P2194_5_108 value; only when that finds no row is it
			// reinterpreted as a key.
			if (id is string)
			{
				Command.CommandText = query + " WHERE " + MapColumn("P2194_5_108") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2194_5_108", MapType("P2194_5_108")).Value = id;
				DataReader = Command.ExecuteReader();
				found = DataReader.HasRows;
				if (!found)
				{
					// The reader must be closed before the command runs again below.
					DataReader.Close();

					// A Guid-shaped string, with braces and hyphens optional, becomes a Guid and
					// is matched on P2194_5_66; an all-digit string such as "42" stays a string
					// and is matched on P2194_5_67; anything else, such as "abc", returns null
					// without a second query.
					if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
						id = new Guid(id.ToString());
					else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
						return null;
				}
			}

			// found is true only when the P2194_5_108 lookup succeeded, in which case the reader
			// is already open on that result.
			if (!found)
			{
				if (id is Guid)
				{
					query.Append(" WHERE " + MapColumn("P2194_5_66") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2194_5_66", MapType("P2194_5_66")).Value = id;
				}
				else
				{
					query.Append(" WHERE " + MapColumn("P2194_5_67") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2194_5_67", MapType("P2194_5_67")).Value = id;
				}
				Command.CommandText = query.ToString();
				DataReader = Command.ExecuteReader();
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
			}

			// Columns are read by position, so this order must match the SELECT list built above.
			DataReader.Read();
			index = 0;
			item["P2194_5_66"] = DataReader[index++];
			item["P2194_5_67"] = DataReader[index++];
			item["P2194_5_68"] = DataReader[index++];
			item["P2194_5_69"] = DataReader[index++];
			item["P2194_5_106"] = DataReader[index++];
			item["P2194_5_107"] = DataReader[index++];
			// An empty P2194_5_108 is replaced by the P2194_5_67 value at position 1, the same
			// fallback Modify and Delete use when searching O2194_2.
			item["P2194_5_108"] = DataReader[index] == DBNull.Value ? DataReader[1]:DataReader[index]; index++;
			item["P2194_5_109"] = DataReader[index++];

			DataReader.Close();

			return item;
		}

		/// <summary>
		/// Marks the new row with the current language by adding P2194_5_70 as "|" + Lang + "|";
		/// Dictionary.Add throws if the caller already supplied P2194_5_70, and the caller's
		/// dictionary keeps the added entry.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();

			item.Add("P2194_5_70", "|" + Lang + "|");

			StringBuilder columns = new StringBuilder();
			StringBuilder parameters = new StringBuilder();

			PrepareParameters(columns, parameters, item);

			Command.CommandText =
				"INSERT INTO " + MapTable("O2194_5") +
				"(" + columns + ") VALUES(" + parameters + ")";

			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// When the name key ("P2194_5_68" suffixed with Lang) or any of P2194_5_106 to P2194_5_109
		/// is present, first rewrites the matching position in the delimited lists of each O2194_2
		/// row referencing this row, then updates the O2194_5 row itself.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();

			string tagParameters = null;
			// Index 0 of each loaded row is the O2194_2 key used in the UPDATE and index 1 is the
			// P2194_2_99 list searched for tagValue; one further column follows for each changed
			// field other than P2194_5_108.
			string chResCols = MapColumn("P2194_2_27") + "," + MapColumn("P2194_2_99");

			if (changes.ContainsKey("P2194_5_68" + Lang))
			{
				Command.Parameters.Add("@P2194_2_55", MapType("P2194_2_55")).Value = changes["P2194_5_68" + Lang];
				chResCols += "," + MapColumn("P2194_2_55", Lang); // change resource column
				tagParameters = MapColumn("P2194_2_55", Lang) + "=?";
			}
			if (changes.ContainsKey("P2194_5_106"))
			{
				Command.Parameters.Add("@P2194_2_97", MapType("P2194_2_97")).Value = changes["P2194_5_106"];
				chResCols += "," + MapColumn("P2194_2_97"); // change resource column
				if (tagParameters != null) tagParameters += ",";
				tagParameters += MapColumn("P2194_2_97") + "=?";
			}
			if (changes.ContainsKey("P2194_5_107"))
			{
				Command.Parameters.Add("@P2194_2_98", MapType("P2194_2_98")).Value = changes["P2194_5_107"];
				chResCols += "," + MapColumn("P2194_2_98"); // change resource column
				if (tagParameters != null) tagParameters += ",";
				tagParameters += MapColumn("P2194_2_98") + "=?";
			}
			if (changes.ContainsKey("P2194_5_108"))
			{
				Command.Parameters.Add("@P2194_2_99", MapType("P2194_2_99")).Value = changes["P2194_5_108"];
				if (tagParameters != null) tagParameters += ",";
				tagParameters = tagParameters + MapColumn("P2194_2_99") + "=?";
			}
			if (changes.ContainsKey("P2194_5_109"))
			{
				Command.Parameters.Add("@P2194_2_100", MapType("P2194_2_100")).Value = changes["P2194_5_109"];
				chResCols += "," + MapColumn("P2194_2_100"); // change resource column
				if (tagParameters != null) tagParameters += ",";
				tagParameters += MapColumn("P2194_2_100") + "=?";
			}

			if (Command.Parameters.Count > 0)
			{
				Command.CommandText =
					"SELECT TOP 1 " + MapColumn("P2194_5_108") +
					" FROM " + MapTable("O2194_5") +
					" WHERE " + MapColumn("P2194_5_67") + "=" + id;

				// The reference value is the row's P2194_5_108, or the id as text when that is
				// empty or no row exists, matching the fallback in Get.
				string tagValue = Convert.ToString(Command.ExecuteScalar());
				if (tagValue == "")
					tagValue = id.ToString();

				OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter();
				oleDbDataAdapter.SelectCommand = Command;

				DataTable resources = new DataTable();
				// Wrapping the value in pipes means "|7|" matches only a whole entry, not "17";
				// quotes are doubled because the value is spliced into the SQL text.
				Command.CommandText =
					"SELECT " + chResCols +
					" FROM " + MapTable("O2194_2") +
					" WHERE " + MapColumn("P2194_2_99") + " LIKE '%|" + tagValue.Replace("'", "''") + "|%'";
				oleDbDataAdapter.Fill(resources);

				// Added last so it binds to the "?" in the WHERE clause after the SET marks; the
				// assignment before each UPDATE relies on it being the final parameter.
				Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27"));

				foreach (DataRow res in resources.Rows)
				{
					int tagIndex = 0;
					string tagSides = null, tagString;
					string[] tags = null;

					// update tags
					tagSides = null;
					// A list such as "|a|b|c|" splits into "", "a", "b", "c", "", so the loop
					// visits indexes 1 to Length-2 and skips the empty ends. tagIndex records
					// where tagValue sits: with tagValue "b" it becomes 2, and a new P2194_5_108
					// of "x" yields "|a|x|c|". If tagValue is absent, tagIndex stays 0 and no
					// position is replaced.
					tags = res[1].ToString().Split(new char[] { '|' });
					for (int i = 1; i < tags.Length - 1; i++)
					{
						if (tags[i] == tagValue) tagIndex = i;
						if (tagSides == null) tagSides = "|";

						if (tagIndex == i && changes.ContainsKey("P2194_5_108"))
							tagSides += changes["P2194_5_108"] + "|";
						else
							tagSides += tags[i] + "|";
					}
					// The @P2194_2_99 parameter exists only when P2194_5_108 changed, so otherwise
					// that column is left out of the SET list.
					if (changes.ContainsKey("P2194_5_108"))
						Command.Parameters["@P2194_2_99"].Value = tagSides;

					// update names
					if (changes.ContainsKey("P2194_5_68" + Lang))
					{
						tagString = null;
						tags = res[MapColumn("P2194_2_55", Lang).TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
						for (int i = 1; i < tags.Length - 1; i++)
						{
							if (tagString == null) tagString = "|";

							if (tagIndex == i)
								tagString += changes["P2194_5_68" + Lang] + "|";
							else
								tagString += tags[i] + "|";
						}
						Command.Parameters["@P2194_2_55"].Value = tagString;
					}

					if (changes.ContainsKey("P2194_5_106"))
					{
						tagString = null;
						tags = res[MapColumn("P2194_2_97").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
						for (int i = 1; i < tags.Length - 1; i++)
						{
							if (tagString == null) tagString = "|";

							if (tagIndex == i)
								tagString += changes["P2194_5_106"] + "|";
							else
								tagString += tags[i] + "|";
						}
						Command.Parameters["@P2194_2_97"].Value = tagString;
					}

					if (changes.ContainsKey("P2194_5_107"))
					{
						tagString = null;
						tags = res[MapColumn("P2194_2_98").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
						for (int i = 1; i < tags.Length - 1; i++)
						{
							if (tagString == null) tagString = "|";

							if (tagIndex == i)
								tagString += changes["P2194_5_107"] + "|";
							else
								tagString += tags[i] + "|";
						}
						Command.Parameters["@P2194_2_98"].Value = tagString;
					}

					if (changes.ContainsKey("P2194_5_109"))
					{
						tagString = null;
						tags = res[MapColumn("P2194_2_100").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
						for (int i = 1; i < tags.Length - 1; i++)
						{
							if (tagString == null) tagString = "|";

							if (tagIndex == i)
								tagString += changes["P2194_5_109"] + "|";
							else
								tagString += tags[i] + "|";
						}
						Command.Parameters["@P2194_2_100"].Value = tagString;
					}

					Command.Parameters[Command.Parameters.Count - 1].Value = res[0];
					Command.CommandText =
						"UPDATE " + MapTable("O2194_2") +
						" SET " + tagParameters +
						" WHERE " + MapColumn("P2194_2_27") + "=?";
					Command.ExecuteNonQuery();
				}
			}

			// Second phase: the O2194_5 row itself is updated after the O2194_2 lists.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_5_67", MapType("P2194_5_67")).Value = id;
			Command.CommandText =
				"SELECT " + MapColumn("P2194_5_70") +
				" FROM " + MapTable("O2194_5") +
				" WHERE " + MapColumn("P2194_5_67") + "=?";
			// Appends Lang to the P2194_5_70 list when missing, so "|en|" becomes "|en|fr|" for
			// Lang "fr"; changes.Add throws if the caller already put P2194_5_70 in changes.
			string lang = Convert.ToString(Command.ExecuteScalar());
			if (!lang.Contains("|" + Lang + "|"))
				changes.Add("P2194_5_70", lang + Lang + "|");

			StringBuilder parameters = new StringBuilder("UPDATE " + MapTable("O2194_5") + " SET ");
			Command.Parameters.Clear();

			PrepareParameters(parameters, changes);

			// Added after PrepareParameters so the key binds to the WHERE mark that follows the
			// SET marks.
			Command.Parameters.Add("@P2194_5_67", MapType("P2194_5_67")).Value = id;
			Command.CommandText =
				parameters +
				" WHERE " + MapColumn("P2194_5_67") + "=?";

			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Removes this row's position from each O2194_2 list that references it, then deletes the
		/// row.
		/// </summary>
		public void Delete(int id)
		{
			#region reserve tags in tag
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_5_67", MapType("P2194_5_67")).Value = id;
			Command.CommandText =
				"SELECT TOP 1 " + MapColumn("P2194_5_108") +
				" FROM " + MapTable("O2194_5") +
				" WHERE " + MapColumn("P2194_5_67") + "=" + id;
			string tagValue = Convert.ToString(Command.ExecuteScalar());
			if (tagValue == "") tagValue = id.ToString();

			OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter();
			oleDbDataAdapter.SelectCommand = Command;

			DataTable resources = new DataTable();
			Command.CommandText =
				"SELECT " + MapColumn("P2194_2_27") +
					"," + MapColumn("P2194_2_55", Lang) +
					"," + MapColumn("P2194_2_97") +
					"," + MapColumn("P2194_2_98") +
					"," + MapColumn("P2194_2_99") +
					"," + MapColumn("P2194_2_100") +
				" FROM " + MapTable("O2194_2") +
				" WHERE " + MapColumn("P2194_2_99") + " LIKE '%|" + tagValue.Replace("'", "''") + "|%'";

			oleDbDataAdapter.Fill(resources);

			// Parameters are added in the order of the SET marks, with the key last, and their
			// values are then assigned by index inside the loop.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_2_55", MapType("P2194_2_55"));
			Command.Parameters.Add("@P2194_2_97", MapType("P2194_2_97"));
			Command.Parameters.Add("@P2194_2_98", MapType("P2194_2_98"));
			Command.Parameters.Add("@P2194_2_99", MapType("P2194_2_99"));
			Command.Parameters.Add("@P2194_2_100", MapType("P2194_2_100"));
			Command.Parameters.Add("@P2194_2_27", MapType("P2194_2_27"));
			foreach (DataRow res in resources.Rows)
			{
				string tagValues = null, tagStrings1 = null, tagStrings2 = null,
					tagStrings3 = null, tagStrings4 = null;

				string[] tags1 = res[1].ToString().Split(new char[] { '|' }),
					tags2 = res[2].ToString().Split(new char[] { '|' }),
					tags3 = res[3].ToString().Split(new char[] { '|' }),
					tags4 = res[4].ToString().Split(new char[] { '|' }),
					tags5 = res[5].ToString().Split(new char[] { '|' });

				// P2194_2_99 (tags4) drives the loop: a position whose value equals tagValue is
				// dropped from all five lists, and shorter lists contribute empty entries so
				// positions stay aligned. With P2194_2_99 "|a|b|", tagValue "a" and P2194_2_97
				// "|x|y|", the results are "|b|" and "|y|".
				for (int i = 1; i < tags4.Length - 1; i++)
				{
					if (tags4[i] == tagValue) continue;
					if (tagStrings1 == null)
					{
						tagValues = "|";
						tagStrings1 = "|";
						tagStrings2 = "|";
						tagStrings3 = "|";
						tagStrings4 = "|";
					}

					tagValues += (i < tags1.Length ? tags1[i] : "") + "|";
					tagStrings1 += (i < tags2.Length ? tags2[i] : "") + "|";
					tagStrings2 += (i < tags3.Length ? tags3[i] : "") + "|";
					tagStrings3 += tags4[i] + "|";
					tagStrings4 += (i < tags5.Length ? tags5[i] : "") + "|";
				}

				// When every position was removed the strings stay null, so the columns are set to
				// DBNull rather than to an empty list.
				Command.Parameters[0].Value = tagValues == null ? (object)DBNull.Value : (object)tagValues;
				Command.Parameters[1].Value = tagStrings1 == null ? (object)DBNull.Value : (object)tagStrings1;
				Command.Parameters[2].Value = tagStrings2 == null ? (object)DBNull.Value : (object)tagStrings2;
				Command.Parameters[3].Value = tagStrings3 == null ? (object)DBNull.Value : (object)tagStrings3;
				Command.Parameters[4].Value = tagStrings4 == null ? (object)DBNull.Value : (object)tagStrings4;
				Command.Parameters[5].Value = res[0];

				Command.CommandText =
					"UPDATE " + MapTable("O2194_2") +
					" SET " + MapColumn("P2194_2_55", Lang) + "=?," + MapColumn("P2194_2_97") + "=?," + MapColumn("P2194_2_98") + "=?," +
						MapColumn("P2194_2_99") + "=?," + MapColumn("P2194_2_100") + "=?" +
					" WHERE " + MapColumn("P2194_2_27") + "=?";

				Command.ExecuteNonQuery();
			}
			#endregion

			// The O2194_5 row is deleted only after all referencing lists have been rewritten.
			Command.CommandText =
				"DELETE FROM " + MapTable("O2194_5") +
				" WHERE " + MapColumn("P2194_5_67") + "=?";

			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_5_67", MapType("P2194_5_67")).Value = id;

			Command.ExecuteNonQuery();
		}

		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable answer = new DataTable();
			answer.Columns.Add("P2194_5_66", MapCSType("P2194_5_66"));
			answer.Columns.Add("P2194_5_67", MapCSType("P2194_5_67"));
			answer.Columns.Add("P2194_5_68", MapCSType("P2194_5_68"));
			answer.Columns.Add("P2194_5_69", MapCSType("P2194_5_69"));
			answer.Columns.Add("P2194_5_106", MapCSType("P2194_5_106"));
			answer.Columns.Add("P2194_5_107", MapCSType("P2194_5_107"));
			answer.Columns.Add("P2194_5_108", MapCSType("P2194_5_108"));
			answer.Columns.Add("P2194_5_109", MapCSType("P2194_5_109"));

			Command.Parameters.Clear();
			StringBuilder sqlCondition = new StringBuilder();

			// The caller's condition goes in as SQL text inside parentheses, is passed to
			// ParseCondition, and is always ANDed with the language filter on P2194_5_70.
			if (!string.IsNullOrEmpty(condition))
			{
				sqlCondition.Append(" WHERE P2194_5_70 LIKE '%|" + Lang + "|%' AND ");
				sqlCondition.Append("(" + condition + ")");
				ParseCondition(sqlCondition, "");
			}
			else
				sqlCondition.Append(" WHERE " + MapColumn("P2194_5_70") + " LIKE '%|" + Lang + "|%'");

			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P2194_5_67") + " DESC";

			StringBuilder query = new StringBuilder("SELECT");
			// Paging fetches TOP page*pageSize rows and skips the first (page-1)*pageSize while
			// reading: page 3 with pageSize 10 selects TOP 30, skips 20 and returns rows 21 to 30.
			// With pageSize -1 no TOP is added and every row is returned; with page 0 and a
			// positive pageSize, n is negative, so nothing is skipped and the first pageSize rows
			// come back.
			if (page > 0 && pageSize > 0)
				query.Append(" TOP " + page * pageSize);
			query.Append(" " + MapColumn("P2194_5_66"));
			query.Append("," + MapColumn("P2194_5_67"));
			query.Append("," + MapColumn("P2194_5_68", Lang));
			query.Append("," + MapColumn("P2194_5_69"));
			query.Append("," + MapColumn("P2194_5_106"));
			query.Append("," + MapColumn("P2194_5_107"));
			query.Append("," + MapColumn("P2194_5_108"));
			query.Append("," + MapColumn("P2194_5_109"));
			query.Append(" FROM " + MapTable("O2194_5"));
			query.Append(sqlCondition + sort);

			Command.CommandText = query.ToString();

			int i = 0, j = 0, n = (page - 1) * pageSize;
			DataRow row;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				if (pageSize != -1)
				{
					if (i < n) { i++; continue; }
					else if (j == pageSize) break;
				}
				row = answer.NewRow();
				int index = 0;
				row["P2194_5_66"] = DataReader[index++];
				row["P2194_5_67"] = DataReader[index++];
				row["P2194_5_68"] = DataReader[index++];
				row["P2194_5_69"] = DataReader[index++];
				row["P2194_5_106"] = DataReader[index++];
				row["P2194_5_107"] = DataReader[index++];
				// Same P2194_5_108 fallback as in Get.
				row["P2194_5_108"] = DataReader[index] == DBNull.Value ? DataReader[1] : DataReader[index]; index++;
				row["P2194_5_109"] = DataReader[index++];
				answer.Rows.Add(row);

				j++;
			}
			DataReader.Close();

			return answer;
		}

		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder sqlCondition = new StringBuilder();

			// Builds the same filter as List, so the count covers exactly the rows List pages
			// through.
			if (!string.IsNullOrEmpty(condition))
			{
				sqlCondition.Append(" WHERE P2194_5_70 LIKE '%|" + Lang + "|%' AND ");
				sqlCondition.Append("(" + condition + ")");
				ParseCondition(sqlCondition, "");
			}
			else
				sqlCondition.Append(" WHERE " + MapColumn("P2194_5_70") + " LIKE '%|" + Lang + "|%'");

			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2194_5") + sqlCondition;

			return Convert.ToInt32(Command.ExecuteScalar());
		}

		public void IncrementHitCount(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_5_67", MapType("P2194_5_67")).Value = id;
			// The increment happens inside the UPDATE, so no value is read into C# and written
			// back.
			Command.CommandText =
				"UPDATE " + MapTable("O2194_5") +
				" SET " + MapColumn("P2194_5_69") + "=" + MapColumn("P2194_5_69") + "+1" +
				" WHERE " + MapColumn("P2194_5_67") + "=?";

			Command.ExecuteNonQuery();
		}

		public int GetHitCount(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2194_5_67", MapType("P2194_5_67")).Value = id;
			Command.CommandText =
				"SELECT " + MapColumn("P2194_5_69") +
				" FROM " + MapTable("O2194_5") +
				" WHERE " + MapColumn("P2194_5_67") + "=?";

			// Convert.ToInt32 turns the null from a missing row into 0.
			return Convert.ToInt32(Command.ExecuteScalar());
		}


/// <summary>
/// Explicit IDalBase implementation that reads and writes the base class's CheckRight.
/// </summary>
bool IDalBase.CheckRight
{
	get
	{
		return base.CheckRight;
	}
	set
	{
		base.CheckRight = value;
	}
}
	}
}
