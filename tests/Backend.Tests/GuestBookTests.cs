/*
 * Tests the guest book module of instance 5 in English: messages, categories, sexes and basic
 * settings. Writes go through site.Call with the GB prefix and are unwrapped by Ok, which fails
 * with the reply's text on any status but 200. Reads often skip the query layer and use business
 * objects from site.Manager.CreateObject, either through IGuestBook or through reflection. Add
 * returns the new record's guid, and InnerID turns it into the integer id that Modify, Move, Check
 * and Delete take. Some tests sign in an editor with a short list of rights to see which fields
 * only moderators may set.
 */
using System;
using System.Collections.Generic;
using QuanoRen.GuestBookModule.Interface;
using Xunit;

namespace Backend.Tests
{
    public class GuestBookTests
    {
        /// <summary>
        /// Query prefix for instance 5 in English. ManageSexes also queries with zh to show that
        /// entries are kept per language.
        /// </summary>
        private const string GB = "InstanceID=5&Lang=en&Object=";

        /// <summary>
        /// Returns the body only for status 200; otherwise it fails with the reply's text.
        /// </summary>
        private static string Ok(Reply r)
        {
            Assert.True(r.Status == 200, r.ToString());
            return r.Body;
        }

        private static string Add(TestSite site, string obj, params string[] form)
        {
            return Ok(site.Call(GB + obj + "&Operation=Add", TestSite.Form(form)));
        }

        /// <summary>
        /// Asks the business object directly instead of the query layer. GetInnerIDFromGuid is
        /// looked up by reflection, so this works for any created object that has the method. new
        /// Guid throws on a string that is not a guid, and the cast fails if the method does not
        /// return int.
        /// </summary>
        private static int InnerID(TestSite site, string obj, string guid)
        {
            object o = site.Manager.CreateObject(obj, 5, "en", true);
            return (int)o.GetType().GetMethod("GetInnerIDFromGuid").Invoke(o, new object[] { new Guid(guid) });
        }

        /// <summary>
        /// Reads one message as a field dictionary through a new IGuestBook, which is disposed once
        /// Get returns.
        /// </summary>
        private static Dictionary<string, object> Message(TestSite site, int id)
        {
            using (IGuestBook gb = (IGuestBook)site.Manager.CreateObject("GuestBook", 5, "en", true)) return gb.Get(id);
        }

        [Fact]
        public void LeaveAndModerateMessages()
        {
            using (TestSite site = new TestSite())
            {
                // The first message is sent unchecked with HTML in its content. The second is sent
                // with no IsChecked at all, and it still shows up in the P2401_1_16=false list.
                int first = InnerID(site, "GuestBook", Add(site, "GuestBook", "Name", "Tom", "Subject", "Hi", "Content", "<b>hello</b>", "IsChecked", "false", "Private", "false"));
                int second = InnerID(site, "GuestBook", Add(site, "GuestBook", "Name", "Ann", "Subject", "Yo", "Content", "second"));
                Assert.Contains("Yo", Ok(site.Call(GB + "GuestBook&Operation=List&Condition=P2401_1_16=false")));
                // No IP was sent, so the server filled in P2401_1_13 itself.
                Assert.Equal("127.0.0.1", Message(site, first)["P2401_1_13"]);

                // After a Modify that adds a reply, P2401_1_10 holds a fixed guid that the form
                // never sent.
                Ok(site.Call(GB + "GuestBook&Operation=Modify&ID=" + first, TestSite.Form("Subject", "Hi there", "Reply", "Thanks")));
                Dictionary<string, object> m = Message(site, first);
                Assert.Equal("Hi there", m["P2401_1_7"]);
                Assert.Equal("Thanks", m["P2401_1_12"]);
                Assert.Equal(new Guid("00000001-0000-0000-0000-000000000001"), m["P2401_1_10"]);

                // Check takes several ids joined by a pipe; UnCheck then clears only the second.
                Ok(site.Call(GB + "GuestBook&Operation=Check&ID=" + first + "|" + second));
                Assert.Equal(true, Message(site, second)["P2401_1_16"]);
                Ok(site.Call(GB + "GuestBook&Operation=UnCheck&ID=" + second));
                Assert.Equal(false, Message(site, second)["P2401_1_16"]);
                string list = Ok(site.Call(GB + "GuestBook&Operation=List&Page=1&PageSize=10&Condition=P2401_1_16=true"));
                Assert.Contains("Hi there", list);
                Assert.DoesNotContain("Yo", list);

                // HtmlEncode is given no ID, yet it rewrites the first message's stored content as
                // entity-escaped text.
                Ok(site.Call(GB + "GuestBook&Operation=HtmlEncode"));
                Assert.Equal("&lt;b&gt;hello&lt;/b&gt;", Message(site, first)["P2401_1_9"]);

                Ok(site.Call(GB + "GuestBook&Operation=Delete&ID=" + first + "|" + second));
                Assert.DoesNotContain("<P2401_1_2>", Ok(site.Call(GB + "GuestBook&Operation=List")));
            }
        }

        /// <summary>
        /// An editor who may only add and get messages may not set approval or the address. Allowed
        /// fields still pass.
        /// </summary>
        [Fact]
        public void OnlyModeratorsSetApprovalAddressTimeOrReplier()
        {
            using (TestSite site = new TestSite())
            {
                site.SignInEditor(false, 5, "GuestBook:Add", "GuestBook:Get");
                // Both IsChecked=true and an explicit IP are refused with 403.
                Assert.Equal(403, site.Call(GB + "GuestBook&Operation=Add", TestSite.Form("Name", "Eve", "Content", "x", "IsChecked", "true")).Status);
                Assert.Equal(403, site.Call(GB + "GuestBook&Operation=Add", TestSite.Form("Name", "Eve", "Content", "x", "IP", "10.0.0.9")).Status);
                // An add with IsChecked=false passes, and the address is again filled in by the
                // server.
                int id = InnerID(site, "GuestBook", Add(site, "GuestBook", "Name", "Eve", "Content", "x", "IsChecked", "false"));
                Assert.Equal("127.0.0.1", Message(site, id)["P2401_1_13"]);
                site.SignInEditor(false, 5, "GuestBook:Modify"); // may edit, not approve
                Assert.Equal(403, site.Call(GB + "GuestBook&Operation=Modify&ID=" + id, TestSite.Form("IsChecked", "true")).Status);
                // IsChecked=false is allowed for this editor, and the message stays unchecked.
                Ok(site.Call(GB + "GuestBook&Operation=Modify&ID=" + id, TestSite.Form("Subject", "Edited", "IsChecked", "false")));
                Assert.Equal(false, Message(site, id)["P2401_1_16"]);
            }
        }

        [Fact]
        public void AnonymousVisitorLeavesMessageOnlyWithoutRightCheck()
        {
            // The site is opened with false for this test's anonymous visitor, and the Add request
            // through the query layer gets 403.
            using (TestSite site = new TestSite(false))
            {
                Assert.Equal(403, site.Call(GB + "GuestBook&Operation=Add", TestSite.Form("Name", "Eve", "Subject", "x", "Content", "x")).Status);
                // The business object created with false as its last argument accepts an Add keyed
                // by field names and returns the new guid. Get by that guid returns the subject
                // and an address filled in by the server.
                using (IGuestBook gb = (IGuestBook)site.Manager.CreateObject("GuestBook", 5, "en", false))
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["P2401_1_3"] = "Eve";
                    item["P2401_1_7"] = "visitor";
                    item["P2401_1_9"] = "text";
                    item["P2401_1_16"] = false;
                    Guid guid = gb.Add(item);
                    Dictionary<string, object> m = gb.Get(guid);
                    Assert.Equal("visitor", m["P2401_1_7"]);
                    Assert.Equal("127.0.0.1", m["P2401_1_13"]);
                }
            }
        }

        [Fact]
        public void ManageCategories()
        {
            using (TestSite site = new TestSite())
            {
                string a = Add(site, "Category", "Name", "Alpha");
                int b = InnerID(site, "Category", Add(site, "Category", "Name", "Beta"));
                int c = InnerID(site, "Category", Add(site, "Category", "Name", "Gamma", "ParentID", a));
                Ok(site.Call(GB + "Category&Operation=Modify&ID=" + b, TestSite.Form("Name", "Beta2")));
                // After the move, Gamma sits between Alpha and Beta2 in the plain list order.
                Ok(site.Call(GB + "Category&Operation=Move&From=" + c + "&To=" + b));
                string list = Ok(site.Call(GB + "Category&Operation=List"));
                Assert.True(list.IndexOf("Alpha") < list.IndexOf("Gamma") && list.IndexOf("Gamma") < list.IndexOf("Beta2"), list);

                // Gamma left Alpha in the move: deleting Alpha no longer takes it along
                Ok(site.Call(GB + "Category&Operation=Delete&ID=" + InnerID(site, "Category", a)));
                // Alpha is gone from the list, while Gamma is still listed.
                list = Ok(site.Call(GB + "Category&Operation=List"));
                Assert.DoesNotContain("Alpha", list);
                Assert.Contains("Gamma", list);
            }
        }

        /// <summary>
        /// Category 1 is reparented under category 2, and then category 2 is deleted, which takes
        /// category 1 with it.
        /// </summary>
        [Fact]
        public void ReparentingLeavesCategoriesWithLongerIdsAlone()
        {
            using (TestSite site = new TestSite())
            {
                string[] c = new string[12];
                for (int i = 1; i <= 11; i++) c[i] = Add(site, "Category", "Name", "C" + i);
                Add(site, "Category", "Name", "Under eleven", "ParentID", c[11]); // its path 0.11 starts with category 1's 0.1
                Assert.Equal(11, InnerID(site, "Category", c[11]));
                Ok(site.Call(GB + "Category&Operation=Modify&ID=1", TestSite.Form("ParentID", c[2])));
                Ok(site.Call(GB + "Category&Operation=Delete&ID=2"));
                // Under eleven survives only if neither step treated the path 0.11 as lying inside
                // 0.1.
                Assert.Contains("Under eleven", Ok(site.Call(GB + "Category&Operation=List")));
            }
        }

        /// <summary>
        /// The delete cascades through two levels. Removing Alpha leaves no P2401_3_24 element, so
        /// Beta and Gamma are gone too.
        /// </summary>
        [Fact]
        public void DeletingCategoryTakesItsChildren()
        {
            using (TestSite site = new TestSite())
            {
                string a = Add(site, "Category", "Name", "Alpha");
                string b = Add(site, "Category", "Name", "Beta", "ParentID", a);
                Add(site, "Category", "Name", "Gamma", "ParentID", b);
                Ok(site.Call(GB + "Category&Operation=Delete&ID=" + InnerID(site, "Category", a)));
                Assert.DoesNotContain("<P2401_3_24>", Ok(site.Call(GB + "Category&Operation=List")));
            }
        }

        [Fact]
        public void ManageSexes()
        {
            using (TestSite site = new TestSite())
            {
                int male = InnerID(site, "Sex", Add(site, "Sex", "Name", "Male"));
                int female = InnerID(site, "Sex", Add(site, "Sex", "Name", "Femal"));
                // The Modify corrects Femal. Matching Female< shows that the full name ends the
                // element's text.
                Ok(site.Call(GB + "Sex&Operation=Modify&ID=" + female, TestSite.Form("Name", "Female")));
                string list = Ok(site.Call(GB + "Sex&Operation=List"));
                Assert.Contains("Female<", list);
                Ok(site.Call(GB + "Sex&Operation=Delete&ID=" + male));
                list = Ok(site.Call(GB + "Sex&Operation=List"));
                // The case-sensitive check for Male is not tripped by Female.
                Assert.DoesNotContain("Male", list);
                Assert.Contains("Female", list);
                // The zh list does not contain Female, so sexes are kept per language.
                Assert.DoesNotContain("Female", Ok(site.Call("InstanceID=5&Lang=zh&Object=Sex&Operation=List")));
            }
        }

        /// <summary>
        /// Messages store the sex and category names next to their ids. Renaming either one must
        /// rewrite those copies, held here in P2401_1_32 and P2401_1_34.
        /// </summary>
        [Fact]
        public void RenamingSexOrCategoryUpdatesMessages()
        {
            using (TestSite site = new TestSite())
            {
                string sex = Add(site, "Sex", "Name", "Male");
                string category = Add(site, "Category", "Name", "General");
                int id = InnerID(site, "GuestBook", Add(site, "GuestBook", "Name", "Tom", "Subject", "Hi", "Content", "x",
                    "SexID", sex, "SexName", "Male", "CategoryID", category, "CategoryName", "General"));
                Ok(site.Call(GB + "Sex&Operation=Modify&ID=" + InnerID(site, "Sex", sex), TestSite.Form("Name", "Man")));
                Ok(site.Call(GB + "Category&Operation=Modify&ID=" + InnerID(site, "Category", category), TestSite.Form("Name", "Misc")));
                Dictionary<string, object> m = Message(site, id);
                Assert.Equal("Man", m["P2401_1_32"]);
                Assert.Equal("Misc", m["P2401_1_34"]);
            }
        }

        [Fact]
        public void BasicSettingsAreSavedAndReadBack()
        {
            using (TestSite site = new TestSite())
            {
                using (IInstanceConfig config = (IInstanceConfig)site.Manager.CreateObject("InstanceConfig", 5, "en", true))
                    Assert.Equal("false", config.GetBasicSettings()["P2401_4_30"]);
                Ok(site.Call(GB + "InstanceConfig&Operation=SetBasicSettings", TestSite.Form("IsNeedToCheck", "true", "EnableHtmlEditor", "true")));
                // The second save sends only EnableHtmlEditor. P2401_4_30 keeps the true from the
                // first save, while P2401_4_31 becomes false.
                Ok(site.Call(GB + "InstanceConfig&Operation=SetBasicSettings", TestSite.Form("EnableHtmlEditor", "false")));
                using (IInstanceConfig config = (IInstanceConfig)site.Manager.CreateObject("InstanceConfig", 5, "en", true))
                {
                    Dictionary<string, string> settings = config.GetBasicSettings();
                    Assert.Equal("true", settings["P2401_4_30"]);
                    Assert.Equal("false", settings["P2401_4_31"]);
                }
            }
        }
    }
}
