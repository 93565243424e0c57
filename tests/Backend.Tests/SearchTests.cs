/*
 * Runs the search objects that Manager creates against a local Python stub acting as the HTTP
 * proxy, and checks the rows and column values that each kind of search returns. SearchEngine is
 * an xUnit class fixture shared by every test in the class. It starts the stub on a free loopback
 * port and points the process-wide default proxy at it. Each test's constructor points the proxy
 * back at the stub, because one test aims it at an unused port. Each test also gets its own
 * TestSite, which supplies the site root and a signed-in session.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using QuanoRen;
using QuanoRen.SearchModule.Interface;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The search-engine stand-in (stubs/searchengine), reached as the site's proxy on 127.0.0.1.</summary>
    public sealed class SearchEngine : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// Captured by the field initializer, which runs before the constructor body calls Use, so
        /// Dispose can put back the proxy the process had before the stub.
        /// </summary>
        private readonly IWebProxy previous = WebRequest.DefaultWebProxy;

        public SearchEngine()
        {
            // The port is chosen first because it is both the script's command-line argument and
            // part of the proxy address.
            Port = FreePort();
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(TestSite.RepoRoot, "stubs", "searchengine", "engine.py") + "\" " + Port)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Blocks until the script writes its first line of standard output, so no search is
            // sent before then; the line itself is discarded.
            process.StandardOutput.ReadLine();
            // Reading standard error asynchronously into an empty handler keeps draining it, so a
            // full redirected pipe cannot stall the script.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            Use(Port);
        }

        public int Port { get; private set; }

        public static int FreePort()
        {
            // Port 0 makes the OS pick an unused loopback port; the listener is stopped at once
            // and only the number is returned for the caller to bind.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static void Use(int port) { WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port); }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = previous;
            // Kill followed by WaitForExit means the process has ended by the time the fixture is
            // disposed.
            process.Kill();
            process.WaitForExit();
        }
    }

    public class SearchTests : IDisposable, IClassFixture<SearchEngine>
    {
        private readonly TestSite site = new TestSite();
        private readonly SearchEngine engine;

        /// <summary>
        /// xUnit builds a new instance for each test, so this re-aims the proxy at the stub before
        /// every test, undoing the unused port set by the silent-engine test.
        /// </summary>
        public SearchTests(SearchEngine engine) { this.engine = engine; SearchEngine.Use(engine.Port); }

        public void Dispose() { site.Dispose(); }

        /// <summary>
        /// Builds a search object by name through Manager.CreateObject and casts it; if the object
        /// does not implement T, the cast throws InvalidCastException.
        /// </summary>
        private static T Obj<T>(string name, string lang = "en") => (T)new Manager().CreateObject(name, 12, lang, true);

        [Fact]
        public void WebSearchPagesResultsAndCount()
        {
            IWeb web = Obj<IWeb>("Web");
            // There are 13 matches and the page size is 10, so page 1 holds rows 1 to 10 and page
            // 2 the remaining 13 − 10 = 3, which the second-page title check confirms.
            DataTable first = web.List(1, 10, "xinjiang", null);
            Assert.Equal(10, first.Rows.Count);
            Assert.Equal(13, web.GetRecordCount("xinjiang"));
            DataRow r = first.Rows[0];
            Assert.Equal("Xinjiang travel guide", r["P2084_1_1"]);
            Assert.Equal("http://travel.example.com/xinjiang/", r["P2084_1_2"]);
            Assert.Equal("Plan a trip to Xinjiang: Urumqi, Turpan, Kashgar and the Tianshan mountains.", r["P2084_1_3"]);
            Assert.Equal("18k", r["P2084_1_4"]);
            DataTable second = web.List(2, 10, "xinjiang", null);
            Assert.Equal(new[] { "Ili valley", "Kanas lake", "Bayanbulak grassland" }, Titles(second, "P2084_1_1"));
            // a page below 1 asks for the first page, not a negative start
            Assert.Equal(Titles(first, "P2084_1_1"), Titles(web.List(-1, 10, "xinjiang", null), "P2084_1_1"));
            // A different query returns a different single result, which shows the query text
            // reaches the engine.
            Assert.Equal(new[] { "SQLite in practice" }, Titles(web.List(1, 10, "sqlite", null), "P2084_1_1"));
        }

        [Fact]
        public void ImageSearchGivesUrlPageSizeAndThumbnail()
        {
            IImage image = Obj<IImage>("Image");
            DataTable t = image.List(1, 20, "kashgar", null);
            Assert.Equal(2, image.GetRecordCount("kashgar"));
            Assert.Equal(2, t.Rows.Count);
            DataRow r = t.Rows[0];
            Assert.Equal("Id Kah mosque at dusk", r["P2084_2_5"]);
            Assert.Equal("http://heritage.example.org/kashgar/old-town", r["P2084_2_6"]);
            Assert.Equal("http://img.example.com/photos/idkah-dusk.jpg", r["P2084_2_7"]);
            Assert.Equal(new object[] { "600", "800", "94", "tb7Kq2", "107", "143", "jpg", "heritage.example.org" },
                new[] { r["P2084_2_8"], r["P2084_2_9"], r["P2084_2_10"], r["P2084_2_11"], r["P2084_2_12"], r["P2084_2_13"], r["P2084_2_14"], r["P2084_2_15"] });
            // A page size of 1 caps the table at one row even though the count is two.
            Assert.Single(image.List(1, 1, "kashgar", null).Rows);
        }

        [Fact]
        public void MusicSearchGivesSongsAndPlayerScript()
        {
            IMusic music = Obj<IMusic>("Music");
            DataTable t = music.List(1, 20, "王洛宾", null);
            Assert.Equal(2, music.GetRecordCount("王洛宾"));
            Assert.Equal(new[] { "达坂城的姑娘", "掀起你的盖头来" }, Titles(t, "P2084_4_21"));
            DataRow r = t.Rows[0];
            Assert.Equal(new object[] { "王洛宾", "新疆民歌", "2.9 M", "03:10" }, new[] { r["P2084_4_22"], r["P2084_4_23"], r["P2084_4_25"], r["P2084_4_26"] });
            // A value missing from the second song comes back as an empty string rather than
            // DBNull.
            Assert.Equal("", t.Rows[1]["P2084_4_23"]);
            // GetUrl takes a row's P2084_4_24 value and returns script text that carries the audio
            // address.
            string script = music.GetUrl(r["P2084_4_24"].ToString());
            Assert.StartsWith("function G(", script);
            Assert.Contains("http://mp3.example.com/xinjiang/dabancheng.mp3", script);
            Assert.EndsWith("disUrl();", script);
        }

        [Fact]
        public void VideoSearchFromBothEngines()
        {
            IVideo video = Obj<IVideo>("Video");
            // List and ListBaidu query two different engines and fill the same column names, but
            // with different content, such as a duration or a description in P2084_3_19.
            DataTable sogou = video.List(1, 10, "新疆", null);
            Assert.Equal(new[] { "新疆天山风光", "吐鲁番葡萄沟" }, Titles(sogou, "P2084_3_16"));
            Assert.Equal(new object[] { "http://tv.example.cn/show/tianshan", "http://tv.example.cn/pic/tianshan.jpg", "05:31", "tv.example.cn" },
                new[] { sogou.Rows[0]["P2084_3_17"], sogou.Rows[0]["P2084_3_18"], sogou.Rows[0]["P2084_3_19"], sogou.Rows[0]["P2084_3_20"] });
            DataTable baidu = video.ListBaidu(1, 10, "xinjiang", null);
            Assert.Equal(4, video.GetRecordCount("xinjiang"));
            Assert.Equal(4, baidu.Rows.Count);
            Assert.Equal("A walk through the lanes of Kashgar, Xinjiang.", baidu.Rows[0]["P2084_3_19"]);
            // Uyghur script is sent in its Latin form
            Assert.Equal(new[] { "Dolan muqam performance" }, Titles(Obj<IVideo>("Video", "UYG").ListBaidu(1, 10, "دولان", null), "P2084_3_16"));
        }

        [Fact]
        public void EmptyQueryAndSilentEngineGiveNothing()
        {
            IWeb web = Obj<IWeb>("Web");
            // An empty or null query gives a null table, not an empty one.
            Assert.Null(web.List(1, 10, "", null));
            Assert.Null(Obj<IMusic>("Music").List(1, 10, null, null));
            // Each GetRecordCount(null) reports the total of the latest list call: 0 after the
            // query with no match, and 13 after repeating the matching query.
            web.List(1, 10, "xinjiang", null);
            Assert.Empty(web.List(1, 10, "nothing-matches-this", null).Rows);
            Assert.Equal(0, web.GetRecordCount(null));
            web.List(1, 10, "xinjiang", null);
            Assert.Equal(13, web.GetRecordCount(null));
            // Aims the proxy at a freshly chosen port with nothing listening, so the next search
            // cannot connect.
            SearchEngine.Use(SearchEngine.FreePort());
            DataTable t = Obj<IVideo>("Video").ListBaidu(1, 10, "xinjiang", null);
            // A failed search still yields a table with its 5 columns and no rows.
            Assert.Empty(t.Rows);
            Assert.Equal(5, t.Columns.Count);
            // The count read through the Web object drops to 0 after the Video search failed, so
            // the last count is shared across search objects.
            Assert.Equal(0, web.GetRecordCount(null));
        }

        private static string[] Titles(DataTable t, string column)
        {
            // Each row's column is read as text; a DBNull cell gives an empty string.
            string[] titles = new string[t.Rows.Count];
            for (int i = 0; i < titles.Length; i++) titles[i] = t.Rows[i][column].ToString();
            return titles;
        }
    }
}
