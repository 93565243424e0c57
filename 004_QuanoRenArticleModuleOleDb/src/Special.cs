/*
 * Reads and writes records of the table mapped from O2194_9 through the Command and DataReader
 * inherited from OleDbBase, building OleDb SQL from names passed through MapTable, MapColumn and
 * MapType. Each method clears and refills the one shared Command's parameter list, so calls must
 * not overlap. Parameters are positional ? marks and must be added in the order their marks appear
 * in the SQL. Each record keeps a pipe-delimited language list in P2194_9_128: Add seeds it with
 * Lang, Modify appends Lang when it is missing, and List and GetRecordCount return only rows whose
 * list contains Lang.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QuanoRen.ArticleModule.Dal;
 
namespace QuanoRen.ArticleModule.OleDb{
   /// <summary>
   /// Implements both ISpecial and IDalBase; the explicit IDalBase.CheckRight at the end forwards
   /// to the base class property.
   /// </summary>
   public class Special:OleDbBase,ISpecial,IDalBase
   {
       public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add( "@P2194_9_116" , MapType("P2194_9_116")).Value=guid;
            Command.CommandText="SELECT "+MapColumn("P2194_9_117")+" FROM "+MapTable("O2194_9")+" WHERE "+MapColumn("P2194_9_116")+"=?"; 
            // ExecuteScalar yields null when no row matches, which is reported as 0 rather than an
            // exception.
            var obj=Command.ExecuteScalar();
            if(obj==null) return 0;
            return (int)obj;
        }
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add( "@P2194_9_117" , MapType("P2194_9_117")).Value=id;
            Command.CommandText="SELECT "+MapColumn("P2194_9_116")+" FROM "+MapTable("O2194_9")+" WHERE "+MapColumn("P2194_9_117")+"=?"; 
            // When no row matches, Guid.Empty is returned so callers can test for absence without
            // catching.
            var obj=Command.ExecuteScalar();
            if(obj==null) return Guid.Empty;
            return (Guid)obj;
        }
    public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // Get copies reader columns by position below, so the order of these appended columns
            // must match the order of the copies.
            System.Text.StringBuilder sql=new System.Text.StringBuilder("SELECT TOP 1");
            sql.Append(" "+MapColumn("P2194_9_116"));
            sql.Append(","+MapColumn("P2194_9_117"));
            sql.Append(","+MapColumn("P2194_9_118",Lang));
            sql.Append(","+MapColumn("P2194_9_119"));
            sql.Append(","+MapColumn("P2194_9_120"));
            sql.Append(","+MapColumn("P2194_9_126",Lang));
            sql.Append(","+MapColumn("P2194_9_127",Lang));
            sql.Append(","+MapColumn("P2194_9_121"));
            sql.Append(","+MapColumn("P2194_9_122"));
            sql.Append(","+MapColumn("P2194_9_123"));
            sql.Append(","+MapColumn("P2194_9_124"));
            sql.Append(","+MapColumn("P2194_9_125"));
            sql.Append(","+MapColumn("P2194_9_136"));
            sql.Append(","+MapColumn("P2194_9_135"));
            sql.Append(","+MapColumn("P2194_9_137"));
            sql.Append(" FROM "+MapTable("O2194_9"));
            bool found=false;
            // A string id is first tried as a P2194_9_123 value; only if that finds nothing is it
            // reinterpreted as a Guid or a numeric P2194_9_117 value.
            if(id is string){
                // The WHERE is joined onto a new string here, so sql itself stays without a WHERE
                // and can still be extended in the fallback path below.
                Command.CommandText=sql+" WHERE "+MapColumn("P2194_9_123")+"=?";
                Command.Parameters.Clear();
                Command.Parameters.Add( "@P2194_9_123" , MapType("P2194_9_123")).Value=id;
                DataReader=Command.ExecuteReader();
                if(!DataReader.HasRows){
                    DataReader.Close();
                    // Accepts 32 hex digits with optional braces and optional hyphens; a
                    // digits-only string stays a string and falls through to the P2194_9_117
                    // lookup, and anything else returns null.
                    if(System.Text.RegularExpressions.Regex.IsMatch(id.ToString(),@"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                        id=new Guid(id.ToString());
                    else if(!System.Text.RegularExpressions.Regex.IsMatch(id.ToString(),@"^\d+$"))
                        return null;
                }else found=true;
            }
            // Skipped when the P2194_9_123 lookup already found a row; the reader from that query
            // is still open and is read at the shared Read below.
            if(!found){
            if(id is Guid){
                    sql.Append(" WHERE "+MapColumn("P2194_9_116")+"=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2194_9_116" , MapType("P2194_9_116")).Value=id;
            }else{
                    sql.Append(" WHERE "+MapColumn("P2194_9_117")+"=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2194_9_117" , MapType("P2194_9_117")).Value=id;
            }
            Command.CommandText = sql.ToString();
            DataReader = Command.ExecuteReader();
            if(!DataReader.HasRows){
                DataReader.Close();
                return null;
            }
            }
            // Only the first row is used even though the P2194_9_123 lookup itself has no TOP
            // limit.
            DataReader.Read();
            int n=0;
            item["P2194_9_116"]=DataReader[n++];
            item["P2194_9_117"]=DataReader[n++];
            item["P2194_9_118"]=DataReader[n++];
            item["P2194_9_119"]=DataReader[n++];
            item["P2194_9_120"]=DataReader[n++];
            item["P2194_9_126"]=DataReader[n++];
            item["P2194_9_127"]=DataReader[n++];
            item["P2194_9_121"]=DataReader[n++];
            item["P2194_9_122"]=DataReader[n++];
            // A null P2194_9_123 falls back to column 1, the P2194_9_117 value; for example a row
            // with P2194_9_117 = 42 and no P2194_9_123 yields "P2194_9_123" = 42.
            item["P2194_9_123"]=DataReader[n]==DBNull.Value?DataReader[1]:DataReader[n];n++;
            item["P2194_9_124"]=DataReader[n++];
            item["P2194_9_125"]=DataReader[n++];
            item["P2194_9_136"]=DataReader[n++];
            item["P2194_9_135"]=DataReader[n++];
            item["P2194_9_137"]=DataReader[n++];
            DataReader.Close();
            return item;
        }
public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // This writes into the caller's dictionary, and Dictionary.Add throws if the caller
            // already supplied P2194_9_128.
            item.Add("P2194_9_128","|"+Lang+"|");
            var fieldSb=new System.Text.StringBuilder();
            var valueSb=new System.Text.StringBuilder();
            PrepareParameters(fieldSb,valueSb,item);
            // The two builders filled by PrepareParameters become the column list and the value
            // list of the INSERT.
            Command.CommandText = "INSERT INTO " + MapTable("O2194_9") + "("+fieldSb+") VALUES("+valueSb+")";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Updates a special to storage.
        /// </summary>
        /// <param name="id">Special ID.</param>
        /// <param name="changes">A dictionary of changes with database columns' names as keys.</param>
public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
                string guidSets=null;
                // Only this key carries the Lang suffix; its value is mirrored into the
                // language-mapped P2194_2_134 column, while the four keys below map one-to-one to
                // P2194_2_129 through P2194_2_132.
                if(changes.ContainsKey("P2194_9_118"+Lang)){
                    Command.Parameters.Add("@P2194_2_134", MapType("P2194_2_134")).Value=changes["P2194_9_118"+Lang];
                    guidSets=MapColumn("P2194_2_134",Lang)+"=?";
                }if(changes.ContainsKey("P2194_9_121")){
                    Command.Parameters.Add("@P2194_2_129", MapType("P2194_2_129")).Value=changes["P2194_9_121"];
                    if(guidSets!=null)guidSets+=",";
                    guidSets+=MapColumn("P2194_2_129")+"=?";
                }if(changes.ContainsKey("P2194_9_122")){
                    Command.Parameters.Add("@P2194_2_130", MapType("P2194_2_130")).Value=changes["P2194_9_122"];
                    if(guidSets!=null)guidSets+=",";
                    guidSets+=MapColumn("P2194_2_130")+"=?";
                }if(changes.ContainsKey("P2194_9_123")){
                    Command.Parameters.Add("@P2194_2_131", MapType("P2194_2_131")).Value=changes["P2194_9_123"];
                    if(guidSets!=null)guidSets+=",";
                    guidSets+=MapColumn("P2194_2_131")+"=?";
                }if(changes.ContainsKey("P2194_9_124")){
                    Command.Parameters.Add("@P2194_2_132", MapType("P2194_2_132")).Value=changes["P2194_9_124"];
                    if(guidSets!=null)guidSets+=",";
                    guidSets+=MapColumn("P2194_2_132")+"=?";
                }if(guidSets!=null){
                    // The id is an int, so it is joined into the text directly instead of being
                    // bound to a ? mark.
                    Command.CommandText="SELECT TOP 1 "+MapColumn("P2194_9_116")+" FROM "+MapTable("O2194_9")+" WHERE "+MapColumn("P2194_9_117")+"="+id;
                    // The P2194_9_116 value of this record becomes the last parameter, matching
                    // the trailing ? of the O2194_2 UPDATE after all the SET marks.
                    Command.Parameters.Add( "@P2194_2_133" , MapType("P2194_2_133")).Value=Command.ExecuteScalar();
                    Command.CommandText="UPDATE "+MapTable("O2194_2")+" SET "+guidSets+" WHERE " + MapColumn("P2194_2_133") + "=?";
                    Command.ExecuteNonQuery();
                }
                Command.Parameters.Clear();
                Command.Parameters.Add( "@P2194_9_117" , MapType("P2194_9_117")).Value=id;
                Command.CommandText="SELECT "+MapColumn("P2194_9_128")+" FROM "+MapTable("O2194_9")+" WHERE "+MapColumn("P2194_9_117")+"=?"; 
                // Convert.ToString turns a null result into an empty string, so Contains below
                // does not throw when no row exists.
                string langs=Convert.ToString(Command.ExecuteScalar());
                // For example langs "|en|" and Lang "fr" give "|en|fr|"; like Add, this writes
                // into the caller's dictionary and throws if it already holds P2194_9_128.
                if(!langs.Contains("|"+Lang+"|"))
                    changes.Add("P2194_9_128",langs+Lang+"|");
                System.Text.StringBuilder sql=new System.Text.StringBuilder("UPDATE " + MapTable("O2194_9") + " SET ");
                Command.Parameters.Clear();
            // The id parameter is added after PrepareParameters so it lines up with the ? of the
            // WHERE appended last.
            PrepareParameters(sql,changes);Command.Parameters.Add( "@P2194_9_117" , MapType("P2194_9_117")).Value = id;
            sql.Append(" WHERE " + MapColumn("P2194_9_117") + "=?");
            Command.CommandText = sql.ToString();
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Deletes a special from storage.
        /// </summary>
        /// <param name="id">Special ID.</param>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add( "@P2194_9_117" , MapType("P2194_9_117")).Value=id;
            // Deletes only the O2194_9 row; no O2194_2 rows are touched here.
            System.Text.StringBuilder sql=new System.Text.StringBuilder("DELETE FROM "+MapTable("O2194_9")+" WHERE "+MapColumn("P2194_9_117")+"=?");
            Command.CommandText=sql.ToString();
            Command.ExecuteNonQuery();
        }
        public DataTable List(int page, int pageSize, string condition, string sort) {
            // The table holds 13 columns; P2194_9_126 and P2194_9_127, which Get returns, are not
            // selected here.
            var t = new DataTable();
            t.Columns.Add("P2194_9_116",MapCSType("P2194_9_116"));
            t.Columns.Add("P2194_9_117",MapCSType("P2194_9_117"));
            t.Columns.Add("P2194_9_118",MapCSType("P2194_9_118"));
            t.Columns.Add("P2194_9_119",MapCSType("P2194_9_119"));
            t.Columns.Add("P2194_9_120",MapCSType("P2194_9_120"));
            t.Columns.Add("P2194_9_121",MapCSType("P2194_9_121"));
            t.Columns.Add("P2194_9_122",MapCSType("P2194_9_122"));
            t.Columns.Add("P2194_9_123",MapCSType("P2194_9_123"));
            t.Columns.Add("P2194_9_124",MapCSType("P2194_9_124"));
            t.Columns.Add("P2194_9_125",MapCSType("P2194_9_125"));
            t.Columns.Add("P2194_9_136",MapCSType("P2194_9_136"));
            t.Columns.Add("P2194_9_135",MapCSType("P2194_9_135"));
            t.Columns.Add("P2194_9_137",MapCSType("P2194_9_137"));
            Command.Parameters.Clear();
            var where = new System.Text.StringBuilder();
            // With a condition, the whole WHERE, including the language filter written with the
            // raw column name, is handed to ParseCondition to rewrite in place.
            if (!string.IsNullOrEmpty(condition)) {
                where.Append(" WHERE P2194_9_128 LIKE '%|"+Lang+"|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where,"");
            }else where.Append(" WHERE "+MapColumn("P2194_9_128")+" LIKE '%|"+Lang+"|%'");
            if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort,"");
            else sort = " ORDER BY "+MapColumn("P2194_9_117")+" DESC";
            var query = new System.Text.StringBuilder("SELECT");
            // TOP fetches every row up to the end of the requested page; for page 3 and pageSize
            // 10 that is TOP 30.
            if (page > 0 && pageSize > 0) query.Append(" TOP " + (page * pageSize));
            query.Append(" "+MapColumn("P2194_9_116"));
            query.Append(","+MapColumn("P2194_9_117"));
            query.Append(","+MapColumn("P2194_9_118",Lang));
            query.Append(","+MapColumn("P2194_9_119"));
            query.Append(","+MapColumn("P2194_9_120"));
            query.Append(","+MapColumn("P2194_9_121"));
            query.Append(","+MapColumn("P2194_9_122"));
            query.Append(","+MapColumn("P2194_9_123"));
            query.Append(","+MapColumn("P2194_9_124"));
            query.Append(","+MapColumn("P2194_9_125"));
            query.Append(","+MapColumn("P2194_9_136"));
            query.Append(","+MapColumn("P2194_9_135"));
            query.Append(","+MapColumn("P2194_9_137"));
            query.Append(" FROM " + MapTable("O2194_9"));
            query.Append(where + sort);
            Command.CommandText = query.ToString();
            int ii = 0;
            int i = 0;
            // Number of leading rows to skip; for page 3 and pageSize 10, s is 20, so rows 21 to
            // 30 are kept.
            int s = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read()) {
                // Skipping and stopping apply unless page or pageSize is -1, in which case every
                // fetched row is kept.
                if (page != -1 && pageSize != -1) {
                    if (ii < s) {
                        ii += 1;
                        continue;
                    }else if (i == pageSize) break;
                }
                DataRow dr = t.NewRow();
                int n=0;
                dr["P2194_9_116"]=DataReader[n++];
                dr["P2194_9_117"]=DataReader[n++];
                dr["P2194_9_118"]=DataReader[n++];
                dr["P2194_9_119"]=DataReader[n++];
                dr["P2194_9_120"]=DataReader[n++];
                dr["P2194_9_121"]=DataReader[n++];
                dr["P2194_9_122"]=DataReader[n++];
                // As in Get, a null P2194_9_123 is replaced by the row's P2194_9_117 value at
                // column 1.
                dr["P2194_9_123"]=DataReader[n]==DBNull.Value?DataReader[1]:DataReader[n];n++;
                dr["P2194_9_124"]=DataReader[n++];
                dr["P2194_9_125"]=DataReader[n++];
                dr["P2194_9_136"]=DataReader[n++];
                dr["P2194_9_135"]=DataReader[n++];
                dr["P2194_9_137"]=DataReader[n++];
                t.Rows.Add(dr);
                i += 1;
            }
            DataReader.Close();
            return t;
        }
                            /// <summary>
        /// Gathers count of all records that matches given condition.
        /// </summary>
        /// <param name="condition">Filter expression.</param>
        /// <returns>Count of all records that matches given condition.</returns>
        public  int GetRecordCount(string condition){
            Command.Parameters.Clear();
            var where = new System.Text.StringBuilder();
            // Built the same way as in List, so the count matches the rows List can page through
            // for the same condition.
            if (!string.IsNullOrEmpty(condition)) {
                where.Append(" WHERE P2194_9_128 LIKE '%|"+Lang+"|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where,"");
            }else where.Append(" WHERE "+MapColumn("P2194_9_128")+" LIKE '%|"+Lang+"|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2194_9")+where;
            // Convert.ToInt32 is used because the provider may return COUNT(*) as a type other
            // than int.
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        bool IDalBase.CheckRight {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
