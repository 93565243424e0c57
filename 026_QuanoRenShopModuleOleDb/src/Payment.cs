/*
 * Reads and writes rows of the table MapTable maps from "O1896_19" over OLE DB, in the same way as
 * Feedback. The Guid key is P1896_19_307, the integer key is P1896_19_308, and the pipe-delimited
 * language list is P1896_19_325. Get and List inner-join the table for "O1896_13" as o on
 * o.P1896_13_155 = d.P1896_19_309 and return its P1896_13_157 and P1896_13_158 under the keys
 * P1896_19_326 and P1896_19_327. All methods share the inherited Command, so each call clears the
 * parameters before it binds new ones. Add seeds the language list, Modify extends it, and List
 * and GetRecordCount filter on Lang.
 */
using System;
using System.Data;
using System.Text;
using System.Data.OleDb;
using System.Collections.Generic;
using QuanoRen.ShopModule;
using QuanoRen.ShopModule.Dal;

namespace QuanoRen.ShopModule.OleDb
{
  /// <summary>
  /// Data access for one table plus a joined lookup, implementing IPayment on the shared OleDbBase
  /// command and helpers.
  /// </summary>
  public class Payment: OleDbBase,IPayment
  {
    //*****************获取内部标识*****************
    
    public int GetInnerIDFromGuid(Guid guid)
    {
      // The shared command may still hold parameters from another method; OLE DB matches each ? by
      // position, not by the @ name.
      Command.Parameters.Clear();
      Command.Parameters.Add("@P1896_19_307",MapType("P1896_19_307")).Value=guid;
      Command.CommandText="SELECT "+MapColumn("P1896_19_308")+" FROM "+MapTable("O1896_19")+" WHERE "+MapColumn("P1896_19_307")+"=?";
      object id=Command.ExecuteScalar();
      // A null scalar means no row has this Guid, reported as 0; the cast requires an int column.
      if(id==null) return 0;
      return (int)id;
    }

    public Guid GetGuidFromInnerID(object id)
    {
      Command.Parameters.Clear();
      Command.Parameters.Add("@P1896_19_308",MapType("P1896_19_308")).Value=id;
      Command.CommandText="SELECT "+MapColumn("P1896_19_307")+" FROM "+MapTable("O1896_19")+" WHERE "+MapColumn("P1896_19_308")+"=?";
      object guid=Command.ExecuteScalar();
      // No match yields Guid.Empty.
      if(guid==null) return Guid.Empty;
      return (Guid)guid;
    }

    //*****************生成业务方法*****************
    
    public Dictionary<string,object> Get(object id)
    {
      Dictionary<string,object> fields=new Dictionary<string,object>();
      // Every column is qualified with d or o because both tables are in the FROM. The order here
      // (310 before 309, then the two o columns) must match the ordinal reads below.
      StringBuilder strCmd=new StringBuilder("SELECT TOP 1");
      strCmd.Append(" d."+MapColumn("P1896_19_307"));
      strCmd.Append(",d."+MapColumn("P1896_19_308"));
      strCmd.Append(",d."+MapColumn("P1896_19_310"));
      strCmd.Append(",d."+MapColumn("P1896_19_309"));
      strCmd.Append(",d."+MapColumn("P1896_19_311"));
      strCmd.Append(",d."+MapColumn("P1896_19_312"));
      strCmd.Append(",d."+MapColumn("P1896_19_313"));
      strCmd.Append(",d."+MapColumn("P1896_19_314"));
      strCmd.Append(",d."+MapColumn("P1896_19_315"));
      strCmd.Append(",d."+MapColumn("P1896_19_316"));
      strCmd.Append(",d."+MapColumn("P1896_19_317"));
      strCmd.Append(",d."+MapColumn("P1896_19_318"));
      strCmd.Append(",d."+MapColumn("P1896_19_319"));
      strCmd.Append(",d."+MapColumn("P1896_19_320"));
      strCmd.Append(",d."+MapColumn("P1896_19_321"));
      strCmd.Append(",d."+MapColumn("P1896_19_322"));
      strCmd.Append(",d."+MapColumn("P1896_19_323"));
      strCmd.Append(",d."+MapColumn("P1896_19_324"));
      // These two come from the joined table, not from O1896_19.
      strCmd.Append(",o."+MapColumn("P1896_13_157"));
      strCmd.Append(",o."+MapColumn("P1896_13_158"));
      // Being an INNER JOIN, a row of O1896_19 with no match in O1896_13 is not returned, and Get
      // gives null for it.
      strCmd.Append(" FROM "+MapTable("O1896_19")+" AS d INNER JOIN "+MapTable("O1896_13")+" AS o ON o."+MapColumn("P1896_13_155")+"=d."+MapColumn("P1896_19_309"));
      // A Guid searches d.P1896_19_307; any other value is compared with d.P1896_19_308.
      if(id is Guid)
      {
        strCmd.Append(" WHERE d."+MapColumn("P1896_19_307")+"=?");
        Command.Parameters.Clear();
        Command.Parameters.Add("@P1896_19_307",MapType("P1896_19_307")).Value=id;
      }
      else
      {
        strCmd.Append(" WHERE d."+MapColumn("P1896_19_308")+"=?");
        Command.Parameters.Clear();
        Command.Parameters.Add("@P1896_19_308",MapType("P1896_19_308")).Value=id;
      }
      Command.CommandText=strCmd.ToString();
      DataReader=Command.ExecuteReader();
      // No row returns null after closing the reader, so the shared command stays usable.
      if(!DataReader.HasRows)
      {
        DataReader.Close();
        return null;
      }
      DataReader.Read();
      int i=0;
      fields["P1896_19_307"]=DataReader[i++];
      fields["P1896_19_308"]=DataReader[i++];
      fields["P1896_19_310"]=DataReader[i++];
      fields["P1896_19_309"]=DataReader[i++];
      fields["P1896_19_311"]=DataReader[i++];
      fields["P1896_19_312"]=DataReader[i++];
      fields["P1896_19_313"]=DataReader[i++];
      fields["P1896_19_314"]=DataReader[i++];
      fields["P1896_19_315"]=DataReader[i++];
      fields["P1896_19_316"]=DataReader[i++];
      fields["P1896_19_317"]=DataReader[i++];
      fields["P1896_19_318"]=DataReader[i++];
      fields["P1896_19_319"]=DataReader[i++];
      fields["P1896_19_320"]=DataReader[i++];
      fields["P1896_19_321"]=DataReader[i++];
      fields["P1896_19_322"]=DataReader[i++];
      fields["P1896_19_323"]=DataReader[i++];
      fields["P1896_19_324"]=DataReader[i++];
      // The joined P1896_13_157 and P1896_13_158 are stored under the keys P1896_19_326 and
      // P1896_19_327, which name no column that is read from d.
      fields["P1896_19_326"]=DataReader[i++];
      fields["P1896_19_327"]=DataReader[i++];
      DataReader.Close();
      return fields;
    }

    public void Add(Dictionary<string,object> item)
    {
      Command.Parameters.Clear();
      // Adds to the caller's dictionary; a P1896_19_325 key that is already present makes
      // Dictionary.Add throw. With Lang "en" the value is "|en|".
      item.Add("P1896_19_325","|"+Lang+"|");//添加应用程序自动添加的条件
      StringBuilder strCmdFields=new StringBuilder();
      StringBuilder strCmdValues=new StringBuilder();
      // Runs after the language entry is added, so the insert includes it.
      PrepareParameters(strCmdFields,strCmdValues,item);
      Command.CommandText="INSERT INTO "+MapTable("O1896_19")+"("+strCmdFields+") VALUES("+strCmdValues+")";
      Command.ExecuteNonQuery();
    }

    public void Modify(int id,Dictionary<string,object> changes)
    {
      //判断是否更新了当前语言的字段
      Command.Parameters.Clear();
      Command.Parameters.Add("@P1896_19_308",MapType("P1896_19_308")).Value=id;
      Command.CommandText="SELECT "+MapColumn("P1896_19_325")+" FROM "+MapTable("O1896_19")+" WHERE "+MapColumn("P1896_19_308")+"=?";
      // A null or DBNull scalar becomes an empty string here, keeping Contains below safe from
      // null.
      string langs=Convert.ToString(Command.ExecuteScalar());
      // Example: "|zh|" with Lang "en" becomes "|zh|en|"; a caller who already set P1896_19_325 in
      // changes makes Add throw.
      if(!langs.Contains("|"+Lang+"|")) changes.Add("P1896_19_325",langs+Lang+"|");//如果没有则添加语言条件
      //更新记录
      StringBuilder strCmdUpdate=new StringBuilder("UPDATE "+MapTable("O1896_19")+" SET ");
      Command.Parameters.Clear();
      // The SET parameters go in first and the id last, so the positional ? marks line up: the SET
      // values, then the WHERE id.
      PrepareParameters(strCmdUpdate,changes);
      Command.Parameters.Add("@P1896_19_308",MapType("P1896_19_308")).Value=id;
      Command.CommandText=strCmdUpdate+" WHERE "+MapColumn("P1896_19_308")+"=?";
      Command.ExecuteNonQuery();
    }

    public void Delete(int id)
    {
      // Deletes by inner id only; an unknown id affects no rows.
      Command.CommandText="DELETE FROM "+MapTable("O1896_19")+" WHERE "+MapColumn("P1896_19_308")+"=?";
      Command.Parameters.Clear();
      Command.Parameters.Add("@P1896_19_308",MapType("P1896_19_308")).Value=id;
      Command.ExecuteNonQuery();
    }

    public DataTable List(int page,int pageSize,string condition,string sort)
    {
      //初始化数据表
      DataTable table=new DataTable();
      // Columns are filled by ordinal below, in the same order as the SELECT, so these lists must
      // change together.
      table.Columns.Add("P1896_19_307",MapCSType("P1896_19_307"));
      table.Columns.Add("P1896_19_308",MapCSType("P1896_19_308"));
      table.Columns.Add("P1896_19_310",MapCSType("P1896_19_310"));
      table.Columns.Add("P1896_19_309",MapCSType("P1896_19_309"));
      table.Columns.Add("P1896_19_311",MapCSType("P1896_19_311"));
      table.Columns.Add("P1896_19_312",MapCSType("P1896_19_312"));
      table.Columns.Add("P1896_19_313",MapCSType("P1896_19_313"));
      table.Columns.Add("P1896_19_314",MapCSType("P1896_19_314"));
      table.Columns.Add("P1896_19_315",MapCSType("P1896_19_315"));
      table.Columns.Add("P1896_19_316",MapCSType("P1896_19_316"));
      table.Columns.Add("P1896_19_317",MapCSType("P1896_19_317"));
      table.Columns.Add("P1896_19_318",MapCSType("P1896_19_318"));
      table.Columns.Add("P1896_19_319",MapCSType("P1896_19_319"));
      table.Columns.Add("P1896_19_320",MapCSType("P1896_19_320"));
      table.Columns.Add("P1896_19_321",MapCSType("P1896_19_321"));
      table.Columns.Add("P1896_19_322",MapCSType("P1896_19_322"));
      table.Columns.Add("P1896_19_323",MapCSType("P1896_19_323"));
      table.Columns.Add("P1896_19_324",MapCSType("P1896_19_324"));
      table.Columns.Add("P1896_19_326",MapCSType("P1896_19_326"));
      table.Columns.Add("P1896_19_327",MapCSType("P1896_19_327"));
      //构造语句
      Command.Parameters.Clear();
      // The join text is built once and placed between FROM and the WHERE clause.
      string strOnCategory=" INNER JOIN "+MapTable("O1896_13")+" AS o ON o."+MapColumn("P1896_13_155")+"=d."+MapColumn("P1896_19_309");
      StringBuilder strCondition=new StringBuilder();
      // A caller condition is ANDed with the language filter and passed to ParseCondition with the
      // prefix "d".
      if(!string.IsNullOrEmpty(condition))
      {
        strCondition.Append(" WHERE P1896_19_325 LIKE '%|"+Lang+"|%' AND ");//添加语言筛选
        strCondition.Append("("+condition+")");
        ParseCondition(strCondition,"d");
      }
      else strCondition.Append(" WHERE d."+MapColumn("P1896_19_325")+" LIKE '%|"+Lang+"|%'");
      if(!string.IsNullOrEmpty(sort))
      {
        // A caller sort goes through ParseSort with the same "d" prefix.
        sort=" ORDER BY "+ParseSort(sort,"d");
      }
      else
      {
        // The default order is d.P1896_19_308 descending.
        sort=" ORDER BY d."+MapColumn("P1896_19_308")+" DESC";
      }
      // For page 2, pageSize 25 this emits TOP 50, enough rows to reach the end of that page;
      // non-positive values drop TOP.
      StringBuilder strCmd=new StringBuilder("SELECT"+(page>0&&pageSize>0?" TOP "+(page*pageSize):""));
      strCmd.Append(" d."+MapColumn("P1896_19_307"));
      strCmd.Append(",d."+MapColumn("P1896_19_308"));
      strCmd.Append(",d."+MapColumn("P1896_19_310"));
      strCmd.Append(",d."+MapColumn("P1896_19_309"));
      strCmd.Append(",d."+MapColumn("P1896_19_311"));
      strCmd.Append(",d."+MapColumn("P1896_19_312"));
      strCmd.Append(",d."+MapColumn("P1896_19_313"));
      strCmd.Append(",d."+MapColumn("P1896_19_314"));
      strCmd.Append(",d."+MapColumn("P1896_19_315"));
      strCmd.Append(",d."+MapColumn("P1896_19_316"));
      strCmd.Append(",d."+MapColumn("P1896_19_317"));
      strCmd.Append(",d."+MapColumn("P1896_19_318"));
      strCmd.Append(",d."+MapColumn("P1896_19_319"));
      strCmd.Append(",d."+MapColumn("P1896_19_320"));
      strCmd.Append(",d."+MapColumn("P1896_19_321"));
      strCmd.Append(",d."+MapColumn("P1896_19_322"));
      strCmd.Append(",d."+MapColumn("P1896_19_323"));
      strCmd.Append(",d."+MapColumn("P1896_19_324"));
      strCmd.Append(",o."+MapColumn("P1896_13_157"));
      strCmd.Append(",o."+MapColumn("P1896_13_158"));
      strCmd.Append(" FROM "+MapTable("O1896_19")+" AS d");
      strCmd.Append(strOnCategory+strCondition+sort);
      Command.CommandText=strCmd.ToString();
      //进行分页查询
      int iTotalRecords=0;
      int iCurrentCount=0;
      // Example: page 2, pageSize 25 gives startRecord 25, so rows 1 to 25 are skipped and 26 to
      // 50 are kept.
      int startRecord=(page-1)*pageSize;
      DataReader=Command.ExecuteReader();
      while(DataReader.Read())
      {
        // pageSize -1 disables paging here and TOP above, so every joined, filtered row is
        // returned.
        if(pageSize!=-1)
        {
          if(iTotalRecords<startRecord)
          {
            iTotalRecords+=1;
            continue;
          }
          // Leaves the loop once the page is full; the rest stay unread until Close.
          if(iCurrentCount==pageSize) break;
        }
        DataRow row=table.NewRow();
        int i=0;
        row["P1896_19_307"]=DataReader[i++];
        row["P1896_19_308"]=DataReader[i++];
        row["P1896_19_310"]=DataReader[i++];
        row["P1896_19_309"]=DataReader[i++];
        row["P1896_19_311"]=DataReader[i++];
        row["P1896_19_312"]=DataReader[i++];
        row["P1896_19_313"]=DataReader[i++];
        row["P1896_19_314"]=DataReader[i++];
        row["P1896_19_315"]=DataReader[i++];
        row["P1896_19_316"]=DataReader[i++];
        row["P1896_19_317"]=DataReader[i++];
        row["P1896_19_318"]=DataReader[i++];
        row["P1896_19_319"]=DataReader[i++];
        row["P1896_19_320"]=DataReader[i++];
        row["P1896_19_321"]=DataReader[i++];
        row["P1896_19_322"]=DataReader[i++];
        row["P1896_19_323"]=DataReader[i++];
        row["P1896_19_324"]=DataReader[i++];
        // The joined columns, under the keys P1896_19_326 and P1896_19_327 as in Get.
        row["P1896_19_326"]=DataReader[i++];
        row["P1896_19_327"]=DataReader[i++];
        table.Rows.Add(row);
        iCurrentCount+=1;
      }
      DataReader.Close();
      return table;
    }
    
    public int GetRecordCount(string condition)
    {
      Command.Parameters.Clear();
      StringBuilder strCondition=new StringBuilder();
      if(!string.IsNullOrEmpty(condition))
      {
        strCondition.Append(" WHERE P1896_19_325 LIKE '%|"+Lang+"|%' AND ");//添加语言筛选
        strCondition.Append("("+condition+")");
        ParseCondition(strCondition,"");
      }
      else strCondition.Append(" WHERE "+MapColumn("P1896_19_325")+" LIKE '%|"+Lang+"|%'");
      // Counts O1896_19 alone, without the join List uses, and passes an empty prefix to
      // ParseCondition.
      Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O1896_19")+strCondition;
      return Convert.ToInt32(Command.ExecuteScalar());
    }
  }
}
