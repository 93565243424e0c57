/*
 * Runs a web search by fetching a results page and scraping each result's title, link, snippet and
 * size into a DataTable. The page's reported total is stored in the session for GetRecordCount.
 * Results come from the text between "<!--m-->" and "<!--n-->" markers, and each field is pulled
 * out with its own pattern.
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
    public class Web : ObjectBase, IWeb
    {
        public Web(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
        }

        public override object ExecuteService(HttpContext context)
        {
            return null;
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (string.IsNullOrEmpty(condition))
            {
                return null;
            }
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add("P2084_1_1", typeof(string));
            dtResult.Columns.Add("P2084_1_2", typeof(string));
            dtResult.Columns.Add("P2084_1_3", typeof(string));
            dtResult.Columns.Add("P2084_1_4", typeof(string));

            // Math.Max keeps the offset non-negative. Page 0 or 1 gives start=0, and page 3 with
            // pageSize 10 gives start=20.
            string url = "http://www.google.com.hk/search?q=" + HttpUtility.UrlEncode(condition)
                + "&hl=ug&start=" + Math.Max(page - 1, 0) * pageSize + "&sa=N&lr=&newwindow=1";

            string result = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 5.2; zh-CN; rv:1.9.0.10) Gecko/2009042316 Firefox/3.0.10";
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

            // Three layouts of the count line share the group name v, so whichever alternative
            // matches supplies the number.
            Match m = Regex.Match(result,
                "(<p id=resultStats>.*?<b>(?<v>[\\d,]+)</b>،)|(<div id=resultStats>About (?<v>[\\d,]+) results)|(<div id=resultStats>Page \\d+ of about (?<v>[\\d,]+) results)");
            if (!m.Success)
            {
                HttpContext.Current.Session["LastSearchResult"] = null;

                return dtResult;
            }
            HttpContext.Current.Session["LastSearchResult"] = m.Groups["v"].Value.Replace(",", "");

            MatchCollection results = Regex.Matches(result, "<!--m-->(.|\\s)*?<!--n-->");

            foreach (Match r in results)
            {
                // A result with no h3 link or no snippet span is skipped, while the size is
                // optional.
                m = Regex.Match(r.Value, "<h3\\s.*<a\\s.*href=\"?(?<h>.*?)\"?\\s.*?>(?<t>.*?)</a></h3>",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (!m.Success)
                {
                    continue;
                }

                string host = m.Groups["h"].Value;
                string title = m.Groups["t"].Value;

                m = Regex.Match(r.Value, "<span\\s*class=st>(?<v>.*?)<br>",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (!m.Success)
                {
                    continue;
                }

                // The snippet runs up to the first <br>, with <wbr> tags removed.
                string abstractString = m.Groups["v"].Value.Replace("<wbr>", "");
                string size = string.Empty;
                // Size is a number plus one word character between " - " separators inside cite,
                // e.g. "12k". Otherwise it stays empty.
                m = Regex.Match(r.Value, "<cite>.*\\s+-\\s+(?<v>\\d+\\w)\\s+-\\s+</cite>",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    size = m.Groups["v"].Value;
                }

                DataRow dr = dtResult.NewRow();
                dr["P2084_1_1"] = title;
                dr["P2084_1_2"] = host;
                dr["P2084_1_3"] = abstractString;
                dr["P2084_1_4"] = size;
                dtResult.Rows.Add(dr);
            }

            if (dtResult.Rows.Count == 0)
            {
                HttpContext.Current.Session["LastSearchResult"] = null;
            }

            return dtResult;
        }

        /// <summary>
        /// Same session read as the other search classes, so it reflects the latest List call of
        /// any of them in this session.
        /// </summary>
        public int GetRecordCount(string condition)
        {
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
