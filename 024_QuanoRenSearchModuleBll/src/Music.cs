/*
 * Searches for music by fetching a results page in code page 936 and scraping its table rows into
 * a DataTable of song name, artist, album, size, duration and a play-link query string. The page's
 * reported total goes into the session for GetRecordCount. GetUrl takes a play-link query string
 * from a row, fetches a second page and returns a script block found in it. When Lang is "UYG" and
 * the condition holds Uyghur text, the condition is first converted with Manager.Translate before
 * encoding.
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
    public class Music : ObjectBase, IMusic
    {
        public Music(int instanceID, string lang, bool checkRight, string database)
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
            // Column P2084_4_24 is added last but holds the play-link query string. Values are
            // tied to columns by name, not by position.
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add("P2084_4_21", typeof(string));
            dtResult.Columns.Add("P2084_4_22", typeof(string));
            dtResult.Columns.Add("P2084_4_23", typeof(string));
            dtResult.Columns.Add("P2084_4_25", typeof(string));
            dtResult.Columns.Add("P2084_4_26", typeof(string));
            dtResult.Columns.Add("P2084_4_24", typeof(string));

            if (Lang == "UYG" && Manager.HasUyghurText(condition))
            {
                condition = Manager.Translate(condition, Lang, "UKY");
            }

            // The query is converted from UTF-16 to code page 936 bytes, and UrlEncode
            // percent-escapes those bytes. The same code page decodes the response.
            Encoding encoding = Encoding.GetEncoding(936);
            byte[] byteCondition = Encoding.Convert(Encoding.Unicode, encoding, Encoding.Unicode.GetBytes(condition));
            //url
            string url = "http://mp3.baidu.com/m?word=" + HttpUtility.UrlEncode(byteCondition) + "&pn="
                + (page - 1) * pageSize + "&rn=" + pageSize + "&f=ms&tn=baidump3&ct=134217728&lf=&lm=-1";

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
            Match m1 = Regex.Match(result, "找到相关结果约?(?<v>[\\d,]+)");
            if (!m1.Success)
            {
                HttpContext.Current.Session["LastSearchResult"] = null;

                return dtResult;
            }
            HttpContext.Current.Session["LastSearchResult"] = m1.Groups["v"].Value.Replace(",", "");

            // Each item runs from an "<!-- item N-->" marker to the first following </tr>. Its
            // cells are then matched separately with Singleline so they can span lines.
            MatchCollection results = Regex.Matches(result, "<!-- item \\d+-->\\s*<tr.*>(.|\\s)*?</tr>",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            foreach (Match m in results)
            {
                MatchCollection tds = Regex.Matches(m.Value, "<td[^>]*>.*?</td>",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
                // Rows with fewer than eight cells are skipped. Cells 1 to 4, 6 and 7 are read,
                // and cells 0 and 5 are not.
                if (tds.Count < 8)
                {
                    continue;
                }

                string name = Regex.Replace(tds[1].Value, "<.*?>", "");
                string artist = Regex.Replace(tds[2].Value, @"(<.*?>)|(&nbsp;)", "");
                string albumn = Regex.Replace(tds[3].Value, @"(<.*?>)|(&nbsp;)", "");
                //playUrls
                m1 = Regex.Match(tds[4].Value, @"\?.*?(?="")",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (!m1.Success)
                {
                    continue;
                }

                string playUrls = m1.Value;

                string size = Regex.Replace(tds[6].Value, @"(<.*?>)|(&nbsp;)", "");
                string time = Regex.Replace(tds[7].Value, @"(<.*?>)|(&nbsp;)", "");

                DataRow dr = dtResult.NewRow();
                dr["P2084_4_21"] = name;
                dr["P2084_4_22"] = artist;
                dr["P2084_4_23"] = albumn;
                dr["P2084_4_25"] = size;
                dr["P2084_4_26"] = time;
                dr["P2084_4_24"] = playUrls;
                dtResult.Rows.Add(dr);
            }

            if (dtResult.Rows.Count == 0)
            {
                HttpContext.Current.Session["LastSearchResult"] = null;
            }

            return dtResult;
        }

        /// <summary>
        /// Same session read as the other search classes. It ignores condition and returns 0 when
        /// List found nothing.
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

        /// <summary>
        /// Expects the '?'-prefixed value from column P2084_4_24 and appends it to the base path,
        /// with every "baidumt" in it replaced by "baidumtold". Network errors are not caught here
        /// and reach the caller.
        /// </summary>
        public string GetUrl(string query)
        {
            Encoding encoding = Encoding.GetEncoding(936);

            string url = "http://box.zhangmen.baidu.com/m" + query.Replace("baidumt", "baidumtold");

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0";
            request.Timeout = 30000;
            WebResponse response = request.GetResponse();

            StreamReader reader = new StreamReader(response.GetResponseStream(), encoding);
            string result = reader.ReadToEnd();
            reader.Close();

            reader = null;
            request = null;
            response = null;

            // Returns the text from "function G(" through the first "disUrl();" after it, or an
            // empty string when the page has no such block.
            Match m = Regex.Match(result, "function G\\((.|\\s)*?disUrl\\(\\);",
                 RegexOptions.IgnoreCase | RegexOptions.Compiled);

            if (m.Success)
            {
                return m.Value;
            }

            return string.Empty;
        }
    }
}
