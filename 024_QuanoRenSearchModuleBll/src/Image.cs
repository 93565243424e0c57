/*
 * Runs an image search by fetching a results page over HTTP and scraping its HTML with regular
 * expressions into a DataTable of string columns. List must run before GetRecordCount. List stores
 * the page's reported total in the session under "LastSearchResult", and GetRecordCount reads only
 * that value and ignores its condition argument. A failed request, a missing count or zero parsed
 * rows clears the session value, so the count then reads as 0.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Text.RegularExpressions;
using System.IO;
using System.Data;

using QuanoRen.SearchModule.Interface;

namespace QuanoRen.SearchModule.Bll
{
    public class Image : ObjectBase, IImage
    {
        public Image(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
        }

        public override object ExecuteService(HttpContext context)
        {
            return null;
        }

        /// <summary>
        /// Returns null for a null or empty condition. Otherwise it returns a table with the eleven
        /// columns below, which is empty when the request or the count parse fails.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (string.IsNullOrEmpty(condition))
            {
                return null;
            }
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add("P2084_2_5", typeof(string));
            dtResult.Columns.Add("P2084_2_6", typeof(string));
            dtResult.Columns.Add("P2084_2_7", typeof(string));
            dtResult.Columns.Add("P2084_2_8", typeof(string));
            dtResult.Columns.Add("P2084_2_9", typeof(string));
            dtResult.Columns.Add("P2084_2_10", typeof(string));
            dtResult.Columns.Add("P2084_2_11", typeof(string));
            dtResult.Columns.Add("P2084_2_12", typeof(string));
            dtResult.Columns.Add("P2084_2_13", typeof(string));
            dtResult.Columns.Add("P2084_2_14", typeof(string));
            dtResult.Columns.Add("P2084_2_15", typeof(string));

            // The offset is added only after the first page. Page 3 with pageSize 20 gives
            // start=40, while page 0 or 1 adds nothing, so both fetch the first page.
            string url = "http://www.google.com.hk/images?hl=en&q=" + HttpUtility.UrlEncode(condition)
                + (page > 1 ? "&start=" + (page - 1) * pageSize : "");

            string result = null;
            // Any exception while creating, sending or reading the request gives an empty table
            // with the session count cleared.
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.0";
                request.Timeout = 30000;
                WebResponse response = request.GetResponse();

                StreamReader reader = new StreamReader(response.GetResponseStream());
                result = reader.ReadToEnd();
                reader.Close();

                reader = null;
                request = null;
                response = null;
            }
            catch (Exception)
            {
                HttpContext.Current.Session["LastSearchResult"] = null;

                return dtResult;
            }

            Match m = Regex.Match(result,
                "About\\s*(?<v>[\\d,]*?)\\s*results", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                HttpContext.Current.Session["LastSearchResult"] = null;

                return dtResult;
            }
            // Strips every non-digit, so "1,230" is stored as "1230". An empty capture stores "",
            // which GetRecordCount cannot parse.
            HttpContext.Current.Session["LastSearchResult"] = Regex.Replace(m.Groups["v"].Value, @"[^\d]*", "");

            // Each match pairs the query string of a result link (group p) with the caption under
            // its thumbnail (group t). Entries in any other markup are not picked up.
            MatchCollection results = Regex.Matches(
                result,
                @"<a href=""/imgres\?(?<p>.*?)"" target=""_blank""><img[^>]*?></a><br><span dir=rtl>(?<t>.*?)</span>\u200E<br>");

            foreach (Match r in results)
            {
                string parameter = r.Groups["p"].Value;
                // The link parameters are split on the HTML-escaped "&amp;", and each field is
                // found by its fixed position and prefix length, e.g. Substring(7) drops a
                // 7-character "name=" prefix. A change in parameter order or count breaks the
                // parsing.
                string[] ps = parameter.Split(new string[] { "&amp;" }, StringSplitOptions.None);

                // Fields come from parts 0, 1, 3, 4, 5, 9, 10 and 11, so each link must split into
                // at least twelve parts.
                DataRow dr = dtResult.NewRow();
                dr["P2084_2_5"] = r.Groups["t"].Value;
                dr["P2084_2_6"] = ps[1].Substring(10);
                dr["P2084_2_7"] = ps[0].Substring(7);
                dr["P2084_2_8"] = ps[3].Substring(2);
                dr["P2084_2_9"] = ps[4].Substring(2);
                dr["P2084_2_10"] = ps[5].Substring(3);
                dr["P2084_2_11"] = ps[9].Substring(6);
                dr["P2084_2_12"] = ps[10].Substring(5);
                dr["P2084_2_13"] = ps[11].Substring(5);
                // Keeps the text after the last '.' of the P2084_2_7 value, so "a/b.jpg" gives
                // "jpg". With no '.', LastIndexOf returns -1 and the whole value is kept.
                dr["P2084_2_14"] = dr["P2084_2_7"].ToString().Substring(dr["P2084_2_7"].ToString().LastIndexOf('.') + 1);
                dr["P2084_2_15"] = new Uri(dr["P2084_2_6"].ToString()).Host;
                dtResult.Rows.Add(dr);

                // Stops once the table holds pageSize rows, so further matches on the page are
                // dropped.
                if (dtResult.Rows.Count == pageSize)
                {
                    break;
                }
            }

            // A page with a count but no parsed rows still clears the count, so GetRecordCount
            // then returns 0.
            if (dtResult.Rows.Count == 0)
            {
                HttpContext.Current.Session["LastSearchResult"] = null;
            }

            return dtResult;
        }

        /// <param name="condition"></param>
        /// <returns></returns>
        public int GetRecordCount(string condition)
        {
            // Reads the value the latest List call in this session stored. The key is shared with
            // the other search classes, so whichever ran last decides the result. Values above
            // int.MaxValue are clamped, so "3000000000" returns 2147483647.
            if (HttpContext.Current.Session["LastSearchResult"] != null)
            {
                return (int)Math.Min(Convert.ToInt64(HttpContext.Current.Session["LastSearchResult"]), int.MaxValue);
            }
            else
            {
                return 0;
            }
        }
    }
}
