/*
 * Handles ad positions. ExecuteService dispatches a request by its Operation query value to add,
 * modify, delete, recycle, recover, list or regenerate positions, and NortefenUpload sends
 * two-phase image uploads to their handlers. Each write method checks rights first when CheckRight
 * is set and converts Guid fields before calling the data layer through the Dal property. Add,
 * Modify and Recover end by calling GenerateCacheFile, which expands placeholder tags in the
 * type's template and script against the position and its live ads, and writes the result under
 * the cache path's ad folder. Recycle and Delete remove those cache files for every language row,
 * and Delete also removes media files that resolve inside the instance's data folders.
 */
using System;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using QuanoRen.AdModule.Dal;
using System.Data;
using System.Collections.Generic;
using System.Web;

namespace QuanoRen.AdModule.Bll
{
	/// <summary>
	/// Pairs each public operation with the same-named call on the position data layer; the Dal
	/// property at the end casts the inherited DalBase to that layer's interface.
	/// </summary>
	public class Position : DbObjectBase, IPosition
	{
		public Position(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

		/// <summary>
		/// Returns the new Guid for Add, a DataTable for List, an int for GetInnerIDFromGuid and
		/// null for every other operation. A missing or unknown Operation throws with the key
		/// lang_header_param.
		/// </summary>
		public override object ExecuteService(HttpContext context)
		{
			object val = null;
			string operation = context.Request.QueryString["Operation"];

			if (operation == "Add")
			{
				// TypeID is stored even when the form lacks it, because Add reads P1651_4_12
				// unconditionally. Keys built with the Lang suffix hold per-language text, so with
				// a Lang of "cn" the Name value goes to P1651_4_13cn.
				Dictionary<string, object> item = new Dictionary<string, object>();
				string value = null;
				item["P1651_4_12"] = context.Request.Form["TypeID"];
				// A form field that is absent is left out of the map, while an empty ID string
				// still enters it, and Add then replaces it with a fresh Guid.
				value = context.Request.Form["ID"];
				if (value != null)
					item["P1651_4_10"] = value;
				value = context.Request.Form["Name"];
				if (value != null)
					item["P1651_4_13" + Lang] = value;
				value = context.Request.Form["Width"];
				if (value != null)
					item["P1651_4_14"] = value;
				value = context.Request.Form["Height"];
				if (value != null)
					item["P1651_4_15"] = value;
				value = context.Request.Form["SketchMap"];
				if (value != null)
					item["P1651_4_16" + Lang] = value;
				value = context.Request.Form["Title"];
				if (value != null)
					item["P1651_4_17" + Lang] = value;
				value = context.Request.Form["Image"];
				if (value != null)
					item["P1651_4_18" + Lang] = value;
				value = context.Request.Form["URL"];
				if (value != null)
					item["P1651_4_19" + Lang] = value;
				value = context.Request.Form["Code"];
				if (value != null)
					item["P1651_4_20" + Lang] = value;
				value = context.Request.Form["Price"];
				if (value != null)
					item["P1651_4_25" + Lang] = value;
				value = context.Request.Form["Duration"];
				if (value != null)
					item["P1651_4_26"] = value;
				value = context.Request.Form["ClickPrice"];
				if (value != null)
					item["P1651_4_27" + Lang] = value;
				value = context.Request.Form["Description"];
				if (value != null)
					item["P1651_4_21" + Lang] = value;
				value = context.Request.Form["IsAvailable"];
				if (value != null)
					item["P1651_4_22"] = value;
				value = context.Request.Form["IsDeleted"];
				if (value != null)
					item["P1651_4_23"] = value;
				val = Add(item);
			}
			else if (operation == "Modify")
			{
				// The row is picked by the query-string ID, an inner integer id, and a form ID
				// instead changes the Guid column P1651_4_10. Convert.ToInt32 gives 0 for a
				// missing value and throws on non-numeric text.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				// Only fields present in the form are placed in changes.
				Dictionary<string, object> changes = new Dictionary<string, object>();
				string value = null;
				value = context.Request.Form["ID"];
				if (value != null)
					changes["P1651_4_10"] = value;
				value = context.Request.Form["TypeID"];
				if (value != null)
					changes["P1651_4_12"] = value;
				value = context.Request.Form["Name"];
				if (value != null)
					changes["P1651_4_13" + Lang] = value;
				value = context.Request.Form["Width"];
				if (value != null)
					changes["P1651_4_14"] = value;
				value = context.Request.Form["Height"];
				if (value != null)
					changes["P1651_4_15"] = value;
				value = context.Request.Form["SketchMap"];
				if (value != null)
					changes["P1651_4_16" + Lang] = value;
				value = context.Request.Form["Title"];
				if (value != null)
					changes["P1651_4_17" + Lang] = value;
				value = context.Request.Form["Image"];
				if (value != null)
					changes["P1651_4_18" + Lang] = value;
				value = context.Request.Form["URL"];
				if (value != null)
					changes["P1651_4_19" + Lang] = value;
				value = context.Request.Form["Code"];
				if (value != null)
					changes["P1651_4_20" + Lang] = value;
				value = context.Request.Form["Price"];
				if (value != null)
					changes["P1651_4_25" + Lang] = value;
				value = context.Request.Form["Duration"];
				if (value != null)
					changes["P1651_4_26"] = value;
				value = context.Request.Form["ClickPrice"];
				if (value != null)
					changes["P1651_4_27" + Lang] = value;
				value = context.Request.Form["Description"];
				if (value != null)
					changes["P1651_4_21" + Lang] = value;
				value = context.Request.Form["IsAvailable"];
				if (value != null)
					changes["P1651_4_22"] = value;
				value = context.Request.Form["IsDeleted"];
				if (value != null)
					changes["P1651_4_23"] = value;
				Modify(id, changes);
			}
			else if (operation == "Delete")
			{
				// ID holds inner ids joined by '|'. For example, "3|7|" splits into "3", "7" and
				// an empty piece, and the empty piece is skipped.
				string idString = context.Request.QueryString["ID"];
				string[] ids = idString.Split('|');
				for (int i = 0; i < ids.Length; i++)
					if (!String.IsNullOrEmpty(ids[i]))
					{
						// Before each id after the first, the current data-layer work is ended and
						// new work is begun with the same instance, language and rights flag and
						// an empty string.
						if (i > 0)
						{
							Dal.EndWork();
							Dal.BeginWork(InstanceID, Lang, CheckRight, string.Empty);
						}
						Delete(Convert.ToInt32(ids[i]));
					}
			}
			else if (operation == "Recycle")
			{
				// Unlike Delete, this loop recycles every id within the same data-layer work.
				string idString = context.Request.QueryString["ID"];
				string[] ids = idString.Split('|');
				for (int i = 0; i < ids.Length; i++)
					if (!String.IsNullOrEmpty(ids[i]))
					{
						Recycle(Convert.ToInt32(ids[i]));
					}
			}
			else if (operation == "Recover")
			{
				string idString = context.Request.QueryString["ID"];
				string[] ids = idString.Split('|');
				for (int i = 0; i < ids.Length; i++)
					if (!String.IsNullOrEmpty(ids[i]))
					{
						Recover(Convert.ToInt32(ids[i]));
					}
			}
			else if (operation == "List")
			{
				string value = null;

				// Page and PageSize default to -1 when absent, the same pair Recycle and
				// GenerateCacheFile pass when listing ads.
				int page = -1;
				value = context.Request.QueryString["Page"];
				if (value != null)
					page = Convert.ToInt32(value);

				int pageSize = -1;
				value = context.Request.QueryString["PageSize"];
				if (value != null)
					pageSize = Convert.ToInt32(value);

				// Condition and Sort go to List unchanged and may be null.
				string condition = context.Request.QueryString["Condition"];

				string sort = context.Request.QueryString["Sort"];

				val = List(page, pageSize, condition, sort);
			}

			else if (operation == "GetInnerIDFromGuid")
			{
				// The Guid constructor throws on a null or malformed ID.
				Guid id = new Guid(context.Request.QueryString["ID"]);
				val = GetInnerIDFromGuid(id);
			}
			else if (operation == "GenerateCacheFile")
			{
				string idString = context.Request.QueryString["ID"];
				// A value matching the Guid pattern (32 hex digits, with optional hyphens and
				// braces) is first mapped to its inner id. Anything else is parsed as an int, so
				// "15" regenerates position 15.
				if (new Regex(@"^{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$", RegexOptions.IgnoreCase | RegexOptions.Compiled).IsMatch(idString))
					GenerateCacheFile(GetInnerIDFromGuid(new Guid(idString)));
				else
					GenerateCacheFile(Convert.ToInt32(idString));
			}
			else
				throw new Exception("lang_header_param");
			return val;
		}

		/// <summary>
		/// The Operation query value picks the sketch-map or image handler and passes the upload
		/// path along by reference; any other value throws lang_header_param.
		/// </summary>
		public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
		{
			string operation = HttpContext.Current.Request.QueryString["Operation"];

			if (operation == "UploadSketchMap")
			{
				UploadSketchMap(fieldName, ref uploadFile, isLast);
			}
			else if (operation == "UploadImage")
			{
				UploadImage(fieldName, ref uploadFile, isLast);
			}
			else
				throw new Exception("lang_header_param");
		}

		/// <summary>
		/// Neither id-mapping method checks rights; both call the data layer directly.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			return Dal.GetInnerIDFromGuid(guid);
		}

		public Guid GetGuidFromInnerID(object id)
		{
			return Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		/// With CheckRight set, the inner id is first mapped to its Guid so the rights check can
		/// name the object.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			if (CheckRight)
			{
				Guid objectID = Dal.GetGuidFromInnerID(id);
				ValidateRight("Get", objectID);
			}
			return Dal.Get(id);
		}

		/// <summary>
		/// The rights check uses Guid.Empty because no object exists yet.
		/// </summary>
		public Guid Add(Dictionary<string, object> item)
		{
			if (CheckRight)
			{
				ValidateRight("Add", Guid.Empty);
			}
			// A missing or empty P1651_4_10 gets a fresh Guid. A non-Guid value is parsed from its
			// string form, so a malformed string throws FormatException.
			if (item.ContainsKey("P1651_4_10") == false || item["P1651_4_10"].ToString() == string.Empty)
				item["P1651_4_10"] = Guid.NewGuid();
			else if (!(item["P1651_4_10"] is Guid))
				item["P1651_4_10"] = new Guid(item["P1651_4_10"].ToString());
			// P1651_4_12 must be present. It is the reference GenerateCacheFile later passes to
			// IType.Get, so a string is parsed into a Guid here.
			if (!(item["P1651_4_12"] is Guid))
				item["P1651_4_12"] = new Guid(item["P1651_4_12"].ToString());
			Dal.Add(item);

			// The inner id is looked up by Guid after the insert, because GenerateCacheFile and
			// the cache file names work by inner id.
			int id = Dal.GetInnerIDFromGuid((Guid)item["P1651_4_10"]);
			GenerateCacheFile(id);

			// The Guid is returned even when GenerateCacheFile wrote nothing.
			return (Guid)item["P1651_4_10"];
		}

		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (CheckRight)
			{
				Guid objectID = Dal.GetGuidFromInnerID(id);
				ValidateRight("Modify", objectID);
			}
			// Only keys that are present are converted, so a partial change set passes through.
			if (changes.ContainsKey("P1651_4_10") && !(changes["P1651_4_10"] is Guid))
				changes["P1651_4_10"] = new Guid(changes["P1651_4_10"].ToString());
			if (changes.ContainsKey("P1651_4_12") && !(changes["P1651_4_12"] is Guid))
				changes["P1651_4_12"] = new Guid(changes["P1651_4_12"].ToString());

			Dal.Modify(id, changes);

			// Regenerating after the write lets the cache reflect the new values. If P1651_4_23 is
			// now true, GenerateCacheFile returns null and writes nothing.
			GenerateCacheFile(id);
		}

		public void Recycle(int id)
		{
			// The Guid is read even without a rights check, because the ad query below filters on
			// it.
			Guid objectID = Dal.GetGuidFromInnerID(id);
			if (CheckRight)
			{
				ValidateRight("Recycle", objectID);
			}
			Dictionary<string, object> changes = new Dictionary<string, object>();
			// GenerateCacheFile skips rows with this flag set, so the existing cache files are
			// deleted below instead of regenerated.
			changes.Add("P1651_4_23", true);
			Dal.Modify(id, changes);

			//清除缓存
			string cachePath = Manager.GetCachePath() + "ad/";
			// Column P2131_4_65 of each language row is the language part of the file names. Both
			// the script and the template files GenerateCacheFile writes are removed. For example,
			// instance 2, language value "x" and id 5 delete 2_x_5.js and every 2_x_5_* file.
			foreach (DataRow l in Manager.Languages.Rows)
			{
				string cacheFilePath = Manager.MapPath(cachePath + InstanceID + "_" + l["P2131_4_65"] + "_" + id + ".js");
				if (File.Exists(cacheFilePath))
					File.Delete(cacheFilePath);
				if (Directory.Exists(Manager.MapPath(cachePath)))
				{
					string[] files = Directory.GetFiles(Manager.MapPath(cachePath), InstanceID + "_" + l["P2131_4_65"] + "_" + id + "_*", SearchOption.TopDirectoryOnly);
					foreach (string file in files)
						File.Delete(file);
				}
			}

			//回收属于该广告位的轮播图
			using (IAd ad = (IAd)Manager.CreateObject("Ad", InstanceID, string.Empty, false))
			{
				// Ads with P1651_5_39 true, P1651_5_40 false and P1651_5_30 equal to this
				// position's Guid are recycled one by one by their inner id P1651_5_29.
				DataTable ads = ad.List(-1, -1, "P1651_5_39=true AND P1651_5_40=false AND P1651_5_30=" + objectID, null);
				foreach (DataRow a in ads.Rows)
					ad.Recycle((int)a["P1651_5_29"]);
			}
		}

		public void Recover(int id)
		{
			if (CheckRight)
			{
				Guid objectID = Dal.GetGuidFromInnerID(id);
				ValidateRight("Recover", objectID);
			}
			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes.Add("P1651_4_23", false);
			Dal.Modify(id, changes);

			GenerateCacheFile(id);
		}

		public void Delete(int id)
		{
			// The Guid is read before the row is deleted, because the ad query below needs it.
			Guid objectID = Dal.GetGuidFromInnerID(id);
			if (CheckRight)
			{
				ValidateRight("Delete", objectID);
			}

			//删除媒体文件
			DataRow r;
			string mediaFilePath = null;
			// A second Position object, created with rights checking off, reads the row through
			// List on P1651_4_11, and the code expects at least one row back.
			using (IPosition pos = (IPosition)Manager.CreateObject("Position", InstanceID, string.Empty, false))
			{
				r = pos.List(1, 1, "P1651_4_11=" + id, null).Rows[0];
				string cachePath = Manager.GetCachePath() + "ad/";
				foreach (DataRow l in Manager.Languages.Rows)
				{
					// For each language, the image and sketch-map columns carrying that language
					// suffix are read. A file is deleted only when its path starts with "/",
					// resolves inside that language's folder and exists, so external URLs and
					// empty values are left alone.
					mediaFilePath = r["P1651_4_18" + l["P2131_4_65"]].ToString();	//形象图片
					if (mediaFilePath.StartsWith("/") && IsInDataFolder(Manager.GetDataPath(InstanceID, l["P2131_4_65"].ToString()) + "position/image/", mediaFilePath) && File.Exists(Manager.MapPath(mediaFilePath)))
						File.Delete(Manager.MapPath(mediaFilePath));
					mediaFilePath = r["P1651_4_16" + l["P2131_4_65"]].ToString();	//样式图片
					if (mediaFilePath.StartsWith("/") && IsInDataFolder(Manager.GetDataPath(InstanceID, l["P2131_4_65"].ToString()) + "position/sketch_map/", mediaFilePath) && File.Exists(Manager.MapPath(mediaFilePath)))
						File.Delete(Manager.MapPath(mediaFilePath));
					// This is the same per-language cache cleanup as in Recycle.
					string cacheFilePath = Manager.MapPath(cachePath + InstanceID + "_" + l["P2131_4_65"] + "_" + id + ".js");
					if (File.Exists(cacheFilePath))
						File.Delete(cacheFilePath);
					if (Directory.Exists(Manager.MapPath(cachePath)))
					{
						string[] files = Directory.GetFiles(Manager.MapPath(cachePath), InstanceID + "_" + l["P2131_4_65"] + "_" + id + "_*", SearchOption.TopDirectoryOnly);
						foreach (string file in files)
							File.Delete(file);
					}
				}
			}
			//删除轮播图媒体文件
			using (IAd ad = (IAd)Manager.CreateObject("Ad", InstanceID, string.Empty, false))
			{
				// All ads of the position are listed regardless of their flags, and only their
				// P1651_5_32 media files under the data path's ad folder are deleted here.
				DataTable ads = ad.List(-1, -1, "P1651_5_30=" + objectID, null);
				foreach (DataRow a in ads.Rows)
				{
					mediaFilePath = a["P1651_5_32"].ToString();
					if (mediaFilePath.StartsWith("/") && IsInDataFolder(Manager.GetDataPath(InstanceID, null) + "ad/", mediaFilePath) && File.Exists(Manager.MapPath(mediaFilePath)))
						File.Delete(Manager.MapPath(mediaFilePath));
				}
			}

			// The row is removed last, after its media columns have been read.
			Dal.Delete(id);
		}

		/// <summary>
		/// The rights check for listing names no object.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			if (CheckRight)
			{
				ValidateRight("List", Guid.Empty);
			}
			return Dal.List(page, pageSize, condition, sort);
		}

		/// <summary>
		/// Unlike List, counting checks no rights.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			return Dal.GetRecordCount(condition);
		}

		/// <summary>
		/// On the first call (isLast false), the ref uploadFile is rewritten to the target path and
		/// the method returns. On the isLast call, uploadFile is compared with the stored path and
		/// then saved into the row.
		/// </summary>
		public void UploadSketchMap(string fieldName, ref string uploadFile, bool isLast)
		{
			if (CheckRight)
				ValidateRight("UploadSketchMap", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));

			HttpRequest request = HttpContext.Current.Request;
			int id = Convert.ToInt32(request.QueryString["ID"]);

			//为了支持HTML5断点续传，PositionSketchMap上传过程：先确定上传文件(后缀并在客户端组合成名称)
			//再保存本地
			if (!isLast)
			{
				string dataPath = Manager.GetDataPath(InstanceID, Lang) + "position/sketch_map/";
				Manager.MakeSureFolderExist(Manager.MapPath(dataPath));
				// A missing UploadFileNameBySystem converts to false. When true, the file is named
				// from the id, a 14-digit timestamp and the uploaded extension; for example, id 8
				// with a .png gives 8_, the timestamp and .png. Otherwise the client's bare file
				// name is kept, and CombineUploadPath checks it.
				if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
					uploadFile = dataPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
				else
					uploadFile = CombineUploadPath(dataPath, Path.GetFileName(uploadFile));
				return;
			}

			Dictionary<string, object> position = Dal.Get(id);
			string tempFile = position["P1651_4_16"].ToString();
			// The previous file is deleted only when it differs from the new path (ignoring case),
			// starts with "/", resolves inside the sketch-map folder and exists. Re-uploading
			// under the same name therefore keeps the file just saved.
			if (!tempFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && tempFile.StartsWith("/") && IsInDataFolder(Manager.GetDataPath(InstanceID, Lang) + "position/sketch_map/", tempFile) && File.Exists(Manager.MapPath(tempFile)))
				File.Delete(Manager.MapPath(tempFile));
			if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
			{
				Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
			}

			//将地址存入数据库
			Dictionary<string, object> changes = new Dictionary<string, object>();
			// The path is stored under the Lang-suffixed column.
			changes.Add("P1651_4_16" + Lang, uploadFile);
			Dal.Modify(id, changes);
		}

		/// <summary>
		/// Follows the same two-phase flow as UploadSketchMap, using the position/image folder and
		/// the P1651_4_18 columns.
		/// </summary>
		public void UploadImage(string fieldName, ref string uploadFile, bool isLast)
		{
			if (CheckRight)
				ValidateRight("UploadSketchMap", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));

			HttpRequest request = HttpContext.Current.Request;
			int id = Convert.ToInt32(request.QueryString["ID"]);

			//为了支持HTML5断点续传，PositionImage上传过程：先确定上传文件(后缀并在客户端组合成名称)
			//再保存本地
			if (!isLast)
			{
				string dataPath = Manager.GetDataPath(InstanceID, Lang) + "position/image/";
				Manager.MakeSureFolderExist(Manager.MapPath(dataPath));
				if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
					uploadFile = dataPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
				else
					uploadFile = CombineUploadPath(dataPath, Path.GetFileName(uploadFile));
				return;
			}

			Dictionary<string, object> position = Dal.Get(id);
			string tempFile = position["P1651_4_18"].ToString();
			if (!tempFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && tempFile.StartsWith("/") && IsInDataFolder(Manager.GetDataPath(InstanceID, Lang) + "position/image/", tempFile) && File.Exists(Manager.MapPath(tempFile)))
				File.Delete(Manager.MapPath(tempFile));
			if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
			{
				Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
			}

			//将地址存入数据库
			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes.Add("P1651_4_18" + Lang, uploadFile);
			Dal.Modify(id, changes);
		}

		/// <summary>
		/// 生成缓存文件
		/// </summary>
		public string GenerateCacheFile(int id)
		{
			// Returns null when the row is missing or its P1651_4_23 flag is true, so recycled
			// positions get no cache file.
			Dictionary<string, object> position = Dal.Get(id);
			if (position == null || Convert.ToBoolean(position["P1651_4_23"]))
				return null;
			Dictionary<string, object> type = null;
			int typeID = 0;
			// The type is fetched by the position's P1651_4_12 Guid, and its P1651_1_3 becomes the
			// typeID used in resource paths.
			using (IType t = (IType)Manager.CreateObject("Type", InstanceID, Lang, false))
			{
				type = t.Get((Guid)position["P1651_4_12"]);
				typeID = (int)type["P1651_1_3"];
			}
			if (type == null)
				return null;

			string cacheParh = Manager.GetCachePath() + "ad/";
			Manager.MakeSureFolderExist(Manager.MapPath(cacheParh));

			DataTable ads = null;
			using (IAd ad = (IAd)Manager.CreateObject("Ad", InstanceID, Lang, false))
			{
				// The ads are listed with a null sort and returned in that row order: the first
				// row fills Ad[1], the second Ad[2], and so on. An ad is kept only while
				// P1651_5_38 is null or later than the current time, written as a #...# literal.
				StringBuilder strBuilder = new StringBuilder();
				strBuilder.Append("P1651_5_39=true AND ");	//轮播图可以用
				strBuilder.Append("P1651_5_40=false AND ");	//轮播图可以用
				strBuilder.Append("P1651_5_30=" + position["P1651_4_10"] + " AND ");	//广告位应是自己
				//去除过期广告
				strBuilder.Append("(P1651_5_38 IS NULL OR P1651_5_38 > #" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "#)");
				//获取条件为真的轮播图
				ads = ad.List(-1, -1, strBuilder.ToString(), null);
			}
			string dataFilePath = null;
			string cacheFile = null;
			// Collects the rows that Ad tags actually reference, so that only their expiry times
			// count further down.
			List<DataRow> showedAds = new List<DataRow>();	//将使用到的广告作为一个容器

			StringBuilder strBuilder2 = new StringBuilder();
			MatchCollection matcher = null;

			string tempString = null;
			//遍历2次：第一次生成类型模板文件(如果有)，第二次生成广告位脚本文件
			for (int i = 0; i < 2; i++)
			{
				// The builder is emptied at the start of each pass.
				strBuilder2.Remove(0, strBuilder2.Length);
				if (i == 0)
				{
					// Pass 0 is skipped when the type's P1651_1_6 is empty. Otherwise it writes
					// P1651_1_7 to a file named instance_lang_id_ followed by P1651_1_6, and
					// cacheFile keeps that path for the Position[DataFilePath] tag in pass 1.
					if (String.IsNullOrEmpty(type["P1651_1_6"].ToString()))
						continue;
					dataFilePath = cacheParh + InstanceID + "_" + Lang + "_" + id + "_" + type["P1651_1_6"];
					cacheFile = dataFilePath;
					strBuilder2.Append(type["P1651_1_7"].ToString());
				}
				else
				{
					dataFilePath = cacheParh + InstanceID + "_" + Lang + "_" + id + ".js";
					tempString = System.Text.RegularExpressions.Regex.Replace(type["P1651_1_8"].ToString(), @"(/\*(.|\s)*?\*/)|((?<!(:|(%3A)))//(?!-->).*)", "");
					strBuilder2.Append(System.Text.RegularExpressions.Regex.Replace(tempString, @"\s{2,}", " "));
				}

				//<%=Ad[i][m]%> //i为1时显示第一优先级的广告，2时显示第二优先级。m可以为：ID、InnerID、Title、Image、Width、Height、URL、URLForHit、Code
				matcher = Regex.Matches(strBuilder2.ToString(), @"<%=Ad\[(?<a>\d+)\]\[(?<b>\w+)\]%>");
				foreach (Match m in matcher)
				{
					DataRow showAd = null;
					// The index n counts from 1. When n exceeds the ad count, showAd stays null
					// and the position's own values are used.
					if (Convert.ToInt32(m.Groups["a"].Value) <= ads.Rows.Count)
					{
						showAd = ads.Rows[Convert.ToInt32(m.Groups["a"].Value) - 1];
						if (!showedAds.Contains(showAd)) //如果该广告在这里是第一次使用，则添加到showedAds中
							showedAds.Add(showAd);
					}
					tempString = string.Empty;
					// Unknown member names become empty text. Width and Height also fall back to
					// the position when the ad's value is 0.
					switch (m.Groups["b"].Value)
					{
						case "ID":
							tempString = showAd == null ? Guid.Empty.ToString() : showAd["P1651_5_28"].ToString();
							break;
						case "InnerID":
							tempString = showAd == null ? "0" : showAd["P1651_5_29"].ToString();
							break;
						case "Title":
							tempString = showAd == null ? position["P1651_4_17"].ToString() : showAd["P1651_5_31"].ToString();
							break;
						case "Image":
							tempString = showAd == null ? position["P1651_4_18"].ToString() : showAd["P1651_5_32"].ToString();
							break;
						case "Width":
							tempString = showAd == null || Convert.ToInt32(showAd["P1651_5_33"]) == 0 ? position["P1651_4_14"].ToString() : showAd["P1651_5_33"].ToString();
							break;
						case "Height":
							tempString = showAd == null || Convert.ToInt32(showAd["P1651_5_34"]) == 0 ? position["P1651_4_15"].ToString() : showAd["P1651_5_34"].ToString();
							break;
						case "URL":
							tempString = showAd == null ? position["P1651_4_19"].ToString() : showAd["P1651_5_35"].ToString();
							break;
						case "URLForHit":
							// Builds a link to nortefen.aspx with Action=Ad, the ad's inner id and
							// its URL-encoded target as Redirect.
							tempString = showAd == null ? position["P1651_4_19"].ToString() : Manager.GetWebPath()
							+ "nortefen.aspx?Action=Ad&InstanceID=" + InstanceID + "&Lang=" + Lang + "&ID=" + showAd["P1651_5_29"] + "&Redirect=" + HttpUtility.UrlEncode(showAd["P1651_5_35"].ToString());
							break;
						case "Code":
							tempString = showAd == null ? position["P1651_4_20"].ToString() : showAd["P1651_5_36"].ToString();
							break;
					}
					strBuilder2.Replace(m.Value, tempString);
				}
				//<%=Resource[a]%> //类型目录下的资源文件
				matcher = Regex.Matches(strBuilder2.ToString(), @"<%=Resource\[(?<a>.+?)\]%>");
				foreach (Match m in matcher)
				{
					tempString = Manager.GetModulePath("QuanoRen.AdModule") + "common/" + Lang
					+ "/type/" + typeID + "/" + m.Groups["a"].Value;

					strBuilder2.Replace(m.Value, tempString);
				}

				// Position tags read the columns without a Lang suffix, and unknown names become
				// empty text. A null cacheFile makes Replace remove the tag.
				matcher = Regex.Matches(strBuilder2.ToString(), @"<%=Position\[(?<a>\w+)\]%>");
				foreach (Match m in matcher)
				{
					tempString = string.Empty;
					switch (m.Groups["a"].Value)
					{
						case "ID":
							tempString = position["P1651_4_10"].ToString();
							break;
						case "InnerID":
							tempString = id.ToString();
							break;
						case "DataFilePath":
							tempString = cacheFile;
							break;
						case "Name":
							tempString = position["P1651_4_13"].ToString();
							break;
						case "Width":
							tempString = position["P1651_4_14"].ToString();
							break;
						case "Height":
							tempString = position["P1651_4_15"].ToString();
							break;
						case "SketchMap":
							tempString = position["P1651_4_16"].ToString();
							break;
						case "Title":
							tempString = position["P1651_4_17"].ToString();
							break;
						case "Image":
							tempString = position["P1651_4_18"].ToString();
							break;
						case "URL":
							tempString = position["P1651_4_19"].ToString();
							break;
						case "Code":
							tempString = position["P1651_4_20"].ToString();
							break;
						case "Description":
							tempString = position["P1651_4_21"].ToString();
							break;
					}
					strBuilder2.Replace(m.Value, tempString);
				}

				// Bare tags take the type's values, and TemplateFilePath points at template.swf in
				// the type's resource folder.
				matcher = Regex.Matches(strBuilder2.ToString(), @"<%=(?<a>\w+)%>");
				foreach (Match m in matcher)
				{
					tempString = string.Empty;
					switch (m.Groups["a"].Value)
					{
						case "ID":
							tempString = type["P1651_1_2"].ToString();
							break;
						case "InnerID":
							tempString = type["P1651_1_3"].ToString();
							break;
						case "Name":
							tempString = type["P1651_1_4"].ToString();
							break;
						case "Description":
							tempString = type["P1651_1_5"].ToString();
							break;
						case "TemplateFilePath":
							tempString = Manager.GetModulePath("QuanoRen.AdModule") + "common/" + Lang + "/type/" + typeID + "/template.swf";
							break;
					}
					strBuilder2.Replace(m.Value, tempString);
				}

				if (i == 1)
				{
					//如果显示的广告有过期时间，则附加JS代码在过期后自动重新生成缓存
					DateTime expireMinDateTime = DateTime.MaxValue;
					// The earliest non-null expiry among the shown ads is found. If there is one,
					// the appended script posts a GenerateCacheFile request for this id on page
					// load once the client clock has reached that time.
					foreach (DataRow showedAd in showedAds)
					{
						if (!Convert.IsDBNull(showedAd["P1651_5_38"]) && (DateTime)showedAd["P1651_5_38"] < expireMinDateTime)
							expireMinDateTime = (DateTime)showedAd["P1651_5_38"];
					}
					if (expireMinDateTime < DateTime.MaxValue)
						strBuilder2.Append(@"
                                        function Post()
                                        {
	                                        _ajax.Post("""
											+ Manager.GetWebPath() + "nortefen.aspx?InstanceID=" + InstanceID + "&Lang=" + Lang + "&Object=Position&Operation=GenerateCacheFile&ID=" + id + @""", null, XmlHttpCallBack);
                                        }
                                        var d1 = new Date(""" + expireMinDateTime.ToString("yyyy/MM/dd HH:mm:ss") + @""");
                                        var d2 = new Date();
                                        if(d1 <= d2)
                                        {
	                                        if(window.addEventListener)
		                                        window.addEventListener(""load"", Post, false); 
	                                        else
		                                        window.attachEvent(""onload"", Post);
                                        }
                                        ");
				}
				// Each file is overwritten as UTF-8. An IOException is swallowed, so a locked file
				// keeps its old content and the method still returns the path.
				try
				{
					StreamWriter cache = new StreamWriter(Manager.MapPath(dataFilePath), false, Encoding.UTF8);
					cache.Write(strBuilder2);
					cache.Close();
					cache = null;
				}
				catch (IOException)
				{ }
			}
			// The returned path is the .js file from the last pass.
			return dataFilePath;
		}

		/// <summary>
		/// Both paths are resolved to full physical paths, and a trailing separator is added to the
		/// base folder so that a sibling such as image2 does not pass as image. A name that
		/// resolves outside the folder, such as one containing ..\, throws lang_header_param;
		/// otherwise the virtual path is returned unchanged.
		/// </summary>
		private string CombineUploadPath(string dataPath, string fileName)
		{
			string baseFolder = Path.GetFullPath(Manager.MapPath(dataPath));
			if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseFolder += Path.DirectorySeparatorChar;
			string target = Path.GetFullPath(Manager.MapPath(dataPath + fileName));
			if (!target.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
				throw new Exception("lang_header_param");
			return dataPath + fileName;
		}

		/// <summary>
		/// Applies the same containment test as CombineUploadPath but returns a bool instead of
		/// throwing.
		/// </summary>
		private bool IsInDataFolder(string dataPath, string filePath)
		{
			string baseFolder = Path.GetFullPath(Manager.MapPath(dataPath));
			if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseFolder += Path.DirectorySeparatorChar;
			return Path.GetFullPath(Manager.MapPath(filePath)).StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
		}

		private QuanoRen.AdModule.Dal.IPosition Dal
		{
			get { return (QuanoRen.AdModule.Dal.IPosition)DalBase; }
		}
	}
}
