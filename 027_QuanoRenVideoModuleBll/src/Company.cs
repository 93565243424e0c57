/*
 * Business-layer handler for company records that turns HTTP requests into add, modify, delete,
 * list and GUID lookups, and runs staged logo uploads. ExecuteService reads the Operation query
 * value, copies known form fields into a dictionary keyed by storage column names, and calls the
 * matching public method. Each public method checks rights when CheckRight is set, turns empty
 * strings into DBNull, then hands the dictionary to the data-access object held by the base class.
 * After a write, SmartUpdate re-reads the record and passes four of its fields to the base
 * SmartUpdate.
 */
using System;
using System.Web;
using System.Data;
using System.Collections.Generic;

using QuanoRen;
using QuanoRen.VideoModule.Dal;

namespace QuanoRen.VideoModule.Bll
{
	/// <summary>
	/// Company的BLL。
	/// </summary>
	public class Company : DbObjectBase, ICompany
	{
		/// <summary>
		/// Casts the base class's DalBase to the company data-access interface on every access, so
		/// if DalBase holds another type the cast throws InvalidCastException.
		/// </summary>
		private QuanoRen.VideoModule.Dal.ICompany Dal
		{
			get { return (QuanoRen.VideoModule.Dal.ICompany)DalBase; }
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		public Company(int instanceID, string lang, bool checkRight, string database)
			: base(instanceID, lang, checkRight, database)
		{
		}


        #region 实现IBll中的方法

        /// <summary>
        /// Dispatches on the Operation query value, and an unknown or missing operation throws with
        /// the lang_header_param message. Only Add, List and GetInnerIDFromGuid set a result, so
        /// Modify and Delete return null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only fields present in the form are copied, so an absent field is left out of
                // the insert. A field sent empty reaches Add as an empty string and is turned into
                // DBNull there. For the first three fields the stored key is the base key followed
                // by Lang, so their text is kept per language.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string testValue = null;
                testValue = context.Request.Form["Name"];
                if (testValue != null) item["P1989_16_244" + Lang] = testValue; 
                testValue = context.Request.Form["Description"];
                if (testValue != null) item["P1989_16_245" + Lang] = testValue; 
                testValue = context.Request.Form["Address"];
                if (testValue != null) item["P1989_16_246" + Lang] = testValue; 
                testValue = context.Request.Form["FoundedDate"];
                if (testValue != null) item["P1989_16_247"] = testValue; 
                testValue = context.Request.Form["Phone"];
                if (testValue != null) item["P1989_16_248"] = testValue; 
                testValue = context.Request.Form["Logo"];
                if (testValue != null) item["P1989_16_249"] = testValue; 
                testValue = context.Request.Form["PageGenerate"];
                if (testValue != null) item["P1989_16_379"] = testValue; 
                testValue = context.Request.Form["PageTemplate"];
                if (testValue != null) item["P1989_16_380"] = testValue; 
                testValue = context.Request.Form["PageID"];
                if (testValue != null) item["P1989_16_381"] = testValue; 
                testValue = context.Request.Form["PageExtension"];
                if (testValue != null) item["P1989_16_382"] = testValue;
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 yields 0 when ID is absent and throws FormatException for
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Uses the same field mapping as Add, and only fields actually sent are put into
                // changes.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string testValue = null;
                testValue = context.Request.Form["Name"];
                if (testValue != null) changes["P1989_16_244" + Lang] = testValue; 
                testValue = context.Request.Form["Description"];
                if (testValue != null) changes["P1989_16_245" + Lang] = testValue; 
                testValue = context.Request.Form["Address"];
                if (testValue != null) changes["P1989_16_246" + Lang] = testValue; 
                testValue = context.Request.Form["FoundedDate"];
                if (testValue != null) changes["P1989_16_247"] = testValue; 
                testValue = context.Request.Form["Phone"];
                if (testValue != null) changes["P1989_16_248"] = testValue; 
                testValue = context.Request.Form["Logo"];
                if (testValue != null) changes["P1989_16_249"] = testValue; 
                testValue = context.Request.Form["PageGenerate"];
                if (testValue != null) changes["P1989_16_379"] = testValue; 
                testValue = context.Request.Form["PageTemplate"];
                if (testValue != null) changes["P1989_16_380"] = testValue; 
                testValue = context.Request.Form["PageID"];
                if (testValue != null) changes["P1989_16_381"] = testValue; 
                testValue = context.Request.Form["PageExtension"];
                if (testValue != null) changes["P1989_16_382"] = testValue;
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
				// ID holds one or more ids joined by '|'. For example, '3|5|' splits into '3', '5'
				// and '', which deletes 3 and then 5 and skips the empty trailing piece. Each
				// delete runs its own rights check, so a failure stops the loop after the earlier
				// ids are already deleted.
				string ids = context.Request.QueryString["ID"];
				string[] idArray = ids.Split('|');
				for (int i = 0; i < idArray.Length; i++)
				{
					if (!string.IsNullOrEmpty(idArray[i])) this.Delete(Convert.ToInt32(idArray[i]));
				}
            }
            else if (operation == "List")
            {
                string testValue = null;
                // -1 marks a value that was not sent, and it is passed to the data layer as is.
                int page = -1;
                testValue = context.Request.QueryString["Page"];
                if (testValue != null) page = Convert.ToInt32(testValue);
                int pageSize = -1;
                testValue = context.Request.QueryString["PageSize"];
                if (testValue != null) pageSize = Convert.ToInt32(testValue);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws on null or malformed text.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(id);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// Entry point for staged file uploads. Only UploadLogo is accepted, and any other
        /// operation throws.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadLogo")
            {
                this.UploadLogo(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

	    #region 处理SmartPage

	    /// <summary>
	    /// Re-reads the record with the data layer's right checks switched off, then passes the
	    /// values under the four page keys to the base SmartUpdate, followed by a second call with
	    /// all nulls. The data layer's CheckRight flag stays false after this returns.
	    /// </summary>
	    private void SmartUpdate(object id)
		{
            this.Dal.CheckRight = false;
            Dictionary<string, object> item = Dal.Get(id);

            base.SmartUpdate("Company", item["P1989_16_381"], item["P1989_16_382"], item["P1989_16_379"], item["P1989_16_380"], false);
			base.SmartUpdate(null, null, null, null, null, null);
		}

		#endregion
        #endregion
#region 实现ICompany中的方法
		/// <summary>
		/// 根据一个GUID标识返回一个内部ID
		/// </summary>
		/// <param name="guid">记录的GUID标识符</param>
		/// <returns></returns>
		public int GetInnerIDFromGuid(Guid guid)
		{
			return Convert.ToInt32(this.Dal.GetInnerIDFromGuid(guid));
		}

		/// <summary>
		/// 根据一个内部ID返回一个GUID标识
		/// </summary>
		/// <param name="id">记录的ID标识符</param>
		/// <returns></returns>
		public Guid GetGuidFromInnerID(object id)
		{
			return this.Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		/// 根据id获取公司记录。
		/// </summary>
		/// <param name="id">公司记录的ID标识符。</param>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> result;
			// With rights checking on, the record's GUID is fetched first because ValidateRight is
			// given the GUID, not the inner id. The read happens only after validation passes.
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Get", guid);
				result = this.Dal.Get(id);
				return result;
			}
			result = this.Dal.Get(id);
			return result;
		}

		/// <summary>
		/// 添加公司记录。
		/// </summary>
		/// <param name="item">添加的公司记录。</param>
		/// <returns>返回新添加的公司记录的Guid标识符。</returns>
		public Guid Add(Dictionary<string, object> item)
		{
			// Adding checks rights against Guid.Empty because the record has no GUID yet.
			if (this.CheckRight)
			{
				this.ValidateRight("Add", Guid.Empty);
			}
			// Makes sure the record has a Guid before the insert. A missing or empty value gets a
			// new one, and any non-Guid value is parsed from its text, where a parse failure
			// throws FormatException. The same Guid is returned at the end.
			if (!item.ContainsKey("P1989_16_242") || item["P1989_16_242"].ToString() == string.Empty)
			{
				item["P1989_16_242"] = Guid.NewGuid();
			}
			else if (!(item["P1989_16_242"] is Guid))
			{
				item["P1989_16_242"] = new Guid(item["P1989_16_242"].ToString());
			}
			// Each optional field sent as an empty string is replaced with DBNull.Value, so the
			// column is stored as NULL. Values under these keys must be strings or null, because
			// the cast throws for other types. The Name and Logo keys are not converted here.
			if (item.ContainsKey("P1989_16_245"+Lang))
			{
				string value = (string)item["P1989_16_245"+Lang];
				if (string.IsNullOrEmpty(value))
				{
					item["P1989_16_245"+Lang] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1989_16_246"+Lang))
			{
				string value = (string)item["P1989_16_246"+Lang];
				if (string.IsNullOrEmpty(value))
				{
					item["P1989_16_246"+Lang] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1989_16_247"))
			{
				string value = (string)item["P1989_16_247"];
				if (string.IsNullOrEmpty(value))
				{
					item["P1989_16_247"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1989_16_248"))
			{
				string value = (string)item["P1989_16_248"];
				if (string.IsNullOrEmpty(value))
				{
					item["P1989_16_248"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1989_16_379"))
			{
				string value = (string)item["P1989_16_379"];
				if (string.IsNullOrEmpty(value))
				{
					item["P1989_16_379"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1989_16_380"))
			{
				string value = (string)item["P1989_16_380"];
				if (string.IsNullOrEmpty(value))
				{
					item["P1989_16_380"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1989_16_381"))
			{
				string value = (string)item["P1989_16_381"];
				if (string.IsNullOrEmpty(value))
				{
					item["P1989_16_381"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1989_16_382"))
			{
				string value = (string)item["P1989_16_382"];
				if (string.IsNullOrEmpty(value))
				{
					item["P1989_16_382"] = DBNull.Value;
				}
			}

			this.Dal.Add(item);
			// SmartUpdate runs only when the page-id key was supplied, and it is given the new
			// record's Guid rather than an inner id.
			if (item.ContainsKey("P1989_16_381")) SmartUpdate(item["P1989_16_242"]);
			return (Guid)item["P1989_16_242"];
		}

		/// <summary>
		/// 修改公司记录。
		/// </summary>
		/// <param name="id">公司记录的ID标识符。</param>
		/// <param name="changes">修改的公司记录。</param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			// The GUID lookup happens only when rights are checked, because ValidateRight needs
			// it.
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Modify", guid);
			}
			// Applies the same empty-to-DBNull conversion as Add. The changes dictionary is
			// changed in place, so the caller sees the DBNull values.
			if (changes.ContainsKey("P1989_16_245"+Lang))
			{
				string value = (string)changes["P1989_16_245"+Lang];
				if (string.IsNullOrEmpty(value))
				{
					changes["P1989_16_245"+Lang] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1989_16_246"+Lang))
			{
				string value = (string)changes["P1989_16_246"+Lang];
				if (string.IsNullOrEmpty(value))
				{
					changes["P1989_16_246"+Lang] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1989_16_247"))
			{
				string value = (string)changes["P1989_16_247"];
				if (string.IsNullOrEmpty(value))
				{
					changes["P1989_16_247"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1989_16_248"))
			{
				string value = (string)changes["P1989_16_248"];
				if (string.IsNullOrEmpty(value))
				{
					changes["P1989_16_248"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1989_16_379"))
			{
				string value = (string)changes["P1989_16_379"];
				if (string.IsNullOrEmpty(value))
				{
					changes["P1989_16_379"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1989_16_380"))
			{
				string value = (string)changes["P1989_16_380"];
				if (string.IsNullOrEmpty(value))
				{
					changes["P1989_16_380"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1989_16_381"))
			{
				string value = (string)changes["P1989_16_381"];
				if (string.IsNullOrEmpty(value))
				{
					changes["P1989_16_381"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1989_16_382"))
			{
				string value = (string)changes["P1989_16_382"];
				if (string.IsNullOrEmpty(value))
				{
					changes["P1989_16_382"] = DBNull.Value;
				}
			}

			this.Dal.Modify(id, changes);
			// Unlike Add, SmartUpdate runs after every modify, whether or not the page fields
			// changed.
			SmartUpdate(id);
		}

		/// <summary>
		/// 删除公司记录。
		/// </summary>
		/// <param name="id">公司记录的ID标识符。</param>
		public void Delete(int id)
		{
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Delete", guid);
			}
			// SmartUpdate runs before the delete, while the record can still be read.
			SmartUpdate(id);
			this.Dal.Delete(id);
		}

		/// <summary>
		/// 根据指定参数查询公司记录。
		/// </summary>
		/// <param name="page">返回第几页的记录，从0开始计数。</param>
		/// <param name="pageSize">返回记录的页大小。</param>
		/// <param name="condition">查询的过滤条件。</param>
		/// <param name="sort">查询记录的排序字段。</param>
		/// <returns>返回公司列表。</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                // Listing checks rights against Guid.Empty because it concerns no single record.
                ValidateRight("List", Guid.Empty);
            }
            DataTable dt = Dal.List(page, pageSize, condition, sort);
            return dt;
        }

		/// <summary>
		/// 根据指定参数查询公司记录数量。
		/// </summary>
		/// <param name="condition">查询的过滤条件。</param>
		/// <returns>返回根据指定参数查询的公司记录数量。</returns>
		public int GetRecordCount(string condition)
		{
			// Passes straight to the data layer without a rights check.
			return this.Dal.GetRecordCount(condition);
		}

#endregion

		/// <summary>
		/// 上传文件。
		/// </summary>
		/// <param name="fieldName">表单域名称。</param>
		/// <param name="uploadFile">上传文件的路径。如果文件没有完全上传，路径传入上一次上传文件的路径，并返回这次的路径；如果文件上传完全，路径中传入之前上传文件的路径</param>
		/// <param name="isLast">是否最后一次上传。</param>
		public void UploadLogo(string fieldName, ref string uploadFile, bool isLast)
		{
			// The ID query value is read here for the rights check and again below, and a missing
			// ID converts to 0.
			if (this.CheckRight)
			{
				this.ValidateRight("UploadLogo", GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
			}
			HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            // Called once per stage, where earlier calls pick the target path and the last call
            // finalizes. Before the last call, only .jpg, .jpeg, .gif, .png and .bmp are accepted,
            // compared in lower case.
            if (!isLast)
            {
                string ext = System.IO.Path.GetExtension(uploadFile).ToLowerInvariant();
                if (ext != ".jpg" && ext != ".jpeg" && ext != ".gif" && ext != ".png" && ext != ".bmp")
                    throw new Exception("lang_header_param");
                string path = Manager.GetDataPath(InstanceID, null) + "company/";
                Manager.MakeSureFolderExist(Manager.MapPath(path));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // For example, id 7 and 'logo.PNG' give the company folder plus '7_' plus a
                    // fourteen-digit timestamp plus '.PNG', so the extension keeps its original
                    // case.
                    uploadFile = path + id.ToString() + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                }
                else
                {
                    // Keeps the client's file name but drops any directory part, so the file lands
                    // in the company folder, and a file with the same name there gets the same
                    // path.
                    uploadFile = path + System.IO.Path.GetFileName(uploadFile);
                }
            }
            else
            {
                // On the last call the previous logo is deleted only if it differs from the new
                // path, starts with '/', contains no '..', lies under this instance's company
                // folder and exists on disk.
                Dictionary<string, object> item = Dal.Get(id);
                string oldfile = item["P1989_16_249"].ToString();
                if (!oldfile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) &&
                    oldfile.StartsWith("/") && !oldfile.Contains("..") &&
                    oldfile.StartsWith(Manager.GetDataPath(InstanceID, null) + "company/", StringComparison.InvariantCultureIgnoreCase) &&
                    System.IO.File.Exists(Manager.MapPath(oldfile)))
                {
                    System.IO.File.Delete(Manager.MapPath(oldfile));
                }
                // Convert.ToBoolean treats a missing flag as false and throws on text other than
                // true or false.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }
                // Only the logo key is written, going straight to the data layer and skipping
                // Modify's rights check and DBNull conversion, and then SmartUpdate runs.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1989_16_249"] = uploadFile;
                Dal.Modify(id, changes);
                SmartUpdate(id);
            }
		}
	}
}
