/*
 * Implements ISex over OLE DB for table O1989_4, using the inherited mapping helpers and the
 * shared Command and DataReader. Records are found by a Guid key (P1989_4_30), an int key
 * (P1989_4_31) or, in Get, a string matched against P1989_4_393. P1989_4_33 holds a pipe-delimited
 * language list that Add and Modify extend with Lang, and List and GetRecordCount filter on it.
 * Modify copies P1989_4_32 and P1989_4_391 to P1989_4_394 into O1989_5, located through the row's
 * Guid.
 */
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System;
using QuanoRen.VideoModule.Dal;

namespace  QuanoRen.VideoModule.OleDb
{
	public class Sex : OleDbBase,ISex
	{
		#region ISex 成员
		/// <summary>
		/// Returns 0 when no row carries this Guid, because ExecuteScalar then yields null.
		/// </summary>
		public int GetInnerIDFromGuid(System.Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_4_30",MapType("P1989_4_30")).Value = guid;
			Command.CommandText="SELECT "+MapColumn("P1989_4_31")+" FROM "+MapTable("O1989_4")+" WHERE "+MapColumn("P1989_4_30")+"=?";
			object ret = Command.ExecuteScalar();
			if(ret==null)
			{
				return 0;
			}
			return (int)ret;
		}

		/// <summary>
		/// Returns Guid.Empty when no row carries this int key.
		/// </summary>
		public System.Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_4_31",MapType("P1989_4_31")).Value = id;
			Command.CommandText="SELECT "+MapColumn("P1989_4_30")+" FROM "+MapTable("O1989_4")+" WHERE "+MapColumn("P1989_4_31")+"=?";
			object ret = Command.ExecuteScalar();
			if(ret==null)
			{
				return System.Guid.Empty;
			}
			return (System.Guid)ret;
		}

		/// <summary>
		/// Tries a string id against P1989_4_393 first, then falls back to the Guid or int key. It
		/// returns null when nothing matches.
		/// </summary>
		public System.Collections.Generic.Dictionary<string,object> Get(object id)
		{
			System.Collections.Generic.Dictionary<string,object> ret = new Dictionary<string, object>();
			StringBuilder sql = new StringBuilder("SELECT TOP 1");

			sql.Append(" "+MapColumn("P1989_4_30"));
			sql.Append(","+MapColumn("P1989_4_31"));
			sql.Append(","+MapColumn("P1989_4_32",Lang));
			sql.Append(","+MapColumn("P1989_4_391"));
			sql.Append(","+MapColumn("P1989_4_392"));
			sql.Append(","+MapColumn("P1989_4_393"));
			sql.Append(","+MapColumn("P1989_4_394"));
			sql.Append(" FROM "+MapTable("O1989_4"));
			bool found = false;
			if(id is string)
			{
				// Only CommandText receives this WHERE clause; sql stays bare for the fallback
				// query.
				Command.CommandText = sql+" WHERE "+MapColumn("P1989_4_393")+"=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_4_393",MapType("P1989_4_393")).Value = id;
				DataReader = Command.ExecuteReader();
				found = DataReader.HasRows;
				if(!found)
				{
					DataReader.Close();
					// A Guid-shaped string is switched to the Guid branch. In .NET, \d in the next
					// pattern also accepts non-ASCII Unicode digits, and such a string stays a
					// string and is bound to the int key.
					if(Regex.IsMatch(id.ToString(),@"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
						id=new Guid(id.ToString());
					else if(!Regex.IsMatch(id.ToString(),@"^\d+$"))
						return null;
				}
			}
				
			if(!found)
			{
				// The Guid branch is also taken by strings converted just above.
				if(id is System.Guid) //GUID
				{
					sql.Append(" WHERE "+MapColumn("P1989_4_30")+"=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1989_4_30",MapType("P1989_4_30")).Value = id;
				}
				else //int
				{
					sql.Append(" WHERE "+MapColumn("P1989_4_31")+"=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1989_4_31",MapType("P1989_4_31")).Value = id;
				}
				Command.CommandText = sql.ToString();
				// HasRows is checked before Read so that a miss closes the reader and returns null
				// instead of reading an empty result.
				DataReader = Command.ExecuteReader();
				if(!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
			}
			// The ordinals follow the SELECT list: 0 is the Guid, 1 the int key, and 2 the
			// Lang-mapped column.
			DataReader.Read();
			int i=0;
			ret["P1989_4_30"] = DataReader[i++];
			ret["P1989_4_31"] = DataReader[i++];
			ret["P1989_4_32"] = DataReader[i++];
			ret["P1989_4_391"] = DataReader[i++];
			ret["P1989_4_392"] = DataReader[i++];
			// When P1989_4_393 is null, the int key at ordinal 1 is used instead.
			ret["P1989_4_393"] = DataReader[i]==DBNull.Value ? DataReader[1] : DataReader[i]; 
			i++;
			ret["P1989_4_394"] = DataReader[i++];
			DataReader.Close();
			return ret;
		}

		/// <summary>
		/// Stores "|Lang|" in P1989_4_33 before the INSERT is built, so the new row is visible to
		/// List and GetRecordCount for this language.
		/// </summary>
		public void Add(System.Collections.Generic.Dictionary<string,object> item)
		{
			Command.Parameters.Clear();
			item.Add("P1989_4_33","|"+Lang+"|");
			StringBuilder sql1 = new StringBuilder();
			StringBuilder sql2 = new StringBuilder();
			PrepareParameters(sql1,sql2,item);
			Command.CommandText="INSERT INTO "+MapTable("O1989_4")+"("+sql1+") VALUES("+sql2+")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// First updates O1989_5 with any mirrored fields, then updates O1989_4 with all of
		/// changes, adding Lang to the language list when it is missing.
		/// </summary>
		public void Modify(int id,System.Collections.Generic.Dictionary<string,object> changes)
		{
			Command.Parameters.Clear();
			string sql2 = null;
			// The key for the Lang-mapped field carries Lang as a suffix, so a plain "P1989_4_32"
			// entry does not trigger this branch.
			if(changes.ContainsKey("P1989_4_32"+Lang))
			{
				Command.Parameters.Add("@P1989_5_66",MapType("P1989_5_66")).Value = changes["P1989_4_32"+Lang];
				sql2=MapColumn("P1989_5_66",Lang)+"=?";
			}
			if(changes.ContainsKey("P1989_4_391"))
			{
				// Each mirrored field adds its parameter and its "=?" together, keeping the
				// positional OLE DB binding in step.
				Command.Parameters.Add("@P1989_5_326",MapType("P1989_5_326")).Value = changes["P1989_4_391"];
				if(sql2!=null)
					sql2+=",";
				sql2+=MapColumn("P1989_5_326")+"=?";
			}
			if(changes.ContainsKey("P1989_4_392"))
			{
				Command.Parameters.Add("@P1989_5_327",MapType("P1989_5_327")).Value = changes["P1989_4_392"];
				if(sql2!=null)
					sql2+=",";
				sql2+=MapColumn("P1989_5_327")+"=?";
			}
			if(changes.ContainsKey("P1989_4_393"))
			{
				Command.Parameters.Add("@P1989_5_328",MapType("P1989_5_328")).Value = changes["P1989_4_393"];
				if(sql2!=null)
					sql2+=",";
				sql2+=MapColumn("P1989_5_328")+"=?";
			}
			if(changes.ContainsKey("P1989_4_394"))
			{
				Command.Parameters.Add("@P1989_5_329",MapType("P1989_5_329")).Value = changes["P1989_4_394"];
				if(sql2!=null)
					sql2+=",";
				sql2+=MapColumn("P1989_5_329")+"=?";
			}
			if(sql2!=null)
			{
				Command.CommandText="SELECT TOP 1 "+MapColumn("P1989_4_30")+" FROM "+MapTable("O1989_4")+" WHERE "+MapColumn("P1989_4_31")+"="+id;
				// The row's Guid becomes the last parameter, matching the WHERE ? of the O1989_5
				// update.
				Command.Parameters.Add("@P1989_5_38",MapType("P1989_5_38")).Value = Command.ExecuteScalar();
				Command.CommandText="UPDATE "+MapTable("O1989_5")+" SET "+sql2+" WHERE "+MapColumn("P1989_5_38")+"=?";
				Command.ExecuteNonQuery();
			}

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_4_31",MapType("P1989_4_31")).Value = id;
			Command.CommandText = "SELECT "+MapColumn("P1989_4_33")+ " FROM "+MapTable("O1989_4")+" WHERE "+MapColumn("P1989_4_31")+"=?";
			string chlist = Convert.ToString(Command.ExecuteScalar());
			// Example: "|de|" with Lang "en" is stored as "|de|en|". The surrounding pipes keep
			// one code from matching inside another.
			if(!chlist.Contains("|"+Lang+"|"))
			{
				changes.Add("P1989_4_33",chlist+Lang+"|");
			}
			StringBuilder sql1 = new StringBuilder("UPDATE "+MapTable("O1989_4")+" SET ");
			Command.Parameters.Clear();
			// The SET clause comes from changes, including the language list added above, and the
			// id is bound after it for the WHERE clause.
			PrepareParameters(sql1,changes);
			Command.Parameters.Add("@P1989_4_31",MapType("P1989_4_31")).Value = id;
				Command.CommandText=sql1+" WHERE "+MapColumn("P1989_4_31")+"=?";
			Command.ExecuteNonQuery();
		}

		public void Delete(int id)
		{
			Command.CommandText = "DELETE FROM "+MapTable("O1989_4")+" WHERE "+MapColumn("P1989_4_31")+"=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_4_31",MapType("P1989_4_31")).Value = id;

			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Fills a DataTable with one page of rows whose language list holds Lang. Sorting defaults
		/// to descending int key.
		/// </summary>
		public System.Data.DataTable List(int page, int pageSize,string condition,string sort)
		{
			DataTable ret = new DataTable();
			ret.Columns.Add("P1989_4_30", MapCSType("P1989_4_30"));
			ret.Columns.Add("P1989_4_31", MapCSType("P1989_4_31"));
			ret.Columns.Add("P1989_4_32", MapCSType("P1989_4_32"));
			ret.Columns.Add("P1989_4_391", MapCSType("P1989_4_391"));
			ret.Columns.Add("P1989_4_392", MapCSType("P1989_4_392"));
			ret.Columns.Add("P1989_4_393", MapCSType("P1989_4_393"));
			ret.Columns.Add("P1989_4_394", MapCSType("P1989_4_394"));

			Command.Parameters.Clear();
			StringBuilder condExp = new StringBuilder();
			if(!string.IsNullOrEmpty(condition)) 
			{
				// Restricts rows to the current language and adds the caller's condition in
				// parentheses; ParseCondition then receives the builder.
				condExp.Append(" WHERE P1989_4_33 LIKE '%|"+Lang+"|%' AND ");
				condExp.Append("("+condition+")");
				ParseCondition(condExp,"");
			}
			else
			{
				condExp.Append(" WHERE "+MapColumn("P1989_4_33")+" LIKE '%|"+Lang+"|%'");
			}
			if(!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY "+ParseSort(sort,"");
			}
			else
			{
				sort = " ORDER BY "+MapColumn("P1989_4_31")+" DESC";
			}

			StringBuilder sql = new StringBuilder("SELECT");
			// Example: page 2 with pageSize 25 sends TOP 50. The loop then skips the first 25 rows
			// and keeps the next 25.
			if(page>0 && pageSize > 0)
				sql.Append(" TOP "+page*pageSize);

			sql.Append(" "+MapColumn("P1989_4_30"));
			sql.Append(","+MapColumn("P1989_4_31"));
			sql.Append(","+MapColumn("P1989_4_32",Lang));
			sql.Append(","+MapColumn("P1989_4_391"));
			sql.Append(","+MapColumn("P1989_4_392"));
			sql.Append(","+MapColumn("P1989_4_393"));
			sql.Append(","+MapColumn("P1989_4_394"));
			sql.Append(" FROM "+MapTable("O1989_4"));
			Command.CommandText = sql.ToString()+condExp+sort;
			int counter = 0;
			int counter2 = 0;
			int startRecord = (page-1)*pageSize;
			DataReader = Command.ExecuteReader();
			while(DataReader.Read())
			{
				// With pageSize -1 nothing is skipped and nothing stops the loop, so every
				// matching row is copied.
				if(pageSize!=-1)
				{
					if(counter < startRecord) 
					{
						counter++;
						continue;
					}
					if(counter2 == pageSize)
					{
						break;
					}
				}
				DataRow row = ret.NewRow();
				int i=0;
				row["P1989_4_30"] = DataReader[i++];
				row["P1989_4_31"] = DataReader[i++];
				row["P1989_4_32"] = DataReader[i++];
				row["P1989_4_391"] = DataReader[i++];
				row["P1989_4_392"] = DataReader[i++];
				// A null P1989_4_393 is shown as the int key from ordinal 1.
				row["P1989_4_393"] = DataReader[i]==DBNull.Value ? DataReader[1] : DataReader[i]; 
				i++;
				row["P1989_4_394"] = DataReader[i++];

				ret.Rows.Add(row);
				counter2++;
			}
			DataReader.Close();

			return ret;
		}

		/// <summary>
		/// Counts rows under the same filter as List, giving callers the total needed to work out
		/// the number of pages.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder condExp = new StringBuilder();
			if(!string.IsNullOrEmpty(condition)) 
			{
				condExp.Append(" WHERE P1989_4_33 LIKE '%|"+Lang+"|%' AND ");
				condExp.Append("("+condition+")");
				ParseCondition(condExp,"");
			}
			else
			{
				condExp.Append(" WHERE "+MapColumn("P1989_4_33")+" LIKE '%|"+Lang+"|%'");
			}
			Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O1989_4")+condExp;
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		#endregion
		/// <summary>
		/// Passes CheckRight through to the base implementation for callers that use the IDalBase
		/// interface.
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
