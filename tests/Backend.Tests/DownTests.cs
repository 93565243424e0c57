/*
 * Drives the download service of instance 4 through a TestSite owned by the test class. xUnit
 * creates a new class instance for each test and calls Dispose after it, so each test starts on
 * its own site. Call and Upload build the query, and Ok requires status 200 before a body is used.
 * List parses a list body into row elements, V and D read column values from those rows, and Add
 * returns an object's inner number along with its guid. FilterList and the settings test call
 * business objects through the manager by reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using QuanoRen;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// IDisposable lets xUnit dispose the site after each test.
    /// </summary>
    public class DownTests : IDisposable
    {
        private readonly TestSite site = new TestSite();

        public void Dispose()
        {
            site.Dispose();
        }

        /// <summary>
        /// Returns the same reply so callers can read Body in one expression.
        /// </summary>
        private static Reply Ok(Reply r)
        {
            Assert.True(r.Status == 200, r.ToString());
            return r;
        }

        /// <summary>Service.ashx on the Down instance (4): GET without form, POST with form pairs.</summary>
        private string Call(string obj, string operation, string query = "", params string[] form)
        {
            // query is concatenated right after the operation name, so it must start with "&" or
            // be empty.
            return Ok(site.Call("InstanceID=4&Lang=en&Object=" + obj + "&Operation=" + operation + query,
                form.Length == 0 ? null : TestSite.Form(form))).Body;
        }

        /// <summary>
        /// Uploads post the file in a form field named "file".
        /// </summary>
        private string Upload(string obj, string operation, string query, string file, byte[] content)
        {
            return Ok(site.Upload("InstanceID=4&Lang=en&Object=" + obj + "&Operation=" + operation + query, "file", file, content)).Body;
        }

        private List<XElement> List(string obj, string condition = "")
        {
            // The condition is URI-escaped so "=" and "|" reach the server intact; an empty
            // condition still sends "&Condition=". Each child of the root element is one row.
            return XDocument.Parse(Call(obj, "List", "&Condition=" + Uri.EscapeDataString(condition))).Root.Elements().ToList();
        }

        private static string V(XElement row, string column)
        {
            // Returns null when the row has no such column element.
            XElement e = row.Element(column);
            return e == null ? null : e.Value;
        }

        private static string V(XElement row, params string[] columns)
        {
            // string.Join writes null as empty, so for a row with a = "1" and no b, V(row, "a",
            // "b") gives "1 ".
            return string.Join(" ", columns.Select(c => V(row, c)));
        }

        /// <summary>Adds an object: its inner ID, and its Guid in guid.</summary>
        private int Add(string obj, out string guid, params string[] form)
        {
            guid = Call(obj, "Add", "", form);
            // The second call turns the guid from Add into the inner number.
            return int.Parse(Call(obj, "GetInnerIDFromGuid", "&ID=" + guid));
        }

        /// <summary>Columns of one download as List gives them, joined by spaces.</summary>
        private string D(int id, params string[] columns)
        {
            // Single throws unless the filter on P1894_1_18 matches exactly one row.
            return V(List("Download", "P1894_1_18=" + id).Single(), columns);
        }

        private DataTable FilterList(string obj)
        {
            // Invokes the object's FilterList with (-1, -1, null) by reflection and disposes the
            // object afterwards.
            using (ObjectBase o = (ObjectBase)site.Manager.CreateObject(obj, 4, "en"))
                return (DataTable)o.GetType().GetMethod("FilterList").Invoke(o, new object[] { -1, -1, null });
        }

        /// <summary>
        /// Blank PNG of the given size; no fill is drawn, only the dimensions matter.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            using (Bitmap image = new Bitmap(width, height))
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Runs one pair of downloads through check, recycle, ordering, counters, text replace and
        /// delete.
        /// </summary>
        [Fact]
        public void ManageDownloads()
        {
            string ga, gb;
            int a = Add("Download", out ga, "Name", "Alpha", "IsRecommended", "true", "IsHeld", "true");
            int b = Add("Download", out gb, "Name", "Beta", "IsRecommended", "true", "IsHeld", "true");
            Call("Download", "Modify", "&ID=" + a, "Name", "Alpha one");
            Assert.Equal("Alpha one", D(a, "P1894_1_20"));

            Call("Download", "Check", "&ID=" + a + "|" + b);
            Call("Download", "UnCheck", "&ID=" + b);
            Call("Download", "Recycle", "&ID=" + a);
            // Filtering on P1894_1_54=true returns only a after Recycle and no rows after Recover.
            // P1894_1_53=true then returns only a, since b was unchecked.
            Assert.Equal(a.ToString(), V(List("Download", "P1894_1_54=true").Single(), "P1894_1_18"));
            Call("Download", "Recover", "&ID=" + a);
            Assert.Empty(List("Download", "P1894_1_54=true"));
            Assert.Equal(a.ToString(), V(List("Download", "P1894_1_53=true").Single(), "P1894_1_18"));

            Call("Download", "MoveRecommend", "&From=" + b + "&To=" + a);
            Call("Download", "MoveHold", "&From=" + b + "&To=" + a);
            // After b is moved onto a in both orders, b reads 1 in P1894_1_48 and P1894_1_49.
            Assert.Equal("1 1", D(b, "P1894_1_48", "P1894_1_49"));
            Call("Download", "UnRecommend", "&ID=" + a);
            Call("Download", "UnHold", "&ID=" + a);
            Assert.Equal("0 0", D(a, "P1894_1_48", "P1894_1_49"));
            Call("Download", "Recommend", "&ID=" + a);
            Call("Download", "Hold", "&ID=" + a);
            // Un- operations set both columns to 0, and Recommend and Hold then give a the value
            // 2.
            Assert.Equal("2 2", D(a, "P1894_1_48", "P1894_1_49"));

            foreach (string op in new[] { "IncrementHitCount", "IncrementUp", "IncrementUp", "IncrementDown" })
                Call("Download", op, "&ID=" + a);
            Assert.Equal("1", Call("Download", "GetHitCount", "&ID=" + a));
            Assert.Equal("2", Call("Download", "GetUp", "&ID=" + a));
            Assert.Equal("1", Call("Download", "GetDown", "&ID=" + a));
            // IncrementUp ran twice and the others once. GetDownCount stays 0 because no operation
            // here touches it.
            Assert.Equal("0", Call("Download", "GetDownCount", "&ID=" + a));

            // Replace rewrites "Alpha" to "Gamma" inside the Name property, so "Alpha one" becomes
            // "Gamma one".
            Call("Download", "Replace", "", "Property", "Name", "From", "Alpha", "To", "Gamma");
            Assert.Equal("Gamma one", D(a, "P1894_1_20"));

            Call("Download", "Delete", "&ID=" + b);
            Assert.Single(List("Download"));
            // After the delete, the guid no longer resolves and GetInnerIDFromGuid answers "0".
            Assert.Equal("0", Call("Download", "GetInnerIDFromGuid", "&ID=" + gb));
        }

        [Fact]
        public void UploadDownloadPictureAndThumbnail()
        {
            string g;
            int id = Add("Download", out g, "Name", "Pic");
            // With MakeThumbnail, the picture goes to big/ and the thumbnail to small/ under the
            // same file name.
            string picture = Upload("Download", "UploadPicture", "&ID=" + id + "&AddWaterMark=true&MakeThumbnail=true", "p.png", Png(200, 150));
            Assert.Equal("/data/4/download/big/p.png", picture);
            Assert.Equal(picture + " /data/4/download/small/p.png", D(id, "P1894_1_34", "P1894_1_35"));
            using (Image small = Image.FromFile(site.MapPath("/data/4/download/small/p.png")))
                Assert.Equal(new Size(100, 90), small.Size);

            // CreateAllThumbnail regenerates the thumbnail under a name starting with the
            // download's number and "_".
            Call("Download", "CreateAllThumbnail");
            string thumbnail = D(id, "P1894_1_35");
            Assert.StartsWith("/data/4/download/small/" + id + "_", thumbnail);
            Assert.True(File.Exists(site.MapPath(thumbnail)));

            // An uploaded thumbnail replaces the field value with its own path.
            string uploaded = Upload("Download", "UploadThumbnail", "&ID=" + id, "t.png", Png(40, 30));
            Assert.Equal(uploaded, D(id, "P1894_1_35"));
            Assert.True(File.Exists(site.MapPath(uploaded)));
            Call("Download", "Delete", "&ID=" + id);
            // Deleting the download removes both the uploaded thumbnail and the big picture.
            Assert.False(File.Exists(site.MapPath(uploaded)) || File.Exists(site.MapPath(picture)));

            // a picture field naming another file of the site: deleting the download leaves that file
            File.WriteAllText(site.MapPath("/readme.txt"), "site file");
            // The Picture and Thumbnail fields are set directly in the Add form rather than by
            // upload.
            Call("Download", "Delete", "&ID=" + Add("Download", out g, "Name", "Other", "Picture", "/readme.txt", "Thumbnail", "/readme.txt"));
            Assert.True(File.Exists(site.MapPath("/readme.txt")));
        }

        /// <summary>
        /// Covers an address linked to a download by guid, its counters, the file upload and
        /// delete.
        /// </summary>
        [Fact]
        public void ManageDownloadAddresses()
        {
            string g;
            int download = Add("Download", out g, "Name", "App");
            Call("Download.Url", "Add", "", "DownloadID", g, "Name", "Mirror", "URL", "http://a/x.zip");
            // Finds the address's number by filtering P1894_4_79 on the download's guid.
            int url = int.Parse(V(List("Download.Url", "P1894_4_79=" + g).Single(), "P1894_4_78"));
            Call("Download.Url", "Modify", "&ID=" + url, "Name", "Main");
            Assert.Equal("Main", V(List("Download.Url").Single(), "P1894_4_81"));

            Call("Download.Url", "IncrementDownCount", "&ID=" + url);
            Call("Download.Url", "IncrementError", "&ID=" + url);
            Assert.Equal("1", Call("Download.Url", "GetDownCount", "&ID=" + url));
            Assert.Equal("1", Call("Download.Url", "GetError", "&ID=" + url));
            // One IncrementDownCount on the address also raises the download's own count and its
            // P1894_1_52 column to 1.
            Assert.Equal("1", Call("Download", "GetDownCount", "&ID=" + download));
            Assert.Equal("1", D(download, "P1894_1_52"));

            string file = Upload("Download.Url", "UploadForDownload", "&ID=" + url, "x.zip", new byte[] { 1, 2, 3 });
            // The address file is stored in /data/4/download/ under the uploaded name, and its
            // path is saved in P1894_4_82.
            Assert.Equal("/data/4/download/x.zip", file);
            Assert.Equal(file, V(List("Download.Url").Single(), "P1894_4_82"));
            Assert.True(File.Exists(site.MapPath(file)));

            Call("Download.Url", "Delete", "&ID=" + url);
            Assert.Empty(List("Download.Url"));
        }

        /// <summary>
        /// Links a download to a platform and a tag by their guids, then checks that deleting a
        /// platform or tag trims the name lists stored on a download.
        /// </summary>
        [Fact]
        public void LinkPlatformsAndTags()
        {
            string g, pg, tg;
            Add("Download", out g, "Name", "App");
            int platform = Add("Platform", out pg, "Name", "Windows");
            Add("Tag", out tg, "Name", "free", "PageID", "gratis");
            Call("Download.Platform", "Add", "", "DownloadID", g, "PlatformID", pg);
            Call("Download.Tag", "Add", "", "DownloadID", g, "TagID", tg);
            Assert.Equal("Windows", V(List("Download.Platform", "P1894_11_11=" + g).Single(), "P1894_11_13"));
            Assert.Equal("free", V(List("Download.Tag", "P1894_14_71=" + g).Single(), "P1894_14_73"));

            DataRow row = FilterList("Download.Platform").Rows[0];
            Assert.Equal("Windows " + platform + " 1", row["P1894_11_13"] + " " + row["P1894_11_227"] + " " + row["P1894_11_15"]); // no page ID: the ID
            row = FilterList("Download.Tag").Rows[0];
            Assert.Equal("gratis 1", row["P1894_14_230"] + " " + row["P1894_14_76"]);

            // A platform link is deleted by the DownloadID and PlatformID pair, while a tag link
            // is deleted by its own number.
            Call("Download.Platform", "Delete", "&DownloadID=" + g + "&PlatformID=" + pg);
            Assert.Empty(List("Download.Platform"));
            Call("Download.Tag", "Delete", "&ID=" + V(List("Download.Tag").Single(), "P1894_14_70"));
            Assert.Empty(List("Download.Tag"));

            // a download naming them, its other platform and tag lists left empty as its form allows
            int two = Add("Download", out g, "Name", "Two", "PlatformNames", "|Windows|Linux|", "PlatformPageIDs", "|" + platform + "|linux|",
                "TagNames", "|free|open|", "TagPageIDs", "|gratis|open|");
            Call("Download", "Modify", "&ID=" + two, "Version", "2.0"); // an edit goes through despite the short lists
            Call("Platform", "Delete", "&ID=" + platform);
            // Single() shows that only the tag "free" exists; the names in "Two" did not create
            // Tag objects.
            Call("Tag", "Delete", "&ID=" + V(List("Tag").Single(), "P1894_15_166"));
            // Deleting Windows and free removes their entries: "|Windows|Linux|" becomes
            // "|Linux|", the page IDs become "|linux|", and the tag names become "|open|".
            Assert.Equal("|Linux| |linux| |open|", D(two, "P1894_1_64", "P1894_1_189", "P1894_1_193"));
        }

        [Fact]
        public void ReparentingLeavesCategoriesWithLongerIdsAlone()
        {
            string[] c = new string[12];
            // Inner numbers start at 1 and rise by one per Add, so c[i] is the guid of category i.
            for (int i = 1; i <= 11; i++) Assert.Equal(i, Add("Category", out c[i], "Name", "C" + i));
            string g;
            Add("Category", out g, "Name", "Under eleven", "ParentID", c[11]); // its edge 0.11 starts with category 1's 0.1
            // Category 1 is moved under 2 and then 2 is deleted; the child of 11 must still be
            // listed afterwards.
            Call("Category", "Modify", "&ID=1", "ParentID", c[2]);
            Call("Category", "Delete", "&ID=2");
            Assert.Contains(List("Category"), r => V(r, "P1894_2_90") == "Under eleven");
        }

        /// <summary>
        /// Covers display, recommend and hold flags and their moves on three categories,
        /// re-parenting with Move, picture upload and delete, then the same for URL categories.
        /// </summary>
        [Fact]
        public void ManageCategoriesAndUrlCategories()
        {
            string g1, g2, g3;
            int c1 = Add("Category", out g1, "Name", "Soft", "IsRecommended", "true", "IsHeld", "true");
            int c2 = Add("Category", out g2, "Name", "Games", "ParentID", g1, "IsRecommended", "true", "IsHeld", "true");
            int c3 = Add("Category", out g3, "Name", "Tools");
            Call("Category", "Modify", "&ID=" + c2, "Name", "Play");
            foreach (string op in new[] { "Display", "UnDisplay", "UnRecommend", "UnHold" })
                Call("Category", op, "&ID=" + c1);
            foreach (string op in new[] { "Display", "Recommend", "Hold" })
                Call("Category", op, "&ID=" + c3);
            Call("Category", "MoveRecommend", "&From=" + c3 + "&To=" + c2);
            Call("Category", "MoveHold", "&From=" + c3 + "&To=" + c2);
            Dictionary<string, XElement> rows = List("Category").ToDictionary(r => V(r, "P1894_2_88"));
            string[] columns = { "P1894_2_90", "P1894_2_200", "P1894_2_94", "P1894_2_95" };
            // c1 ended with UnDisplay, UnRecommend and UnHold, giving false, 0 and 0.
            Assert.Equal("Soft false 0 0", V(rows[c1.ToString()], columns));
            // After c3 is moved onto c2, c2 reads 3 in both order columns, and its parent column
            // P1894_2_89 holds g1.
            Assert.Equal("Play false 3 3 " + g1, V(rows[c2.ToString()], columns.Concat(new[] { "P1894_2_89" }).ToArray()));
            Assert.Equal("Tools true 2 2", V(rows[c3.ToString()], columns));

            Call("Category", "Move", "&From=" + c2 + "&To=" + c3);
            // A plain Move from c2 to c3 sets c2's parent to the empty guid.
            Assert.Equal(Guid.Empty.ToString(), V(List("Category", "P1894_2_88=" + c2).Single(), "P1894_2_89"));
            string picture = Upload("Category", "UploadPicture", "&ID=" + c3, "c.png", Png(20, 20));
            Assert.Equal(picture, V(List("Category", "P1894_2_88=" + c3).Single(), "P1894_2_91"));
            Call("Category", "Delete", "&ID=" + c1);
            // c2 no longer sits under c1, so deleting c1 leaves both c2 and c3.
            Assert.Equal(2, List("Category").Count);

            string u1 = Call("UrlCategory", "Add", "", "Name", "Mirrors");
            Call("UrlCategory", "Add", "", "Name", "Asia", "ParentID", u1);
            // URL categories are keyed by their name column P1894_5_140 to read their numbers.
            Dictionary<string, XElement> urls = List("UrlCategory").ToDictionary(r => V(r, "P1894_5_140"));
            int asia = int.Parse(V(urls["Asia"], "P1894_5_138")), mirrors = int.Parse(V(urls["Mirrors"], "P1894_5_138"));
            Call("UrlCategory", "Modify", "&ID=" + asia, "Name", "Europe", "UrlPrefix", "http://eu/");
            Call("UrlCategory", "Move", "&From=" + asia + "&To=" + mirrors);
            // After Modify and Move, the first row shows the new name, the prefix and an
            // empty-guid parent.
            Assert.Equal("Europe http://eu/ " + Guid.Empty, V(List("UrlCategory").First(), "P1894_5_140", "P1894_5_144", "P1894_5_139"));
            Call("UrlCategory", "Delete", "&ID=" + mirrors);
            Assert.Single(List("UrlCategory"));
        }

        [Fact]
        public void ManageLicensesTypesLanguagesPlatformsSpecialsAndTags()
        {
            // Each entry is "Object idColumn nameColumn", split on spaces below.
            string[] objects = { "License P1894_8_151 P1894_8_152", "Type P1894_9_156 P1894_9_157", "Language P1894_10_161 P1894_10_162",
                "Platform P1894_7_146 P1894_7_147", "Special P1894_17_151 P1894_17_152", "Tag P1894_15_166 P1894_15_167" };
            foreach (string[] o in objects.Select(s => s.Split(' ')))
            {
                string g;
                // Only the first object gets a PageID; the second keeps the list non-empty after
                // the delete.
                int id = Add(o[0], out g, "Name", "One", "PageID", "one-" + o[0]);
                Add(o[0], out g, "Name", "Two");
                Call(o[0], "Modify", "&ID=" + id, "Name", "First");
                Assert.Equal("First", V(List(o[0], o[1] + "=" + id).Single(), o[2]));
                Call(o[0], "Delete", "&ID=" + id);
                Assert.Equal("Two", V(List(o[0]).Single(), o[2]));
            }
            // Only the tag "Two" remains; its number is read to test the hit counter.
            string tag = V(List("Tag").Single(), "P1894_15_166");
            Call("Tag", "IncrementHitCount", "&ID=" + tag);
            Assert.Equal("1", Call("Tag", "GetHitCount", "&ID=" + tag));
        }

        [Fact]
        public void ManageComments()
        {
            string g;
            Add("Download", out g, "Name", "App");
            Call("DownloadComment", "Add", "", "DownloadID", g, "Content", "Nice", "Creator", "admin");
            int id = int.Parse(V(List("DownloadComment", "P1894_16_172=" + g).Single(), "P1894_16_171"));
            Call("DownloadComment", "Check", "&ID=" + id);
            // After Check, P1894_16_182 reads "true"; UnCheck returns it to false.
            Assert.Equal("true", V(List("DownloadComment").Single(), "P1894_16_182"));
            Call("DownloadComment", "UnCheck", "&ID=" + id);
            Call("DownloadComment", "Modify", "&ID=" + id, "Content", "Great");
            Assert.Equal("Great false 00000001-0000-0000-0000-000000000001", // the updater's ID
                V(List("DownloadComment").Single(), "P1894_16_174", "P1894_16_182", "P1894_16_179"));
            Call("DownloadComment", "Delete", "&ID=" + id);
            Assert.Empty(List("DownloadComment"));

            // From here on the site acts as an editor with only the Add and List permissions for
            // comments.
            site.SignInEditor(false, 4, "DownloadComment:Add", "DownloadComment:List");
            // Posting IsChecked=true under that editor is refused with 403.
            Assert.Equal(403, site.Call("InstanceID=4&Lang=en&Object=DownloadComment&Operation=Add", TestSite.Form("DownloadID", g, "Content", "x", "IsChecked", "true")).Status);
            Call("DownloadComment", "Add", "", "DownloadID", g, "Content", "Mine", "Creator", "admin", "CreatorID", "00000001-0000-0000-0000-000000000001");
            // A comment added without IsChecked goes through, and P1894_16_175 reads "editor" even
            // though the form names admin as the creator.
            Assert.Equal("editor", V(List("DownloadComment").Single(), "P1894_16_175"));
        }

        [Fact]
        public void ModuleSettings()
        {
            Call("InstanceConfig", "SetBasicSettings", "", "DownloadThumbnailWidth", "50", "CheckComment", "true");
            // The default thumbnail goes to /data/4/download/small/ under the uploaded name.
            string file = Upload("InstanceConfig", "UploadDownloadDefaultThumbnail", "", "d.png", Png(10, 10));
            Assert.Equal("/data/4/download/small/d.png", file);
            Assert.True(File.Exists(site.MapPath(file)));
            using (ObjectBase o = (ObjectBase)site.Manager.CreateObject("InstanceConfig", 4, "en"))
            {
                // GetBasicSettings is invoked by reflection and returns values keyed by column
                // name.
                Dictionary<string, string> settings = (Dictionary<string, string>)o.GetType().GetMethod("GetBasicSettings").Invoke(o, null);
                Assert.Equal("50 true " + file, settings["P1894_13_2"] + " " + settings["P1894_13_223"] + " " + settings["P1894_13_4"]);
            }
        }

        [Fact]
        public void ListFiltersByCategorySubtreeAndFlags()
        {
            string g1, g2, g;
            int parent = Add("Category", out g1, "Name", "Soft");
            Add("Category", out g2, "Name", "Games", "ParentID", g1);
            int inChild = Add("Download", out g, "Name", "Chess", "CategoryID", g2, "IsRecommended", "true");
            Add("Download", out g, "Name", "Other", "IsHeld", "true");

            // Filtering P1894_1_58 by the parent's number or its guid both return the download
            // stored in the child category.
            Assert.Equal(inChild.ToString(), V(List("Download", "P1894_1_58=" + parent).Single(), "P1894_1_18"));
            Assert.Equal("Chess", V(List("Download", "P1894_1_58=" + g1).Single(), "P1894_1_20"));
            // P1894_1_56=1 returns only the recommended download, and =0 returns the other;
            // P1894_1_57=true returns the held one.
            Assert.Equal("Chess", V(List("Download", "P1894_1_56=1").Single(), "P1894_1_20"));
            Assert.Equal("Other", V(List("Download", "P1894_1_56=0").Single(), "P1894_1_20"));
            Assert.Equal("Other", V(List("Download", "P1894_1_57=true").Single(), "P1894_1_20"));
        }

        [Fact]
        public void RenamesReachTheDownloadsAndEmptyNamesAreStoredAsNull()
        {
            string lg, g;
            int license = Add("License", out lg, "Name", "GPL");
            int id = Add("Download", out g, "Name", "App", "LicenseID", lg, "LicenseName", "GPL", "CategoryName", "");
            // Renaming the license and its page ID updates the download's own copies, P1894_1_45
            // and P1894_1_171.
            Call("License", "Modify", "&ID=" + license, "Name", "MIT", "PageID", "mit");
            // The trailing space comes from the third column being joined as empty.
            Assert.Equal("MIT mit ", D(id, "P1894_1_45", "P1894_1_171", "P1894_1_43")); // empty category name: null
        }

        [Fact]
        public void AnonymousCallerIsRefused()
        {
            // A separate site built with false gets 403 when posting an Add.
            using (TestSite anonymous = new TestSite(false))
                Assert.Equal(403, anonymous.Call("InstanceID=4&Lang=en&Object=Download&Operation=Add", TestSite.Form("Name", "x")).Status);
        }
    }
}
