/*
 * Drives the article module through the site's service endpoint the way a browser would. Each call
 * sends instance 2, language en, an Object and an Operation, with an optional form. The helpers
 * fail the test unless the reply status is 200. List replies are parsed as XML whose root children
 * are rows, with values read by column-id element names, so the asserts depend on the row order
 * List returns: newest first for articles, tags, comments and specials, but a different order for
 * categories. Each test builds its own TestSite in a using block. A few checks skip HTTP and read
 * module objects through site.Manager.CreateObject to see raw booleans and DBNull.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using QuanoRen.ArticleModule;
using Xunit;

namespace Backend.Tests
{
    public class ArticleTests
    {
        /// <summary>
        /// Q ends in "Object=" so callers append the object name straight after it.
        /// </summary>
        private const string Q = "InstanceID=2&Lang=en&Object=", Cat = "ArticleCategory";

        /// <summary>
        /// The form is given as alternating name and value strings; with none, null is sent. The
        /// operation may carry extra query pairs after its name: "Modify&amp;ID=5" becomes
        /// "...&amp;Operation=Modify&amp;ID=5". The reply's ToString is the failure message, so a
        /// failed call shows what came back.
        /// </summary>
        private static string Do(TestSite site, string obj, string operation, params string[] form)
        {
            Reply r = site.Call(Q + obj + "&Operation=" + operation, form.Length > 0 ? TestSite.Form(form) : null);
            Assert.True(r.Status == 200, r.ToString());
            return r.Body;
        }

        private static List<XElement> Rows(TestSite site, string obj, string condition = null)
        {
            // The condition is SQL text and must be URL-encoded. Sent raw, a value such as
            // '+mo+no+' would reach the server with spaces in place of its plus signs.
            string body = Do(site, obj, "List" + (condition == null ? "" : "&Condition=" + HttpUtility.UrlEncode(condition)));
            // An empty body means no rows and is handled before XDocument.Parse, which throws on
            // an empty string.
            return body.Length == 0 ? new List<XElement>() : XDocument.Parse(body).Root.Elements().ToList();
        }

        private static string[] Col(TestSite site, string obj, string column, string condition = null)
        {
            // A row without the element yields null. The asserts use this to see columns that a
            // row leaves out, such as an article added without Content.
            return Rows(site, obj, condition).Select(x => x.Element(column) == null ? null : x.Element(column).Value).ToArray();
        }

        private static int Add(TestSite site, string obj, params string[] form)
        {
            // Two calls are made here. Add answers with the new row's Guid, and GetInnerIDFromGuid
            // turns it into the integer id that Modify, Delete and the state operations take.
            return int.Parse(Do(site, obj, "GetInnerIDFromGuid&ID=" + Do(site, obj, "Add", form)));
        }

        [Fact]
        public void ManageArticles()
        {
            using (TestSite site = new TestSite())
            {
                string a = Do(site, "Article", "Add", "Title", "First", "Content", "Body");
                int ia = int.Parse(Do(site, "Article", "GetInnerIDFromGuid&ID=" + a));
                int ib = Add(site, "Article", "Title", "Second");
                // Checks the Guid to inner id mapping in both directions for the same row.
                Assert.Equal(a, Do(site, "Article", "GetGuidFromInnerID&ID=" + ia));
                Do(site, "Article", "Modify&ID=" + ia, "Title", "Changed");
                // Newest first: the second article, then the first one renamed by Modify.
                Assert.Equal(new[] { "Second", "Changed" }, Col(site, "Article", "P2194_2_30"));
                // The second article was added without Content, so its column is absent and reads
                // as null.
                Assert.Equal(new[] { null, "Body" }, Col(site, "Article", "P2194_2_113"));
                // Several ids joined with '|' are handled by one call.
                Do(site, "Article", "Delete&ID=" + ia + "|" + ib);
                Assert.Empty(Rows(site, "Article"));
            }
        }

        [Fact]
        public void ArticleStatesAndOrders()
        {
            using (TestSite site = new TestSite())
            {
                // All three start recommended and held, so each gets a nonzero weight in both
                // orders when it is added.
                int[] ids = Enumerable.Range(0, 3).Select(i => Add(site, "Article", "Title", "T" + i, "IsRecommended", "true", "IsHeld", "true")).ToArray();
                foreach (string op in new[] { "Recycle", "Check", "UnRecommend", "UnHold" })
                    Do(site, "Article", op + "&ID=" + ids[0] + "|" + ids[1]);
                // Recover and UnCheck undo two of the four steps for ids[1] only, while ids[0] is
                // restored through Recommend and Hold.
                Do(site, "Article", "Recover&ID=" + ids[1]);
                Do(site, "Article", "UnCheck&ID=" + ids[1]);
                Do(site, "Article", "Recommend&ID=" + ids[0]);
                Do(site, "Article", "Hold&ID=" + ids[0]);
                Do(site, "Article", "MoveRecommend&From=" + ids[2] + "&To=" + ids[0]);
                Do(site, "Article", "MoveHold&From=" + ids[2] + "&To=" + ids[0]);
                using (IArticle article = (IArticle)site.Manager.CreateObject("Article", 2, "en", true))
                {
                    // Get returns stored values, so these compare as booleans rather than as the
                    // list's text. Only the first article reads true on both columns.
                    Assert.Equal(new object[] { true, false, false }, ids.Select(i => article.Get(i)["P2194_2_42"]));
                    Assert.Equal(new object[] { true, false, false }, ids.Select(i => article.Get(i)["P2194_2_41"]));
                }
                // newest first: the first, recommended (held) again as 4, gave that place to the third (3)
                Assert.Equal(new[] { "4", "0", "3" }, Col(site, "Article", "P2194_2_37"));
                // The held weights follow the same steps as the recommended ones, so they end
                // equal.
                Assert.Equal(new[] { "4", "0", "3" }, Col(site, "Article", "P2194_2_38"));
                // moved onto an equal weight (both 0), it takes the place just above it
                int id = Add(site, "Article", "Title", "T3");
                Do(site, "Article", "MoveRecommend&From=" + ids[1] + "&To=" + id);
                // Worked from the asserts, in newest-first order. The weights were 4, 0, 3 and the
                // new article had 0. ids[1] takes 1, just above the new article, and every weight
                // from 1 up moves one higher: ids[0] goes from 3 to 4 and ids[2] from 4 to 5. The
                // new article stays at 0.
                Assert.Equal(new[] { "0", "5", "1", "4" }, Col(site, "Article", "P2194_2_37"));
            }
        }

        [Fact]
        public void ArticleCounters()
        {
            using (TestSite site = new TestSite())
            {
                int id = Add(site, "Article", "Title", "T");
                // The three counters are kept apart: two hits, one up and three downs on the same
                // article.
                foreach (string op in new[] { "IncrementHitCount", "IncrementHitCount", "IncrementUp", "IncrementDown", "IncrementDown", "IncrementDown" })
                    Do(site, "Article", op + "&ID=" + id);
                Assert.Equal("2", Do(site, "Article", "GetHitCount&ID=" + id));
                Assert.Equal("1", Do(site, "Article", "GetUp&ID=" + id));
                Assert.Equal("3", Do(site, "Article", "GetDown&ID=" + id));
            }
        }

        [Fact]
        public void ReplaceTextInAProperty()
        {
            using (TestSite site = new TestSite())
            {
                Add(site, "Article", "Title", "Hello World", "Content", "World of words");
                Add(site, "Article", "Title", "Other", "Content", "no match");
                // The property is named by its form name. The replacement applies to every
                // article, and only the matched substring is changed, not the whole value.
                Do(site, "Article", "Replace", "Property", "Title", "From", "World", "To", "There");
                Do(site, "Article", "Replace", "Property", "Content", "From", "World", "To", "Land");
                Assert.Equal(new[] { "Other", "Hello There" }, Col(site, "Article", "P2194_2_30"));
                // "no match" does not contain the text, so that article keeps its content
                // unchanged.
                Assert.Equal(new[] { "no match", "Land of words" }, Col(site, "Article", "P2194_2_113"));
            }
        }

        [Fact]
        public void UploadThumbnailAndDeleteItWithTheArticle()
        {
            using (TestSite site = new TestSite())
            {
                int id = Add(site, "Article", "Title", "T");
                // Posts pic.png as the Thumbnail file field. The reply body is the stored URL
                // under the instance's article_thumbnail folder.
                Reply r = site.Upload(Q + "Article&Operation=UploadThumbnail&ID=" + id, "Thumbnail", "pic.png", new byte[] { 1, 2, 3 });
                Assert.Equal("200 /data/2/article_thumbnail/pic.png", r.ToString());
                Assert.True(File.Exists(site.MapPath(r.Body)));
                // The upload also writes that URL into the article's thumbnail column.
                Assert.Equal(new[] { r.Body }, Col(site, "Article", "P2194_2_31"));
                Do(site, "File", "Delete&ID=" + Add(site, "File", "Name", "Picture", "URL", r.Body)); // an attachment linking the thumbnail
                // Deleting the attachment row that points at the same URL leaves the file on disk.
                Assert.True(File.Exists(site.MapPath(r.Body)));
                Do(site, "Article", "Delete&ID=" + id);
                // The file is removed only with the article whose thumbnail it is.
                Assert.False(File.Exists(site.MapPath(r.Body)));
            }
        }

        [Fact]
        public void TagArticlesAndManageTags()
        {
            using (TestSite site = new TestSite())
            {
                string article = Do(site, "Article", "Add", "Title", "T");
                string t1 = Do(site, "Tag", "Add", "Name", "csharp"), t2 = Do(site, "Tag", "Add", "Name", "+mo+no+");
                int i1 = int.Parse(Do(site, "Tag", "GetInnerIDFromGuid&ID=" + t1));
                int i2 = int.Parse(Do(site, "Tag", "GetInnerIDFromGuid&ID=" + t2));
                // Modify renames the tag by inner id, and the hit counter then applies to the same
                // row.
                Do(site, "Tag", "Modify&ID=" + i1, "Name", "C#");
                Do(site, "Tag", "IncrementHitCount&ID=" + i1);
                Assert.Equal("1", Do(site, "Tag", "GetHitCount&ID=" + i1));
                Assert.Equal(new[] { "+mo+no+", "C#" }, Col(site, "Tag", "P2194_5_68"));
                // The name holds plus signs, which only survive in this filter because Rows
                // URL-encodes the condition.
                Assert.Equal(new[] { "+mo+no+" }, Col(site, "Tag", "P2194_5_68", "P2194_5_68='+mo+no+'"));

                // Links are made from the Guids returned by Add, not from inner ids.
                Do(site, "Article.Tag", "Add", "ArticleID", article, "TagID", t1);
                Do(site, "Article.Tag", "Add", "ArticleID", article, "TagID", t2);
                // The link list shows the tag names in P2194_4_62, newest link first.
                Assert.Equal(new[] { "+mo+no+", "C#" }, Col(site, "Article.Tag", "P2194_4_62"));
                using (QuanoRen.ArticleModule.Article.ITag links = (QuanoRen.ArticleModule.Article.ITag)site.Manager.CreateObject("Article.Tag", 2, "en", true))
                {
                    // DataTable.Select filters the returned rows in memory by the tag name column.
                    DataRow[] cloud = links.FilterList(-1, -1, null).Select("P2194_4_62='C#'");
                    Assert.Equal(1, Convert.ToInt32(cloud.Single()["P2194_4_64"]));
                    Assert.Equal(1, Convert.ToInt32(cloud.Single()["P2194_4_65"]));
                    // The record count covers both links from the FilterList call just made.
                    Assert.Equal(2, links.GetFilterRecordCount());
                }
                // A single link is removed by naming both its article and its tag Guid.
                Do(site, "Article.Tag", "Delete&ArticleID=" + article + "&TagID=" + t2);
                Assert.Equal(new[] { "C#" }, Col(site, "Article.Tag", "P2194_4_62"));
                Do(site, "Tag", "Delete&ID=" + i2);
                // After the link and the tag are deleted, only C# remains in either list.
                Assert.Equal(new[] { "C#" }, Col(site, "Tag", "P2194_5_68"));
            }
        }

        [Fact]
        public void ManageCategories()
        {
            using (TestSite site = new TestSite())
            {
                string a = Do(site, Cat, "Add", "Name", "A");
                string b = Do(site, Cat, "Add", "Name", "B", "ParentID", a);
                int ia = int.Parse(Do(site, Cat, "GetInnerIDFromGuid&ID=" + a));
                int ib = int.Parse(Do(site, Cat, "GetInnerIDFromGuid&ID=" + b));
                int ic = Add(site, Cat, "Name", "C");
                // C starts out unrecommended and unheld, and Modify sets both flags together with
                // the new name.
                Do(site, Cat, "Modify&ID=" + ic, "Name", "C2", "IsRecommended", "true", "IsHeld", "true");
                // Display covers A and C, then UnDisplay takes C back, which leaves A alone as
                // displayed in the 684 assert.
                Do(site, Cat, "Display&ID=" + ia + "|" + ic);
                Do(site, Cat, "UnDisplay&ID=" + ic);
                foreach (string op in new[] { "Recommend", "Hold" })
                {
                    Do(site, Cat, op + "&ID=" + ia + "|" + ib);
                    Do(site, Cat, "Un" + op + "&ID=" + ib);
                    // With op set to "Hold", the same three calls use UnHold and MoveHold, so both
                    // weight columns end the same.
                    Do(site, Cat, "Move" + op + "&From=" + ia + "&To=" + ic);
                }
                // Categories are listed A, B, C2 here, which is not the newest-first order of the
                // other objects.
                Assert.Equal(new[] { "A", "B", "C2" }, Col(site, Cat, "P2194_1_4"));
                Assert.Equal(new[] { "true", "false", "false" }, Col(site, Cat, "P2194_1_104"));
                Assert.Equal(new[] { "1", "0", "2" }, Col(site, Cat, "P2194_1_5"));
                Assert.Equal(new[] { "1", "0", "2" }, Col(site, Cat, "P2194_1_6"));
                // Index 1 is B, whose parent column holds A's Guid.
                Assert.Equal(a, Col(site, Cat, "P2194_1_3")[1]);

                // B (with its child D) moves out of A to C's level and place: deleting A then leaves B and D,
                // deleting B takes D with it
                int id = Add(site, Cat, "Name", "D", "ParentID", b);
                Do(site, Cat, "MoveHold&From=" + id + "&To=" + ib); // both 0: D takes the place just above B
                // Worked from the asserts. Before the move, A, B and C2 had 1, 0 and 2, and D had
                // 0. D takes 1, just above B, and the weights from 1 up shift: A goes to 2 and C2
                // to 3.
                Assert.Equal(new[] { "2", "0", "3", "1" }, Col(site, Cat, "P2194_1_6"));
                // Move without a suffix changes where B sits in the tree. After it B follows C2
                // with D still under it, and A is left with no child.
                Do(site, Cat, "Move&From=" + ib + "&To=" + ic);
                Assert.Equal(new[] { "A", "C2", "B", "D" }, Col(site, Cat, "P2194_1_4"));
                // B is no longer under A, so deleting A leaves B and D.
                Do(site, Cat, "Delete&ID=" + ia);
                Assert.Equal(new[] { "C2", "B", "D" }, Col(site, Cat, "P2194_1_4"));
                // Deleting B also deletes its child D.
                Do(site, Cat, "Delete&ID=" + ib);
                Assert.Equal(new[] { "C2" }, Col(site, Cat, "P2194_1_4"));
                // a picture goes with its category
                Reply r = site.Upload(Q + Cat + "&Operation=UploadPicture&ID=" + ic, "Picture", "cat.png", new byte[] { 1, 2 });
                // Category pictures are stored under a language folder, en, unlike article
                // thumbnails and attachments.
                Assert.Equal("200 /data/2/en/article_category/cat.png", r.ToString());
                Assert.Equal(new[] { r.Body }, Col(site, Cat, "P2194_1_9"));
                Do(site, Cat, "Delete&ID=" + ic);
                // The picture file is removed with its category.
                Assert.False(File.Exists(site.MapPath(r.Body)));
            }
        }

        [Fact]
        public void ManageComments()
        {
            using (TestSite site = new TestSite())
            {
                string article = Do(site, "Article", "Add", "Title", "T");
                Do(site, "ArticleComment", "Add", "ArticleID", article, "Content", "first", "Creator", "bob");
                Do(site, "ArticleComment", "Add", "ArticleID", article, "Content", "second");
                // ID=1 relies on comment inner ids starting at 1 in a fresh site, so 1 is "first".
                Do(site, "ArticleComment", "Modify&ID=1", "Content", "edited");
                Do(site, "ArticleComment", "Check&ID=1|2");
                Do(site, "ArticleComment", "UnCheck&ID=2");
                Assert.Equal(new[] { "second", "edited" }, Col(site, "ArticleComment", "P2194_6_75"));
                // Newest first: "second" was unchecked again, while "edited" stays checked.
                Assert.Equal(new[] { "false", "true" }, Col(site, "ArticleComment", "P2194_6_82"));
                // Each comment row carries its article's title, and 723 filters on that column.
                Assert.Equal(new[] { "T", "T" }, Col(site, "ArticleComment", "P2194_6_85"));
                Assert.Equal(new[] { "second", "edited" }, Col(site, "ArticleComment", "P2194_6_75", "P2194_6_85='T'"));
                Assert.Equal(new[] { "admin", "admin" }, Col(site, "ArticleComment", "P2194_6_76")); // the signed-in user, not the posted Creator
                Do(site, "ArticleComment", "Delete&ID=2");
                Assert.Equal(new[] { "edited" }, Col(site, "ArticleComment", "P2194_6_75"));
            }
        }

        [Fact]
        public void ManageAttachments()
        {
            using (TestSite site = new TestSite())
            {
                // The attachment starts with an empty URL, and Upload fills it in later.
                int id = Add(site, "File", "Name", "Doc", "URL", "");
                Do(site, "File", "Modify&ID=" + id, "Name", "Manual");
                Reply r = site.Upload(Q + "File&Operation=Upload&ID=" + id, "File", "manual.pdf", new byte[] { 7 });
                // The upload lands in the instance's file folder, the same path 773 expects as
                // that folder's setting.
                Assert.Equal("200 /data/2/file/manual.pdf", r.ToString());
                Assert.Equal(new[] { "Manual" }, Col(site, "File", "P2194_8_117"));
                Assert.Equal(new[] { r.Body }, Col(site, "File", "P2194_8_118"));
                Do(site, "Article", "Delete&ID=" + Add(site, "Article", "Title", "T", "Thumbnail", r.Body)); // an article showing it
                // Deleting an article whose thumbnail points at the file leaves the file on disk,
                // the reverse of the thumbnail test.
                Assert.True(File.Exists(site.MapPath(r.Body)));
                Do(site, "File", "Delete&ID=" + id);
                // The file goes only with its attachment row.
                Assert.False(File.Exists(site.MapPath(r.Body)));
                Assert.Empty(Rows(site, "File"));
            }
        }

        [Fact]
        public void ManageSpecialTopics()
        {
            using (TestSite site = new TestSite())
            {
                int s1 = Add(site, "Special", "Name", "Summer"), s2 = Add(site, "Special", "Name", "Winter");
                // Style is posted along with the name, but only the name column is asserted.
                Do(site, "Special", "Modify&ID=" + s1, "Name", "Autumn", "Style", "bold");
                Assert.Equal(new[] { "Winter", "Autumn" }, Col(site, "Special", "P2194_9_118"));
                Do(site, "Special", "Delete&ID=" + s2);
                Assert.Equal(new[] { "Autumn" }, Col(site, "Special", "P2194_9_118"));
            }
        }

        [Fact]
        public void ModuleSettings()
        {
            using (TestSite site = new TestSite())
            {
                // Settings are posted by their form names but read back by column ids:
                // ArticleThumbnailFolder becomes P2194_7_114 and CheckComment becomes P2194_7_113.
                Do(site, "InstanceConfig", "SetBasicSettings", "ArticleThumbnailFolder", "/data/2/thumbs/", "CheckComment", "true");
                using (IInstanceConfig config = (IInstanceConfig)site.Manager.CreateObject("InstanceConfig", 2, "en", true))
                {
                    Dictionary<string, string> settings = config.GetBasicSettings();
                    Assert.Equal("/data/2/thumbs/", settings["P2194_7_114"]);
                    Assert.Equal("true", settings["P2194_7_113"]);
                    // This value was never posted, so it comes from the module's own default.
                    Assert.Equal("/data/2/file/", settings["P2194_7_115"]);
                }
            }
        }

        [Fact]
        public void RecommendedAndHeldFiltersTakeOneAsTrue()
        {
            using (TestSite site = new TestSite())
            {
                foreach (string obj in new[] { "Article", Cat })
                {
                    string name = obj == "Article" ? "Title" : "Name";
                    Do(site, obj, "Add", name, "Plain");
                    Do(site, obj, "Add", name, "Top", "IsRecommended", "true", "IsHeld", "true");
                }
                // The flags posted as "true" must match the literal 1 in the condition, and rows
                // added without them must match 0.
                Assert.Equal(new[] { "Top" }, Col(site, "Article", "P2194_2_30", "P2194_2_39=1"));
                Assert.Equal(new[] { "Plain" }, Col(site, "Article", "P2194_2_30", "P2194_2_40=0"));
                Assert.Equal(new[] { "Top" }, Col(site, Cat, "P2194_1_4", "P2194_1_8=1"));
                Assert.Equal(new[] { "Plain" }, Col(site, Cat, "P2194_1_4", "P2194_1_7=0"));
            }
        }

        [Fact]
        public void EmptyCategoryAndSpecialNamesAreStoredAsNull()
        {
            using (TestSite site = new TestSite())
            {
                // An empty CategoryName is stored as DBNull, not as an empty string.
                int id = Add(site, "Article", "Title", "T", "CategoryName", "", "SpecialName", "x");
                // Clearing a name that was set through Modify also stores DBNull.
                Do(site, "Article", "Modify&ID=" + id, "SpecialName", "");
                using (IArticle article = (IArticle)site.Manager.CreateObject("Article", 2, "en", true))
                {
                    Assert.Equal(DBNull.Value, article.Get(id)["P2194_2_53"]);
                    Assert.Equal(DBNull.Value, article.Get(id)["P2194_2_134"]);
                }
            }
        }

        [Fact]
        public void AnonymousCallerIsRefused()
        {
            // Per the test's name, the site built with false serves anonymous callers. Both a
            // write (Add) and a read (List) must be refused with 403.
            using (TestSite site = new TestSite(false))
            {
                Assert.Equal(403, site.Call(Q + "Article&Operation=Add", TestSite.Form("Title", "T")).Status);
                Assert.Equal(403, site.Call(Q + Cat + "&Operation=List").Status);
            }
        }
    }
}
