/*
 * Reads and writes link records in O1884_1 and, through the nested Tag type, link-to-tag rows in
 * O1884_7, along with the hit logs O1884_4 and O1884_5. Each SQL statement is built from the names
 * returned by the inherited MapTable, MapColumn and MapType helpers. Every method runs on the
 * inherited Command, and most rebuild its parameter list just before executing, so parameters must
 * be added in the same order as the ? placeholders they fill. Link rows carry a pipe-delimited
 * language list that Add and Modify keep up to date and that List, GetRecordCount, Exists and
 * IncrementIn filter on with the current Lang. When CheckRight is on and the current user has
 * HasSelfLimitation set, Get, Modify, Delete, List and GetRecordCount only touch links whose
 * P1884_1_7 equals that user's ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;

using QuanoRen.LinkModule.Dal;
using System.Text.RegularExpressions;

namespace QuanoRen.LinkModule.OleDb
{
 /// <summary>
 /// Link methods key O1884_1 rows by the int P1884_1_2, which Modify, Delete and the counters take
 /// as id, and by the Guid P1884_1_1; GetInnerIDFromGuid and GetGuidFromInnerID translate between
 /// the two.
 /// </summary>
 public class Link : OleDbBase, ILink, IDalBase
 {
  /// <summary>
  /// Tag works on O1884_7 rows, keyed by the int P1884_7_44 for Modify and Delete(int) and by the
  /// Guid P1884_7_43. Its listings inner-join O1884_6 as t on t.P1884_6_90 = P1884_7_46, so a row
  /// whose P1884_7_46 has no match in O1884_6 does not appear in them.
  /// </summary>
  public class Tag : OleDbBase, Dal.Link.ITag, IDalBase
  {
   /// <summary>
   /// Maps a tag row's Guid key to its int key through a single scalar query.
   /// </summary>
   public int GetInnerIDFromGuid(Guid guid)
   {
    // Cleared first because Command is shared with every other method, and a parameter left over
    // from an earlier call would be bound to this query's only ? instead of the Guid.
    Command.Parameters.Clear();
    Command.Parameters.Add("@" + "P1884_7_43", MapType("P1884_7_43")).Value = guid;

    Command.CommandText = "SELECT " + MapColumn("P1884_7_44") + " FROM " + MapTable("O1884_7") + " WHERE " + MapColumn("P1884_7_43") + "=?";
    object id = Command.ExecuteScalar();
    // ExecuteScalar returns null when no row matches, so an unknown Guid yields 0 rather than an
    // exception.
    return id == null ? 0 : (int)id;
   }

   public Guid GetGuidFromInnerID(object id)
   {
    // Cleared for the same reason as in GetInnerIDFromGuid: the shared Command may still hold an
    // earlier call's parameters.
    Command.Parameters.Clear();
    Command.Parameters.Add("@" + "P1884_7_44", MapType("P1884_7_44")).Value = id;

    Command.CommandText = "SELECT " + MapColumn("P1884_7_43") + " FROM " + MapTable("O1884_7") + " WHERE " + MapColumn("P1884_7_44") + "=?";
    object guid = Command.ExecuteScalar();
    // A missing row is reported as Guid.Empty, which callers can compare against.
    return guid == null ? Guid.Empty : (Guid)guid;
   }

   /// <summary>
   /// Returns the four columns of one tag row in a dictionary keyed by the unmapped property names,
   /// or null when nothing matches. A Guid argument is matched against P1884_7_43, and any other
   /// value against the int key P1884_7_44.
   /// </summary>
   public Dictionary<string, object> Get(object id)
   {
    Dictionary<string, object> data = new Dictionary<string, object>();
    StringBuilder sql = new StringBuilder("SELECT TOP 1");
    sql.Append(" " + MapColumn("P1884_7_43"));
    sql.Append("," + MapColumn("P1884_7_44"));
    sql.Append("," + MapColumn("P1884_7_45"));
    sql.Append("," + MapColumn("P1884_7_46"));
    sql.Append(" FROM " + MapTable("O1884_7"));
    // The test is on the runtime type, so a Guid passed as a string takes the else branch and is
    // compared with P1884_7_44.
    if (id is Guid)
    {
     sql.Append(" WHERE " + MapColumn("P1884_7_43") + "=?");
     Command.Parameters.Clear();
     Command.Parameters.Add("@" + "P1884_7_43", MapType("P1884_7_43")).Value = id;
    }
    else
    {
     sql.Append(" WHERE " + MapColumn("P1884_7_44") + "=?");
     Command.Parameters.Clear();
     Command.Parameters.Add("@" + "P1884_7_44", MapType("P1884_7_44")).Value = id;
    }
    Command.CommandText = sql.ToString();
    DataReader = Command.ExecuteReader();
    // The reader is closed before returning null so that the shared Command can run its next
    // statement.
    if (!DataReader.HasRows)
    {
     DataReader.Close();
     return null;
    }
    DataReader.Read();
    // Values are read by position, so the order of the four appended SELECT columns and the order
    // of these assignments must stay in step.
    int i = 0;
    data["P1884_7_43"] = DataReader[i++];
    data["P1884_7_44"] = DataReader[i++];
    data["P1884_7_45"] = DataReader[i++];
    data["P1884_7_46"] = DataReader[i++];
    DataReader.Close();
    return data;
   }

   /// <summary>
   /// The column list and the VALUES placeholder list both come from PrepareParameters, which is
   /// handed the two builders and item. The parameters are cleared beforehand so that nothing from
   /// an earlier call comes ahead of the ones it adds.
   /// </summary>
   public void Add(Dictionary<string, object> item)
   {
    Command.Parameters.Clear();
    StringBuilder cn = new StringBuilder(), cv = new StringBuilder();
    PrepareParameters(cn, cv, item);
    Command.CommandText = "INSERT INTO " + MapTable("O1884_7") + "(" + cn + ") VALUES(" + cv + ")";
    Command.ExecuteNonQuery();
   }

   /// <summary>
   /// Updates the columns named in changes on the tag row whose P1884_7_44 equals id.
   /// </summary>
   public void Modify(int id, Dictionary<string, object> changes)
   {
    Command.Parameters.Clear();
    StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1884_7") + " SET ");
    PrepareParameters(sql, changes);
    // The id parameter is added only after PrepareParameters, so it lands after every SET
    // parameter and lines up with the ? in the WHERE clause, which comes last in the text.
    Command.Parameters.Add("@" + "P1884_7_44", MapType("P1884_7_44")).Value = id;
    Command.CommandText = sql + " WHERE " + MapColumn("P1884_7_44") + "=?";
    Command.ExecuteNonQuery();
   }

   public void Delete(int id)
   {
    // CommandText is set before the parameters are rebuilt. Nothing runs in between, so the order
    // of these two steps does not matter here.
    Command.CommandText = "DELETE FROM " + MapTable("O1884_7") + " WHERE " + MapColumn("P1884_7_44") + "=?";
    Command.Parameters.Clear();
    Command.Parameters.Add("@" + "P1884_7_44", MapType("P1884_7_44")).Value = id;
    Command.ExecuteNonQuery();
   }

   /// <summary>
   /// Removes the row or rows that pair one link Guid (P1884_7_45) with one tag Guid (P1884_7_46).
   /// The two parameters are added in the same order as the two ? placeholders in the WHERE clause.
   /// </summary>
   public void Delete(Guid linkID, Guid tagID)
   {
    Command.Parameters.Clear();
    Command.Parameters.Add("@" + "P1884_7_45", MapType("P1884_7_45")).Value = linkID;
    Command.Parameters.Add("@" + "P1884_7_46", MapType("P1884_7_46")).Value = tagID;
    Command.CommandText = "DELETE FROM " + MapTable("O1884_7") + " WHERE " + MapColumn("P1884_7_45") + "=? AND " + MapColumn("P1884_7_46") + "=?";
    Command.ExecuteNonQuery();
   }

   /// <summary>
   /// Pages through tag rows joined to O1884_6. For page 3 and pageSize 10 the query asks for TOP
   /// 30, and the loop skips the first 20 rows and keeps the next 10. A pageSize of -1 turns off
   /// both TOP and the skipping, so every matching row comes back. With no sort, rows are ordered
   /// by P1884_7_44 from highest to lowest.
   /// </summary>
   public DataTable List(int page, int pageSize, string condition, String sort)
   {
    DataTable data = new DataTable();
    data.Columns.Add("P1884_7_44", MapCSType("P1884_7_44"));
    data.Columns.Add("P1884_7_46", MapCSType("P1884_7_46"));
    // This column is typed from P1884_6_92 rather than P1884_7_47 because its value is read from
    // the joined t table.
    data.Columns.Add("P1884_7_47", MapCSType("P1884_6_92"));
    data.Columns.Add("P1884_7_48", MapCSType("P1884_7_48"));
    data.Columns.Add("P1884_7_126", MapCSType("P1884_7_126"));
    data.Columns.Add("P1884_7_127", MapCSType("P1884_7_127"));
    data.Columns.Add("P1884_7_128", MapCSType("P1884_7_128"));
    Command.Parameters.Clear();
    // The join alias t and the main alias mt are referred to by the select list, by ParseCondition
    // and by ParseSort below, so they must not be renamed in only one place.
    string from = " INNER JOIN " + MapTable("O1884_6") + " AS t ON t." + MapColumn("P1884_6_90") + "=mt." + MapColumn("P1884_7_46");
    StringBuilder where = new StringBuilder();
    if (!String.IsNullOrEmpty(condition))
    {
     where.Append(" WHERE " + condition);
     // ParseCondition is handed the raw condition together with the alias mt and edits the WHERE
     // builder in place.
     ParseCondition(where, "mt");
    }
    if (!String.IsNullOrEmpty(sort))
    {
     sort = " ORDER BY " + ParseSort(sort, "mt");
    }
    else
    {
     sort = " ORDER BY mt." + MapColumn("P1884_7_44") + " DESC";
    }
    StringBuilder sql = new StringBuilder("SELECT");
    // TOP is only added when both values are positive, so page 0 or pageSize -1 fetches every
    // matching row from the database.
    if (page > 0 && pageSize > 0)
    {
     sql.Append(" TOP " + (page * pageSize));
    }
    sql.Append(" mt." + MapColumn("P1884_7_44"));
    sql.Append(",mt." + MapColumn("P1884_7_46"));
    sql.Append(",t." + MapColumn("P1884_6_92", Lang));
    sql.Append(",t." + MapColumn("P1884_6_118"));
    sql.Append(",t." + MapColumn("P1884_6_119"));
    sql.Append(",t." + MapColumn("P1884_6_120"));
    sql.Append(",t." + MapColumn("P1884_6_121"));
    sql.Append(",t." + MapColumn("P1884_6_91"));
    sql.Append(" FROM " + MapTable("O1884_7") + " AS mt");
    sql.Append(from + where + sort);
    Command.CommandText = sql.ToString();
    // m counts rows skipped so far, n counts rows kept, and s is the number of rows that lie
    // before the requested page, for example 20 for page 3 of size 10.
    int m = 0, n = 0, s = (page - 1) * pageSize;
    DataReader = Command.ExecuteReader();
    while (DataReader.Read())
    {
     if (pageSize != -1)
     {
      if (m < s)
      {
       ++m;
       continue;
      }
      // Reaching pageSize kept rows ends the read early, even if TOP returned more rows.
      if (n == pageSize)
       break;
     }
     DataRow row = data.NewRow();
     // Column positions in the reader are 0 mt.P1884_7_44, 1 mt.P1884_7_46, 2 the language column
     // of P1884_6_92, 3 to 6 t.P1884_6_118 to 121, and 7 t.P1884_6_91.
     int i = 0;
     row["P1884_7_44"] = DataReader[i++];
     row["P1884_7_46"] = DataReader[i++];
     row["P1884_7_47"] = DataReader[i++];
     row["P1884_7_48"] = DataReader[i++];
     row["P1884_7_126"] = DataReader[i++];
     // When position 5 (t.P1884_6_120) is null, position 7 (t.P1884_6_91) is used instead.
     // Position 7 is read only for this fallback.
     row["P1884_7_127"] = DataReader[i] == DBNull.Value ? DataReader[7] : DataReader[i];
     i++;
     row["P1884_7_128"] = DataReader[i++];
     data.Rows.Add(row);
     ++n;
    }
    // The reader is closed whether the loop ran to the end or stopped at a full page.
    DataReader.Close();
    return data;
   }

   /// <summary>
   /// Counts matches using the same join and condition handling as List, so the total agrees with
   /// the rows List pages through. An empty condition counts every joined row.
   /// </summary>
   public int GetRecordCount(string condition)
   {
    Command.Parameters.Clear();
    string from = " INNER JOIN " + MapTable("O1884_6") + " AS t ON t." + MapColumn("P1884_6_90") + "=mt." + MapColumn("P1884_7_46");
    StringBuilder where = new StringBuilder();
    if (!String.IsNullOrEmpty(condition))
    {
     where.Append(" WHERE " + condition);
     ParseCondition(where, "mt");
    }
    Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1884_7") + " AS mt" + from + where;
    return Convert.ToInt32(Command.ExecuteScalar());
   }

   /// <summary>
   /// Returns one row per tag with its t columns, plus the number of O1884_7 rows for that tag in
   /// P1884_7_50, taken from COUNT(*). It is paged the same way as List, and GetFilterRecordCount
   /// supplies the total for it.
   /// </summary>
   public DataTable FilterList(int page, int pageSize, string sort)
   {
    DataTable data = new DataTable();
    data.Columns.Add("P1884_7_47", MapCSType("P1884_7_47"));
    data.Columns.Add("P1884_7_48", MapCSType("P1884_7_48"));
    data.Columns.Add("P1884_7_126", MapCSType("P1884_7_126"));
    data.Columns.Add("P1884_7_127", MapCSType("P1884_7_127"));
    data.Columns.Add("P1884_7_128", MapCSType("P1884_7_128"));
    data.Columns.Add("P1884_7_49", MapCSType("P1884_7_49"));
    data.Columns.Add("P1884_7_50", MapCSType("P1884_7_50"));
    // A sort is only used if IsFilterSort accepts it. UsedTimes and HitCount are then swapped for
    // the select-list positions 7 and 6, so "HitCount ASC, UsedTimes DESC" becomes ORDER BY 6 ASC,
    // 7 DESC. Position 7 is COUNT(*) and position 6 is t.P1884_6_93.
    if (!String.IsNullOrEmpty(sort) && IsFilterSort(sort))
    {
     sort = " ORDER BY " + sort.Replace("UsedTimes", "7").Replace("HitCount", "6");
    }
    else
    {
     // Any missing or rejected sort falls back to the largest COUNT(*) first.
     sort = " ORDER BY 7 DESC";
    }
    StringBuilder sql = new StringBuilder("SELECT");
    if (page > 0 && pageSize > 0)
    {
     sql.Append(" TOP " + (page * pageSize));
    }
    sql.Append(" t." + MapColumn("P1884_6_92", Lang));
    sql.Append(",t." + MapColumn("P1884_6_118"));
    sql.Append(",t." + MapColumn("P1884_6_119"));
    sql.Append(",t." + MapColumn("P1884_6_120"));
    sql.Append(",t." + MapColumn("P1884_6_121"));
    sql.Append(",t." + MapColumn("P1884_6_93"));
    // COUNT(*) must stay the seventh item in the select list, because the ordinal sorts above and
    // the reader positions below depend on it.
    sql.Append(",COUNT(*)");
    sql.Append(",t." + MapColumn("P1884_6_91"));
    // Every non-aggregate column in the select list also appears in GROUP BY, together with
    // vtr.P1884_7_46. A column added to the select list has to be added here as well.
    sql.Append(" FROM " + MapTable("O1884_7") + " AS vtr INNER JOIN " + MapTable("O1884_6") + " AS t ON "
     + " t." + MapColumn("P1884_6_90") + "=vtr." + MapColumn("P1884_7_46") + " GROUP BY vtr." + MapColumn("P1884_7_46") + ",t." + MapColumn("P1884_6_92", Lang)
    + ",t." + MapColumn("P1884_6_118") + ",t." + MapColumn("P1884_6_119") + ",t." + MapColumn("P1884_6_120") + ",t." + MapColumn("P1884_6_121")
    + ",t." + MapColumn("P1884_6_93") + ",t." + MapColumn("P1884_6_91") + sort);
    Command.CommandText = sql.ToString();
    // The paging counters work exactly as in List: s rows are skipped and at most pageSize rows
    // are kept.
    int m = 0, n = 0, s = (page - 1) * pageSize;
    DataReader = Command.ExecuteReader();
    while (DataReader.Read())
    {
     if (pageSize != -1)
     {
      if (m < s)
      {
       ++m;
       continue;
      }
      if (n == pageSize)
       break;
     }
     DataRow row = data.NewRow();
     // Reader positions are 0 the language column of P1884_6_92, 1 to 4 t.P1884_6_118 to 121, 5
     // t.P1884_6_93, 6 COUNT(*) and 7 t.P1884_6_91.
     int i = 0;
     row["P1884_7_47"] = DataReader[i++];
     row["P1884_7_48"] = DataReader[i++];
     row["P1884_7_126"] = DataReader[i++];
     // When position 3 (t.P1884_6_120) is null, position 7 (t.P1884_6_91) is used instead,
     // matching the fallback in List.
     row["P1884_7_127"] = DataReader[i] == DBNull.Value ? DataReader[7] : DataReader[i];
     i++;
     row["P1884_7_128"] = DataReader[i++];
     row["P1884_7_49"] = DataReader[i++];
     row["P1884_7_50"] = DataReader[i++];
     data.Rows.Add(row);
     ++n;
    }
    DataReader.Close();
    return data;
   }

   /// <summary>
   /// Counts the distinct P1884_7_46 values in O1884_7 by wrapping a SELECT DISTINCT in a derived
   /// table. The parameters are not cleared here, and this text contains no ? placeholder.
   /// </summary>
   public int GetFilterRecordCount()
   {
    Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1884_7_46") + " FROM " + MapTable("O1884_7") + ")";
    return Convert.ToInt32(Command.ExecuteScalar());
   }

   /// <summary>
   /// Accepts a sort only if every comma-separated item is UsedTimes, HitCount or a number,
   /// optionally followed by ASC or DESC in any letter case. For example "HitCount desc, 2" passes,
   /// while "Name" or "HitCount DESC;" fail and make FilterList use its default order.
   /// </summary>
   private static bool IsFilterSort(string sort)
   {
    foreach (string item in sort.Split(','))
    {
     // Each item is anchored at both ends, so anything beyond an optional direction and
     // surrounding whitespace makes the whole sort fail.
     if (!Regex.IsMatch(item, @"^\s*(UsedTimes|HitCount|\d+)(\s+(?i:ASC|DESC))?\s*$"))
      return false;
    }
    return true;
   }

   public Tag()
    : base() { }

   /// <summary>
   /// Explicit interface implementation that reads and writes the inherited CheckRight, so callers
   /// holding an IDalBase reach the same flag that the query methods test.
   /// </summary>
   bool IDalBase.CheckRight
   {
    get
    {
     return CheckRight;
    }
    set
    {
     CheckRight = value;
    }
   }
  }


  /// <summary>
  /// Same lookup as Tag.GetInnerIDFromGuid, but on O1884_1, from the Guid P1884_1_1 to the int
  /// P1884_1_2. It returns 0 when no link matches.
  /// </summary>
  public int GetInnerIDFromGuid(Guid guid)
  {
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_1", MapType("P1884_1_1")).Value = guid;

   Command.CommandText = "SELECT " + MapColumn("P1884_1_2") + " FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_1") + "=?";
   object id = Command.ExecuteScalar();
   return id == null ? 0 : (int)id;
  }

  /// <summary>
  /// Reverse lookup from P1884_1_2 to P1884_1_1. It returns Guid.Empty when no link matches, which
  /// IncrementOut relies on to skip unknown ids.
  /// </summary>
  public Guid GetGuidFromInnerID(object id)
  {
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;

   Command.CommandText = "SELECT " + MapColumn("P1884_1_1") + " FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_2") + "=?";
   object guid = Command.ExecuteScalar();
   return guid == null ? Guid.Empty : (Guid)guid;
  }

  /// <summary>
  /// Returns one link as a dictionary keyed by unmapped property names, or null. A string id is
  /// first matched against P1884_1_95. If that finds nothing, the string is retried as a Guid or as
  /// a number. A Guid id matches P1884_1_1, and any other value matches P1884_1_2.
  /// </summary>
  public Dictionary<string, object> Get(object id)
  {
   Dictionary<string, object> data = new Dictionary<string, object>();
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
   // The select list has a fixed order that the reads after DataReader.Read() follow by position.
   // Inserting a column here shifts every later index there.
   StringBuilder sql = new StringBuilder("SELECT TOP 1");
   sql.Append(" " + MapColumn("P1884_1_1"));
   sql.Append("," + MapColumn("P1884_1_2"));
   sql.Append("," + MapColumn("P1884_1_4", Lang));
   sql.Append("," + MapColumn("P1884_1_98"));
   sql.Append("," + MapColumn("P1884_1_3"));
   sql.Append("," + MapColumn("P1884_1_36", Lang));
   sql.Append("," + MapColumn("P1884_1_99"));
   sql.Append("," + MapColumn("P1884_1_100"));
   sql.Append("," + MapColumn("P1884_1_101"));
   sql.Append("," + MapColumn("P1884_1_102"));
   sql.Append("," + MapColumn("P1884_1_22"));
   sql.Append("," + MapColumn("P1884_1_38", Lang));
   sql.Append("," + MapColumn("P1884_1_103"));
   sql.Append("," + MapColumn("P1884_1_104"));
   sql.Append("," + MapColumn("P1884_1_105"));
   sql.Append("," + MapColumn("P1884_1_106"));
   sql.Append("," + MapColumn("P1884_1_5"));
   sql.Append("," + MapColumn("P1884_1_6"));
   sql.Append("," + MapColumn("P1884_1_26"));
   sql.Append("," + MapColumn("P1884_1_24"));
   sql.Append("," + MapColumn("P1884_1_25"));
   sql.Append("," + MapColumn("P1884_1_27"));
   sql.Append("," + MapColumn("P1884_1_28"));
   sql.Append("," + MapColumn("P1884_1_29"));
   sql.Append("," + MapColumn("P1884_1_30"));
   sql.Append("," + MapColumn("P1884_1_31"));
   sql.Append("," + MapColumn("P1884_1_34", Lang));
   sql.Append("," + MapColumn("P1884_1_41"));
   sql.Append("," + MapColumn("P1884_1_7"));
   sql.Append("," + MapColumn("P1884_1_8"));
   sql.Append("," + MapColumn("P1884_1_42"));
   sql.Append("," + MapColumn("P1884_1_14"));
   sql.Append("," + MapColumn("P1884_1_15"));
   sql.Append("," + MapColumn("P1884_1_9"));
   sql.Append("," + MapColumn("P1884_1_23"));
   sql.Append("," + MapColumn("P1884_1_18"));
   sql.Append("," + MapColumn("P1884_1_19"));
   sql.Append("," + MapColumn("P1884_1_20"));
   sql.Append("," + MapColumn("P1884_1_16"));
   sql.Append("," + MapColumn("P1884_1_17"));
   sql.Append("," + MapColumn("P1884_1_13"));
   sql.Append("," + MapColumn("P1884_1_12"));
   sql.Append("," + MapColumn("P1884_1_40", Lang));
   sql.Append("," + MapColumn("P1884_1_107"));
   sql.Append("," + MapColumn("P1884_1_108"));
   sql.Append("," + MapColumn("P1884_1_109"));
   sql.Append("," + MapColumn("P1884_1_110"));
   sql.Append("," + MapColumn("P1884_1_93"));
   sql.Append("," + MapColumn("P1884_1_94"));
   sql.Append("," + MapColumn("P1884_1_95"));
   sql.Append("," + MapColumn("P1884_1_96"));
   sql.Append("," + MapColumn("P1884_1_97"));
   sql.Append(" FROM " + MapTable("O1884_1"));

   // found records whether the P1884_1_95 lookup already left an open reader with rows. In that
   // case the second query is skipped.
   bool found = false;
   if (id is String)
   {
    // CommandText is built from sql without changing sql itself. That lets the fallback below
    // append its own WHERE clause to the same builder.
    Command.CommandText = sql + " WHERE " + MapColumn("P1884_1_95") + "=?";
    Command.Parameters.Clear();
    Command.Parameters.Add("@" + "P1884_1_95", MapType("P1884_1_95")).Value = id;
    // With self-limitation, a second ? is appended after the first. Its parameter is added after
    // the P1884_1_95 one to keep the positional order.
    if (CheckRight)
    {
     Dictionary<string, string> user = Manager.User;
     if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
     {
      Command.CommandText += " AND " + MapColumn("P1884_1_7") + "=?";
      Command.Parameters.Add("@" + "P1884_1_7", MapType("P1884_1_7")).Value = new Guid(user["ID"]);
     }
    }
    DataReader = Command.ExecuteReader();
    // On a hit the reader is left open and is read after the if blocks below.
    if (DataReader.HasRows)
    {
     found = true;
    }
    else
    {
     // The reader must be closed before the shared Command can run the fallback query.
     DataReader.Close();
     // A string shaped like a Guid, with optional braces and hyphens, becomes a Guid and is looked
     // up by P1884_1_1. An all-digit string stays a string and is compared with P1884_1_2. Any
     // other text returns null without a second query.
     Match match = Regex.Match(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$");
     if (match.Success)
     {
      id = new Guid(match.Value);
     }
     else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
     {
      return null;
     }
    }
   }

   // Reached for non-string ids and for strings that failed the P1884_1_95 lookup but passed one
   // of the two format tests.
   if (!found)
   {
    if (id is Guid)
    {
     sql.Append(" WHERE " + MapColumn("P1884_1_1") + "=?");
     Command.Parameters.Clear();
     Command.Parameters.Add("@" + "P1884_1_1", MapType("P1884_1_1")).Value = id;
    }
    else
    {
     sql.Append(" WHERE " + MapColumn("P1884_1_2") + "=?");
     Command.Parameters.Clear();
     Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
    }

    // The same self-limitation clause as above. Here it is appended to sql, because this branch
    // builds CommandText from the builder itself.
    if (CheckRight)
    {
     Dictionary<string, string> user = Manager.User;
     if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
     {
      sql.Append(" AND " + MapColumn("P1884_1_7") + "=?");
      Command.Parameters.Add("@" + "P1884_1_7", MapType("P1884_1_7")).Value = new Guid(user["ID"]);
     }
    }
    Command.CommandText = sql.ToString();
    DataReader = Command.ExecuteReader();
    // A miss on the key lookup, or a row owned by another user under self-limitation, returns null
    // after closing the reader.
    if (!DataReader.HasRows)
    {
     DataReader.Close();
     return null;
    }
   }
   DataReader.Read();
   // Positions follow the select list: 0 P1884_1_1, 1 P1884_1_2, and so on in the order the
   // columns were appended.
   int i = 0;
   data["P1884_1_1"] = DataReader[i++];
   data["P1884_1_2"] = DataReader[i++];
   data["P1884_1_4"] = DataReader[i++];
   data["P1884_1_98"] = DataReader[i++];
   // Null Guid columns (P1884_1_3, P1884_1_22, P1884_1_7 and P1884_1_14) are turned into
   // Guid.Empty, so callers can compare the values without checking for DBNull.
   data["P1884_1_3"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; ++i;
   data["P1884_1_36"] = DataReader[i++];
   data["P1884_1_99"] = DataReader[i++];
   data["P1884_1_100"] = DataReader[i++];
   data["P1884_1_101"] = DataReader[i++];
   data["P1884_1_102"] = DataReader[i++];
   data["P1884_1_22"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; ++i;
   data["P1884_1_38"] = DataReader[i++];
   data["P1884_1_103"] = DataReader[i++];
   data["P1884_1_104"] = DataReader[i++];
   data["P1884_1_105"] = DataReader[i++];
   data["P1884_1_106"] = DataReader[i++];
   data["P1884_1_5"] = DataReader[i++];
   data["P1884_1_6"] = DataReader[i++];
   data["P1884_1_26"] = DataReader[i++];
   data["P1884_1_24"] = DataReader[i++];
   data["P1884_1_25"] = DataReader[i++];
   data["P1884_1_27"] = DataReader[i++];
   data["P1884_1_28"] = DataReader[i++];
   data["P1884_1_29"] = DataReader[i++];
   data["P1884_1_30"] = DataReader[i++];
   data["P1884_1_31"] = DataReader[i++];
   data["P1884_1_34"] = DataReader[i++];
   data["P1884_1_41"] = DataReader[i++];
   data["P1884_1_7"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; ++i;
   data["P1884_1_8"] = DataReader[i++];
   data["P1884_1_42"] = DataReader[i++];
   data["P1884_1_14"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; ++i;
   data["P1884_1_15"] = DataReader[i++];
   data["P1884_1_9"] = DataReader[i++];
   data["P1884_1_23"] = DataReader[i++];
   data["P1884_1_18"] = DataReader[i++];
   data["P1884_1_19"] = DataReader[i++];
   data["P1884_1_20"] = DataReader[i++];
   data["P1884_1_16"] = DataReader[i++];
   data["P1884_1_17"] = DataReader[i++];
   data["P1884_1_13"] = DataReader[i++];
   data["P1884_1_12"] = DataReader[i++];
   data["P1884_1_40"] = DataReader[i++];
   data["P1884_1_107"] = DataReader[i++];
   data["P1884_1_108"] = DataReader[i++];
   data["P1884_1_109"] = DataReader[i++];
   data["P1884_1_110"] = DataReader[i++];
   data["P1884_1_93"] = DataReader[i++];
   data["P1884_1_94"] = DataReader[i++];
   // A null P1884_1_95 is replaced with position 1, the link's P1884_1_2 value.
   data["P1884_1_95"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; ++i;
   data["P1884_1_96"] = DataReader[i++];
   data["P1884_1_97"] = DataReader[i++];
   // The reader is closed on both the found and the fallback path before the dictionary is
   // returned.
   DataReader.Close();
   return data;
  }

  /// <summary>
  /// Inserts a link built from item, which this method also changes. It adds the language list,
  /// turns the P1884_1_10 and P1884_1_11 flags into positions, and may then update P1884_1_28 on
  /// other links whose P1884_1_5 shares the same host fragment.
  /// </summary>
  public void Add(Dictionary<string, object> item)
  {
   // A new link starts with a language list holding only the current Lang between pipes, such as
   // "|a|". Dictionary.Add throws if item already contains P1884_1_21, so callers must not pass
   // one.
   item.Add("P1884_1_21", "|" + Lang + "|");

   if (item.ContainsKey("P1884_1_10"))
   {
    // A true P1884_1_10 gives the link the next position in P1884_1_16, and false stores 0. List
    // and GetRecordCount later read P1884_1_16 greater than 0 as the flag being set.
    if (Convert.ToBoolean(item["P1884_1_10"]))
    {
     // MAX plus 1 gives the next free position, so existing values 1, 2 and 5 give 6. With no
     // rows, or only nulls, MAX is NULL, the sum is NULL, and the DBNull result starts numbering
     // at 1.
     Command.CommandText = "SELECT MAX(" + MapColumn("P1884_1_16") + ") + 1 FROM " + MapTable("O1884_1");
     object id = Command.ExecuteScalar();
     if (id == DBNull.Value)
     {
      item["P1884_1_16"] = 1;
     }
     else
     {
      item["P1884_1_16"] = id;
     }
    }
    else
    {
     item["P1884_1_16"] = 0;
    }
    // The flag is removed after it has been converted, so it is not passed to PrepareParameters
    // along with the real columns.
    item.Remove("P1884_1_10");
   }
   // Same conversion as above for the P1884_1_11 flag, stored as a position in P1884_1_17.
   if (item.ContainsKey("P1884_1_11"))
   {
    if (Convert.ToBoolean(item["P1884_1_11"]))
    {
     Command.CommandText = "SELECT MAX(" + MapColumn("P1884_1_17") + ") + 1 FROM " + MapTable("O1884_1");
     object id = Command.ExecuteScalar();
     if (id == DBNull.Value)
     {
      item["P1884_1_17"] = 1;
     }
     else
     {
      item["P1884_1_17"] = id;
     }
    }
    else
    {
     item["P1884_1_17"] = 0;
    }
    item.Remove("P1884_1_11");
   }

   StringBuilder cn = new StringBuilder(), cv = new StringBuilder();
   // Cleared here because the MAX queries above ran on the same Command, and PrepareParameters
   // must start from an empty list.
   Command.Parameters.Clear();
   PrepareParameters(cn, cv, item);

   Command.CommandText = "INSERT INTO " + MapTable("O1884_1") + "(" + cn + ") VALUES(" + cv + ")";
   Command.ExecuteNonQuery();
   if (item.ContainsKey("P1884_1_31") && !Convert.IsDBNull(item["P1884_1_31"])
    && item.ContainsKey("P1884_1_28") && item.ContainsKey("P1884_1_5") && item["P1884_1_5"].ToString().StartsWith("http://www."))
   {
    string url = item["P1884_1_5"].ToString().Substring(10);
    int i = url.IndexOf('/');
    if (i != -1) url = url.Substring(0, i + 1);
    Command.Parameters.Clear();
    Command.Parameters.Add("@" + "P1884_1_28", MapType("P1884_1_28")).Value = item["P1884_1_28"];
    Command.Parameters.Add("@" + "P1884_1_5", MapType("P1884_1_5")).Value = url;
    // The LIKE pattern is built inside SQL by joining '%' to the parameter, so the fragment is
    // bound as a value. Every link whose P1884_1_5 contains it, including the one just inserted,
    // gets the same P1884_1_28.
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_28") + "=? WHERE "
     + MapColumn("P1884_1_5") + " LIKE '%' + ? + '%'";
    Command.ExecuteNonQuery();
   }
  }

  /// <summary>
  /// Updates the link whose P1884_1_2 equals id. Like Add, it changes the dictionary it is given:
  /// it adds the current language, converts the P1884_1_10 and P1884_1_11 flags, and may then
  /// update P1884_1_28 on other links sharing the host fragment.
  /// </summary>
  public void Modify(int id, Dictionary<string, object> changes)
  {
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
   Command.CommandText = "SELECT " + MapColumn("P1884_1_21") + " FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_2") + "=?";
   // The stored language list is read first. A list "|a|" that lacks the current language "b"
   // becomes "|a|b|". Because the test includes the pipes, "b" is not mistaken for part of a
   // longer name such as "bc".
   string languages = Convert.ToString(Command.ExecuteScalar());
   if (!languages.Contains("|" + Lang + "|"))
   {
    // Dictionary.Add throws if changes already contains P1884_1_21, so callers must not send that
    // key themselves.
    changes.Add("P1884_1_21", languages + Lang + "|");
   }

   if (changes.ContainsKey("P1884_1_10"))
   {
    // Same conversion as in Add: true takes the next position after MAX, with 1 for an empty
    // column, and false stores 0. The flag key is removed afterwards so PrepareParameters never
    // sees it.
    if (Convert.ToBoolean(changes["P1884_1_10"]))
    {
     Command.CommandText = "SELECT MAX(" + MapColumn("P1884_1_16") + ") + 1 FROM " + MapTable("O1884_1");
     object value = Command.ExecuteScalar();
     if (value == DBNull.Value)
     {
      changes["P1884_1_16"] = 1;
     }
     else
     {
      changes["P1884_1_16"] = value;
     }
    }
    else
    {
     changes["P1884_1_16"] = 0;
    }
    changes.Remove("P1884_1_10");
   }
   if (changes.ContainsKey("P1884_1_11"))
   {
    if (Convert.ToBoolean(changes["P1884_1_11"]))
    {
     Command.CommandText = "SELECT MAX(" + MapColumn("P1884_1_17") + ") + 1 FROM " + MapTable("O1884_1");
     object value = Command.ExecuteScalar();
     if (value == DBNull.Value)
     {
      changes["P1884_1_17"] = 1;
     }
     else
     {
      changes["P1884_1_17"] = value;
     }
    }
    else
    {
     changes["P1884_1_17"] = 0;
    }
    changes.Remove("P1884_1_11");
   }
   StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1884_1") + " SET ");
   // Cleared so that the SET parameters from PrepareParameters come first, followed by id and then
   // the optional owner Guid. That order matches the placeholders in the final text.
   Command.Parameters.Clear();
   PrepareParameters(sql, changes);
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
   sql.Append(" WHERE " + MapColumn("P1884_1_2") + "=?");
   // With self-limitation, a row owned by another user simply matches nothing, so the update
   // silently does nothing.
   if (CheckRight)
   {
    Dictionary<string, string> user = Manager.User;
    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
    {
     sql.Append(" AND " + MapColumn("P1884_1_7") + "=?");
     Command.Parameters.Add("@" + "P1884_1_7", MapType("P1884_1_7")).Value = new Guid(user["ID"]);
    }
   }
   Command.CommandText = sql.ToString();
   Command.ExecuteNonQuery();
   if (changes.ContainsKey("P1884_1_31") && !Convert.IsDBNull(changes["P1884_1_31"])
    && changes.ContainsKey("P1884_1_28") && changes.ContainsKey("P1884_1_5") && changes["P1884_1_5"].ToString().StartsWith("http://www."))
   {
    string url = changes["P1884_1_5"].ToString().Substring(10);
    int i = url.IndexOf('/');
    if (i != -1) url = url.Substring(0, i + 1);
    Command.Parameters.Clear();
    Command.Parameters.Add("@" + "P1884_1_28", MapType("P1884_1_28")).Value = changes["P1884_1_28"];
    Command.Parameters.Add("@" + "P1884_1_5", MapType("P1884_1_5")).Value = url;
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_28") + "=? WHERE "
     + MapColumn("P1884_1_5") + " LIKE '%' + ? + '%'";
    Command.ExecuteNonQuery();
   }
  }

  /// <summary>
  /// Deletes one link by P1884_1_2. Under self-limitation it also requires a P1884_1_7 match, so
  /// another user's link is left in place without an error.
  /// </summary>
  public void Delete(int id)
  {
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
   StringBuilder sql = new StringBuilder("DELETE FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_2") + "=?");
   if (CheckRight)
   {
    Dictionary<string, string> user = Manager.User;
    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
    {
     sql.Append(" AND " + MapColumn("P1884_1_7") + "=?");
     Command.Parameters.Add("@" + "P1884_1_7", MapType("P1884_1_7")).Value = new Guid(user["ID"]);
    }
   }
   Command.CommandText = sql.ToString();
   Command.ExecuteNonQuery();
  }

  /// <summary>
  /// Pages through links in the current language, with the same TOP and skip scheme as Tag.List.
  /// Before ParseCondition sees the condition, it rewrites the P1884_1_10 and P1884_1_11 flag
  /// tests. It then turns P1884_1_33 and P1884_1_32 tests into joins on O1884_3 and O1884_2. Rows
  /// come back newest P1884_1_2 first unless a sort is given.
  /// </summary>
  public DataTable List(int page, int pageSize, string condition, String sort)
  {
   DataTable data = new DataTable();
   data.Columns.Add("P1884_1_1", MapCSType("P1884_1_1"));
   data.Columns.Add("P1884_1_2", MapCSType("P1884_1_2"));
   data.Columns.Add("P1884_1_4", MapCSType("P1884_1_4"));
   data.Columns.Add("P1884_1_98", MapCSType("P1884_1_98"));
   data.Columns.Add("P1884_1_3", MapCSType("P1884_1_3"));
   data.Columns.Add("P1884_1_36", MapCSType("P1884_1_36"));
   data.Columns.Add("P1884_1_99", MapCSType("P1884_1_99"));
   data.Columns.Add("P1884_1_100", MapCSType("P1884_1_100"));
   data.Columns.Add("P1884_1_101", MapCSType("P1884_1_101"));
   data.Columns.Add("P1884_1_102", MapCSType("P1884_1_102"));
   data.Columns.Add("P1884_1_22", MapCSType("P1884_1_22"));
   data.Columns.Add("P1884_1_38", MapCSType("P1884_1_38"));
   data.Columns.Add("P1884_1_103", MapCSType("P1884_1_103"));
   data.Columns.Add("P1884_1_104", MapCSType("P1884_1_104"));
   data.Columns.Add("P1884_1_105", MapCSType("P1884_1_105"));
   data.Columns.Add("P1884_1_106", MapCSType("P1884_1_106"));
   data.Columns.Add("P1884_1_5", MapCSType("P1884_1_5"));
   data.Columns.Add("P1884_1_6", MapCSType("P1884_1_6"));
   data.Columns.Add("P1884_1_26", MapCSType("P1884_1_26"));
   data.Columns.Add("P1884_1_24", MapCSType("P1884_1_24"));
   data.Columns.Add("P1884_1_25", MapCSType("P1884_1_25"));
   data.Columns.Add("P1884_1_27", MapCSType("P1884_1_27"));
   data.Columns.Add("P1884_1_28", MapCSType("P1884_1_28"));
   data.Columns.Add("P1884_1_29", MapCSType("P1884_1_29"));
   data.Columns.Add("P1884_1_30", MapCSType("P1884_1_30"));
   data.Columns.Add("P1884_1_31", MapCSType("P1884_1_31"));
   data.Columns.Add("P1884_1_34", MapCSType("P1884_1_34"));
   data.Columns.Add("P1884_1_41", MapCSType("P1884_1_41"));
   data.Columns.Add("P1884_1_7", MapCSType("P1884_1_7"));
   data.Columns.Add("P1884_1_8", MapCSType("P1884_1_8"));
   data.Columns.Add("P1884_1_42", MapCSType("P1884_1_42"));
   data.Columns.Add("P1884_1_14", MapCSType("P1884_1_14"));
   data.Columns.Add("P1884_1_15", MapCSType("P1884_1_15"));
   data.Columns.Add("P1884_1_9", MapCSType("P1884_1_9"));
   data.Columns.Add("P1884_1_23", MapCSType("P1884_1_23"));
   data.Columns.Add("P1884_1_18", MapCSType("P1884_1_18"));
   data.Columns.Add("P1884_1_19", MapCSType("P1884_1_19"));
   data.Columns.Add("P1884_1_20", MapCSType("P1884_1_20"));
   data.Columns.Add("P1884_1_16", MapCSType("P1884_1_16"));
   data.Columns.Add("P1884_1_17", MapCSType("P1884_1_17"));
   data.Columns.Add("P1884_1_40", MapCSType("P1884_1_40"));
   data.Columns.Add("P1884_1_107", MapCSType("P1884_1_107"));
   data.Columns.Add("P1884_1_108", MapCSType("P1884_1_108"));
   data.Columns.Add("P1884_1_109", MapCSType("P1884_1_109"));
   data.Columns.Add("P1884_1_110", MapCSType("P1884_1_110"));
   data.Columns.Add("P1884_1_93", MapCSType("P1884_1_93"));
   data.Columns.Add("P1884_1_94", MapCSType("P1884_1_94"));
   data.Columns.Add("P1884_1_95", MapCSType("P1884_1_95"));
   data.Columns.Add("P1884_1_96", MapCSType("P1884_1_96"));
   data.Columns.Add("P1884_1_97", MapCSType("P1884_1_97"));

   Command.Parameters.Clear();
   // type collects one "(" for each join added and from collects the joins, each closed by ")".
   // With both joins, the text reads FROM ((O1884_1 AS l INNER JOIN O1884_3 ...) INNER JOIN
   // O1884_2 ...), the nested form that the OLE DB Jet SQL dialect expects for several joins.
   string from = string.Empty, type = string.Empty;
   StringBuilder where = new StringBuilder();
   if (!String.IsNullOrEmpty(condition))
   {
    Match match = null;
    where.Append(" WHERE P1884_1_21 LIKE '%|" + Lang + "|%' AND ");
    where.Append("(" + condition + ")");
    // Only the first occurrence is rewritten. It must start the text or follow whitespace or "(",
    // and be followed by whitespace, ")" or the end. So "(P1884_1_10=true)" becomes
    // "(P1884_1_16>0)", and a false or 0 test becomes "P1884_1_16=0".
    match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1884_1_10\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    if (match.Success)
    {
     where.Remove(match.Index, match.Length);
     if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
     {
      where.Insert(match.Index, "P1884_1_16>0");
     }
     else
     {
      where.Insert(match.Index, "P1884_1_16=0");
     }
    }
    // Same rewrite for P1884_1_11, turning a flag test into a test on P1884_1_17.
    match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1884_1_11\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    if (match.Success)
    {
     where.Remove(match.Index, match.Length);
     if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
     {
      where.Insert(match.Index, "P1884_1_17>0");
     }
     else
     {
      where.Insert(match.Index, "P1884_1_17=0");
     }
    }
    // The flag rewrites happen before ParseCondition, so it receives the P1884_1_16 and P1884_1_17
    // tests. The P1884_1_33 and P1884_1_32 matches below then search its output.
    ParseCondition(where, "l");
    // Matches a test of P1884_1_33 against either a number or a Guid, which may be braced, quoted,
    // or both.
    match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1884_1_33\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    if (match.Success)
    {
     where.Remove(match.Index, match.Length);
     object value = null;
     // A number is used as it is. A Guid is first turned into the matching P1884_3_64 value of
     // O1884_3.
     if (match.Groups["InnerID"].Success)
     {
      value = match.Groups["InnerID"].Value;
     }
     else
     {
      string pattern = match.Groups["Guid"].Value;
      // A bare Guid is wrapped in braces before being written straight into the lookup text.
      // Quoted or already braced forms are left as they are.
      if (!pattern.StartsWith("{") && !pattern.StartsWith("'")) pattern = "{" + pattern + "}";
      Command.CommandText = "SELECT " + MapColumn("P1884_3_64") + " FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_63") + "=" + pattern;
      value = Command.ExecuteScalar();
     }
     // The replacement keeps links whose joined r row has P1884_3_64 equal to value, or whose
     // P1884_3_68 ends with "." plus value or contains "." plus value plus ".". With value 12,
     // "3.12" and "3.12.40" match but "3.120" does not.
     type += "(";
     from += " INNER JOIN " + MapTable("O1884_3") + " AS r ON r." + MapColumn("P1884_3_63") + "=l." + MapColumn("P1884_1_22") + ")";
     where.Insert(match.Index, "(r." + MapColumn("P1884_3_64") + "=" + value + " OR r." + MapColumn("P1884_3_68") + " LIKE '%." + value + "' OR r." + MapColumn("P1884_3_68") + " LIKE '%." + value + ".%')");
    }
    // Same treatment for P1884_1_32. It resolves a Guid through P1884_2_51 to P1884_2_52 in
    // O1884_2 and joins it as c on l.P1884_1_3.
    match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1884_1_32\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    if (match.Success)
    {
     where.Remove(match.Index, match.Length);
     object value = null;
     if (match.Groups["InnerID"].Success)
     {
      value = match.Groups["InnerID"].Value;
     }
     else
     {
      string pattern = match.Groups["Guid"].Value;
      if (!pattern.StartsWith("{") && !pattern.StartsWith("'")) pattern = "{" + pattern + "}";
      Command.CommandText = "SELECT " + MapColumn("P1884_2_52") + " FROM " + MapTable("O1884_2") + " WHERE " + MapColumn("P1884_2_51") + "=" + pattern;
      value = Command.ExecuteScalar();
     }
     // The replacement matches c.P1884_2_52 equal to value, or P1884_2_61 ending with "." plus
     // value or containing "." plus value plus ".", in the same way as the r join above.
     type += "(";
     from += " INNER JOIN " + MapTable("O1884_2") + " AS c ON c." + MapColumn("P1884_2_51") + "=l." + MapColumn("P1884_1_3") + ")";
     where.Insert(match.Index, "(c." + MapColumn("P1884_2_52") + "=" + value + " OR c." + MapColumn("P1884_2_61") + " LIKE '%." + value + "' OR c." + MapColumn("P1884_2_61") + " LIKE '%." + value + ".%')");
    }
   }
   else
   {
    where.Append(" WHERE l." + MapColumn("P1884_1_21") + " LIKE '%|" + Lang + "|%'");
   }
   // The owner test is appended last, so its parameter is the only one in the list. The condition
   // text itself is spliced in and adds no parameters here.
   if (CheckRight)
   {
    Dictionary<string, string> user = Manager.User;
    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
    {
     if (where.Length > 0)
     {
      where.Append(" AND ");
     }
     where.Append("l." + MapColumn("P1884_1_7") + "=?");
     Command.Parameters.Add("@" + "P1884_1_7", MapType("P1884_1_7")).Value = new Guid(user["ID"]);
    }
   }
   // ParseSort is given the alias l so that the sort columns line up with the aliased select list.
   if (!String.IsNullOrEmpty(sort))
   {
    sort = " ORDER BY " + ParseSort(sort, "l");
   }
   else
   {
    sort = " ORDER BY l." + MapColumn("P1884_1_2") + " DESC";
   }
   StringBuilder sql = new StringBuilder("SELECT");
   // TOP is only added when both page and pageSize are positive. A pageSize of -1 fetches and
   // returns every matching row.
   if (page > 0 && pageSize > 0)
   {
    sql.Append(" TOP " + (page * pageSize));
   }
   // Same column order as in Get. The reads in the loop below index by that order.
   sql.Append(" l." + MapColumn("P1884_1_1"));
   sql.Append(",l." + MapColumn("P1884_1_2"));
   sql.Append(",l." + MapColumn("P1884_1_4", Lang));
   sql.Append(",l." + MapColumn("P1884_1_98"));
   sql.Append(",l." + MapColumn("P1884_1_3"));
   sql.Append(",l." + MapColumn("P1884_1_36", Lang));
   sql.Append(",l." + MapColumn("P1884_1_99"));
   sql.Append(",l." + MapColumn("P1884_1_100"));
   sql.Append(",l." + MapColumn("P1884_1_101"));
   sql.Append(",l." + MapColumn("P1884_1_102"));
   sql.Append(",l." + MapColumn("P1884_1_22"));
   sql.Append(",l." + MapColumn("P1884_1_38", Lang));
   sql.Append(",l." + MapColumn("P1884_1_103"));
   sql.Append(",l." + MapColumn("P1884_1_104"));
   sql.Append(",l." + MapColumn("P1884_1_105"));
   sql.Append(",l." + MapColumn("P1884_1_106"));
   sql.Append(",l." + MapColumn("P1884_1_5"));
   sql.Append(",l." + MapColumn("P1884_1_6"));
   sql.Append(",l." + MapColumn("P1884_1_26"));
   sql.Append(",l." + MapColumn("P1884_1_24"));
   sql.Append(",l." + MapColumn("P1884_1_25"));
   sql.Append(",l." + MapColumn("P1884_1_27"));
   sql.Append(",l." + MapColumn("P1884_1_28"));
   sql.Append(",l." + MapColumn("P1884_1_29"));
   sql.Append(",l." + MapColumn("P1884_1_30"));
   sql.Append(",l." + MapColumn("P1884_1_31"));
   sql.Append(",l." + MapColumn("P1884_1_34", Lang));
   sql.Append(",l." + MapColumn("P1884_1_41"));
   sql.Append(",l." + MapColumn("P1884_1_7"));
   sql.Append(",l." + MapColumn("P1884_1_8"));
   sql.Append(",l." + MapColumn("P1884_1_42"));
   sql.Append(",l." + MapColumn("P1884_1_14"));
   sql.Append(",l." + MapColumn("P1884_1_15"));
   sql.Append(",l." + MapColumn("P1884_1_9"));
   sql.Append(",l." + MapColumn("P1884_1_23"));
   sql.Append(",l." + MapColumn("P1884_1_18"));
   sql.Append(",l." + MapColumn("P1884_1_19"));
   sql.Append(",l." + MapColumn("P1884_1_20"));
   sql.Append(",l." + MapColumn("P1884_1_16"));
   sql.Append(",l." + MapColumn("P1884_1_17"));
   sql.Append(",l." + MapColumn("P1884_1_40", Lang));
   sql.Append(",l." + MapColumn("P1884_1_107"));
   sql.Append(",l." + MapColumn("P1884_1_108"));
   sql.Append(",l." + MapColumn("P1884_1_109"));
   sql.Append(",l." + MapColumn("P1884_1_110"));
   sql.Append(",l." + MapColumn("P1884_1_93"));
   sql.Append(",l." + MapColumn("P1884_1_94"));
   sql.Append(",l." + MapColumn("P1884_1_95"));
   sql.Append(",l." + MapColumn("P1884_1_96"));
   sql.Append(",l." + MapColumn("P1884_1_97"));
   // type goes before the main table so that each "(" is closed by the ")" at the end of its join
   // in from.
   sql.Append(" FROM " + type + MapTable("O1884_1") + " AS l");
   sql.Append(from + where + sort);
   Command.CommandText = sql.ToString();
   // s is the number of rows before the requested page. For page 2 of size 25, TOP 50 is fetched
   // and the first 25 rows are skipped.
   int m = 0, n = 0, s = (page - 1) * pageSize;
   DataReader = Command.ExecuteReader();
   while (DataReader.Read())
   {
    if (pageSize != -1)
    {
     if (m < s)
     {
      ++m;
      continue;
     }
     if (n == pageSize)
      break;
    }
    DataRow row = data.NewRow();
    int i = 0;
    row["P1884_1_1"] = DataReader[i++];
    row["P1884_1_2"] = DataReader[i++];
    row["P1884_1_4"] = DataReader[i++];
    row["P1884_1_98"] = DataReader[i++];
    // As in Get, null Guid columns become Guid.Empty and a null P1884_1_95 falls back to position
    // 1, P1884_1_2.
    row["P1884_1_3"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; ++i;
    row["P1884_1_36"] = DataReader[i++];
    row["P1884_1_99"] = DataReader[i++];
    row["P1884_1_100"] = DataReader[i++];
    row["P1884_1_101"] = DataReader[i++];
    row["P1884_1_102"] = DataReader[i++];
    row["P1884_1_22"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; ++i;
    row["P1884_1_38"] = DataReader[i++];
    row["P1884_1_103"] = DataReader[i++];
    row["P1884_1_104"] = DataReader[i++];
    row["P1884_1_105"] = DataReader[i++];
    row["P1884_1_106"] = DataReader[i++];
    row["P1884_1_5"] = DataReader[i++];
    row["P1884_1_6"] = DataReader[i++];
    row["P1884_1_26"] = DataReader[i++];
    row["P1884_1_24"] = DataReader[i++];
    row["P1884_1_25"] = DataReader[i++];
    row["P1884_1_27"] = DataReader[i++];
    row["P1884_1_28"] = DataReader[i++];
    row["P1884_1_29"] = DataReader[i++];
    row["P1884_1_30"] = DataReader[i++];
    row["P1884_1_31"] = DataReader[i++];
    row["P1884_1_34"] = DataReader[i++];
    row["P1884_1_41"] = DataReader[i++];
    row["P1884_1_7"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; ++i;
    row["P1884_1_8"] = DataReader[i++];
    row["P1884_1_42"] = DataReader[i++];
    row["P1884_1_14"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; ++i;
    row["P1884_1_15"] = DataReader[i++];
    row["P1884_1_9"] = DataReader[i++];
    row["P1884_1_23"] = DataReader[i++];
    row["P1884_1_18"] = DataReader[i++];
    row["P1884_1_19"] = DataReader[i++];
    row["P1884_1_20"] = DataReader[i++];
    row["P1884_1_16"] = DataReader[i++];
    row["P1884_1_17"] = DataReader[i++];
    row["P1884_1_40"] = DataReader[i++];
    row["P1884_1_107"] = DataReader[i++];
    row["P1884_1_108"] = DataReader[i++];
    row["P1884_1_109"] = DataReader[i++];
    row["P1884_1_110"] = DataReader[i++];
    row["P1884_1_93"] = DataReader[i++];
    row["P1884_1_94"] = DataReader[i++];
    row["P1884_1_95"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; ++i;
    row["P1884_1_96"] = DataReader[i++];
    row["P1884_1_97"] = DataReader[i++];
    data.Rows.Add(row);
    ++n;
   }
   DataReader.Close();
   return data;
  }

  /// <summary>
  /// Counts links with the same language filter, flag rewrites, joins and owner restriction as
  /// List, so the total matches what List pages through.
  /// </summary>
  public int GetRecordCount(string condition)
  {
   Command.Parameters.Clear();
   string from = string.Empty, type = string.Empty;
   StringBuilder where = new StringBuilder();
   if (!String.IsNullOrEmpty(condition))
   {
    Match match = null;
    where.Append(" WHERE P1884_1_21 LIKE '%|" + Lang + "|%' AND ");
    where.Append("(" + condition + ")");
    match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1884_1_10\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    if (match.Success)
    {
     where.Remove(match.Index, match.Length);
     if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
     {
      where.Insert(match.Index, "P1884_1_16>0");
     }
     else
     {
      where.Insert(match.Index, "P1884_1_16=0");
     }
    }
    match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1884_1_11\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    if (match.Success)
    {
     where.Remove(match.Index, match.Length);
     if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "1")
     {
      where.Insert(match.Index, "P1884_1_17>0");
     }
     else
     {
      where.Insert(match.Index, "P1884_1_17=0");
     }
    }
    // The alias l must match the one in the FROM clause built below.
    ParseCondition(where, "l");
    match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1884_1_33\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    if (match.Success)
    {
     where.Remove(match.Index, match.Length);
     object value = null;
     if (match.Groups["InnerID"].Success)
     {
      value = match.Groups["InnerID"].Value;
     }
     else
     {
      string pattern = match.Groups["Guid"].Value;
      if (!pattern.StartsWith("{") && !pattern.StartsWith("'")) pattern = "{" + pattern + "}";
      Command.CommandText = "SELECT " + MapColumn("P1884_3_64") + " FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_63") + "=" + pattern;
      value = Command.ExecuteScalar();
     }
     type += "(";
     from += " INNER JOIN " + MapTable("O1884_3") + " AS r ON r." + MapColumn("P1884_3_63") + "=l." + MapColumn("P1884_1_22") + ")";
     where.Insert(match.Index, "(r." + MapColumn("P1884_3_64") + "=" + value + " OR r." + MapColumn("P1884_3_68") + " LIKE '%." + value + "' OR r." + MapColumn("P1884_3_68") + " LIKE '%." + value + ".%')");
    }
    match = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1884_1_32\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    if (match.Success)
    {
     where.Remove(match.Index, match.Length);
     object value = null;
     if (match.Groups["InnerID"].Success)
     {
      value = match.Groups["InnerID"].Value;
     }
     else
     {
      string pattern = match.Groups["Guid"].Value;
      if (!pattern.StartsWith("{") && !pattern.StartsWith("'")) pattern = "{" + pattern + "}";
      Command.CommandText = "SELECT " + MapColumn("P1884_2_52") + " FROM " + MapTable("O1884_2") + " WHERE " + MapColumn("P1884_2_51") + "=" + pattern;
      value = Command.ExecuteScalar();
     }
     type += "(";
     from += " INNER JOIN " + MapTable("O1884_2") + " AS c ON c." + MapColumn("P1884_2_51") + "=l." + MapColumn("P1884_1_3") + ")";
     where.Insert(match.Index, "(c." + MapColumn("P1884_2_52") + "=" + value + " OR c." + MapColumn("P1884_2_61") + " LIKE '%." + value + "' OR c." + MapColumn("P1884_2_61") + " LIKE '%." + value + ".%')");
    }
   }
   else
   {
    where.Append(" WHERE l." + MapColumn("P1884_1_21") + " LIKE '%|" + Lang + "|%'");
   }
   if (CheckRight)
   {
    Dictionary<string, string> user = Manager.User;
    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
    {
     if (where.Length > 0)
     {
      where.Append(" AND ");
     }
     where.Append("l." + MapColumn("P1884_1_7") + "=?");
     Command.Parameters.Add("@" + "P1884_1_7", MapType("P1884_1_7")).Value = new Guid(user["ID"]);
    }
   }
   // type and from wrap the joins in the same nested parentheses as in List.
   Command.CommandText = "SELECT COUNT(*) FROM " + type + MapTable("O1884_1") + " AS l" + from + where;
   return Convert.ToInt32(Command.ExecuteScalar());
  }

  /// <summary>
  /// Moves the link from into the P1884_1_16 position held by the link to and shifts the links in
  /// between by one. Both ids are P1884_1_2 values, and equal ids do nothing.
  /// </summary>
  public void MoveRecommend(int from, int to)
  {
   if (from == to)
   {
    return;
   }
   Command.Parameters.Clear();
   // One parameter is added and its value is changed between queries. After the second read it
   // holds from, and the final UPDATE of each branch depends on that.
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2"));

   Command.CommandText = "SELECT " + MapColumn("P1884_1_16") + " FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_2") + "=?";
   Command.Parameters["@" + "P1884_1_2"].Value = to;
   // Convert.ToInt32 turns the null returned for a missing row into 0.
   int toValue = Convert.ToInt32(Command.ExecuteScalar());

   Command.CommandText = "SELECT " + MapColumn("P1884_1_16") + " FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_2") + "=?";
   Command.Parameters["@" + "P1884_1_2"].Value = from;
   int fromValue = Convert.ToInt32(Command.ExecuteScalar());
   // Moving up, with from at 5 and to at 2: positions 2, 3 and 4 become 3, 4 and 5, then from is
   // set to 2.
   if (fromValue > toValue)
   {
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_16") + "=" + MapColumn("P1884_1_16") + "+1 WHERE "
     + MapColumn("P1884_1_16") + ">=" + toValue + " AND " + MapColumn("P1884_1_16") + " < " + fromValue;
    Command.ExecuteNonQuery();
    // The shifting UPDATE has no ? placeholder. This statement's ? is filled by the parameter that
    // still holds from.
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_16") + "=" + toValue + " WHERE " + MapColumn("P1884_1_2") + "=?";
    Command.ExecuteNonQuery();
   }
   else if (fromValue == toValue)
   {
    // When both links share a position, every link above it moves up one and from is placed
    // directly after to. With both at 0, every positive position rises by one and from becomes 1.
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_16") + "=" + MapColumn("P1884_1_16") + "+1 WHERE "
     + MapColumn("P1884_1_16") + ">" + toValue;
    Command.ExecuteNonQuery();
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_16") + "=" + (toValue + 1) + " WHERE " + MapColumn("P1884_1_2") + "=?";
    Command.ExecuteNonQuery();
   }
   else
   {
    // Moving down, with from at 2 and to at 5: positions 3, 4 and 5 become 2, 3 and 4, then from
    // is set to 5.
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_16") + "=" + MapColumn("P1884_1_16") + "-1 WHERE "
     + MapColumn("P1884_1_16") + "<=" + toValue + " AND " + MapColumn("P1884_1_16") + " > " + fromValue;
    Command.ExecuteNonQuery();
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_16") + "=" + toValue + " WHERE " + MapColumn("P1884_1_2") + "=?";
    Command.ExecuteNonQuery();
   }
  }

  /// <summary>
  /// Same reordering as MoveRecommend, on the P1884_1_17 position instead of P1884_1_16, with the
  /// same parameter reuse and three cases.
  /// </summary>
  public void MoveHold(int from, int to)
  {
   if (from == to)
   {
    return;
   }
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2"));

   Command.CommandText = "SELECT " + MapColumn("P1884_1_17") + " FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_2") + "=?";
   Command.Parameters["@" + "P1884_1_2"].Value = to;
   int toValue = Convert.ToInt32(Command.ExecuteScalar());

   Command.CommandText = "SELECT " + MapColumn("P1884_1_17") + " FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_2") + "=?";
   Command.Parameters["@" + "P1884_1_2"].Value = from;
   int fromValue = Convert.ToInt32(Command.ExecuteScalar());
   if (fromValue > toValue)
   {
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_17") + "=" + MapColumn("P1884_1_17") + "+1 WHERE "
     + MapColumn("P1884_1_17") + ">=" + toValue + " AND " + MapColumn("P1884_1_17") + " < " + fromValue;
    Command.ExecuteNonQuery();
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_17") + "=" + toValue + " WHERE " + MapColumn("P1884_1_2") + "=?";
    Command.ExecuteNonQuery();
   }
   else if (fromValue == toValue)
   {
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_17") + "=" + MapColumn("P1884_1_17") + "+1 WHERE "
     + MapColumn("P1884_1_17") + ">" + toValue;
    Command.ExecuteNonQuery();
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_17") + "=" + (toValue + 1) + " WHERE " + MapColumn("P1884_1_2") + "=?";
    Command.ExecuteNonQuery();
   }
   else
   {
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_17") + "=" + MapColumn("P1884_1_17") + "-1 WHERE "
     + MapColumn("P1884_1_17") + "<=" + toValue + " AND " + MapColumn("P1884_1_17") + " > " + fromValue;
    Command.ExecuteNonQuery();
    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_17") + "=" + toValue + " WHERE " + MapColumn("P1884_1_2") + "=?";
    Command.ExecuteNonQuery();
   }
  }

  /// <summary>
  /// Records an incoming visit from a referrer URL. It finds the current-language link whose
  /// P1884_1_5 matches the referrer or one of its parent paths and skips repeat visits within 24
  /// hours. Otherwise it logs the visit in O1884_4, adds 1 to P1884_1_9 and returns the link's
  /// P1884_1_2. Any other case returns -1.
  /// </summary>
  public int IncrementIn(string referrer)
  {
   int id = -1;
   Guid url = Guid.Empty;
   string site = "http://" + System.Web.HttpContext.Current.Request.Url.Host + (System.Web.HttpContext.Current.Request.Url.IsDefaultPort ? "" : ":" + System.Web.HttpContext.Current.Request.Url.Port);
   // A referrer from this same site, compared without regard to case, is not counted.
   if (referrer.StartsWith(site, StringComparison.InvariantCultureIgnoreCase))
   {
    return -1;
   }
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_5", MapType("P1884_1_5"));
   int n = -1;
   string value = referrer;
   do
   {
    Command.Parameters["@" + "P1884_1_5"].Value = value;
    Command.CommandText = "SELECT TOP 1 " + MapColumn("P1884_1_1") + "," + MapColumn("P1884_1_2") + " FROM " + MapTable("O1884_1") + " WHERE "
     + MapColumn("P1884_1_21") + " LIKE '%|" + Lang + "|%' AND " + MapColumn("P1884_1_5") + "=?";
    DataReader = Command.ExecuteReader();
    if (DataReader.Read())
    {
     // The first match supplies both the Guid used in the log rows and the int id that is
     // returned.
     url = (Guid)DataReader[0];
     id = (int)DataReader[1];
     DataReader.Close();
     break;
    }
    // TrimEnd drops any trailing slashes, so the cut removes a whole segment while keeping the
    // slash before it.
    n = value.TrimEnd('/').LastIndexOf("/");
    if (n != -1)
    {
     value = value.Substring(0, n + 1);
    }
    // The reader is closed on each miss before the next pass reuses the Command.
    DataReader.Close();
   }
   while ((n != -1) && (value != "http://"));
   if (id == -1)
   {
    return -1;
   }

   System.Web.HttpRequest request = System.Web.HttpContext.Current.Request;
   // A browser that accepts cookies is checked with a per-instance, per-link cookie. Any other
   // browser is checked against the newest O1884_4 log row for its IP address and link.
   if (request.Browser.Cookies)
   {
    if (request.Cookies["Link_" + InstanceID + "_" + id] != null)
    {
     return -1;
    }
    System.Web.HttpCookie cookie = new System.Web.HttpCookie("Link_" + InstanceID + "_" + id);
    // The cookie lasts 24 hours. TimeSpan(0, 24, 0, 0) is 0 days and 24 hours.
    cookie.Expires = DateTime.Now.Add(new TimeSpan(0, 24, 0, 0));
    cookie.Domain = request.ServerVariables["SERVER_NAME"];
    cookie.Path = "/";
    System.Web.HttpContext.Current.Response.SetCookie(cookie);
   }
   else
   {
    Command.Parameters.Clear();
    Command.Parameters.Add("@" + "P1884_4_74", MapType("P1884_4_74")).Value = System.Web.HttpContext.Current.Request.UserHostAddress;
    Command.Parameters.Add("@" + "P1884_4_72", MapType("P1884_4_72")).Value = url;
    Command.CommandText = "SELECT TOP 1 " + MapColumn("P1884_4_73") + " FROM " + MapTable("O1884_4")
     + " WHERE " + MapColumn("P1884_4_74") + "=?"
     + " AND " + MapColumn("P1884_4_72") + "=? ORDER BY " + MapColumn("P1884_4_73") + " DESC";
    object lastInTime = Command.ExecuteScalar();
    // ExecuteScalar gives null when this address has never been logged for the link, so the visit
    // is counted.
    if (lastInTime != null)
    {
     TimeSpan ts = DateTime.Now - (DateTime)lastInTime;
     if (ts.TotalHours < 24)
     {
      return -1;
     }
    }
   }
   // The log row gets a fresh Guid, the link Guid, the current time and the client address. The
   // parameters are added in the column order of the INSERT.
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_4_70", MapType("P1884_4_70")).Value = Guid.NewGuid();
   Command.Parameters.Add("@" + "P1884_4_72", MapType("P1884_4_72")).Value = url;
   Command.Parameters.Add("@" + "P1884_4_73", MapType("P1884_4_73")).Value = DateTime.Now;
   Command.Parameters.Add("@" + "P1884_4_74", MapType("P1884_4_74")).Value = System.Web.HttpContext.Current.Request.UserHostAddress;
   Command.CommandText = "INSERT INTO " + MapTable("O1884_4")
    + "(" + MapColumn("P1884_4_70") + "," + MapColumn("P1884_4_72") + "," + MapColumn("P1884_4_73") + "," + MapColumn("P1884_4_74") + ") "
    + "VALUES(@P1884_4_70,@P1884_4_72,@P1884_4_73,@P1884_4_74)";
   Command.ExecuteNonQuery();

   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
   // The counter is only raised after a logged visit, so P1884_1_9 and the O1884_4 rows go up
   // together.
   Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_9") + "=" + MapColumn("P1884_1_9") + "+1 WHERE " + MapColumn("P1884_1_2") + "=?";
   Command.ExecuteNonQuery();
   return id;
  }

  /// <summary>
  /// Records an outgoing click. It adds 1 to P1884_1_23 and writes an O1884_5 log row with a new
  /// Guid, the link Guid, the time and the client address. An id with no link returns before
  /// anything is written.
  /// </summary>
  public void IncrementOut(int id)
  {
   Guid url = GetGuidFromInnerID(id);
   if (url == Guid.Empty)
   {
    return;
   }
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
   Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_23") + "=" + MapColumn("P1884_1_23") + "+1 WHERE " + MapColumn("P1884_1_2") + "=?";
   Command.ExecuteNonQuery();

   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_5_80", MapType("P1884_5_80")).Value = Guid.NewGuid();
   Command.Parameters.Add("@" + "P1884_5_82", MapType("P1884_5_82")).Value = url;
   Command.Parameters.Add("@" + "P1884_5_83", MapType("P1884_5_83")).Value = DateTime.Now;
   Command.Parameters.Add("@" + "P1884_5_84", MapType("P1884_5_84")).Value = System.Web.HttpContext.Current.Request.UserHostAddress;
   Command.CommandText = "INSERT INTO " + MapTable("O1884_5")
    + "(" + MapColumn("P1884_5_80") + "," + MapColumn("P1884_5_82") + "," + MapColumn("P1884_5_83") + "," + MapColumn("P1884_5_84") + ") "
    + "VALUES(@P1884_5_80,@P1884_5_82,@P1884_5_83,@P1884_5_84)";
   Command.ExecuteNonQuery();
  }

  /// <summary>
  /// Adds 1 to P1884_1_18 on the link. An unknown id updates no rows.
  /// </summary>
  public void IncrementUp(int id)
  {
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
   Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_18") + "=" + MapColumn("P1884_1_18") + "+1 WHERE " + MapColumn("P1884_1_2") + "=?";
   Command.ExecuteNonQuery();
  }

  /// <summary>
  /// Adds 1 to P1884_1_19 on the link. An unknown id updates no rows.
  /// </summary>
  public void IncrementDown(int id)
  {
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
   Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_19") + "=" + MapColumn("P1884_1_19") + "+1 WHERE " + MapColumn("P1884_1_2") + "=?";
   Command.ExecuteNonQuery();
  }

  /// <summary>
  /// Adds 1 to P1884_1_20 on the link. An unknown id updates no rows.
  /// </summary>
  public void IncrementError(int id)
  {
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
   Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_20") + "=" + MapColumn("P1884_1_20") + "+1 WHERE " + MapColumn("P1884_1_2") + "=?";
   Command.ExecuteNonQuery();
  }

  /// <summary>
  /// Reads the P1884_1_23 counter raised by IncrementOut. An unknown id makes ExecuteScalar return
  /// null, which Convert.ToInt32 turns into 0.
  /// </summary>
  public int GetOut(int id)
  {
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
   Command.CommandText = "SELECT " + MapColumn("P1884_1_23") + " FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_2") + "=?";
   return Convert.ToInt32(Command.ExecuteScalar());
  }

  /// <summary>
  /// Reads the P1884_1_18 counter raised by IncrementUp, with 0 for an unknown id.
  /// </summary>
  public int GetUp(int id)
  {
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
   Command.CommandText = "SELECT " + MapColumn("P1884_1_18") + " FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_2") + "=?";
   return Convert.ToInt32(Command.ExecuteScalar());
  }

  /// <summary>
  /// Reads the P1884_1_19 counter raised by IncrementDown, with 0 for an unknown id.
  /// </summary>
  public int GetDown(int id)
  {
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
   Command.CommandText = "SELECT " + MapColumn("P1884_1_19") + " FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_2") + "=?";
   return Convert.ToInt32(Command.ExecuteScalar());
  }

  /// <summary>
  /// Reads the P1884_1_20 counter raised by IncrementError, with 0 for an unknown id.
  /// </summary>
  public int GetError(int id)
  {
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2")).Value = id;
   Command.CommandText = "SELECT " + MapColumn("P1884_1_20") + " FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_2") + "=?";
   return Convert.ToInt32(Command.ExecuteScalar());
  }

  /// <summary>
  /// Bulk-changes links by property. CategoryID and RegionID move links from one Guid to another
  /// and copy the new target's columns onto them. Name, URL and Logo replace a substring in every
  /// link whose text contains it. Any other property value does nothing.
  /// </summary>
  public void Replace(string property, string from, string to)
  {
   switch (property)
   {
    case "CategoryID":
     {
      object oCategoryName, oCategoryGuid, oCategoryReferenceCount, oCategoryHasSelfLimitation, oCategoryIsPublish;
      Command.Parameters.Clear();
      // new Guid throws FormatException if to is not Guid text, before any query runs.
      Command.Parameters.Add("@" + "P1884_2_51", MapType("P1884_2_51")).Value = new Guid(to);
      Command.CommandText = "SELECT " + MapColumn("P1884_2_54", Lang) + "," + MapColumn("P1884_2_111") + "," + MapColumn("P1884_2_112") + ","
       + MapColumn("P1884_2_113") + "," + MapColumn("P1884_2_114") + " FROM " + MapTable("O1884_2")
       + " WHERE " + MapColumn("P1884_2_51") + "=?";
      DataReader = Command.ExecuteReader();
      // The result of Read is not checked. The five values are read from the row found for to.
      DataReader.Read();
      oCategoryName = DataReader[0];
      oCategoryGuid = DataReader[1];
      oCategoryReferenceCount = DataReader[2];
      oCategoryHasSelfLimitation = DataReader[3];
      oCategoryIsPublish = DataReader[4];
      DataReader.Close();
      // The parameter for to is not cleared. It stays first and fills the first ?, which sets
      // P1884_1_3 to the new Guid. The five category values follow, and from fills the ? in the
      // WHERE clause.
      Command.Parameters.Add("@" + "P1884_1_36", MapType("P1884_1_36")).Value = oCategoryName;
      Command.Parameters.Add("@" + "P1884_1_99", MapType("P1884_1_99")).Value = oCategoryGuid;
      Command.Parameters.Add("@" + "P1884_1_100", MapType("P1884_1_100")).Value = oCategoryReferenceCount;
      Command.Parameters.Add("@" + "P1884_1_101", MapType("P1884_1_101")).Value = oCategoryHasSelfLimitation;
      Command.Parameters.Add("@" + "P1884_1_102", MapType("P1884_1_102")).Value = oCategoryIsPublish;
      Command.Parameters.Add("@" + "P1884_1_3", MapType("P1884_1_3")).Value = new Guid(from);
      Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET "
       + MapColumn("P1884_1_3") + "=?," + MapColumn("P1884_1_36", Lang) + "=?," + MapColumn("P1884_1_99") + "=?,"
       + MapColumn("P1884_1_100") + "=?," + MapColumn("P1884_1_101") + "=?," + MapColumn("P1884_1_102") + "=? WHERE "
       + MapColumn("P1884_1_3") + "=?";
      Command.ExecuteNonQuery();
      break;
     }
    case "RegionID":
     {
      object oRegionName, oRegionGuid, oRegionReferenceCount, oRegionHasSelfLimitation, oRegionIsPublish;
      Command.Parameters.Clear();
      // As in the CategoryID branch, this parameter stays in the list and later supplies the new
      // P1884_1_22 value for the update.
      Command.Parameters.Add("@" + "P1884_3_63", MapType("P1884_3_63")).Value = new Guid(to);
      Command.CommandText = "SELECT " + MapColumn("P1884_3_66", Lang) + "," + MapColumn("P1884_3_122") + ","
       + MapColumn("P1884_3_123") + "," + MapColumn("P1884_3_124") + "," + MapColumn("P1884_3_125") + " FROM " + MapTable("O1884_3")
       + " WHERE " + MapColumn("P1884_3_63") + "=?";
      DataReader = Command.ExecuteReader();
      DataReader.Read();
      oRegionName = DataReader[0];
      oRegionGuid = DataReader[1];
      oRegionReferenceCount = DataReader[2];
      oRegionHasSelfLimitation = DataReader[3];
      oRegionIsPublish = DataReader[4];
      DataReader.Close();
      // Parameter order again follows the placeholders: the new Guid, the five region values, then
      // from for the WHERE clause.
      Command.Parameters.Add("@" + "P1884_1_38", MapType("P1884_1_38")).Value = oRegionName;
      Command.Parameters.Add("@" + "P1884_1_103", MapType("P1884_1_103")).Value = oRegionGuid;
      Command.Parameters.Add("@" + "P1884_1_104", MapType("P1884_1_104")).Value = oRegionReferenceCount;
      Command.Parameters.Add("@" + "P1884_1_105", MapType("P1884_1_105")).Value = oRegionHasSelfLimitation;
      Command.Parameters.Add("@" + "P1884_1_106", MapType("P1884_1_106")).Value = oRegionIsPublish;
      Command.Parameters.Add("@" + "P1884_1_22", MapType("P1884_1_22")).Value = new Guid(from);
      Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET "
       + MapColumn("P1884_1_22") + "=?," + MapColumn("P1884_1_38", Lang) + "=?," + MapColumn("P1884_1_103") + "=?,"
       + MapColumn("P1884_1_104") + "=?," + MapColumn("P1884_1_105") + "=?," + MapColumn("P1884_1_106") + "=? WHERE "
       + MapColumn("P1884_1_22") + "=?";
      Command.ExecuteNonQuery();
      break;
     }
    case "Name":
     {
      Command.Parameters.Clear();
      Command.Parameters.Add("@" + "P1884_1_4", MapType("P1884_1_4")).Value = from;
      // The adapter runs the SELECT with Command while it still has only the from parameter. The
      // rows are loaded into memory before the same Command is reused for the updates.
      OleDbDataAdapter da = new OleDbDataAdapter();
      da.SelectCommand = Command;
      DataTable data = new DataTable();
      Command.CommandText = "SELECT " + MapColumn("P1884_1_4", Lang) + "," + MapColumn("P1884_1_2") + " FROM " + MapTable("O1884_1")
       + " WHERE " + MapColumn("P1884_1_4", Lang) + " LIKE '%' + ? + '%'";
      da.Fill(data);
      // A second parameter is added only after Fill. Each update then sets position 0 to the new
      // text and position 1 to the row's P1884_1_2.
      Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2"));
      foreach (DataRow row in data.Rows)
      {
       // string.Replace is case-sensitive and replaces every occurrence. A stored name "ab ab"
       // with from "ab" and to "x" becomes "x x".
       Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
       Command.Parameters[1].Value = row[1];
       Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_4", Lang) + "=? WHERE " + MapColumn("P1884_1_2") + "=?";
       Command.ExecuteNonQuery();
      }
      break;
     }
    case "URL":
     {
      Command.Parameters.Clear();
      Command.Parameters.Add("@" + "P1884_1_5", MapType("P1884_1_5")).Value = from;
      // Same in-memory load and update loop as the Name branch, applied to P1884_1_5.
      OleDbDataAdapter da = new OleDbDataAdapter();
      da.SelectCommand = Command;
      DataTable data = new DataTable();
      Command.CommandText = "SELECT " + MapColumn("P1884_1_5") + "," + MapColumn("P1884_1_2") + " FROM " + MapTable("O1884_1")
       + " WHERE " + MapColumn("P1884_1_5") + " LIKE '%' + ? + '%'";
      da.Fill(data);
      Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2"));
      foreach (DataRow row in data.Rows)
      {
       Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
       Command.Parameters[1].Value = row[1];
       Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_5") + "=? WHERE " + MapColumn("P1884_1_2") + "=?";
       Command.ExecuteNonQuery();
      }
      break;
     }
    case "Logo":
     {
      Command.Parameters.Clear();
      Command.Parameters.Add("@" + "P1884_1_6", MapType("P1884_1_6")).Value = from;
      // Same in-memory load and update loop as the Name branch, applied to P1884_1_6.
      OleDbDataAdapter da = new OleDbDataAdapter();
      da.SelectCommand = Command;
      DataTable data = new DataTable();
      Command.CommandText = "SELECT " + MapColumn("P1884_1_6") + "," + MapColumn("P1884_1_2") + " FROM " + MapTable("O1884_1")
       + " WHERE " + MapColumn("P1884_1_6") + " LIKE '%' + ? + '%'";
      da.Fill(data);
      Command.Parameters.Add("@" + "P1884_1_2", MapType("P1884_1_2"));
      foreach (DataRow row in data.Rows)
      {
       Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
       Command.Parameters[1].Value = row[1];
       Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_6") + "=? WHERE " + MapColumn("P1884_1_2") + "=?";
       Command.ExecuteNonQuery();
      }
      break;
     }
   }
  }

  /// <summary>
  /// Reports whether any current-language link with P1884_1_12 false already has this exact
  /// P1884_1_5.
  /// </summary>
  public bool Exists(string url, int exception)
  {
   string query = string.Empty;
   // A positive exception leaves that P1884_1_2 out of the count, so a link being edited is not
   // counted against itself. Zero or a negative value counts every row.
   if (exception > 0)
   {
    query = " AND " + MapColumn("P1884_1_2") + "<>" + exception;
   }
   Command.Parameters.Clear();
   Command.Parameters.Add("@" + "P1884_1_5", MapType("P1884_1_5")).Value = url;
   Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_21") + " LIKE '%|" + Lang + "|%' AND "
    + MapColumn("P1884_1_12") + "=false AND " + MapColumn("P1884_1_5") + "=?" + query;
   return Convert.ToInt32(Command.ExecuteScalar()) > 0;
  }

  /// <summary>
  /// Explicit interface implementation forwarding to the inherited CheckRight, which Get, Modify,
  /// Delete, List and GetRecordCount test before adding the owner restriction.
  /// </summary>
  bool IDalBase.CheckRight
  {
   get
   {
    return CheckRight;
   }
   set
   {
    CheckRight = value;
   }
  }
 }
}
