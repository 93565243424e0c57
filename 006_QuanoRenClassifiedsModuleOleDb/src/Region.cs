/*
 * Maps a tree of records, each with its own ordering value, onto an OleDb table and a second
 * language table. Every method reuses the inherited Command and DataReader, clearing parameters
 * before each statement. OleDb binds "?" placeholders by position, so parameters are added in the
 * order their placeholders appear. Each row stores a Guid (P2616_2_53), an integer ID
 * (P2616_2_54), its parent's Guid (P2616_2_56) and a dotted chain of ancestor IDs (P2616_2_63).
 * Add, Modify and Move rebuild that chain by walking up the parent Guids, and Delete and Move
 * match subtrees by it.
 */
#pragma warning disable 1591 // remove XML-comment warnings for the IntelliSence

namespace QuanoRen.ClassifiedsModule.OleDb {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Data;
	using System.Data.OleDb;
	using QuanoRen.Base;
	using QuanoRen.ClassifiedsModule.Dal;

	/// <Summary>
	/// 分类的OleDb数据访问类。
	/// </Summary>
	public class Region: OleDbBase, IRegion, IDalBase {


		/// <summary>
		/// 根据Guid获取数据库内部ID。
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid) {
			// A Guid that matches no row makes ExecuteScalar return null, which this method
			// reports as 0.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2616_2_53", MapType("P2616_2_53")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P2616_2_54") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_53") + "=?";
			object result = Command.ExecuteScalar();
			if(result == null)
				return 0;
			return (int) result;
		}

		/// <summary>
		/// 根据数据库内部ID获取Guid。
		/// </summary>
		public Guid GetGuidFromInnerID(object id) {
			// A missing row gives Guid.Empty instead of an exception.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2616_2_54", MapType("P2616_2_54")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2616_2_53") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_54") + "=?";
			object result = Command.ExecuteScalar();
			if(result == null)
				return Guid.Empty;
			return (Guid) result;
		}
		
		/// <summary>
		/// 根据ID或Guid获取数据。
		/// </summary>
		public Dictionary<string, object> Get(object id) {
			Dictionary<string, object> item = new Dictionary<string, object>();
			// TOP 1 limits the read to a single row. The column order here must match the
			// fieldIndex order used when reading at ReadOneFormat.
			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			sql.Append(" " + MapColumn("P2616_2_53"));
			sql.Append("," + MapColumn("P2616_2_54"));
			// The name column is taken in its variant for the current Lang, but it is stored under
			// the plain key P2616_2_55.
			sql.Append("," + MapColumn("P2616_2_55", Lang));
			sql.Append("," + MapColumn("P2616_2_56"));
			sql.Append("," + MapColumn("P2616_2_57"));
			sql.Append("," + MapColumn("P2616_2_58"));
			sql.Append("," + MapColumn("P2616_2_59"));
			sql.Append("," + MapColumn("P2616_2_60"));
			sql.Append("," + MapColumn("P2616_2_61"));
			sql.Append("," + MapColumn("P2616_2_62"));
			sql.Append("," + MapColumn("P2616_2_63"));
			sql.Append(" FROM " + MapTable("O2616_2"));
			
			int fieldIndex;
			// A string id is first matched against column P2616_2_59. Only when that finds nothing
			// is it read as a Guid or as a digit-only ID. Any other string returns null.
			if(id is string) {
				Command.CommandText = sql + " WHERE " + MapColumn("P2616_2_59") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2616_2_59", MapType("P2616_2_59")).Value = id;
				DataReader = Command.ExecuteReader();
				// When the lookup by P2616_2_59 finds a row, the jump reads from this reader and
				// skips the Guid/ID query below.
				if(DataReader.HasRows)
					goto ReadOneFormat;
				else {
					DataReader.Close();
					// 尝试解析为Guid或ID
					if(Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
						id = new Guid(id.ToString());
					else if(! Regex.IsMatch(id.ToString(), @"^\d+$"))
						return null;
				}
			}
			// A Guid id is matched on column 53. Anything else, including an all-digit string that
			// falls through, is matched on column 54.
			if(id is Guid)
				sql.Append(" WHERE " + MapColumn("P2616_2_53") + "=?");
			else
				sql.Append(" WHERE " + MapColumn("P2616_2_54") + "=?");
			Command.Parameters.Clear();
			// The parameter's name and type follow the same Guid-or-ID choice as the WHERE clause
			// above.
			Command.Parameters.Add("@P2616_2_" + (id is Guid ? "53" : "54"), MapType("P2616_2_" + (id is Guid ? "53" : "54"))).Value = id;			
			Command.CommandText = sql.ToString();
			DataReader = Command.ExecuteReader();
			if(!DataReader.HasRows) {
				DataReader.Close();
				return null;
			}
			ReadOneFormat:
			DataReader.Read();
			fieldIndex = 0;
			item["P2616_2_53"] = DataReader[fieldIndex++];
			item["P2616_2_54"] = DataReader[fieldIndex++];
			item["P2616_2_55"] = DataReader[fieldIndex++];
			// A root record has a DBNull parent, which is returned as Guid.Empty so callers get a
			// Guid either way.
			item["P2616_2_56"] = DataReader[fieldIndex] == DBNull.Value ? Guid.Empty : DataReader[fieldIndex];
			fieldIndex++;
			item["P2616_2_57"] = DataReader[fieldIndex++];
			item["P2616_2_58"] = DataReader[fieldIndex++];
			item["P2616_2_59"] = DataReader[fieldIndex++];
			item["P2616_2_60"] = DataReader[fieldIndex++];
			item["P2616_2_61"] = DataReader[fieldIndex++];
			item["P2616_2_62"] = DataReader[fieldIndex++];
			item["P2616_2_63"] = DataReader[fieldIndex++];
			DataReader.Close();
			return item;
		}

		/// <summary>
		/// 添加。
		/// </summary>
		public void Add(Dictionary<string, object> item) {
		
			// 处理排列序号
			Command.Parameters.Clear();
			// The new record is placed after all others. MAX over an empty table is NULL, so the
			// first record gets ordering value 1.
			Command.CommandText = "SELECT MAX(" + MapColumn("P2616_2_62") + ") + 1 FROM " + MapTable("O2616_2");
			object nextPriority = Command.ExecuteScalar();
			if(nextPriority == DBNull.Value)
				item.Add("P2616_2_62", 1);
			else
				item.Add("P2616_2_62", nextPriority);
				
			// 处理首次发布语言
			item.Add("P2616_2_64", "|" + Lang + "|");
		
			// 处理父级链路
			if(item.ContainsKey("P2616_2_56")) {
				// A DBNull parent makes the record a root, whose chain is just "0".
				if(item["P2616_2_56"] == DBNull.Value)
					item["P2616_2_63"] = "0";
				else {
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2616_2_53", MapType("P2616_2_53"));
					string chainID = string.Empty;
					object pid = item["P2616_2_56"];
					// Walks up from the parent Guid, prepending each ancestor's ID. Example: the
					// parent has ID 3 and its parent ID 1 is a root. The loop builds ".3", then
					// ".1.3", then stops on DBNull, so the chain becomes "0.1.3". An unknown Guid
					// also stops the walk.
					while(! Convert.IsDBNull(pid)) {
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P2616_2_56") + "," + MapColumn("P2616_2_54") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_53") + "=?";
						// The parameter is added once above, and only its value changes on each
						// step.
						Command.Parameters["@P2616_2_53"].Value = pid;
						DataReader = Command.ExecuteReader();
						if(!DataReader.HasRows) {
							DataReader.Close();
							break;
						}
						DataReader.Read();
						pid = DataReader[0];
						object myID = DataReader[1];
						// The reader must be closed before the next ExecuteReader on the same
						// command.
						DataReader.Close();
						chainID = "." + myID + chainID;
					}
					item["P2616_2_63"] = "0" + chainID;
				}
			} else {
				// A missing parent key is filled in, so the INSERT always writes the parent and
				// chain columns.
				item["P2616_2_56"] = DBNull.Value;
				item["P2616_2_63"] = "0";
			}
				
			StringBuilder sqlPart1 = new StringBuilder();
			StringBuilder sqlPart2 = new StringBuilder();
			Command.Parameters.Clear();
			// PrepareParameters fills the column list and the value placeholders from every key in
			// item, including the ones added above.
			PrepareParameters(sqlPart1, sqlPart2, item);
			Command.CommandText = "INSERT INTO " + MapTable("O2616_2") + "(" + sqlPart1 + ") VALUES(" + sqlPart2 + ")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// 检查更新。
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes) {
			Command.Parameters.Clear();
			string sqlPart1 = null;

			// Language-specific fields live in table O2616_1 and are updated there in their column
			// for the current Lang.
			if(changes.ContainsKey("P2616_2_55" + Lang)) {
				Command.Parameters.Add("@P2616_1_7", MapType("P2616_1_7")).Value = changes["P2616_2_55" + Lang];
				sqlPart1 = MapColumn("P2616_1_7", Lang) + "=?";
			}
			if(changes.ContainsKey("P2616_2_57")) {
				Command.Parameters.Add("@P2616_1_10", MapType("P2616_1_10")).Value = changes["P2616_2_57"];
				if(sqlPart1 != null)
					sqlPart1 += ",";
				sqlPart1 += MapColumn("P2616_1_10") + "=?";
			}
			if(changes.ContainsKey("P2616_2_58")) {
				Command.Parameters.Add("@P2616_1_9", MapType("P2616_1_9")).Value = changes["P2616_2_58"];
				if(sqlPart1 != null)
					sqlPart1 += ",";
				sqlPart1 += MapColumn("P2616_1_9") + "=?";
			}
			if(changes.ContainsKey("P2616_2_59")) {
				Command.Parameters.Add("@P2616_1_12", MapType("P2616_1_12")).Value = changes["P2616_2_59"];
				if(sqlPart1 != null)
					sqlPart1 += ",";
				sqlPart1 += MapColumn("P2616_1_12") + "=?";
			}
			if(changes.ContainsKey("P2616_2_60")) {
				Command.Parameters.Add("@P2616_1_11", MapType("P2616_1_11")).Value = changes["P2616_2_60"];
				if(sqlPart1 != null)
					sqlPart1 += ",";
				sqlPart1 += MapColumn("P2616_1_11") + "=?";
			}
			if(sqlPart1 != null) {
				// Finds the record's Guid by its integer ID. The Guid is added as the last
				// parameter because the WHERE placeholder comes after every SET placeholder.
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P2616_2_53") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_54") + "=" + id;
				Command.Parameters.Add("@P2616_1_6", MapType("P2616_1_6")).Value = Command.ExecuteScalar();
				Command.CommandText = "UPDATE " + MapTable("O2616_1") + " SET " + sqlPart1 + " WHERE " + MapColumn("P2616_1_6") + "=?";
				Command.ExecuteNonQuery();
			}
		
			// 禁止将父级设为自身或子项
			if(changes.ContainsKey("P2616_2_56") && ! Convert.IsDBNull(changes["P2616_2_56"])) {
				Command.Parameters.Clear();
				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_53") + "=? AND (" + MapColumn("P2616_2_54") + "=" + id + " OR " + MapColumn("P2616_2_63") + " LIKE '%." + id + "' OR " + MapColumn("P2616_2_63") + " LIKE '%." + id + ".%')";
				Command.Parameters.Add("@P2616_2_53", MapType("P2616_2_53")).Value = changes["P2616_2_56"];
				if(Convert.ToInt32(Command.ExecuteScalar()) > 0)
					changes.Remove("P2616_2_56");
			}
			
			// 处理语言
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2616_2_54", MapType("P2616_2_54")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2616_2_64") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_54") + "=?";
			string publishedLangs = Convert.ToString(Command.ExecuteScalar());
			// Appends the current Lang to the published-languages list the first time the record
			// is saved in that language, e.g. "|en|" becomes "|en|fr|".
			if(! publishedLangs.Contains("|" + Lang + "|"))
				changes.Add("P2616_2_64", publishedLangs + Lang + "|");		
		
			// 处理父级链路
			if(changes.ContainsKey("P2616_2_56")) {
				// This reuses the @P2616_2_54 parameter, which still holds id from the language
				// query above. It must run before the parameters are cleared for the chain walk.
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P2616_2_63") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_54") + "=?";
				object oldParentChain = Command.ExecuteScalar();
				if(changes["P2616_2_56"] == DBNull.Value)
					changes["P2616_2_63"] = "0";
				else {
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2616_2_53", MapType("P2616_2_53"));
					string chainID = string.Empty;
					object pid = changes["P2616_2_56"];
					while(! Convert.IsDBNull(pid)) {
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P2616_2_56") + "," + MapColumn("P2616_2_54") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_53") + "=?";
						Command.Parameters["@P2616_2_53"].Value = pid;
						DataReader = Command.ExecuteReader();
						if(!DataReader.HasRows) {
							DataReader.Close();
							break;
						}
						DataReader.Read();
						pid = DataReader[0];
						object myID = DataReader[1];
						DataReader.Close();
						chainID = "." + myID + chainID;
					}
					// Builds the new ancestor chain the same way Add does.
					changes["P2616_2_63"] = "0" + chainID;
				}
				string oldChain = oldParentChain + "." + id;
				string newChain = changes["P2616_2_63"] + "." + id;
				Command.CommandText = "UPDATE " + MapTable("O2616_2") + " SET " + MapColumn("P2616_2_63") + "='" + newChain + "' + Right(" + MapColumn("P2616_2_63") + ",Len(" + MapColumn("P2616_2_63") + ") - " + oldChain.Length + ") WHERE " + MapColumn("P2616_2_63") + "='" + oldChain + "' OR " + MapColumn("P2616_2_63") + " LIKE '" + oldChain + ".%'";
				Command.ExecuteNonQuery();
			}
			
			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O2616_2") + " SET ");
			Command.Parameters.Clear();
			// The changes, including any chain or language values added above, become the SET
			// clause.
			PrepareParameters(sql, changes);
			// The ID is added after the SET parameters so it binds to the trailing WHERE
			// placeholder.
			Command.Parameters.Add("@P2616_2_54", MapType("P2616_2_54")).Value = id;
			Command.CommandText = sql + " WHERE " + MapColumn("P2616_2_54") + "=?";
			Command.ExecuteNonQuery();

		}

		/// <summary>
		/// 删除。
		/// </summary>
		public void Delete(int id) {
			// Deletes the record and every descendant, meaning every row whose chain ends with
			// ".id" or contains ".id.".
			Command.CommandText = "DELETE FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_54") + "=? OR " + MapColumn("P2616_2_63") + " LIKE '%." + id + "' OR " + MapColumn("P2616_2_63") + " LIKE '%." + id + ".%'";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2616_2_54", MapType("P2616_2_54")).Value = id;
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// 移动。
		/// </summary>
		public void Move(int from, int to) {
			// Moves `from` under the parent of `to` and gives it the ordering value of `to`. The
			// other ordering values are shifted to make room.
			if(from == to)
				return;	// 同一记录，无需移动
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2616_2_54", MapType("P2616_2_54"));
			
			// 禁止向子项移动
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_54") + "=? AND (" + MapColumn("P2616_2_63") + " LIKE '%." + from + "' OR " + MapColumn("P2616_2_63") + " LIKE '%." + from + ".%')";
			Command.Parameters["@P2616_2_54"].Value = to;
			if(Convert.ToInt32(Command.ExecuteScalar()) > 0)
				return;
			
			object parentIDT;
			object PIDChainT;
			object priorityT;
			int priority1, priority2;
			
			// 1. 取出这2项的父ID、父级链路和排列序
			Command.CommandText = "SELECT " + MapColumn("P2616_2_56") + "," + MapColumn("P2616_2_62") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_54") + "=?";
			DataReader = Command.ExecuteReader();
			DataReader.Read();
			parentIDT = DataReader[0];
			priority1 = Convert.ToInt32(DataReader[1]);
			DataReader.Close();
			// The following queries now run for `from`. priorityT receives `from`'s value from
			// column P2616_2_54.
			Command.CommandText = "SELECT " + MapColumn("P2616_2_54") + "," + MapColumn("P2616_2_62") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_54") + "=?";
			Command.Parameters["@P2616_2_54"].Value = from;
			DataReader = Command.ExecuteReader();
			DataReader.Read();
			priorityT = DataReader[0];
			priority2 = Convert.ToInt32(DataReader[1]);
			DataReader.Close();
			// This still uses the parameter set to `from`, so PIDChainT is `from`'s current chain.
			Command.CommandText = "SELECT TOP 1 " + MapColumn("P2616_2_63") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_54") + "=?";
			PIDChainT = Command.ExecuteScalar();
			
			// 2. 计算新的链路字符串
			string newPIDChainT;
			// Builds the chain of `to`'s parent, which `from` takes on.
			if(parentIDT == DBNull.Value)
				newPIDChainT = "0";
			else {
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2616_2_53", MapType("P2616_2_53"));
				string chainID = string.Empty;
				object pid = parentIDT;
				while(! Convert.IsDBNull(pid)) {
					Command.CommandText = "SELECT TOP 1 " + MapColumn("P2616_2_56") + "," + MapColumn("P2616_2_54") + " FROM " + MapTable("O2616_2") + " WHERE " + MapColumn("P2616_2_53") + "=?";
					Command.Parameters["@P2616_2_53"].Value = pid;
					DataReader = Command.ExecuteReader();
					if(!DataReader.HasRows) {
						DataReader.Close();
						break;
					}
					DataReader.Read();
					pid = DataReader[0];
					object myID = DataReader[1];
					DataReader.Close();
					chainID = "." + myID + chainID;
				}
				newPIDChainT = "0" + chainID;
			}
			
			// 3. 更新子项的链路字符串
			string oldChainID = PIDChainT + "." + priorityT;
			string newChainID = newPIDChainT + "." + priorityT;
			Command.CommandText = "UPDATE " + MapTable("O2616_2") + " SET " + MapColumn("P2616_2_63") + "='" + newChainID + "' + Right(" + MapColumn("P2616_2_63") + ",Len(" + MapColumn("P2616_2_63") + ") - " + oldChainID.Length + ") WHERE " + MapColumn("P2616_2_63") + "='" + oldChainID + "' OR " + MapColumn("P2616_2_63") + " LIKE '" + oldChainID + ".%'";
			Command.ExecuteNonQuery();
			
			// 4. 更新链路表
			Command.CommandText = "UPDATE " + MapTable("O2616_2") + " SET " + MapColumn("P2616_2_56") + "=?," + MapColumn("P2616_2_63") + "='" + newPIDChainT + "' WHERE " + MapColumn("P2616_2_54") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2616_2_56", MapType("P2616_2_56")).Value = parentIDT;
			Command.Parameters.Add("@P2616_2_54", MapType("P2616_2_54")).Value = from;
			Command.ExecuteNonQuery();
		
			// When `from` sorts after `to` (e.g. 5 and 2), the values 2..4 become 3..5 and `from`
			// takes 2. In the else branch (e.g. `from` 2 and `to` 5), 3..5 become 2..4 and `from`
			// takes 5.
			if(priority2 > priority1) {
				Command.CommandText = "UPDATE " + MapTable("O2616_2") + " SET " + MapColumn("P2616_2_62") + "=" + MapColumn("P2616_2_62") + "+1 WHERE " + MapColumn("P2616_2_62") + ">=" + priority1 + " AND " + MapColumn("P2616_2_62") + " < " + priority2;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O2616_2") + " SET " + MapColumn("P2616_2_62") + "=" + priority1 + " WHERE " + MapColumn("P2616_2_54") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2616_2_54", MapType("P2616_2_54")).Value = from;
				Command.ExecuteNonQuery();
			} else if(priority2 == priority1) {
				// Equal values shift every record at or above that value up by one, including both
				// records.
				Command.CommandText = "UPDATE " + MapTable("O2616_2") + " SET " + MapColumn("P2616_2_62") + "=" + MapColumn("P2616_2_62") + "+1 WHERE " + MapColumn("P2616_2_62") + ">=" + priority1;
				Command.ExecuteNonQuery();
			} else {
				Command.CommandText = "UPDATE " + MapTable("O2616_2") + " SET " + MapColumn("P2616_2_62") + "=" + MapColumn("P2616_2_62") + "-1 WHERE " + MapColumn("P2616_2_62") + "<=" + priority1 + " AND " + MapColumn("P2616_2_62") + " > " + priority2;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O2616_2") + " SET " + MapColumn("P2616_2_62") + "=" + priority1 + " WHERE " + MapColumn("P2616_2_54") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2616_2_54", MapType("P2616_2_54")).Value = from;
				Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// 列表。
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort) {
			// The table columns follow the same keys and order as Get. The name column holds the
			// current Lang's variant.
			DataTable table = new DataTable();
			table.Columns.Add("P2616_2_53", MapCSType("P2616_2_53"));
			table.Columns.Add("P2616_2_54", MapCSType("P2616_2_54"));
			table.Columns.Add("P2616_2_55", MapCSType("P2616_2_55"));
			table.Columns.Add("P2616_2_56", MapCSType("P2616_2_56"));
			table.Columns.Add("P2616_2_57", MapCSType("P2616_2_57"));
			table.Columns.Add("P2616_2_58", MapCSType("P2616_2_58"));
			table.Columns.Add("P2616_2_59", MapCSType("P2616_2_59"));
			table.Columns.Add("P2616_2_60", MapCSType("P2616_2_60"));
			table.Columns.Add("P2616_2_61", MapCSType("P2616_2_61"));
			table.Columns.Add("P2616_2_62", MapCSType("P2616_2_62"));
			table.Columns.Add("P2616_2_63", MapCSType("P2616_2_63"));
			Command.Parameters.Clear();
			StringBuilder sql;
			// 解析过滤器
			StringBuilder filter = new StringBuilder();
			// Limits the results to records published in the current Lang. A caller condition is
			// ANDed in parentheses, and the combined filter is handed to ParseCondition.
			if(! string.IsNullOrEmpty(condition)) {
				filter.Append(" WHERE P2616_2_64 LIKE '%|" + Lang + "|%' AND ");
				filter.Append("(" + condition + ")");
				ParseCondition(filter, "");
			} else
				filter.Append(" WHERE " + MapColumn("P2616_2_64") + " LIKE '%|" + Lang + "|%'");
			// 处理排序
			if(! string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P2616_2_62") + " ASC";
			
			sql = new StringBuilder("SELECT");
			// Paging fetches TOP page*pageSize rows and skips the earlier pages while reading.
			// Example: page 3 with size 10 fetches 30 rows, skips 20 and keeps 10. A non-positive
			// page or size leaves out TOP.
			if(page > 0 && pageSize > 0)
				sql.Append(" TOP " + (page * pageSize));
			sql.Append(" " + MapColumn("P2616_2_53"));
			sql.Append("," + MapColumn("P2616_2_54"));
			sql.Append("," + MapColumn("P2616_2_55", Lang));
			sql.Append("," + MapColumn("P2616_2_56"));
			sql.Append("," + MapColumn("P2616_2_57"));
			sql.Append("," + MapColumn("P2616_2_58"));
			sql.Append("," + MapColumn("P2616_2_59"));
			sql.Append("," + MapColumn("P2616_2_60"));
			sql.Append("," + MapColumn("P2616_2_61"));
			sql.Append("," + MapColumn("P2616_2_62"));
			sql.Append("," + MapColumn("P2616_2_63"));
			sql.Append(" FROM " + MapTable("O2616_2"));
			sql.Append(filter + sort);
			
			Command.CommandText = sql.ToString();
			int counter = 0, amount = 0;
			// begin is the number of leading rows to skip.
			int begin = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while(DataReader.Read()) {
				// A pageSize of -1 turns off skipping and the size limit, so every row read is
				// kept.
				if(pageSize != -1) {
					if(counter < begin) {
						counter ++;
						continue;
					}
					if(amount == pageSize)
						break;
				}
				DataRow row = table.NewRow();
				int fieldIndex = 0;
				row["P2616_2_53"] = DataReader[fieldIndex++];
				row["P2616_2_54"] = DataReader[fieldIndex++];
				row["P2616_2_55"] = DataReader[fieldIndex++];
				// A DBNull parent is stored as Guid.Empty, matching Get.
				row["P2616_2_56"] = DataReader[fieldIndex] == DBNull.Value ? Guid.Empty : DataReader[fieldIndex];
				fieldIndex++;
				row["P2616_2_57"] = DataReader[fieldIndex++];
				row["P2616_2_58"] = DataReader[fieldIndex++];
				row["P2616_2_59"] = DataReader[fieldIndex++];
				row["P2616_2_60"] = DataReader[fieldIndex++];
				row["P2616_2_61"] = DataReader[fieldIndex++];
				row["P2616_2_62"] = DataReader[fieldIndex++];
				row["P2616_2_63"] = DataReader[fieldIndex++];
				table.Rows.Add(row);
				amount ++;
			}
			DataReader.Close();
			return table;
		}

		/// <summary>
		/// 获得按搜索条件记录的数量。
		/// </summary>
		public int GetRecordCount(string condition) {
            // Uses the same language filter and condition handling as List, so the count matches
            // what List would return without paging.
            Command.Parameters.Clear();
			StringBuilder sql = new StringBuilder();
			// 解析过滤器
			if(! string.IsNullOrEmpty(condition)) {
				sql.Append(" WHERE P2616_2_64 LIKE '%|" + Lang + "|%' AND ");
				sql.Append("(" + condition + ")");
				ParseCondition(sql, "");
			} else
				sql.Append(" WHERE " + MapColumn("P2616_2_64") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2616_2") + sql;
            return Convert.ToInt32(Command.ExecuteScalar());
		}
		#region IDalBase 成员

		/// <summary>
		/// Passes the explicit interface property straight through to the base class's CheckRight.
		/// </summary>
		bool IDalBase.CheckRight {
			get {
				return base.CheckRight;
			}
			set {
				base.CheckRight = value;
			}
		}

		#endregion
    }
}
