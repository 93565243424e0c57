/*
 * Exercises the music module of instance 10 end to end. Each test posts query strings and forms to
 * a fresh TestSite, then reads results back from XML reply bodies, from the file system, or from
 * BLL objects called by reflection. Ok builds every request from the shared prefix and fails the
 * test on any non-200 status. List, Value and Rows then pick rows and column text out of List
 * replies with regular expressions. Because xUnit builds a new MusicTests for each test and
 * Dispose releases its site, every test starts with empty tables, so the first record added is
 * expected to get inner ID 1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using QuanoRen;
using Xunit;

namespace Backend.Tests
{
    public class MusicTests : IDisposable
    {
        /// <summary>
        /// Every URL starts with this prefix for instance 10 in English. It ends with an ampersand
        /// so Object can follow directly, while extra query text passed to Ok must bring its own
        /// leading ampersand.
        /// </summary>
        private const string Q = "InstanceID=10&Lang=en&";
        private readonly TestSite site = new TestSite();

        public void Dispose() { site.Dispose(); }

        /// <summary>
        /// Posts the flat name/value pairs in form when any are given and sends a plain request
        /// otherwise, then asserts status 200 with the object, operation and reply in the failure
        /// message. The reply is returned so tests can read the body, which for Add is the new
        /// record's Guid, as the GetInnerIDFromGuid checks show.
        /// </summary>
        private Reply Ok(string obj, string op, string query = "", params string[] form)
        {
            string url = Q + "Object=" + obj + "&Operation=" + op + query;
            Reply r = form.Length > 0 ? site.Call(url, TestSite.Form(form)) : site.Call(url);
            Assert.True(r.Status == 200, obj + "." + op + ": " + r);
            return r;
        }

        private Reply List(string obj, string condition)
        {
            // The condition is escaped with Uri.EscapeDataString so the spaces, quotes and equals
            // signs in it, as in "P1999_10_194=true AND P1999_10_195=true", reach the handler as
            // one parameter value.
            return Ok(obj, "List", "&Condition=" + Uri.EscapeDataString(condition));
        }

        private static string Value(Reply r, string column)
        {
            // Returns the text of the first element with this name, so on a List reply it reads
            // the first row only. The pattern [^<]* keeps the match inside one element, and null
            // comes back when the column is absent from the body.
            Match m = Regex.Match(r.Body, "<" + column + ">([^<]*)</" + column + ">");
            return m.Success ? m.Groups[1].Value : null;
        }

        private object Invoke(string obj, string method, params object[] args)
        {
            // Creates the named BLL object for instance 10 in English and calls a public method on
            // it by name. The cast to IDisposable throws if the object is not disposable,
            // GetMethod throws on an overloaded name and returns null for a missing one, and
            // exceptions raised by the method arrive wrapped in TargetInvocationException.
            object bll = site.Manager.CreateObject(obj, 10, "en", true);
            using ((IDisposable)bll) return bll.GetType().GetMethod(method).Invoke(bll, args);
        }

        /// <summary>
        /// Counts rows by counting opening Row tags in the body, so an empty List reply gives 0.
        /// </summary>
        private static int Rows(Reply r) { return Regex.Matches(r.Body, "<Row>").Count; }

        private string Upload(string obj, string op, string query, string file, byte[] content = null)
        {
            // Without explicit content a blank 40 by 30 PNG is generated, so picture operations
            // such as thumbnail creation receive a real image.
            if (content == null)
                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(40, 30))
                using (MemoryStream ms = new MemoryStream())
                {
                    bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    content = ms.ToArray();
                }
            // The reply body is the stored site-relative path. The assertion maps it to disk and
            // requires the file to exist, and the path is returned so tests can compare it with
            // the record's columns.
            Reply r = site.Upload(Q + "Object=" + obj + "&Operation=" + op + query, "File", file, content);
            Assert.True(r.Status == 200 && File.Exists(site.MapPath(r.Body)), op + ": " + r);
            return r.Body;
        }

        [Fact]
        public void Songs_AreManagedAndCounted()
        {
            // Both songs are added recommended and held, and the first one gets inner ID 1, which
            // every later ID=1 call depends on.
            string guid = Ok("Music", "Add", "", "Name", "Song", "IsRecommended", "true", "IsHeld", "true").Body;
            Ok("Music", "Add", "", "Name", "Other", "IsRecommended", "true", "IsHeld", "true");
            Assert.Equal("1", Ok("Music", "GetInnerIDFromGuid", "&ID=" + guid).Body);
            Ok("Music", "Modify", "&ID=1", "Name", "Song One");
            foreach (string op in new[] { "Check", "Recycle" }) Ok("Music", op, "&ID=1");
            Assert.Equal(1, Rows(List("Music", "P1999_10_194=true AND P1999_10_195=true")));
            foreach (string op in new[] { "UnCheck", "Recover", "UnRecommend", "UnHold" }) Ok("Music", op, "&ID=1");
            // After the four reversing operations on song 1, no row is expected to match either
            // condition of this query.
            Assert.Equal(0, Rows(List("Music", "P1999_10_194=true OR P1999_10_195=true")));
            // P1999_10_172 is read back as the inner ID, the same column the later Name check
            // filters on. At this point song 1 has been unrecommended and unheld while song 2 has
            // not, and the test expects song 2 for the first condition and song 1 for the second.
            Assert.Equal("2", Value(List("Music", "P1999_10_197=1"), "P1999_10_172"));
            Assert.Equal("1", Value(List("Music", "P1999_10_198=0"), "P1999_10_172"));
            foreach (string op in new[] { "Recommend", "Hold" }) Ok("Music", op, "&ID=1");
            // Song 1 is recommended and held again, then moved with From=1 and To=2 in both
            // orders. An ascending sort on P1999_10_187 is expected to list song 1 first.
            foreach (string op in new[] { "MoveRecommend", "MoveHold" }) Ok("Music", op, "&From=1&To=2");
            Assert.Equal("1", Value(Ok("Music", "List", "&Sort=P1999_10_187"), "P1999_10_172"));

            // IncrementError runs twice, so GetError is expected to return 2. The other counters
            // are only required to answer 200.
            foreach (string op in new[] { "IncrementError", "IncrementError", "IncrementHitCount", "IncrementUp", "IncrementDown" }) Ok("Music", op, "&ID=1");
            Assert.Equal("2", Ok("Music", "GetError", "&ID=1").Body);
            // Replace rewrites the text Song to Track inside the Name of every record, so "Song
            // One" becomes "Track One" while "Other" has nothing to replace.
            Ok("Music", "Replace", "", "Property", "Name", "From", "Song", "To", "Track");
            Assert.Contains("Track One", List("Music", "P1999_10_172=1").Body);
            // IDs separated by a pipe delete both songs in one call, after which List has no rows.
            Ok("Music", "Delete", "&ID=1|2");
            Assert.Equal(0, Rows(Ok("Music", "List")));
        }

        [Fact]
        public void Songs_UploadAndPackFiles()
        {
            // A song added with NeedPack and a player writes its pack file at once. The file is
            // named after inner ID 1 under the instance and language cache folder and holds
            // exactly the XML asserted next.
            Ok("Music", "Add", "", "Name", "Song", "URL", "http://x/a.mp3", "NeedPack", "true", "PlayerID", TestSite.SamplePlayer);
            string pack = site.MapPath("/cache/pack/10/en/1.asx");
            Assert.Equal("<asx version=\"3.0\"><entry><title>Song</title><ref href=\"http://x/a.mp3\" /></entry></asx>", File.ReadAllText(pack));
            // CreateAllPackFile is expected to leave no pack file. The later Get through the BLL
            // writes it again with the renamed non-ASCII title.
            Ok("Music", "CreateAllPackFile");
            Assert.False(File.Exists(pack));
            Ok("Music", "Modify", "&ID=1", "Name", "\u6b4c");
            Invoke("Music", "Get", 1);
            Assert.True(File.Exists(pack));
            Assert.Contains("<title>\u6b4c</title>", File.ReadAllText(pack));

            // Uploading for play stores the file under /data/10/play with its posted name, and the
            // pack's href is rewritten to that site path.
            Assert.Equal("/data/10/play/a.mp3", Upload("Music", "UploadForPlay", "&ID=1", "a.mp3", new byte[] { 1, 2 }));
            Assert.Contains("href=\"/data/10/play/a.mp3\"", File.ReadAllText(pack));
            // The path from the download upload is expected in P1999_10_179, read back from the
            // first row of List.
            string down = Upload("Music", "UploadForDownload", "&ID=1", "b.mp3", new byte[] { 3 });
            Assert.Equal(down, Value(Ok("Music", "List"), "P1999_10_179"));
        }

        [Fact]
        public void Links_OfSongsAlbumsAndPeople()
        {
            // Each Add body is the record's Guid, and the link rows below use these Guids, not
            // inner IDs, as keys.
            string music = Ok("Music", "Add", "", "Name", "Song").Body;
            string album = Ok("Album", "Add", "", "Name", "Disc").Body;
            string person = Ok("Person", "Add", "", "Name", "Bob").Body;
            string tag = Ok("Tag", "Add", "", "Name", "pop").Body;
            // Each row holds the link object, the first key field and its Guid, the second key
            // field and its Guid, and the name the link is expected to show in its list.
            string[][] links = {
                new[] { "Music.Album", "MusicID", music, "AlbumID", album, "Disc" },
                new[] { "Music.Person", "MusicID", music, "PersonID", person, "Bob" },
                new[] { "Music.Tag", "MusicID", music, "TagID", tag, "pop" },
                new[] { "Album.Person", "AlbumID", album, "PersonID", person, "Bob" },
                new[] { "Album.Tag", "AlbumID", album, "TagID", tag, "pop" },
                new[] { "Person.Tag", "PersonID", person, "TagID", tag, "pop" } };
            foreach (string[] l in links)
            {
                Ok(l[0], "Add", "", l[1], l[2], l[3], l[4]);
                Assert.Contains(">" + l[5] + "<", Ok(l[0], "List").Body);
                // FilterList is called with page 1, page size 10 and a sort on UsedTimes. The only
                // link's name is expected in the first column of the first row.
                Assert.Equal(l[5], ((DataTable)Invoke(l[0], "FilterList", 1, 10, "UsedTimes DESC")).Rows[0][0]);
                // A link is deleted by both of its key pairs, and its list must then be empty. The
                // object name goes into the failure message.
                Ok(l[0], "Delete", "&" + l[1] + "=" + l[2] + "&" + l[3] + "=" + l[4]);
                Assert.True(Rows(Ok(l[0], "List")) == 0, l[0]);
            }
        }

        /// <summary>
        /// Each data row gives the object, its column prefix, and the suffixes of the columns read
        /// back as inner ID, recommended, thumbnail and sort order, so the same steps run for
        /// albums and for people.
        /// </summary>
        [Theory]
        [InlineData("Album", "P1999_6_", "75", "99", "82", "88")]
        [InlineData("Person", "P1999_5_", "30", "53", "37", "43")]
        public void AlbumsAndPeople_AreManaged(string obj, string p, string id, string recommended, string thumbnail, string order)
        {
            // Both records are added recommended, and the first one gets inner ID 1.
            string guid = Ok(obj, "Add", "", "Name", "First", "IsRecommended", "true").Body;
            Ok(obj, "Add", "", "Name", "Second", "IsRecommended", "true");
            Assert.Equal("1", Ok(obj, "GetInnerIDFromGuid", "&ID=" + guid).Body);
            Ok(obj, "Modify", "&ID=1", "Name", "First One");
            // Each state is set and then reversed on record 1, apart from UnRecommend. Afterwards
            // only record 2 is still recommended, which the next Value check relies on, and the
            // single IncrementUp makes GetUp return 1.
            foreach (string op in new[] { "Check", "UnCheck", "Recycle", "Recover", "Hold", "UnHold", "UnRecommend", "IncrementHitCount", "IncrementUp" })
                Ok(obj, op, "&ID=1");
            Assert.Equal("1", Ok(obj, "GetUp", "&ID=1").Body);
            Assert.Equal("2", Value(List(obj, p + recommended + "=true"), p + id));
            // Record 1 is recommended again and moved with From=1 and To=2. An ascending sort on
            // the order column is then expected to list record 1 first.
            Ok(obj, "Recommend", "&ID=1");
            Ok(obj, "MoveRecommend", "&From=1&To=2");
            Assert.Equal("1", Value(Ok(obj, "List", "&Sort=" + p + order), p + id));
            // Replace turns "First One" into "Top One", while "Second" has no match.
            Ok(obj, "Replace", "", "Property", "Name", "From", "First", "To", "Top");
            Assert.Contains("Top One", List(obj, p + id + "=1").Body);

            // Both uploads are generated blank PNGs, and the returned thumbnail path must equal
            // the value stored in the thumbnail column.
            Upload(obj, "UploadPicture", "&ID=1", "p.png");
            string small = Upload(obj, "UploadThumbnail", "&ID=1", "t.png");
            Assert.Equal(small, Value(List(obj, p + id + "=1"), p + thumbnail));
            // With the thumbnail file removed from disk, CreateAllThumbnail is expected to store a
            // new thumbnail path for record 1 whose file exists.
            File.Delete(site.MapPath(small));
            Ok(obj, "CreateAllThumbnail");
            string made = Value(List(obj, p + id + "=1"), p + thumbnail);
            Assert.True(File.Exists(site.MapPath(made)), made);
            // Deleting record 1 leaves one record and is expected to remove its generated
            // thumbnail file from disk.
            Ok(obj, "Delete", "&ID=1");
            Assert.Equal(1, Rows(Ok(obj, "List")));
            Assert.False(File.Exists(site.MapPath(made)));
            // Record 2 is pointed at a file created at the site root for both Picture and
            // Thumbnail. Deleting the record must leave that file in place.
            File.WriteAllText(site.MapPath("/keep.png"), "");
            Ok(obj, "Modify", "&ID=2", "Picture", "/keep.png", "Thumbnail", "/keep.png");
            Ok(obj, "Delete", "&ID=2");
            Assert.True(File.Exists(site.MapPath("/keep.png")));
        }

        [Theory]
        [InlineData("Lyric", "P1999_16_237", "P1999_16_253", "P1999_16_246")]
        [InlineData("Title", "P1999_17_259", "P1999_17_276", "P1999_17_268")]
        public void LyricsAndTitles_AreManaged(string obj, string id, string recommended, string order)
        {
            // Both entries belong to one song, whose Guid is posted as MusicID, and only the first
            // is added recommended.
            string music = Ok("Music", "Add", "", "Name", "Song").Body;
            Ok(obj, "Add", "", "Name", "Words", "MusicID", music, "Content", "la la", "IsRecommended", "true");
            Ok(obj, "Add", "", "Name", "More", "MusicID", music, "Content", "do re");
            Ok(obj, "Modify", "&ID=1", "Name", "Words2");
            // Each state is set and then reversed on entry 1, and the single IncrementError makes
            // GetError return 1.
            foreach (string op in new[] { "Check", "UnCheck", "Recycle", "Recover", "Hold", "UnHold", "IncrementError", "IncrementHitCount" })
                Ok(obj, op, "&ID=1");
            Assert.Equal("1", Ok(obj, "GetError", "&ID=1").Body);
            // Entry 1 is still the only recommended one, so the condition on the recommended
            // column returns inner ID 1.
            Assert.Equal("1", Value(List(obj, recommended + "=1"), id));
            // With both entries recommended and entry 1 moved with From=1 and To=2, sorting on the
            // order column is expected to put "More" ahead of "Words2". The (?s) option lets .*
            // span line breaks in the body.
            Ok(obj, "Recommend", "&ID=2");
            Ok(obj, "MoveRecommend", "&From=1&To=2");
            Assert.Matches("(?s)More.*Words2", Ok(obj, "List", "&Sort=" + order).Body);
            Ok(obj, "Delete", "&ID=1");
            Assert.Equal(1, Rows(Ok(obj, "List")));
        }

        [Theory]
        [InlineData("MusicCategory", "P1999_9_", "134", "405", "music_category", "142 138 139")]
        [InlineData("AlbumCategory", "P1999_14_", "218", "412", "album_category", "226 222 223")]
        public void Categories_AreManaged(string obj, string p, string id, string display, string folder, string orders)
        {
            // Rock is the parent, and Jazz is added under it by posting Rock's Guid as ParentID.
            // Both begin recommended and held.
            string parent = Ok(obj, "Add", "", "Name", "Rock", "IsRecommended", "true", "IsHeld", "true").Body;
            Ok(obj, "Add", "", "Name", "Jazz", "ParentID", parent, "IsRecommended", "true", "IsHeld", "true");
            Ok(obj, "Modify", "&ID=1", "Name", "Rock2");
            // Display makes record 1 the row whose display column is true, and UnDisplay then
            // reverses it.
            Ok(obj, "Display", "&ID=1");
            Assert.Equal("1", Value(List(obj, p + display + "=true"), p + id));
            Ok(obj, "UnDisplay", "&ID=1");
            // Record 2 is moved with From=2 and To=1 in the plain, recommended and held orders.
            // Sorting on each of the three order columns, split from one space-separated argument,
            // must then list record 2 first.
            foreach (string op in new[] { "Move", "MoveRecommend", "MoveHold" }) Ok(obj, op, "&From=2&To=1");
            foreach (string order in orders.Split(' ')) Assert.Equal("2", Value(Ok(obj, "List", "&Sort=" + p + order), p + id));
            // Category pictures are stored in a folder for the instance, language and category
            // kind, under the uploaded file name.
            Assert.Equal("/data/10/en/" + folder + "/p.png", Upload(obj, "UploadPicture", "&ID=1", "p.png"));
            // The child is deleted first and Rock2 stays listed. Deleting Rock2 then removes its
            // uploaded picture from disk.
            Ok(obj, "Delete", "&ID=2");
            Assert.Contains("Rock2", Ok(obj, "List").Body);
            Ok(obj, "Delete", "&ID=1");
            Assert.False(File.Exists(site.MapPath("/data/10/en/" + folder + "/p.png")));
        }

        [Fact]
        public void RegionsCompaniesLanguagesSexesTags_AreManaged()
        {
            // Asia, China beneath Asia, and Europe get inner IDs 1, 2 and 3. The song stores both
            // the region Guid and a copy of the region name.
            string asia = Ok("Region", "Add", "", "Name", "Asia").Body;
            Ok("Region", "Add", "", "Name", "China", "ParentID", asia);
            Ok("Region", "Add", "", "Name", "Europe");
            Ok("Music", "Add", "", "Name", "Song", "RegionID", asia, "RegionName", "Asia");
            // Renaming region 1 is expected to update the copy of the name held by the song in
            // P1999_10_204.
            Ok("Region", "Modify", "&ID=1", "Name", "East");
            Assert.Equal("East", Value(Ok("Music", "List"), "P1999_10_204"));
            // After moving region 2 with To=3 and deleting region 1, the list must still show
            // China, with Europe ahead of it.
            Ok("Region", "Move", "&From=2&To=3");
            Ok("Region", "Delete", "&ID=1");
            Assert.Matches("(?s)Europe.*China", Ok("Region", "List").Body);

            // On a fresh site the first record in each of these tables gets inner ID 1, so the
            // later ID=1 calls address it.
            foreach (string obj in new[] { "Company", "Language", "Sex", "Tag" })
            {
                string guid = Ok(obj, "Add", "", "Name", "A" + obj).Body;
                Assert.Equal("1", Ok(obj, "GetInnerIDFromGuid", "&ID=" + guid).Body);
                Ok(obj, "Modify", "&ID=1", "Name", "B" + obj);
                Assert.Contains("B" + obj, Ok(obj, "List").Body);
            }
            Ok("Tag", "IncrementHitCount", "&ID=1");
            Assert.Equal("1", Ok("Tag", "GetHitCount", "&ID=1").Body);
            // Company 1's logo is pointed at a file at the site root. Uploading a new logo must
            // leave that file in place and store the new path in P1999_18_287.
            File.WriteAllText(site.MapPath("/keep.png"), "");
            Ok("Company", "Modify", "&ID=1", "Logo", "/keep.png");
            string logo = Upload("Company", "UploadLogo", "&ID=1", "logo.png");
            Assert.True(File.Exists(site.MapPath("/keep.png")));
            Assert.Equal(logo, Value(Ok("Company", "List"), "P1999_18_287"));
            // The Delete reply and the following List reply must both contain no rows, so their
            // row counts sum to 0.
            foreach (string obj in new[] { "Company", "Language", "Sex", "Tag" })
                Assert.Equal(0, Rows(Ok(obj, "Delete", "&ID=1")) + Rows(Ok(obj, "List")));
        }

        /// <summary>
        /// Each row names the comment object, its owner object and owner key field, and the columns
        /// read back as checked flag, creator and owner name.
        /// </summary>
        [Theory]
        [InlineData("MusicComment", "Music", "MusicID", "P1999_20_300", "P1999_20_294", "P1999_20_303")]
        [InlineData("AlbumComment", "Album", "AlbumID", "P1999_21_315", "P1999_21_309", "P1999_21_318")]
        [InlineData("PersonComment", "Person", "PersonID", "P1999_22_330", "P1999_22_324", "P1999_22_333")]
        public void Comments_AreManaged(string obj, string owner, string ownerField, string isChecked, string creator, string ownerName)
        {
            string to = Ok(owner, "Add", "", "Name", "X").Body;
            // Creator is posted as bob with a random CreatorID, yet the creator column is expected
            // to read admin, the signed-in user.
            Ok(obj, "Add", "", ownerField, to, "Content", "nice", "Creator", "bob", "CreatorID", Guid.NewGuid().ToString());
            Ok(obj, "Modify", "&ID=1", "Content", "nicer");
            Ok(obj, "Check", "&ID=1");
            Reply r = Ok(obj, "List");
            Assert.Contains(">nicer<", r.Body);
            Assert.Equal("true", Value(r, isChecked));
            Assert.Equal("admin", Value(r, creator));
            // Filtering on the owner name column with the quoted name X finds the comment, so the
            // owner's name is stored on the comment row.
            Assert.Equal(1, Rows(List(obj, ownerName + "='X'")));
            Ok(obj, "UnCheck", "&ID=1");
            Assert.Equal("false", Value(Ok(obj, "List"), isChecked));
            Ok(obj, "Delete", "&ID=1");
            Assert.Equal(0, Rows(Ok(obj, "List")));
        }

        [Fact]
        public void Comments_AreApprovedOnlyWithTheCheckRight()
        {
            string[] objs = { "MusicComment", "AlbumComment", "PersonComment" }, owners = { "Music", "Album", "Person" };
            string[] to = { Ok("Music", "Add", "", "Name", "X").Body, Ok("Album", "Add", "", "Name", "X").Body, Ok("Person", "Add", "", "Name", "X").Body };
            // The editor is granted only the Add right on the three comment objects in instance
            // 10. Posting IsChecked true must be refused with 403, while the same post with
            // IsChecked false succeeds.
            site.SignInEditor(false, 10, "MusicComment:Add", "AlbumComment:Add", "PersonComment:Add");
            for (int i = 0; i < 3; i++)
            {
                string url = Q + "Object=" + objs[i] + "&Operation=Add";
                Assert.Equal(403, site.Call(url, TestSite.Form(owners[i] + "ID", to[i], "Content", "a", "IsChecked", "true")).Status);
                Assert.Equal(200, site.Call(url, TestSite.Form(owners[i] + "ID", to[i], "Content", "b", "IsChecked", "false")).Status);
            }
        }

        [Fact]
        public void Settings_AreSavedAndDefaultThumbnailsUploaded()
        {
            // Each setting comes back from GetBasicSettings under a column key. The two default
            // thumbnail uploads return paths that must equal the stored values.
            Ok("InstanceConfig", "SetBasicSettings", "", "AlbumThumbnailWidth", "64", "CheckComment", "true");
            string album = Upload("InstanceConfig", "UploadAlbumDefaultThumbnail", "", "a.png");
            string person = Upload("InstanceConfig", "UploadPersonDefaultThumbnail", "", "b.png");
            // A .txt file name is refused for the default thumbnail upload.
            Assert.NotEqual(200, site.Upload(Q + "Object=InstanceConfig&Operation=UploadAlbumDefaultThumbnail", "File", "c.txt", new byte[] { 1 }).Status);
            Dictionary<string, string> settings = (Dictionary<string, string>)Invoke("InstanceConfig", "GetBasicSettings");
            Assert.Equal("64", settings["P1999_1_4"]);
            Assert.Equal("true", settings["P1999_1_435"]);
            Assert.Equal(album, settings["P1999_1_8"]);
            Assert.Equal(person, settings["P1999_1_9"]);
        }

        [Fact]
        public void EmptyLanguageNames_AreStoredAsNull_AndAnonymousIsRefused()
        {
            // Empty name fields are expected to be stored as NULL, so the IS NULL conditions find
            // the new song and album.
            Ok("Music", "Add", "", "Name", "Song", "CategoryName", "", "RegionName", "");
            Ok("Album", "Add", "", "Name", "Disc", "CompanyName", "");
            Assert.Equal(1, Rows(List("Music", "P1999_10_202 IS NULL AND P1999_10_204 IS NULL")));
            Assert.Equal(1, Rows(List("Album", "P1999_6_110 IS NULL")));
            // A second site, built with false, refuses Add with 403.
            using (TestSite anonymous = new TestSite(false))
                Assert.Equal(403, anonymous.Call(Q + "Object=Music&Operation=Add", TestSite.Form("Name", "x")).Status);
        }
    }
}
