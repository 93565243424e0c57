/*
 * Exposes shop orders and their order lines to HTTP callers and to other modules, storing them
 * through a data-access object obtained by casting the inherited DalBase. Each ExecuteService
 * reads an Operation value from the query string and dispatches to a public method. Every public
 * method except the Guid/ID lookups and GetRecordCount first calls ValidateRight when CheckRight
 * is set, then normalizes the dictionary it received and hands it to Dal. Pay debits a member's
 * deposit through the member module's money object and updates the order's paid total and payment
 * state. The nested Detail class handles order lines. Its Deliver and Return change a line's
 * delivered count, recompute the parent order's delivery state from all of that order's lines, and
 * then either assign or release a card or adjust stock on a goods spec or goods record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using QuanoRen;
using QuanoRen.SystemModule;
using QuanoRen.SystemModule.Module;
using QuanoRen.ShopModule.Dal;
using QuanoRen.ShopModule.Goods;
using QuanoRen.MemberModule;
using QuanoRen.MemberModule.Member;

namespace QuanoRen.ShopModule.Bll
{
	/// <summary>
	///		模块名称：订单模块
	///		表名称：订单(P1896_13)
	///		表注释：订单
	/// </summary>
	public class Order : DbObjectBase, IOrder
	{
		/// <summary>
		///		类的构造函数。
		/// </summary>
		/// <param name="instanceID">模块实例ID</param>
		/// <param name="lang">实例语言</param>
		/// <param name="checkRight">是否验证用户权限</param>
		/// <param name="database">数据库名</param>
		public Order(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

		/// <summary>
		///		执行服务器端脚本
		/// </summary>
		/// <param name="context">当前访问上下文</param>
		/// <returns>执行结果</returns>
		public override object ExecuteService(HttpContext context)
		{
			// Only Add and List assign a result, so every other operation returns null to the
			// caller.
			object @return = null;
			// The operation name comes from the query string and record data from the posted form;
			// a missing or unrecognised Operation falls through to the final else and throws
			// "lang_header_param".
			string operation = context.Request.QueryString["Operation"];
			if (operation == "Add")
			{
				// A key is added only when its form field was posted, so Add's ContainsKey checks
				// skip absent fields, while posted-but-empty strings reach Add and are turned into
				// DBNull or defaults there.
				Dictionary<string, object> item = new Dictionary<string, object>();
				string tempStr = null;
				// If Number is posted empty, Add replaces it with a yyyyMMddHHmmss timestamp, so
				// an order always gets some value under this key when the field is sent.
				tempStr = context.Request.Form["Number"];
				if (tempStr != null) item["P1896_13_157"] = tempStr;
				tempStr = context.Request.Form["Member"];
				if (tempStr != null) item["P1896_13_158"] = tempStr;
				tempStr = context.Request.Form["MemberID"];
				if (tempStr != null) item["P1896_13_159"] = tempStr;
				tempStr = context.Request.Form["OrdererName"];
				if (tempStr != null) item["P1896_13_160"] = tempStr;
				tempStr = context.Request.Form["OrdererPhone"];
				if (tempStr != null) item["P1896_13_161"] = tempStr;
				tempStr = context.Request.Form["OrdererEmail"];
				if (tempStr != null) item["P1896_13_162"] = tempStr;
				tempStr = context.Request.Form["OrdererMobile"];
				if (tempStr != null) item["P1896_13_163"] = tempStr;
				tempStr = context.Request.Form["OrdererQQ"];
				if (tempStr != null) item["P1896_13_164"] = tempStr;
				tempStr = context.Request.Form["OrdererWW"];
				if (tempStr != null) item["P1896_13_165"] = tempStr;
				tempStr = context.Request.Form["OrdererMSN"];
				if (tempStr != null) item["P1896_13_166"] = tempStr;
				// An empty OrderTime becomes DateTime.Now in Add; any other text is parsed by
				// Convert.ToDateTime and throws FormatException if it cannot be read as a date.
				tempStr = context.Request.Form["OrderTime"];
				if (tempStr != null) item["P1896_13_167"] = tempStr;
				tempStr = context.Request.Form["ReceiverName"];
				if (tempStr != null) item["P1896_13_168"] = tempStr;
				tempStr = context.Request.Form["ReceiverPhone"];
				if (tempStr != null) item["P1896_13_169"] = tempStr;
				tempStr = context.Request.Form["ReceiverEmail"];
				if (tempStr != null) item["P1896_13_170"] = tempStr;
				tempStr = context.Request.Form["ReceiverMobile"];
				if (tempStr != null) item["P1896_13_171"] = tempStr;
				tempStr = context.Request.Form["ReceiverAddress"];
				if (tempStr != null) item["P1896_13_172"] = tempStr;
				tempStr = context.Request.Form["ReceiverZip"];
				if (tempStr != null) item["P1896_13_173"] = tempStr;
				tempStr = context.Request.Form["ReceiverQQ"];
				if (tempStr != null) item["P1896_13_174"] = tempStr;
				tempStr = context.Request.Form["ReceiverWW"];
				if (tempStr != null) item["P1896_13_175"] = tempStr;
				tempStr = context.Request.Form["ReceiverMSN"];
				if (tempStr != null) item["P1896_13_176"] = tempStr;
				tempStr = context.Request.Form["RegionName"];
				if (tempStr != null) item["P1896_13_201"] = tempStr;
				tempStr = context.Request.Form["RegionID"];
				if (tempStr != null) item["P1896_13_202"] = tempStr;
				tempStr = context.Request.Form["DeliveryName"];
				if (tempStr != null) item["P1896_13_177"] = tempStr;
				tempStr = context.Request.Form["DeliveryID"];
				if (tempStr != null) item["P1896_13_178"] = tempStr;
				// DeliveryFee and the protection, tax and payment-rate fields below go through Add
				// unconverted as strings, so their conversion is left entirely to the data-access
				// layer.
				tempStr = context.Request.Form["DeliveryFee"];
				if (tempStr != null) item["P1896_13_203"] = tempStr;
				tempStr = context.Request.Form["DeliveryProtect"];
				if (tempStr != null) item["P1896_13_179"] = tempStr;
				tempStr = context.Request.Form["DeliveryProtectRate"];
				if (tempStr != null) item["P1896_13_204"] = tempStr;
				tempStr = context.Request.Form["DeliveryProtectMin"];
				if (tempStr != null) item["P1896_13_205"] = tempStr;
				tempStr = context.Request.Form["TaxRate"];
				if (tempStr != null) item["P1896_13_206"] = tempStr;
				// Add converts DeliveryTime with Convert.ToDateTime without an empty-string check,
				// so posting this field empty throws FormatException instead of storing null.
				tempStr = context.Request.Form["DeliveryTime"];
				if (tempStr != null) item["P1896_13_180"] = tempStr;
				tempStr = context.Request.Form["PaymentName"];
				if (tempStr != null) item["P1896_13_181"] = tempStr;
				tempStr = context.Request.Form["PaymentID"];
				if (tempStr != null) item["P1896_13_182"] = tempStr;
				tempStr = context.Request.Form["PaymentRate"];
				if (tempStr != null) item["P1896_13_183"] = tempStr;
				tempStr = context.Request.Form["Currency"];
				if (tempStr != null) item["P1896_13_184"] = tempStr;
				tempStr = context.Request.Form["NeedInvoice"];
				if (tempStr != null) item["P1896_13_185"] = tempStr;
				tempStr = context.Request.Form["TaxRate"];
				if (tempStr != null) item["P1896_13_206"] = tempStr;
				tempStr = context.Request.Form["PriceAdjustment"];
				if (tempStr != null) item["P1896_13_187"] = tempStr;
				tempStr = context.Request.Form["Memo"];
				if (tempStr != null) item["P1896_13_190"] = tempStr;
				tempStr = context.Request.Form["Weight"];
				if (tempStr != null) item["P1896_13_188"] = tempStr;
				tempStr = context.Request.Form["Price"];
				if (tempStr != null) item["P1896_13_189"] = tempStr;
				// The key filled from Sum is what Pay and Refund later read as the order total
				// when they decide the payment state.
				tempStr = context.Request.Form["Sum"];
				if (tempStr != null) item["P1896_13_207"] = tempStr;
				// The service result is the new order's Guid, taken from the record's Guid key
				// that Add fills or parses.
				@return = Add(item);
			}
			else if (operation == "Modify")
			{
				// Convert.ToInt32 turns a missing ID (null) into 0, so an absent ID targets inner
				// ID 0 rather than failing here.
				int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
				// Uses the same form-to-key mapping as Add, but only posted fields are changed;
				// columns whose fields are not posted keep their stored values.
				Dictionary<string, object> changes = new Dictionary<string, object>();
				string tempStr = null;
				tempStr = context.Request.Form["Number"];
				if (tempStr != null) changes["P1896_13_157"] = tempStr;
				tempStr = context.Request.Form["Member"];
				if (tempStr != null) changes["P1896_13_158"] = tempStr;
				tempStr = context.Request.Form["MemberID"];
				if (tempStr != null) changes["P1896_13_159"] = tempStr;
				tempStr = context.Request.Form["OrdererName"];
				if (tempStr != null) changes["P1896_13_160"] = tempStr;
				tempStr = context.Request.Form["OrdererPhone"];
				if (tempStr != null) changes["P1896_13_161"] = tempStr;
				tempStr = context.Request.Form["OrdererEmail"];
				if (tempStr != null) changes["P1896_13_162"] = tempStr;
				tempStr = context.Request.Form["OrdererMobile"];
				if (tempStr != null) changes["P1896_13_163"] = tempStr;
				tempStr = context.Request.Form["OrdererQQ"];
				if (tempStr != null) changes["P1896_13_164"] = tempStr;
				tempStr = context.Request.Form["OrdererWW"];
				if (tempStr != null) changes["P1896_13_165"] = tempStr;
				tempStr = context.Request.Form["OrdererMSN"];
				if (tempStr != null) changes["P1896_13_166"] = tempStr;
				tempStr = context.Request.Form["OrderTime"];
				if (tempStr != null) changes["P1896_13_167"] = tempStr;
				tempStr = context.Request.Form["ReceiverName"];
				if (tempStr != null) changes["P1896_13_168"] = tempStr;
				tempStr = context.Request.Form["ReceiverPhone"];
				if (tempStr != null) changes["P1896_13_169"] = tempStr;
				tempStr = context.Request.Form["ReceiverEmail"];
				if (tempStr != null) changes["P1896_13_170"] = tempStr;
				tempStr = context.Request.Form["ReceiverMobile"];
				if (tempStr != null) changes["P1896_13_171"] = tempStr;
				tempStr = context.Request.Form["ReceiverAddress"];
				if (tempStr != null) changes["P1896_13_172"] = tempStr;
				tempStr = context.Request.Form["ReceiverZip"];
				if (tempStr != null) changes["P1896_13_173"] = tempStr;
				tempStr = context.Request.Form["ReceiverQQ"];
				if (tempStr != null) changes["P1896_13_174"] = tempStr;
				tempStr = context.Request.Form["ReceiverWW"];
				if (tempStr != null) changes["P1896_13_175"] = tempStr;
				tempStr = context.Request.Form["ReceiverMSN"];
				if (tempStr != null) changes["P1896_13_176"] = tempStr;
				tempStr = context.Request.Form["RegionName"];
				if (tempStr != null) changes["P1896_13_201"] = tempStr;
				tempStr = context.Request.Form["RegionID"];
				if (tempStr != null) changes["P1896_13_202"] = tempStr;
				tempStr = context.Request.Form["DeliveryName"];
				if (tempStr != null) changes["P1896_13_177"] = tempStr;
				tempStr = context.Request.Form["DeliveryID"];
				if (tempStr != null) changes["P1896_13_178"] = tempStr;
				tempStr = context.Request.Form["DeliveryFee"];
				if (tempStr != null) changes["P1896_13_203"] = tempStr;
				tempStr = context.Request.Form["DeliveryProtect"];
				if (tempStr != null) changes["P1896_13_179"] = tempStr;
				tempStr = context.Request.Form["DeliveryProtectRate"];
				if (tempStr != null) changes["P1896_13_204"] = tempStr;
				tempStr = context.Request.Form["DeliveryProtectMin"];
				if (tempStr != null) changes["P1896_13_205"] = tempStr;
				tempStr = context.Request.Form["TaxRate"];
				if (tempStr != null) changes["P1896_13_206"] = tempStr;
				tempStr = context.Request.Form["DeliveryTime"];
				if (tempStr != null) changes["P1896_13_180"] = tempStr;
				tempStr = context.Request.Form["PaymentName"];
				if (tempStr != null) changes["P1896_13_181"] = tempStr;
				tempStr = context.Request.Form["PaymentID"];
				if (tempStr != null) changes["P1896_13_182"] = tempStr;
				tempStr = context.Request.Form["PaymentRate"];
				if (tempStr != null) changes["P1896_13_183"] = tempStr;
				tempStr = context.Request.Form["Currency"];
				if (tempStr != null) changes["P1896_13_184"] = tempStr;
				tempStr = context.Request.Form["NeedInvoice"];
				if (tempStr != null) changes["P1896_13_185"] = tempStr;
				tempStr = context.Request.Form["TaxRate"];
				if (tempStr != null) changes["P1896_13_206"] = tempStr;
				tempStr = context.Request.Form["PriceAdjustment"];
				if (tempStr != null) changes["P1896_13_187"] = tempStr;
				tempStr = context.Request.Form["Memo"];
				if (tempStr != null) changes["P1896_13_190"] = tempStr;
				tempStr = context.Request.Form["Weight"];
				if (tempStr != null) changes["P1896_13_188"] = tempStr;
				tempStr = context.Request.Form["Price"];
				if (tempStr != null) changes["P1896_13_189"] = tempStr;
				tempStr = context.Request.Form["Sum"];
				if (tempStr != null) changes["P1896_13_207"] = tempStr;
				Modify(ID, changes);
			}
			else if (operation == "Delete")
			{
				// Delete takes one inner ID; unlike the Detail service, no list of IDs is accepted
				// here.
				int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
				Delete(ID);
			}
			else if (operation == "List")
			{
				string tempStr = null;
				// Page and PageSize fall back to -1 when absent, the value List's documentation
				// gives for "not specified"; Condition and Sort pass through as null when absent.
				int pageIndex = -1;
				tempStr = context.Request.QueryString["Page"];
				if (tempStr != null) pageIndex = Convert.ToInt32(tempStr);
				int pageSize = -1;
				tempStr = context.Request.QueryString["PageSize"];
				if (tempStr != null) pageSize = Convert.ToInt32(tempStr);
				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];
				@return = List(pageIndex, pageSize, condition, sort);
			}
			else if (operation == "Confirm")
			{
				// Confirm, Cancel and Archive each write a single true flag to one column and
				// leave every other column, including the other two flags, unchanged.
				int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
				Confirm(ID);
			}
			else if (operation == "Cancel")
			{
				int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
				Cancel(ID);
			}
			else if (operation == "Archive")
			{
				int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
				Archive(ID);
			}
			else if (operation == "Pay")
			{
				int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
				// Convert.ToDecimal maps a missing Amount to 0; Pay then still runs its member and
				// balance checks and records a zero-amount deposit entry.
				decimal Amount = Convert.ToDecimal(context.Request.Form["Amount"]);
				string PaymentNumber = context.Request.Form["PaymentNumber"];
				Pay(ID, Amount, PaymentNumber);
			}
			else if (operation == "Refund")
			{
				// Refund only changes the order's paid total and payment state; it adds no deposit
				// entry back to the member.
				int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
				decimal Amount = Convert.ToDecimal(context.Request.Form["Amount"]);
				string RefundNumber = context.Request.Form["RefundNumber"];
				Refund(ID, Amount, RefundNumber);
			}
			else
				throw new Exception("lang_header_param");

			// Reached only by the recognised operations; the unknown case has already thrown.
			return @return;
		}
		
		#region IOrder成员

		/// <summary>
		///		根据Guid获取记录的内部ID
		/// </summary>
		/// <param name="guid">记录的Guid</param>
		/// <returns>记录的内部ID</returns>
		public int GetInnerIDFromGuid(Guid guid)
		{
			// No rights check is made here, so any caller can map a Guid to an inner ID.
			return Dal.GetInnerIDFromGuid(guid);
		}

		/// <summary>
		///		根据内部ID获取记录的Guid
		/// </summary>
		/// <param name="id">记录的内部ID</param>
		/// <returns>记录的Guid</returns>
		public Guid GetGuidFromInnerID(object id)
		{
			return Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		///		获取指定ID记录
		/// </summary>
		/// <param name="id">记录ID，可以为字段ID值也可以是ID在数组中的下标</param>
		/// <returns>记录内容</returns>
		public Dictionary<string, object> Get(object id)
		{
			// The Guid is looked up first so that ValidateRight can check the right against this
			// particular record rather than the module as a whole.
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Get", guid);
			}

			// The id is passed through as an object, so it may be whatever form the data-access
			// Get accepts.
			return Dal.Get(id);
		}

		/// <summary>
		///		添加一条新纪录
		/// </summary>
		/// <param name="item">包含用于插入的实体记录</param>
		/// <returns>新插入纪录的Guid</returns>
		public Guid Add(Dictionary<string, object> item)
		{
			// No record exists yet, so the right is checked against Guid.Empty, meaning
			// module-level permission.
			if (CheckRight)
				ValidateRight("Add", Guid.Empty);
			
			// The record Guid key is the value Add returns: a missing or empty value gets a new
			// Guid, a string is parsed into one (FormatException if malformed), and a Guid is
			// kept.
			if (!item.ContainsKey("P1896_13_155") || item["P1896_13_155"].ToString() == string.Empty)	//订单号
			{
				item["P1896_13_155"] = System.Guid.NewGuid();
			}
			else if (!(item["P1896_13_155"] is Guid))
			{
				item["P1896_13_155"] = new Guid(item["P1896_13_155"].ToString());
			}

			// The (string) cast requires a string here; a non-string value throws
			// InvalidCastException. An empty string becomes a 14-digit local-time stamp.
			if (item.ContainsKey("P1896_13_157") && string.IsNullOrEmpty((string)item["P1896_13_157"]))	//订单号
			{
				item["P1896_13_157"] = DateTime.Now.ToString("yyyyMMddHHmmss");
			}

			string strMember;
			// Text fields follow one pattern from here on: an empty or null string is stored as
			// DBNull so the column becomes null rather than an empty string, and a non-string
			// value fails the cast.
			if (item.ContainsKey("P1896_13_158"))	//会员
			{
				strMember = (string)item["P1896_13_158"];
				if (string.IsNullOrEmpty(strMember))
					item["P1896_13_158"] = DBNull.Value;
			}

			string strMemberID;
			// Reference-ID fields follow a second pattern: the value's text is compared with the
			// empty string and with Guid.Empty's text, either becomes DBNull, and anything else
			// must parse as a Guid; a null value would fail at ToString.
			if (item.ContainsKey("P1896_13_159"))	//会员
			{
			strMemberID = item["P1896_13_159"].ToString();
			if (strMemberID == string.Empty || strMemberID == Guid.Empty.ToString())
				item["P1896_13_159"] = DBNull.Value;
			else
				item["P1896_13_159"] = new Guid(strMemberID);
			}

			string strOrdererName;
			if (item.ContainsKey("P1896_13_160"))	//订购人
			{
				strOrdererName = (string)item["P1896_13_160"];
				if (string.IsNullOrEmpty(strOrdererName))
					item["P1896_13_160"] = DBNull.Value;
			}

			string strOrdererPhone;
			if (item.ContainsKey("P1896_13_161"))	//订购人电话
			{
				strOrdererPhone = (string)item["P1896_13_161"];
				if (string.IsNullOrEmpty(strOrdererPhone))
					item["P1896_13_161"] = DBNull.Value;
			}

			string strOrdererEmail;
			if (item.ContainsKey("P1896_13_162"))	//订购人电子邮件
			{
				strOrdererEmail = (string)item["P1896_13_162"];
				if (string.IsNullOrEmpty(strOrdererEmail))
					item["P1896_13_162"] = DBNull.Value;
			}

			string strOrdererMobile;
			if (item.ContainsKey("P1896_13_163"))	//订购人手机
			{
				strOrdererMobile = (string)item["P1896_13_163"];
				if (string.IsNullOrEmpty(strOrdererMobile))
					item["P1896_13_163"] = DBNull.Value;
			}

			string strOrdererQQ;
			if (item.ContainsKey("P1896_13_164"))	//订购人QQ
			{
				strOrdererQQ = (string)item["P1896_13_164"];
				if (string.IsNullOrEmpty(strOrdererQQ))
					item["P1896_13_164"] = DBNull.Value;
			}

			string strOrdererWW;
			if (item.ContainsKey("P1896_13_165"))	//订购人旺旺
			{
				strOrdererWW = (string)item["P1896_13_165"];
				if (string.IsNullOrEmpty(strOrdererWW))
					item["P1896_13_165"] = DBNull.Value;
			}

			string strOrdererMSN;
			if (item.ContainsKey("P1896_13_166"))	//订购人MSN
			{
				strOrdererMSN = (string)item["P1896_13_166"];
				if (string.IsNullOrEmpty(strOrdererMSN))
					item["P1896_13_166"] = DBNull.Value;
			}

			// Unlike the plain text fields, an empty OrderTime is not nulled but defaults to the
			// current local time, so every order that sends this key gets a timestamp.
			if (item.ContainsKey("P1896_13_167"))	//订购时间
			{
					string strOrderTime = (string)item["P1896_13_167"];
					if (string.IsNullOrEmpty(strOrderTime))
						item["P1896_13_167"] = DateTime.Now;
					else
						item["P1896_13_167"] = Convert.ToDateTime(item["P1896_13_167"]);
			}

			string strReceiverName;
			if (item.ContainsKey("P1896_13_168"))	//收件人
			{
				strReceiverName = (string)item["P1896_13_168"];
				if (string.IsNullOrEmpty(strReceiverName))
					item["P1896_13_168"] = DBNull.Value;
			}

			string strReceiverPhone;
			if (item.ContainsKey("P1896_13_169"))	//收货人电话
			{
				strReceiverPhone = (string)item["P1896_13_169"];
				if (string.IsNullOrEmpty(strReceiverPhone))
					item["P1896_13_169"] = DBNull.Value;
			}

			string strReceiverEmail;
			if (item.ContainsKey("P1896_13_170"))	//收货人电子邮件
			{
				strReceiverEmail = (string)item["P1896_13_170"];
				if (string.IsNullOrEmpty(strReceiverEmail))
					item["P1896_13_170"] = DBNull.Value;
			}

			string strReceiverMoblie;
			if (item.ContainsKey("P1896_13_171"))	//收货人手机
			{
				strReceiverMoblie = (string)item["P1896_13_171"];
				if (string.IsNullOrEmpty(strReceiverMoblie))
					item["P1896_13_171"] = DBNull.Value;
			}

			string strReceiverAddress;
			if (item.ContainsKey("P1896_13_172"))	//收货地址
			{
				strReceiverAddress = (string)item["P1896_13_172"];
				if (string.IsNullOrEmpty(strReceiverAddress))
					item["P1896_13_172"] = DBNull.Value;
			}

			string strReceiverZip;
			if (item.ContainsKey("P1896_13_173"))	//收货人邮编
			{
				strReceiverZip = (string)item["P1896_13_173"];
				if (string.IsNullOrEmpty(strReceiverZip))
					item["P1896_13_173"] = DBNull.Value;
			}

			string strReceiverQQ;
			if (item.ContainsKey("P1896_13_174"))	//收货人QQ
			{
				strReceiverQQ = (string)item["P1896_13_174"];
				if (string.IsNullOrEmpty(strReceiverQQ))
					item["P1896_13_174"] = DBNull.Value;
			}

			string strReceiverWW;
			if (item.ContainsKey("P1896_13_175"))	//收件人旺旺
			{
				strReceiverWW = (string)item["P1896_13_175"];
				if (string.IsNullOrEmpty(strReceiverWW))
					item["P1896_13_175"] = DBNull.Value;
			}

			string strReceiverMSN;
			if (item.ContainsKey("P1896_13_176"))	//收货人MSN
			{
				strReceiverMSN = (string)item["P1896_13_176"];
				if (string.IsNullOrEmpty(strReceiverMSN))
					item["P1896_13_176"] = DBNull.Value;
			}

			string strRegionName;
			if (item.ContainsKey("P1896_13_201"))	//配送区域
			{
				strRegionName = (string)item["P1896_13_201"];
				if (string.IsNullOrEmpty(strRegionName))
					item["P1896_13_201"] = DBNull.Value;
			}

			string strRegionID;
			// Same ID pattern as the member key: empty or Guid.Empty text is stored as null, any
			// other text is parsed into a Guid.
			if (item.ContainsKey("P1896_13_202"))	//配送区域
			{
			strRegionID = item["P1896_13_202"].ToString();
			if (strRegionID == string.Empty || strRegionID == Guid.Empty.ToString())
				item["P1896_13_202"] = DBNull.Value;
			else
				item["P1896_13_202"] = new Guid(strRegionID);
			}

			string strDeliveryName;
			if (item.ContainsKey("P1896_13_177"))	//配送方式
			{
				strDeliveryName = (string)item["P1896_13_177"];
				if (string.IsNullOrEmpty(strDeliveryName))
					item["P1896_13_177"] = DBNull.Value;
			}

			string strDeliveryID;
			if (item.ContainsKey("P1896_13_178"))	//配送方式
			{
			strDeliveryID = item["P1896_13_178"].ToString();
			if (strDeliveryID == string.Empty || strDeliveryID == Guid.Empty.ToString())
				item["P1896_13_178"] = DBNull.Value;
			else
				item["P1896_13_178"] = new Guid(strDeliveryID);
			}

			// Convert.ToDateTime accepts a DateTime or date text; an empty or unparsable string
			// throws FormatException, and a null value becomes DateTime.MinValue.
			if (item.ContainsKey("P1896_13_180"))	//送达时间
			{
					item["P1896_13_180"] = Convert.ToDateTime(item["P1896_13_180"]);
			}

			string strPaymentName;
			if (item.ContainsKey("P1896_13_181"))	//付款方式
			{
				strPaymentName = (string)item["P1896_13_181"];
				if (string.IsNullOrEmpty(strPaymentName))
					item["P1896_13_181"] = DBNull.Value;
			}

			string strPaymentID;
			if (item.ContainsKey("P1896_13_182"))	//付款方式
			{
			strPaymentID = item["P1896_13_182"].ToString();
			if (strPaymentID == string.Empty || strPaymentID == Guid.Empty.ToString())
				item["P1896_13_182"] = DBNull.Value;
			else
				item["P1896_13_182"] = new Guid(strPaymentID);
			}

			// The remaining fields (rates, fees, weights, prices, sums, invoice flag) are not
			// touched here and reach the data-access layer as given.
			string strMemo;
			if (item.ContainsKey("P1896_13_190"))	//备忘
			{
				strMemo = (string)item["P1896_13_190"];
				if (string.IsNullOrEmpty(strMemo))
					item["P1896_13_190"] = DBNull.Value;
			}

			// 如果执行此行，则说明是从视图插入，需要找出相应的关联表信息
			Dictionary<string, string> user = Manager.User;
			// When Manager reports a user, that user's Name and ID are written into two extra
			// keys; Modify writes a different pair, so Add and Modify each record their own user.
			// user["ID"] must parse as a Guid.
			if (user != null)
			{
				// 添加在视图中需要插入的所有冗余信息，通常指的是用户列表里能看到的别表中属性
				// 包括外键引用的列表中可能显示的属性
				item["P1896_13_196"] = user["Name"];
				item["P1896_13_197"] = new Guid(user["ID"]);
			}
				
			// The caller's dictionary is mutated in place, so after Add returns it holds the
			// normalized values that were stored.
			Dal.Add(item);
			
			// The cast succeeds because the steps above leave a Guid under this key on every path
			// that reaches here.
			return (Guid)item["P1896_13_155"];
		}

		/// <summary>
		///		更改记录
		/// </summary>
		/// <param name="id">要修改的记录的ID</param>
		/// <param name="changes">需要修改的栏位集合，以栏位名称为索引，如果是主键则传入主键名称</param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			// The Guid is needed only for the rights check and is not used afterwards.
			Guid guid;
			if (CheckRight)
			{
				guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Modify", guid);
			}

			// Same timestamp substitution as Add; Modify does not touch the record Guid key, so a
			// change set cannot generate or reparse it.
			if (changes.ContainsKey("P1896_13_157") && string.IsNullOrEmpty((string)changes["P1896_13_157"]))	//订单号
			{
				changes["P1896_13_157"] = DateTime.Now.ToString("yyyyMMddHHmmss");
			}

			string strMember;
			if (changes.ContainsKey("P1896_13_158"))	//会员
			{
				strMember = (string)changes["P1896_13_158"];
				if (string.IsNullOrEmpty(strMember))
					changes["P1896_13_158"] = DBNull.Value;
			}

			string strMemberID;
			if (changes.ContainsKey("P1896_13_159"))	//会员
			{
			strMemberID = changes["P1896_13_159"].ToString();
			if (strMemberID == string.Empty || strMemberID == Guid.Empty.ToString())
				changes["P1896_13_159"] = DBNull.Value;
			else
				changes["P1896_13_159"] = new Guid(strMemberID);
			}

			string strOrdererName;
			if (changes.ContainsKey("P1896_13_160"))	//订购人
			{
				strOrdererName = (string)changes["P1896_13_160"];
				if (string.IsNullOrEmpty(strOrdererName))
					changes["P1896_13_160"] = DBNull.Value;
			}

			string strOrdererPhone;
			if (changes.ContainsKey("P1896_13_161"))	//订购人电话
			{
				strOrdererPhone = (string)changes["P1896_13_161"];
				if (string.IsNullOrEmpty(strOrdererPhone))
					changes["P1896_13_161"] = DBNull.Value;
			}

			string strOrdererEmail;
			if (changes.ContainsKey("P1896_13_162"))	//订购人电子邮件
			{
				strOrdererEmail = (string)changes["P1896_13_162"];
				if (string.IsNullOrEmpty(strOrdererEmail))
					changes["P1896_13_162"] = DBNull.Value;
			}

			string strOrdererMobile;
			if (changes.ContainsKey("P1896_13_163"))	//订购人手机
			{
				strOrdererMobile = (string)changes["P1896_13_163"];
				if (string.IsNullOrEmpty(strOrdererMobile))
					changes["P1896_13_163"] = DBNull.Value;
			}

			string strOrdererQQ;
			if (changes.ContainsKey("P1896_13_164"))	//订购人QQ
			{
				strOrdererQQ = (string)changes["P1896_13_164"];
				if (string.IsNullOrEmpty(strOrdererQQ))
					changes["P1896_13_164"] = DBNull.Value;
			}

			string strOrdererWW;
			if (changes.ContainsKey("P1896_13_165"))	//订购人旺旺
			{
				strOrdererWW = (string)changes["P1896_13_165"];
				if (string.IsNullOrEmpty(strOrdererWW))
					changes["P1896_13_165"] = DBNull.Value;
			}

			string strOrdererMSN;
			if (changes.ContainsKey("P1896_13_166"))	//订购人MSN
			{
				strOrdererMSN = (string)changes["P1896_13_166"];
				if (string.IsNullOrEmpty(strOrdererMSN))
					changes["P1896_13_166"] = DBNull.Value;
			}

			// As in Add, sending an empty OrderTime resets the order time to now instead of
			// clearing it.
			if (changes.ContainsKey("P1896_13_167"))	//订购时间
			{
					string strOrderTime = (string)changes["P1896_13_167"];
					if (string.IsNullOrEmpty(strOrderTime))
						changes["P1896_13_167"] = DateTime.Now;
					else
						changes["P1896_13_167"] = Convert.ToDateTime(changes["P1896_13_167"]);
			}

			string strReceiverName;
			if (changes.ContainsKey("P1896_13_168"))	//收件人
			{
				strReceiverName = (string)changes["P1896_13_168"];
				if (string.IsNullOrEmpty(strReceiverName))
					changes["P1896_13_168"] = DBNull.Value;
			}

			string strReceiverPhone;
			if (changes.ContainsKey("P1896_13_169"))	//收货人电话
			{
				strReceiverPhone = (string)changes["P1896_13_169"];
				if (string.IsNullOrEmpty(strReceiverPhone))
					changes["P1896_13_169"] = DBNull.Value;
			}

			string strReceiverEmail;
			if (changes.ContainsKey("P1896_13_170"))	//收货人电子邮件
			{
				strReceiverEmail = (string)changes["P1896_13_170"];
				if (string.IsNullOrEmpty(strReceiverEmail))
					changes["P1896_13_170"] = DBNull.Value;
			}

			string strReceiverMoblie;
			if (changes.ContainsKey("P1896_13_171"))	//收货人手机
			{
				strReceiverMoblie = (string)changes["P1896_13_171"];
				if (string.IsNullOrEmpty(strReceiverMoblie))
					changes["P1896_13_171"] = DBNull.Value;
			}

			string strReceiverAddress;
			if (changes.ContainsKey("P1896_13_172"))	//收货地址
			{
				strReceiverAddress = (string)changes["P1896_13_172"];
				if (string.IsNullOrEmpty(strReceiverAddress))
					changes["P1896_13_172"] = DBNull.Value;
			}

			string strReceiverZip;
			if (changes.ContainsKey("P1896_13_173"))	//收货人邮编
			{
				strReceiverZip = (string)changes["P1896_13_173"];
				if (string.IsNullOrEmpty(strReceiverZip))
					changes["P1896_13_173"] = DBNull.Value;
			}

			string strReceiverQQ;
			if (changes.ContainsKey("P1896_13_174"))	//收货人QQ
			{
				strReceiverQQ = (string)changes["P1896_13_174"];
				if (string.IsNullOrEmpty(strReceiverQQ))
					changes["P1896_13_174"] = DBNull.Value;
			}

			string strReceiverWW;
			if (changes.ContainsKey("P1896_13_175"))	//收件人旺旺
			{
				strReceiverWW = (string)changes["P1896_13_175"];
				if (string.IsNullOrEmpty(strReceiverWW))
					changes["P1896_13_175"] = DBNull.Value;
			}

			string strReceiverMSN;
			if (changes.ContainsKey("P1896_13_176"))	//收货人MSN
			{
				strReceiverMSN = (string)changes["P1896_13_176"];
				if (string.IsNullOrEmpty(strReceiverMSN))
					changes["P1896_13_176"] = DBNull.Value;
			}

			string strRegionName;
			if (changes.ContainsKey("P1896_13_201"))	//配送区域
			{
				strRegionName = (string)changes["P1896_13_201"];
				if (string.IsNullOrEmpty(strRegionName))
					changes["P1896_13_201"] = DBNull.Value;
			}

			string strRegionID;
			if (changes.ContainsKey("P1896_13_202"))	//配送区域
			{
			strRegionID = changes["P1896_13_202"].ToString();
			if (strRegionID == string.Empty || strRegionID == Guid.Empty.ToString())
				changes["P1896_13_202"] = DBNull.Value;
			else
				changes["P1896_13_202"] = new Guid(strRegionID);
			}

			string strDeliveryName;
			if (changes.ContainsKey("P1896_13_177"))	//配送方式
			{
				strDeliveryName = (string)changes["P1896_13_177"];
				if (string.IsNullOrEmpty(strDeliveryName))
					changes["P1896_13_177"] = DBNull.Value;
			}

			string strDeliveryID;
			if (changes.ContainsKey("P1896_13_178"))	//配送方式
			{
			strDeliveryID = changes["P1896_13_178"].ToString();
			if (strDeliveryID == string.Empty || strDeliveryID == Guid.Empty.ToString())
				changes["P1896_13_178"] = DBNull.Value;
			else
				changes["P1896_13_178"] = new Guid(strDeliveryID);
			}

			if (changes.ContainsKey("P1896_13_180"))	//送达时间
			{
					changes["P1896_13_180"] = Convert.ToDateTime(changes["P1896_13_180"]);
			}

			string strPaymentName;
			if (changes.ContainsKey("P1896_13_181"))	//付款方式
			{
				strPaymentName = (string)changes["P1896_13_181"];
				if (string.IsNullOrEmpty(strPaymentName))
					changes["P1896_13_181"] = DBNull.Value;
			}

			string strPaymentID;
			if (changes.ContainsKey("P1896_13_182"))	//付款方式
			{
			strPaymentID = changes["P1896_13_182"].ToString();
			if (strPaymentID == string.Empty || strPaymentID == Guid.Empty.ToString())
				changes["P1896_13_182"] = DBNull.Value;
			else
				changes["P1896_13_182"] = new Guid(strPaymentID);
			}

			string strMemo;
			if (changes.ContainsKey("P1896_13_190"))	//备忘
			{
				strMemo = (string)changes["P1896_13_190"];
				if (string.IsNullOrEmpty(strMemo))
					changes["P1896_13_190"] = DBNull.Value;
			}

			// 如果执行此行，则说明是从视图插入，需要找出相应的关联表信息
			Dictionary<string, string> user = Manager.User;
			// Modify stamps the current user's Name and ID into keys 198 and 199, distinct from
			// the 196 and 197 that Add fills.
			if (user != null)
			{
				// 添加在视图中需要插入的所有冗余信息，通常指的是用户列表里能看到的别表中属性
				// 包括外键引用的列表中可能显示的属性
				changes["P1896_13_198"] = user["Name"];
				changes["P1896_13_199"] = new Guid(user["ID"]);
			}
				
			// Only keys present in changes are sent, so the update is partial.
			Dal.Modify(id, changes);
		}

		/// <summary>
		///		删除一条记录
		/// </summary>
		/// <param name="id">要删除的记录的ID</param>
		public void Delete(int id)
		{
			// Rights are checked per record before deletion, so a record the user cannot touch
			// throws before Dal.Delete runs.
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Delete", guid);
			}

			Dal.Delete(id);
		}

		/// <summary>
		///	列出当前所需的纪录
		/// </summary>
		/// <param name="page">当前页，第一页从0开始，如果不指定，则使用-1</param>
		/// <param name="pageSize">每页行数，如果不指定，则使用-1</param>
		/// <param name="condition">检索条件，如果不指定，则使用null</param>
		/// <param name="sort">排序字符串，如果不指定，则使用null</param>
		/// <returns></returns>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			// The List right is checked once for the module with Guid.Empty; individual rows are
			// not checked.
			if (CheckRight)
				ValidateRight("List", Guid.Empty);

			return Dal.List(page, pageSize, condition, sort);
		}

		/// <summary>
		///		根据条件获取记录个数
		/// </summary>
		/// <param name="condition">筛选条件</param>
		/// <returns>符合条件的记录个数</returns>
		public int GetRecordCount(string condition)
		{
			// Unlike List, no rights check runs before counting.
			return Dal.GetRecordCount(condition);
		}

		/// <summary>
		///		确认订单
		/// </summary>
		/// <param name="id">记录ID</param>
		public void Confirm(int id)
		{
			// Each status method below writes straight through Dal.Modify, bypassing this class's
			// Modify, so no user stamp or field normalization is applied.
			Guid guid;
			if (CheckRight)
			{
				guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Confirm", guid);
			}
			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1896_13_191"] = true;
			Dal.Modify(id, changes);
		}

		/// <summary>
		///		取消订单
		/// </summary>
		/// <param name="id">记录ID</param>
		public void Cancel(int id)
		{
			Guid guid;
			if (CheckRight)
			{
				guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Cancel", guid);
			}
			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1896_13_195"] = true;
			Dal.Modify(id, changes);
		}

		/// <summary>
		///		存档订单
		/// </summary>
		/// <param name="id">记录ID</param>
		public void Archive(int id)
		{
			Guid guid;
			if (CheckRight)
			{
				guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Archive", guid);
			}
			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1896_13_194"] = true;
			Dal.Modify(id, changes);
		}

		/// <summary>
		///		处理支付
		/// </summary>
		/// <param name="id">记录ID</param>
		/// <param name="amount">支付金额</param>
		/// <param name="paymentNumber">支付单号</param>
		public void Pay(int id, decimal amount, string paymentNumber)
		{
			Guid guid;
			if (CheckRight)
			{
				guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Pay", guid);
			}
			// The whole order record is loaded once; the member, payment-method, total and
			// paid-amount values below all come from this snapshot.
			Dictionary<string, object> order = Dal.Get(id);

			// 获取收款方式
			using (QuanoRen.SystemModule.IPayment payment = (QuanoRen.SystemModule.IPayment)Manager.CreateObject("Payment", 0, this.Lang, false))
			{
				// A Payment object is created at instance 0 with rights checking off and loads the
				// record for the order's payment-method Guid; the cast requires that stored value
				// to be a Guid, and the object is disposed when the using block ends.
				payment.Get(payment.GetInnerIDFromGuid((Guid)order["P1896_13_182"]));
			}

			// 如果使用预存款，则需要判断会员编号是否为空
			if (object.Equals(order["P1896_13_159"], Guid.Empty))
			{
				// 若会员编号为空，则不能支付，应抛出异常
				Exception ex = new Exception("lang_none_member_cant_use_deposit");
				// The message key goes in Message and the namespace it belongs to goes in Data,
				// the same shape used by every exception thrown in Pay.
				ex.Data.Add("Namespace", "QuanoRen.ShopModule");
				throw ex;
			}
			else
			{
				//获取会员模块的实例ID
				DataRow[] drs = this.Manager.Channels.Select("P2131_5_116='QuanoRen.MemberModule'");
				if (drs.Length <= 0)
				{
					Exception ex = new Exception("lang_member_instance_not_exist_cant_use_deposit");
					ex.Data.Add("Namespace", "QuanoRen.ShopModule");
					throw ex;
				}
				// The money object is created in the member module's instance, not this shop
				// instance, with rights checking off.
				using (IMoney money = (IMoney)Manager.CreateObject("Member.Money", (int)drs[0]["P2131_3_56"], this.Lang, false))
				{
					// The balance is read for the order's member Guid. Paying exactly the balance
					// is allowed; only an amount strictly greater throws. With a balance of 100,
					// paying 100 proceeds and paying 100.01 throws.
					decimal balance = money.GetBalance((Guid)order["P1896_13_159"]);
					if (amount > balance)
					{
						Exception exp = new Exception("lang_deposit_not_enough");
						exp.Data.Add("Namespace", "QuanoRen.ShopModule");
						throw exp;
					}
					else
					{
						// 记录扣费
						string kind = "";
						// 获取字典中预存款支付的记录
						using (IDictionary dictionary = (IDictionary)Manager.CreateObject("Module.Dictionary", 0, this.Lang, false))
						{
							Dictionary<string, object> record = dictionary.Get("QuanoRen.ShopModule", "lang_pay_by_deposit");
							if (record != null)
							{
								kind = record["P2131_40_339"].ToString();
							}
						}
						// The deposit entry carries the member Guid, the kind text, the negated
						// amount and the order's payment-method name; paying 30 records -30.
						Dictionary<string, object> item = new Dictionary<string, object>();
						item["P2086_9_83"] = order["P1896_13_159"];
						item["P2086_9_84"] = kind;
						item["P2086_9_85"] = -1 * amount;
						item["P2086_9_87"] = order["P1896_13_181"];	// 收款方式
						money.Add(item);
					}
				}

				// 订单支付，修改订单支付信息
				decimal sum = Convert.ToDecimal(order["P1896_13_207"]);
				// The new paid total is the previous paid total plus this payment. With a total of
				// 200 and 50 already paid, paying 150 gives 200, which is AllPaid, and paying 100
				// gives 150, which is PartPaid.
				decimal payment = Convert.ToDecimal(order["P1896_13_208"]) + amount;
				Dictionary<string, object> changes = new Dictionary<string, object>();
				changes["P1896_13_208"] = payment;
				// A paid total of 0 can only come from a zero payment on an unpaid order. Any
				// total other than 0 or exactly the order sum, including one above the sum, is
				// recorded as PartPaid.
				if (payment == 0)
					changes["P1896_13_192"] = (int)OrderPaymentState.NotPaid;
				else if (payment == sum)
					changes["P1896_13_192"] = (int)OrderPaymentState.AllPaid;
				else
					changes["P1896_13_192"] = (int)OrderPaymentState.PartPaid;
				// This order update runs after the money entry has been added, and only the paid
				// total and payment state are written.
				Dal.Modify(id, changes);
			}
		}

		/// <summary>
		///		处理退款
		/// </summary>
		/// <param name="id">记录ID</param>
		/// <param name="amount">退款金额</param>
		/// <param name="refundNumber">退款单号</param>
		public void Refund(int id, decimal amount, string refundNumber)
		{
			// No balance or member checks are made; the refund only adjusts the order's own
			// figures.
			Guid guid;
			if (CheckRight)
			{
				guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Refund", guid);
			}

			Dictionary<string, object> order = Dal.Get(id);
			decimal sum = Convert.ToDecimal(order["P1896_13_207"]);
			// The paid total drops by the refund. With a total of 200 fully paid, refunding 50
			// gives 150, which is PartRefunded, and refunding 200 gives 0, which is AllRefunded; a
			// zero refund on a fully paid order keeps AllPaid.
			decimal payment = Convert.ToDecimal(order["P1896_13_208"]) - amount;
			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1896_13_208"] = payment;
			if (payment == 0)
				changes["P1896_13_192"] = (int)OrderPaymentState.AllRefunded;
			else if (payment == sum)
				changes["P1896_13_192"] = (int)OrderPaymentState.AllPaid;
			else
				changes["P1896_13_192"] = (int)OrderPaymentState.PartRefunded;
			Dal.Modify(id, changes);
		}

		/// <summary>
		///		订单数据访问对象
		/// </summary>
		private QuanoRen.ShopModule.Dal.IOrder Dal
		{
			get
			{
				// The cast is repeated on each access and throws InvalidCastException if the base
				// holds a different data-access type.
				return (QuanoRen.ShopModule.Dal.IOrder)DalBase;
			}
		}
		#endregion
	
		/// <summary>
		/// Order-line business object: the same rights-check-then-delegate pattern as Order, plus
		/// delivery, return and download-file handling that also update the parent order, cards,
		/// goods specs and goods stock.
		/// </summary>
		public class Detail : DbObjectBase, QuanoRen.ShopModule.Order.IDetail
		{
			/// <summary>
			///		类的构造函数。
			/// </summary>
			/// <param name="instanceID">模块实例ID</param>
			/// <param name="lang">实例语言</param>
			/// <param name="checkRight">是否验证用户权限</param>
			/// <param name="database">数据库名</param>
			public Detail(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

			/// <summary>
			///		执行服务器端脚本
			/// </summary>
			/// <param name="context">当前访问上下文</param>
			/// <returns>执行结果</returns>
			public override object ExecuteService(HttpContext context)
			{
				// As in Order, only Add and List produce a result; the other operations return
				// null.
				object @return = null;
				string operation = context.Request.QueryString["Operation"];
				if (operation == "Add")
				{
					// OrderID, GoodsID and Number are always written, even as null, whereas the
					// remaining fields are added only when posted.
					Dictionary<string, object> item = new Dictionary<string, object>();
					string tempStr = null;
					// Add parses OrderID and GoodsID with new Guid(value.ToString()), so an order
					// line cannot be added without both; a null value throws there.
					item["P1896_30_211"] = context.Request.Form["OrderID"];
					item["P1896_30_213"] = context.Request.Form["GoodsID"];
					item["P1896_30_214"] = context.Request.Form["Number"];
					tempStr = context.Request.Form["GoodsSpecID"];
					if (tempStr != null) item["P1896_30_223"] = tempStr;
					tempStr = context.Request.Form["PartID"];
					if (tempStr != null) item["P1896_30_212"] = tempStr;
					tempStr = context.Request.Form["Name"];
					if (tempStr != null) item["P1896_30_215"] = tempStr;
					tempStr = context.Request.Form["Price"];
					if (tempStr != null) item["P1896_30_216"] = tempStr;
					tempStr = context.Request.Form["Amount"];
					if (tempStr != null) item["P1896_30_217"] = tempStr;
					tempStr = context.Request.Form["Weight"];
					if (tempStr != null) item["P1896_30_218"] = tempStr;
					tempStr = context.Request.Form["DeliveredAmount"];
					if (tempStr != null) item["P1896_30_219"] = tempStr;
					tempStr = context.Request.Form["Kind"];
					// Kind decides Deliver and Return behavior: "File" lines get a download file,
					// "Card" lines get or release a card, and "Physical" lines change stock.
					if (tempStr != null) item["P1896_30_225"] = tempStr;
					tempStr = context.Request.Form["File"];
					if (tempStr != null) item["P1896_30_227"] = tempStr;
					@return = Add(item);
				}
				else if (operation == "Modify")
				{
					// Only Price, Amount and File can be changed through the service; other line
					// columns cannot be changed this way.
					int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
					Dictionary<string, object> changes = new Dictionary<string, object>();
					string tempStr = null;
					tempStr = context.Request.Form["Price"];
					if (tempStr != null) changes["P1896_30_216"] = tempStr;
					tempStr = context.Request.Form["Amount"];
					if (tempStr != null) changes["P1896_30_217"] = tempStr;
					tempStr = context.Request.Form["File"];
					if (tempStr != null) changes["P1896_30_227"] = tempStr;
					Modify(ID, changes);
				}
				else if (operation == "Delete")
				{
					// ID holds pipe-separated inner IDs, such as "3|7||9", which deletes 3, 7 and
					// 9 and skips the empty segment. A missing ID makes IDs null and Split throws.
					string IDs = context.Request.QueryString["ID"];
					string[] items = IDs.Split('|');
					for (int i = 0; i < items.Length; i++)
					{
						// Each ID is deleted with its own rights check, so a failure partway
						// leaves earlier lines already deleted.
						if (!string.IsNullOrEmpty(items[i])) Delete(Convert.ToInt32(items[i]));
					}
				}
				else if (operation == "List")
				{
					string tempStr = null;
					int pageIndex = -1;
					tempStr = context.Request.QueryString["Page"];
					if (tempStr != null) pageIndex = Convert.ToInt32(tempStr);
					int pageSize = -1;
					tempStr = context.Request.QueryString["PageSize"];
					if (tempStr != null) pageSize = Convert.ToInt32(tempStr);
					string condition = context.Request.QueryString["Condition"];
					string sort = context.Request.QueryString["Sort"];
					@return = List(pageIndex, pageSize, condition, sort);
				}
				else if (operation == "Deliver")
				{
					int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
					// The delivered quantity is posted as Amount and must parse as an integer; a
					// missing value becomes 0.
					int Amount = Convert.ToInt32(context.Request.Form["Amount"]);
					// ServiceStartTime stays DateTime.MinValue when the field is absent or empty,
					// so Convert.ToDateTime only sees non-empty text.
					DateTime ServiceStartTime = DateTime.MinValue;
					if(!string.IsNullOrEmpty(context.Request.Form["ServiceStartTime"]))
						ServiceStartTime = Convert.ToDateTime(context.Request.Form["ServiceStartTime"]);
					string File = context.Request.Form["File"];
					Deliver(ID, Amount, ServiceStartTime, File);
				}
				else if (operation == "Return")
				{
					int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
					int Amount = Convert.ToInt32(context.Request.Form["Amount"]);
					Return(ID, Amount);
				}
				else if (operation == "SetFile")
				{
					int ID = Convert.ToInt32(context.Request.QueryString["ID"]);
					// Convert.ToBoolean maps a missing Auto to false and accepts "true" or "false"
					// in any case; any other text throws FormatException.
					bool Auto = Convert.ToBoolean(context.Request.Form["Auto"]);
					string File = context.Request.Form["File"];
					SetFile(ID, Auto, File);
				}
				else
					throw new Exception("lang_header_param");

				return @return;
			}
			
			#region IDetail成员

			/// <summary>
			///		根据Guid获取记录的内部ID
			/// </summary>
			/// <param name="guid">记录的Guid</param>
			/// <returns>记录的内部ID</returns>
			public int GetInnerIDFromGuid(Guid guid)
			{
				// Same unchecked Guid-to-ID lookup as Order's, against the order-line table.
				return Dal.GetInnerIDFromGuid(guid);
			}

			/// <summary>
			///		根据内部ID获取记录的Guid
			/// </summary>
			/// <param name="id">记录的内部ID</param>
			/// <returns>记录的Guid</returns>
			public Guid GetGuidFromInnerID(object id)
			{
				return Dal.GetGuidFromInnerID(id);
			}

			/// <summary>
			///		获取指定ID记录
			/// </summary>
			/// <param name="id">记录ID，可以为字段ID值也可以是ID在数组中的下标</param>
			/// <returns>记录内容</returns>
			public Dictionary<string, object> Get(object id)
			{
				if (CheckRight)
				{
					// Resolving the Guid first lets ValidateRight check the right per record.
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Get", guid);
				}

				return Dal.Get(id);
			}

			/// <summary>
			///		添加一条新纪录
			/// </summary>
			/// <param name="item">包含用于插入的实体记录</param>
			/// <returns>新插入纪录的Guid</returns>
			public Guid Add(Dictionary<string, object> item)
			{
				// Module-level right check, since the line does not exist yet.
				if (CheckRight)
					ValidateRight("Add", Guid.Empty);
				
				// A supplied line Guid is always parsed, so an empty or malformed string throws
				// FormatException here; an absent key gets a fresh Guid.
				if (item.ContainsKey("P1896_30_209"))	//全球唯一标识符
				{
				item["P1896_30_209"] = new Guid(item["P1896_30_209"].ToString());
				}
				else
				{
					item["P1896_30_209"] = Guid.NewGuid();
				}
				if (!item.ContainsKey("P1896_30_209") || item["P1896_30_209"].ToString() == string.Empty)	//全球唯一标识符
				{
					item["P1896_30_209"] = System.Guid.NewGuid();
				}
				else if (!(item["P1896_30_209"] is Guid))
				{
					item["P1896_30_209"] = new Guid(item["P1896_30_209"].ToString());
				}

				// The indexer requires the order-ID key to exist, otherwise it throws
				// KeyNotFoundException; a non-Guid value must parse as a Guid.
				if (!(item["P1896_30_211"] is Guid))	//订单ID
				{
					item["P1896_30_211"] = new Guid(item["P1896_30_211"].ToString());
				}

				// Same requirement for the goods Guid, which Deliver later uses to find the goods
				// record and its stock.
				if (!(item["P1896_30_213"] is Guid))	//商品
				{
					item["P1896_30_213"] = new Guid(item["P1896_30_213"].ToString());
				}

				// Empty or Guid.Empty spec text becomes DBNull, and any other text is parsed into
				// a Guid.
				string strGoodsSpecID;
				if (item.ContainsKey("P1896_30_223"))	//商品规格
				{
				strGoodsSpecID = item["P1896_30_223"].ToString();
				if (strGoodsSpecID == string.Empty || strGoodsSpecID == Guid.Empty.ToString())
					item["P1896_30_223"] = DBNull.Value;
				else
					item["P1896_30_223"] = new Guid(strGoodsSpecID);
				}

				// The part ID follows the same null-or-Guid rule as the spec ID.
				string strPartID;
				if (item.ContainsKey("P1896_30_212"))	//部件
				{
				strPartID = item["P1896_30_212"].ToString();
				if (strPartID == string.Empty || strPartID == Guid.Empty.ToString())
					item["P1896_30_212"] = DBNull.Value;
				else
					item["P1896_30_212"] = new Guid(strPartID);
				}

				// An empty file path is stored as null.
				string strFile;
				if (item.ContainsKey("P1896_30_227"))	//文件
				{
					strFile = (string)item["P1896_30_227"];
					if (string.IsNullOrEmpty(strFile))
						item["P1896_30_227"] = DBNull.Value;
				}

				Dal.Add(item);
				
				// The line Guid was set on every path above, so this cast succeeds.
				return (Guid)item["P1896_30_209"];
			}

			/// <summary>
			///		更改记录
			/// </summary>
			/// <param name="id">要修改的记录的ID</param>
			/// <param name="changes">需要修改的栏位集合，以栏位名称为索引，如果是主键则传入主键名称</param>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				// Only the File key is normalized; Price and Amount reach the data-access layer as
				// posted strings.
				if (CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Modify", guid);
				}
				string strFile;
				if (changes.ContainsKey("P1896_30_227"))	//文件
				{
					strFile = (string)changes["P1896_30_227"];
					if (string.IsNullOrEmpty(strFile))
						changes["P1896_30_227"] = DBNull.Value;
				}

				Dal.Modify(id, changes);
			}

			/// <summary>
			///		删除一条记录
			/// </summary>
			/// <param name="id">要删除的记录的ID</param>
			public void Delete(int id)
			{
				// Each deletion is rights-checked against the record's own Guid.
				if (CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Delete", guid);
				}

				Dal.Delete(id);
			}

			/// <summary>
			///	列出当前所需的纪录
			/// </summary>
			/// <param name="page">当前页，第一页从0开始，如果不指定，则使用-1</param>
			/// <param name="pageSize">每页行数，如果不指定，则使用-1</param>
			/// <param name="condition">检索条件，如果不指定，则使用null</param>
			/// <param name="sort">排序字符串，如果不指定，则使用null</param>
			/// <returns></returns>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				// The module-level List right is checked once; rows are not checked individually.
				if (CheckRight)
					ValidateRight("List", Guid.Empty);

				return Dal.List(page, pageSize, condition, sort);
			}

			/// <summary>
			///		根据条件获取记录个数
			/// </summary>
			/// <param name="condition">筛选条件</param>
			/// <returns>符合condition条件的记录个数</returns>
			public int GetRecordCount(string condition)
			{
				// No rights check is made before counting.
				return Dal.GetRecordCount(condition);
			}

			/// <summary>
			///		发货。
			/// </summary>
			/// <param name="id">记录ID</param>
			/// <param name="amount">发货数量</param>
			/// <param name="serviceStartTime">服务开始时间</param>
			/// <param name="file">待发货的文件</param>
			public void Deliver(int id, int amount, DateTime serviceStartTime, string file)
			{
				// The Guid is used only for the rights check.
				Guid guid;
				if (CheckRight)
				{
					guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Deliver", guid);
				}

				// 获取订单详细信息
				Dictionary<string, object> order1 = Dal.Get(id);
				int amount1 = Convert.ToInt32(order1["P1896_30_217"]);	
				// The new delivered count is the stored count plus this delivery, so 2 already
				// delivered plus 3 gives 5; nothing here compares it with the ordered amount.
				int delivery = Convert.ToInt32(order1["P1896_30_219"]) + amount;	// 这次发货结束后，已经发货了的商品数量

				Dictionary<string, object> changes = new Dictionary<string, object>();
				// dataTable is reused for the goods, order-line, order and card queries below.
				DataTable dataTable = null;
				changes["P1896_30_219"] = delivery;

				
				// serial is filled from the parent order's Number while the order summary is
				// updated, and written onto a card only for Card lines.
				string serial = null;

				// 对虚拟商品发货，把文件发送给用户
				if (object.Equals(order1["P1896_30_225"], "File"))
				{
					// 如果没有设置上传文件，则复制商品本身的文件
					if (string.IsNullOrEmpty(file))
					{
						// The instance's basic settings give the download folder under P1896_1_7.
						Dictionary<string, string> basicSettings = null;
						using (IInstanceConfig instanceConfig = (IInstanceConfig)Manager.CreateObject("InstanceConfig", InstanceID, Lang, false))
						{
							basicSettings = instanceConfig.GetBasicSettings();
						}

						using (IGoods goodsDal = (IGoods)Manager.CreateObject("Goods", InstanceID, Lang, false))
						{
							// The goods row is found by concatenating the line's goods Guid into
							// the condition; page 1 of size 1 returns at most one row.
							dataTable = goodsDal.List(1, 1, "P1896_2_24=" + order1["P1896_30_213"], null);
							if (dataTable.Rows.Count > 0)
							{
								string strFile = dataTable.Rows[0]["P1896_2_47"].ToString();
								// Only site-rooted virtual paths beginning with "/" are copied;
								// otherwise file keeps the caller's value.
								if (!string.IsNullOrEmpty(strFile) && strFile.StartsWith("/"))
								{
									// 复制一份相应的文件
									string folder = basicSettings["P1896_1_7"].TrimEnd('/') + '/';
									Manager.MakeSureFolderExist(Manager.MapPath(folder));
									// The copy is named with a 14-digit timestamp plus the source
									// extension. File.Copy does not overwrite, so a second copy
									// into the same folder within the same second throws
									// IOException.
									string file1 = folder + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(strFile);
									File.Copy(Manager.MapPath(strFile), Manager.MapPath(file1));

									file = file1;
								}
							}

						}
					}

					// The chosen path is stored as given; an empty value is not turned into DBNull
					// here.
					changes["P1896_30_227"] = file;						// 设置待下载文件
				}

				// 保存订单的变化
				Dal.Modify(id, changes);

				// The same dictionary is reused for the order summary, so the line's keys are
				// cleared first.
				changes.Clear();	// 清空changes

				// 1.对订单计算相应的
				// 订单信息部分计数
				// 计算该订单总数
				int amount2 = 0;
				int deliver2 = 0;
				// All lines of the same order are summed. The (int) unboxing requires both columns
				// to come back as Int32.
				dataTable = Dal.List(-1, -1, "P1896_30_211=" + order1["P1896_30_211"], null);
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					amount2 += (int)dataTable.Rows[i]["P1896_30_217"];
					deliver2 += (int)dataTable.Rows[i]["P1896_30_219"];
				}

				// 设置发货状态信息
				if (deliver2 == 0)
					changes["P1896_13_193"] = (int)DeliveryState.NotDelived;
				else if (deliver2 == amount2)
					changes["P1896_13_193"] = (int)DeliveryState.AllDelived;
				else
					changes["P1896_13_193"] = (int)DeliveryState.PartDelived;

				// 保存订单汇总信息的变化
				using (IOrder orderDal = (IOrder)Manager.CreateObject("Order", InstanceID, Lang, false))
				{
					// A separate Order object with rights off finds the parent order by its Guid;
					// Rows[0] throws if none matches. The order's Number becomes serial, and the
					// inner ID under P1896_13_156 is the target for Modify.
					dataTable = orderDal.List(1, 1, "P1896_13_155=" + order1["P1896_30_211"], null);
					serial = dataTable.Rows[0]["P1896_13_157"].ToString();
					
					// Going through Order.Modify means empty-value normalization and the
					// current-user stamp also apply to this state change.
					orderDal.Modify((int)dataTable.Rows[0]["P1896_13_156"], changes);
				}

				// 2.修改该商品库存
				// 对虚拟商品发货，把会员卡发送给用户
				if (object.Equals(order1["P1896_30_225"], "Card"))
				{
					// A card is chosen among those for this goods whose line key is null, taking
					// the lowest P1896_12_256 first; one card is assigned per call, whatever the
					// amount.
					using (ICard card = (ICard)Manager.CreateObject("Card", InstanceID, Lang, false))
					{
						dataTable = card.List(1, 1, "P1896_12_257=" + order1["P1896_30_213"] + " and P1896_12_260 IS NULL", "P1896_12_256 ASC");
						// If no free card remains, nothing is assigned and no error is raised.
						if (dataTable.Rows.Count > 0)
						{
							changes.Clear();
							// Tying the card to the line Guid is what lets Return find and release
							// it later.
							changes["P1896_12_260"] = order1["P1896_30_209"];		// 设置订单详情全球唯一标识符
							changes["P1896_12_262"] = serial;						// 设置订单系列号
							card.Modify((int)dataTable.Rows[0]["P1896_12_256"], changes);
						}
					}
				}
				// 对实物商品发货
				else if (object.Equals(order1["P1896_30_225"], "Physical"))
				{
					// Physical stock is reduced in one place only: through the part's spec or
					// goods when the line has a part, otherwise the line's spec, otherwise the
					// line's goods.
					changes.Clear();
					if (!object.Equals(order1["P1896_30_212"], Guid.Empty))
					{
						// 获取配件信息
						Dictionary<string, object> part = null;
						using (IPart partDal = (IPart)Manager.CreateObject("Part", InstanceID, Lang, false))
						{
							// The part's inner ID is resolved from its Guid, and the full part
							// record is loaded to read its spec and goods references.
							int innerId = partDal.GetInnerIDFromGuid((Guid)order1["P1896_30_212"]);

							part = partDal.Get(innerId);
						}		
						// A part that names a spec has its spec stock reduced; a part without one
						// falls back to its goods record.
						if (!object.Equals(part["P1896_18_403"], Guid.Empty))
						{
							// 如果配件规格ID存在
							using (QuanoRen.ShopModule.Goods.ISpec specDal = (QuanoRen.ShopModule.Goods.ISpec)Manager.CreateObject("Goods.Spec", InstanceID, Lang, false))
							{
								int id1 = specDal.GetInnerIDFromGuid((Guid)part["P1896_18_403"]);
								Dictionary<string, object> spec = specDal.Get(id1);
								// Stock is lowered by the delivered amount with no floor, so a
								// stock of 10 with an amount of 3 becomes 7, and a stock of 2 with
								// an amount of 3 becomes -1.
								changes["P1896_24_102"] = Convert.ToInt32(spec["P1896_24_102"]) - amount;		// 修改规格上的库存数量
								specDal.Modify(id1, changes);
							}
						}
						else
						{
							using (IGoods goodsDal = (IGoods)Manager.CreateObject("Goods", InstanceID, Lang, false))
							{
								// The goods Guid is taken from the part record, not from the line.
								int id2 = goodsDal.GetInnerIDFromGuid((Guid)part["P1896_18_409"]);
								Dictionary<string, object> goodsItem = goodsDal.Get(id2);
								changes["P1896_2_31"] = Convert.ToInt32(goodsItem["P1896_2_31"]) - amount;		// 修改商品上的库存数量
								goodsDal.Modify(id2, changes);
							}
						}
					}
					else
					{
						// For a line without a part, a spec on the line takes priority over the
						// goods record.
						if (!object.Equals(order1["P1896_30_223"], Guid.Empty))
						{
						
						using (QuanoRen.ShopModule.Goods.ISpec specDal = (QuanoRen.ShopModule.Goods.ISpec)Manager.CreateObject("Goods.Spec", InstanceID, Lang, false))
						{
							int id3 = specDal.GetInnerIDFromGuid((Guid)order1["P1896_30_223"]);
							Dictionary<string, object> spec = specDal.Get(id3);
							changes["P1896_24_102"] = Convert.ToInt32(spec["P1896_24_102"]) - amount;		// 修改规格上的库存数量
							specDal.Modify(id3, changes);
						}
					}
				else
					{
							using (IGoods goodsDal = (IGoods)Manager.CreateObject("Goods", InstanceID, Lang, false))
							{
								// The goods stock is lowered last, when the line has neither a
								// part nor a spec.
								int id4 = goodsDal.GetInnerIDFromGuid((Guid)order1["P1896_30_213"]);
								Dictionary<string, object> goodsItem = goodsDal.Get(id4);
								changes["P1896_2_31"] = Convert.ToInt32(goodsItem["P1896_2_31"]) - amount;		// 修改商品上的库存数量
								goodsDal.Modify(id4, changes);
							}
						}
					}
				}
			}

			/// <summary>
			///		退货。
			/// </summary>
			/// <param name="id">记录ID</param>
			/// <param name="amount">退货数量</param>
			public void Return(int id, int amount)
			{
				// The Guid is used only for the rights check.
				Guid guid;
				if (CheckRight)
				{
					guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Return", guid);
				}

				// 获取订单详细信息
				Dictionary<string, object> order1 = Dal.Get(id);
				int amount1 = Convert.ToInt32(order1["P1896_30_217"]);	
				// Returning lowers the delivered count: 5 delivered minus 2 returned gives 3.
				int delivery = Convert.ToInt32(order1["P1896_30_219"]) - amount;	// 这次退货结束后，已经发货了的商品数量

				Dictionary<string, object> changes = new Dictionary<string, object>();
				changes["P1896_30_219"] = delivery;

				// 保存订单的变化
				Dal.Modify(id, changes);
				changes.Clear();	// 清空changes

				// 1.对订单计算相应的
				// 订单信息部分计数
				// 计算该订单总数
				amount1 = 0;
				delivery = 0;
				DataTable lines = Dal.List(-1, -1, "P1896_30_211=" + order1["P1896_30_211"], null);
				for (int i = 0; i < lines.Rows.Count; i++)
				{
					amount1 += (int)lines.Rows[i]["P1896_30_217"];
					delivery += (int)lines.Rows[i]["P1896_30_219"];
				}

				// 设置发货状态信息
				if (delivery == 0)
					changes["P1896_13_193"] = (int)DeliveryState.AllReturned;
				else if (delivery == amount1)
					changes["P1896_13_193"] = (int)DeliveryState.AllDelived;
				else
					changes["P1896_13_193"] = (int)DeliveryState.PartReturned;

				// 保存订单汇总信息的变化
				using (IOrder orderDal = (IOrder)Manager.CreateObject("Order", InstanceID, Lang, false))
				{
					// Unlike Deliver, the parent order is located by Guid-to-ID lookup, since no
					// order number is needed here; the Modify still goes through Order, so its
					// user stamp applies.
					int innerId = orderDal.GetInnerIDFromGuid((Guid)order1["P1896_30_211"]);
					orderDal.Modify(innerId, changes);
				}

				// 2.修改该商品库存
				// 对虚拟商品退货，收回会员卡
				if (object.Equals(order1["P1896_30_225"], "Card"))
				{
					using (ICard card = (ICard)Manager.CreateObject("Card", InstanceID, Lang, false))
					{
						// Finds the card tied to this line's Guid; only the first match is
						// released, and if none exists nothing happens.
						DataTable dataTable = card.List(1, 1, "P1896_12_260=" + order1["P1896_30_209"], null);
						if (dataTable.Rows.Count > 0)
						{
							changes.Clear();
							// Clearing both the line Guid and the serial makes the card free again
							// for Deliver's "line key is null" query.
							changes["P1896_12_260"] = DBNull.Value;		// 设置订单详情全球唯一标识符
							changes["P1896_12_262"] = DBNull.Value;						// 设置订单系列号
							card.Modify((int)dataTable.Rows[0]["P1896_12_256"], changes);
						}
					}
				}
				// 对实物商品退货
				else if (object.Equals(order1["P1896_30_225"], "Physical"))
				{
					// Restores stock by the returned amount along the same part, spec, then goods
					// order that Deliver uses to reduce it.
					changes.Clear();
					if (!object.Equals(order1["P1896_30_212"], Guid.Empty))
					{
						// 获取配件信息
						Dictionary<string, object> part = null;
						using (IPart partDal = (IPart)Manager.CreateObject("Part", InstanceID, Lang, false))
						{
							int innerId = partDal.GetInnerIDFromGuid((Guid)order1["P1896_30_212"]);
							part = partDal.Get(innerId);
						}
							
						if (!object.Equals(part["P1896_18_403"], Guid.Empty))
						{
							// 如果配件规格ID存在
							using (QuanoRen.ShopModule.Goods.ISpec specDal = (QuanoRen.ShopModule.Goods.ISpec)Manager.CreateObject("Goods.Spec", InstanceID, Lang, false))
							{
								int innerId = specDal.GetInnerIDFromGuid((Guid)part["P1896_18_403"]);
								Dictionary<string, object> spec = specDal.Get(innerId);
								// The returned amount is added back, so a stock of 7 with 2
								// returned becomes 9.
								changes["P1896_24_102"] = Convert.ToInt32(spec["P1896_24_102"]) + amount;		// 修改规格上的库存数量
								specDal.Modify(innerId, changes);
							}
						}
						else
						{
							using (IGoods goodsDal = (IGoods)Manager.CreateObject("Goods", InstanceID, Lang, false))
							{
								int innerId = goodsDal.GetInnerIDFromGuid((Guid)part["P1896_18_409"]);
								Dictionary<string, object> goodsItem = goodsDal.Get(innerId);
								changes["P1896_2_31"] = Convert.ToInt32(goodsItem["P1896_2_31"]) + amount;		// 修改商品上的库存数量
								goodsDal.Modify(innerId, changes);
							}
						}
					}
					else
					{
						if (!object.Equals(order1["P1896_30_223"], Guid.Empty))
						{

							using (QuanoRen.ShopModule.Goods.ISpec specDal = (QuanoRen.ShopModule.Goods.ISpec)Manager.CreateObject("Goods.Spec", InstanceID, Lang, false))
							{
								int innerId = specDal.GetInnerIDFromGuid((Guid)order1["P1896_30_223"]);
								Dictionary<string, object> spec = specDal.Get(innerId);
								changes["P1896_24_102"] = Convert.ToInt32(spec["P1896_24_102"]) + amount;		// 修改规格上的库存数量
								specDal.Modify(innerId, changes);
							}
						}
						else
						{
							using (IGoods goodsDal = (IGoods)Manager.CreateObject("Goods", InstanceID, Lang, false))
							{
								int innerId = goodsDal.GetInnerIDFromGuid((Guid)order1["P1896_30_213"]);
								Dictionary<string, object> goodsItem = goodsDal.Get(innerId);
								changes["P1896_2_31"] = Convert.ToInt32(goodsItem["P1896_2_31"]) + amount;		// 修改商品上的库存数量
								goodsDal.Modify(innerId, changes);
							}
						}
					}
				}
			}

			/// <summary>
			///		获取待下载的文件列表
			/// </summary>
			/// <param name="page">当前页</param>
			/// <param name="pageSize">每页记录数</param>
			/// <param name="condition">条件</param>
			/// <param name="sort">排序</param>
			/// <returns>符合条件的待下载的文件列表</returns>
			public  DataTable ListFile(int page, int pageSize, string condition, string sort)
			{
				// The right is checked under its own "ListFile" name at module level before the
				// file query runs.
				if (CheckRight)
					ValidateRight("ListFile", Guid.Empty);
				
				return Dal.ListFile(page, pageSize, condition, sort);
			}

			/// <summary>
			///		获取待下载文件的记录个数。
			/// </summary>
			/// <param name="condition">筛选条件</param>
			/// <returns>符合条件的记录个数</returns>
			public  int GetFileRecordCount(string condition)
			{
				// Counting files is rights-checked, unlike GetRecordCount.
				if (CheckRight)
					ValidateRight("GetFileRecordCount", Guid.Empty);

				return Dal.GetFileRecordCount(condition);
			}

			/// <summary>
			///		设置订单详情付款记录中的待下载文件
			/// </summary>
			/// <param name="id">订单详情ID</param>
			/// <param name="auto">自动同步商品默认下载文件</param>
			/// <param name="file">文件</param>
			public  void SetFile(int id, bool auto, string file)
			{
				// The right is checked at module level with Guid.Empty, not against this line.
				if (CheckRight)
					ValidateRight("SetFile", Guid.Empty);

				Dictionary<string, string> basicSettings = null;
				using (IInstanceConfig instanceConfig = (IInstanceConfig)Manager.CreateObject("InstanceConfig", InstanceID, Lang, false))
				{
					basicSettings = instanceConfig.GetBasicSettings();
				}
				// The same trailing-slash normalization as Deliver, so the copied file's path and
				// the containment check agree.
				string folder = basicSettings["P1896_1_7"].TrimEnd('/') + '/';
			
				// 如果已经存在待下载文件，则删除该文件
				Dictionary<string, object> order = Dal.Get((object)id);
				// ToString on a DBNull value gives an empty string, so a line with no file skips
				// the deletion.
				string oldFile = order["P1896_30_227"].ToString();
				// The old file is removed only if it is site-rooted, lies inside the configured
				// download folder, and exists, so a stored path pointing at the goods' own file or
				// anywhere else is left on disk.
				if (oldFile.StartsWith("/") && IsInFolder(oldFile, folder) && File.Exists(Manager.MapPath(oldFile)))
				{
					File.Delete(Manager.MapPath(oldFile));
				}

				// With auto set, the caller's file is replaced by a fresh copy of the goods' own
				// file when the goods has a site-rooted one; otherwise the passed file is kept.
				if (auto)
				{
					// 否则，使用商品本身的文件
					using (IGoods goodsDal = (IGoods)Manager.CreateObject("Goods", InstanceID, Lang, false))
					{
						DataTable dataTable = goodsDal.List(1, 1, "P1896_2_24=" + order["P1896_30_213"], null);
						if (dataTable.Rows.Count > 0)
						{
							string strFile = dataTable.Rows[0]["P1896_2_47"].ToString();
							if (!string.IsNullOrEmpty(strFile) && strFile.StartsWith("/"))
							{
								// 复制一份相应的文件
								Manager.MakeSureFolderExist(Manager.MapPath(folder));
								// Names follow Deliver's timestamp-plus-extension rule, with the
								// same IOException if that name already exists.
								string file1 = folder + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(strFile);
								File.Copy(Manager.MapPath(strFile), Manager.MapPath(file1));

								file = file1;
							}
						}

					}
				}

				// 保存文件
				Dictionary<string, object> changes = new Dictionary<string, object>();
				// The data-access Modify is called directly, so Detail.Modify's empty-to-null rule
				// does not apply and an empty file is stored as given.
				changes["P1896_30_227"] = file;
				Dal.Modify(id, changes);
				
			}

			/// <summary>
			///		判断虚拟路径是否位于指定目录之下
			/// </summary>
			private bool IsInFolder(string virtualPath, string folder)
			{
				// Both paths are mapped and expanded with GetFullPath, which resolves ".."
				// segments. A separator is appended so a folder mapped to "C:\s\dl" gives the base
				// "C:\s\dl\", which "C:\s\dl2\x" does not match.
				string basePath = Path.GetFullPath(Manager.MapPath(folder)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string fullPath = Path.GetFullPath(Manager.MapPath(virtualPath));
				// Comparison ignores case, so "/DL/a.zip" counts as inside "/dl/";
				// "/dl/../web.config" resolves outside the folder and returns false.
				return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
			}

			/// <summary>
			///		订单详情数据访问对象
			/// </summary>
			private QuanoRen.ShopModule.Dal.Order.IDetail Dal
			{
				get
				{
					// Cast on every access, as in Order, to the order-line data-access interface.
					return (QuanoRen.ShopModule.Dal.Order.IDetail)DalBase;
				}
			}
			#endregion
		}
	}
}
