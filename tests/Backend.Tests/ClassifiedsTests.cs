/*
 * Runs the classifieds module of instance 3 in English end to end through a TestSite that each
 * test opens and disposes. Add posts a new record and returns its guid string, InnerID turns that
 * guid into the integer id, and Ok sends an operation and returns the body. Modify, Move, Check
 * and Delete take the integer id, while form fields such as ParentID and CategoryID take the guid.
 * All three helpers fail the test with the reply's text on any status but 200, so later assertions
 * never run on an error body. A few checks skip the query layer and read business objects made by
 * site.Manager.CreateObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Backend.Tests
{
    public class ClassifiedsTests
    {
        /// <summary>
        /// Shared prefix of every query in this class. The object name comes last, so callers
        /// append the object and their own &amp;Operation=... part.
        /// </summary>
        private const string Q = "InstanceID=3&Lang=en&Object=";

        /// <summary>
        /// Sends the name/value pairs as the form of an Add. Callers treat the returned body as the
        /// new record's guid and pass it on to InnerID or as a parent, category or region value.
        /// </summary>
        private static string Add(TestSite site, string obj, params string[] form)
        {
            Reply r = site.Call(Q + obj + "&Operation=Add", TestSite.Form(form));
            // Passing r.ToString() as the message puts the server's reply into the failure output.
            Assert.True(r.Status == 200, r.ToString());
            return r.Body;
        }

        /// <summary>
        /// Asks the server for the integer id behind a guid returned by Add. int.Parse throws if
        /// the body is not a plain number.
        /// </summary>
        private static int InnerID(TestSite site, string obj, string guid)
        {
            Reply r = site.Call(Q + obj + "&Operation=GetInnerIDFromGuid&ID=" + guid);
            Assert.True(r.Status == 200, r.ToString());
            return int.Parse(r.Body);
        }

        private static string Ok(TestSite site, string query, params string[] form)
        {
            // With no pairs the call goes without a form, so the same helper serves reads such as
            // List as well as writes such as Modify.
            Reply r = form.Length == 0 ? site.Call(Q + query) : site.Call(Q + query, TestSite.Form(form));
            Assert.True(r.Status == 200, r.ToString());
            return r.Body;
        }

        /// <summary>
        /// Takes one info through modify, list, recycle and recover, check, recommend and hold
        /// ordering, hit count, text replace and a two-id delete. A second info serves as the
        /// reorder target.
        /// </summary>
        [Fact]
        public void ManageInfos()
        {
            using (TestSite site = new TestSite())
            {
                string category = Add(site, "Category", "Name", "Cars");
                string region = Add(site, "Region", "Name", "North");
                // The first info is linked to the category and region by guid and also carries
                // their names. The second has only a title and is sent with IsRecommended and
                // IsHeld true, so it is recommended and held before the first.
                int first = InnerID(site, "Info", Add(site, "Info", "CategoryID", category, "CategoryName", "Cars", "RegionID", region, "RegionName", "North",
                    "Title", "Old bike", "Content", "A red bike"));
                int second = InnerID(site, "Info", Add(site, "Info", "Title", "Second", "IsRecommended", "true", "IsHeld", "true"));
                // Modify sends only the fields it changes, here the new title and an empty
                // RegionName. The list that follows must show the new title, admin in P2616_1_38,
                // and no P2616_1_7 element for either info.
                Ok(site, "Info&Operation=Modify&ID=" + first, "Title", "Blue bike", "RegionName", "");
                string list = Ok(site, "Info&Operation=List&Page=1&PageSize=10");
                Assert.Contains("<P2616_1_19>Blue bike</P2616_1_19>", list);
                Assert.Contains("<P2616_1_38>admin</P2616_1_38>", list);
                Assert.DoesNotContain("<P2616_1_7", list);

                // Recycle and Recover are observed through the list filtered on P2616_1_36=false:
                // the recycled info drops out of it, and the recovered one is back.
                Ok(site, "Info&Operation=Recycle&ID=" + first);
                Assert.DoesNotContain("Blue bike", Ok(site, "Info&Operation=List&Condition=P2616_1_36=false"));
                Ok(site, "Info&Operation=Recover&ID=" + first);
                Assert.Contains("Blue bike", Ok(site, "Info&Operation=List&Condition=P2616_1_36=false"));
                // Check and UnCheck add the info to, and then remove it from, the list filtered on
                // P2616_1_35=true.
                Ok(site, "Info&Operation=Check&ID=" + first);
                Assert.Contains("Blue bike", Ok(site, "Info&Operation=List&Condition=P2616_1_35=true"));
                Ok(site, "Info&Operation=UnCheck&ID=" + first);
                Assert.DoesNotContain("Blue bike", Ok(site, "Info&Operation=List&Condition=P2616_1_35=true"));

                Ok(site, "Info&Operation=Recommend&ID=" + first);
                Ok(site, "Info&Operation=Hold&ID=" + first);
                // Second was recommended before Blue bike, so it comes first when sorted on
                // P2616_1_33 ascending. The filter uses 1 here and true at the next read, so both
                // spellings of the condition are exercised.
                string recommended = Ok(site, "Info&Operation=List&Condition=P2616_1_114=1&Sort=P2616_1_33 ASC");
                Assert.True(TestSite.InOrder(recommended, "Second", "Blue bike"), recommended);
                // MoveRecommend from the first info to the second reverses their order, so Blue
                // bike must now come before Second. MoveHold does the same for the held order
                // sorted on P2616_1_34.
                Ok(site, "Info&Operation=MoveRecommend&From=" + first + "&To=" + second);
                recommended = Ok(site, "Info&Operation=List&Condition=P2616_1_114=true&Sort=P2616_1_33 ASC");
                Assert.True(TestSite.InOrder(recommended, "Blue bike", "Second"), recommended);
                Ok(site, "Info&Operation=MoveHold&From=" + first + "&To=" + second);
                string held = Ok(site, "Info&Operation=List&Condition=P2616_1_115=1&Sort=P2616_1_34 ASC");
                Assert.True(TestSite.InOrder(held, "Blue bike", "Second"), held);
                // After UnRecommend and UnHold the info must be absent from both filtered lists.
                Ok(site, "Info&Operation=UnRecommend&ID=" + first);
                Ok(site, "Info&Operation=UnHold&ID=" + first);
                Assert.DoesNotContain("Blue bike", Ok(site, "Info&Operation=List&Condition=P2616_1_114=1"));
                Assert.DoesNotContain("Blue bike", Ok(site, "Info&Operation=List&Condition=P2616_1_115=1"));

                // One increment on a fresh info must read back as exactly "1".
                Ok(site, "Info&Operation=IncrementHitCount&ID=" + first);
                Assert.Equal("1", Ok(site, "Info&Operation=GetHitCount&ID=" + first));
                // Replace is given no ID, yet it still changes the first info's title substring,
                // turning Blue bike into Blue car.
                Ok(site, "Info&Operation=Replace", "Property", "Title", "From", "bike", "To", "car");
                Assert.Contains("<P2616_1_19>Blue car</P2616_1_19>", Ok(site, "Info&Operation=List"));

                // Delete takes several ids joined by a pipe. Afterwards no P2616_1_3 element is
                // left, so both infos are gone.
                Ok(site, "Info&Operation=Delete&ID=" + first + "|" + second);
                Assert.DoesNotContain("<P2616_1_3>", Ok(site, "Info&Operation=List"));
            }
        }

        /// <summary>
        /// Uploads a picture with thumbnail and watermark flags, then a separate thumbnail. It
        /// checks the stored paths, the file contents and the removal of files.
        /// </summary>
        [Fact]
        public void UploadInfoPictureAndThumbnail()
        {
            using (TestSite site = new TestSite())
            {
                int id = InnerID(site, "Info", Add(site, "Info", "Title", "Photo"));
                byte[] png = Png();
                // The uploaded file name is kept. The picture is placed under /data/3/info/big/
                // and the generated thumbnail under /data/3/info/small/.
                Reply picture = site.Upload(Q + "Info&Operation=UploadPicture&MakeThumbnail=true&AddWaterMark=true&ID=" + id, "Picture", "p.png", png);
                Assert.True(picture.Status == 200, picture.ToString());
                string list = Ok(site, "Info&Operation=List");
                Assert.Contains("<P2616_1_27>/data/3/info/big/p.png</P2616_1_27>", list);
                Assert.Contains("<P2616_1_26>/data/3/info/small/p.png</P2616_1_26>", list);
                // With AddWaterMark=true, the stored big file must differ from the bytes that were
                // sent.
                Assert.NotEqual(png, File.ReadAllBytes(site.MapPath("/data/3/info/big/p.png")));
                // The generated thumbnail is 100 pixels wide, although Png draws an image only 40
                // pixels wide.
                using (System.Drawing.Image thumb = System.Drawing.Image.FromFile(site.MapPath("/data/3/info/small/p.png")))
                    Assert.Equal(100, thumb.Width);
                // A thumbnail upload replaces the small path and removes the thumbnail file
                // generated earlier.
                Reply thumbnail = site.Upload(Q + "Info&Operation=UploadThumbnail&ID=" + id, "Thumbnail", "t.png", png);
                Assert.True(thumbnail.Status == 200, thumbnail.ToString());
                Assert.Contains("<P2616_1_26>/data/3/info/small/t.png</P2616_1_26>", Ok(site, "Info&Operation=List"));
                Assert.False(File.Exists(site.MapPath("/data/3/info/small/p.png")));
                // Deleting the info must remove both of its remaining files from disk.
                Ok(site, "Info&Operation=Delete&ID=" + id);
                Assert.False(File.Exists(site.MapPath("/data/3/info/small/t.png")) || File.Exists(site.MapPath("/data/3/info/big/p.png")));
            }
        }

        /// <summary>
        /// Builds Vehicles with a child Cars, plus a separate Jobs. It then covers rename, move,
        /// display, recommend and hold ordering, picture upload, and delete with children.
        /// </summary>
        [Fact]
        public void ManageCategories()
        {
            using (TestSite site = new TestSite())
            {
                string parent = Add(site, "Category", "Name", "Vehicles");
                int p = InnerID(site, "Category", parent);
                // Cars is created under Vehicles through its guid and is sent recommended and
                // held, so it is the target of the MoveRecommend and MoveHold below.
                int child = InnerID(site, "Category", Add(site, "Category", "Name", "Cars", "ParentID", parent, "IsRecommended", "true", "IsHeld", "true"));
                int other = InnerID(site, "Category", Add(site, "Category", "Name", "Jobs"));
                Ok(site, "Category&Operation=Modify&ID=" + other, "Name", "Work");
                // Moving Work onto the id of Vehicles puts Work ahead of Vehicles in the plain
                // list.
                Ok(site, "Category&Operation=Move&From=" + other + "&To=" + p);
                string list = Ok(site, "Category&Operation=List");
                Assert.True(TestSite.InOrder(list, "Work", "Vehicles"), list);

                // Display and UnDisplay add Work to, and then remove it from, the list filtered on
                // P2616_3_79=true.
                Ok(site, "Category&Operation=Display&ID=" + other);
                Assert.Contains("Work", Ok(site, "Category&Operation=List&Condition=P2616_3_79=true"));
                Ok(site, "Category&Operation=UnDisplay&ID=" + other);
                Assert.DoesNotContain("Work", Ok(site, "Category&Operation=List&Condition=P2616_3_79=true"));
                Ok(site, "Category&Operation=Recommend&ID=" + other);
                Ok(site, "Category&Operation=Hold&ID=" + other);
                // Work was recommended and held after Cars. The moves onto Cars must therefore put
                // Work first in both lists, sorted on P2616_3_77 and P2616_3_78.
                Ok(site, "Category&Operation=MoveRecommend&From=" + other + "&To=" + child);
                Ok(site, "Category&Operation=MoveHold&From=" + other + "&To=" + child);
                list = Ok(site, "Category&Operation=List&Condition=P2616_3_109=1&Sort=P2616_3_77 ASC");
                Assert.True(TestSite.InOrder(list, "Work", "Cars"), list);
                list = Ok(site, "Category&Operation=List&Condition=P2616_3_110=1&Sort=P2616_3_78 ASC");
                Assert.True(TestSite.InOrder(list, "Work", "Cars"), list);
                // After UnRecommend and UnHold, Work leaves the list filtered on P2616_3_109=1 and
                // appears in the one filtered on P2616_3_110=0.
                Ok(site, "Category&Operation=UnRecommend&ID=" + other);
                Ok(site, "Category&Operation=UnHold&ID=" + other);
                Assert.DoesNotContain("Work", Ok(site, "Category&Operation=List&Condition=P2616_3_109=1"));
                Assert.Contains("Work", Ok(site, "Category&Operation=List&Condition=P2616_3_110=0"));

                Reply r = site.Upload(Q + "Category&Operation=UploadPicture&ID=" + other, "Picture", "c.png", Png());
                Assert.True(r.Status == 200, r.ToString());
                // Category pictures are stored under a path that includes the language, unlike the
                // info pictures in the test above.
                Assert.Contains("<P2616_3_75>/data/3/en/goods_category/c.png</P2616_3_75>", Ok(site, "Category&Operation=List"));

                // Deleting Vehicles also removes its child Cars, while the unrelated Work stays.
                Ok(site, "Category&Operation=Delete&ID=" + p);
                list = Ok(site, "Category&Operation=List");
                Assert.DoesNotContain("Cars", list);
                Assert.Contains("Work", list);
                // Deleting a category removes its uploaded picture file as well.
                Ok(site, "Category&Operation=Delete&ID=" + other);
                Assert.False(File.Exists(site.MapPath("/data/3/en/goods_category/c.png")));
            }
        }

        /// <summary>
        /// Builds a tree North, City, Street, plus a separate South. It checks rename, move, the
        /// dotted chain in P2616_2_63, reparenting and deletes.
        /// </summary>
        [Fact]
        public void ManageRegions()
        {
            using (TestSite site = new TestSite())
            {
                string north = Add(site, "Region", "Name", "North"), cityGuid = Add(site, "Region", "Name", "City", "ParentID", north);
                string southGuid = Add(site, "Region", "Name", "South");
                Add(site, "Region", "Name", "Street", "ParentID", cityGuid);
                int n = InnerID(site, "Region", north), city = InnerID(site, "Region", cityGuid), south = InnerID(site, "Region", southGuid);
                Ok(site, "Region&Operation=Modify&ID=" + south, "Name", "Deep south");
                Ok(site, "Region&Operation=Move&From=" + south + "&To=" + n);
                string list = Ok(site, "Region&Operation=List");
                Assert.True(TestSite.InOrder(list, "Deep south", "North"), list);
                // City's chain is 0, then its parent's id, then its own id, joined by dots. For
                // example, ids 1 and 2 give 0.1.2.
                Assert.Contains("<P2616_2_63>0." + n + "." + city + "</P2616_2_63>", list);
                // a new parent carries the subtree along
                Ok(site, "Region&Operation=Modify&ID=" + city, "ParentID", southGuid);
                // After the Modify, City's chain shows South's id where North's id used to be.
                Assert.Contains("<P2616_2_63>0." + south + "." + city + "</P2616_2_63>", Ok(site, "Region&Operation=List"));
                // Street survives the delete of North because City, its parent, now sits under
                // South. Deleting South then leaves no P2616_2_54 element.
                Ok(site, "Region&Operation=Delete&ID=" + n);
                Assert.Contains("Street", Ok(site, "Region&Operation=List"));
                Ok(site, "Region&Operation=Delete&ID=" + south);
                Assert.DoesNotContain("<P2616_2_54>", Ok(site, "Region&Operation=List"));
            }
        }

        /// <summary>
        /// Region 11's chain, 0.11, begins with the same text as region 1's chain, 0.1. Reparenting
        /// or moving region 1 must not rewrite it.
        /// </summary>
        [Fact]
        public void ReparentingLeavesRegionsWithLongerIdsAlone()
        {
            using (TestSite site = new TestSite())
            {
                string[] r = new string[12];
                // Eleven top-level regions are added in order. The assertion below confirms that
                // region 11 got id 11, which the chain strings in this test depend on.
                for (int i = 1; i <= 11; i++) r[i] = Add(site, "Region", "Name", "R" + i);
                Add(site, "Region", "Name", "Under eleven", "ParentID", r[11]); // its chain 0.11 starts with region 1's 0.1
                int underTwo = InnerID(site, "Region", Add(site, "Region", "Name", "Under two", "ParentID", r[2]));
                Assert.Equal(11, InnerID(site, "Region", r[11]));
                // Region 1 is given region 2 as its parent, and region 11's element must still
                // read exactly 0.11.
                Ok(site, "Region&Operation=Modify&ID=1", "ParentID", r[2]);
                Assert.Contains("<P2616_2_63>0.11</P2616_2_63>", Ok(site, "Region&Operation=List"));
                // An empty ParentID returns region 1 to the top. A Move onto the region under
                // region 2 must then again leave 0.11 as it was.
                Ok(site, "Region&Operation=Modify&ID=1", "ParentID", "");
                Ok(site, "Region&Operation=Move&From=1&To=" + underTwo);
                Assert.Contains("<P2616_2_63>0.11</P2616_2_63>", Ok(site, "Region&Operation=List"));
            }
        }

        /// <summary>
        /// Checks what a signed-in editor with narrow rights may send and see in instance 3.
        /// </summary>
        [Fact]
        public void PostersSetNeitherApprovalNorAuthorAndSeeOnlyTheirInfos()
        {
            using (TestSite site = new TestSite())
            {
                string info = Add(site, "Info", "Title", "Sofa", "PageID", "sofa");
                // From here on, requests run as an editor who holds only Comment:Add and Info:Get.
                site.SignInEditor(true, 3, "Comment:Add", "Info:Get");
                // Sending IsChecked=true is refused with 403; it is not silently ignored.
                Assert.Equal(403, site.Call(Q + "Comment&Operation=Add", TestSite.Form("InfoID", info, "Content", "x", "IsChecked", "true")).Status);
                // The same add with IsChecked=false goes through, even though it names a creator
                // id and admin as creator.
                Add(site, "Comment", "InfoID", info, "Content", "Mine", "IsChecked", "false", "CreatorID", "00000001-0000-0000-0000-000000000001", "Creator", "admin");
                // The signed-in editor gets null here, although the info exists.
                using (QuanoRen.ClassifiedsModule.Bll.Info infos = (QuanoRen.ClassifiedsModule.Bll.Info)site.Manager.CreateObject("Info", 3, "en", true))
                    Assert.Null(infos.Get("sofa")); // the admin's info, by its page id
                site.SignInEditor(true, 3, "Info:Modify"); // may edit, not approve
                // Holding Info:Modify is not enough to send IsChecked=true; the request still gets
                // 403.
                Assert.Equal(403, site.Call(Q + "Info&Operation=Modify&ID=1", TestSite.Form("IsChecked", "true")).Status);
                // The first comment row holds editor in P2616_4_101, not the admin name posted in
                // the form.
                using (QuanoRen.ClassifiedsModule.Bll.Comment comments = (QuanoRen.ClassifiedsModule.Bll.Comment)site.Manager.CreateObject("Comment", 3, "en", false))
                    Assert.Equal("editor", comments.List(-1, -1, null, null).Rows[0]["P2616_4_101"]);
            }
        }

        /// <summary>
        /// Adds a comment, finds its integer id in the list, then replies to it, checks it, reads
        /// raw fields and deletes it.
        /// </summary>
        [Fact]
        public void ManageComments()
        {
            using (TestSite site = new TestSite())
            {
                string info = Add(site, "Info", "Title", "Sofa");
                Add(site, "Comment", "InfoID", info, "Name", "Ann", "Content", "Still for sale?");
                // The id is taken from the first P2616_4_91 element of the list with a regular
                // expression. With only one comment added, that element is the one just created.
                string id = System.Text.RegularExpressions.Regex.Match(Ok(site, "Comment&Operation=List"), "<P2616_4_91>(\\d+)<").Groups[1].Value;
                Ok(site, "Comment&Operation=Modify&ID=" + id, "Reply", "Yes");
                Ok(site, "Comment&Operation=Check&ID=" + id);
                // The checked list carries the reply text and, in P2616_4_113, the title of the
                // info the comment belongs to.
                string list = Ok(site, "Comment&Operation=List&Condition=P2616_4_107=true");
                Assert.Contains("<P2616_4_105>Yes</P2616_4_105>", list);
                Assert.Contains("<P2616_4_113>Sofa</P2616_4_113>", list);
                using (QuanoRen.ClassifiedsModule.Bll.Comment comment = (QuanoRen.ClassifiedsModule.Bll.Comment)site.Manager.CreateObject("Comment", 3, "en", true))
                {
                    // Reading through the business object gives raw values: P2616_4_95, which no
                    // form sent, comes back as DBNull and not as null.
                    Dictionary<string, object> item = comment.Get(int.Parse(id));
                    Assert.Equal(DBNull.Value, item["P2616_4_95"]);
                    Assert.Equal(Guid.Empty, item["P2616_4_103"]);
                }
                // UnCheck removes the comment from the checked list again.
                Ok(site, "Comment&Operation=UnCheck&ID=" + id);
                Assert.DoesNotContain("Yes", Ok(site, "Comment&Operation=List&Condition=P2616_4_107=true"));
                Ok(site, "Comment&Operation=Delete&ID=" + id);
                Assert.DoesNotContain("<P2616_4_91>", Ok(site, "Comment&Operation=List"));
            }
        }

        /// <summary>
        /// Renaming a category updates the category name stored on its infos. Filtering on
        /// P2616_1_112 with a parent category finds infos filed under its child.
        /// </summary>
        [Fact]
        public void InfoFollowsItsCategoryAndRegion()
        {
            using (TestSite site = new TestSite())
            {
                string vehicles = Add(site, "Category", "Name", "Vehicles", "PageID", "vehicles");
                string cars = Add(site, "Category", "Name", "Cars", "ParentID", vehicles, "PageID", "cars");
                string north = Add(site, "Region", "Name", "North", "PageID", "north");
                Add(site, "Region", "Name", "City", "ParentID", north, "PageID", "city");
                // Van is filed under Cars, a child of Vehicles, and is given the page ids of Cars
                // and City.
                int van = InnerID(site, "Info", Add(site, "Info", "Title", "Van", "CategoryID", cars, "CategoryName", "Cars", "CategoryPageID", "cars", "RegionPageID", "city"));
                Ok(site, "Info&Operation=Modify&ID=" + van, "Content", "pages of its category and region trees regenerate");
                // Flat has no category, so it must not appear under Vehicles.
                Add(site, "Info", "Title", "Flat");
                Ok(site, "Category&Operation=Modify&ID=" + InnerID(site, "Category", cars), "Name", "Autos");
                // The filter is given the guid of Vehicles here and its integer id below. Both
                // must find Van, whose own category is Cars.
                string list = Ok(site, "Info&Operation=List&Condition=P2616_1_112=" + vehicles);
                Assert.Contains("<P2616_1_14>Autos</P2616_1_14>", list);
                Assert.DoesNotContain("Flat", list);
                Assert.Contains("Van", Ok(site, "Info&Operation=List&Condition=P2616_1_112=" + InnerID(site, "Category", vehicles)));
            }
        }

        [Fact]
        public void SetBasicSettings()
        {
            using (TestSite site = new TestSite())
            {
                // Saves two settings and reads them back through the config object. P2616_5_117
                // was not sent and must read 90.
                Ok(site, "InstanceConfig&Operation=SetBasicSettings", "InfoThumbnailWidth", "64", "InfoPictureFolder", "/data/3/pics/");
                object config = site.Manager.CreateObject("InstanceConfig", 3, "en", true);
                Dictionary<string, string> settings = ((QuanoRen.ClassifiedsModule.IInstanceConfig)config).GetBasicSettings();
                Assert.Equal("64", settings["P2616_5_116"]);
                Assert.Equal("/data/3/pics/", settings["P2616_5_118"]);
                Assert.Equal("90", settings["P2616_5_117"]);
            }
        }

        /// <summary>
        /// Draws a 40 by 30 bitmap filled with one color and returns it encoded as PNG bytes. The
        /// upload tests send these bytes and compare the stored files against them.
        /// </summary>
        private static byte[] Png()
        {
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(40, 30))
            using (MemoryStream ms = new MemoryStream())
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap)) g.Clear(System.Drawing.Color.Navy);
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // ToArray copies the whole stream, whatever the stream position is after Save.
                return ms.ToArray();
            }
        }
    }
}
