/*
 * Drives the link directory objects of instance 7 through site.Call with query strings and posted
 * forms. Each operation is checked by its status and by what a later List returns. The helpers
 * build on each other: AddGuid posts an Add and returns the new row's guid, InnerID turns that
 * guid into the integer id, and Add chains both. Modify, Delete, Move and the counters take inner
 * ids, while parent, category and tag links take guids. List asks for the first page of 20 rows
 * with an optional escaped condition and sort, and the tests match column elements in the returned
 * text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using QuanoRen;
using Xunit;

namespace Backend.Tests
{
    public class LinkTests
    {
        private const string Link = "InstanceID=7&Lang=en&Object=";

        private static string Ok(Reply r)
        {
            // The reply's text is the assertion message, so a failing call shows what the site
            // answered.
            Assert.True(r.Status == 200, r.ToString());
            return r.Body;
        }

        private static string AddGuid(TestSite site, string obj, params string[] form)
        {
            return Ok(site.Call(Link + obj + "&Operation=Add", TestSite.Form(form)));
        }

        private static int InnerID(TestSite site, string obj, string guid)
        {
            return int.Parse(Ok(site.Call(Link + obj + "&Operation=GetInnerIDFromGuid&ID=" + guid)));
        }

        private static int Add(TestSite site, string obj, params string[] form)
        {
            return InnerID(site, obj, AddGuid(site, obj, form));
        }

        /// <summary>
        /// Every link made here is posted as checked, recommended, held and not deleted.
        /// </summary>
        private static int AddLink(TestSite site, string name, string url)
        {
            return Add(site, "Link", "Name", name, "URL", url, "IsChecked", "true", "IsDeleted", "false", "IsRecommended", "true", "IsHeld", "true");
        }

        private static string List(TestSite site, string obj, string condition = null, string sort = null)
        {
            // Conditions and sorts contain spaces, quotes and equals signs, so they are escaped to
            // stay one query value each.
            return Ok(site.Call(Link + obj + "&Operation=List&Page=1&PageSize=20" + (condition == null ? "" : "&Condition=" + Uri.EscapeDataString(condition))
                + (sort == null ? "" : "&Sort=" + Uri.EscapeDataString(sort))));
        }

        private static void Op(TestSite site, string obj, string operation, string query)
        {
            Ok(site.Call(Link + obj + "&Operation=" + operation + "&" + query));
        }

        [Fact]
        public void ManageLinks()
        {
            using (TestSite site = new TestSite())
            {
                int a = AddLink(site, "alpha", "http://a.example.org/");
                int b = AddLink(site, "beta", "http://b.example.org/");
                // beta's logo is an image of the site that is not an uploaded logo
                File.WriteAllText(site.MapPath("/shared.png"), "image");
                Ok(site.Call(Link + "Link&Operation=Modify&ID=" + b, TestSite.Form("Logo", "/shared.png")));
                Ok(site.Call(Link + "Link&Operation=Modify&ID=" + a, TestSite.Form("Name", "renamed", "Description", "about")));
                Assert.Contains("renamed", List(site, "Link"));

                // Each pair names an operation and a list condition. After the operation, alpha no
                // longer matches the condition; after the reverse operation it matches again.
                foreach (string pair in new[] { "Recycle:P1884_1_12=false", "UnCheck:P1884_1_13=true", "UnRecommend:P1884_1_10=1", "UnHold:P1884_1_11=1" })
                {
                    string[] p = pair.Split(':');
                    Op(site, "Link", p[0], "ID=" + a);
                    Assert.DoesNotContain("renamed", List(site, "Link", p[1]));
                    // The reverse of Recycle is Recover; for the others the leading "Un" is
                    // dropped, so "UnCheck" is undone by "Check".
                    Op(site, "Link", p[0] == "Recycle" ? "Recover" : p[0].Substring(2), "ID=" + a);
                    Assert.Contains("renamed", List(site, "Link", p[1]));
                }

                foreach (string order in new[] { "Recommend:16", "Hold:17" })
                {
                    // For "Recommend:16" the sort is "P1884_1_16 ASC". Moving alpha to beta's
                    // place must put "renamed" ahead of "beta" in that order.
                    string sort = "P1884_1_" + order.Split(':')[1] + " ASC";
                    Assert.True(TestSite.InOrder(List(site, "Link", null, sort), "beta", "renamed"));
                    Op(site, "Link", "Move" + order.Split(':')[0], "From=" + a + "&To=" + b);
                    string list = List(site, "Link", null, sort);
                    Assert.True(TestSite.InOrder(list, "renamed", "beta"), list);
                }

                Assert.Equal("True", Ok(site.Call(Link + "Link&Operation=Exists", TestSite.Form("URL", "http://a.example.org/"))));
                // Exception names a link id to leave out, so the same URL is not found once alpha
                // itself is excluded.
                Assert.Equal("False", Ok(site.Call(Link + "Link&Operation=Exists", TestSite.Form("URL", "http://a.example.org/", "Exception", a.ToString()))));
                // Replace rewrites the text "a.example" to "c.example" inside the URL property of
                // the stored links.
                Ok(site.Call(Link + "Link&Operation=Replace", TestSite.Form("Property", "URL", "From", "a.example", "To", "c.example")));
                Assert.Contains("http://c.example.org/", List(site, "Link"));

                // The body is the saved logo's site path, which must exist on disk and appear in
                // the list.
                string logo = Ok(site.Upload(Link + "Link&Operation=UploadLogo&ID=" + a, "Logo", "logo.png", new byte[] { 1, 2, 3 }));
                Assert.True(File.Exists(site.MapPath(logo)), logo);
                Assert.Contains("<P1884_1_6>" + logo + "</P1884_1_6>", List(site, "Link"));

                Op(site, "Link", "Delete", "ID=" + b);
                Assert.DoesNotContain("beta", List(site, "Link"));
                // The logo set by path through Modify stays on disk after its link is deleted.
                Assert.True(File.Exists(site.MapPath("/shared.png")));

                // an add form whose create time is left empty takes the current time
                AddGuid(site, "Link", "Name", "gamma", "URL", "http://g.example.org/", "CreateTime", "");
            }
        }

        [Fact]
        public void EmptyLanguageFieldsAreStoredAsNull()
        {
            using (TestSite site = new TestSite())
            {
                // The condition needs all three columns to be NULL, so none of the empty posted
                // values may be kept as an empty string.
                int a = Add(site, "Link", "Name", "alpha", "URL", "http://a.example.org/", "Description", "", "CategoryName", "", "RegionName", "");
                Assert.Contains("alpha", List(site, "Link", "P1884_1_34 IS NULL AND P1884_1_36 IS NULL AND P1884_1_38 IS NULL"));
                Ok(site.Call(Link + "Link&Operation=Modify&ID=" + a, TestSite.Form("Description", "about")));
                // Clearing a value that was set turns it back into NULL.
                Ok(site.Call(Link + "Link&Operation=Modify&ID=" + a, TestSite.Form("Description", "")));
                Assert.Contains("alpha", List(site, "Link", "P1884_1_34 IS NULL"));
            }
        }

        [Fact]
        public void CountTraffic()
        {
            using (TestSite site = new TestSite())
            {
                int a = AddLink(site, "alpha", "http://www.example.org/");
                // The first referrer has alpha's host with another path, and the second a host no
                // link uses. The count of 1 shows only the first was counted.
                Op(site, "Link", "IncrementIn", "Referrer=" + Uri.EscapeDataString("http://www.example.org/page/x.html"));
                Op(site, "Link", "IncrementIn", "Referrer=" + Uri.EscapeDataString("http://localhost:8080/self.html"));
                Assert.Contains("<P1884_1_9>1</P1884_1_9>", List(site, "Link"));
                foreach (string counter in new[] { "Out", "Up", "Down", "Error" })
                {
                    // Each counter reads 0 on a new link and 1 after one increment, returned as
                    // plain text.
                    Assert.Equal("0", Ok(site.Call(Link + "Link&Operation=Get" + counter + "&ID=" + a)));
                    Op(site, "Link", "Increment" + counter, "ID=" + a);
                    Assert.Equal("1", Ok(site.Call(Link + "Link&Operation=Get" + counter + "&ID=" + a)));
                }
            }
        }

        [Fact]
        public void ClickLogs()
        {
            using (TestSite site = new TestSite())
            {
                int a = AddLink(site, "alpha", "http://www.example.org/");
                Op(site, "Link", "IncrementIn", "Referrer=" + Uri.EscapeDataString("http://www.example.org/"));
                Op(site, "Link", "IncrementOut", "ID=" + a);
                // Each entry gives the log object, the column holding a row's id, and the count
                // column that HotList fills.
                foreach (string[] log in new[] { new[] { "In", "P1884_4_71", "P1884_4_77" }, new[] { "Out", "P1884_5_81", "P1884_5_87" } })
                {
                    DataTable rows;
                    // The business object is only known as IDisposable here, so List and HotList
                    // are found and invoked through reflection.
                    using (IDisposable bll = (IDisposable)site.Manager.CreateObject(log[0], 7, "en", true))
                    {
                        // The condition selects log rows whose name column is 'alpha'; the one In
                        // call and the one Out call each left exactly one row.
                        rows = (DataTable)bll.GetType().GetMethod("List").Invoke(bll, new object[] { 1, 10, "P1884_" + (log[0] == "In" ? "4_75" : "5_85") + "='alpha'", null });
                        DataTable hot = (DataTable)bll.GetType().GetMethod("HotList").Invoke(bll, new object[] { 1, 10, 7 });
                        Assert.Equal(1, hot.Rows.Count);
                        Assert.Equal("1", hot.Rows[0][log[2]].ToString());
                    }
                    Assert.Equal(1, rows.Rows.Count);
                    // The log row is deleted by the id read from its own id column.
                    Op(site, log[0], "Delete", "ID=" + rows.Rows[0][log[1]]);
                    Assert.DoesNotContain("alpha", List(site, log[0]));
                }
            }
        }

        [Fact]
        public void TagLinks()
        {
            using (TestSite site = new TestSite())
            {
                // The guid is kept for tagging links, and the inner id for Modify, the hit counter
                // and Delete.
                string newsID = AddGuid(site, "Tag", "Name", "news");
                int tag = InnerID(site, "Tag", newsID);
                Ok(site.Call(Link + "Tag&Operation=Modify&ID=" + tag, TestSite.Form("Name", "daily")));
                Assert.Contains("daily", List(site, "Tag"));
                Op(site, "Tag", "IncrementHitCount", "ID=" + tag);
                Assert.Equal("1", Ok(site.Call(Link + "Tag&Operation=GetHitCount&ID=" + tag)));

                string linkID = AddGuid(site, "Link", "Name", "alpha", "URL", "http://a.example.org/");
                string tagID = AddGuid(site, "Tag", "Name", "sport");
                Ok(site.Call(Link + "Link.Tag&Operation=Add", TestSite.Form("LinkID", linkID, "TagID", tagID)));
                Ok(site.Call(Link + "Link.Tag&Operation=Add", TestSite.Form("LinkID", linkID, "TagID", newsID)));
                Assert.Contains("<P1884_7_47>sport</P1884_7_47>", List(site, "Link.Tag", "P1884_7_45='" + linkID + "'"));
                // Link.Tag rows are addressed by the pair of guids, so this removes the link's
                // sport tag.
                Op(site, "Link.Tag", "Delete", "LinkID=" + linkID + "&TagID=" + tagID);
                Assert.DoesNotContain("sport", List(site, "Link.Tag"));

                // The tag itself is deleted by its inner id.
                Op(site, "Tag", "Delete", "ID=" + tag);
                Assert.DoesNotContain("daily", List(site, "Tag"));
            }
        }

        [Fact]
        public void ManageCategoriesAndRegions()
        {
            using (TestSite site = new TestSite())
            {
                foreach (string obj in new[] { "Category", "Region" })
                {
                    string topID = AddGuid(site, obj, "Name", "top");
                    int top = InnerID(site, obj, topID);
                    // ParentID takes the parent's guid, while Move and Delete take inner ids.
                    int child = Add(site, obj, "Name", "child", "ParentID", topID);
                    int other = Add(site, obj, "Name", "other");
                    Ok(site.Call(Link + obj + "&Operation=Modify&ID=" + other, TestSite.Form("Name", "renamed")));
                    // Moving other to top's place puts "renamed" before top. The angle brackets in
                    // ">top<" make the match cover the whole element text.
                    Op(site, obj, "Move", "From=" + other + "&To=" + top);
                    string list = List(site, obj);
                    Assert.True(TestSite.InOrder(list, "renamed", ">top<"), list);

                    // Deleting top removes its child as well, while the unrelated renamed row
                    // stays.
                    Op(site, obj, "Delete", "ID=" + top);
                    list = List(site, obj);
                    Assert.DoesNotContain(">child<", list);
                    Assert.Contains("renamed", list);
                }

                int category = Add(site, "Category", "Name", "pics");
                string picture = Ok(site.Upload(Link + "Category&Operation=UploadPicture&ID=" + category, "Picture", "p.png", new byte[] { 1, 2 }));
                Assert.True(File.Exists(site.MapPath(picture)), picture);
                Assert.Contains("<P1884_2_55>" + picture + "</P1884_2_55>", List(site, "Category"));
                // After Recommend, the condition picks pics but not the renamed category.
                Op(site, "Category", "Recommend", "ID=" + category);
                Assert.Contains("pics", List(site, "Category", "P1884_2_56=1"));
                Assert.DoesNotContain("renamed", List(site, "Category", "P1884_2_56=1"));
            }
        }

        [Fact]
        public void ListByCategoryIncludesSubcategories()
        {
            using (TestSite site = new TestSite())
            {
                string topID = AddGuid(site, "Category", "Name", "top");
                string childID = AddGuid(site, "Category", "Name", "child", "ParentID", topID);
                Add(site, "Link", "Name", "alpha", "URL", "http://a.example.org/", "CategoryID", childID);
                Add(site, "Link", "Name", "beta", "URL", "http://b.example.org/");
                // The condition names top's guid, yet alpha sits in child; the list still includes
                // it, while beta, with no category, is left out.
                string list = List(site, "Link", "P1884_1_32='" + topID + "'");
                Assert.Contains("alpha", list);
                Assert.DoesNotContain("beta", list);
            }
        }
    }
}
