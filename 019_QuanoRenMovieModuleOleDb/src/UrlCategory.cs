/*
 * Stores and reads category rows of one table through OLE DB and keeps them as a tree. Each row
 * has a Guid key, an integer inner id, a parent Guid, a global order number, a language list and a
 * path string of ancestor inner ids. Every method reuses the inherited Command and DataReader,
 * clearing parameters as it goes and closing each reader before the next statement runs. Add,
 * Modify and Move build a path by walking parent Guids up to the root, and Modify and Move then
 * rewrite the paths of whole subtrees by prefix replacement. List and GetRecordCount apply the
 * same language filter, so a count matches the rows that can be paged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuanoRen.Base;
using QuanoRen.MovieModule.Dal;
using System.Data;
using System.Data.OleDb;
namespace QuanoRen.MovieModule.OleDb
{
	/// <summary> UrlCategory 的 OLE DB Provider 类
	/// </summary>
	public class UrlCategory : OleDbBase, IUrlCategory, IDalBase
	{
		#region IUrlCategory 成员
		/// <summary>获取内部编号
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			// OLE DB binds "?" placeholders by position, not by name, so the parameter name only
			// matters for later lookups in the Parameters collection.
			Command.Parameters.Add("@P1998_13_172", MapType("P1998_13_172")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1998_13_173") + " FROM " + MapTable("O1998_13") + " WHERE " + MapColumn("P1998_13_172") + "=?";
			object result = Command.ExecuteScalar();
			// ExecuteScalar gives null when no row matches, so an unknown Guid returns 0 instead
			// of failing the cast.
			if (result == null)
				return 0;
			return (int)result;
		}
		/// <summary>获取全局唯一编号
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1998_13_173", MapType("P1998_13_173")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1998_13_172") + " FROM " + MapTable("O1998_13") + " WHERE " + MapColumn("P1998_13_173") + "=?";
			object result = Command.ExecuteScalar();
			// As above, an inner id with no row returns Guid.Empty.
			if (result == null)
				return Guid.Empty;
			return (Guid)result;
		}
		/// <summary>获取某条记录的信息
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			StringBuilder cmdText = new StringBuilder("SELECT TOP 1");
			cmdText.Append(" " + MapColumn("P1998_13_172"));
			cmdText.Append("," + MapColumn("P1998_13_173"));
			cmdText.Append("," + MapColumn("P1998_13_174"));
			cmdText.Append("," + MapColumn("P1998_13_175", Lang));
			cmdText.Append("," + MapColumn("P1998_13_179"));
			cmdText.Append(" FROM " + MapTable("O1998_13"));
			// A Guid argument selects the row by its Guid key, and any other value is matched
			// against the inner id, so Get accepts either identifier.
			if (id is Guid)
			{
				cmdText.Append(" WHERE " + MapColumn("P1998_13_172") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1998_13_172", MapType("P1998_13_172")).Value = id;
			}
			else
			{
				cmdText.Append(" WHERE " + MapColumn("P1998_13_173") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1998_13_173", MapType("P1998_13_173")).Value = id;
			}
			Command.CommandText = cmdText.ToString();
			DataReader = Command.ExecuteReader();
			
			// No matching row returns null rather than an empty dictionary. The reader is closed
			// first so the shared Command can run later statements.
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();
			// Values are read by position, so these lines must follow the column order of the
			// SELECT above. A null parent is stored as Guid.Empty.
			int index = 0;
			item["P1998_13_172"] = DataReader[index++];
			item["P1998_13_173"] = DataReader[index++];
			item["P1998_13_174"] = (DataReader[index]==DBNull.Value) ? Guid.Empty : DataReader[index];index++;
			item["P1998_13_175"] = DataReader[index++];
			item["P1998_13_179"] = DataReader[index++];
			DataReader.Close();
			return item;
		}
		/// <summary>添加新记录
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			// The new row goes to the end of the global order: MAX+1, or 1 when the table is empty
			// and MAX yields DBNull.
			Command.CommandText = "SELECT MAX(" + MapColumn("P1998_13_176") +") + 1 FROM " + MapTable("O1998_13");

		   object result = Command.ExecuteScalar();
		   if (result==DBNull.Value)
			{
				item.Add("P1998_13_176", 1);
			}else
			{
				item.Add("P1998_13_176", result);
			}
			// The language list starts with only the current Lang between bars, e.g. "|en|",
			// matching the '%|Lang|%' filter in List. Dictionary.Add throws if the caller already
			// supplied this key or the order key.
			item.Add("P1998_13_178", "|" + Lang + "|");
			// A missing or DBNull parent makes a root row with path "0". Otherwise the path is
			// built from the ancestors.
			if (item.ContainsKey("P1998_13_174"))
			{
				if (item["P1998_13_174"] == DBNull.Value)
				{
					item["P1998_13_177"] = "0";
				}else
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1998_13_172", MapType("P1998_13_172"));
					string numberPath = "";
						object parentId = item["P1998_13_174"];
						// Walks up from the given parent and prepends each ancestor's inner id.
						// Example: parent 3, whose parent 1 is a root, gives ".3", then ".1.3", so
						// the path is "0.1.3". The new row's own id is not included. A parent Guid
						// with no row ends the walk early with the path built so far.
						while (!Convert.IsDBNull(parentId))
						{
							Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_13_174") + "," + MapColumn("P1998_13_173") + " FROM " + MapTable("O1998_13") + " WHERE " + MapColumn("P1998_13_172") + "=?";
							Command.Parameters["@P1998_13_172"].Value = parentId;
							DataReader = Command.ExecuteReader();
							
							if (!DataReader.HasRows)
							{
								DataReader.Close();
								break;
							}
							DataReader.Read();
							parentId = DataReader[0];
							object parentInnerId = DataReader[1];
							DataReader.Close();
							numberPath = "." + parentInnerId + numberPath;
						}
						item["P1998_13_177"] = "0" + numberPath;
				}
			}else
			{
				item["P1998_13_174"] = DBNull.Value;
				item["P1998_13_177"] = "0";
			}

		  StringBuilder sourceStr = new StringBuilder();
		  StringBuilder valueStr = new StringBuilder();
		  Command.Parameters.Clear();
				  PrepareParameters(sourceStr, valueStr, item);
				  // PrepareParameters fills the column list and placeholders from item, which now
				  // also holds the computed order, language, parent and path entries.
				  Command.CommandText = "INSERT INTO " + MapTable("O1998_13") + "(" + sourceStr + ") VALUES(" + valueStr + ")";
				 Command.ExecuteNonQuery();
		}
		/// <summary>修改某条记录的信息
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
		   //判断是否把父分类修改为自己下属分类
			if (changes.ContainsKey("P1998_13_174") && !Convert.IsDBNull(changes["P1998_13_174"]))
			{
				// Looks for the requested parent among this row and its subtree, meaning a path
				// ending in ".id" or containing ".id.". If it is found, the parent change is
				// dropped without error, so no cycle is formed. The caller's changes dictionary is
				// modified.
				Command.Parameters.Clear();
				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_13") + " WHERE " + MapColumn("P1998_13_172") + "=? AND (" + MapColumn("P1998_13_173") + "=" + id + " OR " + MapColumn("P1998_13_177") + " LIKE '%." + id + "' OR " + MapColumn("P1998_13_177") + " LIKE '%." + id + ".%')";
				Command.Parameters.Add("@P1998_13_172", MapType("P1998_13_172")).Value = changes["P1998_13_174"];
				if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
				{
					changes.Remove("P1998_13_174");
				}
			}
			//更新语言版本存在标志
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1998_13_173", MapType("P1998_13_173")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1998_13_178") + " FROM " + MapTable("O1998_13") + " WHERE " + MapColumn("P1998_13_173") + "=?";
			// Convert.ToString turns a missing value into an empty string. When Lang is absent it
			// is appended, e.g. "|en|" becomes "|en|zh|".
			string versions = Convert.ToString(Command.ExecuteScalar());
			if (!versions.Contains("|" + Lang + "|"))
			{
				changes.Add("P1998_13_178", versions + Lang + "|");
			}
			//编码转换
			if (changes.ContainsKey("P1998_13_174"))
			{
				// The inner-id parameter set for the language query is still on the Command, so
				// this reads the row's current path before anything is updated.
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_13_177") + " FROM " + MapTable("O1998_13") + " WHERE " + MapColumn("P1998_13_173") + "=?";
				object oldNumberPath = Command.ExecuteScalar();
				if (changes["P1998_13_174"]==DBNull.Value)
				{
					changes["P1998_13_177"] = "0";
				}
				else
				{
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1998_13_172", MapType("P1998_13_172"));
					string numberPath = "";
					object parentId = changes["P1998_13_174"];
					while (!Convert.IsDBNull(parentId))
					{
						Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_13_174") + "," + MapColumn("P1998_13_173") + " FROM " + MapTable("O1998_13") + " WHERE " + MapColumn("P1998_13_172") + "=?";
						Command.Parameters["@P1998_13_172"].Value = parentId;
						DataReader = Command.ExecuteReader();

						if (!DataReader.HasRows)
						{
							DataReader.Close();
							break;
						}
						DataReader.Read();
						parentId = DataReader[0];
						object parentInnerId = DataReader[1];
						DataReader.Close();
						numberPath = "." + parentInnerId + numberPath;
					}
					changes["P1998_13_177"] = "0" + numberPath;
				}
				//转换全部下属分类编号
				string oldPath = oldNumberPath + "." + id;
				string newPath = changes["P1998_13_177"] + "." + id;
				Command.CommandText = "UPDATE " + MapTable("O1998_13") + " SET " + MapColumn("P1998_13_177") + "='" + newPath + "' + Right(" + MapColumn("P1998_13_177") + ",Len(" + MapColumn("P1998_13_177") + ") - " + oldPath.Length + ") WHERE " + MapColumn("P1998_13_177") + "='" + oldPath + "' OR " + MapColumn("P1998_13_177") + " LIKE '" + oldPath + ".%'";
				Command.ExecuteNonQuery();
			}
			// Subtree paths are rewritten before this row, whose new parent and path arrive
			// through changes in this final UPDATE.
			StringBuilder cmdText = new StringBuilder("UPDATE " + MapTable("O1998_13") + " SET ");
			Command.Parameters.Clear();
			PrepareParameters(cmdText, changes);
			// Added after PrepareParameters so that it is the last parameter, matching the WHERE
			// placeholder at the end of the text under positional binding.
			Command.Parameters.Add("@P1998_13_173", MapType("P1998_13_173")).Value = id;
			Command.CommandText = cmdText + " WHERE " + MapColumn("P1998_13_173") + "=?";
			Command.ExecuteNonQuery();
		}
		/// <summary>删除某条记录
		/// </summary>
		public void Delete(int id)
		{
			// Deletes the row and every row whose path names its id as a segment, which is its
			// whole subtree, in one statement.
			Command.CommandText = "DELETE FROM " + MapTable("O1998_13") + " WHERE " + MapColumn("P1998_13_173") + "=? OR " + MapColumn("P1998_13_177") + " LIKE '%." + id + "' OR " + MapColumn("P1998_13_177") + " LIKE '%." + id + ".%'";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1998_13_173", MapType("P1998_13_173")).Value = id;
			Command.ExecuteNonQuery();
		}
		/// <summary>移动分类的排序位置（慎用）
		/// </summary>
		public void Move(int from, int to)
		{
			if (from == to)
			{
				return;
			}
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1998_13_173", MapType("P1998_13_173"));
			// Refuses the move when `to` lies in the subtree of `from`, because `from` would then
			// take a parent from inside its own subtree.
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_13") + " WHERE " + MapColumn("P1998_13_173") + "=? AND (" + MapColumn("P1998_13_177") + " LIKE '%." + from + "' OR " + MapColumn("P1998_13_177") + " LIKE '%." + from + ".%')";
			Command.Parameters["@P1998_13_173"].Value = to;
			if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
			{
				return;
			}
			// Reads the target's parent and order number, since the inner-id parameter currently
			// holds `to`.
			Command.CommandText = "SELECT " + MapColumn("P1998_13_174") + "," + MapColumn("P1998_13_176") + " FROM " + MapTable("O1998_13") + " WHERE " + MapColumn("P1998_13_173") + "=?";
			DataReader = Command.ExecuteReader();

			DataReader.Read();
			object toParentId = DataReader[0];
			int toOrderNumber = Convert.ToInt32(DataReader[1]);
			DataReader.Close();
			Command.CommandText = "SELECT " + MapColumn("P1998_13_173") + "," + MapColumn("P1998_13_176") + " FROM " + MapTable("O1998_13") + " WHERE " + MapColumn("P1998_13_173") + "=?";
			Command.Parameters["@P1998_13_173"].Value = from;
			DataReader = Command.ExecuteReader();

			DataReader.Read();
			object fromInnerId = DataReader[0];
			int fromOrderNumber = Convert.ToInt32(DataReader[1]);
			DataReader.Close();
			//取得新父编号
			Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_13_177") + " FROM " + MapTable("O1998_13") + " WHERE " + MapColumn("P1998_13_173") + "=?";
			object parentNumber = Command.ExecuteScalar();
			string toParentNumber;
			// The path is rebuilt from the parent of `to` upward, which equals the path of `to`
			// itself, so `from` becomes a sibling of `to`.
			if (toParentId == DBNull.Value)
			{
				toParentNumber = "0";
			}
			else
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1998_13_172", MapType("P1998_13_172"));
				string numberPath = "";
				object parentId = toParentId;
				while (!Convert.IsDBNull(parentId))
				{
					Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_13_174") + "," + MapColumn("P1998_13_173") + " FROM " + MapTable("O1998_13") + " WHERE " + MapColumn("P1998_13_172") + "=?";
					Command.Parameters["@P1998_13_172"].Value = parentId;
					DataReader = Command.ExecuteReader();

					if (!DataReader.HasRows)
					{
						DataReader.Close();
						break;
					}
					DataReader.Read();
					parentId = DataReader[0];
					object parentInnerId = DataReader[1];
					DataReader.Close();
					numberPath = "." + parentInnerId + numberPath;
				}
				toParentNumber = "0" + numberPath;
			}
			//转换编号
			string oldPath = parentNumber + "." + fromInnerId;
			string newPath = toParentNumber + "." + fromInnerId;
			Command.CommandText = "UPDATE " + MapTable("O1998_13") + " SET " + MapColumn("P1998_13_177") + "='" + newPath + "' + Right(" + MapColumn("P1998_13_177") + ",Len(" + MapColumn("P1998_13_177") + ") - " + oldPath.Length + ") WHERE " + MapColumn("P1998_13_177") + "='" + oldPath + "' OR " + MapColumn("P1998_13_177") + " LIKE '" + oldPath + ".%'";
			Command.ExecuteNonQuery();
			// Only after its subtree is rewritten does the moved row take the parent and path of
			// `to`.
			Command.CommandText = "UPDATE " + MapTable("O1998_13") + " SET " + MapColumn("P1998_13_174") + "=?," + MapColumn("P1998_13_177") + "='" + toParentNumber + "' WHERE " + MapColumn("P1998_13_173") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1998_13_174", MapType("P1998_13_174")).Value = toParentId;
			Command.Parameters.Add("@P1998_13_173", MapType("P1998_13_173")).Value = from;
			Command.ExecuteNonQuery();
			//修改排序顺序
			if (fromOrderNumber > toOrderNumber)
			{
				Command.CommandText = "UPDATE " + MapTable("O1998_13") + " SET " + MapColumn("P1998_13_176") + "=" + MapColumn("P1998_13_176") + "+1 WHERE " + MapColumn("P1998_13_176") + ">=" + toOrderNumber + " AND " + MapColumn("P1998_13_176") + " < " + fromOrderNumber;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1998_13") + " SET " + MapColumn("P1998_13_176") + "=" + toOrderNumber + " WHERE " + MapColumn("P1998_13_173") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1998_13_173", MapType("P1998_13_173")).Value = from;
				Command.ExecuteNonQuery();
			}
			else if (fromOrderNumber == toOrderNumber)
			{
				// When the numbers are equal, every row at that number or above moves up by one,
				// so both rows still share a number afterwards.
				Command.CommandText = "UPDATE " + MapTable("O1998_13") + " SET " + MapColumn("P1998_13_176") + "=" + MapColumn("P1998_13_176") + "+1 WHERE " + MapColumn("P1998_13_176") + ">=" + toOrderNumber;
				Command.ExecuteNonQuery();
			}
			else
			{
				// Example: from=2, to=5 shifts rows 3..5 to 2..4, and from takes 5, so it lands
				// after `to`.
				Command.CommandText = "UPDATE " + MapTable("O1998_13") + " SET " + MapColumn("P1998_13_176") + "=" + MapColumn("P1998_13_176") + "-1 WHERE " + MapColumn("P1998_13_176") + "<=" + toOrderNumber + " AND " + MapColumn("P1998_13_176") + " > " + fromOrderNumber;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1998_13") + " SET " + MapColumn("P1998_13_176") + "=" + toOrderNumber + " WHERE " + MapColumn("P1998_13_173") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1998_13_173", MapType("P1998_13_173")).Value = from;
				Command.ExecuteNonQuery();
			}
		}
		/// <summary>获取符合指定条件的记录列表
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			//构造返回值
			DataTable dataTable = new DataTable();
			// Result columns use the unmapped names, as Get does.
			dataTable.Columns.Add("P1998_13_172", MapCSType("P1998_13_172"));
			dataTable.Columns.Add("P1998_13_173", MapCSType("P1998_13_173"));
			dataTable.Columns.Add("P1998_13_174", MapCSType("P1998_13_174"));
			dataTable.Columns.Add("P1998_13_175", MapCSType("P1998_13_175"));
			Command.Parameters.Clear();
			
			StringBuilder condiCmdText = new StringBuilder();
			//只选择当前语言版本的
			if (!string.IsNullOrEmpty(condition))
			{
				// Only rows whose language list contains |Lang| are returned. A caller condition
				// is ANDed in parentheses, and the whole clause then goes through ParseCondition.
				condiCmdText.Append(" WHERE P1998_13_178 LIKE '%|" + Lang + "|%' AND ");
				condiCmdText.Append("(" + condition + ")");
				ParseCondition(condiCmdText, "");
			}
			else
			{
				condiCmdText.Append(" WHERE " + MapColumn("P1998_13_178") + " LIKE '%|" + Lang + "|%'");
			}
			//排序方式
			if (!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + ParseSort(sort, "");
			}
			else
			{
				// Without a sort argument, rows come in ascending order number.
				sort = " ORDER BY " + MapColumn("P1998_13_176") + " ASC";
			}
			StringBuilder cmdText = new StringBuilder("SELECT");
			// TOP page*pageSize fetches every row up to the end of the requested page, and earlier
			// pages are skipped while reading. Example: page 3, size 10 gives TOP 30, skips 20 and
			// keeps 10. When page or pageSize is not positive, no TOP is applied.
			if (page > 0 && pageSize > 0)
			{
				cmdText.Append(" TOP " + page*pageSize);
			}
			cmdText.Append(" " + MapColumn("P1998_13_172"));
			cmdText.Append("," + MapColumn("P1998_13_173"));
			cmdText.Append("," + MapColumn("P1998_13_174"));
			cmdText.Append("," + MapColumn("P1998_13_175", Lang));
			cmdText.Append(" FROM " + MapTable("O1998_13"));
			cmdText.Append(condiCmdText + sort);
			Command.CommandText = cmdText.ToString();

			int pos = 0;
			int pageCounter = 0;
			int startIndex = (page-1) * pageSize;
			//支持分页
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 keeps every row with no skipping. A pageSize of 0 breaks on the
				// first row read, giving an empty table.
				if (pageSize != -1)
				{
					if (pos < startIndex)
					{
						pos++;
						continue;
					} if (pageCounter == pageSize)
				{
					break;
				}
				}
				DataRow row = dataTable.NewRow();
			    row["P1998_13_172"] = DataReader[0];
				row["P1998_13_173"] = DataReader[1];
                // A null parent becomes Guid.Empty, as in Get.
                row["P1998_13_174"] = (DataReader[2] == DBNull.Value) ? Guid.Empty : DataReader[2];
				row["P1998_13_175"] = DataReader[3];
				dataTable.Rows.Add(row);
				pageCounter++;
			}
			DataReader.Close();
			return dataTable;
		}
		/// <summary>取得指定条件的记录总数
		/// </summary>
		public int GetRecordCount(string condition)
		{
			// Builds the same filter as List, so the count matches the rows List can page through.
			Command.Parameters.Clear();
			StringBuilder condiCmdText = new StringBuilder();
			//只选择当前语言版本的
			if (!string.IsNullOrEmpty(condition))
			{
				condiCmdText.Append(" WHERE P1998_13_178 LIKE '%|" + Lang + "|%' AND ");
				condiCmdText.Append("(" + condition + ")");
				ParseCondition(condiCmdText, "");
			}
			else
			{
				condiCmdText.Append(" WHERE " + MapColumn("P1998_13_178") + " LIKE '%|" + Lang + "|%'");
			}
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_13") + condiCmdText;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		#endregion

		/// <summary>
		/// Explicit interface property that forwards reads and writes to the inherited CheckRight
		/// member.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get { return CheckRight; }
			set { CheckRight = value; }
		}
	}
}
