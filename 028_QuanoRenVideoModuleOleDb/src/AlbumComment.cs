/*
 * Reads and writes rows of the O1989_19 table through the Command and DataReader inherited from
 * OleDbBase, turning logical names into physical tables, columns and types with MapTable,
 * MapColumn and MapType. Each method clears the command's parameters before binding its own,
 * because every call reuses that one command in turn. Rows keep a culture list in P1989_19_278
 * written as pipe-delimited language codes: Add seeds it with the current Lang, Modify appends
 * Lang when it is missing, and List and GetRecordCount return only rows whose list holds Lang.
 * List and GetRecordCount join each row to O1989_6 and rewrite the caller's condition in the same
 * way, so their filters agree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using QuanoRen.VideoModule.Dal;

namespace QuanoRen.VideoModule.OleDb
{
  /// <summary>
  /// AlbumComment
  /// </summary>
  public class AlbumComment : OleDbBase, QuanoRen.VideoModule.Dal.IAlbumComment, IDalBase
  {
    #region Methods :

    /// <summary>
    /// Returns the Inner-ID of the given comment’s Unique-ID.
    /// </summary>
    /// <param name="guid">Comment’s Unique-ID</param>
    public int GetInnerIDFromGuid(Guid guid)
    {
      Command.Parameters.Clear();
      Command.Parameters.Add("@P1989_19_266", MapType("P1989_19_266")).Value = guid;
      Command.CommandText = "SELECT " + MapColumn("P1989_19_267") + " FROM " + MapTable("O1989_19") + " WHERE " + MapColumn("P1989_19_266") + "=?";
      object ret = Command.ExecuteScalar();
      // ExecuteScalar yields null when no row matches, so an unknown Guid gives 0.
      if (ret == null)
        return 0;
      return (int)ret;
    }
    /// <summary>
    /// Returns the Unique-ID of the given comment’s Inner-ID.
    /// </summary>
    /// <param name="id">Comment’s Inner-ID</param>
    public Guid GetGuidFromInnerID(object id)
    {
      Command.Parameters.Clear();
      Command.Parameters.Add("@P1989_19_267", MapType("P1989_19_267")).Value = id;
      Command.CommandText = "SELECT " + MapColumn("P1989_19_266") + " FROM " + MapTable("O1989_19") + " WHERE " + MapColumn("P1989_19_267") + "=?";
      object ret = Command.ExecuteScalar();
      // No matching row gives null from ExecuteScalar, so an unknown id gives Guid.Empty.
      if (ret == null)
        return Guid.Empty;
      return (Guid)ret;
    }

    /// <summary>
    /// Returns a comment’s information
    /// </summary>
    /// <param name="id">The comment’s Inner-ID/Unique-ID</param>
    public Dictionary<string, object> Get(object id)
    {
      Dictionary<string, object> ret = new Dictionary<string, object>();
      StringBuilder stmt = new StringBuilder("SELECT TOP 1");
      stmt.Append(" " + MapColumn("P1989_19_266"));
      stmt.Append("," + MapColumn("P1989_19_267"));
      stmt.Append("," + MapColumn("P1989_19_268"));
      stmt.Append("," + MapColumn("P1989_19_269"));
      stmt.Append("," + MapColumn("P1989_19_270"));
      stmt.Append("," + MapColumn("P1989_19_271"));
      stmt.Append("," + MapColumn("P1989_19_272"));
      stmt.Append("," + MapColumn("P1989_19_273"));
      stmt.Append("," + MapColumn("P1989_19_274"));
      stmt.Append("," + MapColumn("P1989_19_275"));
      stmt.Append("," + MapColumn("P1989_19_276"));
      stmt.Append(" FROM " + MapTable("O1989_19"));
      // A Guid argument is matched against P1989_19_266; any other value, such as an int, is
      // matched against P1989_19_267.
      if (id is Guid)
      {
        stmt.Append(" WHERE " + MapColumn("P1989_19_266") + "=?");
        Command.Parameters.Clear();
        Command.Parameters.Add("@P1989_19_266", MapType("P1989_19_266")).Value = id;
      }
      else
      {
        stmt.Append(" WHERE " + MapColumn("P1989_19_267") + "=?");
        Command.Parameters.Clear();
        Command.Parameters.Add("@P1989_19_267", MapType("P1989_19_267")).Value = id;
      }
      Command.CommandText = stmt.ToString();
      DataReader = Command.ExecuteReader();
      // When no row matches, the result is null, not an empty dictionary; the reader is closed
      // first so the shared command can run again.
      if (!DataReader.HasRows) { DataReader.Close(); return null; }
      DataReader.Read();
      // Values are read by position, so this order must follow the SELECT list built above.
      int i = 0;
      ret["P1989_19_266"] = DataReader[i++];
      ret["P1989_19_267"] = DataReader[i++];
      ret["P1989_19_268"] = DataReader[i++];
      // P1989_19_269, P1989_19_272 and P1989_19_275 may be NULL in the database; they become
      // Guid.Empty, so callers test against Guid.Empty and not DBNull.
      ret["P1989_19_269"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
      ret["P1989_19_270"] = DataReader[i++];
      ret["P1989_19_271"] = DataReader[i++];
      ret["P1989_19_272"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
      ret["P1989_19_273"] = DataReader[i++];
      ret["P1989_19_274"] = DataReader[i++];
      ret["P1989_19_275"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
      ret["P1989_19_276"] = DataReader[i++];
      DataReader.Close();
      return ret;
    }

    /// <summary>
    /// Adds a new comment to the database
    /// </summary>
    /// <param name="item">The information about the new comment</param>
    public void Add(Dictionary<string, object> item)
    {
      Command.Parameters.Clear();
      // The culture list starts as the current language wrapped in pipes, such as "|en|";
      // Dictionary.Add throws if the caller already supplied this key, and the caller's dictionary
      // is changed.
      item.Add("P1989_19_278", "|" + Lang + "|");
      StringBuilder stmt1 = new StringBuilder();
      StringBuilder stmt2 = new StringBuilder();
      PrepareParameters(stmt1, stmt2, item);
      Command.CommandText = "INSERT INTO " + MapTable("O1989_19") + "(" + stmt1 + ") VALUES(" + stmt2 + ")";
      Command.ExecuteNonQuery();
    }

    /// <summary>
    /// Modifies the information about a comment
    /// </summary>
    /// <param name="id">The comment’s Inner-ID</param>
    /// <param name="changes">The modifications</param>
    public void Modify(int id, Dictionary<string, object> changes)
    {
      Command.Parameters.Clear();
      Command.Parameters.Add("@P1989_19_267", MapType("P1989_19_267")).Value = id;
      Command.CommandText = "SELECT " + MapColumn("P1989_19_278") + " FROM " + MapTable("O1989_19") + " WHERE " + MapColumn("P1989_19_267") + "=?";
      // The stored culture list is read first so the current language can be added to it within
      // the same update.
      string culture = Convert.ToString(Command.ExecuteScalar());
      // With Lang "fr" and a stored "|en|", the list becomes "|en|fr|"; a stored "|fr|" leaves it
      // as it is, so a language is never listed twice.
      if (!culture.Contains("|" + Lang + "|")) changes.Add("P1989_19_278", culture + Lang + "|");
      StringBuilder stmt = new StringBuilder("UPDATE " + MapTable("O1989_19") + " SET ");
      Command.Parameters.Clear();
      PrepareParameters(stmt, changes);
      // The id parameter is added after the ones from PrepareParameters because the ? placeholders
      // bind by position and the WHERE marker comes last.
      Command.Parameters.Add("@P1989_19_267", MapType("P1989_19_267")).Value = id;
      Command.CommandText = stmt + " WHERE " + MapColumn("P1989_19_267") + "=?";
      Command.ExecuteNonQuery();
    }

    /// <summary>
    /// Deletes a comment from the database
    /// </summary>
    /// <param name="id">The comment’s Inner-ID</param>
    public void Delete(int id)
    {
      // The Guid is looked up before the delete; afterwards the row is gone and the lookup would
      // return Guid.Empty.
      Guid i = this.GetGuidFromInnerID(id);
      Command.Parameters.Clear();
      Command.Parameters.Add("@P1989_19_267", MapType("P1989_19_267")).Value = id;
      Command.CommandText = "DELETE FROM " + MapTable("O1989_19") + " WHERE " + MapColumn("P1989_19_267") + "=?";
      Command.ExecuteNonQuery();

      // Other rows whose P1989_19_269 held the deleted row's Guid get NULL there, which Get and
      // List then report as Guid.Empty.
      Command.Parameters.Clear();
      Command.Parameters.Add("@P1989_19_269", MapType("P1989_19_269")).Value = i;
      Command.CommandText = "UPDATE " + MapTable("O1989_19") + " SET " + MapColumn("P1989_19_269") + "=null WHERE " + MapColumn("P1989_19_269") + "=?";
      Command.ExecuteNonQuery();
    }

    /// <summary>
    /// Returns list of the comments
    /// </summary>
    /// <param name="page">Page number</param>
    /// <param name="pageSize">The count of needed records. Pass –1 if you need all records.</param>
    /// <param name="condition">Filter condition</param>
    /// <remarks>Filter condition can contain all columns of the comment and the album keywords.
    /// Also can contain empty string.
    /// Sort expression can contain all columns of the comment.</remarks>
    public DataTable List(int page, int pageSize, string condition, string sort)
    {
      // making handle of return
      DataTable ret = new DataTable();
      ret.Columns.Add("P1989_19_266", MapCSType("P1989_19_266"));
      ret.Columns.Add("P1989_19_267", MapCSType("P1989_19_267"));
      ret.Columns.Add("P1989_19_268", MapCSType("P1989_19_268"));
      ret.Columns.Add("P1989_19_269", MapCSType("P1989_19_269"));
      ret.Columns.Add("P1989_19_270", MapCSType("P1989_19_270"));
      ret.Columns.Add("P1989_19_271", MapCSType("P1989_19_271"));
      ret.Columns.Add("P1989_19_272", MapCSType("P1989_19_272"));
      ret.Columns.Add("P1989_19_273", MapCSType("P1989_19_273"));
      ret.Columns.Add("P1989_19_274", MapCSType("P1989_19_274"));
      ret.Columns.Add("P1989_19_275", MapCSType("P1989_19_275"));
      ret.Columns.Add("P1989_19_276", MapCSType("P1989_19_276"));
      // These last two columns are not in O1989_19; they are filled from the joined O1989_6 row.
      ret.Columns.Add("P1989_19_279", MapCSType("P1989_19_279"));
      ret.Columns.Add("P1989_19_280", MapCSType("P1989_19_280"));
      Command.Parameters.Clear();
      // making join string
      string jointable = " INNER JOIN " + MapTable("O1989_6") + " AS m ON " + "m." + MapColumn("P1989_6_95") + "=" + "mc." + MapColumn("P1989_19_268");

      // making where string
      StringBuilder wherestring = new StringBuilder();
      if (!string.IsNullOrEmpty(condition))
      {
        // The caller's condition is placed after the Lang filter and wrapped in parentheses, so an
        // OR inside it cannot bring in rows of other languages.
        wherestring.Append(" WHERE P1989_19_278 LIKE '%|" + Lang + "|%' AND ");
        wherestring.Append("(" + condition + ")");
        // P1989_19_279 is not a column of O1989_19, so a test on it is rewritten to the joined
        // column P1989_6_96; the lookbehind keeps it from matching inside a longer name, and only
        // the first occurrence is replaced.
        Match m = System.Text.RegularExpressions.Regex.Match(wherestring.ToString(), @"(?<!\w)P1989_19_279\s?=\s?(?<v>.*)(\s|$)", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        if (m.Success)
        {
          wherestring.Remove(m.Index, m.Length);
          wherestring.Insert(m.Index, " m." + MapColumn("P1989_6_96") + "=" + m.Groups["v"].Value + " ");
        }
        // A quoted P1989_19_280 value is moved onto the Lang-specific P1989_6_97 column of the
        // joined table; the backreference needs the closing quote to match the opening one, and
        // the value is written back in single quotes.
        m = System.Text.RegularExpressions.Regex.Match(wherestring.ToString(), @"(?<!\w)P1989_19_280\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        if (m.Success)
        {
          wherestring.Remove(m.Index, m.Length);
          wherestring.Insert(m.Index, " m." + MapColumn("P1989_6_97", Lang) + "='" + m.Groups["v"].Value + "' ");
        }
        // ParseCondition runs after both rewrites and gets "mc", the alias given to O1989_19 in
        // the FROM clause.
        ParseCondition(wherestring, "mc");
      }
      else
        wherestring.Append(" WHERE mc." + MapColumn("P1989_19_278") + " LIKE '%|" + Lang + "|%'");
      // making sort
      if (!string.IsNullOrEmpty(sort))
        sort = " ORDER BY " + ParseSort(sort, "mc");
      else
        sort = " ORDER BY mc." + MapColumn("P1989_19_267") + " DESC";
      // preparing return value
       StringBuilder  stmt = new StringBuilder("SELECT");
      // TOP reads only up to the end of the wanted page: page 3 with pageSize 10 reads at most 30
      // rows, of which the loop skips 20 and keeps 10.
      if ((page > 0) && (pageSize > 0))
      {
        stmt.Append(" TOP " + page * pageSize);
      }
      stmt.Append(" mc." + MapColumn("P1989_19_266"));
      stmt.Append(",mc." + MapColumn("P1989_19_267"));
      stmt.Append(",mc." + MapColumn("P1989_19_268"));
      stmt.Append(",mc." + MapColumn("P1989_19_269"));
      stmt.Append(",mc." + MapColumn("P1989_19_270"));
      stmt.Append(",mc." + MapColumn("P1989_19_271"));
      stmt.Append(",mc." + MapColumn("P1989_19_272"));
      stmt.Append(",mc." + MapColumn("P1989_19_273"));
      stmt.Append(",mc." + MapColumn("P1989_19_274"));
      stmt.Append(",mc." + MapColumn("P1989_19_275"));
      stmt.Append(",mc." + MapColumn("P1989_19_276"));
      stmt.Append(",m." + MapColumn("P1989_6_96"));
      stmt.Append(",m." + MapColumn("P1989_6_97", Lang));
      stmt.Append(" FROM " + MapTable("O1989_19") + " AS mc");
      stmt.Append(jointable);
      stmt.Append(wherestring);
      stmt.Append(sort);
      Command.CommandText = stmt.ToString();
      int n = 0;
      int resultCount = 0;
      // With pageSize -1 no TOP is added and the loop keeps every row, so startRecord has no
      // effect; with page 0 and a positive pageSize, startRecord is negative and the first
      // pageSize rows are kept.
      int startRecord = (page - 1) * pageSize;
      DataReader = Command.ExecuteReader();
      while (DataReader.Read()) /* retrieving records */
      {
        if (pageSize != -1)
        {
          // Rows before the page are counted and skipped; once pageSize rows are kept, the loop
          // stops without reading the rest.
          if (n < startRecord) { n++; continue; }
          else if (resultCount == pageSize) break;
        }
        DataRow row = ret.NewRow();
        int j = 0;
        row["P1989_19_266"] = DataReader[j++];
        row["P1989_19_267"] = DataReader[j++];
        row["P1989_19_268"] = DataReader[j++];
        // Same DBNull-to-Guid.Empty rule as Get, for the same three columns.
        row["P1989_19_269"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j]; j++;
        row["P1989_19_270"] = DataReader[j++];
        row["P1989_19_271"] = DataReader[j++];
        row["P1989_19_272"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j]; j++;
        row["P1989_19_273"] = DataReader[j++];
        row["P1989_19_274"] = DataReader[j++];
        row["P1989_19_275"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j]; j++;
        row["P1989_19_276"] = DataReader[j++];
        // The last two reader columns are m.P1989_6_96 and the Lang column of P1989_6_97, stored
        // under the names that conditions use for them.
        row["P1989_19_279"] = DataReader[j++];
        row["P1989_19_280"] = DataReader[j++];
        ret.Rows.Add(row);
        resultCount++;
      }
      DataReader.Close();
      return ret;
    }

    /// <summary>
    /// Gets the count of the records
    /// </summary>
    /// <param name="condition">Filter condition</param>
    /// <remarks>Filter condition can contain all columns of the comment and the album keywords.
    /// Also can contain empty string.</remarks>
    public int GetRecordCount(string condition)
    {
      // Builds the same join and filter as List, so the count equals the rows List returns when it
      // is not paged.
      Command.Parameters.Clear();
      // making join string
      string jointable = " INNER JOIN " + MapTable("O1989_6") + " AS m ON " + "m." + MapColumn("P1989_6_95") + "=" + "mc." + MapColumn("P1989_19_268");

      // making where string
      StringBuilder wherestring = new StringBuilder();
      if (!string.IsNullOrEmpty(condition))
      {
        wherestring.Append(" WHERE P1989_19_278 LIKE '%|" + Lang + "|%' AND ");
        wherestring.Append("(" + condition + ")");
        Match m = System.Text.RegularExpressions.Regex.Match(wherestring.ToString(), @"(?<!\w)P1989_19_279\s?=\s?(?<v>.*)(\s|$)", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        if (m.Success)
        {
          wherestring.Remove(m.Index, m.Length);
          wherestring.Insert(m.Index, " m." + MapColumn("P1989_6_96") + "=" + m.Groups["v"].Value + " ");
        }
        m = System.Text.RegularExpressions.Regex.Match(wherestring.ToString(), @"(?<!\w)P1989_19_280\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        if (m.Success)
        {
          wherestring.Remove(m.Index, m.Length);
          wherestring.Insert(m.Index, " m." + MapColumn("P1989_6_97", Lang) + "='" + m.Groups["v"].Value + "' ");
        }
        ParseCondition(wherestring, "mc");
      }
      else
        wherestring.Append(" WHERE mc." + MapColumn("P1989_19_278") + " LIKE '%|" + Lang + "|%'");
      // prepare statement and handle
      Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1989_19") + " AS mc" + jointable + wherestring;
      // Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
      return Convert.ToInt32(Command.ExecuteScalar());
    }

    #endregion

    /// <summary>
    /// Explicit interface implementation that forwards to the base property, so IDalBase callers
    /// read and set the same flag as OleDbBase.
    /// </summary>
    bool IDalBase.CheckRight
    {
      get { return base.CheckRight; }
      set { base.CheckRight = value; }
    }
  }
}
