/*
 * Drives the ad service of a TestSite end to end and checks reply statuses, listed XML and the
 * files written under the site's mapped paths. The helpers build the objects in dependency order:
 * a type first, then a position that names the type's guid, then ads that name the position's
 * guid. Each Add returns a guid, and InnerID turns it into the integer that Modify, Move, Delete,
 * Check and the uploads take in their ID parameter. Each test opens its own site in a using block
 * and disposes it when the test ends.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using QuanoRen;
using Xunit;

namespace Backend.Tests
{
    public class AdTests
    {
        /// <summary>
        /// Shared query prefix for instance 1 in English; it ends at "Object=", so callers append
        /// the object name and then "&amp;Operation=...".
        /// </summary>
        private const string Ad = "InstanceID=1&Lang=en&Object=";

        /// <summary>
        /// Adds a type whose data template and invoke code hold &lt;%= %&gt; placeholders.
        /// GenerateCacheFileFromTypeTemplateAndAds asserts on the filled text,
        /// "&lt;ads&gt;shown&lt;/ads&gt;" and "&gt;shown&lt;/a&gt;" followed by the position
        /// number, so changing these strings means changing those assertions. The reply body is the
        /// type's guid.
        /// </summary>
        private static string AddType(TestSite site)
        {
            Reply r = site.Call(Ad + "Type&Operation=Add", TestSite.Form("Name", "Banner", "DataFileName", "data.xml",
                "DataTemplate", "<ads><%=Ad[1][Title]%></ads>", "InvokeCode", "document.write('<a href=\"<%=Ad[1][URLForHit]%>\"><%=Ad[1][Title]%></a><%=Position[InnerID]%>');"));
            // Passing r.ToString() as the message makes a failure show the whole reply, not just a
            // false condition.
            Assert.True(r.Status == 200, r.ToString());
            return r.Body;
        }

        /// <summary>
        /// Price 300 over duration 30 gives 10 a day, and click price 0.5 is the CPC rate.
        /// SettleCpcAndCptIntoIncome relies on these values: 1 click gives 0.5, 6 days give 60, and
        /// 9 days give 90. Changing them changes those assertions.
        /// </summary>
        private static string AddPosition(TestSite site, string typeID)
        {
            Reply r = site.Call(Ad + "Position&Operation=Add", TestSite.Form("TypeID", typeID, "Name", "Top", "Width", "468", "Height", "60",
                "Price", "300", "Duration", "30", "ClickPrice", "0.5", "IsAvailable", "true", "IsDeleted", "false"));
            Assert.True(r.Status == 200, r.ToString());
            return r.Body;
        }

        /// <summary>
        /// Start time is ten days back, so a settlement six days back and the nine days up to an
        /// end time of yesterday both fall inside the ad's run. The end time is sent empty here,
        /// and tests that need one set it later with Modify.
        /// </summary>
        private static string AddAd(TestSite site, string positionID, string title, bool flags = true)
        {
            var form = TestSite.Form("PositionID", positionID, "Title", title, "URL", "http://example.org/" + title,
                "Width", "0", "Height", "0", "StartTime", DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss"), "EndTime", "");
            if (flags) form.Add(TestSite.Form("Charge", "true", "IsChecked", "true", "IsDeleted", "false")); // else the columns' defaults
            Reply r = site.Call(Ad + "Ad&Operation=Add", form);
            Assert.True(r.Status == 200, r.ToString());
            return r.Body;
        }

        /// <summary>
        /// Converts a guid returned by Add into the inner integer. int.Parse throws if the body is
        /// not a number, which fails the test at this point.
        /// </summary>
        private static int InnerID(TestSite site, string obj, string guid)
        {
            Reply r = site.Call(Ad + obj + "&Operation=GetInnerIDFromGuid&ID=" + guid);
            Assert.True(r.Status == 200, r.ToString());
            return int.Parse(r.Body);
        }

        /// <summary>
        /// Covers modify, reorder, recycle and recover, check and multi-delete on two ads in one
        /// position.
        /// </summary>
        [Fact]
        public void ManageAds()
        {
            using (TestSite site = new TestSite())
            {
                string position = AddPosition(site, AddType(site));
                int first = InnerID(site, "Ad", AddAd(site, position, "first"));
                int second = InnerID(site, "Ad", AddAd(site, position, "second", false));
                Assert.Equal(200, site.Call(Ad + "Ad&Operation=Modify&ID=" + first, TestSite.Form("Title", "renamed")).Status);
                // The following list must show "second" before "renamed", so moving second onto
                // first puts second ahead in list order.
                Assert.Equal(200, site.Call(Ad + "Ad&Operation=Move&From=" + second + "&To=" + first).Status);
                string list = site.Call(Ad + "Ad&Operation=List&Page=1&PageSize=10").Body;
                Assert.True(list.IndexOf("second") < list.IndexOf("renamed"), list);

                // After Recycle the ad is missing from the list filtered on P1651_5_40=false.
                // After Recover it is back, and the order set by the earlier Move still holds.
                Assert.Equal(200, site.Call(Ad + "Ad&Operation=Recycle&ID=" + first).Status);
                Assert.DoesNotContain("renamed", site.Call(Ad + "Ad&Operation=List&Condition=P1651_5_40=false").Body);
                Assert.Equal(200, site.Call(Ad + "Ad&Operation=Recover&ID=" + first).Status);
                // (?s) lets .* cross line breaks in the XML body, so the match only checks order.
                Assert.Matches("(?s)second.*renamed", site.Call(Ad + "Ad&Operation=List&Condition=P1651_5_40=false").Body);
                // "second" was added without flags, so it is found under P1651_5_39=false before
                // Check and under =true after it.
                Assert.Contains("second", site.Call(Ad + "Ad&Operation=List&Condition=P1651_5_39=false").Body);
                Assert.Equal(200, site.Call(Ad + "Ad&Operation=Check&ID=" + second).Status);
                Assert.Contains("second", site.Call(Ad + "Ad&Operation=List&Condition=P1651_5_39=true").Body);

                // Delete takes several IDs joined by "|". Afterwards the unfiltered list has no
                // P1651_5_29 element at all, meaning no ad rows remain.
                Assert.Equal(200, site.Call(Ad + "Ad&Operation=Delete&ID=" + first + "|" + second).Status);
                Assert.DoesNotContain("<P1651_5_29>", site.Call(Ad + "Ad&Operation=List").Body);
            }
        }

        /// <summary>
        /// Uploads the same 40×30 navy PNG twice, once plain and once watermarked, and checks that
        /// the second upload replaces the first file.
        /// </summary>
        [Fact]
        public void UploadAdImage()
        {
            using (TestSite site = new TestSite())
            {
                int id = InnerID(site, "Ad", AddAd(site, AddPosition(site, AddType(site)), "img"));
                byte[] png = Png();
                Reply plain = site.Upload(Ad + "Ad&Operation=UploadImage&ID=" + id, "Image", "plain.png", png);
                Assert.Equal(200, plain.Status);
                // Ad images go to /data/1/ad/ under the name the client sent, and the reply body
                // is that site path.
                Assert.Equal("/data/1/ad/plain.png", plain.Body);
                // Without AddWaterMark the stored bytes equal the uploaded bytes exactly.
                Assert.Equal(png, File.ReadAllBytes(site.MapPath(plain.Body)));

                Reply marked = site.Upload(Ad + "Ad&Operation=UploadImage&AddWaterMark=true&ID=" + id, "Image", "marked.png", png);
                Assert.Equal(200, marked.Status);
                // The 300 indexes cover a 20×15 block: i % 20 gives x = 39 down to 20 and i / 20
                // gives y = 29 down to 15, so i = 0 is (39,29) and i = 299 is (20,15). Contains
                // passes if any pixel in that quarter is no longer navy.
                using (System.Drawing.Bitmap mark = new System.Drawing.Bitmap(site.MapPath(marked.Body))) // drawn in the bottom right corner
                    Assert.Contains(System.Linq.Enumerable.Range(0, 300), i => mark.GetPixel(39 - i % 20, 29 - i / 20).ToArgb() != System.Drawing.Color.Navy.ToArgb());
                // Uploading a new image for the same ad removes the previously stored file.
                Assert.False(File.Exists(site.MapPath(plain.Body)));
                Assert.Contains("/data/1/ad/marked.png", site.Call(Ad + "Ad&Operation=List").Body);
            }
        }

        /// <summary>
        /// Covers position edits, a zh position using an en type, sketch and image uploads, recycle
        /// and recover, and file cleanup on delete.
        /// </summary>
        [Fact]
        public void ManagePositions()
        {
            using (TestSite site = new TestSite())
            {
                string type = AddType(site), position = AddPosition(site, type);
                int id = InnerID(site, "Position", position);
                Assert.Equal(200, site.Call(Ad + "Position&Operation=Modify&ID=" + id, TestSite.Form("Name", "Side")).Status);
                Assert.Equal(200, site.Call("InstanceID=1&Lang=zh&Object=Type&Operation=Add", TestSite.Form("Name", "ZhType")).Status); // zh's own type 1
                Reply zh = site.Call("InstanceID=1&Lang=zh&Object=Position&Operation=Add", TestSite.Form("TypeID", type, "Name", "Zh")); // the type has en files only
                Assert.True(zh.Status == 200, zh.ToString());
                // InnerID always queries with Lang=en, and here it resolves the guid of the
                // position added under zh.
                Assert.Equal(200, site.Call("InstanceID=1&Lang=zh&Object=Position&Operation=Modify&ID=" + InnerID(site, "Position", zh.Body), TestSite.Form("Name", "Zh2")).Status);
                Assert.Contains("<P1651_4_13>Side</P1651_4_13>", site.Call(Ad + "Position&Operation=List").Body);
                // Position uploads post the file in a field named "File", while ad images use
                // "Image".
                Assert.Equal(200, site.Upload(Ad + "Position&Operation=UploadSketchMap&ID=" + id, "File", "sketch.png", Png()).Status);
                Reply image = site.Upload(Ad + "Position&Operation=UploadImage&ID=" + id, "File", "image.png", Png());
                Assert.True(File.Exists(site.MapPath(image.Body)));
                int ad = InnerID(site, "Ad", AddAd(site, position, "shared")); // an ad showing the position's image, deleted: the image stays
                Assert.Equal(200, site.Call(Ad + "Ad&Operation=Modify&ID=" + ad, TestSite.Form("Image", image.Body)).Status);
                Assert.Equal(200, site.Call(Ad + "Ad&Operation=Delete&ID=" + ad).Status);
                // Deleting an ad whose Image field points at the position's image leaves that file
                // in place.
                Assert.True(File.Exists(site.MapPath(image.Body)));
                string list = site.Call(Ad + "Position&Operation=List").Body;
                // Position files carry the language in their path (/data/1/en/position/...),
                // unlike ad images.
                Assert.Contains("/data/1/en/position/sketch_map/sketch.png", list);
                Assert.Contains("/data/1/en/position/image/image.png", list);

                Assert.Equal(200, site.Call(Ad + "Position&Operation=Recycle&ID=" + id).Status);
                // A recycled position shows up under P1651_4_23=true. After Recover the same
                // filter returns no rows.
                Assert.Contains("<P1651_4_11>" + id + "<", site.Call(Ad + "Position&Operation=List&Condition=P1651_4_23=true").Body);
                Assert.Equal(200, site.Call(Ad + "Position&Operation=Recover&ID=" + id).Status);
                Assert.DoesNotContain("<P1651_4_11>", site.Call(Ad + "Position&Operation=List&Condition=P1651_4_23=true").Body);
                Assert.Equal(200, site.Call(Ad + "Position&Operation=Delete&ID=" + id).Status);
                Assert.DoesNotContain("<P1651_4_11>", site.Call(Ad + "Position&Operation=List").Body);
                // Deleting the position itself removes its uploaded image.
                Assert.False(File.Exists(site.MapPath(image.Body)));
            }
        }

        [Fact]
        public void GenerateCacheFileFromTypeTemplateAndAds()
        {
            using (TestSite site = new TestSite())
            {
                string position = AddPosition(site, AddType(site));
                int id = InnerID(site, "Position", position);
                int ad = InnerID(site, "Ad", AddAd(site, position, "shown"));
                // The end time is set two days ahead, so the generated script carries a refresh
                // link, as the following regex expects.
                Assert.Equal(200, site.Call(Ad + "Ad&Operation=Modify&ID=" + ad, TestSite.Form("EndTime", DateTime.Now.AddDays(2).ToString("yyyy-MM-dd HH:mm:ss"))).Status);
                // GenerateCacheFile is passed the position's guid, not its inner number.
                Assert.Equal(200, site.Call(Ad + "Position&Operation=GenerateCacheFile&ID=" + position).Status);
                // The cache file name is instance, language and position number: 1_en_<id>.js.
                string script = File.ReadAllText(site.MapPath("/cache/ad/1_en_" + id + ".js"));
                // Shows the invoke code filled in: the ad title inside the link, followed by the
                // position's inner number.
                Assert.Contains(">shown</a>" + id, script);
                Assert.Contains("Action=Ad&InstanceID=1&Lang=en&ID=", script);
                Reply refresh = site.Call(Regex.Match(script, "nortefen.aspx\\?([^\"]*Object=Position[^\"]*)").Groups[1].Value); // the link before the ad expires
                Assert.True(refresh.Status == 200, refresh.ToString());
                // After the refresh call, the type's DataTemplate has been written to
                // <name>_data.xml, using the type's DataFileName.
                Assert.Equal("<ads>shown</ads>", File.ReadAllText(site.MapPath("/cache/ad/1_en_" + id + "_data.xml")));
            }
        }

        /// <summary>
        /// Checking an ad writes the position's script without an explicit GenerateCacheFile call;
        /// following the script's link redirects and records a click that can then be listed and
        /// deleted.
        /// </summary>
        [Fact]
        public void ClickThroughIsRecordedThenListedAndDeleted()
        {
            using (TestSite site = new TestSite())
            {
                string position = AddPosition(site, AddType(site));
                Assert.Equal(200, site.Call(Ad + "Ad&Operation=Check&ID=" + InnerID(site, "Ad", AddAd(site, position, "clicked", false))).Status);
                string script = File.ReadAllText(site.MapPath("/cache/ad/1_en_" + InnerID(site, "Position", position) + ".js"));
                // Takes the query string of the first link in the script; calling it must answer
                // 302.
                string link = Regex.Match(script, "nortefen.aspx\\?([^\"]+)").Groups[1].Value;
                Reply hit = site.Call(link);
                Assert.True(hit.Status == 302, hit.ToString());
                string clicks = site.Call(Ad + "Click&Operation=List").Body;
                Assert.Contains("<P1651_6_63>clicked</P1651_6_63>", clicks);
                // Reads the click's number from P1651_6_54 so the click can be deleted by ID.
                string clickID = Regex.Match(clicks, "<P1651_6_54>(\\d+)</P1651_6_54>").Groups[1].Value;
                Assert.Equal(200, site.Call(Ad + "Click&Operation=Delete&ID=" + clickID).Status);
                Assert.DoesNotContain("<P1651_6_54>", site.Call(Ad + "Click&Operation=List").Body);
            }
        }

        /// <summary>
        /// Settles clicks and days into income rows and checks the amounts against AddPosition's
        /// price 300, duration 30 and click price 0.5.
        /// </summary>
        [Fact]
        public void SettleCpcAndCptIntoIncome()
        {
            using (TestSite site = new TestSite())
            {
                string position = AddPosition(site, AddType(site));
                string guid = AddAd(site, position, "paid");
                int id = InnerID(site, "Ad", guid);
                for (int i = 0; i < 3; i++) // without cookies, one click an ad a day is counted
                    site.Call("Action=Ad&InstanceID=1&Lang=en&ID=" + id + "&Redirect=%2F");
                // Creates the business object through the manager so the test can call ListCpc and
                // GetCpcRecordCount directly, bypassing the service.
                QuanoRen.AdModule.Bll.Click clicks = (QuanoRen.AdModule.Bll.Click)site.Manager.CreateObject("Click", 1, "en", true);
                // Three calls left a single counted click in P1651_6_68.
                Assert.Equal(1, Convert.ToInt32(clicks.ListCpc(-1, -1, null, null).Rows[0]["P1651_6_68"]));

                Assert.Equal(200, site.Call(Ad + "Ad&Operation=SettleCpc&ID=" + id).Status);
                // After SettleCpc, no CPC rows remain to settle, and the income row shows 1 click
                // × 0.5 = 0.5.
                Assert.Equal(0, clicks.ListCpc(-1, -1, null, null).Rows.Count);
                string incomes = site.Call(Ad + "Income&Operation=List").Body;
                Assert.Contains("<P1651_7_74>CPC</P1651_7_74>", incomes);
                Assert.Contains("<P1651_7_77>1</P1651_7_77>", incomes);
                Assert.Contains("<P1651_7_84>0.5</P1651_7_84>", incomes);

                // StarTime is the parameter name as the code sends it. Six days back at 300 / 30 =
                // 10 a day gives the 6 and 60 checked below.
                Assert.Equal(200, site.Call(Ad + "Ad&Operation=SettleCpt&ID=" + id + "&StarTime=" + DateTime.Now.AddDays(-6).ToString("yyyy-MM-dd")).Status);
                incomes = site.Call(Ad + "Income&Operation=List&Condition=P1651_7_74='CPT'").Body;
                Assert.Contains("<P1651_7_77>6</P1651_7_77>", incomes);
                Assert.Contains("<P1651_7_84>60</P1651_7_84>", incomes);

                // With the end time set to yesterday, ListCpt reports the position name and 90,
                // which equals 9 days × 10 from ten days back to one day back.
                Assert.Equal(200, site.Call(Ad + "Ad&Operation=Modify&ID=" + id, TestSite.Form("EndTime", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"))).Status);
                QuanoRen.AdModule.Bll.Ad ads = (QuanoRen.AdModule.Bll.Ad)site.Manager.CreateObject("Ad", 1, "en", true);
                System.Data.DataRow cpt = ads.ListCpt(-1, -1, null, null).Rows[0];
                Assert.Equal("Top", cpt["P1651_5_50"]);
                Assert.Equal(90m, Convert.ToDecimal(cpt["P1651_5_52"]));

                foreach (string title in new[] { "more", "most" }) // two clicked ads: two CPC rows, one click each
                    site.Call("Action=Ad&InstanceID=1&Lang=en&ID=" + InnerID(site, "Ad", AddAd(site, position, title)) + "&Redirect=%2F");
                // The "paid" ad's click was already settled, so only the two new ads' clicks are
                // counted, with or without the P1651_6_69 condition.
                Assert.Equal(2, clicks.GetCpcRecordCount(null));
                Assert.Equal(2, clicks.GetCpcRecordCount("P1651_6_69=00000001-0000-0000-0000-000000000001")); // the admin's ads
            }
        }

        /// <summary>
        /// Covers a type's rename, template upload, resource folder and file operations, and a
        /// delete that leaves the zh type with the same number.
        /// </summary>
        [Fact]
        public void ManageTypesAndTheirResources()
        {
            using (TestSite site = new TestSite())
            {
                string guid = AddType(site);
                int id = InnerID(site, "Type", guid);
                Assert.Equal(200, site.Call(Ad + "Type&Operation=Modify&ID=" + id, TestSite.Form("Name", "Skyscraper")).Status);
                Assert.Contains("<P1651_1_4>Skyscraper</P1651_1_4>", site.Call(Ad + "Type&Operation=List").Body);
                // UploadFileNameBySystem=true stores the file as "template" with the uploaded
                // extension, in a folder named after the type's number.
                Reply template = site.Upload(Ad + "Type&Operation=UploadTemplate&UploadFileNameBySystem=true&ID=" + id, "File", "t.swf", new byte[] { 1, 2 });
                Assert.Equal("/module/QuanoRen.AdModule/common/en/type/" + id + "/template.swf", template.Body);

                // Resource calls name the type by TypeID and the folder by FolderName. Each
                // operation below is appended to this query.
                string resource = Ad + "Type.Resource&TypeID=" + id + "&FolderName=img";
                Assert.Equal(200, site.Call(resource + "&Operation=AddFolder").Status);
                Reply upload = site.Upload(resource + "&Operation=Upload", "File", "logo.gif", new byte[] { 7 });
                Assert.True(File.Exists(site.MapPath(upload.Body)), upload.Body);
                Assert.Equal(200, site.Call(resource + "&Operation=DeleteFile&FileName=logo.gif").Status);
                Assert.False(File.Exists(site.MapPath(upload.Body)));
                Assert.Equal(200, site.Call(resource + "&Operation=DeleteFolder").Status);
                // Deleting a folder that no longer exists answers 500.
                Assert.Equal(500, site.Call(resource + "&Operation=DeleteFolder").Status);

                Assert.Equal(200, site.Call("InstanceID=1&Lang=zh&Object=Type&Operation=Add", TestSite.Form("Name", "ZhType")).Status); // zh's own type, same number
                // Deleting the en type by number leaves zh's type of the same number listed.
                Assert.Equal(200, site.Call(Ad + "Type&Operation=Delete&ID=" + id).Status);
                Assert.DoesNotContain("Skyscraper", site.Call(Ad + "Type&Operation=List").Body);
                Assert.Contains("ZhType", site.Call("InstanceID=1&Lang=zh&Object=Type&Operation=List").Body);
            }
        }

        /// <summary>
        /// A position refers to the type, so deleting it answers 500 with that message key as the
        /// body.
        /// </summary>
        [Fact]
        public void TypeInUseCannotBeDeleted()
        {
            using (TestSite site = new TestSite())
            {
                string type = AddType(site);
                AddPosition(site, type);
                Reply r = site.Call(Ad + "Type&Operation=Delete&ID=" + InnerID(site, "Type", type));
                Assert.Equal(500, r.Status);
                Assert.Equal("lang_ad_type_cant_delete", r.Body);
            }
        }

        /// <summary>
        /// A site built with false gets 403 for a plain List. On a default site, an unknown
        /// operation answers 500 with the key shown.
        /// </summary>
        [Fact]
        public void AnonymousCallerIsRefusedAndUnknownOperationReported()
        {
            using (TestSite site = new TestSite(false))
            {
                Assert.Equal(403, site.Call(Ad + "Ad&Operation=List").Status);
            }
            using (TestSite site = new TestSite())
            {
                Reply r = site.Call(Ad + "Ad&Operation=Nothing");
                Assert.Equal(500, r.Status);
                Assert.Equal("lang_header_param", r.Body);
            }
        }

        /// <summary>
        /// Returns PNG bytes of a 40×30 image filled with navy. The watermark check in
        /// UploadAdImage depends on that size and colour.
        /// </summary>
        private static byte[] Png()
        {
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(40, 30))
            using (MemoryStream ms = new MemoryStream())
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap)) g.Clear(System.Drawing.Color.Navy);
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
