/*
 * Serves category records of a link module, both over HTTP and through direct calls.
 * ExecuteService reads the Operation query value, copies form or query fields into dictionaries
 * keyed by column name, and calls the matching public method; NortefenUpload sends picture uploads
 * the same way. Each public method may check rights through ValidateRight, turns empty strings
 * into DBNull.Value, then calls the data layer reached through the Dal property. After most
 * writes, the private SmartUpdate reads the record and walks up its parent chain. So a write must
 * reach the data layer before SmartUpdate runs, and a delete must run SmartUpdate first.
 */
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using QuanoRen;
using QuanoRen.LinkModule.Dal;
namespace QuanoRen.LinkModule.Bll
{
    /// <summary>
    /// Business-layer category object; the data-layer work goes through the Dal property, which
    /// casts the base DalBase.
    /// </summary>
    public class Category : DbObjectBase,ICategory
    {
        /// <summary>
        /// All four arguments go straight to the base constructor; the class reads them back
        /// through InstanceID, Lang and CheckRight.
        /// </summary>
        public Category(int instanceID, string lang, bool checkRight, string database):base(instanceID,lang,checkRight,database)
        {
            
        }

        /// <summary>
        /// Dispatches on the Operation query value. Only Add, List and GetInnerIDFromGuid set a
        /// result; every other known operation returns null, and an unknown or missing operation
        /// throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        { 
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // A form field is copied only when present, so a field left out of the post is
                // also left out of the dictionary and Add applies its own default, such as a new
                // Guid for a missing ID.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string s = null;
                s = context.Request.Form["ID"];
                if (s!=null)
                {
                    item["P1884_2_51"] = s;
                }
                s = context.Request.Form["Name"];
                if (s != null)
                {
                    // Language-dependent columns get Lang appended to the key, so each language
                    // keeps its own Name, Picture and meta values.
                    item["P1884_2_54"+Lang] = s;
                }
                s = context.Request.Form["Style"];
                if (s != null)
                {
                    item["P1884_2_117"] = s;
                }
                
                s = context.Request.Form["ParentID"];
                if (s != null)
                {
                    item["P1884_2_53"] = s;
                }
                s = context.Request.Form["Picture"];
                if (s != null)
                {
                    item["P1884_2_55"+Lang] = s;
                }
                s = context.Request.Form["MetaKeywords"];
                if (s != null)
                {
                    item["P1884_2_129" + Lang] = s;
                }
                s = context.Request.Form["MetaDescription"];
                if (s != null)
                {
                    item["P1884_2_130" + Lang] = s;
                }
                s = context.Request.Form["IsRecommended"];
                if (s != null)
                {
                    item["P1884_2_56"] = s;
                }
                s = context.Request.Form["IsHeld"];
                if (s != null)
                {
                    item["P1884_2_57"] = s;
                }
                s = context.Request.Form["IsDisplay"];
                if (s != null)
                {
                    item["P1884_2_116"] = s;
                }
                s = context.Request.Form["PageGenerate"];
                if (s != null)
                {
                    item["P1884_2_111"] = s;
                }
                s = context.Request.Form["PageTemplate"];
                if (s != null)
                {
                    item["P1884_2_112"] = s;
                }
                s = context.Request.Form["PageID"];
                if (s != null)
                {
                    item["P1884_2_113"] = s;
                }
                s = context.Request.Form["PageExtension"];
                if (s != null)
                {
                    item["P1884_2_114"] = s;
                }
                s = context.Request.Form["PageUrl"];
                if (s != null)
                {
                    item["P1884_2_115"] = s;
                }
                
                // Add returns the record's Guid, which becomes the service result.
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 on a missing ID yields 0, so Modify then targets inner ID 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // The same field-to-column mapping as Add, but only the posted fields are sent, so
                // unposted columns keep their stored values.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string s = null;
                s = context.Request.Form["ID"];
                if (s != null)
                {
                    changes["P1884_2_51"] = s;
                }
                s = context.Request.Form["Name"];
                if (s != null)
                {
                    changes["P1884_2_54" + Lang] = s;
                }
                s = context.Request.Form["Style"];
                if (s != null)
                {
                    changes["P1884_2_117"] = s;
                }
                s = context.Request.Form["ParentID"];
                if (s != null)
                {
                    changes["P1884_2_53"] = s;
                }
                s = context.Request.Form["Picture"];
                if (s != null)
                {
                    changes["P1884_2_55" + Lang] = s;
                }
                s = context.Request.Form["MetaKeywords"];
                if (s != null)
                {
                    changes["P1884_2_129" + Lang] = s;
                }
                s = context.Request.Form["MetaDescription"];
                if (s != null)
                {
                    changes["P1884_2_130" + Lang] = s;
                }
                s = context.Request.Form["IsRecommended"];
                if (s != null)
                {
                    changes["P1884_2_56"] = s;
                }
                s = context.Request.Form["IsHeld"];
                if (s != null)
                {
                    changes["P1884_2_57"] = s;
                }
                s = context.Request.Form["IsDisplay"];
                if (s != null)
                {
                    changes["P1884_2_116"] = s;
                }
                s = context.Request.Form["PageGenerate"];
                if (s != null)
                {
                    changes["P1884_2_111"] = s;
                }
                s = context.Request.Form["PageTemplate"];
                if (s != null)
                {
                    changes["P1884_2_112"] = s;
                }
                s = context.Request.Form["PageID"];
                if (s != null)
                {
                    changes["P1884_2_113"] = s;
                }
                s = context.Request.Form["PageExtension"];
                if (s != null)
                {
                    changes["P1884_2_114"] = s;
                }
                s = context.Request.Form["PageUrl"];
                if (s != null)
                {
                    changes["P1884_2_115"] = s;
                }
                
                // Modify returns nothing, so the service result stays null.
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // Delete takes a single inner ID, unlike the toggle operations below, which take a
                // list.
                int ids = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(ids);
            }
            else if (operation == "Display")
            {
                // ID holds inner IDs separated by '|', and empty segments are skipped, so "3|7|"
                // calls Display(3) and then Display(7). A non-numeric segment makes
                // Convert.ToInt32 throw, and the IDs before it stay changed.
                string s = context.Request.QueryString["ID"];
                string[] ids = s.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Display(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "UnDisplay")
            {
                // Same '|'-separated ID list as Display, clearing the display flag instead.
                string s = context.Request.QueryString["ID"];
                string[] ids = s.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        UnDisplay(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Recommend")
            {
                // Same list handling, setting the recommend flag for each ID.
                string s = context.Request.QueryString["ID"];
                string[] ids = s.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Recommend(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "UnRecommend")
            {
                string s = context.Request.QueryString["ID"];
                string[] ids = s.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        UnRecommend(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Hold")
            {
                // Same list handling for the Hold flag; the loops run in list order and each ID
                // does its own SmartUpdate.
                string s = context.Request.QueryString["ID"];
                string[] ids = s.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Hold(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "UnHold")
            {
                string s = context.Request.QueryString["ID"];
                string[] ids = s.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        UnHold(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Move")
            {
                // From and To are inner IDs handed unchanged to the data layer's move; a missing
                // value becomes 0.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(from,to);
            }
            else if (operation == "MoveRecommend")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveRecommend(from, to);
            }
            else if (operation == "MoveHold")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveHold(from, to);
            }
            else if (operation == "List")
            {
                string s = null;
                // Page and PageSize stay -1 when absent; the data layer decides what -1 means.
                // Condition and Sort pass through as raw strings, or null when absent.
                int page = -1;
                s = context.Request.QueryString["Page"];
                if (s != null)
                {
                    page = Convert.ToInt32(s);
                }
                int pageSize = -1;
                s = context.Request.QueryString["PageSize"];
                if (s != null)
                {
                    pageSize = Convert.ToInt32(s);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // new Guid throws on a missing or malformed ID string, before the data layer is
                // reached.
                Guid g = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(g);
            }
            else
            {
                // The exception message is a fixed key, not readable text.
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// Accepts only the UploadPicture operation and passes the upload state through by
        /// reference, so UploadPicture can rewrite the target file name.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadPicture")
            {
                UploadPicture(fieldName, ref uploadFile, isLast);
                
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }
        /// <summary>
        /// Reads the record by the given id, which may be an inner int or a Guid, and passes its
        /// page fields (keys 113, 114, 111, 112) to the base SmartUpdate. It then follows the
        /// parent key P1884_2_53 upward, doing the same for each ancestor until the parent equals
        /// Guid.Empty. A last call with all arguments null follows the chain.
        /// </summary>
        private void SmartUpdate(object id)
        {
            // The data layer's CheckRight flag is cleared before these reads and is not set back
            // here.
            this.Dal.CheckRight = false;
            Dictionary<string, object> item = this.Dal.Get(id);
            SmartUpdate("Category", item["P1884_2_113"], item["P1884_2_114"], item["P1884_2_111"], item["P1884_2_112"],false);

            while (!object.Equals(item["P1884_2_53"],Guid.Empty))
            {
                // Parents are fetched by Guid, since the parent column holds Guids, while the
                // first read may use an inner ID.
                item = this.Dal.Get((Guid)item["P1884_2_53"]);
                SmartUpdate("Category", item["P1884_2_113"], item["P1884_2_114"], item["P1884_2_111"], item["P1884_2_112"],false);
            }
         
            SmartUpdate(null, null, null, null, null,null);
        }
        //ID获取：GetInnerIDFromGuid
        public int GetInnerIDFromGuid(Guid guid)
        {
          return this.Dal.GetInnerIDFromGuid(guid);
        }
        //Guid获取：GetGuidFromInnerID
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        //单条记录 ： Get        
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid g = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", g);
            }

            return this.Dal.Get(id);
        }
        //添加： Add
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add",Guid.Empty);
            }
            // The ID is normalized to a Guid: missing or empty gets Guid.NewGuid(), and a string
            // is parsed, so "" becomes a fresh Guid. The cast in the return statement relies on
            // this.
            if (!item.ContainsKey("P1884_2_51") || (item["P1884_2_51"].ToString() == string.Empty))
            {
                item["P1884_2_51"] = Guid.NewGuid();
            }
            else if (!(item["P1884_2_51"] is Guid))
            {
                item["P1884_2_51"] = new Guid(item["P1884_2_51"].ToString());
            }
            
            // The optional text columns below are cast to string, so each must arrive as a string
            // or null. An empty value is stored as DBNull.Value rather than "".
            if (item.ContainsKey("P1884_2_117"))
            {
                string s = (string)item["P1884_2_117"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1884_2_117"] = DBNull.Value;
                }
            }
            // The parent is stored as DBNull.Value when empty or equal to Guid.Empty, whose string
            // is "00000000-0000-0000-0000-000000000000". Any other value is parsed into a Guid,
            // which throws if malformed.
            if (item.ContainsKey("P1884_2_53"))
            {
                string s= item["P1884_2_53"].ToString();
                if ((s == string.Empty) || (s == Guid.Empty.ToString()))
                {
                    item["P1884_2_53"] = DBNull.Value;
                }
                else
                {
                    item["P1884_2_53"] = new Guid(s);
                }
            }
            if (item.ContainsKey("P1884_2_129" + Lang))
            {
                string s = (string)item["P1884_2_129" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1884_2_129" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_2_130" + Lang))
            {
                string s = (string)item["P1884_2_130" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1884_2_130" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_2_111"))
            {
                string s = (string)item["P1884_2_111"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1884_2_111"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_2_112"))
            {
                string s = (string)item["P1884_2_112"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1884_2_112"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_2_113"))
            {
                string s = (string)item["P1884_2_113"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1884_2_113"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_2_114"))
            {
                string s = (string)item["P1884_2_114"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1884_2_114"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_2_115"))
            {
                string s = (string)item["P1884_2_115"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1884_2_115"] = DBNull.Value;
                }
            }
            
            // The dictionary was changed in place above, so the caller's item now holds the
            // normalized values.
            this.Dal.Add(item);
            // SmartUpdate runs only when the page ID key was supplied, even if its value was set
            // to DBNull above.
            if (item.ContainsKey("P1884_2_113"))
            {
                SmartUpdate(item["P1884_2_51"]);
            }
            return (Guid)item["P1884_2_51"];
        }
        //修改 ： Modify
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid g = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify",g);
            }

            if(changes.ContainsKey("P1884_2_51") && !(changes["P1884_2_51"] is Guid))
            {
                changes["P1884_2_51"] = new Guid(changes["P1884_2_51"].ToString());
            }
            
            if (changes.ContainsKey("P1884_2_117"))
            {
                string s = (string)changes["P1884_2_117"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1884_2_117"] = DBNull.Value;
                }
            }
            // Parent normalization matches Add: empty or Guid.Empty becomes DBNull.Value, anything
            // else is parsed.
            if (changes.ContainsKey("P1884_2_53"))
            {
                string s = changes["P1884_2_53"].ToString();
                if ((s == string.Empty) || (s == Guid.Empty.ToString()))
                {
                    changes["P1884_2_53"] = DBNull.Value;
                }
                else
                {
                    changes["P1884_2_53"] = new Guid(s);
                }
            }
            if (changes.ContainsKey("P1884_2_129" + Lang))
            {
                string s = (string)changes["P1884_2_129" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1884_2_129" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_2_130" + Lang))
            {
                string s = (string)changes["P1884_2_130" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1884_2_130" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_2_111"))
            {
                string s = (string)changes["P1884_2_111"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1884_2_111"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_2_112"))
            {
                string s = (string)changes["P1884_2_112"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1884_2_112"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_2_113"))
            {
                string s = (string)changes["P1884_2_113"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1884_2_113"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_2_114"))
            {
                string s = (string)changes["P1884_2_114"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1884_2_114"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_2_115"))
            {
                string s = (string)changes["P1884_2_115"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1884_2_115"] = DBNull.Value;
                }
            }
            
            // The update is written first so that SmartUpdate reads the new values.
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }
        //删除 ： Delete
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid g = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", g);
            }

            Dictionary<string, object> item = Get(id);
            // The stored picture file is removed only when its path is root-relative, lies inside
            // this instance's category folder and exists on disk. Other values, such as external
            // URLs, are left alone.
            string s = item["P1884_2_55"].ToString();
            if (s.StartsWith(@"/") && IsInPictureFolder(s) && File.Exists(Manager.MapPath(s)))
            {
                File.Delete(Manager.MapPath(s));
            }
            // SmartUpdate must run before the row is deleted, because it reads the record and its
            // parents.
            SmartUpdate(id);
            this.Dal.Delete(id);
        }
        //显示 ： Display
        public void Display(int id)
        {
            if (CheckRight)
            {
                Guid g = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Display", g);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1884_2_116"] = true;
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }
        //取消显示 ： UnDisplay
        public void UnDisplay(int id)
        {
            if (CheckRight)
            {
                Guid g = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("UnDisplay", g);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1884_2_116"] = false;
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }
        //推荐：Recommend
        public void Recommend(int id)
        {
            if (CheckRight)
            {
                Guid g = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Recommend", g);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1884_2_56"] = true;
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }
        //取消推荐：UnRecommend
        public void UnRecommend(int id)
        {
            if (CheckRight)
            {
                Guid g = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("UnRecommend", g);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1884_2_56"] = false;
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }
        //终审：Hold
        public void Hold(int id)
        {
            if (CheckRight)
            {
                Guid g = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Hold", g);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1884_2_57"] = true;
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }
        //取消终审：UnHold
        public void UnHold(int id)
        {
            if (CheckRight)
            {
                Guid g = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("UnHold", g);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1884_2_57"] = false;
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }
        //移动 ： Move
        public void Move(int from,int to)
        {
            if (CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }
            this.Dal.Move(from,to);
            SmartUpdate(from);
        }
        //移动 ： MoveRecommend
        public void MoveRecommend(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveRecommend", Guid.Empty);
            }
            this.Dal.MoveRecommend(from, to);
            SmartUpdate(from);
        }
        //移动 ： MoveHold
        public void MoveHold(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveHold", Guid.Empty);
            }
            this.Dal.MoveHold(from, to);
            SmartUpdate(from);
        }
        
        //列表 ： List
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            
            return this.Dal.List(page, pageSize, condition, sort);
        }
        //统计数量 ： GetRecordCount
        public int GetRecordCount(string condition)
        {
            
            return this.Dal.GetRecordCount(condition);
        }
        /// <summary>
        /// Runs in two phases chosen by isLast. Before the last call it only fixes the target path
        /// through uploadFile. On the last call the file is in place, so it replaces the old
        /// picture, may add a watermark and stores the new path.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // Reads the ID query value again on its own, so a missing ID becomes 0 here as
                // well.
                ValidateRight("UploadPicture", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }
            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                // Uploads go under the instance and language data path in a category subfolder,
                // created if needed.
                string path = Manager.GetDataPath(InstanceID,Lang) + @"category/";
                Manager.MakeSureFolderExist(Manager.MapPath(path));
                // With UploadFileNameBySystem true, the name becomes the id, an underscore and a
                // yyyyMMddHHmmss stamp with the original extension, so id 12 and "photo.JPG" give
                // "12_" plus the stamp plus ".JPG". Otherwise only the client's file name part is
                // kept. A missing flag counts as false.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = path + id +"_"+DateTime.Now.ToString("yyyyMMddHHmmss")+Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = path + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                Dictionary<string, object> item = this.Dal.Get(id);
                string s = item["P1884_2_55"].ToString();
                // The old picture is deleted only if it differs from the new path, ignoring case,
                // so re-uploading the same name does not delete the file just written. The same
                // path and folder checks as Delete apply.
                if ((!s.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)) && s.StartsWith(@"/") && IsInPictureFolder(s) && File.Exists(Manager.MapPath(s)))
                {
                    File.Delete(Manager.MapPath(s));
                }
                // The watermark is applied to the file on disk before its path is stored.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1884_2_55"+Lang] = uploadFile;
                this.Dal.Modify(id, changes);
                SmartUpdate(id);
            }
        }
        /// <summary>
        /// Both paths are resolved with GetFullPath, so ".." segments are collapsed before
        /// comparing. The folder gets exactly one trailing separator, so a sibling such as
        /// "category2" does not match the prefix. The comparison ignores case.
        /// </summary>
        private bool IsInPictureFolder(string picture)
        {
            string folder = Path.GetFullPath(Manager.MapPath(Manager.GetDataPath(InstanceID, Lang) + @"category/")).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return Path.GetFullPath(Manager.MapPath(picture)).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Typed view of the base DalBase; the cast throws InvalidCastException if the base holds a
        /// different data-layer type.
        /// </summary>
        private QuanoRen.LinkModule.Dal.ICategory Dal
        {
            get
            {
                return (QuanoRen.LinkModule.Dal.ICategory)this.DalBase;
            }
        }
    }
}
