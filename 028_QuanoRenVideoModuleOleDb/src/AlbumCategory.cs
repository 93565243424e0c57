/*
 * Stores categories in table O1989_14 as a tree and reads and rewrites them there. Each row has a
 * Guid key P1989_14_223, an integer key P1989_14_224, a parent Guid P1989_14_225 and a path string
 * P1989_14_233 such as "0.2.5", which lists the integer keys of the row's ancestors. Add, Modify
 * and Move rebuild that path by walking the parent chain, and Delete and the cycle checks match on
 * it with LIKE. All methods share the inherited Command and DataReader, so each one clears or
 * resets parameters before a query and closes the reader before the next execute. OleDb binds "?"
 * placeholders by position, so parameters must be added in the same order as their placeholders in
 * the SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
namespace QuanoRen.VideoModule.OleDb
{
	/// <summary>
	/// 滵殻栔堎郔剻邀習郔
	/// </summary>
	public class AlbumCategory:OleDbBase, Dal.IAlbumCategory
	{
		#region Uitls
		/// <summary>
		/// 赽祸ID腹逄腐礿ID
		/// </summary>
		/// <param name="guid">ID腹逄</param>
		/// <returns>腹逄腔礿ID</returns>
		public int GetInnerIDFromGuid(Guid guid)
		{			
			// Command is shared by every method, so leftover parameters from an earlier call are
			// removed first; the parameter name is only a label because OleDb binds the single "?"
			// by position.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_14_223", MapType("P1989_14_223")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1989_14_224") + " FROM " + MapTable("O1989_14") + " WHERE " + MapColumn("P1989_14_223") + "=?";
			object obj_ID=Command.ExecuteScalar();
			// ExecuteScalar gives null when no row matches, and 0 is returned to mean "not found".
			if (obj_ID == null)
			{
				return 0;
			}
			else
			{
				// The unboxing cast needs the stored value to be exactly an int.
				return (int)obj_ID;
			}
		}
		/// <summary>
		/// 憩離腹逄腔腐礿ID
		/// </summary>
		/// <param name="id">腐礿ID</param>
		/// <returns>腹逄</returns>
		public Guid GetGuidFromInnerID(object id)
		{
			// Mirrors GetInnerIDFromGuid: it looks up P1989_14_223 by P1989_14_224.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_14_224", MapType("P1989_14_224")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1989_14_223") + " FROM " + MapTable("O1989_14") + " WHERE " + MapColumn("P1989_14_224") + "=?";
			object obj_ID = Command.ExecuteScalar();
			if (obj_ID == null)
			{
				// No matching row yields Guid.Empty rather than an exception.
				return Guid.Empty;
			}
			else
			{
				return (Guid)obj_ID;
			}
		}
		#endregion Utils
		#region Implementation of IDal
		/// <summary>
		/// ぃ赽礿ID麼瘍栔殻峈湔
		/// </summary>
		/// <param name="id">腐礿ID</param>
		public Dictionary<string, object> Get(object id)
		{
			// Accepts a string, a Guid or a numeric key. A string is first matched against
			// P1989_14_370. If nothing matches, a GUID-shaped string becomes a Guid and is looked
			// up by P1989_14_223, a digits-only string is looked up by P1989_14_224, and any other
			// string returns null. Get returns null whenever no row is found.
			Dictionary<string, object> item = new Dictionary<string, object>();
			// The column order here must match the positional reads at the end of the method;
			// adding or moving a column means changing both places.
			StringBuilder sql_select = new StringBuilder("SELECT TOP 1");
			sql_select.Append(" " + MapColumn("P1989_14_223"));
			sql_select.Append("," + MapColumn("P1989_14_224"));
			sql_select.Append("," + MapColumn("P1989_14_226", Lang));
			sql_select.Append("," + MapColumn("P1989_14_374"));
			sql_select.Append("," + MapColumn("P1989_14_225"));
			sql_select.Append("," + MapColumn("P1989_14_227", Lang));
			sql_select.Append("," + MapColumn("P1989_14_230", Lang));
			sql_select.Append("," + MapColumn("P1989_14_231", Lang));
			sql_select.Append("," + MapColumn("P1989_14_228"));
			sql_select.Append("," + MapColumn("P1989_14_229"));
			sql_select.Append("," + MapColumn("P1989_14_373"));
			sql_select.Append("," + MapColumn("P1989_14_368"));
			sql_select.Append("," + MapColumn("P1989_14_369"));
			sql_select.Append("," + MapColumn("P1989_14_370"));
			sql_select.Append("," + MapColumn("P1989_14_371"));
			sql_select.Append("," + MapColumn("P1989_14_372"));
			sql_select.Append(" FROM " + MapTable("O1989_14"));
			bool hasRows = false;
			if(id is string)
			{
				// Concatenating the StringBuilder calls ToString without changing it, so
				// sql_select can still receive a different WHERE clause further down.
				Command.CommandText = sql_select + " WHERE " + MapColumn("P1989_14_370") + "=?";			  
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_14_370", MapType("P1989_14_370")).Value = id;
				DataReader = Command.ExecuteReader();
				// When this lookup finds a row, hasRows stays true, the second query is skipped,
				// and the open reader is read below.
				hasRows = DataReader.HasRows;
			 
				if (!hasRows) //涵轎腳表絞え
				{ DataReader.Close(); 			 			   
				   // This accepts 32 hexadecimal digits in 8-4-4-4-12 groups, with hyphens
				   // optional and surrounding braces optional, which is the shape the Guid(string)
				   // constructor accepts in these forms.
				   if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
				   { //赽畚敕殻腹逄闡橉
						id = new Guid(id.ToString());
				   }
				   else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))               //轎BC腕苤腕腔諾和恆啣
				   {
						return null;				       
				   }
				}
			}			
			if (!hasRows)
			{
				// Numeric ids, whether passed as int or as a digit string, take the else branch.
				if (id is Guid)
				{ //腹逄
					sql_select.Append(" WHERE " + MapColumn("P1989_14_223") + "=?");
				    Command.Parameters.Clear();
				    Command.Parameters.Add("@P1989_14_223", MapType("P1989_14_223")).Value = id;
	  			}
				else
				{ //礿ID
					sql_select.Append(" WHERE " + MapColumn("P1989_14_224") + "=?");
				    Command.Parameters.Clear();
				    Command.Parameters.Add("@P1989_14_224", MapType("P1989_14_224")).Value = id;
				}
				Command.CommandText = sql_select.ToString();
				DataReader = Command.ExecuteReader();
				
				// An unknown Guid or integer key returns null, so callers must check for null.
				if (!DataReader.HasRows)
				{ //轎腳蕨
				    DataReader.Close(); 
					return null;
				}
			}
		    // TOP 1 limits the result to one row, so a single Read positions the reader on it.
		    DataReader.Read();
			int ord = 0;
			item.Add("P1989_14_223", DataReader[ord++]);
			item.Add("P1989_14_224", DataReader[ord++]);
			item.Add("P1989_14_226", DataReader[ord++]);
			item.Add("P1989_14_374", DataReader[ord++]);
			// A null parent is reported as Guid.Empty, which is how a root row appears to callers.
			item.Add("P1989_14_225", DataReader[ord] == System.DBNull.Value ? Guid.Empty : DataReader[ord]);
			ord++;
			item.Add("P1989_14_227", DataReader[ord++]);
			item.Add("P1989_14_230", DataReader[ord++]);
			item.Add("P1989_14_231", DataReader[ord++]);
			item.Add("P1989_14_228", DataReader[ord++]);
			item.Add("P1989_14_229", DataReader[ord++]);
			item.Add("P1989_14_373", DataReader[ord++]);
			item.Add("P1989_14_368", DataReader[ord++]);
			item.Add("P1989_14_369", DataReader[ord++]);
			// When P1989_14_370 is null, the integer key at position 1 is used instead. For
			// example, a row with key 12 and no P1989_14_370 reports 12, and Get("12") finds it
			// again through the digit branch.
			item.Add("P1989_14_370", DataReader[ord] == System.DBNull.Value ? DataReader[1] : DataReader[ord]);
			ord++;
			item.Add("P1989_14_371", DataReader[ord++]);
			item.Add("P1989_14_372", DataReader[ord++]);
			DataReader.Close(); 
			return item;
		}
		
		/// <summary>
		/// 蛁
		/// </summary>
		/// <param name="item">腐礿</param>
		public void Add(Dictionary<string, object> item)
		{
			// The new row's P1989_14_232 is one past the current maximum; if the maximum is 7 the
			// row gets 8, and an empty table gives DBNull, which becomes 1.
			Command.Parameters.Clear();
			Command.CommandText = "SELECT MAX(" + MapColumn("P1989_14_232") + ") + 1 FROM " + MapTable("O1989_14");
			object tempValue = Command.ExecuteScalar();
			if (tempValue == DBNull.Value)
			{
				item.Add("P1989_14_232", 1);
			}
			else
			{
				item.Add("P1989_14_232",tempValue);
			}
			
			// P1989_14_234 starts as "|Lang|". Modify appends further values so the field reads
			// like "|a|b|", and List and GetRecordCount filter on it with LIKE '%|Lang|%'.
			item.Add("P1989_14_234", "|" + Lang + "|");
			if(item.ContainsKey("P1989_14_225"))
			{ //遣壽
                // A DBNull parent makes the row a root, whose path is just "0".
                if (item["P1989_14_225"] == System.DBNull.Value)
                { //逄
                    item["P1989_14_233"] = "0";
                }
                else
                {
                    Command.Parameters.Clear();
                    // One parameter is created once, and only its Value changes on each pass of
                    // the loop.
                    Command.Parameters.Add("@P1989_14_223", MapType("P1989_14_223"));
                    string str_Parent = "";
                    object obj_ParentGuid = item["P1989_14_225"];
                    object obj_ParentID = null;
                    // Each pass looks up the row whose P1989_14_223 equals the current Guid,
                    // prepends ".{its P1989_14_224}", and moves to that row's parent. For example,
                    // parent key 5 whose own parent is key 2 (a root) gives ".2.5" and the path
                    // "0.2.5". The path holds ancestors only, never the row's own key.
                    while (!Convert.IsDBNull(obj_ParentGuid))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_14_225") + "," + MapColumn("P1989_14_224") + " FROM " + MapTable("O1989_14") + " WHERE " + MapColumn("P1989_14_223") + "=?";
                        Command.Parameters["@P1989_14_223"].Value = obj_ParentGuid;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            // If an ancestor Guid has no row, the walk stops and the path keeps
                            // only the ancestors found so far.
                            DataReader.Close(); break;
                        }
                        DataReader.Read();
                        obj_ParentGuid = DataReader[0];
                        obj_ParentID = DataReader[1];
                        DataReader.Close(); 
                        str_Parent = "." + obj_ParentID + str_Parent;
                    }
                    item["P1989_14_233"] = "0" + str_Parent;
                }
			} else {
				// When no parent is given, the row is stored as a root with an explicit DBNull
				// parent.
				item["P1989_14_225"] = System.DBNull.Value;
				item["P1989_14_233"] = "0";
			}
			// P1989_14_235 is a flag, not a stored column. True places the row at
			// MAX(P1989_14_228)+1, or at 1 if every value is null, and false stores 0. The flag is
			// removed so that it is not inserted.
			if(item.ContainsKey("P1989_14_235"))
			{ //癹蛁
				if(Convert.ToBoolean(item["P1989_14_235"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P1989_14_228") + ") + 1 FROM " + MapTable("O1989_14");
					object obj_MaxValue = Command.ExecuteScalar();
					if (obj_MaxValue == DBNull.Value)
					{
						item["P1989_14_228"] = 1;
					}
					else
					{
						item["P1989_14_228"] = obj_MaxValue;
					}
				}
				else
				{
					item["P1989_14_228"] = 0;
				}
				item.Remove("P1989_14_235");
			}
			// The same flag handling as above, applied to P1989_14_236 and P1989_14_229.
			if(item.ContainsKey("P1989_14_236"))
			{ //癹菴蛁
				if(Convert.ToBoolean(item["P1989_14_236"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P1989_14_229") + ") + 1 FROM " + MapTable("O1989_14");
					object obj_MaxValue = Command.ExecuteScalar();
					if (obj_MaxValue == DBNull.Value)
					{
						item["P1989_14_229"] = 1;
					}
					else
					{
						item["P1989_14_229"] = obj_MaxValue;
					}
				}
				else
				{
					item["P1989_14_229"] = 0;
				}
				item.Remove("P1989_14_236");
			}
			StringBuilder sql_Cols = new StringBuilder();
			StringBuilder sql_Para = new StringBuilder();

			Command.Parameters.Clear();
			// PrepareParameters receives both empty builders and the finished item, and its output
			// supplies the column list and the VALUES list of the INSERT. It must run after every
			// key above has been added or removed.
			PrepareParameters(sql_Cols, sql_Para, item);
			Command.CommandText = "INSERT INTO " + MapTable("O1989_14") + "(" + sql_Cols + ") VALUES(" + sql_Para + ")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// 盓
		/// </summary>
		/// <param name="id">腐礿ID</param>
		/// <param name="changes">禡剿腐礿笢腔剿涴</param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			// First writes the key named P1989_14_226 with Lang appended, and P1989_14_368 to
			// P1989_14_371, into table O1989_6, on the row whose P1989_6_98 equals this category's
			// Guid. Then it handles a parent change, the language list and the two flags, and
			// finally updates O1989_14.
			Command.Parameters.Clear();
			string str_Cols = null;
			// The dictionary key is the column name with Lang concatenated directly onto it,
			// unlike the plain keys checked below.
			if(changes.ContainsKey("P1989_14_226" + Lang))
			{ //での
				Command.Parameters.Add("@P1989_6_125", MapType("P1989_6_125")).Value = changes["P1989_14_226" + Lang];
				str_Cols = MapColumn("P1989_6_125", Lang) + "=?";
			}
			if(changes.ContainsKey("P1989_14_368"))
			{ //SEO杅呷
				Command.Parameters.Add("@P1989_6_337", MapType("P1989_6_337")).Value = changes["P1989_14_368"];
				// str_Cols is null until the first column is added, so a comma is only placed
				// between entries.
				if(str_Cols != null) {str_Cols += ",";}
				str_Cols += MapColumn("P1989_6_337") + "=?";
			}
			if(changes.ContainsKey("P1989_14_369"))
			{ //SEO潠藝
				Command.Parameters.Add("@P1989_6_338", MapType("P1989_6_338")).Value = changes["P1989_14_369"];
				if(str_Cols != null) {str_Cols += ",";}
				str_Cols += MapColumn("P1989_6_338") + "=?";
			}
			if(changes.ContainsKey("P1989_14_370"))
			{ //SEO衵啣
				Command.Parameters.Add("@P1989_6_339", MapType("P1989_6_339")).Value = changes["P1989_14_370"];
				if(str_Cols != null) {str_Cols += ",";}
				str_Cols += MapColumn("P1989_6_339") + "=?";
			}
			if(changes.ContainsKey("P1989_14_371"))
			{ //SEOで啣
				Command.Parameters.Add("@P1989_6_340", MapType("P1989_6_340")).Value = changes["P1989_14_371"];
				if(str_Cols != null) {str_Cols += ",";}
				str_Cols += MapColumn("P1989_6_340") + "=?";
			}
			if(str_Cols != null)
			{
				// id is an int and is embedded as text. This SELECT fetches the category's Guid so
				// it can fill the last placeholder of the UPDATE.
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_14_223") + " FROM " + MapTable("O1989_14") 
				                          + " WHERE " + MapColumn("P1989_14_224") + "=" + id;
			    // This parameter is added after the SET parameters, matching the final "?" in the
			    // WHERE clause of the UPDATE.
			    Command.Parameters.Add("@P1989_6_98", MapType("P1989_6_98")).Value = Command.ExecuteScalar();
				Command.CommandText = "UPDATE " + MapTable("O1989_6") + " SET " + str_Cols 
					                          + " WHERE " + MapColumn("P1989_6_98") + "=?";
				Command.ExecuteNonQuery();
			}
			if (changes.ContainsKey("P1989_14_225") && !Convert.IsDBNull(changes["P1989_14_225"]))
			{//脤換堗洎賤
			    //怀堤眒絞вПぺ觴腹逄與腔滵殻栔測鎢
			    Command.Parameters.Clear();
			    Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1989_14") 
			                        + " WHERE " + MapColumn("P1989_14_223") + "=?"
			                        + " AND (" + MapColumn("P1989_14_224") + "=" + id 
			                        + " OR " + MapColumn("P1989_14_233") + " LIKE '%." + id + "'"
			                        + " OR " + MapColumn("P1989_14_233") + " LIKE '%." + id + ".%')";
			    Command.Parameters.Add("@P1989_14_223", MapType("P1989_14_223")).Value = changes["P1989_14_225"];
			    if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
			    {
			        changes.Remove("P1989_14_225");
			    }
			}
			// If the current Lang is missing from P1989_14_234, it is appended. For example, "|a|"
			// with Lang "b" becomes "|a|b|".
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_14_224", MapType("P1989_14_224")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1989_14_234") + " FROM " + MapTable("O1989_14") 
									+ " WHERE " + MapColumn("P1989_14_224") + "=?";
			string str_Lang = Convert.ToString(Command.ExecuteScalar());
			if(!str_Lang.Contains( "|" + Lang + "|"))
			{
				changes.Add("P1989_14_234", str_Lang + Lang + "|");
			}
			
			// The old path is read before parameters are cleared, while the P1989_14_224 parameter
			// from the language query still holds id.
			if(changes.ContainsKey("P1989_14_225"))
			{//脤換堗洎賤
			    //赽數呾祥謗ゾ褫悜諳腔諾
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_14_233") + " FROM " + MapTable("O1989_14") + " WHERE " + MapColumn("P1989_14_224") + "=?";
				object obj_Parent = Command.ExecuteScalar();
				if(changes["P1989_14_225"] == System.DBNull.Value)
				{ //逄
					changes["P1989_14_233"] =  "0";
				}
				else
				{
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1989_14_223", MapType("P1989_14_223"));
                    string str_Parent = "";
                    object obj_ParentGuid = changes["P1989_14_225"];
                    object obj_ParentID = null;
                    while (!Convert.IsDBNull(obj_ParentGuid))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_14_225") + "," + MapColumn("P1989_14_224") + " FROM " + MapTable("O1989_14") + " WHERE " + MapColumn("P1989_14_223") + "=?";
                        Command.Parameters["@P1989_14_223"].Value = obj_ParentGuid;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close(); break;
                        }
                        DataReader.Read();
                        obj_ParentGuid = DataReader[0];
                        obj_ParentID = DataReader[1];
                        DataReader.Close();
                        str_Parent = "." + obj_ParentID + str_Parent;
                    }
                    changes["P1989_14_233"] = "0" + str_Parent;
				}
				string strParentStr = obj_Parent + "." + id;
				string strSelfStr = changes["P1989_14_233"] + "." + id;
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_233")
					+ "='" + strSelfStr + "' + Right(" + MapColumn("P1989_14_233") + ",Len(" + MapColumn("P1989_14_233") 
					+ ") - " + strParentStr.Length + ") WHERE " + MapColumn("P1989_14_233") + "='" + strParentStr + "' OR " + MapColumn("P1989_14_233") + " LIKE '" + strParentStr + ".%'";
				Command.ExecuteNonQuery();
			}
			// The same flag handling as in Add; it rewrites the changes before they become SET
			// pairs.
			if(changes.ContainsKey("P1989_14_235"))
			{ //癹蛁
				if(Convert.ToBoolean(changes["P1989_14_235"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P1989_14_228") + ") + 1 FROM " + MapTable("O1989_14");
					object obj_MaxValue = Command.ExecuteScalar();
					if (obj_MaxValue == DBNull.Value)
					{
						changes["P1989_14_228"] = 1;
					}
					else
					{
						changes["P1989_14_228"] = obj_MaxValue;
					}
				}
				else
				{
					changes["P1989_14_228"] = 0;
				}
				changes.Remove("P1989_14_235");
			}
			if(changes.ContainsKey("P1989_14_236"))
			{ //癹菴蛁
				if (Convert.ToBoolean(changes["P1989_14_236"]))
				{
					Command.CommandText = "SELECT MAX(" + MapColumn("P1989_14_229") + ") + 1 FROM " + MapTable("O1989_14");
					object obj_MaxValue = Command.ExecuteScalar();
					if (obj_MaxValue == DBNull.Value)
					{
						changes["P1989_14_229"] = 1;
					}
					else
					{
						changes["P1989_14_229"] = obj_MaxValue;
					}
				}
				else
				{
					changes["P1989_14_229"] = 0;
				}
				changes.Remove("P1989_14_236");
			}
			// The key parameter is added after PrepareParameters so that it binds to the final "?"
			// in the WHERE clause, after all the SET placeholders.
			StringBuilder sql_Upd = new StringBuilder("UPDATE " + MapTable("O1989_14") + " SET ");
			Command.Parameters.Clear();
			PrepareParameters(sql_Upd, changes);
			
			Command.Parameters.Add("@P1989_14_224", MapType("P1989_14_224")).Value = id;
			Command.CommandText = sql_Upd + " WHERE " + MapColumn("P1989_14_224") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// 刉壺
		/// </summary>
		/// <param name="id">腐礿ID</param>
		public void Delete(int id)
		{
			Command.CommandText = "DELETE FROM " + MapTable("O1989_14") + " WHERE " + MapColumn("P1989_14_224") + "=? OR "
				+ MapColumn("P1989_14_233") + " LIKE '%." + id + "' OR " + MapColumn("P1989_14_233") + " LIKE '%." + id + ".%'";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_14_224", MapType("P1989_14_224")).Value = id;
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// 薯蹈
		/// </summary>
		/// <param name="from">渣昫腔腐礿ID</param>
		/// <param name="to">硃腔腐礿ID</param>
		public void Move(int from, int to)
		{
			// Moves `from` next to `to`. It gives `from` the same parent as `to`, rewrites the
			// paths of `from`'s subtree, and shifts the P1989_14_232 values so that `from` takes
			// over `to`'s value.
			if(from == to)
			{
				return;
			}
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_14_224", MapType("P1989_14_224"));
			// The move is refused without error when `to` is a descendant of `from`, because that
			// would create a cycle.
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1989_14")
								+ " WHERE " + MapColumn("P1989_14_224") + "=? AND (" + MapColumn("P1989_14_233")
								+ " LIKE '%." + from + "' OR " + MapColumn("P1989_14_233") + " LIKE '%." + from + ".%')";
			Command.Parameters["@P1989_14_224"].Value = to;
			if(Convert.ToInt32(Command.ExecuteScalar())>0){
				return;
			}
			//堤眒囀趼睫腔曹苤潠傖
			Command.CommandText = "SELECT " + MapColumn("P1989_14_225") + "," + MapColumn("P1989_14_232") + " FROM " + MapTable("O1989_14") 
									+ " WHERE " + MapColumn("P1989_14_224") + "=?";
			// The parameter still holds `to`, so this reads `to`'s parent and its P1989_14_232
			// value.
			DataReader = Command.ExecuteReader();
			DataReader.Read();
			object obj_Parent = DataReader[0];
			int int_Sort = Convert.ToInt32(DataReader[1]);
			DataReader.Close();
			Command.CommandText = "SELECT " + MapColumn("P1989_14_224") + "," + MapColumn("P1989_14_232") + " FROM " + MapTable("O1989_14")
									+ " WHERE " + MapColumn("P1989_14_224") + "=?";
			Command.Parameters["@P1989_14_224"].Value = from;
			DataReader = Command.ExecuteReader();
			DataReader.Read();
			object obj_Changed = DataReader[0];
			int int_ChangedSort = Convert.ToInt32(DataReader[1]);
			DataReader.Close();
			// The parameter now holds `from`, so this returns `from`'s current path.
			Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_14_233") + " FROM " + MapTable("O1989_14")
									+ " WHERE " + MapColumn("P1989_14_224") + "=?";
			object ParentStr =  Command.ExecuteScalar();
			string strFirstStr;
			// The new path for `from` is built from `to`'s parent chain, using the same walk as in
			// Add.
			if(obj_Parent == System.DBNull.Value)
			{ //逄
				strFirstStr = "0";
			}
			else
			{
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1989_14_223", MapType("P1989_14_223"));
                string str_Parent = "";
                object obj_ParentGuid = obj_Parent;
                object obj_ParentID = null;
                while (!Convert.IsDBNull(obj_ParentGuid))
                {
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_14_225") + "," + MapColumn("P1989_14_224") + " FROM " + MapTable("O1989_14") + " WHERE " + MapColumn("P1989_14_223") + "=?";
                    Command.Parameters["@P1989_14_223"].Value = obj_ParentGuid;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows)
                    {
                        DataReader.Close(); break;
                    }
                    DataReader.Read();
                    obj_ParentGuid = DataReader[0];
                    obj_ParentID = DataReader[1];
                    DataReader.Close();
                    str_Parent = "." + obj_ParentID + str_Parent;
                }
                strFirstStr = "0" + str_Parent;
			}
			// This rewrites `from`'s descendants in the same way as Modify. With `from` = 9 moving
			// from path "0.2" to "0.4", a child path "0.2.9" becomes "0.4.9".
			string strParentStr = ParentStr + "." + obj_Changed;
			string strSelfStr = strFirstStr + "." + obj_Changed;
			//蜆傖睿植囀趼睫杅擂
			Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_233")
				+ "='" + strSelfStr + "' + Right(" + MapColumn("P1989_14_233") + ",Len(" + MapColumn("P1989_14_233") 
				+ ") - " + strParentStr.Length + ") WHERE " + MapColumn("P1989_14_233") + "='" + strParentStr + "' OR " + MapColumn("P1989_14_233") + " LIKE '" + strParentStr + ".%'";
			Command.ExecuteNonQuery();
			//蜆傖渣昫腔杅擂
			Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_225")
								+ "=?" + "," + MapColumn("P1989_14_233") + "='" + strFirstStr + "'"
								+ " WHERE " + MapColumn("P1989_14_224") + "=?";
			Command.Parameters.Clear();
			// The parameters are added in the order of the placeholders: the parent Guid first,
			// then the key.
			Command.Parameters.Add("@P1989_14_225", MapType("P1989_14_225")).Value = obj_Parent;
			Command.Parameters.Add("@P1989_14_224", MapType("P1989_14_224")).Value = from;
			Command.ExecuteNonQuery();
			//閥蜊潠傖
			if (int_ChangedSort > int_Sort)
			{
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_232")
										+ "=" + MapColumn("P1989_14_232") + "+1 WHERE " + MapColumn("P1989_14_232")
										+ ">=" + int_Sort + " AND " + MapColumn("P1989_14_232") + " < " + int_ChangedSort;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_232")
										+ "=" + int_Sort + " WHERE " + MapColumn("P1989_14_224") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_14_224", MapType("P1989_14_224")).Value = from;
				Command.ExecuteNonQuery();
			}
			else if(int_ChangedSort == int_Sort)
			{
				// When both values are equal, every row at or above that value, `from` included,
				// is incremented by one, and `from` is not assigned separately.
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_232")
										+ "=" + MapColumn("P1989_14_232") + "+1 WHERE " + MapColumn("P1989_14_232")
										+ ">=" + int_Sort + "";
				Command.ExecuteNonQuery();
			}
			else
			{
				// Moving down, with `to` at 6 and `from` at 3: rows at 4 to 6 become 3 to 5 and
				// `from` becomes 6, so it lands just after `to`.
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_232")
										+ "=" + MapColumn("P1989_14_232") + "-1 WHERE " + MapColumn("P1989_14_232")
										+ "<=" + int_Sort + " AND " + MapColumn("P1989_14_232") + " > " + int_ChangedSort;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_232")
										+ "=" + int_Sort + " WHERE " + MapColumn("P1989_14_224") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_14_224", MapType("P1989_14_224")).Value = from;
				Command.ExecuteNonQuery();
			}
		}

		public void MoveRecommend(int from, int to)
		{
			// Reorders by P1989_14_228 only, using the same shifting rules as Move but without any
			// change to the tree.
			if (from == to)
			{
				return;
			}
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_14_224", MapType("P1989_14_224"));
			Command.CommandText = "SELECT " + MapColumn("P1989_14_228") + " FROM " + MapTable("O1989_14") + " WHERE " + MapColumn("P1989_14_224") + "=?";
			Command.Parameters["@P1989_14_224"].Value = to;
			int int_Sort = Convert.ToInt32(Command.ExecuteScalar());
			Command.CommandText = "SELECT " + MapColumn("P1989_14_228") + " FROM " + MapTable("O1989_14") + " WHERE " + MapColumn("P1989_14_224") + "=?"; 
			Command.Parameters["@P1989_14_224"].Value = from;
			// The parameter is left holding `from`, so the UPDATEs below that filter on the key
			// target `from`.
			int int_ChangedSort = Convert.ToInt32(Command.ExecuteScalar());
			if (int_ChangedSort > int_Sort)
			{
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_228")
										+ "=" + MapColumn("P1989_14_228") + "+1 WHERE " + MapColumn("P1989_14_228")
										+ ">=" + int_Sort + " AND " + MapColumn("P1989_14_228") + " < " + int_ChangedSort;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_228")
										+ "=" + int_Sort + " WHERE " + MapColumn("P1989_14_224") + "=?";
				Command.ExecuteNonQuery();
			}
			else if (int_ChangedSort == int_Sort)
			{
				// When the values are equal, rows strictly above move up by one and `from` is set
				// to the value plus one, so it lands directly after `to`.
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_228")
										+ "=" + MapColumn("P1989_14_228") + "+1 WHERE " + MapColumn("P1989_14_228")
										+ ">" + int_Sort + "";
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_228")
										+ "=" + (int_Sort + 1) + " WHERE " + MapColumn("P1989_14_224") + "=?";
				Command.ExecuteNonQuery();
			}
			else
			{
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_228")
										+ "=" + MapColumn("P1989_14_228") + "-1 WHERE " + MapColumn("P1989_14_228")
										+ "<=" + int_Sort + " AND " + MapColumn("P1989_14_228") + " > " + int_ChangedSort;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_228")
										+ "=" + int_Sort + " WHERE " + MapColumn("P1989_14_224") + "=?";
				Command.ExecuteNonQuery();
			}
		}

		public void MoveHold(int from, int to)
		{
			// Does the same as MoveRecommend, but over P1989_14_229.
			if (from == to)
			{
				return;
			}
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_14_224", MapType("P1989_14_224"));
			Command.CommandText = "SELECT " + MapColumn("P1989_14_229") + " FROM " + MapTable("O1989_14") + " WHERE " + MapColumn("P1989_14_224") + "=?";
			Command.Parameters["@P1989_14_224"].Value = to;
			int int_Sort = Convert.ToInt32(Command.ExecuteScalar());
			Command.CommandText = "SELECT " + MapColumn("P1989_14_229") + " FROM " + MapTable("O1989_14") + " WHERE " + MapColumn("P1989_14_224") + "=?"; 
			Command.Parameters["@P1989_14_224"].Value = from;
			// As in MoveRecommend, the parameter keeps `from` for the UPDATEs that filter on the
			// key.
			int int_ChangedSort = Convert.ToInt32(Command.ExecuteScalar());
			if (int_ChangedSort > int_Sort)
			{
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_229")
										+ "=" + MapColumn("P1989_14_229") + "+1 WHERE " + MapColumn("P1989_14_229")
										+ ">=" + int_Sort + " AND " + MapColumn("P1989_14_229") + " < " + int_ChangedSort;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_229")
										+ "=" + int_Sort + " WHERE " + MapColumn("P1989_14_224") + "=?";
				Command.ExecuteNonQuery();
			}
			else if (int_ChangedSort == int_Sort)
			{
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_229")
										+ "=" + MapColumn("P1989_14_229") + "+1 WHERE " + MapColumn("P1989_14_229")
										+ ">" + int_Sort + "";
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_229")
										+ "=" + (int_Sort + 1) + " WHERE " + MapColumn("P1989_14_224") + "=?";
				Command.ExecuteNonQuery();
			}
			else
			{
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_229")
										+ "=" + MapColumn("P1989_14_229") + "-1 WHERE " + MapColumn("P1989_14_229")
										+ "<=" + int_Sort + " AND " + MapColumn("P1989_14_229") + " > " + int_ChangedSort;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1989_14") + " SET " + MapColumn("P1989_14_229")
										+ "=" + int_Sort + " WHERE " + MapColumn("P1989_14_224") + "=?";
				Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// 儂蘇
		/// </summary>
		/// <param name="page">蜊ヶ鄯</param>
		/// <param name="pageSize">厾ヶ腕杅</param>
		/// <param name="condition">伂綴逄儂</param>
		/// <returns>椹窒鯡</returns>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			// The DataTable columns differ from those of Get: P1989_14_225 is included and
			// P1989_14_230 and P1989_14_231 are not. The reads in the loop must follow the SELECT
			// order below.
			DataTable dt_ret = new DataTable();
			dt_ret.Columns.Add("P1989_14_223", MapCSType("P1989_14_223"));
			dt_ret.Columns.Add("P1989_14_224", MapCSType("P1989_14_224"));
			dt_ret.Columns.Add("P1989_14_225", MapCSType("P1989_14_225"));
			dt_ret.Columns.Add("P1989_14_226", MapCSType("P1989_14_226"));
			dt_ret.Columns.Add("P1989_14_374", MapCSType("P1989_14_374"));
			dt_ret.Columns.Add("P1989_14_227", MapCSType("P1989_14_227"));
			dt_ret.Columns.Add("P1989_14_228", MapCSType("P1989_14_228"));
			dt_ret.Columns.Add("P1989_14_229", MapCSType("P1989_14_229"));
			dt_ret.Columns.Add("P1989_14_373", MapCSType("P1989_14_373"));
			dt_ret.Columns.Add("P1989_14_368", MapCSType("P1989_14_368"));
			dt_ret.Columns.Add("P1989_14_369", MapCSType("P1989_14_369"));
			dt_ret.Columns.Add("P1989_14_370", MapCSType("P1989_14_370"));
			dt_ret.Columns.Add("P1989_14_371", MapCSType("P1989_14_371"));
			dt_ret.Columns.Add("P1989_14_372", MapCSType("P1989_14_372"));
			Command.Parameters.Clear();
			StringBuilder sql_where = new StringBuilder();
			if (!String.IsNullOrEmpty(condition))
			{
				Match m = null;
				// Here the language filter names the column unmapped, unlike the branch without a
				// condition. The whole clause, including the caller's condition, is then passed to
				// ParseCondition.
				sql_where.Append(" WHERE " + "P1989_14_234" + " LIKE '%|" + Lang + "|%' AND ");
				sql_where.Append( "(" + condition + ")");
				// This replaces the first test of the P1989_14_235 flag with a test on
				// P1989_14_228. For example, "P1989_14_235=true" or "=1" becomes "P1989_14_228>0",
				// and false or 0 becomes "P1989_14_228=0". The lookarounds require start of text,
				// whitespace or "(" before it, and whitespace, ")" or end of text after it.
				m = Regex.Match(sql_where.ToString(), @"(?<=(^|\s|\())P1989_14_235\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (m.Success)
				{
					// m.Index points into a string built from sql_where, so Remove and Insert at
					// that index edit the same text.
					sql_where.Remove(m.Index, m.Length);
					if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
					{
				    	sql_where.Insert(m.Index, "P1989_14_228>0");	
					}
					else
					{
				    	sql_where.Insert(m.Index, "P1989_14_228=0");
					}
				}
				// The same rewrite as above, for P1989_14_236 and P1989_14_229.
				m = Regex.Match(sql_where.ToString(), @"(?<=(^|\s|\())P1989_14_236\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (m.Success)
				{
					sql_where.Remove(m.Index, m.Length);
					if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
					{
				    	sql_where.Insert(m.Index, "P1989_14_229>0");	
					}
					else
					{
				    	sql_where.Insert(m.Index, "P1989_14_229=0");
					}
				}
				ParseCondition(sql_where, "");
			}
			else
			{
				sql_where.Append(" WHERE " + MapColumn("P1989_14_234") + " LIKE '%|" + Lang + "|%'");
			}
			
			if (!String.IsNullOrEmpty(sort))
			{ //潠儂
				sort = " ORDER BY " + ParseSort(sort, "");  
			}
            else
            {
                sort = " ORDER BY " + MapColumn("P1989_14_232") + " ASC";
            }
		    
			StringBuilder sql_select = new StringBuilder("SELECT");
			// Paging happens partly in SQL. For page 3 with size 10, the query takes TOP 30 and
			// the loop skips the first 20 rows and keeps the next 10. If page or pageSize is zero
			// or less, no TOP is added.
			if(page > 0 && pageSize > 0){
				sql_select.Append(" TOP " + page * pageSize);
			}			
			sql_select.Append(" " + MapColumn("P1989_14_223"));
			sql_select.Append("," + MapColumn("P1989_14_224"));
			sql_select.Append("," + MapColumn("P1989_14_225"));
			sql_select.Append("," + MapColumn("P1989_14_226", Lang));
			sql_select.Append("," + MapColumn("P1989_14_374"));
			sql_select.Append("," + MapColumn("P1989_14_227", Lang));
			sql_select.Append("," + MapColumn("P1989_14_228"));
			sql_select.Append("," + MapColumn("P1989_14_229"));
			sql_select.Append("," + MapColumn("P1989_14_373"));
			sql_select.Append("," + MapColumn("P1989_14_368"));
			sql_select.Append("," + MapColumn("P1989_14_369"));
			sql_select.Append("," + MapColumn("P1989_14_370"));
			sql_select.Append("," + MapColumn("P1989_14_371"));
			sql_select.Append("," + MapColumn("P1989_14_372"));
			sql_select.Append(" FROM " + MapTable("O1989_14"));
			sql_select.Append(sql_where + sort);
			Command.CommandText = sql_select.ToString();
			//湔苤耿蹈涴
			int retCount = 0; 
			int j = 0;
			int StartCount = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 turns off skipping and the row limit, so every row is returned.
				// A pageSize of 0 makes j equal pageSize on the first row, so the table comes back
				// empty.
				if (pageSize != -1)
				{
					if (retCount < StartCount)
					{
						retCount++;continue;			
					}
					else if(j == pageSize )
					{//むキ
						break;
					}
				}
				DataRow dr_item = dt_ret.NewRow();
				int ord = 0;
				dr_item["P1989_14_223"] = DataReader[ord++];
				dr_item["P1989_14_224"] = DataReader[ord++];
				// A null parent becomes Guid.Empty, as in Get.
				dr_item["P1989_14_225"] = DataReader[ord] == System.DBNull.Value ? Guid.Empty : DataReader[ord];
				ord++;
				dr_item["P1989_14_226"] = DataReader[ord++];
				dr_item["P1989_14_374"] = DataReader[ord++];
				dr_item["P1989_14_227"] = DataReader[ord++];
				dr_item["P1989_14_228"] = DataReader[ord++];
				dr_item["P1989_14_229"] = DataReader[ord++];
				dr_item["P1989_14_373"] = DataReader[ord++];
				dr_item["P1989_14_368"] = DataReader[ord++];
				dr_item["P1989_14_369"] = DataReader[ord++];
				// A null P1989_14_370 falls back to the integer key at position 1, as in Get.
				dr_item["P1989_14_370"] = DataReader[ord] == System.DBNull.Value ? DataReader[1] : DataReader[ord];
				ord++;
				dr_item["P1989_14_371"] = DataReader[ord++];
				dr_item["P1989_14_372"] = DataReader[ord++];
				dt_ret.Rows.Add(dr_item);
				j++;
			}
			DataReader.Close();
			return dt_ret;
		}

		/// <summary>
		/// 楷冞腐礿腕杅
		/// </summary>
		/// <param name="condition">潠儂逄儂</param>
		/// <returns>腕杅</returns>
		public int GetRecordCount(string condition)
		{
			// Builds the same language-filtered WHERE clause as List, but does not rewrite
			// P1989_14_235 or P1989_14_236 tests before calling ParseCondition.
			Command.Parameters.Clear();
			StringBuilder sql_where = new StringBuilder();
			if (!String.IsNullOrEmpty(condition))
			{	
				sql_where.Append(" WHERE " + "P1989_14_234" + " LIKE '%|" + Lang + "|%' AND ");
				sql_where.Append( "(" + condition + ")");
				ParseCondition(sql_where, "");
			}
			else
			{
				sql_where.Append(" WHERE " + MapColumn("P1989_14_234") + " LIKE '%|" + Lang + "|%'");
			}
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1989_14") + sql_where;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		#endregion Implementation of IDal
		#region IDalBase 냥燊
		bool IDalBase.CheckRight
		{
			// The explicit interface property forwards both get and set to the CheckRight
			// inherited from the base class.
			get { return base.CheckRight; }
			set { base.CheckRight = value; }
		}
		#endregion IDalBase 냥燊
	}
}
