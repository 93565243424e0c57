/*
 * Drives the movie module of instance 9 through the request handler, using call strings of the
 * form "Object:Operation&more". Bll and Inner create business objects through a new Manager to
 * read rows and turn guids into inner ids. Tests add rows (Add returns the guid body), look up
 * inner ids, then run flag, ordering, counter, replace, upload and delete operations. Each test
 * checks list output, stored fields, or files on disk under the site's /data/9 and /cache/pack
 * folders.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using QuanoRen;
using MB = QuanoRen.MovieModule.Bll;
using Xunit;

namespace Backend.Tests
{
    public class MovieTests
    {
        /// <summary>
        /// Every call string goes after this prefix, so all handler calls reach instance 9 in
        /// English.
        /// </summary>
        private const string M = "InstanceID=9&Lang=en&Object=";

        /// <summary>
        /// Any status other than 200 fails the test with the reply text.
        /// </summary>
        private static string Ok(Reply r)
        {
            Assert.True(r.Status == 200, r.ToString());
            return r.Body;
        }

        // "Object:Operation&more" through the handler, a POST where form pairs are given
        private static string Op(TestSite site, string call, params string[] form)
        {
            // With no pairs the form is null.
            return Ok(site.Call(Query(call), form.Length > 0 ? TestSite.Form(form) : null));
        }

        /// <summary>
        /// Every upload goes in the "File" form field, with the given name and bytes.
        /// </summary>
        private static string Up(TestSite site, string call, string fileName, byte[] content)
        {
            return Ok(site.Upload(Query(call), "File", fileName, content));
        }

        /// <summary>
        /// Splits at the first colon: "Movie:GetHitCount&amp;ID=3" becomes the prefix plus
        /// "Movie&amp;Operation=GetHitCount&amp;ID=3". A call without a colon makes IndexOf return
        /// -1, and Substring then throws ArgumentOutOfRangeException.
        /// </summary>
        private static string Query(string call)
        {
            int colon = call.IndexOf(':');
            return M + call.Substring(0, colon) + "&Operation=" + call.Substring(colon + 1);
        }

        private static string Add(TestSite site, string obj, params string[] form)
        {
            return Op(site, obj + ":Add", form);
        }

        /// <summary>
        /// Calls GetInnerIDFromGuid by reflection, so one helper serves every object type. A body
        /// that is not a guid makes new Guid throw.
        /// </summary>
        private static int Inner(TestSite site, string obj, string guid)
        {
            object bll = new Manager().CreateObject(obj, 9, "en", true);
            return (int)bll.GetType().GetMethod("GetInnerIDFromGuid").Invoke(bll, new object[] { new Guid(guid) });
        }

        /// <summary>
        /// A non-empty query must begin with "&amp;", because it is appended right after the
        /// operation name.
        /// </summary>
        private static string List(TestSite site, string obj, string query = "")
        {
            return Op(site, obj + ":List" + query);
        }

        /// <summary>
        /// Square images, so callers can pick small sources and compare them with the fixed
        /// thumbnail size.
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
        /// Each call builds a new Manager, so the object is separate from the TestSite's handler.
        /// </summary>
        private static T Bll<T>(string name)
        {
            return (T)new Manager().CreateObject(name, 9, "en", true);
        }

        [Fact]
        public void ManageMovies()
        {
            using (TestSite site = new TestSite())
            {
                string alpha = Add(site, "Movie", "Name", "Alpha", "Premiere", "1999-05");
                // The first inner id comes from the handler and the second from Inner, so both
                // ways of mapping a guid are used.
                int first = int.Parse(Op(site, "Movie:GetInnerIDFromGuid&ID=" + alpha));
                int second = Inner(site, "Movie", Add(site, "Movie", "Name", "Beta", "Premiere", "2004"));
                Op(site, "Movie:Modify&ID=" + first, "Name", "Alpha Prime", "CategoryName", "");
                // The sequence ends with both movies checked and recommended, but not held or
                // recycled.
                foreach (string op in new[] { "UnCheck", "Check", "Recommend", "Hold", "UnHold", "Recycle", "Recover" })
                    Op(site, "Movie:" + op + "&ID=" + first + "|" + second);
                Op(site, "Movie:UnRecommend&ID=" + second);
                // Once Beta is unrecommended, the filter P1998_8_151=1 leaves it out and =0
                // includes it.
                Assert.True(!List(site, "Movie", "&Condition=P1998_8_151=1").Contains("Beta") && List(site, "Movie", "&Condition=P1998_8_151=0").Contains("Beta"));
                Op(site, "Movie:Recommend&ID=" + second);
                // After Beta is recommended again and moved before Alpha, sorting on field 140
                // must list Beta first.
                Op(site, "Movie:MoveRecommend&From=" + second + "&To=" + first);
                string list = List(site, "Movie", "&Condition=P1998_8_151=true&Sort=P1998_8_140");
                Assert.True(list.IndexOf("Beta") < list.IndexOf("Alpha Prime"), list);
                Op(site, "Movie:Hold&ID=" + first + "|" + second);
                Op(site, "Movie:MoveHold&From=" + second + "&To=" + first);
                Assert.Matches("(?s)Beta.*Alpha Prime", List(site, "Movie", "&Condition=P1998_8_152=true&Sort=P1998_8_141"));

                // Two hits, one up, one down and no error give "2 1 1 0".
                foreach (string op in new[] { "IncrementHitCount", "IncrementHitCount", "IncrementUp", "IncrementDown" })
                    Op(site, "Movie:" + op + "&ID=" + first);
                Assert.Equal("2 1 1 0", string.Join(" ", new[] { "GetHitCount", "GetUp", "GetDown", "GetError" }.Select(op => Op(site, "Movie:" + op + "&ID=" + first))));

                Op(site, "Movie:Replace", "Property", "Name", "From", "Prime", "To", "Omega");
                Assert.Contains("Alpha Omega", List(site, "Movie"));

                using (var movie = Bll<MB.Movie>("Movie"))
                {
                    // Field 156 was never set on the first movie, and it reads back as DBNull.
                    Assert.Equal(DBNull.Value, movie.Get(first)["P1998_8_156"]);
                    // The premiere "1999-05" counts as year 1999. Page 1 of size 1 in ascending
                    // order returns that single year, and -1, -1 with no sort returns both years,
                    // 2004 first.
                    Assert.Equal("1999", Assert.Single(movie.GetYearList(1, 1, "ASC").Rows.Cast<DataRow>())["Year"]);
                    Assert.Equal(new[] { "2004", "1999" }, movie.GetYearList(-1, -1, null).Rows.Cast<DataRow>().Select(r => r["Year"].ToString()));
                }

                Op(site, "Movie:Delete&ID=" + first + "|" + second);
                Assert.DoesNotContain("Beta", List(site, "Movie"));
            }
        }

        [Fact]
        public void UploadMoviePicturesAndThumbnails()
        {
            using (TestSite site = new TestSite())
            {
                int id = Inner(site, "Movie", Add(site, "Movie", "Name", "Pic"));
                // MakeThumbnail=true builds a thumbnail from the uploaded picture. The explicit
                // thumbnail upload follows, and CreateAllThumbnail then rebuilds it again.
                Up(site, "Movie:UploadPicture&MakeThumbnail=true&ID=" + id, "a.png", Png(40));
                Up(site, "Movie:UploadThumbnail&ID=" + id, "t.png", Png(10));
                Assert.Contains("/data/9/movie/big/a.png", List(site, "Movie"));
                Op(site, "Movie:CreateAllThumbnail");
                string made;
                using (var movie = Bll<MB.Movie>("Movie"))
                    made = movie.Get(id)["P1998_8_134"].ToString();
                // The rebuilt thumbnail path starts with the movie's inner id and an underscore.
                // The image is 100x90, not the 40 or 10 pixel square of the sources.
                Assert.StartsWith("/data/9/movie/small/" + id + "_", made);
                using (Image thumb = Image.FromFile(site.MapPath(made)))
                    Assert.Equal(new Size(100, 90), thumb.Size);
            }
        }

        [Fact]
        public void ManageUrlsAndPackFiles()
        {
            using (TestSite site = new TestSite())
            {
                string movie = Add(site, "Movie", "Name", "Film");
                // NeedPack=true writes an .asx file named after the URL's inner id, under the
                // language folder of instance 9, as soon as the row is added.
                int url = Inner(site, "Movie.Url", Add(site, "Movie.Url", "MovieID", movie, "PlayerID", TestSite.SamplePlayer, "Name", "Part 1",
                    "URL", "http://example.org/1.wmv", "NeedPack", "true", "Download", ""));
                Assert.Equal("<asx version=\"3.0\"><entry><title>Part 1</title><ref href=\"http://example.org/1.wmv\" /></entry></asx>", File.ReadAllText(site.MapPath("/cache/pack/9/en/" + url + ".asx")));
                Op(site, "Movie.Url:Modify&ID=" + url, "Name", "Part One");
                Op(site, "Movie.Url:IncrementError&ID=" + url);
                Assert.Equal("1", Op(site, "Movie.Url:GetError&ID=" + url));
                // Uploading a play file switches the pack's href to the local /data/9/play path.
                Up(site, "Movie.Url:UploadForPlay&ID=" + url, "1.wmv", new byte[] { 1, 2 });
                Assert.Contains("<ref href=\"/data/9/play/1.wmv\" />", File.ReadAllText(site.MapPath("/cache/pack/9/en/" + url + ".asx")));
                Up(site, "Movie.Url:UploadForDownload&ID=" + url, "1.zip", new byte[] { 3 });
                string list = List(site, "Movie.Url", "&Condition=P1998_10_98=" + movie);
                Assert.Contains("Part One", list);
                Assert.Contains("/data/9/play/1.wmv", list);
                Assert.Contains("/data/9/download/1.zip", list);
                // Field 312 holds "admin", although no form pair sets it.
                using (var urls = Bll<MB.Movie.Url>("Movie.Url"))
                    Assert.Equal("admin", urls.Get(url)["P1998_10_312"]);

                // Rebuilding all packs leaves no pack folder for instance 9 at all.
                Op(site, "Movie.Url:CreateAllPackFile");
                Assert.False(Directory.Exists(site.MapPath("/cache/pack/9")));
                Op(site, "Movie.Url:Delete&ID=" + url);
                Assert.DoesNotContain("Part One", List(site, "Movie.Url"));
            }
        }

        [Fact]
        public void LinkDirectorsActorsAndTags()
        {
            using (TestSite site = new TestSite())
            {
                string movie = Add(site, "Movie", "Name", "Film");
                string ann = Add(site, "Person", "Name", "Ann");
                string bob = Add(site, "Person", "Name", "Bob");
                string tag = Add(site, "Tag", "Name", "Drama");
                Add(site, "Movie.Director", "MovieID", movie, "DirectorID", ann);
                Add(site, "Movie.Actor", "MovieID", movie, "ActorID", ann);
                Add(site, "Movie.Actor", "MovieID", movie, "ActorID", bob);
                Add(site, "Movie.Tag", "MovieID", movie, "TagID", tag);
                Assert.Contains("Ann", List(site, "Movie.Director", "&Condition=P1998_11_112=" + movie));
                Assert.Contains("Drama", List(site, "Movie.Tag"));
                using (var actors = Bll<MB.Movie.Actor>("Movie.Actor"))
                {
                    // Ann and Bob each have one actor link, so page 1 of size 10 holds both rows,
                    // and the filter count agrees.
                    Assert.Equal(2, actors.FilterList(1, 10, "UsedTimes DESC").Rows.Count);
                    Assert.Equal(2, actors.GetFilterRecordCount());
                }
                // Actor and tag links are deleted by the pair of guids, not by an inner id.
                Op(site, "Movie.Actor:Delete&MovieID=" + movie + "&ActorID=" + bob);
                Assert.DoesNotContain("Bob", List(site, "Movie.Actor"));
                Op(site, "Movie.Tag:Delete&MovieID=" + movie + "&TagID=" + tag);
                Assert.DoesNotContain("Drama", List(site, "Movie.Tag"));
            }
        }

        [Fact]
        public void ManagePeople()
        {
            using (TestSite site = new TestSite())
            {
                string sex = Add(site, "Sex", "Name", "Female");
                string ann = Add(site, "Person", "Name", "Ann", "SexID", sex, "SexName", "Female", "PageID", "ann");
                int first = Inner(site, "Person", ann);
                int second = Inner(site, "Person", Add(site, "Person", "Name", "Bob"));
                Op(site, "Person:Modify&ID=" + second, "Name", "Bobby");
                // The sequence ends with both people unchecked and recommended, but not held or
                // recycled.
                foreach (string op in new[] { "Check", "UnCheck", "Recommend", "Hold", "UnHold", "Recycle", "Recover" })
                    Op(site, "Person:" + op + "&ID=" + first + "|" + second);
                // Moving Bobby before Ann makes the sort on field 51 list Bobby first among the
                // recommended people.
                Op(site, "Person:MoveRecommend&From=" + second + "&To=" + first);
                string list = List(site, "Person", "&Condition=P1998_5_61=1&Sort=P1998_5_51");
                Assert.True(TestSite.InOrder(list, "Bobby", "Ann"), list);
                Op(site, "Person:UnRecommend&ID=" + second);
                Assert.DoesNotContain("Bobby", List(site, "Person", "&Condition=P1998_5_61=true"));

                // One hit, two ups and one down give "1 2 1"; no error counter is read for people.
                foreach (string op in new[] { "IncrementHitCount", "IncrementUp", "IncrementUp", "IncrementDown" })
                    Op(site, "Person:" + op + "&ID=" + first);
                Assert.Equal("1 2 1", string.Join(" ", new[] { "GetHitCount", "GetUp", "GetDown" }.Select(op => Op(site, "Person:" + op + "&ID=" + first))));

                string male = Add(site, "Sex", "Name", "Male");
                // Replace switches SexID from the Female guid to the Male guid. Reading Ann by
                // page id "ann" then shows "Male" in field 69.
                Op(site, "Person:Replace", "Property", "SexID", "From", sex, "To", male);
                using (var people = Bll<MB.Person>("Person"))
                {
                    Assert.Equal("Male", people.Get("ann")["P1998_5_69"]);
                    // Get by guid returns the same row, whose field 38 equals the inner id.
                    Assert.Equal(first, people.Get(new Guid(ann))["P1998_5_38"]);
                }

                string tag = Add(site, "Tag", "Name", "Star");
                int link = Inner(site, "Person.Tag", Add(site, "Person.Tag", "PersonID", ann, "TagID", tag));
                Assert.Contains("Star", List(site, "Person.Tag", "&Condition=P1998_6_31=" + ann));
                using (var tags = Bll<MB.Person.Tag>("Person.Tag"))
                    Assert.Equal("1", tags.FilterList(-1, -1, null).Rows[0]["P1998_6_36"].ToString());
                Op(site, "Person.Tag:Delete&ID=" + link);
                Assert.DoesNotContain("Star", List(site, "Person.Tag"));

                // Ann's picture makes a thumbnail that CreateAllThumbnail rebuilds at 100x90 as
                // small/ann.png. Bob's uploaded thumbnail keeps its own name.
                Up(site, "Person:UploadPicture&MakeThumbnail=true&ID=" + first, "ann.png", Png(30));
                Up(site, "Person:UploadThumbnail&ID=" + second, "bob.png", Png(8));
                Op(site, "Person:CreateAllThumbnail");
                Assert.Contains("/data/9/person/small/bob.png", List(site, "Person"));
                using (Image thumb = Image.FromFile(site.MapPath("/data/9/person/small/ann.png")))
                    Assert.Equal(new Size(100, 90), thumb.Size);

                Op(site, "Person:Delete&ID=" + first + "|" + second);
                Assert.DoesNotContain("Ann", List(site, "Person"));
            }
        }

        [Fact]
        public void ManageCategoriesAndLookups()
        {
            using (TestSite site = new TestSite())
            {
                int top = Inner(site, "MovieCategory", Add(site, "MovieCategory", "Name", "Top"));
                // Sub is created recommended. Top goes through the flag sequence and ends
                // unrecommended, so after the move the recommended filter shows Second but not
                // Top.
                int sub = Inner(site, "MovieCategory", Add(site, "MovieCategory", "Name", "Sub", "IsRecommended", "true"));
                Op(site, "MovieCategory:Modify&ID=" + sub, "Name", "Second");
                foreach (string op in new[] { "UnDisplay", "Display", "Recommend", "UnRecommend", "Hold", "UnHold" })
                    Op(site, "MovieCategory:" + op + "&ID=" + top);
                Op(site, "MovieCategory:Move&From=" + sub + "&To=" + top);
                string list = List(site, "MovieCategory", "&Condition=P1998_7_86=1");
                Assert.True(list.Contains("Second") && !list.Contains("Top"), list);
                Op(site, "MovieCategory:Recommend&ID=" + top);
                // Top is recommended again and moved before Second, so sorting on field 79 lists
                // Top first.
                Op(site, "MovieCategory:MoveRecommend&From=" + top + "&To=" + sub);
                Assert.Matches("(?s)Top.*Second", List(site, "MovieCategory", "&Condition=P1998_7_86=1&Sort=P1998_7_79"));
                Up(site, "MovieCategory:UploadPicture&ID=" + top, "top.png", Png(5));
                Assert.Contains("/top.png", List(site, "MovieCategory"));

                string asia = Add(site, "Region", "Name", "Asia");
                int china = Inner(site, "Region", Add(site, "Region", "Name", "China", "ParentID", asia));
                // China is moved from under Asia to under Europe, and the list then shows Europe
                // before China.
                Op(site, "Region:Move&From=" + china + "&To=" + Inner(site, "Region", Add(site, "Region", "Name", "Europe")));
                Assert.Matches("(?s)Europe.*China", List(site, "Region"));

                int web = Inner(site, "UrlCategory", Add(site, "UrlCategory", "Name", "Web", "UrlPrefix", "http://"));
                // Ftp is moved next to Web, which puts it first in the list.
                Op(site, "UrlCategory:Move&From=" + Inner(site, "UrlCategory", Add(site, "UrlCategory", "Name", "Ftp", "UrlPrefix", "ftp://")) + "&To=" + web);
                Assert.Matches("(?s)Ftp.*Web", List(site, "UrlCategory"));

                int company = Inner(site, "Company", Add(site, "Company", "Name", "Studio", "FoundedDate", "1990-01-02", "Phone", "123"));
                Up(site, "Company:UploadLogo&ID=" + company, "logo.png", Png(5));
                Assert.Contains("logo.png", List(site, "Company"));

                // Language, Sex and Tag share the add, rename, delete cycle; only Tag also has a
                // hit counter.
                foreach (string obj in new[] { "Language", "Sex", "Tag" })
                {
                    int id = Inner(site, obj, Add(site, obj, "Name", obj + "1"));
                    Op(site, obj + ":Modify&ID=" + id, "Name", obj + "2");
                    if (obj == "Tag")
                    {
                        Op(site, "Tag:IncrementHitCount&ID=" + id);
                        Assert.Equal("1", Op(site, "Tag:GetHitCount&ID=" + id));
                    }
                    Op(site, obj + ":Delete&ID=" + id);
                    Assert.DoesNotContain(obj + "2", List(site, obj));
                }

                // deleted in English, a tag leaves the Chinese name lists of movies and people in step with their page ids
                int t1 = Inner(site, "Tag", Add(site, "Tag", "Name", "T1")), t2 = Inner(site, "Tag", Add(site, "Tag", "Name", "T2"));
                // Adds a row in the Chinese instance whose pipe-separated tag names line up with
                // the page ids of t1 and t2. The page field lists are left empty to match.
                Func<string, Guid> zhAdd = obj => new Guid(Ok(site.Call("InstanceID=9&Lang=zh&Object=" + obj + "&Operation=Add", TestSite.Form("Name", "甲乙",
                    "TagNames", "|甲|乙|", "TagPageIDs", "|" + t1 + "|" + t2 + "|", "TagPageGenerates", "|||", "TagPageTemplates", "|||", "TagPageExtensions", "|||"))));
                Guid film = zhAdd("Movie"), ann = zhAdd("Person");
                Op(site, "Tag:Delete&ID=" + t1);
                using (var movies = (MB.Movie)new Manager().CreateObject("Movie", 9, "zh", true))
                using (var people = (MB.Person)new Manager().CreateObject("Person", 9, "zh", true))
                    Assert.Equal("|乙| |乙|", movies.Get(film)["P1998_8_162"] + " " + people.Get(ann)["P1998_5_71"]);
            }
        }

        [Fact]
        public void CommentOnMoviesAndPeople()
        {
            using (TestSite site = new TestSite())
            {
                string movie = Add(site, "Movie", "Name", "Film");
                string person = Add(site, "Person", "Name", "Ann");
                // Fields of each entry: object, owner field, owner guid, checked field, checker
                // field, and a condition on the owner's name.
                foreach (string[] c in new[] { new[] { "MovieComment", "MovieID", movie, "P1998_16_208", "P1998_16_199", "P1998_16_207='Film'" }, new[] { "PersonComment", "PersonID", person, "P1998_17_223", "P1998_17_214", "P1998_17_222='Ann'" } })
                {
                    // Added unchecked with Creator Bob. Check then sets the flag to true and the
                    // checker to admin, and UnCheck sets the flag back to false.
                    int id = Inner(site, c[0], Add(site, c[0], c[1], c[2], "Content", "nice", "IsChecked", "false", "Creator", "Bob"));
                    Op(site, c[0] + ":Modify&ID=" + id, "Content", "very nice");
                    Op(site, c[0] + ":Check&ID=" + id);
                    string list = List(site, c[0], "&Condition=" + c[5]);
                    Assert.True(list.Contains("very nice") && list.Contains("<" + c[3] + ">true<") && list.Contains("<" + c[4] + ">admin<"), list);
                    Op(site, c[0] + ":UnCheck&ID=" + id);
                    Assert.Contains("<" + c[3] + ">false<", List(site, c[0]));
                    Op(site, c[0] + ":Delete&ID=" + id);
                    Assert.DoesNotContain("very nice", List(site, c[0]));
                }
            }
        }

        [Fact]
        public void DeleteAndUploadKeepFilesOutsideTheirFolder()
        {
            using (TestSite site = new TestSite())
            {
                int film = Inner(site, "Movie", Add(site, "Movie", "Name", "Film"));
                Up(site, "Movie:UploadPicture&ID=" + film, "a.png", Png(5));
                string picture = "/data/9/movie/big/a.png";
                // The logo, category, person and copied movie all name the film's picture path. A
                // new logo upload and three deletes leave the file in place; only deleting the
                // film that uploaded it removes it.
                Up(site, "Company:UploadLogo&ID=" + Inner(site, "Company", Add(site, "Company", "Name", "Studio", "Logo", picture)), "logo.png", Png(5));
                Op(site, "MovieCategory:Delete&ID=" + Inner(site, "MovieCategory", Add(site, "MovieCategory", "Name", "Top", "Picture", picture)));
                Op(site, "Person:Delete&ID=" + Inner(site, "Person", Add(site, "Person", "Name", "Ann", "Picture", picture)));
                Op(site, "Movie:Delete&ID=" + Inner(site, "Movie", Add(site, "Movie", "Name", "Copy", "Thumbnail", picture)));
                Assert.True(File.Exists(site.MapPath(picture)));
                Op(site, "Movie:Delete&ID=" + film);
                Assert.False(File.Exists(site.MapPath(picture)));
            }
        }

        [Fact]
        public void ReparentingLeavesSiblingsWithTheSameLeadingDigits()
        {
            using (TestSite site = new TestSite())
            {
                // Each object gets ten siblings, which take inner ids 1 to 10 on a new site, and a
                // child under the tenth. Ids 1 and 10 share a leading digit, and the child must
                // survive moving row 1 under row 5 and then deleting row 5.
                foreach (string obj in new[] { "Region", "UrlCategory", "MovieCategory" })
                {
                    string[] ids = Enumerable.Range(1, 10).Select(i => Add(site, obj, "Name", obj + i)).ToArray();
                    Add(site, obj, "Name", "Child", "ParentID", ids[9]);
                    Op(site, obj + ":Modify&ID=1", "ParentID", ids[4]);
                    Op(site, obj + ":Delete&ID=5");
                    Assert.Contains("Child", List(site, obj));
                }
            }
        }

        [Fact]
        public void ModuleSettings()
        {
            using (TestSite site = new TestSite())
            {
                // The settings are read back by field through the config object, and both uploaded
                // default thumbnails must exist at the paths it stores.
                Op(site, "InstanceConfig:SetBasicSettings", "MovieThumbnailWidth", "64", "CheckComment", "true", "PlayFolder", "/media/play/");
                Up(site, "InstanceConfig:UploadMovieDefaultThumbnail", "m.png", Png(4));
                Up(site, "InstanceConfig:UploadPersonDefaultThumbnail", "p.png", Png(4));
                using (var config = Bll<MB.InstanceConfig>("InstanceConfig"))
                {
                    var settings = config.GetBasicSettings();
                    Assert.Equal("64", settings["P1998_1_4"]);
                    Assert.Equal("true", settings["P1998_1_297"]);
                    Assert.Equal("/media/play/", settings["P1998_1_2"]);
                    Assert.True(File.Exists(site.MapPath(settings["P1998_1_8"])), settings["P1998_1_8"]);
                    Assert.True(File.Exists(site.MapPath(settings["P1998_1_9"])), settings["P1998_1_9"]);
                }
            }
        }
    }
}
