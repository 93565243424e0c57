/*
 * Integration tests that drive the video module's Bll objects through a per-test TestSite. They
 * mainly go through its query-string operations, plus file uploads and some direct Bll calls. Each
 * test adds records, changes them through operations such as Check, Recommend, Move, Replace and
 * Delete, and then asserts on List bodies, files written under the site root, or values read back
 * through Manager-created Bll objects. The helpers chain together: Add returns a record's Guid
 * string, Inner turns it into the numeric ID that ID, From and To parameters take, and Ok fails
 * the test on any non-200 reply.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QuanoRen;
using QuanoRen.VideoModule;
using Bll = QuanoRen.VideoModule.Bll;
using Xunit;
using static Backend.Tests.TestSite;

namespace Backend.Tests
{
    public class VideoTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own TestSite,
        /// and Dispose releases it afterwards.
        /// </summary>
        private readonly TestSite site = new TestSite();

        public void Dispose() { site.Dispose(); }

        /// <summary>
        /// Every call through Do goes to instance 14 in language en; a test that needs another
        /// language calls site.Call directly.
        /// </summary>
        private const string V = "InstanceID=14&Lang=en&Object=";

        /// <summary>
        /// Fails with the whole reply as the message when the status isn't 200, so a failed
        /// operation stops the test at that call instead of surfacing later as a missing string.
        /// </summary>
        private static string Ok(Reply r)
        {
            Assert.True(r.Status == 200, r.ToString());
            return r.Body;
        }

        /// <summary>
        /// Form turns the pairs into a posted form, and the reply body is the new record's Guid
        /// string, which the other helpers accept.
        /// </summary>
        private string Add(string obj, params string[] form) => Do(obj, "Add", Form(form));

        /// <summary>
        /// The operation string is appended raw, so callers pass extra parameters in it, as in
        /// "Modify&amp;ID=5", which gives "...&amp;Operation=Modify&amp;ID=5".
        /// </summary>
        private string Do(string obj, string operation, NameValueCollection form = null) => Ok(site.Call(V + obj + "&Operation=" + operation, form));

        /// <summary>
        /// The body must be a plain integer; int.Parse throws on anything else, which fails the
        /// test.
        /// </summary>
        private int Inner(string obj, string guid) => int.Parse(Do(obj, "GetInnerIDFromGuid&ID=" + guid));

        private string List(string obj, string query = "") => Do(obj, "List" + query);

        /// <summary>
        /// Builds a blank size-by-size bitmap and encodes it as PNG bytes, giving the upload tests
        /// a real image of a known width.
        /// </summary>
        private static byte[] Png(int size)
        {
            using (Bitmap image = new Bitmap(size, size))
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Builds the Bll object for instance 14 and language en and casts it; a wrong T throws
        /// InvalidCastException.
        /// </summary>
        private static T Obj<T>(string name) => (T)new Manager().CreateObject(name, 14, "en", true);

        [Fact]
        public void ManageVideos()
        {
            string g = Add("Video", "Name", "Alpha", "URL", "/data/14/play/a.flv", "NeedPack", "true", "PlayerID", TestSite.SamplePlayer, "CategoryName", "");
            int first = Inner("Video", g);
            // The pack path is keyed by instance, language and the inner ID, not by the Guid.
            string pack = site.MapPath("/cache/pack/14/en/" + first + ".asx");
            Assert.Equal("<asx version=\"3.0\"><entry><title>Alpha</title><ref href=\"/data/14/play/a.flv\" /></entry></asx>", File.ReadAllText(pack));
            int second = Inner("Video", Add("Video", "Name", "Beta"));
            // RegionName is posted empty, which the following query expects to be stored as NULL.
            Do("Video", "Modify&ID=" + first, Form("Name", "Alpha Prime", "RegionName", ""));
            // empty names are stored as NULL, in the language's column
            Assert.Contains("Alpha Prime", List("Video", "&Condition=P1989_10_205%20IS%20NULL%20AND%20P1989_10_207%20IS%20NULL"));
            // IDs joined by '|' apply one operation to both records, and the order ends on
            // Recover, so both records are listed again afterwards.
            foreach (string op in new[] { "UnCheck", "Check", "Recommend", "Hold", "UnHold", "Recycle", "Recover" })
                Do("Video", op + "&ID=" + first + "|" + second);
            // Only the second record is unrecommended, so the two condition lists below must split
            // Beta from the recommended first record.
            Do("Video", "UnRecommend&ID=" + second);
            Assert.DoesNotContain("Beta", List("Video", "&Condition=P1989_10_200=1"));
            Assert.Contains("Beta", List("Video", "&Condition=P1989_10_200=0"));
            Do("Video", "Recommend&ID=" + second);
            // Moving the second record to the first's position must put Beta ahead of Alpha Prime
            // when sorted on P1989_10_190.
            Do("Video", "MoveRecommend&From=" + second + "&To=" + first);
            string list = List("Video", "&Condition=P1989_10_200=true&Sort=P1989_10_190");
            Assert.True(list.IndexOf("Beta") < list.IndexOf("Alpha Prime"), list);
            Do("Video", "Hold&ID=" + first + "|" + second);
            Do("Video", "MoveHold&From=" + second + "&To=" + first);
            Assert.Matches("(?s)Beta.*Alpha Prime", List("Video", "&Condition=P1989_10_201=1&Sort=P1989_10_191"));

            // IncrementHitCount runs twice and each other counter once, which the getters below
            // read back as "2" and "1".
            foreach (string op in new[] { "IncrementHitCount", "IncrementHitCount", "IncrementUp", "IncrementDown", "IncrementError" })
                Do("Video", op + "&ID=" + first);
            Assert.Equal("2", Do("Video", "GetHitCount&ID=" + first));
            Assert.Equal("1", Do("Video", "GetUp&ID=" + first));
            Assert.Equal("1", Do("Video", "GetDown&ID=" + first));
            Assert.Equal("1", Do("Video", "GetError&ID=" + first));

            // Replace swaps the substring inside the Name, so "Alpha Prime" becomes "Alpha Omega".
            Do("Video", "Replace", Form("Property", "Name", "From", "Prime", "To", "Omega"));
            Assert.Contains("Alpha Omega", List("Video"));

            // After the pack files are rebuilt, the first record's earlier pack file is expected
            // to be gone.
            Do("Video", "CreateAllPackFile");
            Assert.False(File.Exists(pack));
            Do("Video", "Delete&ID=" + second);
            Assert.DoesNotContain("Beta", List("Video"));
        }

        [Fact]
        public void UploadVideoFiles()
        {
            int id = Inner("Video", Add("Video", "Name", "Clip", "URL", "/old.flv"));
            string q = V + "Video&ID=" + id + "&Operation=";
            // The picture is 40 pixels wide, but the thumbnail check below expects 100, so the
            // thumbnail width doesn't follow the source.
            Ok(site.Upload(q + "UploadPicture&MakeThumbnail=true", "File", "p.png", Png(40)));
            Assert.True(File.Exists(site.MapPath("/data/14/video/big/p.png")));
            using (Image thumb = Image.FromFile(site.MapPath("/data/14/video/small/p.png")))
                Assert.Equal(100, thumb.Width);
            Ok(site.Upload(q + "UploadThumbnail", "File", "t.png", Png(20)));
            Ok(site.Upload(q + "UploadForDownload", "File", "d.zip", new byte[] { 1, 2 }));
            // NeedPack and a player are set before the play upload, so that upload has to write
            // the pack file.
            Do("Video", "Modify&ID=" + id, Form("NeedPack", "true", "PlayerID", TestSite.SamplePlayer));
            Do("Video", "Modify&ID=" + id, Form("Name", "短片"));
            Ok(site.Upload(q + "UploadForPlay", "File", "c.flv", new byte[] { 3 }));
            // the pack follows the new file although the old link was no server file, and keeps the name's characters
            Assert.Equal("<asx version=\"3.0\"><entry><title>短片</title><ref href=\"/data/14/play/c.flv\" /></entry></asx>",
                File.ReadAllText(site.MapPath("/cache/pack/14/en/" + id + ".asx")));
            // The uploads are read back straight from the Bll record to check that each stored
            // path points at the folder its operation uses.
            Dictionary<string, object> video = Obj<Bll.Video>("Video").Get(id);
            Assert.Equal("/data/14/video/small/t.png", video["P1989_10_184"]);
            Assert.Equal("/data/14/download/d.zip", video["P1989_10_186"]);
            Assert.Equal("/data/14/play/c.flv", video["P1989_10_185"]);
            Assert.True(File.Exists(site.MapPath("/data/14/play/c.flv")));

            // Removing the thumbnail file leaves a stored path with no file, so CreateAllThumbnail
            // must make a new one, named with the record's ID and an underscore.
            File.Delete(site.MapPath("/data/14/video/small/t.png"));
            Do("Video", "CreateAllThumbnail");
            string made = Obj<Bll.Video>("Video").Get(id)["P1989_10_184"].ToString();
            Assert.StartsWith("/data/14/video/small/" + id + "_", made);
            Assert.True(File.Exists(site.MapPath(made)));
        }

        [Fact]
        public void LinkVideos()
        {
            string video = Add("Video", "Name", "Clip");
            string tag = Add("Tag", "Name", "funny");
            string person = Add("Person", "Name", "Ann");
            string album = Add("Album", "Name", "Best of");
            // Link records take the Guid strings of both sides, not inner IDs.
            Add("Video.Tag", "VideoID", video, "TagID", tag);
            Add("Video.Person", "VideoID", video, "PersonID", person);
            string link = Add("Video.Album", "VideoID", video, "AlbumID", album);
            Assert.Contains("funny", List("Video.Tag", "&Condition=P1989_11_154=" + video));
            Assert.Contains("Ann", List("Video.Person", "&Condition=P1989_12_162=" + video));
            Assert.Contains("Best of", List("Video.Album", "&Condition=P1989_13_170=" + video));
            // With no filter, FilterList reports each tag with a UsedTimes count; the one link
            // added above gives 1.
            DataTable used = Obj<Bll.Video.Tag>("Video.Tag").FilterList(-1, -1, null);
            Assert.Equal("funny", used.Rows[0]["P1989_15_239"]);
            Assert.Equal(1, used.Rows[0]["UsedTimes"]);
            Assert.Equal(1, Obj<Bll.Video.Person>("Video.Person").GetFilterRecordCount());

            // Tag links are deleted by their pair of Guids, while album links below are deleted by
            // the link's own inner ID.
            Do("Video.Tag", "Delete&VideoID=" + video + "&TagID=" + tag);
            Assert.DoesNotContain("funny", List("Video.Tag"));
            // The Bll object resolves the link's Guid itself, and the using block disposes it.
            using (var links = Obj<Bll.Video.Album>("Video.Album"))
                Do("Video.Album", "Delete&ID=" + links.GetInnerIDFromGuid(new Guid(link)));
            Assert.DoesNotContain("Best of", List("Video.Album"));

            // a video tagged in the other language only: its tag and person lists of this language are empty
            string tags = "|" + Inner("Tag", tag) + "|" + Inner("Tag", Add("Tag", "Name", "sad")) + "|";
            string people = "|" + Inner("Person", person) + "|" + Inner("Person", Add("Person", "Name", "Bob")) + "|";
            Ok(site.Call("InstanceID=14&Lang=zh&Object=Video&Operation=Add", Form("Name", "Clip 2",
                "TagNames", "|funny|sad|", "TagPageIDs", tags, "TagPageGenerates", "|||", "TagPageTemplates", "|||", "TagPageExtensions", "|||",
                "PersonNames", "|Ann|Bob|", "PersonPageIDs", people, "PersonPageGenerates", "|||", "PersonPageTemplates", "|||", "PersonPageExtensions", "|||")));
            // The tag and person have to delete cleanly even though a zh video refers to them.
            Do("Tag", "Delete&ID=" + Inner("Tag", tag));
            Do("Person", "Delete&ID=" + Inner("Person", person));
            Assert.DoesNotContain("funny", List("Tag"));
        }

        [Fact]
        public void ManageAlbumsAndPeople()
        {
            // An empty CategoryName is expected to store NULL, which the list condition below
            // relies on.
            string album = Add("Album", "Name", "Live", "ReleaseDate", "2001-02-03", "CategoryName", "");
            int a1 = Inner("Album", album);
            int a2 = Inner("Album", Add("Album", "Name", "Studio"));
            Assert.Contains("Live", List("Album", "&Condition=P1989_6_125%20IS%20NULL"));
            // Album names and IDs are posted as parallel '|' lists, in the same order.
            Add("Video", "Name", "Clip", "AlbumNames", "|Live|Studio|", "AlbumPageIDs", "|" + a1 + "|" + a2 + "|",
                "AlbumPageGenerates", "|||", "AlbumPageTemplates", "|||", "AlbumPageExtensions", "|||");
            // Renaming an album must also rewrite the name inside the video's stored album list.
            Do("Album", "Modify&ID=" + a1, Form("Name", "Live Again"));
            Assert.Contains("|Live Again|Studio|", List("Video"));
            // The Increment operations get only a1, while the rest get both IDs; a single
            // IncrementHitCount is why the hit count below reads "1".
            foreach (string op in new[] { "Check", "Recommend", "Hold", "UnHold", "Recycle", "Recover", "IncrementHitCount", "IncrementUp" })
                Do("Album", op + "&ID=" + a1 + (op.StartsWith("Inc") ? "" : "|" + a2));
            Do("Album", "MoveRecommend&From=" + a2 + "&To=" + a1);
            string list = List("Album", "&Condition=P1989_6_120=1&Sort=P1989_6_111");
            Assert.True(list.IndexOf("Studio") < list.IndexOf("Live Again"), list);
            Assert.Equal("1", Do("Album", "GetHitCount&ID=" + a1));
            Do("Album", "Replace", Form("Property", "Name", "From", "Again", "To", "Twice"));
            Assert.Contains("Live Twice", List("Album"));
            // Albums store uploaded pictures in their own folder, separate from the video folders.
            Ok(site.Upload(V + "Album&Operation=UploadPicture&MakeThumbnail=true&ID=" + a1, "File", "a.png", Png(30)));
            Assert.True(File.Exists(site.MapPath("/data/14/album/small/a.png")));
            string tag = Add("Tag", "Name", "rock");
            string ann = Add("Person", "Name", "Ann");
            Add("Album.Tag", "AlbumID", album, "TagID", tag);
            Add("Album.Person", "AlbumID", album, "PersonID", ann);
            Assert.Contains("rock", List("Album.Tag", "&Condition=P1989_7_81=" + album));
            Assert.Contains("Ann", List("Album.Person", "&Condition=P1989_8_89=" + album));
            Do("Album.Person", "Delete&AlbumID=" + album + "&PersonID=" + ann);
            Assert.DoesNotContain("Ann", List("Album.Person"));
            // After the album is deleted, the > and < around the value pin the whole stored list,
            // so Studio must have been removed from it, not just renamed.
            Do("Album", "Delete&ID=" + a2);
            Assert.Contains(">|Live Again|<", List("Video"));

            int p1 = Inner("Person", ann);
            int p2 = Inner("Person", Add("Person", "Name", "Bob"));
            Add("Person.Tag", "PersonID", ann, "TagID", tag);
            Assert.Contains("rock", List("Person.Tag", "&Condition=P1989_17_73=" + ann));
            // Bob has no recommendations yet, so he is expected under P1989_5_58=0.
            Assert.Contains("Bob", List("Person", "&Condition=P1989_5_58=0"));
            Do("Person", "Recommend&ID=" + p1 + "|" + p2);
            Do("Person", "MoveRecommend&From=" + p2 + "&To=" + p1);
            list = List("Person", "&Sort=P1989_5_49");
            Assert.True(list.IndexOf("Bob") < list.IndexOf("Ann"), list);
            Ok(site.Upload(V + "Person&Operation=UploadThumbnail&ID=" + p1, "File", "s.png", Png(10)));
            Assert.True(File.Exists(site.MapPath("/data/14/person/small/s.png")));
        }

        [Fact]
        public void ManageCategoriesAndLookups()
        {
            // Both category kinds run the same steps, and their uploads go to a language folder
            // named per kind.
            foreach (string obj in new[] { "VideoCategory", "AlbumCategory" })
            {
                int c1 = Inner(obj, Add(obj, "Name", "Drama", "IsDisplay", "true"));
                int c2 = Inner(obj, Add(obj, "Name", "Comedy", "IsDisplay", "true"));
                // Each of these operations is applied to c2 alone, and the sequence ends with
                // Display, so c2 is shown again before it is moved.
                foreach (string op in new[] { "UnDisplay", "Recommend", "UnRecommend", "Hold", "UnHold", "Display" })
                    Do(obj, op + "&ID=" + c2);
                Do(obj, "UnDisplay&ID=" + c1);
                Do(obj, "Move&From=" + c2 + "&To=" + c1);
                Do(obj, "Modify&ID=" + c1, Form("Name", "Drama 2"));
                string folder = obj == "VideoCategory" ? "video_category" : "album_category";
                Ok(site.Upload(V + obj + "&Operation=UploadPicture&ID=" + c1, "File", "c.png", Png(8)));
                Assert.True(File.Exists(site.MapPath("/data/14/en/" + folder + "/c.png")), obj);
                string list = List(obj);
                Assert.Contains("Drama 2", list);
                Do(obj, "Delete&ID=" + c2);
                Assert.DoesNotContain("Comedy", List(obj));
            }
            // Expects ID 1 to be the first album category added above, which was UnDisplay'ed, so
            // its column reads false.
            Dictionary<string, object> shown = Obj<IAlbumCategory>("AlbumCategory").Get(1);
            Assert.Equal(false, shown["P1989_14_373"]);

            int r1 = Inner("Region", Add("Region", "Name", "Asia"));
            int r2 = Inner("Region", Add("Region", "Name", "Europe"));
            // Moving r2 to r1 must list Europe ahead of Asia when sorted on P1989_2_23.
            Do("Region", "Move&From=" + r2 + "&To=" + r1);
            string regions = List("Region", "&Sort=P1989_2_23");
            Assert.True(regions.IndexOf("Europe") < regions.IndexOf("Asia"), regions);
            // a region whose id starts with the digits of the first one's keeps its children's paths when the first moves under it
            string other;
            // Keeps adding regions until the newest inner ID reaches r1*10+2; with r1 = 1 that is
            // 12, whose digits begin with r1's. The assertion expects the loop to stop on exactly
            // that ID.
            do other = Add("Region", "Name", "Other"); while (Inner("Region", other) < r1 * 10 + 2);
            Add("Region", "Name", "Kid", "ParentID", other);
            // Moving r1 under that region must leave Kid's path as '0.' followed by its parent's
            // ID, for example '0.12'.
            Do("Region", "Modify&ID=" + r1, Form("ParentID", other));
            Assert.Contains("Kid", List("Region", "&Condition=P1989_2_24='0." + (r1 * 10 + 2) + "'"));

            int company = Inner("Company", Add("Company", "Name", "Acme", "Phone", "123"));
            Ok(site.Upload(V + "Company&Operation=UploadLogo&ID=" + company, "File", "logo.png", Png(8)));
            Assert.Contains("/data/14/company/logo.png", List("Company"));
            // A second logo upload with an .aspx name must be refused with a non-200 status.
            Assert.NotEqual(200, site.Upload(V + "Company&Operation=UploadLogo&ID=" + company, "File", "logo.aspx", new byte[] { 1 }).Status);

            // These lookups share the plain add, rename and delete cycle, each checked through its
            // list.
            foreach (string obj in new[] { "Language", "Sex", "Tag" })
            {
                int id = Inner(obj, Add(obj, "Name", obj + " one"));
                Do(obj, "Modify&ID=" + id, Form("Name", obj + " two"));
                Assert.Contains(obj + " two", List(obj));
                Do(obj, "Delete&ID=" + id);
                Assert.DoesNotContain(obj + " two", List(obj));
            }
        }

        [Fact]
        public void CommentOnVideosAlbumsAndPeople()
        {
            // Each row names the owner object, its link field on the comment, the column the Check
            // operation sets, and the column holding the owner's name.
            string[][] owners = { new[] { "Video", "VideoID", "P1989_18_262", "P1989_18_265" }, new[] { "Album", "AlbumID", "P1989_19_277", "P1989_19_280" },
                new[] { "Person", "PersonID", "P1989_20_292", "P1989_20_295" } };
            foreach (string[] owner in owners)
            {
                string target = Add(owner[0], "Name", "Thing");
                string obj = owner[0] + "Comment";
                Guid comment = new Guid(Add(obj, owner[1], target, "Content", "nice", "Creator", "Bob", "CreatorID", Guid.NewGuid().ToString()));
                // The comment Bll types differ per owner, so GetInnerIDFromGuid is looked up and
                // invoked by reflection, and its boxed result is cast to int.
                object bll = new Manager().CreateObject(obj, 14, "en", true);
                int id = (int)bll.GetType().GetMethod("GetInnerIDFromGuid").Invoke(bll, new object[] { comment });
                Do(obj, "Modify&ID=" + id, Form("Content", "very nice"));
                Do(obj, "Check&ID=" + id);
                Assert.Contains("very nice", List(obj, "&Condition=" + owner[2] + "=1"));
                // filtered by the owner's name; written by the signed-in user, not by the form's creator
                string byName = List(obj, "&Condition=" + owner[3] + "='Thing'");
                Assert.Contains("very nice", byName);
                Assert.DoesNotContain("Bob", byName);
                // UnCheck must take the comment back out of the checked list before it is deleted.
                Do(obj, "UnCheck&ID=" + id);
                Assert.DoesNotContain("very nice", List(obj, "&Condition=" + owner[2] + "=1"));
                Do(obj, "Delete&ID=" + id);
                Assert.DoesNotContain("very nice", List(obj));
            }
        }

        [Fact]
        public void KeepModuleSettings()
        {
            // The setting values come back from GetBasicSettings keyed by column name, not by form
            // field name.
            Do("InstanceConfig", "SetBasicSettings", Form("VideoThumbnailWidth", "64", "PlayFolder", "/media/"));
            Ok(site.Upload(V + "InstanceConfig&Operation=UploadVideoDefaultThumbnail", "File", "none.png", Png(8)));
            Dictionary<string, string> settings = Obj<Bll.InstanceConfig>("InstanceConfig").GetBasicSettings();
            Assert.Equal("64", settings["P1989_1_4"]);
            Assert.Equal("/media/", settings["P1989_1_2"]);
            Assert.Equal("/data/14/video/small/none.png", settings["P1989_1_10"]);
            Assert.True(File.Exists(site.MapPath("/data/14/video/small/none.png")));
            // A .txt file is refused as the default thumbnail, so the upload must return a non-200
            // status.
            Assert.NotEqual(200, site.Upload(V + "InstanceConfig&Operation=UploadVideoDefaultThumbnail", "File", "none.txt", new byte[] { 1 }).Status);
        }
    }
}
