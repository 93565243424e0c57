/*
 * Reads and writes the O2616_3 category table through the inherited OLE DB Command and DataReader,
 * with MapTable, MapColumn and MapType turning the logical names into real SQL. Rows form a tree:
 * P2616_3_73 holds the parent's P2616_3_65 value, and P2616_3_88 holds a dot-separated path of
 * ancestor P2616_3_66 ids that starts with "0". Add, Modify, Delete and Move build and rewrite
 * that path. P2616_3_87, P2616_3_77 and P2616_3_78 are table-wide order numbers: Add seeds them
 * with MAX+1, and the Move methods renumber them. Every method shares the one Command and resets
 * its positional parameters before each statement, so calls must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
using QuanoRen.ClassifiedsModule.Dal;
namespace QuanoRen.ClassifiedsModule.OleDb
{
	/// <summary>
	/// Keeps no state of its own; everything goes through members reached via OleDbBase, such as
	/// Command, DataReader, Lang and the Map, Prepare and Parse helpers.
	/// </summary>
	public class Category : OleDbBase,ICategory,IDalBase
	{
		#region ICategory 成员
		/// <summary>
		/// 取得一条记录的内部ID(映射ID)
		/// </summary>
		/// <param name="guid">实体全局ID</param>
		/// <returns>该记录对应的内部ID</returns>
		public int GetInnerIDFromGuid(Guid guid)
		{
			#region DBImp
			// Clearing first drops parameters left by an earlier call on the shared Command. OLE
			// DB binds the ? markers by position, so the one parameter added here fills the single
			// ?.
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2616_3_65",MapType("P2616_3_65")).Value=guid;
			this.Command.CommandText="SELECT "+MapColumn("P2616_3_66")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_65")+"=?";
			object result=this.Command.ExecuteScalar();
			// A P2616_3_65 value with no row gives a null scalar, and the method returns 0 for it.
			// A found value is unboxed straight to int.
			if(result==null)
				return 0;
			return (int)result;
			#endregion
		}
		/// <summary>
		/// 取得一条记录的全局ID
		/// </summary>
		/// <param name="id">内部ID(映射ID)</param>
		/// <returns>该记录的全局ID</returns>
		public Guid GetGuidFromInnerID(object id)
		{
			#region DBImp
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2616_3_66",MapType("P2616_3_66")).Value=id;
			this.Command.CommandText="SELECT "+MapColumn("P2616_3_65")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_66")+"=?";
			object result=this.Command.ExecuteScalar();
			// An unknown id returns Guid.Empty rather than throwing; a found value is unboxed
			// straight to Guid.
			if(result==null)
				return Guid.Empty;
			return (Guid)result;
			#endregion
		}
		
		/// <summary>
		/// 获取单行数据
		/// </summary>
		/// <param name="id">类别ID或者是类别Guid</param>
		/// <returns></returns>
		public Dictionary<string,object> Get(object id)
		{
			#region DBImp
			// Looks a row up by the text column P2616_3_82, by a Guid in P2616_3_65, or by
			// P2616_3_66. It returns the row's columns keyed by logical name, or null when nothing
			// matches.
			Dictionary<string,object> dic=new Dictionary<string,object>();
			// The column order here fixes the reader positions used further down, so a new column
			// must go at the same place in both lists. Five of the columns are mapped with Lang.
			StringBuilder sql=new StringBuilder("SELECT TOP 1");
			sql.Append(" "+MapColumn("P2616_3_65"));
			sql.Append(","+MapColumn("P2616_3_66"));
			sql.Append(","+MapColumn("P2616_3_73"));
			sql.Append(","+MapColumn("P2616_3_74",Lang));
			sql.Append(","+MapColumn("P2616_3_122"));
			sql.Append(","+MapColumn("P2616_3_75",Lang));
			sql.Append(","+MapColumn("P2616_3_76",Lang));
			sql.Append(","+MapColumn("P2616_3_77"));
			sql.Append(","+MapColumn("P2616_3_78"));
			sql.Append(","+MapColumn("P2616_3_79"));
			sql.Append(","+MapColumn("P2616_3_80" ));
			sql.Append(","+MapColumn("P2616_3_81" ));
			sql.Append(","+MapColumn("P2616_3_82"));
			sql.Append(","+MapColumn("P2616_3_83"));
			sql.Append(","+MapColumn("P2616_3_84"));
			sql.Append(","+MapColumn("P2616_3_85",Lang));
			sql.Append(","+MapColumn("P2616_3_86",Lang));
			sql.Append(" FROM "+MapTable("O2616_3"));
			// found is set only when the P2616_3_82 lookup hits; the reader is then left open and
			// read directly below.
			bool found=false;
			#region 判断传入参数类型
			if(id is string)
			{
				// sql already holds SELECT TOP 1 and the column list, so this query returns at
				// most one row.
				this.Command.CommandText=sql+" WHERE "+MapColumn("P2616_3_82")+"=?";
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2616_3_82",MapType("P2616_3_82")).Value=id;
				this.DataReader=this.Command.ExecuteReader();
				if(!this.DataReader.HasRows) //名称没有正确匹配
				{
					this.DataReader.Close();
					// A string with no P2616_3_82 match is tried as a Guid (32 hex digits,
					// optional braces and hyphens) and converted for the P2616_3_65 lookup. An
					// all-digit string stays a string and is matched against P2616_3_66; anything
					// else returns null. Example: "42" falls through to WHERE P2616_3_66=? with
					// "42".
					if(Regex.IsMatch(id.ToString(),@"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$")) //判断是不是Guid字符
						id=new Guid(id.ToString());
					else if(!Regex.IsMatch(id.ToString(),@"^\d+$"))	//判断是不是数字
						return null;
				}
				else
					found=true;
			}				
			if(!found)
			{
				// Guids, including strings converted above, are matched on P2616_3_65; every other
				// value, such as an int, is matched on P2616_3_66.
				if(id is Guid)
				{
					sql.Append(" WHERE "+MapColumn("P2616_3_65")+"=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2616_3_65",MapType("P2616_3_65")).Value=id;
				}
				else
				{
					sql.Append(" WHERE "+MapColumn("P2616_3_66")+"=?");
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2616_3_66",MapType("P2616_3_66")).Value=id;
				}
				#endregion
				this.Command.CommandText=sql.ToString();
				this.DataReader=this.Command.ExecuteReader();
				// No row here returns null after closing the reader, so callers must check for
				// null before indexing the result.
				if(!this.DataReader.HasRows)
				{
					this.DataReader.Close();
					return null;
				}
			}
			// Values are read by position, with i counting through the SELECT list in order.
			this.DataReader.Read();
			int i=0;
			dic["P2616_3_65"]=this.DataReader[i++];
			dic["P2616_3_66"]=this.DataReader[i++];
			// A DBNull parent is stored as Guid.Empty, so callers see Guid.Empty rather than
			// DBNull for a root row.
			dic["P2616_3_73"]=this.DataReader[i]==DBNull.Value?Guid.Empty:this.DataReader[i];
			i++;
			dic["P2616_3_74"]=this.DataReader[i++];
			dic["P2616_3_122"]=this.DataReader[i++];
			dic["P2616_3_75"]=this.DataReader[i++];
			dic["P2616_3_76"]=this.DataReader[i++];
			dic["P2616_3_77"]=this.DataReader[i++];
			dic["P2616_3_78"]=this.DataReader[i++];
			dic["P2616_3_79"]=this.DataReader[i++];
			dic["P2616_3_80"]=this.DataReader[i++];
			dic["P2616_3_81"]=this.DataReader[i++];
			dic["P2616_3_82"]=this.DataReader[i++];
			dic["P2616_3_83"]=this.DataReader[i++];
			dic["P2616_3_84"]=this.DataReader[i++];
			dic["P2616_3_85"]=this.DataReader[i++];
			dic["P2616_3_86"]=this.DataReader[i++];
			// The reader is closed before returning so that the shared Command can run another
			// statement.
			this.DataReader.Close();
			return dic;
			#endregion
		}
		/// <summary>
		/// 添加一条新记录
		/// </summary>
		/// <param name="item">包含新记录信息的实体</param>
		public void Add(Dictionary<string,object> item)
		{
			#region DBImp
			// P2616_3_87 gets one more than the table's current maximum, so a new row goes last;
			// MAX over an empty table is DBNull, which gives 1. item.Add throws if the caller
			// already supplied P2616_3_87 or P2616_3_89.
			this.Command.Parameters.Clear();
			this.Command.CommandText="SELECT MAX("+MapColumn("P2616_3_87")+") + 1 FROM "+MapTable("O2616_3");
			object result=this.Command.ExecuteScalar();
			if(result==DBNull.Value)
				item.Add("P2616_3_87",1);
			else
				item.Add("P2616_3_87",result);

			// A new row lists only the current language, delimited by pipes: Lang "x" gives "|x|".
			// List and GetRecordCount match this with LIKE '%|Lang|%'.
			item.Add("P2616_3_89","|"+Lang+"|");


			//
			//修改父级路径
			//
			if(item.ContainsKey("P2616_3_73"))
			{
				// An explicit DBNull parent makes the row a root with path "0"; a missing parent
				// key is handled the same way in the else branch.
				if(item["P2616_3_73"]==DBNull.Value)
					item["P2616_3_88"]="0";
				else
				{
					this.Command.Parameters.Clear();
					// The parameter is added once and only its value is replaced on each pass,
					// since every lookup in the loop uses the same single ?.
					this.Command.Parameters.Add("@P2616_3_65",MapType("P2616_3_65"));
					string path="";
					object gid=item["P2616_3_73"];
					// Walks up from the given parent, prepending each ancestor's P2616_3_66, until
					// it reaches a row with a DBNull parent or a missing row. Example: parent B
					// (id 9), whose parent is root A (id 3), gives ".9" and then ".3.9", so the
					// path is "0.3.9".
					while(!Convert.IsDBNull(gid))
					{
						this.Command.CommandText="SELECT TOP 1 "+MapColumn("P2616_3_73")+","+MapColumn("P2616_3_66")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_65")+"=?";
						this.Command.Parameters["@P2616_3_65"].Value=gid;
						this.DataReader=this.Command.ExecuteReader();
						// A parent Guid with no row stops the walk, keeping whatever part of the
						// path has been built so far.
						if(!this.DataReader.HasRows)
						{
							this.DataReader.Close();
							break;
						}
						this.DataReader.Read();
						gid=this.DataReader[0];
						object id=this.DataReader[1];
						this.DataReader.Close();
						path="."+id.ToString()+path;
					}
					item["P2616_3_88"]="0"+path;
				}
			}
			else
			{
				// With no parent key the row becomes a root, with parent DBNull and path "0". Each
				// of the three branches sets both columns before the insert.
				item["P2616_3_73"]=DBNull.Value;
				item["P2616_3_88"]="0";
			}
			//
			//推荐序号
			//
			if(item.ContainsKey("P2616_3_109"))
			{
				// The P2616_3_109 flag is turned into P2616_3_77: true takes MAX+1 (1 on an empty
				// table) and false takes 0. The flag key is then removed, so PrepareParameters
				// never sees it.
				if(Convert.ToBoolean(item["P2616_3_109"]))
				{
					this.Command.CommandText="SELECT MAX("+MapColumn("P2616_3_77")+") + 1 FROM "+MapTable("O2616_3");
					object order=this.Command.ExecuteScalar();
					if(order==DBNull.Value)
						item["P2616_3_77"]=1;
					else
						item["P2616_3_77"]=order;
				}
				else
				{
					item["P2616_3_77"]=0;
				}
				item.Remove("P2616_3_109");
			}
			//
			//间隔序号
			//
			if(item.ContainsKey("P2616_3_110"))
			{
				// Same handling for the P2616_3_110 flag, which becomes P2616_3_78.
				if(Convert.ToBoolean(item["P2616_3_110"]))
				{
					this.Command.CommandText="SELECT MAX("+MapColumn("P2616_3_78")+") + 1 FROM "+MapTable("O2616_3");
					object order=this.Command.ExecuteScalar();
					if(order==DBNull.Value)
						item["P2616_3_78"]=1;
					else
						item["P2616_3_78"]=order;
				}
				else
				{
					item["P2616_3_78"]=0;
				}
				item.Remove("P2616_3_110");
			}
			StringBuilder field=new StringBuilder();
			StringBuilder value=new StringBuilder();
			// Parameters from the lookups above are cleared, so only those added by
			// PrepareParameters are bound to the INSERT's ? markers.
			this.Command.Parameters.Clear();
			this.PrepareParameters(field,value,item);
			this.Command.CommandText="INSERT INTO "+MapTable("O2616_3")+"("+field+") VALUES("+value+")";
			this.Command.ExecuteNonQuery();
			#endregion
		}
		/// <summary>
		/// 修改记录
		/// </summary>
		/// <param name="id">记录ID</param>
		/// <param name="changes">修改的项目</param>
		public void Modify(int id,Dictionary<string,object> changes)
		{
			#region DBImp
			// Copies some of the changes into table O2616_1 first, then updates O2616_3. The
			// O2616_1 write comes before the parent check, so it happens even if a parent change
			// is dropped later.
			this.Command.Parameters.Clear();
			string field_P2616_1=null;
			// The Lang-suffixed key P2616_3_74+Lang goes to P2616_1_14 mapped with Lang, and
			// P2616_3_80 to P2616_3_83 go to P2616_1_15 to P2616_1_18. Parameters are added in the
			// same order as the "=?" pieces of the SET list, because OLE DB binds by position.
			if(changes.ContainsKey("P2616_3_74"+Lang))
			{
				this.Command.Parameters.Add("@P2616_1_14",MapType("P2616_1_14")).Value=changes["P2616_3_74"+Lang];
				field_P2616_1=MapColumn("P2616_1_14",Lang)+"=?";
			}
			if(changes.ContainsKey("P2616_3_80"))
			{
				this.Command.Parameters.Add("@P2616_1_15",MapType("P2616_1_15")).Value=changes["P2616_3_80"];
				if(field_P2616_1!=null)
					field_P2616_1+=",";
				field_P2616_1+=MapColumn("P2616_1_15")+"=?";
			}
			if(changes.ContainsKey("P2616_3_81"))
			{
				this.Command.Parameters.Add("@P2616_1_16",MapType("P2616_1_16")).Value=changes["P2616_3_81"];
				if(field_P2616_1!=null)
					field_P2616_1+=",";
				field_P2616_1+=MapColumn("P2616_1_16")+"=?";
			}
			if(changes.ContainsKey("P2616_3_82"))
			{
				this.Command.Parameters.Add("@P2616_1_17",MapType("P2616_1_17")).Value=changes["P2616_3_82"];
				if(field_P2616_1!=null)
					field_P2616_1+=",";
				field_P2616_1+=MapColumn("P2616_1_17")+"=?";
			}
			if(changes.ContainsKey("P2616_3_83"))
			{
				this.Command.Parameters.Add("@P2616_1_18",MapType("P2616_1_18")).Value=changes["P2616_3_83"];
				if(field_P2616_1!=null)
					field_P2616_1+=",";
				field_P2616_1+=MapColumn("P2616_1_18")+"=?";
			}
			if(field_P2616_1!=null)
			{
				// Fetches the row's P2616_3_65 and adds it as the last parameter, which matches
				// the ? in the WHERE clause after the SET list. id is an int, so it is written
				// into the query text directly.
				this.Command.CommandText="SELECT TOP 1 "+MapColumn("P2616_3_65")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_66")+"="+id;
				this.Command.Parameters.Add("@P2616_1_13",MapType("P2616_1_13")).Value=this.Command.ExecuteScalar();
				this.Command.CommandText="UPDATE "+MapTable("O2616_1")+" SET "+field_P2616_1+" WHERE "+MapColumn("P2616_1_13")+"=?";
				this.Command.ExecuteNonQuery();
			}
			//
			//判断父类是否为自己下级栏目
			//
			if(changes.ContainsKey("P2616_3_73") && !Convert.IsDBNull(changes["P2616_3_73"]))
			{
				this.Command.Parameters.Clear();
				// Counts rows that are the proposed parent and are either this row or have this id
				// as the last or an inner segment of their path, meaning they lie below it.
				// Example: with id 7, a parent whose path is "0.7.12" matches '%.7.%'. A hit drops
				// the parent change, so the parent and path stay as they were while the other
				// changes still apply.
				this.Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_65")+"=? AND ("+MapColumn("P2616_3_66")+"="+id+@" OR "+MapColumn("P2616_3_88")+" LIKE '%."+id+@"' OR "+MapColumn("P2616_3_88")+" LIKE '%."+id+@".%')";
				this.Command.Parameters.Add("@P2616_3_65",MapType("P2616_3_65")).Value=changes["P2616_3_73"];
				if(Convert.ToInt32(this.Command.ExecuteScalar())>0)
					changes.Remove("P2616_3_73");	//如果是自己下级类别，父类无变化
			}
			//将本次修改的语言加入记录
			this.Command.Parameters.Clear();
			// This parameter stays bound for the P2616_3_88 lookup below, which reuses the same ?;
			// clearing in between would leave that query unbound.
			this.Command.Parameters.Add("@P2616_3_66",MapType("P2616_3_66")).Value=id;
			this.Command.CommandText="SELECT "+MapColumn("P2616_3_89")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_66")+"=?";
			string updates=Convert.ToString(this.Command.ExecuteScalar());
			// Adds the current Lang to the stored pipe list if it is missing: "|a|" with Lang "b"
			// becomes "|a|b|". After that, List and GetRecordCount also return the row for this
			// language.
			if(!updates.Contains("|"+Lang+"|"))
				changes.Add("P2616_3_89",updates+Lang+"|");

			//
			//修改父级路径
			//
			if(changes.ContainsKey("P2616_3_73"))
			{
				// Reads the old path before any change, so that descendants' paths can be
				// rewritten from it below.
				this.Command.CommandText="SELECT TOP 1 "+MapColumn("P2616_3_88")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_66")+"=?";
				object oldpath=this.Command.ExecuteScalar();
				// Computes the new path the same way as Add; a DBNull parent gives "0".
				if(changes["P2616_3_73"]==DBNull.Value)
					changes["P2616_3_88"]="0";
				else
				{
					this.Command.Parameters.Clear();
					this.Command.Parameters.Add("@P2616_3_65",MapType("P2616_3_65"));
					string path="";
					object gid=changes["P2616_3_73"];
					while(!Convert.IsDBNull(gid))
					{
						this.Command.CommandText="SELECT TOP 1 "+MapColumn("P2616_3_73")+","+MapColumn("P2616_3_66")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_65")+"=?";
						this.Command.Parameters["@P2616_3_65"].Value=gid;
						this.DataReader=this.Command.ExecuteReader();
						if(!this.DataReader.HasRows)
						{
							this.DataReader.Close();
							break;
						}
						this.DataReader.Read();
						gid=this.DataReader[0];
						object _id=this.DataReader[1];
						this.DataReader.Close();
						path="."+_id.ToString()+path;
					}
					changes["P2616_3_88"]="0"+path;
				}
				string fromPath=oldpath.ToString()+"."+id.ToString();
				string toPath=changes["P2616_3_88"].ToString()+"."+id.ToString();
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_88")+"='"+toPath+"' + Right("+MapColumn("P2616_3_88")+",Len("+MapColumn("P2616_3_88")+") - "+fromPath.Length+") WHERE "+MapColumn("P2616_3_88")+"='"+fromPath+"' OR "+MapColumn("P2616_3_88")+" LIKE '"+fromPath+".%'";
				this.Command.ExecuteNonQuery();
			}
			//
			//推荐序号
			//
			if(changes.ContainsKey("P2616_3_109"))
			{
				// Same flag handling as in Add: true assigns MAX+1 (1 on an empty table), false
				// assigns 0, and the flag key is removed before the UPDATE.
				if(Convert.ToBoolean(changes["P2616_3_109"]))
				{
					this.Command.CommandText="SELECT MAX("+MapColumn("P2616_3_77")+") + 1 FROM "+MapTable("O2616_3");
					object order=this.Command.ExecuteScalar();
					if(order==DBNull.Value)
						changes["P2616_3_77"]=1;
					else
						changes["P2616_3_77"]=order;
				}
				else
				{
					changes["P2616_3_77"]=0;
				}
				changes.Remove("P2616_3_109");
			}
			//
			//间隔序号
			//
			if(changes.ContainsKey("P2616_3_110"))
			{
				// Same again for P2616_3_110, which becomes P2616_3_78.
				if(Convert.ToBoolean(changes["P2616_3_110"]))
				{
					this.Command.CommandText="SELECT MAX("+MapColumn("P2616_3_78")+") + 1 FROM "+MapTable("O2616_3");
					object order=this.Command.ExecuteScalar();
					if(order==DBNull.Value)
						changes["P2616_3_78"]=1;
					else
						changes["P2616_3_78"]=order;
				}
				else
				{
					changes["P2616_3_78"]=0;
				}
				changes.Remove("P2616_3_110");
			}


			// Writes the remaining changes, including any P2616_3_88 and P2616_3_89 set above. The
			// id parameter is added after PrepareParameters so that it lines up with the final
			// WHERE ?.
			StringBuilder sql=new StringBuilder("UPDATE "+MapTable("O2616_3")+" SET ");
			this.Command.Parameters.Clear();
			this.PrepareParameters(sql,changes);
			this.Command.Parameters.Add("@P2616_3_66",MapType("P2616_3_66")).Value=id;
			sql.Append(" WHERE "+MapColumn("P2616_3_66")+"=?");
			this.Command.CommandText=sql.ToString();
			this.Command.ExecuteNonQuery();
			#endregion
		}
		/// <summary>
		/// 删除一条记录
		/// </summary>
		/// <param name="id">记录ID</param>
		public void Delete(int id)
		{
			#region DBImp
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2616_3_66",MapType("P2616_3_66")).Value=id;
			// Deletes the row and its whole subtree in one statement: paths ending in "."+id are
			// its children, and paths containing "."+id+"." are deeper descendants. With id 3,
			// "0.3" and "0.3.8" match but "0.13" does not.
			StringBuilder sql=new StringBuilder("DELETE FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_66")+"=? OR "+MapColumn("P2616_3_88")+" LIKE '%."+id+"' OR "+MapColumn("P2616_3_88")+" LIKE '%."+id+".%'");
			this.Command.CommandText=sql.ToString();
			this.Command.ExecuteNonQuery();
			#endregion
		}
		/// <summary>
		/// 移动栏目到指定位置
		/// </summary>
		/// <param name="from">移动的栏目ID</param>
		/// <param name="to">目的栏目ID</param>
		public void Move(int from,int to)
		{
			#region DBImp
			// Makes row from a sibling of row to. from takes to's parent, the paths of from's
			// subtree are rewritten, and from's P2616_3_87 moves to to's position.
			if(from==to)
				return;
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2616_3_66",MapType("P2616_3_66"));

			// Returns with no change when to's path holds from as its last or an inner segment,
			// that is, when to lies under from. Otherwise from would take a parent from inside its
			// own subtree.
			this.Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_66")+"=? AND ("+MapColumn("P2616_3_88")+" LIKE '%."+from+@"' OR "+MapColumn("P2616_3_88")+" LIKE '%."+from+@".%')";
			this.Command.Parameters["@P2616_3_66"].Value=to;
			if(Convert.ToInt32(this.Command.ExecuteScalar())>0)
				return;

			//
			//交换栏目排序
			//
			//保存目的栏目的父级和序号
			this.Command.CommandText="SELECT "+MapColumn("P2616_3_73")+","+MapColumn("P2616_3_87")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_66")+"=?";
			// With the parameter set to to, fromParent and fromOrder hold the target row's parent
			// and P2616_3_87; to must name an existing row.
			this.DataReader=this.Command.ExecuteReader();
			this.DataReader.Read();
			object fromParent=this.DataReader[0];
			int fromOrder=Convert.ToInt32(this.DataReader[1]);
			this.DataReader.Close();
			//
			//保存移动栏目的信息
			//
			this.Command.CommandText="SELECT "+MapColumn("P2616_3_66")+","+MapColumn("P2616_3_87")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_66")+"=?";
			// Now keyed on from: toParent holds from's own P2616_3_66, and toOrder holds from's
			// P2616_3_87.
			this.Command.Parameters["@P2616_3_66"].Value=from;
			this.DataReader=this.Command.ExecuteReader();
			this.DataReader.Read();
			object toParent=this.DataReader[0];
			int toOrder=Convert.ToInt32(this.DataReader[1]);
			this.DataReader.Close();
			//
			//取得移动栏目的原路径
			//
			this.Command.CommandText="SELECT TOP 1 "+MapColumn("P2616_3_88")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_66")+"=?";
			// Still keyed on from, so toParentPath is the moved row's current path.
			object toParentPath=this.Command.ExecuteScalar();
			object _fromparentpath;
			// Rebuilds the target's parent path by walking up the tree as in Add; a DBNull parent
			// gives "0".
			if(fromParent==DBNull.Value)
				_fromparentpath="0";
			else
			{
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2616_3_65",MapType("P2616_3_65"));
				string path="";
				object gid=fromParent;
				while(!Convert.IsDBNull(gid))
				{
					this.Command.CommandText="SELECT TOP 1 "+MapColumn("P2616_3_73")+","+MapColumn("P2616_3_66")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_65")+"=?";
					this.Command.Parameters["@P2616_3_65"].Value=gid;
					this.DataReader=this.Command.ExecuteReader();
					if(!this.DataReader.HasRows)
					{
						this.DataReader.Close();
						break;
					}
					this.DataReader.Read();
					gid=this.DataReader[0];
					object id=this.DataReader[1];
					this.DataReader.Close();
					path="."+id.ToString()+path;
				}
				_fromparentpath="0"+path;
			}
			// Rewrites the moved row's descendants from the old prefix (current path+"."+id) to
			// the new one (new parent path+"."+id), with the same prefix swap as Modify.
			string fromPath=toParentPath+"."+toParent;
			string toPath=_fromparentpath+"."+toParent;
			this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_88")+"='"+toPath+"' + Right("+MapColumn("P2616_3_88")+",Len("+MapColumn("P2616_3_88")+") - "+fromPath.Length+") WHERE "+MapColumn("P2616_3_88")+"='"+fromPath+"' OR "+MapColumn("P2616_3_88")+" LIKE '"+fromPath+".%'";
			this.Command.ExecuteNonQuery();
			//
			//修改父级和路径
			//
			this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_73")+"=?,"+MapColumn("P2616_3_88")+"='"+_fromparentpath+"' WHERE "+MapColumn("P2616_3_66")+"=?";
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2616_3_73",MapType("P2616_3_73")).Value=fromParent;
			this.Command.Parameters.Add("@P2616_3_66",MapType("P2616_3_66")).Value=from;
			this.Command.ExecuteNonQuery();

			//
			//修改序号
			//
			if(toOrder > fromOrder)
			{
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_87")+"="+MapColumn("P2616_3_87")+"+1 WHERE "+MapColumn("P2616_3_87")+">="+fromOrder+" AND "+MapColumn("P2616_3_87")+" < "+toOrder;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_87")+"="+fromOrder+" WHERE "+MapColumn("P2616_3_66")+"=?";
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2616_3_66",MapType("P2616_3_66")).Value=from;
				this.Command.ExecuteNonQuery();
			}
			else if(toOrder == fromOrder)
			{
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_87")+"="+MapColumn("P2616_3_87")+"+1 WHERE "+MapColumn("P2616_3_87")+">="+fromOrder;
				this.Command.ExecuteNonQuery();
			}
			else
			{
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_87")+"="+MapColumn("P2616_3_87")+"-1 WHERE "+MapColumn("P2616_3_87")+"<="+fromOrder+" AND "+MapColumn("P2616_3_87")+" > "+toOrder;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_87")+"="+fromOrder+" WHERE "+MapColumn("P2616_3_66")+"=?";
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P2616_3_66",MapType("P2616_3_66")).Value=from;
				this.Command.ExecuteNonQuery();
			}
			#endregion
		}
		/// <summary>
		/// 移动栏目到指定推荐位置
		/// </summary>
		/// <param name="from">移动的栏目ID</param>
		/// <param name="to">目的栏目ID</param>
		public void MoveRecommend(int from,int to)
		{
			#region DBImp
			// Moves from to to's P2616_3_77 position and shifts the rows in between, across the
			// whole table.
			if(from == to)
				return;
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2616_3_66",MapType("P2616_3_66"));
			this.Command.CommandText="SELECT "+MapColumn("P2616_3_77")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_66")+"=?";
			this.Command.Parameters["@P2616_3_66"].Value=to;
			// Both orders are read through the one parameter, to first and from second. It is left
			// holding from, so each closing UPDATE below targets the moved row.
			int toOrder=Convert.ToInt32(this.Command.ExecuteScalar());
			this.Command.CommandText="SELECT "+MapColumn("P2616_3_77")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_66")+"=?";
			this.Command.Parameters["@P2616_3_66"].Value=from;
			int fromOrder=Convert.ToInt32(this.Command.ExecuteScalar());
			// Example with from at 5 and to at 2: rows 2 to 4 go to 3 to 5 and from takes 2. With
			// equal orders, rows above that order go up one and from takes order+1, just after to.
			// With from at 2 and to at 5: rows 3 to 5 go to 2 to 4 and from takes 5.
			if(fromOrder > toOrder)
			{
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_77")+"="+MapColumn("P2616_3_77")+"+1 WHERE "+MapColumn("P2616_3_77")+">="+toOrder+" AND "+MapColumn("P2616_3_77")+" < "+fromOrder;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_77")+"="+toOrder+" WHERE "+MapColumn("P2616_3_66")+"=?";
				this.Command.ExecuteNonQuery();
			}
			else if(fromOrder == toOrder)
			{
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_77")+"="+MapColumn("P2616_3_77")+"+1 WHERE "+MapColumn("P2616_3_77")+">"+toOrder;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_77")+"="+(toOrder+1)+" WHERE "+MapColumn("P2616_3_66")+"=?";
				this.Command.ExecuteNonQuery();
			}
			else
			{
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_77")+"="+MapColumn("P2616_3_77")+"-1 WHERE "+MapColumn("P2616_3_77")+"<="+toOrder+" AND "+MapColumn("P2616_3_77")+" > "+fromOrder;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_77")+"="+toOrder+" WHERE "+MapColumn("P2616_3_66")+"=?";
				this.Command.ExecuteNonQuery();
			}
			#endregion
		}
		/// <summary>
		/// 移动栏目到指定间隔位置
		/// </summary>
		/// <param name="from">移动的栏目ID</param>
		/// <param name="to">目的栏目ID</param>
		public void MoveHold(int from,int to)
		{
			#region DBImp
			if(from == to)
				return;
			// Same renumbering as MoveRecommend, applied to P2616_3_78.
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P2616_3_66",MapType("P2616_3_66"));
			this.Command.CommandText="SELECT "+MapColumn("P2616_3_78")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_66")+"=?";
			this.Command.Parameters["@P2616_3_66"].Value=to;
			int toOrder=Convert.ToInt32(this.Command.ExecuteScalar());
			this.Command.CommandText="SELECT "+MapColumn("P2616_3_78")+" FROM "+MapTable("O2616_3")+" WHERE "+MapColumn("P2616_3_66")+"=?";
			this.Command.Parameters["@P2616_3_66"].Value=from;
			int fromOrder=Convert.ToInt32(this.Command.ExecuteScalar());
			if(fromOrder > toOrder)
			{
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_78")+"="+MapColumn("P2616_3_78")+"+1 WHERE "+MapColumn("P2616_3_78")+">="+toOrder+" AND "+MapColumn("P2616_3_78")+" < "+fromOrder;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_78")+"="+toOrder+" WHERE "+MapColumn("P2616_3_66")+"=?";
				this.Command.ExecuteNonQuery();
			}
			else if(fromOrder == toOrder)
			{
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_78")+"="+MapColumn("P2616_3_78")+"+1 WHERE "+MapColumn("P2616_3_78")+">"+toOrder;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_78")+"="+(toOrder+1)+" WHERE "+MapColumn("P2616_3_66")+"=?";
				this.Command.ExecuteNonQuery();
			}
			else
			{
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_78")+"="+MapColumn("P2616_3_78")+"-1 WHERE "+MapColumn("P2616_3_78")+"<="+toOrder+" AND "+MapColumn("P2616_3_78")+" > "+fromOrder;
				this.Command.ExecuteNonQuery();
				this.Command.CommandText="UPDATE "+MapTable("O2616_3")+" SET "+MapColumn("P2616_3_78")+"="+toOrder+" WHERE "+MapColumn("P2616_3_66")+"=?";
				this.Command.ExecuteNonQuery();
			}
			#endregion
		}
		/// <summary>
		/// 返回列表
		/// </summary>
		/// <returns>列表</returns>
		public DataTable List(int page,int pageSize,string condition,string sort)
		{
			// Column types come from MapCSType, and the column order matches the SELECT list
			// below, since rows are copied by position.
			DataTable dt=new DataTable();
			dt.Columns.Add("P2616_3_65",MapCSType("P2616_3_65"));
			dt.Columns.Add("P2616_3_66",MapCSType("P2616_3_66"));
			dt.Columns.Add("P2616_3_73",MapCSType("P2616_3_73"));
			dt.Columns.Add("P2616_3_74",MapCSType("P2616_3_74"));
			dt.Columns.Add("P2616_3_122",MapCSType("P2616_3_122"));
			dt.Columns.Add("P2616_3_75",MapCSType("P2616_3_75"));
			dt.Columns.Add("P2616_3_76",MapCSType("P2616_3_76"));
			dt.Columns.Add("P2616_3_77",MapCSType("P2616_3_77"));
			dt.Columns.Add("P2616_3_78",MapCSType("P2616_3_78"));
			dt.Columns.Add("P2616_3_79",MapCSType("P2616_3_79"));
			dt.Columns.Add("P2616_3_80",MapCSType("P2616_3_80"));
			dt.Columns.Add("P2616_3_81",MapCSType("P2616_3_81"));
			dt.Columns.Add("P2616_3_82",MapCSType("P2616_3_82"));
			dt.Columns.Add("P2616_3_83",MapCSType("P2616_3_83"));
			dt.Columns.Add("P2616_3_84",MapCSType("P2616_3_84"));
			dt.Columns.Add("P2616_3_85",MapCSType("P2616_3_85"));
			dt.Columns.Add("P2616_3_86",MapCSType("P2616_3_86"));
			this.Command.Parameters.Clear();

			StringBuilder sql=new StringBuilder();
			// The caller's condition is ANDed with the language filter. Before ParseCondition
			// runs, the first P2616_3_109 term set to true, false, 1 or 0 becomes a P2616_3_77
			// test, and the first P2616_3_110 term becomes a P2616_3_78 test. A term is matched
			// only if it follows a space, a bracket or the start, and precedes a space, a bracket
			// or the end.
			if(!string.IsNullOrEmpty(condition))
			{
				Match m=null;
				sql.Append(" WHERE P2616_3_89 LIKE '%|"+Lang+"|%' AND ");
				sql.Append("("+condition+")");
				m=Regex.Match(sql.ToString(),@"(?<=(^|\s|\())P2616_3_109\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					// The matched term is cut out and the replacement is inserted at the same
					// index: "P2616_3_109=1" becomes "P2616_3_77>0". A second occurrence stays as
					// written.
					sql.Remove(m.Index,m.Length);
					if(m.Groups["v"].Value.ToLower()=="true" || m.Groups["v"].Value=="1")
						sql.Insert(m.Index,"P2616_3_77>0");
					else
						sql.Insert(m.Index,"P2616_3_77=0");
				}
				m=Regex.Match(sql.ToString(),@"(?<=(^|\s|\())P2616_3_110\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					sql.Remove(m.Index,m.Length);
					if(m.Groups["v"].Value.ToLower()=="true" || m.Groups["v"].Value=="1")
						sql.Insert(m.Index,"P2616_3_78>0");
					else
						sql.Insert(m.Index,"P2616_3_78=0");
				}
				ParseCondition(sql,"a");
			}
			else
			{
				// Without a condition only the language filter applies, written directly with the
				// a. alias.
				sql.Append(" WHERE a."+MapColumn("P2616_3_89")+" LIKE '%|"+Lang+"|%'");
			}
			// With no sort given, rows come in ascending P2616_3_87 order.
			if(!string.IsNullOrEmpty(sort))
				sort=" ORDER BY "+ParseSort(sort,"a");
			else
				sort=" ORDER BY a."+MapColumn("P2616_3_87")+" ASC";
			
			StringBuilder cmdtext=new StringBuilder("SELECT");
			// The database returns the first page*pageSize rows and the loop below skips forward
			// to the page: page 3 with size 10 gives TOP 30, skips 20 and keeps 10. TOP is left
			// out when page or pageSize is not positive.
			if(page > 0 && pageSize > 0)
			{
				cmdtext.Append(" TOP "+(page*pageSize));
			}
			cmdtext.Append(" "+MapColumn("P2616_3_65"));
			cmdtext.Append(","+MapColumn("P2616_3_66"));
			cmdtext.Append(","+MapColumn("P2616_3_73"));
			cmdtext.Append(","+MapColumn("P2616_3_74",Lang));
			cmdtext.Append(","+MapColumn("P2616_3_122"));
			cmdtext.Append(","+MapColumn("P2616_3_75",Lang));
			cmdtext.Append(","+MapColumn("P2616_3_76",Lang));
			cmdtext.Append(","+MapColumn("P2616_3_77"));
			cmdtext.Append(","+MapColumn("P2616_3_78"));
			cmdtext.Append(","+MapColumn("P2616_3_79"));
			cmdtext.Append(","+MapColumn("P2616_3_80"));
			cmdtext.Append(","+MapColumn("P2616_3_81"));
			cmdtext.Append(","+MapColumn("P2616_3_82"));
			cmdtext.Append(","+MapColumn("P2616_3_83"));
			cmdtext.Append(","+MapColumn("P2616_3_84"));
			cmdtext.Append(","+MapColumn("P2616_3_85",Lang));
			cmdtext.Append(","+MapColumn("P2616_3_86",Lang));
			cmdtext.Append(" FROM "+MapTable("O2616_3")+" AS a");
			cmdtext.Append(sql+sort);
			this.Command.CommandText=cmdtext.ToString();

			int counter=0;
			int m_nCounter=0;
			int m_nStart=(page-1)*pageSize;

			this.DataReader=this.Command.ExecuteReader();
			while(this.DataReader.Read())
			{
				// pageSize -1 reads every row. Other values page by counting: page 0 with size 10
				// gives a start of -10, so nothing is skipped and the first 10 rows are kept. Size
				// 0 returns an empty table.
				if(pageSize!=-1)
				{
					if(counter<m_nStart)
					{
						counter=counter+1;
						continue;
					}
					else
					{
						if(m_nCounter==pageSize)
							break;
					}
				}

				DataRow dr=dt.NewRow();
				int i=0;
				dr["P2616_3_65"]=this.DataReader[i++];
				dr["P2616_3_66"]=this.DataReader[i++];
				// A DBNull parent becomes Guid.Empty, as in Get.
				dr["P2616_3_73"]=this.DataReader[i]==DBNull.Value?Guid.Empty:this.DataReader[i];
				i++;
				dr["P2616_3_74"]=this.DataReader[i++];
				dr["P2616_3_122"]=this.DataReader[i++];
				dr["P2616_3_75"]=this.DataReader[i++];
				dr["P2616_3_76"]=this.DataReader[i++];
				dr["P2616_3_77"]=this.DataReader[i++];
				dr["P2616_3_78"]=this.DataReader[i++];
				dr["P2616_3_79"]=this.DataReader[i++];
				dr["P2616_3_80"]=this.DataReader[i++];
				dr["P2616_3_81"]=this.DataReader[i++];
				dr["P2616_3_82"]=this.DataReader[i++];
				dr["P2616_3_83"]=this.DataReader[i++];
				dr["P2616_3_84"]=this.DataReader[i++];
				dr["P2616_3_85"]=this.DataReader[i++];
				dr["P2616_3_86"]=this.DataReader[i++];
				dt.Rows.Add(dr);
				m_nCounter=m_nCounter+1;
			}
			this.DataReader.Close();
			return dt;
		}
		/// <summary>
		/// 返回记录数
		/// </summary>
		/// <returns>记录数</returns>
		public int GetRecordCount(string condition)
		{
			// Builds the same WHERE clause as List, so the count covers exactly the rows List
			// pages through; paging and sorting do not apply.
			this.Command.Parameters.Clear();

			StringBuilder sql=new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				Match m=null;
				sql.Append(" WHERE P2616_3_89 LIKE '%|"+Lang+"|%' AND ");
				sql.Append("("+condition+")");
				m=Regex.Match(sql.ToString(),@"(?<=(^|\s|\())P2616_3_109\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					sql.Remove(m.Index,m.Length);
					if(m.Groups["v"].Value.ToLower()=="true" || m.Groups["v"].Value=="1")
						sql.Insert(m.Index,"P2616_3_77>0");
					else
						sql.Insert(m.Index,"P2616_3_77=0");
				}
				m=Regex.Match(sql.ToString(),@"(?<=(^|\s|\())P2616_3_110\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",RegexOptions.Compiled|RegexOptions.IgnoreCase);
				if(m.Success)
				{
					sql.Remove(m.Index,m.Length);
					if(m.Groups["v"].Value.ToLower()=="true" || m.Groups["v"].Value=="1")
						sql.Insert(m.Index,"P2616_3_78>0");
					else
						sql.Insert(m.Index,"P2616_3_78=0");
				}
				ParseCondition(sql,"a");
			}
			else
			{
				sql.Append(" WHERE a."+MapColumn("P2616_3_89")+" LIKE '%|"+Lang+"|%'");
			}

			this.Command.CommandText="SELECT COUNT(*) FROM "+MapTable("O2616_3")+" AS a"+sql.ToString();
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

		#endregion

		/// <summary>
		/// Explicit IDalBase implementation that forwards both get and set to the base CheckRight
		/// property.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get
			{
				return base.CheckRight;
			}
			set
			{
				base.CheckRight=value;
			}
		}
	}
}
