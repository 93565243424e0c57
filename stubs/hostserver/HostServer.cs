// Stand-in: a hosting server (the agent the Host module commands over HTTP at http://{server address}:{port}/).
// It does not touch IIS or any machine: it answers ?Object=..&Operation=.. and keeps what it is told
// (settings, app pools, sites) in memory and in {folder}/hostserver.xml; GET /?Object=State gives that back.
// ?Object=Agent&Operation=CheckExpired&Url={ServiceUrl handler URL}&LastTime=.. calls back ServiceUrl as the
// agent would: ListExpiredHost, then DeleteFromIIS for each expired site, with the agent's User-Agent token.
// Start: mono HostServer.exe [port, default 8888] [folder]; in a test, HostServer.Start(port, folder).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;

namespace QuanoRen.HostServer
{
    public class HostServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _sync = new object();
        private readonly string _file;

        public Dictionary<string, string> Settings = new Dictionary<string, string>();
        public Dictionary<string, Dictionary<string, string>> AppPools = new Dictionary<string, Dictionary<string, string>>();
        public Dictionary<string, Dictionary<string, string>> Sites = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>Each call as "Object Operation", with the User-Agent token it came with.</summary>
        public List<KeyValuePair<string, string>> Calls = new List<KeyValuePair<string, string>>();

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8888;
            Start(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine("hosting-server stand-in on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HostServer Start(int port, string folder)
        {
            return new HostServer(port, folder);
        }

        private HostServer(int port, string folder)
        {
            if (folder != null)
            {
                Directory.CreateDirectory(folder);
                _file = Path.Combine(folder, "hostserver.xml");
            }
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            try { context = _listener.EndGetContext(ar); }
            catch (Exception) { return; }
            _listener.BeginGetContext(OnRequest, null);
            string reply;
            try
            {
                NameValueCollection form = new NameValueCollection();
                if (context.Request.HasEntityBody)
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        form = HttpUtility.ParseQueryString(reader.ReadToEnd(), Encoding.UTF8);
                lock (_sync) reply = Handle(context.Request.QueryString, form, context.Request.UserAgent);
            }
            catch (Exception e)
            {
                reply = "lang_" + e.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Handle(NameValueCollection query, NameValueCollection form, string userAgent)
        {
            string obj = query["Object"], operation = query["Operation"];
            if (obj == "State") return ToXml();
            if (obj == "Agent" && operation == "CheckExpired") return CheckExpired(query["Url"], query["LastTime"]);
            Calls.Add(new KeyValuePair<string, string>(obj + " " + operation, userAgent));
            if (obj == "Config" && operation == "SetBasicSettings")
            {
                foreach (string key in form.AllKeys) Settings[key] = form[key];
            }
            else if (obj == "AppPool")
            {
                string name = query["Name"] ?? form["P1900_3_49"];
                if (operation == "Delete") AppPools.Remove(name);
                else
                {
                    if (operation == "Add" || !AppPools.ContainsKey(name)) AppPools[name] = new Dictionary<string, string>();
                    Dictionary<string, string> pool = AppPools[name];
                    foreach (string key in form.AllKeys) pool[key] = form[key];
                    if (form["P1900_3_49"] != null && form["P1900_3_49"] != name)
                    {
                        AppPools.Remove(name);
                        AppPools[form["P1900_3_49"]] = pool;
                    }
                }
            }
            else if (obj == "Host")
            {
                string id = query["P1900_10_189"] ?? form["P1900_10_189"] ?? "0";
                if (operation == "Delete") Sites.Remove(id);
                else
                {
                    if (!Sites.ContainsKey(id)) Sites[id] = new Dictionary<string, string>();
                    Dictionary<string, string> site = Sites[id];
                    foreach (string key in form.AllKeys) site[key] = form[key];
                    site["Operation"] = operation;
                    site["State"] = operation == "Stop" ? "Stopped" : "Started";
                }
            }
            else throw new Exception("header_param");
            Save();
            return "ok";
        }

        /// <summary>What the agent does on its expiration check: list the expired hosts, take each out of IIS, tell the site.</summary>
        private string CheckExpired(string url, string lastTime)
        {
            string token = Token();
            string list = Get(url + "&Operation=ListExpiredHost&LastTime=" + HttpUtility.UrlEncode(lastTime ?? DateTime.Now.AddYears(-10).ToString("yyyy-MM-dd HH:mm:ss")), token);
            int count = 0;
            foreach (Match m in Regex.Matches(list, @"<P1900_10_189>(\d+)</P1900_10_189>"))
            {
                string id = m.Groups[1].Value;
                if (Sites.ContainsKey(id)) Sites[id]["State"] = "DeletedFromIIS";
                Get(url + "&Operation=DeleteFromIIS&ID=" + id, token);
                count++;
            }
            Save();
            return count.ToString();
        }

        /// <summary>The agent's User-Agent token: Base64(MD5(the machine's address + the password the site sent)).</summary>
        public string Token()
        {
            string password;
            Settings.TryGetValue("P1900_1_12", out password);
            using (MD5 md5 = MD5.Create())
                return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(Dns.GetHostAddresses("")[0].ToString() + password)));
        }

        private static string Get(string url, string userAgent)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = userAgent;
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public string ToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("HostServer");
            doc.AppendChild(root);
            Append(root, "Settings", "Setting", new Dictionary<string, Dictionary<string, string>> { { "", Settings } });
            Append(root, "AppPools", "AppPool", AppPools);
            Append(root, "Sites", "Site", Sites);
            XmlElement calls = doc.CreateElement("Calls");
            root.AppendChild(calls);
            foreach (KeyValuePair<string, string> call in Calls)
            {
                XmlElement e = doc.CreateElement("Call");
                e.SetAttribute("UserAgent", call.Value ?? "");
                e.InnerText = call.Key;
                calls.AppendChild(e);
            }
            return doc.OuterXml;
        }

        private static void Append(XmlElement root, string name, string itemName, Dictionary<string, Dictionary<string, string>> items)
        {
            XmlElement list = root.OwnerDocument.CreateElement(name);
            root.AppendChild(list);
            foreach (KeyValuePair<string, Dictionary<string, string>> item in items)
            {
                XmlElement e = root.OwnerDocument.CreateElement(itemName);
                if (item.Key != "") e.SetAttribute("Key", item.Key);
                foreach (KeyValuePair<string, string> pair in item.Value)
                {
                    XmlElement field = root.OwnerDocument.CreateElement(XmlConvert.EncodeLocalName(pair.Key));
                    field.InnerText = pair.Value ?? "";
                    e.AppendChild(field);
                }
                list.AppendChild(e);
            }
        }

        private void Save()
        {
            if (_file != null) File.WriteAllText(_file, ToXml());
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
