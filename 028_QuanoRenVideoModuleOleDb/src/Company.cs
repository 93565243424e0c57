/*
 * Implements ICompany over OLE DB for table O1989_16. It resolves table names, column names and
 * parameter types through the inherited MapTable, MapColumn and MapType. Every method reuses the
 * inherited Command and DataReader and clears parameters before binding its own, so calls on one
 * instance have to run one at a time. Rows are reached by a Guid key (P1989_16_242), by an int key
 * (P1989_16_243) or, in Get, by a string matched against P1989_16_381. Add and Modify keep a
 * pipe-delimited language list in P1989_16_250, and List and GetRecordCount only see rows whose
 * list holds the current Lang. Modify also copies some fields into O1989_6, joined through the
 * Guid key.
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
	public class Company : OleDbBase,ICompany
	{
		#region ICompany 成员
		/// <summary>
		/// Returns the int key for a Guid. ExecuteScalar yields null when no row matches, and that
		/// case becomes 0, so a caller cannot tell a missing row from a stored 0.
		/// </summary>
		public int GetInnerIDFromGuid(System.Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_16_242",MapType("P1989_16_242")).Value = guid;
			Command.CommandText="SELECT "+MapColumn("P1989_16_243")+" FROM "+MapTable("O1989_16")+" WHERE "+MapColumn("P1989_16_242")+"=?";
			object ret = Command.ExecuteScalar();
			if(ret==null)
			{
				return 0;
			}
			return (int)ret;
		}

		/// <summary>
		/// Reverse lookup. The id is bound as given, using the type MapType reports for the int key
		/// column, and a missing row gives Guid.Empty.
		/// </summary>
		public System.Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_16_243",MapType("P1989_16_243")).Value = id;
			Command.CommandText="SELECT "+MapColumn("P1989_16_242")+" FROM "+MapTable("O1989_16")+" WHERE "+MapColumn("P1989_16_243")+"=?";
			object ret = Command.ExecuteScalar();
			if(ret==null)
			{
				return System.Guid.Empty;
			}
			return (System.Guid)ret;
		}

		/// <summary>
		/// Returns one row as a dictionary keyed by logical column names, or null when nothing
		/// matches. For example, the string "42" that matches nothing in P1989_16_381 is retried
		/// against the int key, while "abc" returns null.
		/// </summary>
		public System.Collections.Generic.Dictionary<string,object> Get(object id)
		{
			System.Collections.Generic.Dictionary<string,object> ret = new Dictionary<string, object>();
			StringBuilder sql = new StringBuilder("SELECT TOP 1");

			sql.Append(" "+MapColumn("P1989_16_242"));
			sql.Append(","+MapColumn("P1989_16_243"));
			sql.Append(","+MapColumn("P1989_16_244",Lang));
			sql.Append(","+MapColumn("P1989_16_245",Lang));
			sql.Append(","+MapColumn("P1989_16_246",Lang));
			sql.Append(","+MapColumn("P1989_16_247"));
			sql.Append(","+MapColumn("P1989_16_248"));
			sql.Append(","+MapColumn("P1989_16_249"));
			sql.Append(","+MapColumn("P1989_16_379"));
			sql.Append(","+MapColumn("P1989_16_380"));
			sql.Append(","+MapColumn("P1989_16_381"));
			sql.Append(","+MapColumn("P1989_16_382"));
			sql.Append(" FROM "+MapTable("O1989_16"));
			bool found = false;
			if(id is string)
			{
				// Joining with + leaves sql itself unchanged, so the fallback query below can
				// still append its own WHERE clause to the bare SELECT.
				Command.CommandText = sql+" WHERE "+MapColumn("P1989_16_381")+"=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_16_381",MapType("P1989_16_381")).Value = id;
				DataReader = Command.ExecuteReader();
				// When a row exists the reader is left open, the fallback block is skipped, and
				// that row is read further down.
				found = DataReader.HasRows;
				if(!found)
				{
					DataReader.Close();
					// A Guid-shaped string is converted so the next block takes the Guid branch. A
					// digit-only string stays a string and is bound to the int key column, and
					// anything else ends the lookup with null.
					if(Regex.IsMatch(id.ToString(),@"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
						id=new Guid(id.ToString());
					else if(!Regex.IsMatch(id.ToString(),@"^[0-9]+$"))
						return null;
				}
			}
				
			// Reached for Guid and int ids, and for strings the first query did not find.
			if(!found)
			{
				if(id is System.Guid) //GUID
				{
					sql.Append(" WHERE "+MapColumn("P1989_16_242")+"=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1989_16_242",MapType("P1989_16_242")).Value = id;
				}
				else //int
				{
					// Any id that is not a Guid ends up here, including an int or a digit-only
					// string.
					sql.Append(" WHERE "+MapColumn("P1989_16_243")+"=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P1989_16_243",MapType("P1989_16_243")).Value = id;
				}
				Command.CommandText = sql.ToString();
				DataReader = Command.ExecuteReader();
				if(!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
			}
			// Values are taken by ordinal, so these assignments must follow the order of the
			// SELECT list. Ordinal 1 is always the int key.
			DataReader.Read();
			int i=0;
			ret["P1989_16_242"] = DataReader[i++];
			ret["P1989_16_243"] = DataReader[i++];
			ret["P1989_16_244"] = DataReader[i++];
			ret["P1989_16_245"] = DataReader[i++];
			ret["P1989_16_246"] = DataReader[i++];
			ret["P1989_16_247"] = DataReader[i++];
			ret["P1989_16_248"] = DataReader[i++];
			ret["P1989_16_249"] = DataReader[i++];
			ret["P1989_16_379"] = DataReader[i++];
			ret["P1989_16_380"] = DataReader[i++];
			// When P1989_16_381 is null, the int key at ordinal 1 is stored in its place.
			ret["P1989_16_381"] = DataReader[i]==DBNull.Value ? DataReader[1] : DataReader[i]; 
			i++;
			ret["P1989_16_382"] = DataReader[i++];
			DataReader.Close();
			return ret;
		}

		/// <summary>
		/// Tags the new row with the current language, for example "|fr|" when Lang is "fr". This
		/// changes the caller's dictionary, and Dictionary.Add throws if the item already holds
		/// that key.
		/// </summary>
		public void Add(System.Collections.Generic.Dictionary<string,object> item)
		{
			Command.Parameters.Clear();
			item.Add("P1989_16_250","|"+Lang+"|");
			StringBuilder sql1 = new StringBuilder();
			StringBuilder sql2 = new StringBuilder();
			// The two builders filled here become the column list and the VALUES list of the
			// INSERT below.
			PrepareParameters(sql1,sql2,item);
			Command.CommandText="INSERT INTO "+MapTable("O1989_16")+"("+sql1+") VALUES("+sql2+")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Makes two updates. Mirrored fields go to O1989_6 first, keyed by this row's Guid, and
		/// then the whole changes set is written to O1989_16 with its language list extended.
		/// </summary>
		public void Modify(int id,System.Collections.Generic.Dictionary<string,object> changes)
		{
			Command.Parameters.Clear();
			string sql2 = null;
			// The name field is looked up under its key with Lang appended, for example
			// "P1989_16_244fr", unlike the other mirrored keys.
			if(changes.ContainsKey("P1989_16_244"+Lang))
			{
				// OLE DB binds ? placeholders by position, so each parameter is added in the same
				// order as its "=?" in sql2.
				Command.Parameters.Add("@P1989_6_131",MapType("P1989_6_131")).Value = changes["P1989_16_244"+Lang];
				sql2=MapColumn("P1989_6_131",Lang)+"=?";
			}
			if(changes.ContainsKey("P1989_16_379"))
			{
				Command.Parameters.Add("@P1989_6_349",MapType("P1989_6_349")).Value = changes["P1989_16_379"];
				if(sql2!=null)
					sql2+=",";
				sql2+=MapColumn("P1989_6_349")+"=?";
			}
			if(changes.ContainsKey("P1989_16_380"))
			{
				Command.Parameters.Add("@P1989_6_350",MapType("P1989_6_350")).Value = changes["P1989_16_380"];
				if(sql2!=null)
					sql2+=",";
				sql2+=MapColumn("P1989_6_350")+"=?";
			}
			if(changes.ContainsKey("P1989_16_381"))
			{
				Command.Parameters.Add("@P1989_6_351",MapType("P1989_6_351")).Value = changes["P1989_16_381"];
				if(sql2!=null)
					sql2+=",";
				sql2+=MapColumn("P1989_6_351")+"=?";
			}
			if(changes.ContainsKey("P1989_16_382"))
			{
				Command.Parameters.Add("@P1989_6_352",MapType("P1989_6_352")).Value = changes["P1989_16_382"];
				if(sql2!=null)
					sql2+=",";
				sql2+=MapColumn("P1989_6_352")+"=?";
			}
			if(sql2!=null)
			{
				// The Guid read here is bound as the last parameter, matching the final ? in the
				// WHERE clause of the O1989_6 update.
				Command.CommandText="SELECT TOP 1 "+MapColumn("P1989_16_242")+" FROM "+MapTable("O1989_16")+" WHERE "+MapColumn("P1989_16_243")+"="+id;
				Command.Parameters.Add("@P1989_6_101",MapType("P1989_6_101")).Value = Command.ExecuteScalar();
				Command.CommandText="UPDATE "+MapTable("O1989_6")+" SET "+sql2+" WHERE "+MapColumn("P1989_6_101")+"=?";
				Command.ExecuteNonQuery();
			}

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_16_243",MapType("P1989_16_243")).Value = id;
			// Reads the stored language list to decide whether Lang has to be added.
			Command.CommandText = "SELECT "+MapColumn("P1989_16_250")+ " FROM "+MapTable("O1989_16")+" WHERE "+MapColumn("P1989_16_243")+"=?";
			string chlist = Convert.ToString(Command.ExecuteScalar());
			// Example: the stored value "|en|" with Lang "fr" becomes "|en|fr|". If "|fr|" is
			// already present, the list is left as it is.
			if(!chlist.Contains("|"+Lang+"|"))
			{
				changes.Add("P1989_16_250",chlist+Lang+"|");
			}
			StringBuilder sql1 = new StringBuilder("UPDATE "+MapTable("O1989_16")+" SET ");
			Command.Parameters.Clear();
			// id is bound after the SET parameters so that it lines up with the trailing ? in the
			// WHERE clause.
			PrepareParameters(sql1,changes);
			Command.Parameters.Add("@P1989_16_243",MapType("P1989_16_243")).Value = id;
				Command.CommandText=sql1+" WHERE "+MapColumn("P1989_16_243")+"=?";
			Command.ExecuteNonQuery();
		}

		public void Delete(int id)
		{
			Command.CommandText = "DELETE FROM "+MapTable("O1989_16")+" WHERE "+MapColumn("P1989_16_243")+"=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_16_243",MapType("P1989_16_243")).Value = id;

			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns one page of current-language rows. Unlike Get, it leaves out P1989_16_245.
		/// </summary>
		public System.Data.DataTable List(int page, int pageSize,string condition,string sort)
		{
			DataTable ret = new DataTable();
			ret.Columns.Add("P1989_16_242", MapCSType("P1989_16_242"));
			ret.Columns.Add("P1989_16_243", MapCSType("P1989_16_243"));
			ret.Columns.Add("P1989_16_244", MapCSType("P1989_16_244"));
			ret.Columns.Add("P1989_16_246", MapCSType("P1989_16_246"));
			ret.Columns.Add("P1989_16_247", MapCSType("P1989_16_247"));
			ret.Columns.Add("P1989_16_248", MapCSType("P1989_16_248"));
			ret.Columns.Add("P1989_16_249", MapCSType("P1989_16_249"));
			ret.Columns.Add("P1989_16_379", MapCSType("P1989_16_379"));
			ret.Columns.Add("P1989_16_380", MapCSType("P1989_16_380"));
			ret.Columns.Add("P1989_16_381", MapCSType("P1989_16_381"));
			ret.Columns.Add("P1989_16_382", MapCSType("P1989_16_382"));

			Command.Parameters.Clear();
			StringBuilder condExp = new StringBuilder();
			if(!string.IsNullOrEmpty(condition)) 
			{
				// The caller's condition is wrapped in parentheses so that an OR inside it stays
				// under the language filter. The whole builder is then passed to ParseCondition.
				condExp.Append(" WHERE P1989_16_250 LIKE '%|"+Lang+"|%' AND ");
				condExp.Append("("+condition+")");
				ParseCondition(condExp,"");
			}
			else
			{
				condExp.Append(" WHERE "+MapColumn("P1989_16_250")+" LIKE '%|"+Lang+"|%'");
			}
			if(!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY "+ParseSort(sort,"");
			}
			else
			{
				// With no sort given, rows come in descending int-key order.
				sort = " ORDER BY "+MapColumn("P1989_16_243")+" DESC";
			}

			StringBuilder sql = new StringBuilder("SELECT");
			// TOP fetches every row up to the end of the requested page, and earlier pages are
			// skipped while reading. Example: page 3 with pageSize 10 sends TOP 30, gives
			// startRecord 20, and keeps rows 21 to 30.
			if(page>0 && pageSize > 0)
				sql.Append(" TOP "+page*pageSize);

			sql.Append(" "+MapColumn("P1989_16_242"));
			sql.Append(","+MapColumn("P1989_16_243"));
			sql.Append(","+MapColumn("P1989_16_244",Lang));
			sql.Append(","+MapColumn("P1989_16_246",Lang));
			sql.Append(","+MapColumn("P1989_16_247"));
			sql.Append(","+MapColumn("P1989_16_248"));
			sql.Append(","+MapColumn("P1989_16_249"));
			sql.Append(","+MapColumn("P1989_16_379"));
			sql.Append(","+MapColumn("P1989_16_380"));
			sql.Append(","+MapColumn("P1989_16_381"));
			sql.Append(","+MapColumn("P1989_16_382"));
			sql.Append(" FROM "+MapTable("O1989_16"));
			Command.CommandText = sql.ToString()+condExp+sort;
			int counter = 0;
			int counter2 = 0;
			int startRecord = (page-1)*pageSize;
			DataReader = Command.ExecuteReader();
			while(DataReader.Read())
			{
				// A pageSize of -1 turns off both the skipping and the stop. It also fails
				// pageSize > 0, so no TOP is sent and every matching row is returned.
				if(pageSize!=-1)
				{
					if(counter < startRecord) 
					{
						counter++;
						continue;
					}
					// counter2 counts the rows kept, and reading stops once it reaches pageSize.
					if(counter2 == pageSize)
					{
						break;
					}
				}
				DataRow row = ret.NewRow();
				int i=0;
				row["P1989_16_242"] = DataReader[i++];
				row["P1989_16_243"] = DataReader[i++];
				row["P1989_16_244"] = DataReader[i++];
				row["P1989_16_246"] = DataReader[i++];
				row["P1989_16_247"] = DataReader[i++];
				row["P1989_16_248"] = DataReader[i++];
				row["P1989_16_249"] = DataReader[i++];
				row["P1989_16_379"] = DataReader[i++];
				row["P1989_16_380"] = DataReader[i++];
				// Uses the same null fallback to ordinal 1 as Get.
				row["P1989_16_381"] = DataReader[i]==DBNull.Value ? DataReader[1] : DataReader[i]; 
				i++;
				row["P1989_16_382"] = DataReader[i++];

				ret.Rows.Add(row);
				counter2++;
			}
			DataReader.Close();

			return ret;
		}

		/// <summary>
		/// Applies the same language filter and condition handling as List, so the total it returns
		/// matches what List pages through.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder condExp = new StringBuilder();
			if(!string.IsNullOrEmpty(condition)) 
			{
				condExp.Append(" WHERE P1989_16_250 LIKE '%|"+Lang+"|%' AND ");
				condExp.Append("("+condition+")");
				ParseCondition(condExp,"");
			}
			else
			{
				condExp.Append(" WHERE "+MapColumn("P1989_16_250")+" LIKE '%|"+Lang+"|%'");
			}
			Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O1989_16")+condExp;
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		#endregion
		/// <summary>
		/// Explicit interface member that forwards reads and writes to the base class's CheckRight.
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
