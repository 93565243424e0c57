/*
 * Reads and writes rows of the table that MapTable resolves for O1896_13, using the Command and
 * DataReader inherited from OleDbBase and OleDb positional ? placeholders. A record is found
 * either by a Guid in P1896_13_155 or by an integer in P1896_13_156, and the first two methods
 * translate one key into the other. Get returns one row as a dictionary keyed by the unmapped
 * keys. List fills one page of a DataTable, and GetRecordCount counts the same filtered set.
 * Column P1896_13_200 holds a pipe-delimited language list: Add and Modify put the current Lang
 * into it, and List and GetRecordCount keep only rows whose list contains Lang. Every method
 * clears Command.Parameters before adding its own, because the same Command serves every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.OleDb;
using System.Data.SqlClient;
namespace QuanoRen.ShopModule.OleDb {
public partial class Order:OleDbBase,QuanoRen.ShopModule.Dal.IOrder {
#region " Stored "
/// <summary>
/// Map the inner ID to Global Unique Identifier
/// </summary>
public int GetInnerIDFromGuid(Guid guid) {
// OleDb binds parameters by position, not by name, so this one parameter feeds the single ? in the
// WHERE clause and its name is only a label.
Command.Parameters.Clear();
Command.Parameters.Add("@P1896_13_155",MapType("P1896_13_155")).Value = guid;
Command.CommandText="SELECT "+MapColumn("P1896_13_156")+" FROM "+MapTable("O1896_13")+" WHERE "+MapColumn("P1896_13_155")+"=?";
object result = Command.ExecuteScalar();
// ExecuteScalar yields null when no row matches, so an unknown Guid gives 0 instead of an
// exception.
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
Command.Parameters.Add("@P1896_13_156",MapType("P1896_13_156")).Value = id;
Command.CommandText="SELECT "+MapColumn("P1896_13_155")+" FROM "+MapTable("O1896_13")+" WHERE "+MapColumn("P1896_13_156")+"=?";
object result = Command.ExecuteScalar();
// When no row has this integer key the result is Guid.Empty.
if (result == null)
return Guid.Empty;
else
return (Guid)result;
}
/// <summary>
/// Get a record
/// </summary>
public Dictionary<string,object> Get(object id) {
// The dictionary is keyed by the unmapped P1896_13_xxx keys, not by the column names that
// MapColumn returns, so callers never see the mapped names.
Dictionary<string,object> Dic = new Dictionary<string,object>();
StringBuilder strB=new StringBuilder("SELECT TOP 1");
strB.Append(" "+this.MapColumn("P1896_13_155"));
strB.Append(","+this.MapColumn("P1896_13_156"));
strB.Append(","+this.MapColumn("P1896_13_157"));
strB.Append(","+this.MapColumn("P1896_13_158"));
strB.Append(","+this.MapColumn("P1896_13_159"));
strB.Append(","+this.MapColumn("P1896_13_160"));
strB.Append(","+this.MapColumn("P1896_13_161"));
strB.Append(","+this.MapColumn("P1896_13_162"));
strB.Append(","+this.MapColumn("P1896_13_163"));
strB.Append(","+this.MapColumn("P1896_13_164"));
strB.Append(","+this.MapColumn("P1896_13_165"));
strB.Append(","+this.MapColumn("P1896_13_166"));
strB.Append(","+this.MapColumn("P1896_13_167"));
strB.Append(","+this.MapColumn("P1896_13_168"));
strB.Append(","+this.MapColumn("P1896_13_169"));
strB.Append(","+this.MapColumn("P1896_13_170"));
strB.Append(","+this.MapColumn("P1896_13_171"));
strB.Append(","+this.MapColumn("P1896_13_172"));
strB.Append(","+this.MapColumn("P1896_13_173"));
strB.Append(","+this.MapColumn("P1896_13_174"));
strB.Append(","+this.MapColumn("P1896_13_175"));
strB.Append(","+this.MapColumn("P1896_13_176"));
// The select order is not numeric: 201 and 202 sit between 176 and 177, 203 to 208 are spread
// further on, and 186 is not selected. The reads below go by position, so a column added or moved
// here must be added or moved at the same place there.
strB.Append(","+this.MapColumn("P1896_13_201"));
strB.Append(","+this.MapColumn("P1896_13_202"));
strB.Append(","+this.MapColumn("P1896_13_177"));
strB.Append(","+this.MapColumn("P1896_13_178"));
strB.Append(","+this.MapColumn("P1896_13_203"));
strB.Append(","+this.MapColumn("P1896_13_179"));
strB.Append(","+this.MapColumn("P1896_13_204"));
strB.Append(","+this.MapColumn("P1896_13_205"));
strB.Append(","+this.MapColumn("P1896_13_180"));
strB.Append(","+this.MapColumn("P1896_13_181"));
strB.Append(","+this.MapColumn("P1896_13_182"));
strB.Append(","+this.MapColumn("P1896_13_183"));
strB.Append(","+this.MapColumn("P1896_13_184"));
strB.Append(","+this.MapColumn("P1896_13_185"));
strB.Append(","+this.MapColumn("P1896_13_206"));
strB.Append(","+this.MapColumn("P1896_13_187"));
strB.Append(","+this.MapColumn("P1896_13_190"));
strB.Append(","+this.MapColumn("P1896_13_188"));
strB.Append(","+this.MapColumn("P1896_13_189"));
strB.Append(","+this.MapColumn("P1896_13_207"));
strB.Append(","+this.MapColumn("P1896_13_208"));
strB.Append(","+this.MapColumn("P1896_13_191"));
strB.Append(","+this.MapColumn("P1896_13_192"));
strB.Append(","+this.MapColumn("P1896_13_193"));
strB.Append(","+this.MapColumn("P1896_13_194"));
strB.Append(","+this.MapColumn("P1896_13_195"));
strB.Append(","+this.MapColumn("P1896_13_196"));
strB.Append(","+this.MapColumn("P1896_13_197"));
strB.Append(","+this.MapColumn("P1896_13_198"));
strB.Append(","+this.MapColumn("P1896_13_199"));
strB.Append(" FROM "+this.MapTable("O1896_13")+"");
// A Guid argument is matched against P1896_13_155, and any other value, such as an int, against
// P1896_13_156. In each branch only the one parameter for the single ? is left on the command.
if (id is Guid) {
strB.Append(" WHERE "+MapColumn("P1896_13_155")+"=?");
Command.Parameters.Clear(); 
Command.Parameters.Add("@P1896_13_155",MapType("P1896_13_155")).Value = id;
}
else {
strB.Append(" WHERE "+MapColumn("P1896_13_156")+"=?");
Command.Parameters.Clear(); 
Command.Parameters.Add("@P1896_13_156",MapType("P1896_13_156")).Value = id;
}
this.Command.CommandText=strB.ToString();
DataReader=Command.ExecuteReader();
// A missing row gives null rather than an empty dictionary. The reader is closed first so the
// shared Command can run again.
if (!DataReader.HasRows) {
DataReader.Close();
return null;
}
DataReader.Read();
// c walks ordinals 0 to 51 in the same order as the 52 selected columns.
int c=0;
Dic["P1896_13_155"]=DataReader[c++];
Dic["P1896_13_156"]=DataReader[c++];
Dic["P1896_13_157"]=DataReader[c++];
Dic["P1896_13_158"]=DataReader[c++];
// Only five columns are read this way (159, 202, 178, 197 and 199): a database NULL becomes
// Guid.Empty so callers can cast them to Guid. Every other column keeps DBNull.Value.
Dic["P1896_13_159"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
Dic["P1896_13_160"]=DataReader[c++];
Dic["P1896_13_161"]=DataReader[c++];
Dic["P1896_13_162"]=DataReader[c++];
Dic["P1896_13_163"]=DataReader[c++];
Dic["P1896_13_164"]=DataReader[c++];
Dic["P1896_13_165"]=DataReader[c++];
Dic["P1896_13_166"]=DataReader[c++];
Dic["P1896_13_167"]=DataReader[c++];
Dic["P1896_13_168"]=DataReader[c++];
Dic["P1896_13_169"]=DataReader[c++];
Dic["P1896_13_170"]=DataReader[c++];
Dic["P1896_13_171"]=DataReader[c++];
Dic["P1896_13_172"]=DataReader[c++];
Dic["P1896_13_173"]=DataReader[c++];
Dic["P1896_13_174"]=DataReader[c++];
Dic["P1896_13_175"]=DataReader[c++];
Dic["P1896_13_176"]=DataReader[c++];
Dic["P1896_13_201"]=DataReader[c++];
Dic["P1896_13_202"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
Dic["P1896_13_177"]=DataReader[c++];
Dic["P1896_13_178"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
Dic["P1896_13_203"]=DataReader[c++];
Dic["P1896_13_179"]=DataReader[c++];
Dic["P1896_13_204"]=DataReader[c++];
Dic["P1896_13_205"]=DataReader[c++];
Dic["P1896_13_180"]=DataReader[c++];
Dic["P1896_13_181"]=DataReader[c++];
Dic["P1896_13_182"]=DataReader[c++];
Dic["P1896_13_183"]=DataReader[c++];
Dic["P1896_13_184"]=DataReader[c++];
Dic["P1896_13_185"]=DataReader[c++];
Dic["P1896_13_206"]=DataReader[c++];
Dic["P1896_13_187"]=DataReader[c++];
Dic["P1896_13_190"]=DataReader[c++];
Dic["P1896_13_188"]=DataReader[c++];
Dic["P1896_13_189"]=DataReader[c++];
Dic["P1896_13_207"]=DataReader[c++];
Dic["P1896_13_208"]=DataReader[c++];
Dic["P1896_13_191"]=DataReader[c++];
Dic["P1896_13_192"]=DataReader[c++];
Dic["P1896_13_193"]=DataReader[c++];
Dic["P1896_13_194"]=DataReader[c++];
Dic["P1896_13_195"]=DataReader[c++];
Dic["P1896_13_196"]=DataReader[c++];
Dic["P1896_13_197"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
Dic["P1896_13_198"]=DataReader[c++];
Dic["P1896_13_199"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
// The reader is closed before returning so the next command on the shared Command can execute.
DataReader.Close();
return Dic; 
}
/// <summary>
/// Create a new record with parameters
/// </summary>
public void Add(Dictionary<string,object> item) {
// The language marker goes into the caller's own dictionary, so the caller sees the extra key
// afterwards. Dictionary.Add throws ArgumentException if the item already holds P1896_13_200. With
// Lang "en" the stored value is "|en|".
Command.Parameters.Clear();
// Load multilanguage properties
item.Add("P1896_13_200","|"+Lang+"|");
StringBuilder strColumn=new StringBuilder();
StringBuilder strValue=new StringBuilder();
// Both builders are handed to PrepareParameters together with the item, and their text then forms
// the column list and the value list of the INSERT.
PrepareParameters(strColumn,strValue,item);
Command.CommandText="INSERT INTO "+MapTable("O1896_13")+"("+strColumn+") VALUES("+strValue+")";
Command.ExecuteNonQuery();
}
/// <summary>
/// Update a record with parameters
/// </summary>
public void Modify(int id,Dictionary<string,object> changes) {
// The id is bound here only for the language lookup, and it is cleared again before the UPDATE is
// assembled.
Command.Parameters.Clear();
Command.Parameters.Add("@P1896_13_156",MapType("P1896_13_156")).Value = id;
// Multilanguage properties processing
Command.CommandText="SELECT "+MapColumn("P1896_13_200")+" FROM "+MapTable("O1896_13")+" WHERE "+MapColumn("P1896_13_156")+"=?";
// Convert.ToString turns a null scalar, which means no row, into an empty string, so Contains does
// not throw. Example: the stored value "|en|" with Lang "fr" lacks "|fr|", so the new value is
// "|en|fr|".
string strLanguages=Convert.ToString(Command.ExecuteScalar());
// Only a missing language is appended, so repeated edits in one language leave the list unchanged.
// changes.Add throws if the caller already supplied P1896_13_200.
if (!strLanguages.Contains("|"+this.Lang+"|"))
changes.Add("P1896_13_200",strLanguages+Lang+"|");
StringBuilder strColumn = new StringBuilder("UPDATE "+this.MapTable("O1896_13")+" SET ");
// The lookup's parameter is dropped so the list is empty when PrepareParameters builds the SET
// part.
Command.Parameters.Clear();
PrepareParameters(strColumn, changes);
// The id is added only after PrepareParameters has run, because OleDb matches parameters to ?
// marks in order and the WHERE ? comes last in the text.
Command.Parameters.Add("@P1896_13_156", MapType("P1896_13_156")).Value = id;
Command.CommandText=strColumn + " WHERE "+MapColumn("P1896_13_156")+"=?";
Command.ExecuteNonQuery();
}
/// <summary>
/// Delete a record with line id
/// </summary>
public void Delete(int id) {
// Removes the row with this integer key. An id that matches nothing affects zero rows and raises
// no error.
Command.CommandText="DELETE FROM "+MapTable("O1896_13")+" WHERE "+MapColumn("P1896_13_156")+"=?";
Command.Parameters.Clear();
Command.Parameters.Add("@P1896_13_156",MapType("P1896_13_156")).Value = id;
Command.ExecuteNonQuery();
}
/// <summary>
/// Get List
/// </summary>
public System.Data.DataTable List(int page,int pageSize,string condition,string sort) {
// List columns to return
System.Data.DataTable dt = new System.Data.DataTable();
// The DataTable columns are keyed by the unmapped names, take their types from MapCSType, and
// follow the same order as the SELECT list below.
dt.Columns.Add("P1896_13_155",MapCSType("P1896_13_155"));
dt.Columns.Add("P1896_13_156",MapCSType("P1896_13_156"));
dt.Columns.Add("P1896_13_157",MapCSType("P1896_13_157"));
dt.Columns.Add("P1896_13_158",MapCSType("P1896_13_158"));
dt.Columns.Add("P1896_13_159",MapCSType("P1896_13_159"));
dt.Columns.Add("P1896_13_160",MapCSType("P1896_13_160"));
dt.Columns.Add("P1896_13_161",MapCSType("P1896_13_161"));
dt.Columns.Add("P1896_13_162",MapCSType("P1896_13_162"));
dt.Columns.Add("P1896_13_163",MapCSType("P1896_13_163"));
dt.Columns.Add("P1896_13_164",MapCSType("P1896_13_164"));
dt.Columns.Add("P1896_13_165",MapCSType("P1896_13_165"));
dt.Columns.Add("P1896_13_166",MapCSType("P1896_13_166"));
dt.Columns.Add("P1896_13_167",MapCSType("P1896_13_167"));
dt.Columns.Add("P1896_13_168",MapCSType("P1896_13_168"));
dt.Columns.Add("P1896_13_169",MapCSType("P1896_13_169"));
dt.Columns.Add("P1896_13_170",MapCSType("P1896_13_170"));
dt.Columns.Add("P1896_13_171",MapCSType("P1896_13_171"));
dt.Columns.Add("P1896_13_172",MapCSType("P1896_13_172"));
dt.Columns.Add("P1896_13_173",MapCSType("P1896_13_173"));
dt.Columns.Add("P1896_13_174",MapCSType("P1896_13_174"));
dt.Columns.Add("P1896_13_175",MapCSType("P1896_13_175"));
dt.Columns.Add("P1896_13_176",MapCSType("P1896_13_176"));
dt.Columns.Add("P1896_13_201",MapCSType("P1896_13_201"));
dt.Columns.Add("P1896_13_202",MapCSType("P1896_13_202"));
dt.Columns.Add("P1896_13_177",MapCSType("P1896_13_177"));
dt.Columns.Add("P1896_13_178",MapCSType("P1896_13_178"));
dt.Columns.Add("P1896_13_203",MapCSType("P1896_13_203"));
dt.Columns.Add("P1896_13_179",MapCSType("P1896_13_179"));
dt.Columns.Add("P1896_13_204",MapCSType("P1896_13_204"));
dt.Columns.Add("P1896_13_205",MapCSType("P1896_13_205"));
dt.Columns.Add("P1896_13_180",MapCSType("P1896_13_180"));
dt.Columns.Add("P1896_13_181",MapCSType("P1896_13_181"));
dt.Columns.Add("P1896_13_182",MapCSType("P1896_13_182"));
dt.Columns.Add("P1896_13_183",MapCSType("P1896_13_183"));
dt.Columns.Add("P1896_13_184",MapCSType("P1896_13_184"));
dt.Columns.Add("P1896_13_185",MapCSType("P1896_13_185"));
dt.Columns.Add("P1896_13_206",MapCSType("P1896_13_206"));
dt.Columns.Add("P1896_13_187",MapCSType("P1896_13_187"));
dt.Columns.Add("P1896_13_190",MapCSType("P1896_13_190"));
dt.Columns.Add("P1896_13_188",MapCSType("P1896_13_188"));
dt.Columns.Add("P1896_13_189",MapCSType("P1896_13_189"));
dt.Columns.Add("P1896_13_207",MapCSType("P1896_13_207"));
dt.Columns.Add("P1896_13_208",MapCSType("P1896_13_208"));
dt.Columns.Add("P1896_13_191",MapCSType("P1896_13_191"));
dt.Columns.Add("P1896_13_192",MapCSType("P1896_13_192"));
dt.Columns.Add("P1896_13_193",MapCSType("P1896_13_193"));
dt.Columns.Add("P1896_13_194",MapCSType("P1896_13_194"));
dt.Columns.Add("P1896_13_195",MapCSType("P1896_13_195"));
dt.Columns.Add("P1896_13_196",MapCSType("P1896_13_196"));
dt.Columns.Add("P1896_13_197",MapCSType("P1896_13_197"));
dt.Columns.Add("P1896_13_198",MapCSType("P1896_13_198"));
dt.Columns.Add("P1896_13_199",MapCSType("P1896_13_199"));

Command.Parameters.Clear();
StringBuilder strWhere = new StringBuilder();
// Condition processing
if (!string.IsNullOrEmpty(condition)) {
// With a caller condition, the language filter is joined to it by AND and the condition is wrapped
// in parentheses, so an OR inside it stays within the filter. ParseCondition then processes the
// whole WHERE text in place.
strWhere.Append(" WHERE P1896_13_200 LIKE '%|"+Lang+"|%' AND ");
strWhere.Append("("+condition+")");
ParseCondition(strWhere);
}
else 
strWhere.Append(" WHERE "+MapColumn("P1896_13_200")+" LIKE '%|"+Lang+"|%'");
// Sort processing
if (!String.IsNullOrEmpty(sort)) 
sort=" ORDER BY "+ParseSort(sort);
else 
sort=" ORDER BY "+MapColumn("P1896_13_156")+" DESC";
// Without a sort, rows come in descending P1896_13_156 order. When page and pageSize are both
// positive, TOP page*pageSize fetches every row up to the end of the requested page, and the
// earlier rows are skipped in the loop below. Example: page 3 with pageSize 20 sends TOP 60.
StringBuilder strb = new StringBuilder("SELECT");
// Only retrieve limited count records
if (page > 0 && pageSize > 0) 
strb.Append(" TOP "+ (page * pageSize));
strb.Append(" "+MapColumn("P1896_13_155"));
strb.Append(","+MapColumn("P1896_13_156"));
strb.Append(","+MapColumn("P1896_13_157"));
strb.Append(","+MapColumn("P1896_13_158"));
strb.Append(","+MapColumn("P1896_13_159"));
strb.Append(","+MapColumn("P1896_13_160"));
strb.Append(","+MapColumn("P1896_13_161"));
strb.Append(","+MapColumn("P1896_13_162"));
strb.Append(","+MapColumn("P1896_13_163"));
strb.Append(","+MapColumn("P1896_13_164"));
strb.Append(","+MapColumn("P1896_13_165"));
strb.Append(","+MapColumn("P1896_13_166"));
strb.Append(","+MapColumn("P1896_13_167"));
strb.Append(","+MapColumn("P1896_13_168"));
strb.Append(","+MapColumn("P1896_13_169"));
strb.Append(","+MapColumn("P1896_13_170"));
strb.Append(","+MapColumn("P1896_13_171"));
strb.Append(","+MapColumn("P1896_13_172"));
strb.Append(","+MapColumn("P1896_13_173"));
strb.Append(","+MapColumn("P1896_13_174"));
strb.Append(","+MapColumn("P1896_13_175"));
strb.Append(","+MapColumn("P1896_13_176"));
strb.Append(","+MapColumn("P1896_13_201"));
strb.Append(","+MapColumn("P1896_13_202"));
strb.Append(","+MapColumn("P1896_13_177"));
strb.Append(","+MapColumn("P1896_13_178"));
strb.Append(","+MapColumn("P1896_13_203"));
strb.Append(","+MapColumn("P1896_13_179"));
strb.Append(","+MapColumn("P1896_13_204"));
strb.Append(","+MapColumn("P1896_13_205"));
strb.Append(","+MapColumn("P1896_13_180"));
strb.Append(","+MapColumn("P1896_13_181"));
strb.Append(","+MapColumn("P1896_13_182"));
strb.Append(","+MapColumn("P1896_13_183"));
strb.Append(","+MapColumn("P1896_13_184"));
strb.Append(","+MapColumn("P1896_13_185"));
strb.Append(","+MapColumn("P1896_13_206"));
strb.Append(","+MapColumn("P1896_13_187"));
strb.Append(","+MapColumn("P1896_13_190"));
strb.Append(","+MapColumn("P1896_13_188"));
strb.Append(","+MapColumn("P1896_13_189"));
strb.Append(","+MapColumn("P1896_13_207"));
strb.Append(","+MapColumn("P1896_13_208"));
strb.Append(","+MapColumn("P1896_13_191"));
strb.Append(","+MapColumn("P1896_13_192"));
strb.Append(","+MapColumn("P1896_13_193"));
strb.Append(","+MapColumn("P1896_13_194"));
strb.Append(","+MapColumn("P1896_13_195"));
strb.Append(","+MapColumn("P1896_13_196"));
strb.Append(","+MapColumn("P1896_13_197"));
strb.Append(","+MapColumn("P1896_13_198"));
strb.Append(","+MapColumn("P1896_13_199"));
strb.Append(" FROM "+MapTable("O1896_13"));
strb.Append(strWhere+sort);
Command.CommandText = strb.ToString();
// recordCounter counts the rows skipped before the page, and recordcounter counts the rows added
// to the table. Their names differ only in case.
int recordCounter=0;
// Record count to return
int recordcounter=0;
// Point to the first record being return
int startcounter=(page - 1) * pageSize;
DataReader=Command.ExecuteReader();
while(DataReader.Read()) {
// A pageSize of -1 turns off both the skip and the stop, and TOP is left out as well, so every
// matching row is returned.
if (pageSize != -1) {
// Continuing the example, startcounter is (3-1)*20 = 40, so rows 1 to 40 are skipped, rows 41 to
// 60 are added, and the loop breaks once 20 rows are in. With page 0 and a positive pageSize,
// startcounter is negative and no TOP is sent, so the first pageSize rows are taken.
if (recordCounter < startcounter) {
recordCounter++;
continue;
}
else if (recordcounter == pageSize)
break;
}
System.Data.DataRow dr=dt.NewRow();
int c=0;
dr["P1896_13_155"]=DataReader[c++];
dr["P1896_13_156"]=DataReader[c++];
dr["P1896_13_157"]=DataReader[c++];
dr["P1896_13_158"]=DataReader[c++];
// As in Get, these five Guid columns turn a database NULL into Guid.Empty.
dr["P1896_13_159"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
dr["P1896_13_160"]=DataReader[c++];
dr["P1896_13_161"]=DataReader[c++];
dr["P1896_13_162"]=DataReader[c++];
dr["P1896_13_163"]=DataReader[c++];
dr["P1896_13_164"]=DataReader[c++];
dr["P1896_13_165"]=DataReader[c++];
dr["P1896_13_166"]=DataReader[c++];
dr["P1896_13_167"]=DataReader[c++];
dr["P1896_13_168"]=DataReader[c++];
dr["P1896_13_169"]=DataReader[c++];
dr["P1896_13_170"]=DataReader[c++];
dr["P1896_13_171"]=DataReader[c++];
dr["P1896_13_172"]=DataReader[c++];
dr["P1896_13_173"]=DataReader[c++];
dr["P1896_13_174"]=DataReader[c++];
dr["P1896_13_175"]=DataReader[c++];
dr["P1896_13_176"]=DataReader[c++];
dr["P1896_13_201"]=DataReader[c++];
dr["P1896_13_202"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
dr["P1896_13_177"]=DataReader[c++];
dr["P1896_13_178"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
dr["P1896_13_203"]=DataReader[c++];
dr["P1896_13_179"]=DataReader[c++];
dr["P1896_13_204"]=DataReader[c++];
dr["P1896_13_205"]=DataReader[c++];
dr["P1896_13_180"]=DataReader[c++];
dr["P1896_13_181"]=DataReader[c++];
dr["P1896_13_182"]=DataReader[c++];
dr["P1896_13_183"]=DataReader[c++];
dr["P1896_13_184"]=DataReader[c++];
dr["P1896_13_185"]=DataReader[c++];
dr["P1896_13_206"]=DataReader[c++];
dr["P1896_13_187"]=DataReader[c++];
dr["P1896_13_190"]=DataReader[c++];
dr["P1896_13_188"]=DataReader[c++];
dr["P1896_13_189"]=DataReader[c++];
dr["P1896_13_207"]=DataReader[c++];
dr["P1896_13_208"]=DataReader[c++];
dr["P1896_13_191"]=DataReader[c++];
dr["P1896_13_192"]=DataReader[c++];
dr["P1896_13_193"]=DataReader[c++];
dr["P1896_13_194"]=DataReader[c++];
dr["P1896_13_195"]=DataReader[c++];
dr["P1896_13_196"]=DataReader[c++];
dr["P1896_13_197"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
dr["P1896_13_198"]=DataReader[c++];
dr["P1896_13_199"]=DataReader[c]==DBNull.Value?Guid.Empty:DataReader[c];c++;
dt.Rows.Add(dr);
recordcounter++;
}
// The reader is closed before the table is returned so the shared Command is free again.
DataReader.Close();
return dt;
}


/// <summary>
/// Count the record before limited
/// </summary>
public int GetRecordCount(string condition) {
// Builds the same WHERE clause as List, without TOP or ORDER BY, so the total counts the set that
// List pages through. Convert.ToInt32 turns the scalar into an int.
Command.Parameters.Clear();
System.Text.StringBuilder strWhere=new System.Text.StringBuilder();
if (!string.IsNullOrEmpty(condition)) {
strWhere.Append(" WHERE P1896_13_200 LIKE '%|"+Lang+"|%' AND ");
strWhere.Append("("+condition+")");
ParseCondition(strWhere);
}
else 
strWhere.Append(" WHERE "+MapColumn("P1896_13_200")+" LIKE '%|"+Lang+"|%'");
Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O1896_13")+strWhere;
return Convert.ToInt32(Command.ExecuteScalar());
}
#endregion
#region " Custom "
#endregion
}
}
