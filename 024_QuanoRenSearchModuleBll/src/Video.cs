/*
 * Runs a video search against one of two result pages and scrapes the HTML into a DataTable with
 * the same five string columns: title, link, thumbnail source, a text field and the link's host.
 * ListBaidu pages by offset and row count and fills the text field from a paragraph. List pages by
 * page number and fills it from a time span. Both encode the query in code page 936, convert
 * Uyghur input with Manager.Translate when Lang is "UYG", and leave the reported total in the
 * session for GetRecordCount.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Web;
using System.Text.RegularExpressions;
using System.IO;
using System.Data;

using QuanoRen.SearchModule.Interface;

namespace QuanoRen.SearchModule.Bll
{
    public class Video : ObjectBase, IVideo
    {
        public Video(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
        }

        public override object ExecuteService(HttpContext context)
        {
            return null;
        }

        /// <summary>
        /// Returns null for a null or empty condition. On request failure, or when the count phrase
        /// is missing, it returns an empty table with the session count cleared.
        /// </summary>
        public DataTable ListBaidu(int page, int pageSize, string condition, string sort)
        {
            if (string.IsNullOrEmpty(condition))
            {
                return null;
            }
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add("P2084_3_16", typeof(string));
            dtResult.Columns.Add("P2084_3_17", typeof(string));
            dtResult.Columns.Add("P2084_3_18", typeof(string));
            dtResult.Columns.Add("P2084_3_19", typeof(string));
            dtResult.Columns.Add("P2084_3_20", typeof(string));

            if (Lang == "UYG" && Manager.HasUyghurText(condition))
            {
                condition = Manager.Translate(condition, Lang, "UKY");
            }

            Encoding encoding = Encoding.GetEncoding(936);
            byte[] byteCondition = Encoding.Convert(Encoding.Unicode, encoding, Encoding.Unicode.GetBytes(condition));
            //url
            string url = "http://video.baidu.com/v?word=" + HttpUtility.UrlEncode(byteCondition) + "&pn="
                + (page - 1) * pageSize + "&rn=" + pageSize + "&ct=301989888&db=0&s=0";

            string result = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0";
                request.Timeout = 30000;
                WebResponse response = request.GetResponse();

                StreamReader reader = new StreamReader(response.GetResponseStream(), encoding);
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

            //found result count
            Match m1 = Regex.Match(result, "找到相关视频(?<v>[\\d,]+)个");
            // The count must appear as digits, with optional commas, between the two fixed
            // phrases; otherwise the table comes back empty.
            if (!m1.Success)
            {
                HttpContext.Current.Session["LastSearchResult"] = null;

                return dtResult;
            }
            // The count is stored as a digit string with commas removed, e.g. "1,234" becomes
            // "1234", so GetRecordCount can parse it later.
            HttpContext.Current.Session["LastSearchResult"] = m1.Groups["v"].Value.Replace(",", "");

            // Each result is a div with class x or x1, taken up to the first </div> after it.
            MatchCollection results = Regex.Matches(result, "<div class=x1?>(.|\\s)*?</div>",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);
            foreach (Match m in results)
            {
                // title, href and src each come from their first occurrence in the block. A block
                // lacking any of the three is skipped, while the paragraph is optional and
                // defaults to an empty string.
                m1 = Regex.Match(m.Value, "title=\"(?<v>.*?)\"", RegexOptions.IgnoreCase);
                if (!m1.Success)
                {
                    continue;
                }

                string title = m1.Groups["v"].Value;

                m1 = Regex.Match(m.Value, "href=\"(?<v>.*?)\"", RegexOptions.IgnoreCase);
                if (!m1.Success)
                {
                    continue;
                }

                string host = m1.Groups["v"].Value;

                m1 = Regex.Match(m.Value, "src=\"(?<v>.*?)\"", RegexOptions.IgnoreCase);
                if (!m1.Success)
                {
                    continue;
                }

                string videoUrl = m1.Groups["v"].Value;

                string abstractString = string.Empty;
                m1 = Regex.Match(m.Value, "<p>(?<v>.*?)</p>", RegexOptions.IgnoreCase);
                if (m1.Success)
                {
                    abstractString = m1.Groups["v"].Value;
                }

                DataRow dr = dtResult.NewRow();
                dr["P2084_3_16"] = title;
                dr["P2084_3_17"] = host;
                dr["P2084_3_18"] = videoUrl;
                dr["P2084_3_19"] = abstractString;
                dr["P2084_3_20"] = Regex.Replace(host, @"(^http://)|(/.*$)", "");
                dtResult.Rows.Add(dr);
            }

            // Clearing here makes GetRecordCount return 0 when the count phrase was found but no
            // block yielded a row.
            if (dtResult.Rows.Count == 0)
            {
                HttpContext.Current.Session["LastSearchResult"] = null;
            }

            return dtResult;
        }

        /// <summary>
        /// Follows the same steps and columns as ListBaidu, but for a different results page and
        /// different markup.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (string.IsNullOrEmpty(condition))
            {
                return null;
            }
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add("P2084_3_16", typeof(string));
            dtResult.Columns.Add("P2084_3_17", typeof(string));
            dtResult.Columns.Add("P2084_3_18", typeof(string));
            dtResult.Columns.Add("P2084_3_19", typeof(string));
            dtResult.Columns.Add("P2084_3_20", typeof(string));

            if (Lang == "UYG" && Manager.HasUyghurText(condition))
            {
                condition = Manager.Translate(condition, Lang, "UKY");
            }

            Encoding encoding = Encoding.GetEncoding(936);
            byte[] byteCondition = Encoding.Convert(Encoding.Unicode, encoding, Encoding.Unicode.GetBytes(condition));
            //url
            string url = "http://v.sogou.com/v?query=" + HttpUtility.UrlEncode(byteCondition) + "&page=" + page;

            string result = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.0";
                request.Timeout = 30000;
                WebResponse response = request.GetResponse();

                StreamReader reader = new StreamReader(response.GetResponseStream(), encoding);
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

            //found result count
            Match m1 = Regex.Match(result, "找到 (?<v>[\\d,]+) 个视频");
            if (!m1.Success)
            {
                HttpContext.Current.Session["LastSearchResult"] = null;

                return dtResult;
            }
            HttpContext.Current.Session["LastSearchResult"] = m1.Groups["v"].Value.Replace(",", "");

            // Results are li elements whose id is "result", optionally followed by an underscore,
            // then digits. Each ends at the first </li>.
            MatchCollection results = Regex.Matches(result, "<li id=\"result_?\\d+\"(.|\\s)*?</li>",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);
            foreach (Match m in results)
            {
                m1 = Regex.Match(m.Value, "title=\"(?<v>.*?)\"", RegexOptions.IgnoreCase);
                if (!m1.Success)
                {
                    continue;
                }

                string title = m1.Groups["v"].Value;

                m1 = Regex.Match(m.Value, "href=\"(?<v>.*?)\"", RegexOptions.IgnoreCase);
                if (!m1.Success)
                {
                    continue;
                }

                string host = m1.Groups["v"].Value;

                m1 = Regex.Match(m.Value, "src=\"(?<v>.*?)\"", RegexOptions.IgnoreCase);
                if (!m1.Success)
                {
                    continue;
                }

                string videoUrl = m1.Groups["v"].Value;

                string abstractString = string.Empty;
                // Here P2084_3_19 holds the text of the time span rather than a paragraph, and it
                // stays empty when the span is missing.
                m1 = Regex.Match(m.Value, "<span class=\"time\">(?<v>.*?)</span>", RegexOptions.IgnoreCase);
                if (m1.Success)
                {
                    abstractString = m1.Groups["v"].Value;
                }

                DataRow dr = dtResult.NewRow();
                dr["P2084_3_16"] = title;
                dr["P2084_3_17"] = host;
                dr["P2084_3_18"] = videoUrl;
                dr["P2084_3_19"] = abstractString;
                dr["P2084_3_20"] = Regex.Replace(host, @"(^http://)|(/.*$)", "");
                dtResult.Rows.Add(dr);
            }

            if (dtResult.Rows.Count == 0)
            {
                HttpContext.Current.Session["LastSearchResult"] = null;
            }

            return dtResult;
        }

        /// <summary>
        /// Ignores condition and reads only the session value left by whichever List or ListBaidu
        /// call ran last, clamped to int.MaxValue. A null value gives 0.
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
