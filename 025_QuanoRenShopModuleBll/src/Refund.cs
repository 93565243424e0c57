/*
 * Handles create, update, delete and list requests for one kind of record, keyed by P1896_20_
 * column names. ExecuteService reads the Operation query value, builds arguments from the form and
 * query string, and dispatches to Add, Modify, Delete or List on the same object. When CheckRight
 * is set, each of those methods first calls ValidateRight with its operation name, then normalizes
 * the values and passes them to the data layer cast from DalBase. Add also fills in any missing
 * record Guid, stamps the current user from Manager.User, and returns the new record's Guid.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;

using QuanoRen.ShopModule.Dal;
using QuanoRen;
namespace QuanoRen.ShopModule.Bll{
		/// <summary>
		/// Business-layer object whose members, apart from ExecuteService, forward to the
		/// data-layer IRefund after rights checks and value normalization.
		/// </summary>
		public class Refund : DbObjectBase
		   ,IRefund
		{
				public Refund(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
				{

				}

				/// <summary>
				/// Returns the Guid from Add or the DataTable from List; Modify and Delete leave
				/// the result null.
				/// </summary>
				public override object ExecuteService(HttpContext context)
				{
						 object ret = null ;
						string op = context.Request.QueryString["Operation"];

						if(op == "Add")
						{
								 Dictionary<string, object> item = new Dictionary<string, object>();
								string tmpStr = null;
 // Number and OrderID are stored unconditionally, so the key exists even when the form field is
 // absent and its value is then null.
 item["P1896_20_331"] = context.Request.Form["Number"] ;
 item["P1896_20_330"] = context.Request.Form["OrderID"] ;
								// The remaining fields get a key only when the form field is
								// present, so an absent field is left out while an empty one is
								// sent on as an empty string.
								tmpStr = context.Request.Form["Name"];
								if(tmpStr != null)
									item["P1896_20_332"] = tmpStr;
								tmpStr = context.Request.Form["Email"];
								if(tmpStr != null)
									item["P1896_20_333"] = tmpStr;
								tmpStr = context.Request.Form["Phone"];
								if(tmpStr != null)
									item["P1896_20_334"] = tmpStr;
								tmpStr = context.Request.Form["Mobile"];
								if(tmpStr != null)
									item["P1896_20_335"] = tmpStr;
								tmpStr = context.Request.Form["QQ"];
								if(tmpStr != null)
									item["P1896_20_336"] = tmpStr;
								tmpStr = context.Request.Form["WW"];
								if(tmpStr != null)
									item["P1896_20_337"] = tmpStr;
								tmpStr = context.Request.Form["MSN"];
								if(tmpStr != null)
									item["P1896_20_338"] = tmpStr;
								tmpStr = context.Request.Form["Currency"];
								if(tmpStr != null)
									item["P1896_20_339"] = tmpStr;
								tmpStr = context.Request.Form["AccountInfo"];
								if(tmpStr != null)
									item["P1896_20_340"] = tmpStr;
								tmpStr = context.Request.Form["Amount"];
								if(tmpStr != null)
									item["P1896_20_341"] = tmpStr;
								tmpStr = context.Request.Form["Time"];
								if(tmpStr != null)
									item["P1896_20_342"] = tmpStr;
								tmpStr = context.Request.Form["Memo"];
								if(tmpStr != null)
									item["P1896_20_343"] = tmpStr;
						
								// Add turns the empty strings into DBNull and assigns the record
								// Guid it returns here.
								ret =Add(item);

						}
						else if(op == "Modify")
						{
							// Convert.ToInt32 of a missing ID yields 0.
							int id = Convert.ToInt32(context.Request.QueryString["ID"]);
								 // Only fields present in the form become keys in changes; Number
								 // and OrderID are never read on this path.
								 Dictionary<string, object> item = new Dictionary<string, object>();
								string tmpStr = null;
								tmpStr = context.Request.Form["Name"];
								if(tmpStr != null)
									item["P1896_20_332"] = tmpStr;
								tmpStr = context.Request.Form["Email"];
								if(tmpStr != null)
									item["P1896_20_333"] = tmpStr;
								tmpStr = context.Request.Form["Phone"];
								if(tmpStr != null)
									item["P1896_20_334"] = tmpStr;
								tmpStr = context.Request.Form["Mobile"];
								if(tmpStr != null)
									item["P1896_20_335"] = tmpStr;
								tmpStr = context.Request.Form["QQ"];
								if(tmpStr != null)
									item["P1896_20_336"] = tmpStr;
								tmpStr = context.Request.Form["WW"];
								if(tmpStr != null)
									item["P1896_20_337"] = tmpStr;
								tmpStr = context.Request.Form["MSN"];
								if(tmpStr != null)
									item["P1896_20_338"] = tmpStr;
								tmpStr = context.Request.Form["Currency"];
								if(tmpStr != null)
									item["P1896_20_339"] = tmpStr;
								tmpStr = context.Request.Form["AccountInfo"];
								if(tmpStr != null)
									item["P1896_20_340"] = tmpStr;
								tmpStr = context.Request.Form["Amount"];
								if(tmpStr != null)
									item["P1896_20_341"] = tmpStr;
								tmpStr = context.Request.Form["Time"];
								if(tmpStr != null)
									item["P1896_20_342"] = tmpStr;
								tmpStr = context.Request.Form["Memo"];
								if(tmpStr != null)
									item["P1896_20_343"] = tmpStr;
						
								Modify(id,item);

						}
						else if(op == "Delete")
						{
								string idList=context.Request.QueryString["ID"];
								// Several IDs can be joined with '|': "3|7||9" splits into "3",
								// "7", "" and "9", the empty piece is skipped, and records 3, 7
								// and 9 are deleted one at a time.
								string[] items=idList.Split(new char[]{'|'});
								for(int i=0;i<items.Length;i++)
								{
										if(!string.IsNullOrEmpty(items[i]))
												Delete(Convert.ToInt32(items[i]));
								}

						}
						else if(op == "List")
						{
								string tmpStr = null;
								// Page and PageSize stay -1 when not supplied and are passed to
								// the data layer as such.
								int page = -1;
								tmpStr = context.Request.QueryString["Page"];
								if(tmpStr != null)
									page = Convert.ToInt32(tmpStr);
								int pageSize = -1;
								tmpStr = context.Request.QueryString["PageSize"];
								if(tmpStr != null)
									pageSize = Convert.ToInt32(tmpStr);
								string condition = context.Request.QueryString["Condition"];
								string sort = context.Request.QueryString["Sort"];
								ret = List(page, pageSize, condition, sort);


						}
						else
						{
								// Any other or missing Operation value ends the request with this
								// message.
								throw new Exception("lang_header_param");
						}
				   return ret;
				}



				#region Common Method
				public int GetInnerIDFromGuid(Guid guid)
				{
					  return this.Dal.GetInnerIDFromGuid(guid);
				}
				public Guid GetGuidFromInnerID(object id)
				{
					  return this.Dal.GetGuidFromInnerID(id);
				}
				#endregion


				#region Interface implement
				/// <summary>
				/// With CheckRight set, the inner id is first mapped to the record Guid so
				/// ValidateRight can check rights on that specific record.
				/// </summary>
				public Dictionary<string, object> Get(object id)
				{
					if (this.CheckRight)
					{
						Guid guid = this.Dal.GetGuidFromInnerID(id);
						this.ValidateRight("Get", guid);
					}
					return this.Dal.Get(id);
				}
				/// <summary>
				/// Normalizes item in place before storing it, so the caller's dictionary is
				/// changed too.
				/// </summary>
				public Guid Add(Dictionary<string, object> item)
				{
					if (this.CheckRight)
					{
						// Guid.Empty is passed because no record exists yet to check against.
						this.ValidateRight("Add", Guid.Empty);
					}

					// A missing or empty P1896_20_328 gets a fresh Guid; a string value is parsed
					// into a Guid, and a value already of type Guid is kept.
					if (!item.ContainsKey("P1896_20_328") || item["P1896_20_328"].ToString() == string.Empty)
						item["P1896_20_328"] = Guid.NewGuid();
					else if (!(item["P1896_20_328"] is System.Guid))
						item["P1896_20_328"] = new Guid(item["P1896_20_328"].ToString());
					// P1896_20_330 is read without a ContainsKey check, so this key must be
					// present; a string value is parsed into a Guid.
					if (!(item["P1896_20_330"] is System.Guid))
						item["P1896_20_330"] = new Guid(item["P1896_20_330"].ToString());
					// Each of these optional string keys becomes DBNull.Value when null or empty;
					// P1896_20_341 and P1896_20_342 are not part of this and pass through
					// unchanged.
					if(item.ContainsKey("P1896_20_332"))
					{
							// The cast requires the value to be a string or null.
							string tmpStr = (string)item["P1896_20_332"];
							if(string.IsNullOrEmpty(tmpStr))
								item["P1896_20_332"] = DBNull.Value;
					}
					if(item.ContainsKey("P1896_20_333"))
					{
							string tmpStr = (string)item["P1896_20_333"];
							if(string.IsNullOrEmpty(tmpStr))
								item["P1896_20_333"] = DBNull.Value;
					}
					if(item.ContainsKey("P1896_20_334"))
					{
							string tmpStr = (string)item["P1896_20_334"];
							if(string.IsNullOrEmpty(tmpStr))
								item["P1896_20_334"] = DBNull.Value;
					}
					if(item.ContainsKey("P1896_20_335"))
					{
							string tmpStr = (string)item["P1896_20_335"];
							if(string.IsNullOrEmpty(tmpStr))
								item["P1896_20_335"] = DBNull.Value;
					}
					if(item.ContainsKey("P1896_20_336"))
					{
							string tmpStr = (string)item["P1896_20_336"];
							if(string.IsNullOrEmpty(tmpStr))
								item["P1896_20_336"] = DBNull.Value;
					}
					if(item.ContainsKey("P1896_20_337"))
					{
							string tmpStr = (string)item["P1896_20_337"];
							if(string.IsNullOrEmpty(tmpStr))
								item["P1896_20_337"] = DBNull.Value;
					}
					if(item.ContainsKey("P1896_20_338"))
					{
							string tmpStr = (string)item["P1896_20_338"];
							if(string.IsNullOrEmpty(tmpStr))
								item["P1896_20_338"] = DBNull.Value;
					}
					if(item.ContainsKey("P1896_20_339"))
					{
							string tmpStr = (string)item["P1896_20_339"];
							if(string.IsNullOrEmpty(tmpStr))
								item["P1896_20_339"] = DBNull.Value;
					}
					if(item.ContainsKey("P1896_20_340"))
					{
							string tmpStr = (string)item["P1896_20_340"];
							if(string.IsNullOrEmpty(tmpStr))
								item["P1896_20_340"] = DBNull.Value;
					}
					if(item.ContainsKey("P1896_20_343"))
					{
							string tmpStr = (string)item["P1896_20_343"];
							if(string.IsNullOrEmpty(tmpStr))
								item["P1896_20_343"] = DBNull.Value;
					}
					// When a user is available, their Name and ID are written to P1896_20_344 and
					// P1896_20_345, overwriting any caller value; the ID string is parsed into a
					// Guid.
					Dictionary<string, string> user = Manager.User;
					if (user != null)
					{
						item["P1896_20_344"] = user["Name"];
						item["P1896_20_345"] = new Guid(user["ID"]);
					}
					this.Dal.Add(item);
					// The Guid set or parsed above is returned.
					return (Guid) item["P1896_20_328"];
				}
				/// <summary>
				/// Applies the same empty-to-DBNull rule as Add to the same keys, but sets no Guids
				/// and no user fields.
				/// </summary>
				public void Modify(int id, Dictionary<string, object> changes)
				{
					if (this.CheckRight)
					{
						Guid guid = this.Dal.GetGuidFromInnerID(id);
						this.ValidateRight("Modify", guid);
					}
					// Only keys present in changes are touched, so the data layer receives exactly
					// the fields the caller supplied.
					if(changes.ContainsKey("P1896_20_332"))
					{
							string tmpStr = (string)changes["P1896_20_332"];
							if(string.IsNullOrEmpty(tmpStr))
								changes["P1896_20_332"] = DBNull.Value;
					}
					if(changes.ContainsKey("P1896_20_333"))
					{
							string tmpStr = (string)changes["P1896_20_333"];
							if(string.IsNullOrEmpty(tmpStr))
								changes["P1896_20_333"] = DBNull.Value;
					}
					if(changes.ContainsKey("P1896_20_334"))
					{
							string tmpStr = (string)changes["P1896_20_334"];
							if(string.IsNullOrEmpty(tmpStr))
								changes["P1896_20_334"] = DBNull.Value;
					}
					if(changes.ContainsKey("P1896_20_335"))
					{
							string tmpStr = (string)changes["P1896_20_335"];
							if(string.IsNullOrEmpty(tmpStr))
								changes["P1896_20_335"] = DBNull.Value;
					}
					if(changes.ContainsKey("P1896_20_336"))
					{
							string tmpStr = (string)changes["P1896_20_336"];
							if(string.IsNullOrEmpty(tmpStr))
								changes["P1896_20_336"] = DBNull.Value;
					}
					if(changes.ContainsKey("P1896_20_337"))
					{
							string tmpStr = (string)changes["P1896_20_337"];
							if(string.IsNullOrEmpty(tmpStr))
								changes["P1896_20_337"] = DBNull.Value;
					}
					if(changes.ContainsKey("P1896_20_338"))
					{
							string tmpStr = (string)changes["P1896_20_338"];
							if(string.IsNullOrEmpty(tmpStr))
								changes["P1896_20_338"] = DBNull.Value;
					}
					if(changes.ContainsKey("P1896_20_339"))
					{
							string tmpStr = (string)changes["P1896_20_339"];
							if(string.IsNullOrEmpty(tmpStr))
								changes["P1896_20_339"] = DBNull.Value;
					}
					if(changes.ContainsKey("P1896_20_340"))
					{
							string tmpStr = (string)changes["P1896_20_340"];
							if(string.IsNullOrEmpty(tmpStr))
								changes["P1896_20_340"] = DBNull.Value;
					}
					if(changes.ContainsKey("P1896_20_343"))
					{
							string tmpStr = (string)changes["P1896_20_343"];
							if(string.IsNullOrEmpty(tmpStr))
								changes["P1896_20_343"] = DBNull.Value;
					}
					this.Dal.Modify(id, changes);
				}
				/// <summary>
				/// Deletes a single record by inner id; the id is mapped to its Guid first only
				/// when rights are checked.
				/// </summary>
				public void Delete(int id)
				{
					if (this.CheckRight)
					{
						Guid guid = this.Dal.GetGuidFromInnerID(id);
						this.ValidateRight("Delete", guid);
					}
					this.Dal.Delete(id);
				}
				/// <summary>
				/// Rights are checked for the operation as a whole with Guid.Empty, since no single
				/// record is involved; paging, condition and sort go to the data layer unchanged.
				/// </summary>
				public DataTable List(int page, int pageSize, string condition, string sort)
				{
					if (this.CheckRight)
					{
						this.ValidateRight("List", Guid.Empty);
					}
					return this.Dal.List(page, pageSize, condition, sort);
				}
				/// <summary>
				/// Passes the condition straight to the data layer and returns its count.
				/// </summary>
				public int GetRecordCount(string condition)
				{
					return this.Dal.GetRecordCount(condition);
				}
				#endregion


				/// <summary>
				/// DalBase cast to the data-layer IRefund; the cast throws if DalBase holds some
				/// other type.
				/// </summary>
				private QuanoRen.ShopModule.Dal.IRefund Dal
				{
					get
					{
						return			(QuanoRen.ShopModule.Dal.IRefund) this.DalBase;
					}
				}
		}
}
