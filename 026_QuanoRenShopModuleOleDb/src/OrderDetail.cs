/*
 * Reads and writes rows of table O1896_30 for the Detail class nested in Order, on the same
 * pattern as Order. It binds positional ? parameters on the inherited Command, finds a row by the
 * Guid key P1896_30_209 or the integer key P1896_30_210, and keeps a pipe-delimited language list
 * in P1896_30_226 that Add and Modify maintain and every listing filters on. Delete first removes
 * rows that share the target row's P1896_30_211 and P1896_30_213 and have a non-null P1896_30_212,
 * then removes the target row. ListFile and GetFileRecordCount join each detail row to the
 * O1896_13 row whose P1896_13_155 equals its P1896_30_211. They keep only rows whose P1896_30_225
 * is 'File' and expose nine O1896_13 columns under extra keys that callers can also filter on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.OleDb;
using System.Data.SqlClient;
namespace QuanoRen.ShopModule.OleDb {
public partial class Order:OleDbBase {
/// <summary>
/// Nested in Order, Detail implements IDetail over O1896_30 with the same stored methods as Order,
/// plus ListFile and GetFileRecordCount under Custom.
/// </summary>
public class Detail:OleDbBase,QuanoRen.ShopModule.Dal.Order.IDetail {
#region " Stored "
/// <summary>
/// Map the inner ID to Global Unique Identifier
/// </summary>
public int GetInnerIDFromGuid(Guid guid) {
// The parameter name is only a label, because OleDb fills the single ? by position.
Command.Parameters.Clear();
Command.Parameters.Add("@P1896_30_209",MapType("P1896_30_209")).Value = guid;
Command.CommandText="SELECT "+MapColumn("P1896_30_210")+" FROM "+MapTable("O1896_30")+" WHERE "+MapColumn("P1896_30_209")+"=?";
object result = Command.ExecuteScalar();
// A null scalar means no row carries this Guid, and the method then answers 0.
if (result == null)
return 0;
else
return (int)result;
}
/// <summary>
/// Map the inner ID to Global Unique Identifier
/// </summary>
public Guid GetGuidFromInnerID(object id) {
Command.Parameters.Clear();
Command.Parameters.Add("@P1896_30_210",MapType("P1896_30_210")).Value = id;
Command.CommandText="SELECT "+MapColumn("P1896_30_209")+" FROM "+MapTable("O1896_30")+" WHERE "+MapColumn("P1896_30_210")+"=?";
object result = Command.ExecuteScalar();
// With no matching row the result is Guid.Empty.
if (result == null)
return Guid.Empty;
else
return (Guid)result;
}
/// <summary>
/// Get a record
/// </summary>
public Dictionary<string,object> Get(object id) {
Dictionary<string,object> Dic = new Dictionary<string,object>();
StringBuilder strB=new StringBuilder("SELECT TOP 1");
strB.Append(" "+this.MapColumn("P1896_30_209"));
strB.Append(","+this.MapColumn("P1896_30_210"));
strB.Append(","+this.MapColumn("P1896_30_211"));
// The columns are selected in this fixed order, with 213 and 223 ahead of 212, and read back by
// position below, so the two lists must change together.
strB.Append(","+this.MapColumn("P1896_30_213"));
strB.Append(","+this.MapColumn("P1896_30_223"));
strB.Append(","+this.MapColumn("P1896_30_212"));
strB.Append(","+this.MapColumn("P1896_30_214"));
strB.Append(","+this.MapColumn("P1896_30_215"));
strB.Append(","+this.MapColumn("P1896_30_216"));
strB.Append(","+this.MapColumn("P1896_30_217"));
strB.Append(","+this.MapColumn("P1896_30_218"));
strB.Append(","+this.MapColumn("P1896_30_219"));
strB.Append(","+this.MapColumn("P1896_30_225"));
strB.Append(","+this.MapColumn("P1896_30_227"));
strB.Append(" FROM "+this.MapTable("O1896_30")+"");
// A Guid argument matches on P1896_30_209, and any other value matches on P1896_30_210.
if (id is Guid) {
strB.Append(" WHERE "+MapColumn("P1896_30_209")+"=?");
Command.Parameters.Clear(); 
Command.Parameters.Add("@P1896_30_209",MapType("P1896_30_209")).Value = id;
}
else {
strB.Append(" WHERE "+MapColumn("P1896_30_210")+"=?");
Command.Parameters.Clear(); 
Command.Parameters.Add("@P1896_30_210",MapType("P1896_30_210")).Value = id;
}
this.Command.CommandText=strB.ToString();
DataReader=Command.ExecuteReader();
// A missing row gives null, and the reader is closed first so the Command can be reused.
if (!DataReader.HasRows) {
DataReader.Close();
return null;
}
DataReader.Read();
// Ordinals 0 to 13 follow the SELECT order. P1896_30_223 and P1896_30_212 turn a database NULL
// into Guid.Empty, and every other column keeps DBNull.Value.
int c=0;
Dic["P1896_30_209"]=DataReader[c++];
Dic["P1896_30_210"]=DataReader[c++];
Dic["P1896_30_211"]=DataReader[c++];
Dic["P1896_30_213"]=DataReader[c++];
Dic["P1896_30_223"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
Dic["P1896_30_212"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
Dic["P1896_30_214"]=DataReader[c++];
Dic["P1896_30_215"]=DataReader[c++];
Dic["P1896_30_216"]=DataReader[c++];
Dic["P1896_30_217"]=DataReader[c++];
Dic["P1896_30_218"]=DataReader[c++];
Dic["P1896_30_219"]=DataReader[c++];
Dic["P1896_30_225"]=DataReader[c++];
Dic["P1896_30_227"]=DataReader[c++];
DataReader.Close();
return Dic; 
}
/// <summary>
/// Create a new record with parameters
/// </summary>
public void Add(Dictionary<string,object> item) {
// The language marker is added to the caller's dictionary, which then keeps the key. Add throws if
// P1896_30_226 is already present. With Lang "en" the value stored is "|en|".
Command.Parameters.Clear();
// Load multilanguage properties
item.Add("P1896_30_226","|"+Lang+"|");
StringBuilder strColumn=new StringBuilder();
StringBuilder strValue=new StringBuilder();
// PrepareParameters receives both builders and the item, and their text becomes the column and
// value lists of the INSERT.
PrepareParameters(strColumn,strValue,item);
Command.CommandText="INSERT INTO "+MapTable("O1896_30")+"("+strColumn+") VALUES("+strValue+")";
Command.ExecuteNonQuery();
}
/// <summary>
/// Update a record with parameters
/// </summary>
public void Modify(int id,Dictionary<string,object> changes) {
Command.Parameters.Clear();
// This parameter serves only the language lookup below and is cleared before the UPDATE.
Command.Parameters.Add("@P1896_30_210",MapType("P1896_30_210")).Value = id;
// Multilanguage properties processing
Command.CommandText="SELECT "+MapColumn("P1896_30_226")+" FROM "+MapTable("O1896_30")+" WHERE "+MapColumn("P1896_30_210")+"=?";
// No row or a NULL value gives an empty string here. Example: "|en|" with Lang "de" becomes
// "|en|de|", while Lang "en" adds nothing. changes.Add throws if the caller already supplied
// P1896_30_226.
string strLanguages=Convert.ToString(Command.ExecuteScalar());
if (!strLanguages.Contains("|"+this.Lang+"|"))
changes.Add("P1896_30_226",strLanguages+Lang+"|");
StringBuilder strColumn = new StringBuilder("UPDATE "+this.MapTable("O1896_30")+" SET ");
// The parameter list is emptied so PrepareParameters starts from nothing for the SET part.
Command.Parameters.Clear();
PrepareParameters(strColumn, changes);
// The id is added only after PrepareParameters, because the WHERE ? is the last placeholder and
// OleDb binds in order.
Command.Parameters.Add("@P1896_30_210", MapType("P1896_30_210")).Value = id;
Command.CommandText=strColumn + " WHERE "+MapColumn("P1896_30_210")+"=?";
Command.ExecuteNonQuery();
}
/// <summary>
/// Delete a record with line id
/// </summary>
public void Delete(int id) {
// The target row's P1896_30_211 and P1896_30_213 are read first. If the id matches no row, the
// method returns without deleting anything.
Command.Parameters.Clear();
Command.Parameters.Add("@P1896_30_210",MapType("P1896_30_210")).Value = id;
Command.CommandText="SELECT "+MapColumn("P1896_30_211")+","+MapColumn("P1896_30_213")+" FROM "+MapTable("O1896_30")+" WHERE "+MapColumn("P1896_30_210")+"=?";
DataReader=Command.ExecuteReader();
if (!DataReader.Read()) {
DataReader.Close();
return;
}
// Both values are copied out before the reader is closed, because the same Command then runs the
// two DELETE statements.
object olOrderID=DataReader[0];
object olItemID=DataReader[1];
DataReader.Close();
Command.Parameters.Clear();
Command.Parameters.Add("@P1896_30_211",MapType("P1896_30_211")).Value = olOrderID;
Command.Parameters.Add("@P1896_30_213",MapType("P1896_30_213")).Value = olItemID;
// This DELETE removes every row with the same P1896_30_211 and P1896_30_213 and a non-null
// P1896_30_212, which can include the target row. Example: rows 5, 6 and 7 share both values and
// only 6 and 7 have P1896_30_212 set, so deleting 5 removes 6 and 7 here and 5 next.
Command.CommandText="DELETE FROM "+MapTable("O1896_30")+" WHERE "+MapColumn("P1896_30_211")+"=? AND "+MapColumn("P1896_30_213")+"=? AND "+MapColumn("P1896_30_212")+" IS NOT NULL";
Command.ExecuteNonQuery();
Command.Parameters.Clear();
Command.Parameters.Add("@P1896_30_210",MapType("P1896_30_210")).Value = id;
// The target row is then removed by its own key. If the previous statement already removed it,
// this affects zero rows.
Command.CommandText="DELETE FROM "+MapTable("O1896_30")+" WHERE "+MapColumn("P1896_30_210")+"=?";
Command.ExecuteNonQuery();
}
/// <summary>
/// Get List
/// </summary>
public System.Data.DataTable List(int page,int pageSize,string condition,string sort) {
// List columns to return
System.Data.DataTable dt = new System.Data.DataTable();
// The DataTable columns use the unmapped keys with types from MapCSType, in the same order as the
// SELECT list.
dt.Columns.Add("P1896_30_209",MapCSType("P1896_30_209"));
dt.Columns.Add("P1896_30_210",MapCSType("P1896_30_210"));
dt.Columns.Add("P1896_30_211",MapCSType("P1896_30_211"));
dt.Columns.Add("P1896_30_213",MapCSType("P1896_30_213"));
dt.Columns.Add("P1896_30_223",MapCSType("P1896_30_223"));
dt.Columns.Add("P1896_30_212",MapCSType("P1896_30_212"));
dt.Columns.Add("P1896_30_214",MapCSType("P1896_30_214"));
dt.Columns.Add("P1896_30_215",MapCSType("P1896_30_215"));
dt.Columns.Add("P1896_30_216",MapCSType("P1896_30_216"));
dt.Columns.Add("P1896_30_217",MapCSType("P1896_30_217"));
dt.Columns.Add("P1896_30_218",MapCSType("P1896_30_218"));
dt.Columns.Add("P1896_30_219",MapCSType("P1896_30_219"));
dt.Columns.Add("P1896_30_225",MapCSType("P1896_30_225"));
dt.Columns.Add("P1896_30_227",MapCSType("P1896_30_227"));

Command.Parameters.Clear();
StringBuilder strWhere = new StringBuilder();
// Condition processing
if (!string.IsNullOrEmpty(condition)) {
// The caller's condition is parenthesised and joined to the language filter by AND, then
// ParseCondition rewrites the whole WHERE text in place.
strWhere.Append(" WHERE P1896_30_226 LIKE '%|"+Lang+"|%' AND ");
strWhere.Append("("+condition+")");
ParseCondition(strWhere);
}
else 
strWhere.Append(" WHERE "+MapColumn("P1896_30_226")+" LIKE '%|"+Lang+"|%'");
// Sort processing
if (!String.IsNullOrEmpty(sort)) 
sort=" ORDER BY "+ParseSort(sort);
else 
sort=" ORDER BY "+MapColumn("P1896_30_210")+" DESC";
// The default order is descending P1896_30_210. TOP page*pageSize fetches through the end of the
// page. Example: page 2 with pageSize 10 sends TOP 20, and startcounter 10 skips rows 1 to 10 and
// keeps rows 11 to 20.
StringBuilder strb = new StringBuilder("SELECT");
// Only retrieve limited count records
if (page > 0 && pageSize > 0) 
strb.Append(" TOP "+ (page * pageSize));
strb.Append(" "+MapColumn("P1896_30_209"));
strb.Append(","+MapColumn("P1896_30_210"));
strb.Append(","+MapColumn("P1896_30_211"));
strb.Append(","+MapColumn("P1896_30_213"));
strb.Append(","+MapColumn("P1896_30_223"));
strb.Append(","+MapColumn("P1896_30_212"));
strb.Append(","+MapColumn("P1896_30_214"));
strb.Append(","+MapColumn("P1896_30_215"));
strb.Append(","+MapColumn("P1896_30_216"));
strb.Append(","+MapColumn("P1896_30_217"));
strb.Append(","+MapColumn("P1896_30_218"));
strb.Append(","+MapColumn("P1896_30_219"));
strb.Append(","+MapColumn("P1896_30_225"));
strb.Append(","+MapColumn("P1896_30_227"));
strb.Append(" FROM "+MapTable("O1896_30"));
strb.Append(strWhere+sort);
Command.CommandText = strb.ToString();
// recordCounter counts skipped rows and recordcounter counts rows added. Their names differ only
// in case.
int recordCounter=0;
// Record count to return
int recordcounter=0;
// Point to the first record being return
int startcounter=(page - 1) * pageSize;
DataReader=Command.ExecuteReader();
while(DataReader.Read()) {
// With pageSize -1 no TOP is sent and no rows are skipped or cut off. With page 0 and a positive
// pageSize, startcounter is negative, so the first pageSize rows are kept.
if (pageSize != -1) {
if (recordCounter < startcounter) {
recordCounter++;
continue;
}
else if (recordcounter == pageSize)
break;
}
System.Data.DataRow dr=dt.NewRow();
int c=0;
dr["P1896_30_209"]=DataReader[c++];
dr["P1896_30_210"]=DataReader[c++];
dr["P1896_30_211"]=DataReader[c++];
dr["P1896_30_213"]=DataReader[c++];
// Both Guid columns store Guid.Empty for a database NULL, as Get does.
dr["P1896_30_223"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
dr["P1896_30_212"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
dr["P1896_30_214"]=DataReader[c++];
dr["P1896_30_215"]=DataReader[c++];
dr["P1896_30_216"]=DataReader[c++];
dr["P1896_30_217"]=DataReader[c++];
dr["P1896_30_218"]=DataReader[c++];
dr["P1896_30_219"]=DataReader[c++];
dr["P1896_30_225"]=DataReader[c++];
dr["P1896_30_227"]=DataReader[c++];
dt.Rows.Add(dr);
recordcounter++;
}
// The reader is closed so the shared Command can execute again.
DataReader.Close();
return dt;
}


/// <summary>
/// Count the record before limited
/// </summary>
public int GetRecordCount(string condition) {
// Uses the same WHERE clause as List, without TOP or ORDER BY, so the count matches the set List
// pages through.
Command.Parameters.Clear();
System.Text.StringBuilder strWhere=new System.Text.StringBuilder();
if (!string.IsNullOrEmpty(condition)) {
strWhere.Append(" WHERE P1896_30_226 LIKE '%|"+Lang+"|%' AND ");
strWhere.Append("("+condition+")");
ParseCondition(strWhere);
}
else 
strWhere.Append(" WHERE "+MapColumn("P1896_30_226")+" LIKE '%|"+Lang+"|%'");
Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O1896_30")+strWhere;
return Convert.ToInt32(Command.ExecuteScalar());
}
#endregion
#region " Custom "
/// <summary>
/// Lists 'File' detail rows in the current language together with values from the joined O1896_13
/// row, and pages them the same way as List. The table has twelve O1896_30 columns (P1896_30_218
/// and P1896_30_225 are not included), then nine keys, P1896_30_238 and P1896_30_229 to
/// P1896_30_236, that carry O1896_13 values.
/// </summary>
public DataTable ListFile(int page,int pageSize,string condition,string sort) {
// List columns to return
System.Data.DataTable dt = new System.Data.DataTable();
dt.Columns.Add("P1896_30_209",MapCSType("P1896_30_209"));
dt.Columns.Add("P1896_30_210",MapCSType("P1896_30_210"));
dt.Columns.Add("P1896_30_211",MapCSType("P1896_30_211"));
dt.Columns.Add("P1896_30_213",MapCSType("P1896_30_213"));
dt.Columns.Add("P1896_30_223",MapCSType("P1896_30_223"));
dt.Columns.Add("P1896_30_212",MapCSType("P1896_30_212"));
dt.Columns.Add("P1896_30_214",MapCSType("P1896_30_214"));
dt.Columns.Add("P1896_30_215",MapCSType("P1896_30_215"));
dt.Columns.Add("P1896_30_216",MapCSType("P1896_30_216"));
dt.Columns.Add("P1896_30_217",MapCSType("P1896_30_217"));
dt.Columns.Add("P1896_30_219",MapCSType("P1896_30_219"));
dt.Columns.Add("P1896_30_227",MapCSType("P1896_30_227"));
dt.Columns.Add("P1896_30_238",MapCSType("P1896_30_238"));
dt.Columns.Add("P1896_30_229",MapCSType("P1896_30_229"));
dt.Columns.Add("P1896_30_230",MapCSType("P1896_30_230"));
dt.Columns.Add("P1896_30_231",MapCSType("P1896_30_231"));
dt.Columns.Add("P1896_30_232",MapCSType("P1896_30_232"));
dt.Columns.Add("P1896_30_233",MapCSType("P1896_30_233"));
dt.Columns.Add("P1896_30_234",MapCSType("P1896_30_234"));
dt.Columns.Add("P1896_30_235",MapCSType("P1896_30_235"));
dt.Columns.Add("P1896_30_236",MapCSType("P1896_30_236"));
Command.Parameters.Clear();
// Because this is an inner join, detail rows whose P1896_30_211 has no matching P1896_13_155 are
// left out. The aliases d and o are used by every column reference that follows.
string strLeftJoin=" INNER JOIN "+MapTable("O1896_13")+" AS o ON o."+MapColumn("P1896_13_155")+"=d."+MapColumn("P1896_30_211");
StringBuilder strWhere = new StringBuilder();
// Condition processing
if (!string.IsNullOrEmpty(condition)) {
System.Text.RegularExpressions.Match m=null;
// The literal keys P1896_30_226 and P1896_30_225 are written into the text before ParseCondition
// processes it with the alias d.
strWhere.Append(" WHERE P1896_30_226 LIKE '%|"+Lang+"|%' AND P1896_30_225='File' AND ");
strWhere.Append("("+condition+")");
ParseCondition(strWhere,"d");
// Each regex step finds the first term of the form KEY LIKE 'value' for one extra key, preceded by
// the start, whitespace or an opening parenthesis and followed by whitespace, a closing
// parenthesis or the end. It swaps that term for the same LIKE on the joined o column. Example:
// (P1896_30_238 LIKE '%a%') becomes ((o.<column for P1896_13_157> LIKE '%a%')). Only the first
// occurrence of each key is rewritten.
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_238\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
// Remove and then Insert at m.Index replace the match in place. The next regex searches the
// updated text, so offsets from earlier replacements never go stale.
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_157")+" LIKE '"+m.Groups["v"].Value+"')");
}
// The pairs follow the SELECT and the DataTable: 229 to 158, 230 to 168, 231 to 169, 232 to 171,
// 233 to 170, 234 to 174, 235 to 175 and 236 to 176. A filter and its listed value therefore name
// the same o column.
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_229\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_158")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_230\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_168")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_231\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_169")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_232\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_171")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_233\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_170")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_234\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_174")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_235\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_175")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_236\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_176")+" LIKE '"+m.Groups["v"].Value+"')");
}
}
else 
strWhere.Append(" WHERE d."+MapColumn("P1896_30_226")+" LIKE '%|"+Lang+"|%' AND d."+MapColumn("P1896_30_225")+"='File'");
// Sort processing
if (!String.IsNullOrEmpty(sort)) 
sort=" ORDER BY "+ParseSort(sort,"d");
else 
sort=" ORDER BY d."+MapColumn("P1896_30_210")+" DESC";
// ParseSort receives the alias d, and the default order is descending d.P1896_30_210. TOP
// page*pageSize works as in List.
StringBuilder strb = new StringBuilder("SELECT");
// Only retrieve limited count records
if (page > 0 && pageSize > 0) 
strb.Append(" TOP "+ (page * pageSize));
strb.Append(" d."+MapColumn("P1896_30_209"));
strb.Append(",d."+MapColumn("P1896_30_210"));
strb.Append(",d."+MapColumn("P1896_30_211"));
strb.Append(",d."+MapColumn("P1896_30_213"));
strb.Append(",d."+MapColumn("P1896_30_223"));
strb.Append(",d."+MapColumn("P1896_30_212"));
strb.Append(",d."+MapColumn("P1896_30_214"));
strb.Append(",d."+MapColumn("P1896_30_215"));
strb.Append(",d."+MapColumn("P1896_30_216"));
strb.Append(",d."+MapColumn("P1896_30_217"));
strb.Append(",d."+MapColumn("P1896_30_219"));
strb.Append(",d."+MapColumn("P1896_30_227"));
// The o columns follow the twelve d columns in the same order as the extra DataTable keys, so
// ordinals 12 to 20 land on P1896_30_238 through P1896_30_236.
strb.Append(",o."+MapColumn("P1896_13_157"));
strb.Append(",o."+MapColumn("P1896_13_158"));
strb.Append(",o."+MapColumn("P1896_13_168"));
strb.Append(",o."+MapColumn("P1896_13_169"));
strb.Append(",o."+MapColumn("P1896_13_171"));
strb.Append(",o."+MapColumn("P1896_13_170"));
strb.Append(",o."+MapColumn("P1896_13_174"));
strb.Append(",o."+MapColumn("P1896_13_175"));
strb.Append(",o."+MapColumn("P1896_13_176"));
// The d alias on the detail table must match the prefixes used in the join, the select list and
// the default sort.
strb.Append(" FROM "+MapTable("O1896_30")+" AS d");
strb.Append(strLeftJoin+strWhere+sort);
Command.CommandText = strb.ToString();
int recordCounter=0;
// Record count to return
int recordcounter=0;
// Point to the first record being return
int startcounter=(page - 1) * pageSize;
DataReader=Command.ExecuteReader();
while(DataReader.Read()) {
// The same skip-then-stop paging as List applies, and pageSize -1 returns every joined row.
if (pageSize != -1) {
if (recordCounter < startcounter) {
recordCounter++;
continue;
}
else if (recordcounter == pageSize)
break;
}
System.Data.DataRow dr=dt.NewRow();
int c=0;
dr["P1896_30_209"]=DataReader[c++];
dr["P1896_30_210"]=DataReader[c++];
dr["P1896_30_211"]=DataReader[c++];
dr["P1896_30_213"]=DataReader[c++];
// Only these two d columns turn a database NULL into Guid.Empty; the o values are copied as read.
dr["P1896_30_223"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
dr["P1896_30_212"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
dr["P1896_30_214"]=DataReader[c++];
dr["P1896_30_215"]=DataReader[c++];
dr["P1896_30_216"]=DataReader[c++];
dr["P1896_30_217"]=DataReader[c++];
dr["P1896_30_219"]=DataReader[c++];
dr["P1896_30_227"]=DataReader[c++];
dr["P1896_30_238"]=DataReader[c++];
dr["P1896_30_229"]=DataReader[c++];
dr["P1896_30_230"]=DataReader[c++];
dr["P1896_30_231"]=DataReader[c++];
dr["P1896_30_232"]=DataReader[c++];
dr["P1896_30_233"]=DataReader[c++];
dr["P1896_30_234"]=DataReader[c++];
dr["P1896_30_235"]=DataReader[c++];
dr["P1896_30_236"]=DataReader[c++];
dt.Rows.Add(dr);
recordcounter++;
}
DataReader.Close();
return dt;
}
/// <summary>
/// Builds the same join, 'File' filter and regex rewrites as ListFile, but without sort or TOP, so
/// the count covers the set ListFile pages through. If the two methods disagree, the page count
/// derived from this total will not match the listed rows.
/// </summary>
public int GetFileRecordCount(string condition) {
Command.Parameters.Clear();
string strLeftJoin=" INNER JOIN "+MapTable("O1896_13")+" AS o ON o."+MapColumn("P1896_13_155")+"=d."+MapColumn("P1896_30_211");
System.Text.StringBuilder strWhere=new System.Text.StringBuilder();
if (!string.IsNullOrEmpty(condition)) {
System.Text.RegularExpressions.Match m=null;
strWhere.Append(" WHERE P1896_30_226 LIKE '%|"+Lang+"|%' AND P1896_30_225='File' AND ");
strWhere.Append("("+condition+")");
ParseCondition(strWhere,"d");
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_238\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_157")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_229\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_158")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_230\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_168")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_231\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_169")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_232\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_171")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_233\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_170")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_234\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_174")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_235\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_175")+" LIKE '"+m.Groups["v"].Value+"')");
}
m=System.Text.RegularExpressions.Regex.Match(strWhere.ToString(),@"(?<=(^|\s|\())P1896_30_236\sLIKE\s'(?<v>.*?)'(?=(\s|\)|$))",System.Text.RegularExpressions.RegexOptions.IgnoreCase|System.Text.RegularExpressions.RegexOptions.Compiled);
if (m.Success) {
strWhere.Remove(m.Index,m.Length);
strWhere.Insert(m.Index,"(o."+MapColumn("P1896_13_176")+" LIKE '"+m.Groups["v"].Value+"')");
}
}
else 
strWhere.Append(" WHERE d."+MapColumn("P1896_30_226")+" LIKE '%|"+Lang+"|%' AND d."+MapColumn("P1896_30_225")+"='File'");
// The join text must come before the WHERE text, as in ListFile, or the o. references in the WHERE
// clause would not resolve.
this.Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O1896_30")+" AS d"+strLeftJoin+strWhere;
return Convert.ToInt32(Command.ExecuteScalar());}
#endregion
}
}
}
