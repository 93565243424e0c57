/*
 * Reads and writes rows of the table mapped from "O1989_20", turning between its Guid key
 * (P1989_20_281) and its int key (P1989_20_282), fetching one row as a dictionary, inserting,
 * updating, deleting, and listing or counting rows joined to the table mapped from "O1989_5".
 * Every method reuses the inherited Command and DataReader, so each one clears the parameters
 * before adding its own. Column P1989_20_293 holds a pipe-delimited list of languages: Add writes
 * it, Modify extends it, and List and GetRecordCount keep only rows whose list holds the current
 * Lang.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;

namespace QuanoRen.VideoModule.OleDb
{
	public class PersonComment:OleDbBase,Dal.IPersonComment
	{
		#region IPersonComment وابسطه
		/// <summary>
		/// Returns 0 when no row matches, because ExecuteScalar gives null in that case.
		/// </summary>
		public int GetInnerIDFromGuid(System.Guid guid)
		{
			Command.Parameters.Clear();
			// OleDb binds "?" placeholders by position, not by name, so the order of
			// Parameters.Add calls must match the order of "?" in the SQL text.
			Command.Parameters.Add("@P1989_20_281",MapType("P1989_20_281")).Value=guid;
			Command.CommandText="SELECT "+
				MapColumn("P1989_20_282")+
				" FROM "+MapTable("O1989_20")+" WHERE "+
				MapColumn("P1989_20_281")+"=?";
			object val=Command.ExecuteScalar();
			if(val==null) return 0;
			return (int)val;
		}
		/// <summary>
		/// The reverse lookup of GetInnerIDFromGuid; it returns Guid.Empty when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_20_282",MapType("P1989_20_282")).Value=id;
			Command.CommandText="SELECT "+
				MapColumn("P1989_20_281")+
				" FROM "+MapTable("O1989_20")+" WHERE "+
				MapColumn("P1989_20_282")+"=?";
			object val=Command.ExecuteScalar();
			if(val==null) return Guid.Empty;
			return (Guid)val;
		}
		/// <summary>
		/// A Guid id is matched against P1989_20_281 and any other id against P1989_20_282. Returns
		/// null when no row matches.
		/// </summary>
		public Dictionary<string,object> Get(object id)
		{
			Dictionary<string,object> item=new Dictionary<string,object>();
			StringBuilder cols=new StringBuilder("SELECT TOP 1");
			cols.Append(" "+MapColumn("P1989_20_281"));
			cols.Append(","+MapColumn("P1989_20_282"));
			cols.Append(","+MapColumn("P1989_20_283"));
			cols.Append(","+MapColumn("P1989_20_284"));
			cols.Append(","+MapColumn("P1989_20_285"));
			cols.Append(","+MapColumn("P1989_20_286"));
			cols.Append(","+MapColumn("P1989_20_287"));
			cols.Append(","+MapColumn("P1989_20_288"));
			cols.Append(","+MapColumn("P1989_20_289"));
			cols.Append(","+MapColumn("P1989_20_290"));
			cols.Append(","+MapColumn("P1989_20_291"));
			cols.Append(" FROM "+MapTable("O1989_20"));
			if(id is Guid)
			{
				cols.Append(" WHERE "+MapColumn("P1989_20_281")+"=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_20_281",MapType("P1989_20_281")).Value=id;
			}
			else
			{
				cols.Append(" WHERE "+MapColumn("P1989_20_282")+"=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_20_282",MapType("P1989_20_282")).Value=id;
			}
			Command.CommandText=cols.ToString();
			DataReader=Command.ExecuteReader();
			// The reader is closed before the early return so that the shared DataReader does not
			// stay open for the next command.
			if(!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();
			// Values are read by position, so this order must match the order of the columns
			// appended to the SELECT above.
			int i=0;
			item["P1989_20_281"]=DataReader[i++];
			item["P1989_20_282"]=DataReader[i++];
			item["P1989_20_283"]=DataReader[i++];
			// A null in P1989_20_284, 287 or 290 becomes Guid.Empty; the other columns keep
			// DBNull.
			item["P1989_20_284"]=(DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i]);i++;
			item["P1989_20_285"]=DataReader[i++];
			item["P1989_20_286"]=DataReader[i++];
			item["P1989_20_287"]=(DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i]);i++;
			item["P1989_20_288"]=DataReader[i++];
			item["P1989_20_289"]=DataReader[i++];
			item["P1989_20_290"]=(DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i]);i++;
			item["P1989_20_291"]=DataReader[i++];
			DataReader.Close();
			return item;
		}
		/// <summary>
		/// Changes the caller's dictionary by adding P1989_20_293; Dictionary.Add throws if the
		/// item already holds that key. With Lang "en" the stored value is "|en|".
		/// </summary>
		public void Add(Dictionary<string,object> item)
		{
			Command.Parameters.Clear();
			item.Add("P1989_20_293","|"+Lang+"|");
			StringBuilder cols=new StringBuilder();
			StringBuilder prms=new StringBuilder();
			PrepareParameters(cols,prms,item);
			Command.CommandText="INSERT INTO "+
				MapTable("O1989_20")+"("+cols+") VALUES("+prms+")";
			Command.ExecuteNonQuery();
		}
		/// <summary>
		/// Before updating, reads the row's language list and appends Lang when it is missing; for
		/// example a stored "|en|" with Lang "de" becomes "|en|de|". Convert.ToString turns a
		/// missing row or null into "".
		/// </summary>
		public void Modify(int id,Dictionary<string,object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_20_282",MapType("P1989_20_282")).Value=id;
			Command.CommandText="SELECT "+MapColumn("P1989_20_293")+" FROM "+MapTable("O1989_20")+" WHERE "+
				MapColumn("P1989_20_282")+"=?";
			string xx=Convert.ToString(Command.ExecuteScalar());
			if(!xx.Contains("|"+Lang+"|"))
				changes.Add("P1989_20_293",xx+Lang+"|");
			StringBuilder q=new StringBuilder("UPDATE "+MapTable("O1989_20")+" SET ");
			// The parameter from the SELECT is cleared so the SET parameters come first, and the
			// id is added last because its "?" ends the SQL text.
			Command.Parameters.Clear();
			PrepareParameters(q,changes);
			Command.Parameters.Add("@P1989_20_282",MapType("P1989_20_282")).Value=id;
			Command.CommandText=q+" WHERE "+
				MapColumn("P1989_20_282")+"=?";
			Command.ExecuteNonQuery();
		}
		/// <summary>
		/// The Guid is read before the DELETE, since afterwards the lookup would find no row. Other
		/// rows whose P1989_20_284 equals that Guid then have it set to null.
		/// </summary>
		public void Delete(int id)
		{
			Guid guid=GetGuidFromInnerID(id);
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_20_282",MapType("P1989_20_282")).Value=id;
			Command.CommandText="DELETE FROM "+
				MapTable("O1989_20")+" WHERE "+
				MapColumn("P1989_20_282")+"=?";
			Command.ExecuteNonQuery();
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_20_284",MapType("P1989_20_284")).Value=guid;
			Command.CommandText="UPDATE "+MapTable("O1989_20")+" SET "+MapColumn("P1989_20_284")+
				"=null WHERE "+MapColumn("P1989_20_284")+"=?";
			Command.ExecuteNonQuery();
		}
		/// <summary>
		/// page is 1-based. The query takes TOP page*pageSize rows and the loop skips the first
		/// (page-1)*pageSize; page 3 with pageSize 10 reads 30 rows, skips 20 and keeps 10. With
		/// page or pageSize at 0 or below there is no TOP, and pageSize -1 returns every row.
		/// </summary>
		public DataTable List(int page,int pageSize,string condition,string sort)
		{
			#region dt
			DataTable dt=new DataTable();
			dt.Columns.Add("P1989_20_281",MapCSType("P1989_20_281"));
			dt.Columns.Add("P1989_20_282",MapCSType("P1989_20_282"));
			dt.Columns.Add("P1989_20_283",MapCSType("P1989_20_283"));
			dt.Columns.Add("P1989_20_284",MapCSType("P1989_20_284"));
			dt.Columns.Add("P1989_20_285",MapCSType("P1989_20_285"));
			dt.Columns.Add("P1989_20_286",MapCSType("P1989_20_286"));
			dt.Columns.Add("P1989_20_287",MapCSType("P1989_20_287"));
			dt.Columns.Add("P1989_20_288",MapCSType("P1989_20_288"));
			dt.Columns.Add("P1989_20_289",MapCSType("P1989_20_289"));
			dt.Columns.Add("P1989_20_290",MapCSType("P1989_20_290"));
			dt.Columns.Add("P1989_20_291",MapCSType("P1989_20_291"));
			dt.Columns.Add("P1989_20_294",MapCSType("P1989_20_294"));
			dt.Columns.Add("P1989_20_295",MapCSType("P1989_20_295"));
			#endregion
			Command.Parameters.Clear();
			// With an inner join, rows of sc that have no matching s row are left out of both the
			// list and the count.
			string join=" INNER JOIN "+MapTable("O1989_5")+" AS s ON s."+MapColumn("P1989_5_34")+"=sc."+MapColumn("P1989_20_283");
			StringBuilder filter=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				// The language filter is placed first and the caller's condition is wrapped in
				// parentheses, so an OR inside it cannot widen the language filter.
				filter.Append(" WHERE P1989_20_293 LIKE '%|"+Lang+"|%' AND ");
				filter.Append("("+condition+")");
				// P1989_20_294 is not a column of sc, so a test on it is rewritten to s's column
				// mapped from "P1989_5_35", keeping the captured value text.
				Match m=Regex.Match(filter.ToString(),@"(?<!\w)P1989_20_294\s?=\s?(?<v>.*)(\s|$)",RegexOptions.IgnoreCase|RegexOptions.Compiled);
				if(m.Success)
				{
					filter.Remove(m.Index,m.Length);
					filter.Insert(m.Index," s."+MapColumn("P1989_5_35")+"="+m.Groups["v"].Value+" ");
				}
				// A quoted test on P1989_20_295 is rewritten to s's column for the current Lang.
				// Either quote style is accepted, and the value is always put back in single
				// quotes: P1989_20_295="abc" becomes s.<column>='abc'.
				m=Regex.Match(filter.ToString(),@"(?<!\w)P1989_20_295\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)",RegexOptions.IgnoreCase|RegexOptions.Compiled);
				if(m.Success)
				{
					filter.Remove(m.Index,m.Length);
					filter.Insert(m.Index," s."+MapColumn("P1989_5_39",Lang)+"='"+m.Groups["v"].Value+"' ");
				}
				// This runs after the rewrites, so the text it receives already names the s
				// columns.
				ParseCondition(filter,"sc");
			}
			else filter.Append(" WHERE sc."+MapColumn("P1989_20_293")+" LIKE '%|"+Lang+"|%'");
			if(!string.IsNullOrEmpty(sort))
				sort=" ORDER BY "+ParseSort(sort,"sc");
			else sort=" ORDER BY sc."+MapColumn("P1989_20_282")+" DESC";
			StringBuilder cols=new StringBuilder("SELECT");
			if(page>0 && pageSize>0)
				cols.Append(" TOP "+(page*pageSize));
			cols.Append(" sc."+MapColumn("P1989_20_281"));
			cols.Append(",sc."+MapColumn("P1989_20_282"));
			cols.Append(",sc."+MapColumn("P1989_20_283"));
			cols.Append(",sc."+MapColumn("P1989_20_284"));
			cols.Append(",sc."+MapColumn("P1989_20_285"));
			cols.Append(",sc."+MapColumn("P1989_20_286"));
			cols.Append(",sc."+MapColumn("P1989_20_287"));
			cols.Append(",sc."+MapColumn("P1989_20_288"));
			cols.Append(",sc."+MapColumn("P1989_20_289"));
			cols.Append(",sc."+MapColumn("P1989_20_290"));
			cols.Append(",sc."+MapColumn("P1989_20_291"));
			// These two joined columns fill P1989_20_294 and P1989_20_295 in the returned table.
			cols.Append(",s."+MapColumn("P1989_5_35"));
			cols.Append(",s."+MapColumn("P1989_5_39",Lang));
			cols.Append(" FROM "+MapTable("O1989_20")+" AS sc");
			Command.CommandText=cols+join+filter+sort;
			int i=0,j=0,start=(page-1)*pageSize;
			DataReader=Command.ExecuteReader();
			while(DataReader.Read())
			{
				if(pageSize!=-1)
				{
					// Rows before the page are read and dropped, because the SQL only limits the
					// total with TOP. With pageSize 0, i equals pageSize at once and nothing is
					// returned.
					if(j<start){j++;continue;}
					if(i==pageSize) break;
				}
				DataRow dr=dt.NewRow();
				int k=0;
				dr["P1989_20_281"]=DataReader[k++];
				dr["P1989_20_282"]=DataReader[k++];
				dr["P1989_20_283"]=DataReader[k++];
				dr["P1989_20_284"]=(DataReader[k]==DBNull.Value?Guid.Empty:DataReader[k]);k++;
				dr["P1989_20_285"]=DataReader[k++];
				dr["P1989_20_286"]=DataReader[k++];
				dr["P1989_20_287"]=(DataReader[k]==DBNull.Value?Guid.Empty:DataReader[k]);k++;
				dr["P1989_20_288"]=DataReader[k++];
				dr["P1989_20_289"]=DataReader[k++];
				dr["P1989_20_290"]=(DataReader[k]==DBNull.Value?Guid.Empty:DataReader[k]);k++;
				dr["P1989_20_291"]=DataReader[k++];
				dr["P1989_20_294"]=DataReader[k++];
				dr["P1989_20_295"]=DataReader[k++];
				dt.Rows.Add(dr);
				i++;
			}
			DataReader.Close();
			return dt;
		}
		/// <summary>
		/// Builds the same join and filter as List, without TOP or ORDER BY, so the count covers
		/// the same rows the pages are drawn from.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			string join=" INNER JOIN "+MapTable("O1989_5")+" AS s ON s."+MapColumn("P1989_5_34")+"=sc."+MapColumn("P1989_20_283");
			StringBuilder filter=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				filter.Append(" WHERE P1989_20_293 LIKE '%|"+Lang+"|%' AND ");
				filter.Append("("+condition+")");
				Match m=Regex.Match(filter.ToString(),@"(?<!\w)P1989_20_294\s?=\s?(?<v>.*)(\s|$)",RegexOptions.IgnoreCase|RegexOptions.Compiled);
				if(m.Success)
				{
					filter.Remove(m.Index,m.Length);
					filter.Insert(m.Index," s."+MapColumn("P1989_5_35")+"="+m.Groups["v"].Value+" ");
				}
				m=Regex.Match(filter.ToString(),@"(?<!\w)P1989_20_295\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)",RegexOptions.IgnoreCase|RegexOptions.Compiled);
				if(m.Success)
				{
					filter.Remove(m.Index,m.Length);
					filter.Insert(m.Index," s."+MapColumn("P1989_5_39",Lang)+"='"+m.Groups["v"].Value+"' ");
				}
				ParseCondition(filter,"sc");
			}
			else filter.Append(" WHERE sc."+MapColumn("P1989_20_293")+" LIKE '%|"+Lang+"|%'");
			Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O1989_20")+" sc"+join+filter;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		#endregion
		#region IDalBase Members
		/// <summary>
		/// The explicit interface member passes reads and writes through to the base CheckRight.
		/// </summary>
		bool IDalBase.CheckRight{get{return base.CheckRight;}set{base.CheckRight=value;}}
		#endregion
	}
}
