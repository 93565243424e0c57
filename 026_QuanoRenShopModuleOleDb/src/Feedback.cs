/*
 * Reads and writes rows of the table that MapTable maps from "O1896_16" over OLE DB. Rows go in
 * and out as dictionaries or DataTables keyed by the P1896_16_* names. Every method uses the one
 * inherited Command, so each call clears the parameters and sets new command text before it runs,
 * and readers are closed before the method returns. Column P1896_16_304 holds a pipe-delimited
 * list of language codes. Add seeds it with Lang, Modify appends Lang when it is missing, and List
 * and GetRecordCount only see rows whose list contains Lang.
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
  /// Data access for one table, implementing IFeedback; Command, DataReader, Lang and the Map*,
  /// Parse* and PrepareParameters helpers come from OleDbBase.
  /// </summary>
  public class Feedback: OleDbBase,IFeedback
  {
    //*****************获取内部标识*****************
    
    public int GetInnerIDFromGuid(Guid guid)
    {
      // Parameters from an earlier call on the shared command must go first; OLE DB binds each ?
      // by position, so the @ name does not select the slot.
      Command.Parameters.Clear();
      Command.Parameters.Add("@P1896_16_299",MapType("P1896_16_299")).Value=guid;
      Command.CommandText="SELECT "+MapColumn("P1896_16_300")+" FROM "+MapTable("O1896_16")+" WHERE "+MapColumn("P1896_16_299")+"=?";
      object id=Command.ExecuteScalar();
      // ExecuteScalar yields null when no row matches, and that is reported as 0; the cast below
      // requires the column to come back as an int.
      if(id==null) return 0;
      return (int)id;
    }

    public Guid GetGuidFromInnerID(object id)
    {
      Command.Parameters.Clear();
      Command.Parameters.Add("@P1896_16_300",MapType("P1896_16_300")).Value=id;
      Command.CommandText="SELECT "+MapColumn("P1896_16_299")+" FROM "+MapTable("O1896_16")+" WHERE "+MapColumn("P1896_16_300")+"=?";
      object guid=Command.ExecuteScalar();
      // No matching row gives Guid.Empty instead of null.
      if(guid==null) return Guid.Empty;
      return (Guid)guid;
    }

    //*****************生成业务方法*****************
    
    public Dictionary<string,object> Get(object id)
    {
      Dictionary<string,object> fields=new Dictionary<string,object>();
      // Values are read back by ordinal below, so this column order (note 305 before 303) must
      // stay in step with the assignments.
      StringBuilder strCmd=new StringBuilder("SELECT TOP 1");
      strCmd.Append(" "+MapColumn("P1896_16_299"));
      strCmd.Append(","+MapColumn("P1896_16_300"));
      strCmd.Append(","+MapColumn("P1896_16_301"));
      strCmd.Append(","+MapColumn("P1896_16_302"));
      strCmd.Append(","+MapColumn("P1896_16_305"));
      strCmd.Append(","+MapColumn("P1896_16_303"));
      strCmd.Append(","+MapColumn("P1896_16_306"));
      strCmd.Append(" FROM "+MapTable("O1896_16"));
      // A Guid argument searches P1896_16_299; any other value, such as a boxed int, is compared
      // with P1896_16_300.
      if(id is Guid)
      {
        strCmd.Append(" WHERE "+MapColumn("P1896_16_299")+"=?");
        Command.Parameters.Clear();
        Command.Parameters.Add("@P1896_16_299",MapType("P1896_16_299")).Value=id;
      }
      else
      {
        strCmd.Append(" WHERE "+MapColumn("P1896_16_300")+"=?");
        Command.Parameters.Clear();
        Command.Parameters.Add("@P1896_16_300",MapType("P1896_16_300")).Value=id;
      }
      Command.CommandText=strCmd.ToString();
      DataReader=Command.ExecuteReader();
      // An empty result returns null rather than an empty dictionary; the reader is closed first
      // so the shared command can run again.
      if(!DataReader.HasRows)
      {
        DataReader.Close();
        return null;
      }
      DataReader.Read();
      int i=0;
      fields["P1896_16_299"]=DataReader[i++];
      fields["P1896_16_300"]=DataReader[i++];
      fields["P1896_16_301"]=DataReader[i++];
      fields["P1896_16_302"]=DataReader[i++];
      fields["P1896_16_305"]=DataReader[i++];
      // A database null in P1896_16_303 becomes Guid.Empty; the other fields keep DBNull.Value as
      // read.
      fields["P1896_16_303"]=DataReader[i]==DBNull.Value?Guid.Empty:DataReader[i]; i++;
      fields["P1896_16_306"]=DataReader[i++];
      DataReader.Close();
      return fields;
    }

    public void Add(Dictionary<string,object> item)
    {
      Command.Parameters.Clear();
      // Writes into the caller's dictionary, so Dictionary.Add throws if P1896_16_304 is already
      // there, as on a second Add with the same dictionary. With Lang "en" the stored value is
      // "|en|".
      item.Add("P1896_16_304","|"+Lang+"|");//添加应用程序自动添加的条件
      StringBuilder strCmdFields=new StringBuilder();
      StringBuilder strCmdValues=new StringBuilder();
      // The language entry has to be in item before this call so that it is part of the insert.
      PrepareParameters(strCmdFields,strCmdValues,item);
      Command.CommandText="INSERT INTO "+MapTable("O1896_16")+"("+strCmdFields+") VALUES("+strCmdValues+")";
      Command.ExecuteNonQuery();
    }

    public void Modify(int id,Dictionary<string,object> changes)
    {
      //判断是否更新了当前语言的字段
      Command.Parameters.Clear();
      Command.Parameters.Add("@P1896_16_300",MapType("P1896_16_300")).Value=id;
      Command.CommandText="SELECT "+MapColumn("P1896_16_304")+" FROM "+MapTable("O1896_16")+" WHERE "+MapColumn("P1896_16_300")+"=?";
      // Convert.ToString turns a null or DBNull result into an empty string, so the Contains check
      // below never sees null.
      string langs=Convert.ToString(Command.ExecuteScalar());
      // Example: "|zh|" with Lang "en" becomes "|zh|en|"; the surrounding pipes make the search
      // match whole codes only. Add throws if changes already carries this key.
      if(!langs.Contains("|"+Lang+"|")) changes.Add("P1896_16_304",langs+Lang+"|");//如果没有则添加语言条件
      //更新记录
      StringBuilder strCmdUpdate=new StringBuilder("UPDATE "+MapTable("O1896_16")+" SET ");
      Command.Parameters.Clear();
      // The SET parameters are added first and the id last, matching the order of the ? marks in
      // the finished statement.
      PrepareParameters(strCmdUpdate,changes);
      Command.Parameters.Add("@P1896_16_300",MapType("P1896_16_300")).Value=id;
      Command.CommandText=strCmdUpdate+" WHERE "+MapColumn("P1896_16_300")+"=?";
      Command.ExecuteNonQuery();
    }

    public void Delete(int id)
    {
      // A missing id simply affects no rows; no error is raised here.
      Command.CommandText="DELETE FROM "+MapTable("O1896_16")+" WHERE "+MapColumn("P1896_16_300")+"=?";
      Command.Parameters.Clear();
      Command.Parameters.Add("@P1896_16_300",MapType("P1896_16_300")).Value=id;
      Command.ExecuteNonQuery();
    }

    public DataTable List(int page,int pageSize,string condition,string sort)
    {
      //初始化数据表
      DataTable table=new DataTable();
      // Column types come from MapCSType, and the rows are filled by ordinal in the same order as
      // the SELECT below.
      table.Columns.Add("P1896_16_299",MapCSType("P1896_16_299"));
      table.Columns.Add("P1896_16_300",MapCSType("P1896_16_300"));
      table.Columns.Add("P1896_16_301",MapCSType("P1896_16_301"));
      table.Columns.Add("P1896_16_302",MapCSType("P1896_16_302"));
      table.Columns.Add("P1896_16_305",MapCSType("P1896_16_305"));
      table.Columns.Add("P1896_16_303",MapCSType("P1896_16_303"));
      table.Columns.Add("P1896_16_306",MapCSType("P1896_16_306"));
      //构造语句
      Command.Parameters.Clear();
      StringBuilder strCondition=new StringBuilder();
      // A caller condition is wrapped in parentheses and ANDed with the language filter, then
      // handed to ParseCondition with an empty prefix.
      if(!string.IsNullOrEmpty(condition))
      {
        strCondition.Append(" WHERE P1896_16_304 LIKE '%|"+Lang+"|%' AND ");//添加语言筛选
        strCondition.Append("("+condition+")");
        ParseCondition(strCondition,"");
      }
      else strCondition.Append(" WHERE "+MapColumn("P1896_16_304")+" LIKE '%|"+Lang+"|%'");
      if(!string.IsNullOrEmpty(sort))
      {
        sort=" ORDER BY "+ParseSort(sort,"");
      }
      else
      {
        // Without a sort, rows come highest P1896_16_300 first.
        sort=" ORDER BY "+MapColumn("P1896_16_300")+" DESC";
      }
      // TOP reads just enough rows to reach the end of the requested page: page 3, pageSize 10
      // gives TOP 30. There is no TOP when either value is zero or negative.
      StringBuilder strCmd=new StringBuilder("SELECT"+(page>0&&pageSize>0?" TOP "+(page*pageSize):""));
      strCmd.Append(" "+MapColumn("P1896_16_299"));
      strCmd.Append(","+MapColumn("P1896_16_300"));
      strCmd.Append(","+MapColumn("P1896_16_301"));
      strCmd.Append(","+MapColumn("P1896_16_302"));
      strCmd.Append(","+MapColumn("P1896_16_305"));
      strCmd.Append(","+MapColumn("P1896_16_303"));
      strCmd.Append(","+MapColumn("P1896_16_306"));
      strCmd.Append(" FROM "+MapTable("O1896_16"));
      strCmd.Append(strCondition+sort);
      Command.CommandText=strCmd.ToString();
      //进行分页查询
      int iTotalRecords=0;
      int iCurrentCount=0;
      // Rows before startRecord are read and dropped: page 3, pageSize 10 skips 20 and keeps the
      // next 10. Page 0 gives a negative start, so nothing is skipped.
      int startRecord=(page-1)*pageSize;
      DataReader=Command.ExecuteReader();
      while(DataReader.Read())
      {
        // pageSize -1 turns off both skipping and the size limit, and with no TOP every matching
        // row is returned.
        if(pageSize!=-1)
        {
          if(iTotalRecords<startRecord)
          {
            iTotalRecords+=1;
            continue;
          }
          // Stops once a full page is collected; any further rows stay unread until Close.
          if(iCurrentCount==pageSize) break;
        }
        DataRow row=table.NewRow();
        int i=0;
        row["P1896_16_299"]=DataReader[i++];
        row["P1896_16_300"]=DataReader[i++];
        row["P1896_16_301"]=DataReader[i++];
        row["P1896_16_302"]=DataReader[i++];
        row["P1896_16_305"]=DataReader[i++];
        row["P1896_16_303"]=DataReader[i++];
        row["P1896_16_306"]=DataReader[i++];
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
        strCondition.Append(" WHERE P1896_16_304 LIKE '%|"+Lang+"|%' AND ");//添加语言筛选
        strCondition.Append("("+condition+")");
        ParseCondition(strCondition,"");
      }
      else strCondition.Append(" WHERE "+MapColumn("P1896_16_304")+" LIKE '%|"+Lang+"|%'");
      // Uses the same language filter as List, so the count covers the rows List pages through.
      Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O1896_16")+strCondition;
      return Convert.ToInt32(Command.ExecuteScalar());
    }
  }
}
