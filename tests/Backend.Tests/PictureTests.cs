// Picture module (instance 11) jobs through the service handler.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Each test builds and disposes its own TestSite for instance 11, so inner IDs start at 1 in
    /// every test. The helpers are static and take the site as a parameter.
    /// </summary>
    public class PictureTests
    {
        /// <summary>
        /// The prefix ends at Object=, so every query passed to the helpers starts with the object
        /// name and then adds its operation.
        /// </summary>
        private const string Q = "InstanceID=11&Lang=en&Object=";

        private static string Add(TestSite site, string obj, params string[] form)
        {
            // Asserts status 200 and returns the body, which is the new record's Guid.
            Reply r = site.Call(Q + obj + "&Operation=Add", TestSite.Form(form));
            Assert.True(r.Status == 200, r.ToString());
            return r.Body;
        }

        private static string Body(TestSite site, string query)
        {
            // Returns the body whatever the status, so content checks on it fail only through the
            // missing or present text.
            return site.Call(Q + query).Body;
        }

        private static void Ok(TestSite site, string query, params string[] form)
        {
            // A form is posted only when name/value pairs are given, otherwise a plain call is
            // made.
            Reply r = form.Length == 0 ? site.Call(Q + query) : site.Call(Q + query, TestSite.Form(form));
            Assert.True(r.Status == 200, query + ": " + r);
        }

        private static int Id(TestSite site, string obj, string guid)
        {
            // Turns a Guid into the inner ID through the handler. Convert.ToInt32 throws if the
            // body is not a number.
            return Convert.ToInt32(Body(site, obj + "&Operation=GetInnerIDFromGuid&ID=" + guid));
        }

        private static Dictionary<string, object> Get(TestSite site, string obj, object id)
        {
            // The BLL is used through dynamic, so Get is bound at run time and the using block
            // disposes it through IDisposable. Get returns column values keyed by column name, or
            // null once the record has been deleted.
            dynamic bll = site.Manager.CreateObject(obj, 11, "en", false);
            using (bll) return bll.Get(id);
        }

        private static void Upload(TestSite site, string query, byte[] file)
        {
            // Every upload is posted under the file name x.png, which is why stored paths end in
            // x.png.
            Reply r = site.Upload(Q + query, "File", "x.png", file);
            Assert.True(r.Status == 200, query + ": " + r);
        }

        private static byte[] Png(int w, int h)
        {
            // Builds a blank PNG of the given size for picture and thumbnail uploads.
            using (Bitmap b = new Bitmap(w, h))
            using (MemoryStream ms = new MemoryStream())
            {
                b.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        [Fact]
        public void ManagePictures()
        {
            using (TestSite site = new TestSite())
            {
                // CategoryName is posted empty and read back as DBNull.
                int a = Id(site, "Picture", Add(site, "Picture", "Name", "Sunset", "CategoryName", ""));
                int b = Id(site, "Picture", Add(site, "Picture", "Name", "Sunrise"));
                Assert.Equal(DBNull.Value, Get(site, "Picture", a)["P2218_4_173"]);
                Ok(site, "Picture&Operation=Modify&ID=" + a, "Name", "Sunset 2");
                // A pipe-separated ID list applies each operation to both pictures in one call.
                foreach (string op in new[] { "Check", "Recommend", "Hold", "Recycle" })
                    Ok(site, "Picture&Operation=" + op + "&ID=" + a + "|" + b);
                Dictionary<string, object> p = Get(site, "Picture", a);
                Assert.True((bool)p["P2218_4_166"] && (bool)p["P2218_4_167"] && (int)p["P2218_4_159"] > 0 && (int)p["P2218_4_160"] > 0);
                // Moving b onto a in both orders is expected to list Sunrise before "Sunset 2"
                // when sorted on P2218_4_159. Requiring IndexOf above 0 also requires Sunrise to
                // appear in the reply.
                Ok(site, "Picture&Operation=MoveRecommend&From=" + b + "&To=" + a);
                Ok(site, "Picture&Operation=MoveHold&From=" + b + "&To=" + a);
                string list = Body(site, "Picture&Operation=List&Condition=P2218_4_169=true&Sort=P2218_4_159");
                Assert.True(list.IndexOf("Sunrise") > 0 && list.IndexOf("Sunrise") < list.IndexOf("Sunset 2"), list);
                // The states on picture a are reversed and its error and hit counters are
                // incremented once each, so both getters later return 1.
                foreach (string op in new[] { "UnCheck", "UnRecommend", "UnHold", "Recover", "IncrementError", "IncrementHitCount" })
                    Ok(site, "Picture&Operation=" + op + "&ID=" + a);
                p = Get(site, "Picture", a);
                Assert.True(!(bool)p["P2218_4_166"] && !(bool)p["P2218_4_167"] && (int)p["P2218_4_159"] == 0);
                Assert.Equal("1", Body(site, "Picture&Operation=GetError&ID=" + a));
                Assert.Equal("1", Body(site, "Picture&Operation=GetHitCount&ID=" + a));
                // Replace changes Sun to Moon in every Name, so Sunrise becomes Moonrise and
                // "Sunset 2" becomes "Moonset 2".
                Ok(site, "Picture&Operation=Replace", "Property", "Name", "From", "Sun", "To", "Moon");
                Assert.Equal("Moonrise", Get(site, "Picture", b)["P2218_4_149"]);
                // After b is deleted, Get returns null for it, and a is still listed under its
                // replaced name on page 1.
                Ok(site, "Picture&Operation=Delete&ID=" + b);
                Assert.Null(Get(site, "Picture", b));
                Assert.Contains("Moonset 2", Body(site, "Picture&Operation=List&Page=1&PageSize=10"));
            }
        }

        [Fact]
        public void UploadPictureMakesThumbnail()
        {
            using (TestSite site = new TestSite())
            {
                // Pictures go to /p and thumbnails to /t, with a 20 by 10 thumbnail size.
                Ok(site, "InstanceConfig&Operation=SetBasicSettings", "PictureFolder", "/p", "PictureThumbnailFolder", "/t",
                    "PictureThumbnailWidth", "20", "PictureThumbnailHeight", "10");
                int id = Id(site, "Picture", Add(site, "Picture", "Name", "Cat"));
                // An 80 by 60 picture uploaded with MakeThumbnail is stored as /p/x.png, and its
                // generated thumbnail is expected to be 20 pixels wide.
                Upload(site, "Picture&Operation=UploadPicture&AddWaterMark=true&MakeThumbnail=true&ID=" + id, Png(80, 60));
                Dictionary<string, object> p = Get(site, "Picture", id);
                Assert.Equal("/p/x.png", p["P2218_4_151"]);
                using (Image thumb = Image.FromFile(site.MapPath((string)p["P2218_4_152"]))) Assert.Equal(20, thumb.Width);
                // Uploading a thumbnail directly stores it as /t/x.png.
                Upload(site, "Picture&Operation=UploadThumbnail&ID=" + id, Png(8, 8));
                Assert.Equal("/t/x.png", Get(site, "Picture", id)["P2218_4_152"]);
                // CreateAllThumbnail writes a new file whose name starts with the picture ID and
                // an underscore, for example /t/1_ for ID 1. The new image is expected to be 10
                // pixels high.
                Ok(site, "Picture&Operation=CreateAllThumbnail");
                string thumbnail = (string)Get(site, "Picture", id)["P2218_4_152"];
                Assert.StartsWith("/t/" + id + "_", thumbnail);
                using (Image thumb = Image.FromFile(site.MapPath(thumbnail))) Assert.Equal(10, thumb.Height);
                // a record that only links the picture's file does not delete it
                foreach (string obj in new[] { "Album", "Person" })
                    Ok(site, obj + "&Operation=Delete&ID=" + Id(site, obj, Add(site, obj, "Name", "Cats", "Thumbnail", "/p/x.png")));
                Assert.True(File.Exists(site.MapPath("/p/x.png")));
            }
        }

        [Fact]
        public void LinkPicturesToAlbumsPeopleAndTags()
        {
            using (TestSite site = new TestSite())
            {
                string pic = Add(site, "Picture", "Name", "Beach");
                // Each row holds the link object, the key field for the other record, that
                // record's Guid, and the column suffix used to filter the link list by picture
                // Guid.
                string[,] links = { { "Picture.Album", "AlbumID", Add(site, "Album", "Name", "Trip"), "6_193" },
                    { "Picture.Person", "PersonID", Add(site, "Person", "Name", "Ann"), "16_184" },
                    { "Picture.Tag", "TagID", Add(site, "Tag", "Name", "sea"), "5_141" } };
                string[] names = { "Trip", "Ann", "sea" };
                for (int k = 0; k < 3; k++)
                {
                    // The condition compares that column with the quoted picture Guid, for example
                    // P2218_6_193='<guid>' for album links.
                    string obj = links[k, 0], list = Q + obj + "&Operation=List&Condition=(P2218_" + links[k, 3] + "='" + pic + "')";
                    Add(site, obj, "PictureID", pic, links[k, 1], links[k, 2]);
                    Assert.Contains(names[k], site.Call(list).Body);
                    dynamic bll = site.Manager.CreateObject(obj, 11, "en", true);
                    using (bll)
                    {
                        // FilterList with a null sort is expected to return the linked name in
                        // column 0 and 1 in column 6 of its first row, with a filter record count
                        // of 1.
                        DataTable filter = bll.FilterList(1, 10, null);
                        Assert.True(names[k] == (string)filter.Rows[0][0] && Convert.ToInt32(filter.Rows[0][6]) == 1 && bll.GetFilterRecordCount() == 1);
                    }
                    // A link is deleted by both of its keys, after which the filtered list no
                    // longer shows the name.
                    Ok(site, obj + "&Operation=Delete&PictureID=" + pic + "&" + links[k, 1] + "=" + links[k, 2]);
                    Assert.DoesNotContain(names[k], site.Call(list).Body);
                }
            }
        }

        [Fact]
        public void ManageAlbumsAndPeople()
        {
            using (TestSite site = new TestSite())
            {
                // Each linked list is wrapped in pipes with one entry per linked record. The
                // Names, PageIDs, PageGenerates, PageTemplates and PageExtensions lists line up by
                // position, as "|bob|ann|" matches "|Bob|Ann|".
                string album = Add(site, "Album", "Name", "Trip", "PageID", "trip", "CategoryName", "", "PersonNames", "|Ann|", "PersonPageIDs", "|ann|", "PersonPageGenerates", "|false|",
                    "PersonPageTemplates", "|t|", "PersonPageExtensions", "|htm|");
                string person = Add(site, "Person", "Name", "Ann", "PageID", "ann");
                string tag = Add(site, "Tag", "Name", "sea");
                int pic = Id(site, "Picture", Add(site, "Picture", "Name", "Beach", "PersonNames", "|Bob|Ann|", "PersonPageIDs", "|bob|ann|",
                    "PersonPageGenerates", "|false|false|", "PersonPageTemplates", "|t|t|", "PersonPageExtensions", "|htm|htm|",
                    "AlbumNames", "|Trip|", "AlbumPageIDs", "|trip|", "AlbumPageGenerates", "|false|", "AlbumPageTemplates", "|t|", "AlbumPageExtensions", "|htm|"));
                int ia = Id(site, "Album", album), ip = Id(site, "Person", person);
                // Renaming Ann to Anna is expected to rewrite the stored copies of the name: the
                // album's becomes |Anna| and the picture's becomes |Bob|Anna|, while Bob, who has
                // no Person record, stays. Renaming the album updates the picture's album list in
                // the same way.
                Ok(site, "Person&Operation=Modify&ID=" + ip, "Name", "Anna");
                Dictionary<string, object> a = Get(site, "Album", ia);
                Assert.True("|Anna|".Equals(a["P2218_1_114"]) && a["P2218_1_110"] == DBNull.Value);
                Ok(site, "Album&Operation=Modify&ID=" + ia, "Name", "Journey");
                Assert.True("|Bob|Anna|".Equals(Get(site, "Picture", pic)["P2218_4_177"]) && "|Journey|".Equals(Get(site, "Picture", pic)["P2218_4_179"]));
                // Links are added by Guid, and the album-person and person-tag lists are then
                // filtered with Guid conditions.
                Add(site, "Album.Person", "AlbumID", album, "PersonID", person);
                Add(site, "Album.Tag", "AlbumID", album, "TagID", tag);
                Add(site, "Person.Tag", "PersonID", person, "TagID", tag);
                Assert.Contains("Anna", Body(site, "Album.Person&Operation=List&Condition=(P2218_15_119='" + album + "')"));
                Assert.Contains("sea", Body(site, "Album.Tag&Operation=List"));
                Assert.Contains("sea", Body(site, "Person.Tag&Operation=List&Condition=(P2218_14_34='" + person + "')"));
                foreach (string obj in new[] { "Album", "Person" })
                {
                    // The same steps run for the album and for the person. Here id is the renamed
                    // record, and other is a fresh record used as the move source and deleted at
                    // the end.
                    int id = obj == "Album" ? ia : ip;
                    int other = Id(site, obj, Add(site, obj, "Name", "Other"));
                    // Each counter is incremented once, so GetHitCount, GetUp and GetDown all
                    // return 1.
                    foreach (string op in new[] { "Check", "Recommend", "Hold", "Recycle", "Recover", "IncrementHitCount", "IncrementUp", "IncrementDown" })
                        Ok(site, obj + "&Operation=" + op + "&ID=" + id);
                    // A condition setting the given column to 0 is expected to list Other but not
                    // the record whose states were just set.
                    string plain = Body(site, obj + "&Operation=List&Condition=" + (obj == "Album" ? "P2218_1_106" : "P2218_13_64") + "=0");
                    Assert.True(plain.Contains("Other") && !plain.Contains(obj == "Album" ? "Journey" : "Anna"), plain);
                    Ok(site, obj + "&Operation=MoveRecommend&From=" + other + "&To=" + id);
                    foreach (string op in new[] { "GetHitCount", "GetUp", "GetDown" })
                        Assert.Equal("1", Body(site, obj + "&Operation=" + op + "&ID=" + id));
                    Assert.Contains("Other", Body(site, obj + "&Operation=List&Page=1&PageSize=5"));
                    if (obj == "Person") Assert.Contains("Anna", Body(site, "Person&Operation=List&Page=-1&PageSize=1")); // page -1: all rows
                    Ok(site, obj + "&Operation=Delete&ID=" + other);
                    Assert.Null(Get(site, obj, other));
                }
                // Replace turns Anna into Hanna in the person's Name.
                Ok(site, "Person&Operation=Replace", "Property", "Name", "From", "Anna", "To", "Hanna");
                Assert.Equal("Hanna", Get(site, "Person", ip)["P2218_13_45"]);
            }
        }

        [Fact]
        public void ManageCategories()
        {
            using (TestSite site = new TestSite())
            {
                // Each row gives the object, its column prefix, the suffixes of one boolean column
                // and two integer columns, the picture column suffix, and the category folder.
                string[,] kinds = { { "PictureCategory", "P2218_3_", "317", "130", "131", "129", "/picture_category/" },
                    { "AlbumCategory", "P2218_7_", "324", "203", "204", "202", "/album_category/" } };
                for (int k = 0; k < 2; k++)
                {
                    string obj = kinds[k, 0], col = kinds[k, 1];
                    int a = Id(site, obj, Add(site, obj, "Name", "Nature")), b = Id(site, obj, Add(site, obj, "Name", "City"));
                    foreach (string op in new[] { "Display", "Recommend", "Hold" })
                        Ok(site, obj + "&Operation=" + op + "&ID=" + a + "|" + b);
                    Dictionary<string, object> c = Get(site, obj, a);
                    // After Display, Recommend and Hold on both records, record a's boolean column
                    // is expected to be true and both integer columns above 0. After the reversing
                    // operations the boolean is false and the first integer is 0.
                    Assert.True((bool)c[col + kinds[k, 2]] && (int)c[col + kinds[k, 3]] > 0 && (int)c[col + kinds[k, 4]] > 0);
                    Ok(site, obj + "&Operation=MoveRecommend&From=" + b + "&To=" + a);
                    Ok(site, obj + "&Operation=MoveHold&From=" + b + "&To=" + a);
                    Ok(site, obj + "&Operation=Move&From=" + b + "&To=" + a);
                    foreach (string op in new[] { "UnDisplay", "UnRecommend", "UnHold" })
                        Ok(site, obj + "&Operation=" + op + "&ID=" + a);
                    c = Get(site, obj, a);
                    Assert.True(!(bool)c[col + kinds[k, 2]] && (int)c[col + kinds[k, 3]] == 0);
                    // The picture is stored at /data/11/en, followed by the kind's folder and
                    // x.png.
                    Upload(site, obj + "&Operation=UploadPicture&ID=" + a, Png(8, 8));
                    Assert.Equal("/data/11/en" + kinds[k, 6] + "x.png", Get(site, obj, a)[col + kinds[k, 5]]);
                    Assert.Contains("City", Body(site, obj + "&Operation=List"));
                    // Deleting b leaves a's picture, so both kinds' files still exist at the end.
                    Ok(site, obj + "&Operation=Delete&ID=" + b);
                }
                Assert.True(File.Exists(site.MapPath("/data/11/en/picture_category/x.png")) && File.Exists(site.MapPath("/data/11/en/album_category/x.png")));
            }
        }

        [Fact]
        public void ManageRegionsLanguagesSexesAndTags()
        {
            using (TestSite site = new TestSite())
            {
                string asia = Add(site, "Region", "Name", "Asia"), europe = Add(site, "Region", "Name", "Europe");
                Add(site, "Region", "Name", "China", "ParentID", asia);
                // Moving Europe onto Asia is expected to list Europe before Asia.
                Ok(site, "Region&Operation=Move&From=" + Id(site, "Region", europe) + "&To=" + Id(site, "Region", asia));
                Assert.Matches("(?s)Europe.*Asia", Body(site, "Region&Operation=List"));
                // Asia, Europe and China hold IDs 1 to 3, R4 to R9 take IDs 4 to 9, Ten gets 10
                // and Eleven, its child, gets 11.
                for (int i = 4; i < 10; i++) Add(site, "Region", "Name", "R" + i);
                string ten = Add(site, "Region", "Name", "Ten"); // id 10, which starts with Asia's id 1
                Add(site, "Region", "Name", "Eleven", "ParentID", ten);
                // Asia is moved under Europe, yet Eleven is still expected to match
                // P2218_10_22='0.10', the value found for Ten's child. Reparenting ID 1 must
                // therefore not change the path stored for ID 10.
                Ok(site, "Region&Operation=Modify&ID=" + Id(site, "Region", asia), "ParentID", europe);
                Assert.Contains("Eleven", Body(site, "Region&Operation=List&Condition=P2218_10_22='0." + Id(site, "Region", ten) + "'"));
                string lang = Add(site, "Language", "Name", "Uyghur"), sex = Add(site, "Sex", "Name", "Female");
                // The person stores the language and sex Guids along with copies of their names.
                // Renaming each is expected to update those copies on the person.
                string person = Add(site, "Person", "Name", "Ann", "LanguageID", lang, "LanguageName", "Uyghur", "SexID", sex, "SexName", "Female");
                Ok(site, "Language&Operation=Modify&ID=" + Id(site, "Language", lang), "Name", "Uighur");
                Ok(site, "Sex&Operation=Modify&ID=" + Id(site, "Sex", sex), "Name", "Woman");
                Dictionary<string, object> p = Get(site, "Person", person);
                Assert.True("Uighur".Equals(p["P2218_13_70"]) && "Woman".Equals(p["P2218_13_72"]));
                Assert.Contains("Uighur", Body(site, "Language&Operation=List"));
                // Deleting the sex removes its name from the list.
                Ok(site, "Sex&Operation=Delete&ID=" + Id(site, "Sex", sex));
                Assert.DoesNotContain("Woman", Body(site, "Sex&Operation=List"));
                // One IncrementHitCount makes GetHitCount return 1.
                int tag = Id(site, "Tag", Add(site, "Tag", "Name", "sea"));
                Ok(site, "Tag&Operation=IncrementHitCount&ID=" + tag);
                Assert.Equal("1", Body(site, "Tag&Operation=GetHitCount&ID=" + tag));
            }
        }

        [Fact]
        public void CommentOnPicturesAlbumsAndPeople()
        {
            using (TestSite site = new TestSite())
            {
                // Each row gives the comment object, its owner object and owner key field, and the
                // column names for the checked flag, creator and owner name.
                string[,] kinds = { { "PictureComment", "Picture", "PictureID", "P2218_17_228", "P2218_17_222", "P2218_17_231" },
                    { "AlbumComment", "Album", "AlbumID", "P2218_18_243", "P2218_18_237", "P2218_18_246" },
                    { "PersonComment", "Person", "PersonID", "P2218_19_258", "P2218_19_252", "P2218_19_261" } };
                for (int k = 0; k < 3; k++)
                {
                    string obj = kinds[k, 0], owner = Add(site, kinds[k, 1], "Name", "Owner");
                    // The Add body is a Guid string, parsed here so that the BLL's
                    // GetInnerIDFromGuid receives a Guid value.
                    Guid guid = new Guid(Add(site, obj, kinds[k, 2], owner, "Content", "Nice", "Creator", "Ann"));
                    dynamic bll = site.Manager.CreateObject(obj, 11, "en", false);
                    int id;
                    using (bll) id = bll.GetInnerIDFromGuid(guid);
                    Assert.Equal("admin", Get(site, obj, id)[kinds[k, 4]]); // the signed-in user, not the posted Creator
                    Ok(site, obj + "&Operation=Modify&ID=" + id, "Content", "Very nice");
                    Ok(site, obj + "&Operation=Check&ID=" + id);
                    // After Check, the comment matches the checked-flag condition, and filtering
                    // the owner name column on 'Owner' finds it too. After UnCheck the first
                    // condition no longer matches.
                    Assert.Contains("Very nice", Body(site, obj + "&Operation=List&Condition=" + kinds[k, 3] + "=true"));
                    Assert.Contains("Very nice", Body(site, obj + "&Operation=List&Condition=" + kinds[k, 5] + "='Owner'"));
                    Ok(site, obj + "&Operation=UnCheck&ID=" + id);
                    Assert.DoesNotContain("Very nice", Body(site, obj + "&Operation=List&Condition=" + kinds[k, 3] + "=true"));
                    Ok(site, obj + "&Operation=Delete&ID=" + id);
                    Assert.DoesNotContain("Very nice", Body(site, obj + "&Operation=List"));
                }
            }
        }

        [Fact]
        public void ModuleSettings()
        {
            using (TestSite site = new TestSite())
            {
                // These settings come back under column keys: width 64 and EnableComment false.
                Ok(site, "InstanceConfig&Operation=SetBasicSettings", "PictureThumbnailWidth", "64", "EnableComment", "false");
                // With UploadFileNameBySystem set, the default thumbnail is saved as default.png
                // under /data/11/picture/small rather than under the posted name.
                Upload(site, "InstanceConfig&Operation=UploadPictureDefaultThumbnail&UploadFileNameBySystem=true", Png(4, 4));
                // A .txt name is refused even though the bytes are a PNG, and nothing is written
                // under that name.
                Assert.NotEqual(200, site.Upload(Q + "InstanceConfig&Operation=UploadAlbumDefaultThumbnail", "File", "notes.txt", Png(4, 4)).Status);
                Assert.False(File.Exists(site.MapPath("/data/11/album/small/notes.txt")));
                dynamic config = site.Manager.CreateObject("InstanceConfig", 11, "en", false);
                using (config)
                {
                    Dictionary<string, string> settings = config.GetBasicSettings();
                    Assert.Equal("64", settings["P2218_9_2"]);
                    Assert.Equal("false", settings["P2218_9_342"]);
                    Assert.Equal("/data/11/picture/small/default.png", settings["P2218_9_8"]);
                }
            }
        }

        [Fact]
        public void AnonymousCallerIsRefused()
        {
            using (TestSite site = new TestSite(false))
            {
                // The site built with false refuses both a write and a read with 403.
                Assert.Equal(403, site.Call(Q + "Picture&Operation=Add", TestSite.Form("Name", "x")).Status);
                Assert.Equal(403, site.Call(Q + "Picture&Operation=List").Status);
            }
        }
    }
}
