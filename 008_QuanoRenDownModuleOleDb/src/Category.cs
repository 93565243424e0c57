/*
 * Stores a tree of category rows in the table that MapTable gives for O1894_2, plus some
 * per-language text in O1894_1, through the Command and DataReader inherited from OleDbBase. Each
 * data method clears or resets Command's parameters and CommandText before it runs a query, and
 * OleDb binds ? placeholders by position, so parameters must be added in placeholder order. A row
 * keeps its parent's P1894_2_87 value in P1894_2_89 and a dotted path of ancestor P1894_2_88
 * values in P1894_2_97, such as "0.3.7". Add, Modify and Move rebuild that path by walking up the
 * parents, while Delete and the cycle checks match on it. P1894_2_96, P1894_2_94 and P1894_2_95
 * are order numbers seeded from MAX+1 and shifted by the Move methods.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Data;
using QuanoRen.DownModule.Dal;
namespace QuanoRen.DownModule.OleDb
{
	/// <summary>
	/// Lang is passed to MapColumn for the per-language columns and is also written as a "|Lang|"
	/// tag into P1894_2_98, which List and GetRecordCount filter on.
	/// </summary>
	public class Category : OleDbBase, ICategory, IDalBase
	{
		#region ICategory 成员
		/// <summary>
		/// 根据指定的Guid从数据库中获得类别的内部编号
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1894_2_87", MapType("P1894_2_87")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1894_2_88") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_87") + "=?";
			object o = Command.ExecuteScalar();
			// ExecuteScalar returns null when no row matches, so an unknown guid gives 0 instead
			// of throwing.
			if (o == null)
			{
				return 0;
			}
			else
			{
				return (int)o;
			}
		}
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1894_2_88", MapType("P1894_2_88")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1894_2_87") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_88") + "=?";
			object o = Command.ExecuteScalar();
			// With no matching row the result is Guid.Empty, which callers can test for.
			if (o == null)
			{
				return Guid.Empty;
			}
			else
			{
				return (Guid)o;
			}
		}
		/// <summary>
		/// Accepts a Guid (matched on P1894_2_87), a string (tried first against P1894_2_197) or
		/// any other value (matched on P1894_2_88), and returns null when nothing is found.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> r = new Dictionary<string, object>();

			// The column order here must stay in step with the index reads below, which go by
			// position, not by name.
			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			sql.Append(" " + MapColumn("P1894_2_87"));
			sql.Append("," + MapColumn("P1894_2_88"));
			sql.Append("," + MapColumn("P1894_2_90", Lang));
			sql.Append("," + MapColumn("P1894_2_201"));
			sql.Append("," + MapColumn("P1894_2_89"));
			sql.Append("," + MapColumn("P1894_2_91", Lang));
			sql.Append("," + MapColumn("P1894_2_92", Lang));
			sql.Append("," + MapColumn("P1894_2_93", Lang));
			sql.Append("," + MapColumn("P1894_2_94"));
			sql.Append("," + MapColumn("P1894_2_95"));
			sql.Append("," + MapColumn("P1894_2_200"));
			sql.Append("," + MapColumn("P1894_2_195"));
			sql.Append("," + MapColumn("P1894_2_196"));
			sql.Append("," + MapColumn("P1894_2_197"));
			sql.Append("," + MapColumn("P1894_2_198"));
			sql.Append("," + MapColumn("P1894_2_199"));
			sql.Append(" FROM " + MapTable("O1894_2"));
			bool found = false;
			// A string id is first looked up in P1894_2_197; if that finds a row, the open reader
			// is kept and read below.
			if (id is string)
			{
				Command.CommandText = sql + " WHERE " + MapColumn("P1894_2_197") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1894_2_197", MapType("P1894_2_197")).Value = id;
				DataReader = Command.ExecuteReader();
				found = DataReader.HasRows;

				if (!found)
				{
					DataReader.Close();
					// A miss falls back by shape. A GUID-shaped string becomes a Guid and is
					// matched on P1894_2_87, and a string of digits such as "42" stays a string
					// and is matched on P1894_2_88. Anything else returns null at once.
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
			if (!found)
			{
				if (id is Guid)
				{
					sql.Append(" WHERE " + MapColumn("P1894_2_87") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1894_2_87", MapType("P1894_2_87")).Value = id;
				}
				else
				{
					sql.Append(" WHERE " + MapColumn("P1894_2_88") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1894_2_88", MapType("P1894_2_88")).Value = id;
				}

				Command.CommandText = sql.ToString();
				DataReader = Command.ExecuteReader();
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
			}
			// Both paths reach here with an open reader that has at least one row.
			DataReader.Read();
			int i = 0;
			r["P1894_2_87"] = DataReader[i++];
			r["P1894_2_88"] = DataReader[i++];
			r["P1894_2_90"] = DataReader[i++];
			r["P1894_2_201"] = DataReader[i++];
			// A NULL parent is returned as Guid.Empty, so callers never see DBNull for P1894_2_89.
			r["P1894_2_89"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
			i++;
			r["P1894_2_91"] = DataReader[i++];
			r["P1894_2_92"] = DataReader[i++];
			r["P1894_2_93"] = DataReader[i++];
			r["P1894_2_94"] = DataReader[i++];
			r["P1894_2_95"] = DataReader[i++];
			r["P1894_2_200"] = DataReader[i++];
			r["P1894_2_195"] = DataReader[i++];
			r["P1894_2_196"] = DataReader[i++];
			// A NULL P1894_2_197 falls back to column 1, the P1894_2_88 value, so the entry is
			// never DBNull.
			r["P1894_2_197"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
			i++;
			r["P1894_2_198"] = DataReader[i++];
			r["P1894_2_199"] = DataReader[i++];
			DataReader.Close();
			return r;
		}
		/// <summary>
		/// Fills in generated columns on the caller's dictionary and inserts it. Because
		/// Dictionary.Add is used, an item that already holds P1894_2_96 or P1894_2_98 throws
		/// ArgumentException.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			// On an empty table MAX returns NULL, which ExecuteScalar hands back as DBNull, so the
			// first row gets 1 and later rows get the current maximum plus one.
			Command.CommandText = "SELECT MAX(" + MapColumn("P1894_2_96") + ") + 1 FROM " + MapTable("O1894_2");
			object recommend = Command.ExecuteScalar();
			if (recommend == DBNull.Value)
			{
				item.Add("P1894_2_96", 1);
			}
			else
			{
				item.Add("P1894_2_96", recommend);
			}
			// The new row is tagged with only the current language, in the "|xx|" form that the
			// LIKE filters in List expect.
			item.Add("P1894_2_98", "|" + Lang + "|");

			if (item.ContainsKey("P1894_2_89"))
			{
				if (item["P1894_2_89"] == DBNull.Value)
				{
					item["P1894_2_97"] = "0";
				}
				else
				{
					// Builds the path by walking up from the given parent and prepending each
					// ancestor's P1894_2_88. For example, parent P (inner 7) under root R (inner
					// 3, NULL parent) gives ".7", then ".3.7", and the stored path is "0.3.7".
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1894_2_87", MapType("P1894_2_87"));
					string sEdge = "";
					object mParent, mInnerID;
					mParent = item["P1894_2_89"];
					// The walk stops at a NULL parent or at a parent guid with no row, so a
					// dangling parent still yields a path.
					while (!Convert.IsDBNull(mParent))
					{
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_2_89") + "," + MapColumn("P1894_2_88") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_87") + "=?";
						Command.Parameters["@P1894_2_87"].Value = mParent;
						DataReader = Command.ExecuteReader();
						if (!DataReader.HasRows)
						{
							DataReader.Close();
							break;
						}
						DataReader.Read();
						mParent = DataReader[0];
						mInnerID = DataReader[1];
						DataReader.Close();
						sEdge = "." + mInnerID + sEdge;
					}
					item["P1894_2_97"] = "0" + sEdge;
				}
			}
			else
			{
				// With no parent key the row is stored as a root with path "0".
				item["P1894_2_89"] = DBNull.Value;
				item["P1894_2_97"] = "0";
			}

			// P1894_2_99 is a flag that is not itself stored. True turns into P1894_2_94 = MAX+1
			// (1 on an empty table), false into 0, and the flag key is removed so it is not
			// written as a column.
			if (item.ContainsKey("P1894_2_99"))
			{
				if (Convert.ToBoolean(item["P1894_2_99"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P1894_2_94") + ") + 1 FROM " + MapTable("O1894_2");
					recommend = Command.ExecuteScalar();
					if (recommend == DBNull.Value)
					{
						item["P1894_2_94"] = 1;
					}
					else
					{
						item["P1894_2_94"] = recommend;
					}
				}
				else
				{
					item["P1894_2_94"] = 0;
				}
				item.Remove("P1894_2_99");
			}

			if (item.ContainsKey("P1894_2_100"))
			{
				if (Convert.ToBoolean(item["P1894_2_100"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P1894_2_95") + ") + 1 FROM " + MapTable("O1894_2");
					recommend = Command.ExecuteScalar();
					if (recommend == DBNull.Value)
					{
						item["P1894_2_95"] = 1;
					}
					else
					{
						item["P1894_2_95"] = recommend;
					}
				}
				else
				{
					item["P1894_2_95"] = 0;
				}
				item.Remove("P1894_2_100");
			}

			StringBuilder sFields = new StringBuilder();
			StringBuilder sValues = new StringBuilder();
			Command.Parameters.Clear();
			// PrepareParameters is handed the item after all the additions and removals above,
			// together with the empty field and value builders for the INSERT.
			PrepareParameters(sFields, sValues, item);
			Command.CommandText = "INSERT INTO " + MapTable("O1894_2") + "(" + sFields + ") VALUES(" + sValues + ")";

			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Applies changes to the row whose P1894_2_88 is id. It first updates per-language fields
		/// in O1894_1, then the parent, language tag, descendant paths and order flags, and finally
		/// the O1894_2 row itself.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			string sCommandText = null;
			// The keys for P1894_2_90 and P1894_2_195 to P1894_2_198 are copied into the O1894_1
			// columns P1894_1_43 and P1894_1_165 to P1894_1_168. Each parameter is added in the
			// same order as its "=?" so the positional binding lines up.
			if (changes.ContainsKey("P1894_2_90" + Lang))
			{
				Command.Parameters.Add("@P1894_1_43", MapType("P1894_1_43")).Value = changes["P1894_2_90" + Lang];
				sCommandText = MapColumn("P1894_1_43", Lang) + "=?";
			}
			if (changes.ContainsKey("P1894_2_195"))
			{
				Command.Parameters.Add("@P1894_1_165", MapType("P1894_1_165")).Value = changes["P1894_2_195"];
				if (sCommandText != null) sCommandText += ",";
				sCommandText += MapColumn("P1894_1_165") + "=?";
			}
			if (changes.ContainsKey("P1894_2_196"))
			{
				Command.Parameters.Add("@P1894_1_166", MapType("P1894_1_166")).Value = changes["P1894_2_196"];
				if (sCommandText != null) sCommandText += ",";
				sCommandText += MapColumn("P1894_1_166") + "=?";
			}
			if (changes.ContainsKey("P1894_2_197"))
			{
				Command.Parameters.Add("@P1894_1_167", MapType("P1894_1_167")).Value = changes["P1894_2_197"];
				if (sCommandText != null) sCommandText += ",";
				sCommandText += MapColumn("P1894_1_167") + "=?";
			}
			if (changes.ContainsKey("P1894_2_198"))
			{
				Command.Parameters.Add("@P1894_1_168", MapType("P1894_1_168")).Value = changes["P1894_2_198"];
				if (sCommandText != null) sCommandText += ",";
				sCommandText += MapColumn("P1894_1_168") + "=?";
			}
			if (sCommandText != null)
			{
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_2_87") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_88") + "=" + id;
				// The row's P1894_2_87 value becomes the last parameter, which matches the WHERE
				// placeholder at the end of the UPDATE.
				Command.Parameters.Add("@P1894_1_19", MapType("P1894_1_19")).Value = Command.ExecuteScalar();
				Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + sCommandText + " WHERE " + MapColumn("P1894_1_19") + "=?";
				Command.ExecuteNonQuery();
			}



			if (changes.ContainsKey("P1894_2_89") && !Convert.IsDBNull(changes["P1894_2_89"]))
			{
				Command.Parameters.Clear();
				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_87") + "=? AND (" + MapColumn("P1894_2_88") + "=" + id + " OR " + MapColumn("P1894_2_97") + " LIKE '%." + id + "' OR " + MapColumn("P1894_2_97") + " LIKE '%." + id + ".%')";
				Command.Parameters.Add("@P1894_2_87", MapType("P1894_2_87")).Value = changes["P1894_2_89"];
				if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
				{
					changes.Remove("P1894_2_89");
				}
			}

			// This parameter is set once here and then used both by the language lookup and by the
			// old-path lookup further down.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1894_2_88", MapType("P1894_2_88")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1894_2_98") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_88") + "=?";
			string where = Convert.ToString(Command.ExecuteScalar());
			// Appends the current language when it is missing, so "|en|" becomes "|en|zh|".
			// Changes.Add throws if the caller already supplied P1894_2_98.
			if (!where.Contains("|" + Lang + "|"))
			{
				changes.Add("P1894_2_98", where + Lang + "|");
			}

			if (changes.ContainsKey("P1894_2_89"))
			{
				// This still binds the id parameter from above. It must run before the parent
				// walk, which clears the parameters.
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_2_97") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_88") + "=?";
				object oOldParentEdge = Command.ExecuteScalar();

				if (changes["P1894_2_89"] == DBNull.Value)
				{
					changes["P1894_2_97"] = "0";
				}
				else
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1894_2_87", MapType("P1894_2_87"));
					string sEdge = "";
					object mParent, mInnerID;
					mParent = changes["P1894_2_89"];
					while (!Convert.IsDBNull(mParent))
					{
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_2_89") + "," + MapColumn("P1894_2_88") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_87") + "=?";
						Command.Parameters["@P1894_2_87"].Value = mParent;
						DataReader = Command.ExecuteReader();
						if (!DataReader.HasRows)
						{
							DataReader.Close();
							break;
						}
						DataReader.Read();
						mParent = DataReader[0];
						mInnerID = DataReader[1];
						DataReader.Close();
						sEdge = "." + mInnerID + sEdge;
					}
					changes["P1894_2_97"] = "0" + sEdge;
				}

				string sNewParentEdge = oOldParentEdge + "." + id;
				string sNewEdge = changes["P1894_2_97"] + "." + id;
				// Only rows whose path equals the old prefix or starts with it plus "." are
				// touched. The row's own path is written later by the final UPDATE through
				// changes["P1894_2_97"].
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_97") + "='" + sNewEdge + "' + Right(" + MapColumn("P1894_2_97") + ",Len(" + MapColumn("P1894_2_97") + ") - " + sNewParentEdge.Length + ") WHERE " + MapColumn("P1894_2_97") + "='" + sNewParentEdge + "' OR " + MapColumn("P1894_2_97") + " LIKE '" + sNewParentEdge + ".%'";
				Command.ExecuteNonQuery();
			}

			// These are the same flag-to-order conversions as in Add, and the flag keys are
			// removed so they are not written.
			if (changes.ContainsKey("P1894_2_99"))
			{
				if (Convert.ToBoolean(changes["P1894_2_99"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P1894_2_94") + ") + 1 FROM " + MapTable("O1894_2");
					object recommend = Command.ExecuteScalar();
					if (recommend == DBNull.Value)
					{
						changes["P1894_2_94"] = 1;
					}
					else
					{
						changes["P1894_2_94"] = recommend;
					}
				}
				else
				{
					changes["P1894_2_94"] = 0;
				}
				changes.Remove("P1894_2_99");
			}

			if (changes.ContainsKey("P1894_2_100"))
			{
				if (Convert.ToBoolean(changes["P1894_2_100"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P1894_2_95") + ") + 1 FROM " + MapTable("O1894_2");
					object recommend = Command.ExecuteScalar();
					if (recommend == DBNull.Value)
					{
						changes["P1894_2_95"] = 1;
					}
					else
					{
						changes["P1894_2_95"] = recommend;
					}
				}
				else
				{
					changes["P1894_2_95"] = 0;
				}
				changes.Remove("P1894_2_100");
			}

			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1894_2") + " SET ");

			Command.Parameters.Clear();
			// PrepareParameters appends the SET list and its parameters; id is added after them to
			// match the trailing WHERE placeholder.
			PrepareParameters(sql, changes);

			Command.Parameters.Add("@P1894_2_88", MapType("P1894_2_88")).Value = id;
			Command.CommandText = sql + " WHERE " + MapColumn("P1894_2_88") + "=?";

			Command.ExecuteNonQuery();
		}

		public void Delete(int id)
		{
			Command.CommandText = "DELETE FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_88") + "=? OR " + MapColumn("P1894_2_97") + " LIKE '%." + id + "' OR " + MapColumn("P1894_2_97") + " LIKE '%." + id + ".%'";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1894_2_88", MapType("P1894_2_88")).Value = id;
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Moves row from to become a sibling of row to, under to's parent, and places it at to's
		/// P1894_2_96 position. It does nothing when from equals to or when to lies under from.
		/// </summary>
		public void Move(int from, int to)
		{
			if (from == to)
				return;

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1894_2_88", MapType("P1894_2_88"));

			// Counts rows with P1894_2_88 = to whose path passes through from. A hit means to is a
			// descendant of from, and the move would create a cycle.
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_88") + "=? AND (" + MapColumn("P1894_2_97") + " LIKE '%." + from + "' OR " + MapColumn("P1894_2_97") + " LIKE '%." + from + ".%')";
			Command.Parameters["@P1894_2_88"].Value = to;
			if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
				return;

			// The parameter still holds to, so this reads to's parent and order value. Read's
			// result is not checked, so both rows must exist.
			Command.CommandText = "SELECT " + MapColumn("P1894_2_89") + "," + MapColumn("P1894_2_96") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_88") + "=?";
			DataReader = Command.ExecuteReader();
			DataReader.Read();
			object oParentID = DataReader[0];
			int nOldRecommend = Convert.ToInt32(DataReader[1]);
			DataReader.Close();

			Command.CommandText = "SELECT " + MapColumn("P1894_2_88") + "," + MapColumn("P1894_2_96") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_88") + "=?";
			Command.Parameters["@P1894_2_88"].Value = from;
			DataReader = Command.ExecuteReader();
			DataReader.Read();
			object oNewInnerID = DataReader[0];
			int nNewRecommend = Convert.ToInt32(DataReader[1]);
			DataReader.Close();

			// The parameter now holds from, so this returns from's current path.
			Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_2_97") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_88") + "=?";
			object oOldParentEdge = Command.ExecuteScalar();

			string newParentEdge;
			if (oParentID == DBNull.Value)
			{
				newParentEdge = "0";
			}
			else
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1894_2_87", MapType("P1894_2_87"));
				string sParentEdge = "";
				object mParent, mInnerID;
				mParent = oParentID;
				while (!Convert.IsDBNull(mParent))
				{
					Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_2_89") + "," + MapColumn("P1894_2_88") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_87") + "=?";
					Command.Parameters["@P1894_2_87"].Value = mParent;
					DataReader = Command.ExecuteReader();
					if (!DataReader.HasRows)
					{
						DataReader.Close();
						break;
					}
					DataReader.Read();
					mParent = DataReader[0];
					mInnerID = DataReader[1];
					DataReader.Close();
					sParentEdge = "." + mInnerID + sParentEdge;
				}
				newParentEdge = "0" + sParentEdge;
			}
			// Rewrites from's descendants from the old "path.from" prefix to the new one, in the
			// same way as in Modify.
			string sOldNewEdge = oOldParentEdge + "." + oNewInnerID;
			string sNewNewEdge = newParentEdge + "." + oNewInnerID;
			Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_97") + "='" + sNewNewEdge + "' + Right(" + MapColumn("P1894_2_97") + ",Len(" + MapColumn("P1894_2_97") + ") - " + sOldNewEdge.Length + ") WHERE " + MapColumn("P1894_2_97") + "='" + sOldNewEdge + "' OR " + MapColumn("P1894_2_97") + " LIKE '" + sOldNewEdge + ".%'";
			Command.ExecuteNonQuery();

			// The parent guid parameter is added before the id parameter, in the order of the two
			// placeholders.
			Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_89") + "=?," + MapColumn("P1894_2_97") + "='" + newParentEdge + "' WHERE " + MapColumn("P1894_2_88") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1894_2_89", MapType("P1894_2_89")).Value = oParentID;
			Command.Parameters.Add("@P1894_2_88", MapType("P1894_2_88")).Value = from;
			Command.ExecuteNonQuery();

			// nOldRecommend is to's P1894_2_96 and nNewRecommend is from's. For from=6 and to=3,
			// rows 3, 4 and 5 shift to 4, 5 and 6, and from takes 3, landing just before to.
			if (nNewRecommend > nOldRecommend)
			{
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_96") + "=" + MapColumn("P1894_2_96") + "+1 WHERE " + MapColumn("P1894_2_96") + ">=" + nOldRecommend + " AND " + MapColumn("P1894_2_96") + " < " + nNewRecommend;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_96") + "=" + nOldRecommend + " WHERE " + MapColumn("P1894_2_88") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1894_2_88", MapType("P1894_2_88")).Value = from;
				Command.ExecuteNonQuery();
			}
			else if (nNewRecommend == nOldRecommend)
			{
				// With equal values, every row at or above that value, from included, is shifted
				// up by one, and from is not set afterwards.
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_96") + "=" + MapColumn("P1894_2_96") + "+1 WHERE " + MapColumn("P1894_2_96") + ">=" + nOldRecommend;
				Command.ExecuteNonQuery();
			}
			else
			{
				// For from=2 and to=5, rows 3, 4 and 5 shift down to 2, 3 and 4, and from takes 5,
				// landing just after to.
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_96") + "=" + MapColumn("P1894_2_96") + "-1 WHERE " + MapColumn("P1894_2_96") + "<=" + nOldRecommend + " AND " + MapColumn("P1894_2_96") + " > " + nNewRecommend;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_96") + "=" + nOldRecommend + " WHERE " + MapColumn("P1894_2_88") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1894_2_88", MapType("P1894_2_88")).Value = from;
				Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Reorders P1894_2_94 so that from takes to's position. The final UPDATEs rely on the id
		/// parameter still holding from after the second lookup.
		/// </summary>
		public void MoveRecommend(int from, int to)
		{
			if (from == to)
				return;

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1894_2_88", MapType("P1894_2_88"));

			Command.CommandText = "SELECT " + MapColumn("P1894_2_94") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_88") + "=?";
			Command.Parameters["@P1894_2_88"].Value = to;
			int nNewRecommend = Convert.ToInt32(Command.ExecuteScalar());

			Command.CommandText = "SELECT " + MapColumn("P1894_2_94") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_88") + "=?";
			Command.Parameters["@P1894_2_88"].Value = from;
			int nOldRecommend = Convert.ToInt32(Command.ExecuteScalar());


			// For from=6 and to=3, rows in [3,6) move up one and from becomes 3.
			if (nOldRecommend > nNewRecommend)
			{
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_94") + "=" + MapColumn("P1894_2_94") + "+1 WHERE " + MapColumn("P1894_2_94") + ">=" + nNewRecommend + " AND " + MapColumn("P1894_2_94") + " < " + nOldRecommend;
				Command.ExecuteNonQuery();

				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_94") + "=" + nNewRecommend + " WHERE " + MapColumn("P1894_2_88") + "=?";
				Command.ExecuteNonQuery();
			}
			else if (nOldRecommend == nNewRecommend)
			{
				// With equal values, rows strictly above the value move up one and from gets
				// value+1, landing right after to. For example, with both at 4, rows 5 and 6
				// become 6 and 7 and from becomes 5.
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_94") + "=" + MapColumn("P1894_2_94") + "+1 WHERE " + MapColumn("P1894_2_94") + ">" + nNewRecommend;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_94") + "=" + (nNewRecommend + 1) + " WHERE " + MapColumn("P1894_2_88") + "=?";
				Command.ExecuteNonQuery();
			}
			else
			{
				// For from=2 and to=5, rows in (2,5] move down one and from becomes 5.
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_94") + "=" + MapColumn("P1894_2_94") + "-1 WHERE " + MapColumn("P1894_2_94") + "<=" + nNewRecommend + " AND " + MapColumn("P1894_2_94") + " > " + nOldRecommend;
				Command.ExecuteNonQuery();

				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_94") + "=" + nNewRecommend + " WHERE " + MapColumn("P1894_2_88") + "=?";
				Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Works the same way as MoveRecommend, but on P1894_2_95, with the id parameter again left
		/// holding from for the final UPDATEs.
		/// </summary>
		public void MoveHold(int from, int to)
		{
			if (from == to)
				return;

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1894_2_88", MapType("P1894_2_88"));

			Command.CommandText = "SELECT " + MapColumn("P1894_2_95") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_88") + "=?";
			Command.Parameters["@P1894_2_88"].Value = to;
			int nNewHold = Convert.ToInt32(Command.ExecuteScalar());

			Command.CommandText = "SELECT " + MapColumn("P1894_2_95") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_88") + "=?";
			Command.Parameters["@P1894_2_88"].Value = from;
			int nOldHold = Convert.ToInt32(Command.ExecuteScalar());


			if (nOldHold > nNewHold)
			{
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_95") + "=" + MapColumn("P1894_2_95") + "+1 WHERE " + MapColumn("P1894_2_95") + ">=" + nNewHold + " AND " + MapColumn("P1894_2_95") + " < " + nOldHold;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_95") + "=" + nNewHold + " WHERE " + MapColumn("P1894_2_88") + "=?";
				Command.ExecuteNonQuery();
			}
			else if (nOldHold == nNewHold)
			{
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_95") + "=" + MapColumn("P1894_2_95") + "+1 WHERE " + MapColumn("P1894_2_95") + ">" + nNewHold;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_95") + "=" + (nNewHold + 1) + " WHERE " + MapColumn("P1894_2_88") + "=?";
				Command.ExecuteNonQuery();
			}
			else
			{
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_95") + "=" + MapColumn("P1894_2_95") + "-1 WHERE " + MapColumn("P1894_2_95") + "<=" + nNewHold + " AND " + MapColumn("P1894_2_95") + " > " + nOldHold;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1894_2") + " SET " + MapColumn("P1894_2_95") + "=" + nNewHold + " WHERE " + MapColumn("P1894_2_88") + "=?";
				Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns one page of rows in the current language as a DataTable whose column types come
		/// from MapCSType.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("P1894_2_87", MapCSType("P1894_2_87"));
			dt.Columns.Add("P1894_2_88", MapCSType("P1894_2_88"));
			dt.Columns.Add("P1894_2_89", MapCSType("P1894_2_89"));
			dt.Columns.Add("P1894_2_90", MapCSType("P1894_2_90"));
			dt.Columns.Add("P1894_2_201", MapCSType("P1894_2_201"));
			dt.Columns.Add("P1894_2_91", MapCSType("P1894_2_91"));
			dt.Columns.Add("P1894_2_94", MapCSType("P1894_2_94"));
			dt.Columns.Add("P1894_2_95", MapCSType("P1894_2_95"));
			dt.Columns.Add("P1894_2_200", MapCSType("P1894_2_200"));
			dt.Columns.Add("P1894_2_195", MapCSType("P1894_2_195"));
			dt.Columns.Add("P1894_2_196", MapCSType("P1894_2_196"));
			dt.Columns.Add("P1894_2_197", MapCSType("P1894_2_197"));
			dt.Columns.Add("P1894_2_198", MapCSType("P1894_2_198"));
			dt.Columns.Add("P1894_2_199", MapCSType("P1894_2_199"));

			Command.Parameters.Clear();
			StringBuilder whereClause = new StringBuilder();
			if (!String.IsNullOrEmpty(condition))
			{
				Match m = null;
				// The language filter is ANDed in front of the caller's condition, which is
				// wrapped in parentheses.
				whereClause.Append(" WHERE P1894_2_98 LIKE '%|" + Lang + "|%' AND ");
				whereClause.Append("(" + condition + ")");
				// Rewrites the first "P1894_2_99 = true/false/0/1" as a test on the stored order
				// number. For example, "P1894_2_99=1 AND x" becomes "P1894_2_94>0 AND x". The
				// lookarounds only match a standalone term that starts after a line start, a space
				// or "(".
				m = Regex.Match(whereClause.ToString(), @"(?<=(^|\s|\())P1894_2_99\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (m.Success)
				{
					whereClause.Remove(m.Index, m.Length);
					if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
					{
						whereClause.Insert(m.Index, "P1894_2_94>0");
					}
					else
					{
						whereClause.Insert(m.Index, "P1894_2_94=0");
					}
				}
				m = Regex.Match(whereClause.ToString(), @"(?<=(^|\s|\())P1894_2_100\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (m.Success)
				{
					whereClause.Remove(m.Index, m.Length);
					if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
					{
						whereClause.Insert(m.Index, "P1894_2_95>0");
					}
					else
					{
						whereClause.Insert(m.Index, "P1894_2_95=0");
					}
				}
				// ParseCondition receives the assembled clause, including the rewritten flag
				// terms, with an empty second argument.
				ParseCondition(whereClause, "");
			}
			else
			{
				whereClause.Append(" WHERE " + MapColumn("P1894_2_98") + " LIKE '%|" + Lang + "|%'");
			}

			if (!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + ParseSort(sort, "");
			}
			else
			{
				// With no sort given, rows come back in P1894_2_96 order.
				sort = " ORDER BY " + MapColumn("P1894_2_96") + " ASC";
			}

			StringBuilder sbSQL = new StringBuilder("SELECT");
			// TOP fetches everything up to the end of the requested page, and the loop below skips
			// the earlier rows. For page 3 and size 10, this is TOP 30, then 20 rows are skipped
			// and 10 are kept.
			if (page > 0 && pageSize > 0)
			{
				sbSQL.Append(" TOP " + (page * pageSize));
			}
			sbSQL.Append(" " + MapColumn("P1894_2_87"));
			sbSQL.Append("," + MapColumn("P1894_2_88"));
			sbSQL.Append("," + MapColumn("P1894_2_89"));
			sbSQL.Append("," + MapColumn("P1894_2_90", Lang));
			sbSQL.Append("," + MapColumn("P1894_2_201"));
			sbSQL.Append("," + MapColumn("P1894_2_91", Lang));
			sbSQL.Append("," + MapColumn("P1894_2_94"));
			sbSQL.Append("," + MapColumn("P1894_2_95"));
			sbSQL.Append("," + MapColumn("P1894_2_200"));
			sbSQL.Append("," + MapColumn("P1894_2_195"));
			sbSQL.Append("," + MapColumn("P1894_2_196"));
			sbSQL.Append("," + MapColumn("P1894_2_197"));
			sbSQL.Append("," + MapColumn("P1894_2_198"));
			sbSQL.Append("," + MapColumn("P1894_2_199"));
			sbSQL.Append(" FROM " + MapTable("O1894_2"));
			sbSQL.Append(whereClause + sort);
			Command.CommandText = sbSQL.ToString();

			int nAffect = 0;
			int nRow = 0;
			int nStart = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// pageSize -1 means no TOP and no skipping, so all rows are returned. pageSize 0
				// breaks on the first row and gives an empty table.
				if (pageSize != -1)
				{
					if (nAffect < nStart)
					{
						nAffect++;
						continue;
					}
					else
					{
						if (nRow == pageSize)
							break;
					}
				}
				DataRow dr = dt.NewRow();
				int i = 0;
				dr["P1894_2_87"] = DataReader[i++];
				dr["P1894_2_88"] = DataReader[i++];
				// The same NULL substitutions as in Get apply here: Guid.Empty for the parent, and
				// column 1 (P1894_2_88) for an empty P1894_2_197.
				dr["P1894_2_89"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
				i++;
				dr["P1894_2_90"] = DataReader[i++];
				dr["P1894_2_201"] = DataReader[i++];
				dr["P1894_2_91"] = DataReader[i++];
				dr["P1894_2_94"] = DataReader[i++];
				dr["P1894_2_95"] = DataReader[i++];
				dr["P1894_2_200"] = DataReader[i++];
				dr["P1894_2_195"] = DataReader[i++];
				dr["P1894_2_196"] = DataReader[i++];
				dr["P1894_2_197"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
				i++;
				dr["P1894_2_198"] = DataReader[i++];
				dr["P1894_2_199"] = DataReader[i++];
				dt.Rows.Add(dr);
				nRow++;
			}
			DataReader.Close();
			return dt;
		}

		/// <summary>
		/// Counts rows under the same language filter as List, but the P1894_2_99 and P1894_2_100
		/// terms are not rewritten here.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder whereClause = new StringBuilder();
			if (!String.IsNullOrEmpty(condition))
			{
				whereClause.Append(" WHERE P1894_2_98 LIKE '%|" + Lang + "|%' AND ");
				whereClause.Append("(" + condition + ")");
				ParseCondition(whereClause, "");
			}
			else
			{
				whereClause.Append(" WHERE " + MapColumn("P1894_2_98") + " LIKE '%|" + Lang + "|%'");
			}
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_2") + whereClause;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		#endregion

		/// <summary>
		/// The explicit interface property forwards reads and writes to OleDbBase's CheckRight.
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
