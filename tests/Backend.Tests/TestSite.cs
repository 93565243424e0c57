// Test helper: a fresh sample site (SQLite file built from the system schema and every part's
// schema.sql) and calls through the service handler, as a browser or curl makes them.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;
using Mono.Data.Sqlite;
using QuanoRen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// Each instance makes a new temporary site folder and points the static Manager.SiteRoot and
    /// HttpContext.Current at it, so only one site is live at a time. The assembly runs tests one
    /// after another for this reason. Dispose clears both and deletes the folder.
    /// </summary>
    public sealed class TestSite : IDisposable
    {
        /// <summary>
        /// Walks up from the test binaries' folder to the first folder holding Backend.sln; if none
        /// is found this is null and the Path.Combine calls that use it throw.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();

        /// <summary>The sample site's player (000_system.sql): an .asx play list naming the item and its address.</summary>
        public const string SamplePlayer = "00000035-0000-0000-0000-000000000001";

        /// <summary>
        /// Runs once, before the first TestSite is built; the reflection call throws if HttpRequest
        /// has no such private static field.
        /// </summary>
        static TestSite()
        {
            // the site's web.config sets requestValidationMode 2.0 (the admin posts templates and code); the test host reads no web.config
            typeof(HttpRequest).GetField("validateRequestNewMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            // the application paths a web host gives its domain, which System.Web reads (cookies, configuration)
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // Set to the temp folder, not to a site root, because this runs once per process while
            // each TestSite makes its own Root.
            AppDomain.CurrentDomain.SetData(".appPath", Path.GetTempPath());
        }

        public TestSite() : this(true) { }

        public TestSite(bool signIn)
        {
            UserAgent = "curl/7.88";
            // A new GUID in "N" form (32 hex digits, no dashes) gives every instance its own
            // folder.
            Root = Path.Combine(Path.GetTempPath(), "backend-test-" + Guid.NewGuid().ToString("N"));
            string schema = Path.Combine(Root, "App_Data", "schema");
            Directory.CreateDirectory(schema);
            File.Copy(Path.Combine(RepoRoot, "stubs", "site", "App_Data", "schema", "000_system.sql"), Path.Combine(schema, "000_system.sql"));
            // Only top-level folders of the repository whose names start with 0 are scanned; a
            // folder named 0abc with a schema.sql contributes 0abc.sql.
            foreach (string part in Directory.GetDirectories(RepoRoot, "0*"))
            {
                string file = Path.Combine(part, "schema.sql");
                if (File.Exists(file)) File.Copy(file, Path.Combine(schema, Path.GetFileName(part) + ".sql"), true);
            }
            // FakeRequest reads this static at call time for its file paths and MapPath.
            Manager.SiteRoot = Root;
            // one browser session for the whole site; direct calls between requests see it too
            Session = new HttpSessionStateContainer(Guid.NewGuid().ToString("N"), new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
                20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            // A blank GET context carrying the shared session, so Manager calls made outside Call
            // still find an HttpContext.
            HttpContext.Current = NewContext(new FakeRequest("", null, null));
            new Manager().Logout();
            // Signs in through the real login request; if the reply is not 200 the constructor
            // throws and the test fails before its body runs.
            if (signIn) Assert.Equal(200, Call("Operation=Login", Form("Name", "admin", "Password", "admin")).Status);
        }

        public string Root { get; private set; }
        public HttpSessionStateContainer Session { get; private set; }

        /// <summary>The User-Agent the calls send, as curl does.</summary>
        public string UserAgent { get; set; }
        /// <summary>
        /// Every read builds a new Manager, so the site holds no Manager instance of its own.
        /// </summary>
        public Manager Manager { get { return new Manager(); } }

        public string MapPath(string path) { return Manager.MapPath(path); }

        /// <summary>Signs in a user of the sample Editors role, granted only the "Object:Operation" grants on the instance.</summary>
        public void SignInEditor(bool selfLimited, int instance, params string[] grants)
        {
            // One INSERT into O2131_30 per grant, reusing a single command. With no grants, no
            // rows are written but the sign-in still happens.
            using (SqliteConnection connection = Database.Open())
            using (SqliteCommand command = connection.CreateCommand())
                foreach (string grant in grants)
                {
                    // Each grant splits on ':' into its two values, and a grant without ':' throws
                    // IndexOutOfRangeException. x12 renders the instance as 12 lowercase hex
                    // digits, so 255 becomes 0000000000ff.
                    command.CommandText = "INSERT INTO O2131_30 VALUES ('" + Guid.NewGuid() + "', '00000002-0000-0000-0000-000000000002', '00000003-0000-0000-0000-"
                        + instance.ToString("x12") + "', '" + grant.Split(':')[0] + "', '" + grant.Split(':')[1] + "', NULL)";
                    command.ExecuteNonQuery();
                }
            // bool.ToString writes HasSelfLimitation as "True" or "False".
            Manager.Login(new Dictionary<string, string> { { "ID", "00000001-0000-0000-0000-000000000002" }, { "Name", "editor" },
                { "RoleID", "00000002-0000-0000-0000-000000000002" }, { "Namespace", "QuanoRen.SystemModule" }, { "HasSelfLimitation", selfLimited.ToString() } }, 0);
        }

        /// <summary>True where first stands in text, before second.</summary>
        public static bool InOrder(string text, string first, string second)
        {
            int i = text.IndexOf(first);
            // The second string is searched from the start of the text. With text "b a b", first
            // "a" and second "b", i is 2 but the second index is 0, so the result is false. A
            // missing second string gives -1 and also false.
            return i >= 0 && i < text.IndexOf(second);
        }

        public static NameValueCollection Form(params string[] pairs)
        {
            NameValueCollection form = new NameValueCollection();
            // Reads pairs as key then value; an odd trailing key is dropped, so ("a", "1", "b")
            // yields only a=1.
            for (int i = 0; i + 1 < pairs.Length; i += 2) form.Add(pairs[i], pairs[i + 1]);
            return form;
        }

        /// <summary>GET (no form) or POST (form) /Service.ashx?query through the service handler.</summary>
        public Reply Call(string query, NameValueCollection form = null)
        {
            byte[] body = null;
            string type = null;
            // A non-null but empty form gives an empty, non-null body, which FakeRequest still
            // reports as POST.
            if (form != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string key in form.AllKeys)
                    sb.Append((sb.Length > 0 ? "&" : "") + HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(form[key]));
                body = Encoding.UTF8.GetBytes(sb.ToString());
                type = "application/x-www-form-urlencoded";
            }
            return Send(query, body, type);
        }

        /// <summary>A multipart POST of one file, as an upload form sends it.</summary>
        public Reply Upload(string query, string field, string fileName, byte[] content)
        {
            // A GUID in the boundary keeps it from appearing inside the file bytes.
            string boundary = "----backend" + Guid.NewGuid().ToString("N");
            MemoryStream ms = new MemoryStream();
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field
                + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            ms.Write(head, 0, head.Length);
            ms.Write(content, 0, content.Length);
            // The closing delimiter is the boundary followed by "--", which ends the single part.
            ms.Write(tail, 0, tail.Length);
            return Send(query, ms.ToArray(), "multipart/form-data; boundary=" + boundary);
        }

        private Reply Send(string query, byte[] body, string contentType)
        {
            FakeRequest request = new FakeRequest(query, body, contentType);
            request.UserAgent = UserAgent;
            HttpContext context = NewContext(request);
            HttpContext previous = HttpContext.Current;
            // Swapped in for the handler's run and put back in the finally block, even when the
            // handler throws, so direct calls afterwards see the site's base context again.
            HttpContext.Current = context;
            try
            {
                new ServiceHandler().ProcessRequest(context);
                // Flush pushes the buffered response into FakeRequest.SendResponseFromMemory;
                // without it, Output could miss the body.
                context.Response.Flush();
                // The status is read from HttpResponse because FakeRequest discards the status it
                // is sent.
                return new Reply(context.Response.StatusCode, request.Output);
            }
            finally
            {
                HttpContext.Current = previous;
            }
        }

        private HttpContext NewContext(FakeRequest request)
        {
            HttpContext context = new HttpContext(request);
            // Every request gets the same session container, which is how a login survives from
            // one call to the next.
            SessionStateUtility.AddHttpSessionStateToContext(context, Session);
            return context;
        }

        public void Dispose()
        {
            new Manager().Logout();
            HttpContext.Current = null;
            // An IOException, such as a file still held open, leaves the folder behind rather than
            // failing the test; other exceptions still propagate.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        private static string FindRepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "Backend.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    public sealed class Reply
    {
        public Reply(int status, string body)
        {
            Status = status;
            Body = body;
        }

        public int Status { get; private set; }
        public string Body { get; private set; }

        /// <summary>
        /// Gives assertion messages the status and body together, for example "200 ...".
        /// </summary>
        public override string ToString() { return Status + " " + Body; }
    }

    /// <summary>The request the handler sees: a GET or POST to /Service.ashx.</summary>
    internal sealed class FakeRequest : HttpWorkerRequest
    {
        private readonly string _query;
        private readonly byte[] _body;
        private readonly string _contentType;
        private readonly MemoryStream _output = new MemoryStream();
        /// <summary>
        /// Set by TestSite.Send before the context is built, and returned as the User-Agent header.
        /// </summary>
        public string UserAgent;

        public FakeRequest(string query, byte[] body, string contentType)
        {
            _query = query;
            _body = body;
            _contentType = contentType;
        }

        /// <summary>
        /// The path is fixed; only the query string differs between calls.
        /// </summary>
        public override string GetUriPath() { return "/Service.ashx"; }
        public override string GetQueryString() { return _query; }
        public override string GetRawUrl() { return "/Service.ashx?" + _query; }
        /// <summary>
        /// The method depends only on whether a body exists, not on its length.
        /// </summary>
        public override string GetHttpVerbName() { return _body == null ? "GET" : "POST"; }
        public override string GetHttpVersion() { return "HTTP/1.0"; }
        public override string GetRemoteAddress() { return "127.0.0.1"; }
        public override int GetRemotePort() { return 50000; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override int GetLocalPort() { return 8080; }
        public override string GetServerName() { return "localhost"; }
        public override string GetFilePath() { return "/Service.ashx"; }
        public override string GetFilePathTranslated() { return Path.Combine(Manager.SiteRoot, "Service.ashx"); }
        public override string GetAppPath() { return "/"; }
        public override string GetAppPathTranslated() { return Manager.SiteRoot; }
        /// <summary>
        /// All leading '~' and '/' characters are stripped, so "~/App_Data/x" maps to
        /// SiteRoot/App_Data/x and null maps to SiteRoot itself.
        /// </summary>
        public override string MapPath(string virtualPath) { return Path.Combine(Manager.SiteRoot, (virtualPath ?? "").TrimStart('~', '/')); }
        public override byte[] GetPreloadedEntityBody() { return _body; }
        /// <summary>
        /// The whole body is handed over at once through GetPreloadedEntityBody, so no streamed
        /// read of the body is needed.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }

        public override string GetKnownRequestHeader(int index)
        {
            if (index == HeaderContentType) return _contentType;
            // A GET has no Content-Length header; a POST gives its byte count in decimal.
            if (index == HeaderContentLength) return _body == null ? null : _body.Length.ToString();
            if (index == HeaderHost) return "localhost:8080";
            if (index == HeaderUserAgent) return UserAgent;
            return null;
        }

        /// <summary>
        /// Status and headers are dropped; callers read them from HttpResponse instead.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription) { }
        public override void SendKnownResponseHeader(int index, string value) { }
        public override void SendUnknownResponseHeader(string name, string value) { }
        /// <summary>
        /// Decodes every byte written so far as UTF-8 on each read.
        /// </summary>
        public string Output { get { return Encoding.UTF8.GetString(_output.ToArray()); } }
        public override void SendResponseFromMemory(byte[] data, int length) { _output.Write(data, 0, length); }
        /// <summary>
        /// File responses write nothing, so Output holds only what was sent from memory.
        /// </summary>
        public override void SendResponseFromFile(string filename, long offset, long length) { }
        public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest() { }
    }
}
