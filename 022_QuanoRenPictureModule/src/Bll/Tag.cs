/*
 * Business-layer object for tags. It turns HTTP requests into calls that check rights, turn empty
 * page fields into DBNull and pass the data to a data-layer ITag obtained from the base class.
 * ExecuteService picks an operation from the Operation query value and reads posted form fields
 * into a dictionary keyed by P2218_8_* names. It then calls Add, Modify, Delete, List or the
 * hit-count and id-lookup methods. Add, Modify and Delete also call the private SmartUpdate, which
 * re-reads the stored record and hands its page fields to the base SmartUpdate.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using QuanoRen;

namespace QuanoRen.PictureModule.Bll
{
    /// <summary>
    /// بەلگە ئوبيېكتى
    /// </summary>

    public class Tag : DbObjectBase, ITag
    {

        public Tag(Int32 instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// تەقدىم قىلىنغان ئىجرا قىلىش مېتودى
        /// </summary>
        /// <param name="context">HTTP تەلەپنىڭ جەريان ئەھۋالى</param>

        public override object ExecuteService(System.Web.HttpContext context)
        {
            // The result is the new guid for Add, a DataTable for List, and a number for
            // GetHitCount and GetInnerIDFromGuid. It stays null for Modify, Delete and
            // IncrementHitCount.
            object returnObj = null;
            String operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                Dictionary<String, Object> items = new Dictionary<String, Object>();
                String val = null;

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە Name بولسا
                //
                val = context.Request.Form["Name"];
                if (val != null)
                {
                    // The name key carries the current language as a suffix, so with Lang xx the
                    // name is stored under P2218_8_214xx and each language keeps its own name.
                    items["P2218_8_214" + this.Lang] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PageGenerate بولسا
                //
                val = context.Request.Form["PageGenerate"];
                if (val != null)
                {
                    // Form values stay strings here; Add and Modify later turn empty page fields
                    // into DBNull.
                    items["P2218_8_326"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PageTemplate بولسا
                //
                val = context.Request.Form["PageTemplate"];
                if (val != null)
                {
                    items["P2218_8_327"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PageID بولسا
                //
                val = context.Request.Form["PageID"];
                if (val != null)
                {
                    items["P2218_8_328"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PageExtension بولسا
                //
                val = context.Request.Form["PageExtension"];
                if (val != null)
                {
                    items["P2218_8_329"] = val;
                }


                returnObj = this.Add(items);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 returns 0 for a missing ID and throws for non-numeric text.
                Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<String, Object> changes = new Dictionary<String, Object>();
                String val = null;

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە Name بولسا
                //
                val = context.Request.Form["Name"];
                if (val != null)
                {
                    changes["P2218_8_214" + this.Lang] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PageGenerate بولسا
                //
                val = context.Request.Form["PageGenerate"];
                if (val != null)
                {
                    changes["P2218_8_326"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PageTemplate بولسا
                //
                val = context.Request.Form["PageTemplate"];
                if (val != null)
                {
                    changes["P2218_8_327"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PageID بولسا
                //
                val = context.Request.Form["PageID"];
                if (val != null)
                {
                    changes["P2218_8_328"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PageExtension بولسا
                //
                val = context.Request.Form["PageExtension"];
                if (val != null)
                {
                    changes["P2218_8_329"] = val;
                }

                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                String ids = context.Request.QueryString["ID"];
                // IDs are separated by | and empty segments are skipped, so 3||7| deletes records
                // 3 and 7 in that order. Each Delete checks rights on its own, so an exception
                // stops the loop after the earlier deletions have already happened.
                String[] idArr = ids.Split('|');
                for (int i = 0; i < idArr.Length; i++)
                {
                    if (!String.IsNullOrEmpty(idArr[i]))
                    {
                        this.Delete(Convert.ToInt32(idArr[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                String val = null;
                // Page and PageSize default to -1 when absent. They are passed to the data layer
                // unchanged, together with the raw Condition and Sort strings.
                int page = -1;
                val = context.Request.QueryString["Page"];
                if (val != null)
                {
                    page = Convert.ToInt32(val);
                }

                int pageSize = -1;
                val = context.Request.QueryString["PageSize"];
                if (val != null)
                {
                    pageSize = Convert.ToInt32(val);
                }

                String condition = context.Request.QueryString["Condition"];
                String sort = context.Request.QueryString["Sort"];

                returnObj = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "IncrementHitCount")
            {
                Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.IncrementHitCount(id);
            }
            else if (operation == "GetHitCount")
            {
                Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);
                returnObj = this.GetHitCount(id);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // new Guid throws for a missing or malformed ID.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                returnObj = this.GetInnerIDFromGuid(guid);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return returnObj;
        }

        /// <summary>
        /// ئەقلىي يېڭىلاش
        /// </summary>
        /// <param name="id">ID ساندىكى نومۇر</param>
        /// <param name="justObject">پەقەت ئوبيېكتنىلا يېڭىلاش</param>

        private void SmartUpdate(Object id,Boolean justObject)
        {
            // The data layer's right checking is switched off before the record is read, and the
            // flag is left off when this method returns.
            this.Dal.CheckRight = false;
            // The record is read back from storage, so base.SmartUpdate sees the stored PageID,
            // PageExtension, PageGenerate and PageTemplate values in that order, not only the
            // fields of the current change. A second base call with all arguments null follows
            // each time.
            Dictionary<String, Object> items = this.Dal.Get(id);
            base.SmartUpdate("Tag", items["P2218_8_328"], items["P2218_8_329"], items["P2218_8_326"], items["P2218_8_327"], justObject);
            base.SmartUpdate(null, null, null, null, null, null);
        }

        /// <summary>
        /// GUID نى ئىچكى قىممەتكە ئايلاندۇرۇش
        /// </summary>
        /// <param name="guid">GUID سان نومۇرى</param>
        /// <returns>نەتىجە</returns>

        public Int32 GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// ئىچكى قىممەتنى GUID غا ئايلاندۇرۇش
        /// </summary>
        /// <param name="id">ID ساندىكى نومۇر</param>
        /// <returns>نەتىجە</returns>

        public Guid GetGuidFromInnerID(Object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// كۆرۈنۈش
        /// </summary>
        /// <param name="id">ID ساندىكى نومۇر</param>
        /// <returns>تىپتكى خاسلىقلىرى ئىچىگە ئالغان سانلىق مەلۇمات سۆزلۈك جەدۋىلى</returns>

        public Dictionary<String, Object> Get(Object id)
        {
            // With CheckRight set, the inner id is first mapped to the record's guid so the Get
            // right is checked for that record.
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }

        /// <summary>
        /// قوشۇش
        /// </summary>
        /// <param name="item">سانلىق مەلۇمات بار بولغان سۆزلۈك جەدۋىل</param>
        /// <returns>قوشۇلغان ھۆججەتنىڭ GUID سان نومۇرى</returns>

        public Guid Add(Dictionary<String, Object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }

            // P2218_8_212 holds the record guid. A missing or empty value gets a new guid, a
            // string is parsed with new Guid, and an existing Guid is kept, so the cast on return
            // succeeds.
            if (!item.ContainsKey("P2218_8_212") || item["P2218_8_212"].ToString() == String.Empty)
            {
                item["P2218_8_212"] = Guid.NewGuid();
            }
            else if (!(item["P2218_8_212"] is Guid))
            {
                item["P2218_8_212"] = new Guid(item["P2218_8_212"].ToString());
            }

            // Page fields must be strings or absent: an empty string becomes DBNull before
            // storage, and a value of another type makes the cast throw.
            if (item.ContainsKey("P2218_8_326"))
            {
                String val = (String)item["P2218_8_326"];
                if (String.IsNullOrEmpty(val))
                {
                    item["P2218_8_326"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_8_327"))
            {
                String val = (String)item["P2218_8_327"];
                if (String.IsNullOrEmpty(val))
                {
                    item["P2218_8_327"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_8_328"))
            {
                String val = (String)item["P2218_8_328"];
                if (String.IsNullOrEmpty(val))
                {
                    item["P2218_8_328"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_8_329"))
            {
                String val = (String)item["P2218_8_329"];
                if (String.IsNullOrEmpty(val))
                {
                    item["P2218_8_329"] = System.DBNull.Value;
                }
            }

            this.Dal.Add(item);
            // SmartUpdate runs only after the row exists and only when a PageID key was supplied,
            // even one turned into DBNull. It is given the guid rather than an inner id.
            if (item.ContainsKey("P2218_8_328"))
            {
                this.SmartUpdate(item["P2218_8_212"], false);
            }
            return (Guid)item["P2218_8_212"];
        }

        /// <summary>
        /// ئۆزگەرتىش
        /// </summary>
        /// <param name="id">ID ساندىكى نومۇر</param>
        /// <param name="changes">ئۆزگەرتىشنى كۆرسىتىدىغان سۆزلۈك جەدۋىل</param>

        public void Modify(int id, Dictionary<String, Object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            // Same empty-to-DBNull rule as Add; keys absent from changes are left alone.
            if (changes.ContainsKey("P2218_8_326"))
            {
                String val = (String)changes["P2218_8_326"];
                if (String.IsNullOrEmpty(val))
                {
                    changes["P2218_8_326"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_8_327"))
            {
                String val = (String)changes["P2218_8_327"];
                if (String.IsNullOrEmpty(val))
                {
                    changes["P2218_8_327"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_8_328"))
            {
                String val = (String)changes["P2218_8_328"];
                if (String.IsNullOrEmpty(val))
                {
                    changes["P2218_8_328"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_8_329"))
            {
                String val = (String)changes["P2218_8_329"];
                if (String.IsNullOrEmpty(val))
                {
                    changes["P2218_8_329"] = System.DBNull.Value;
                }
            }

            this.Dal.Modify(id, changes);
            // SmartUpdate always follows a modification and reads the row as it is after the
            // change.
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// ئۆچۈرۈش
        /// </summary>
        /// <param name="id">ID ساندىكى نومۇر</param>

        public void Delete(Int32 id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            // SmartUpdate runs before Dal.Delete because it reads the record, which no longer
            // exists afterwards.
            this.SmartUpdate(id, false);
            this.Dal.Delete(id);
        }

        /// <summary>
        /// جەدۋەل
        /// </summary>
        /// <param name="page">نەچەنچى بەت</param>
        /// <param name="pageSize">بىر بەتتە كۆرسىتىش سانى</param>
        /// <param name="condition">تەلەپ پارچىسى</param>
        /// <param name="sort">تەرتۈپ پارچىسى</param>
        /// <returns>قايتۇرۇش قىممىتى</returns>

        public DataTable List(Int32 page, Int32 pageSize, String condition, String sort)
        {
            // Requires the List right; paging, condition and sort are passed on unchanged.
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// بەلگىلەنگەن تەلەپ ئارقىلىق جەريان ئەھۋالىنى سۈزۈش ۋە چېكىت ساندىن سانىنى قايتۇرۇش
        /// </summary>
        /// <param name="condition">تەلەپ پارچىسى</param>
        /// <returns>چېكىتلەرنىڭ سانى</returns>

        public int GetRecordCount(String condition)
        {
            // Unlike List, this count goes straight to the data layer without calling
            // ValidateRight.
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// زىيارەتچى سانىنى 1 ھىسابلاش
        /// </summary>
        /// <param name="id">ID ساندىكى نومۇر</param>

        public void IncrementHitCount(Int32 id)
        {
            // Passes straight to the data layer without calling ValidateRight, as does
            // GetHitCount.
            this.Dal.IncrementHitCount(id);
        }

        /// <summary>
        /// زىيارەت سانىنى ھىسابلاش
        /// </summary>
        /// <param name="id">ID ساندىكى نومۇر</param>
        /// <returns>قايتۇرۇش قىممىتى</returns>

        public Int32 GetHitCount(Int32 id)
        {
            return this.Dal.GetHitCount(id);
        }


        private QuanoRen.PictureModule.Dal.ITag Dal
        {
            get
            {
                // Typed view of DalBase; the cast throws InvalidCastException if DalBase is not a
                // data-layer ITag.
                return (QuanoRen.PictureModule.Dal.ITag)DalBase;
            }
        }

    }
}
