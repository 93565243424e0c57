/*
 * Exercises the member module of instance 8 through site.Call, plus a few direct calls on business
 * objects made by site.Manager.CreateObject. Registration and recovery calls need a check code
 * that CheckCode stores in the session of HttpContext.Current before the request. Recover stores
 * "c" but posts "C", and those calls still succeed. Errors come back as language keys such as
 * "lang_user_exist" in the body. Lists come back as text with one element per column, which Names
 * and the regular expressions read in order. Tests that build TestSite(false) start without a
 * sign-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using QuanoRen.MemberModule;
using QuanoRen.MemberModule.Member;
using Xunit;

namespace Backend.Tests
{
    public class MemberTests
    {
        private const string Q = "InstanceID=8&Lang=en&Object=";

        private static IMember Member(TestSite site)
        {
            // Creates the Member business object for instance 8 in English directly, without going
            // through a request.
            return (IMember)site.Manager.CreateObject("Member", 8, "en", true);
        }

        private static string AddMember(TestSite site, string name, params string[] more)
        {
            // The default form gives every member the question "pet?" with the answer "cat", which
            // RecoverPassword relies on; extra pairs are appended after it.
            List<string> form = new List<string> { "Name", name, "Password", "secret1", "Email", name + "@x.org", "PasswordQuestion", "pet?", "PasswordAnswer", "cat" };
            form.AddRange(more);
            Reply r = site.Call(Q + "Member&Operation=Add", TestSite.Form(form.ToArray()));
            return Text(r);
        }

        private static string Text(Reply r)
        {
            Assert.True(r.Status == 200, r.ToString());
            return r.Body;
        }

        private static Exception Error(Action a)
        {
            // Returns the thrown exception so the caller can assert its exact type.
            return Assert.ThrowsAny<Exception>(a);
        }

        [Fact]
        public void RegisterWithCheckCodeThenLogin()
        {
            using (TestSite site = new TestSite(false))
            {
                // Writes an instance.config under /data/0/ with one basic setting set to true
                // before any request is made.
                Directory.CreateDirectory(site.MapPath("/data/0/"));
                File.WriteAllText(site.MapPath("/data/0/") + "instance.config", "<configuration><BasicSettings><P2131_1_402>true</P2131_1_402></BasicSettings></configuration>");
                // This form posts "ABCD" against the stored "abcd" and also posts the role id
                // checked below.
                string[] bob = { "Name", "bob", "Password", "secret1", "Email", "bob@x.org", "PasswordQuestion", "", "PasswordAnswer", "", "CheckCode", "ABCD", "RoleID", "00000002-0000-0000-0000-000000000001" };
                CheckCode("abcd");
                // This attempt posts "zz", which differs from the stored code.
                Assert.Equal("lang_check_code_not_correct", site.Call(Q + "Member&Operation=Register", TestSite.Form("Name", "bob", "Password", "p", "Email", "bob@x.org", "CheckCode", "zz")).Body);
                // The code is stored again before the registration that should succeed.
                CheckCode("abcd");
                string id = Text(site.Call(Q + "Member&Operation=Register", TestSite.Form(bob)));
                Text(site.Call(Q + "Member&Operation=Login", TestSite.Form("Name", "bob", "Password", "secret1")));
                // Signing in with the registered password makes the new member the current user,
                // with the id Register returned.
                Assert.Equal(id, site.Manager.User["ID"]);
                // a registrant does not pick a role: the posted administrators' role is not stored
                Assert.NotEqual("00000002-0000-0000-0000-000000000001", site.Manager.User["RoleID"]);
                // A wrong password is answered with this key in the body.
                Assert.Equal("lang_member_cant_login", site.Call(Q + "Member&Operation=Login", TestSite.Form("Name", "bob", "Password", "wrong")).Body);
            }
        }

        // Mono's HttpSessionStateContainer has no indexer: the session is reached through the current context
        private static void CheckCode(string code)
        {
            // Passing null leaves no code in the session, which the server reports as an expired
            // check code.
            System.Web.HttpContext.Current.Session["CheckCode"] = code;
        }

        private static Reply Recover(TestSite site, string operation, params string[] form)
        {
            CheckCode("c");
            // The posted "C" differs in case from the stored "c", and the server accepts it.
            List<string> fields = new List<string>(form) { "CheckCode", "C" };
            return site.Call(Q + "Member&Operation=" + operation, TestSite.Form(fields.ToArray()));
        }

        [Fact]
        public void RecoverPassword()
        {
            using (TestSite site = new TestSite())
            {
                AddMember(site, "bob");
                // The mail content holds {#Password#}, which the sent mail replaces with the new
                // password, so the test can pull it back out.
                Text(site.Call(Q + "InstanceConfig&Operation=SetBasicSettings", TestSite.Form("FindPasswordMailSubject", "pw", "FindPasswordMailContent", "new={#Password#};")));
                // Signing out makes the recovery steps run as an anonymous caller.
                site.Manager.Logout();
                Assert.Equal("pet?", Text(Recover(site, "GetQuestion", "Name", "bob")));
                // A wrong answer still returns status 200, with an empty body in place of a
                // password.
                Assert.Equal("", Text(Recover(site, "AnswerQuestion", "Name", "bob", "PasswordAnswer", "dog")));
                // The right answer returns a new password, and signing in with it must succeed.
                string password = Text(Recover(site, "AnswerQuestion", "Name", "bob", "PasswordAnswer", "cat"));
                Text(site.Call(Q + "Member&Operation=Login", TestSite.Form("Name", "bob", "Password", password)));
                site.Manager.Logout();

                Text(Recover(site, "SendPasswordToMail", "Name", "bob"));
                // The mail is read from the first file found under /App_Data/mail.
                string mail = File.ReadAllText(Directory.GetFiles(site.MapPath("/App_Data/mail"))[0]);
                Assert.Contains("To: bob <bob@x.org>", mail);
                // The expression takes the word characters between "new=" and ";", which is the
                // substituted password; it must be eight characters long.
                string mailed = Regex.Match(mail, "new=(\\w+);").Groups[1].Value;
                Assert.Equal(8, mailed.Length);
                Text(site.Call(Q + "Member&Operation=Login", TestSite.Form("Name", "bob", "Password", mailed)));
                Assert.Equal("bob", site.Manager.User["Name"]);
            }
        }

        [Fact]
        public void RecoveryOfAnUnknownNameSaysTheUserDoesNotExist()
        {
            using (TestSite site = new TestSite(false))
            {
                Assert.Equal("lang_user_not_exist", Recover(site, "GetQuestion", "Name", "nobody").Body);
                Assert.Equal("lang_user_not_exist", Recover(site, "SendPasswordToMail", "Name", "nobody").Body);
                // With no stored code the same request fails as expired, even though "c" is
                // posted.
                CheckCode(null);
                Assert.Equal("lang_check_code_expired", site.Call(Q + "Member&Operation=GetQuestion", TestSite.Form("Name", "bob", "CheckCode", "c")).Body);
            }
        }

        [Fact]
        public void AnswerQuestionKeepsTheRightCheck()
        {
            using (TestSite site = new TestSite(false))
            using (IMember member = Member(site))
            {
                CheckCode("c");
                // Answering for an unknown name must not give an anonymous caller list rights on
                // this object, so List must then throw UnauthorizedAccessException.
                member.AnswerQuestion("nobody", "x", "c");
                Assert.IsType<UnauthorizedAccessException>(Error(() => member.List(-1, -1, null, null)));
            }
        }

        [Fact]
        public void AvailabilityChecks()
        {
            using (TestSite site = new TestSite())
            {
                AddMember(site, "bob", "Identity", "ID42", "PageID", "bobpage");
                // Each entry is "existing|unused". For "Name=bob|Name=ann" the operation is
                // "IsNameExist&", asked first with Name=bob and then with Name=ann.
                foreach (string check in new[] { "Name=bob|Name=ann", "Email=bob@x.org|Email=ann@x.org", "Identity=ID42|Identity=ID43", "PageID=bobpage|PageID=annpage" })
                {
                    string[] pair = check.Split('|');
                    string op = Q + "Member&Operation=Is" + pair[0].Split('=')[0] + "Exist&";
                    Assert.Equal("True", Text(site.Call(op + pair[0])));
                    Assert.Equal("False", Text(site.Call(op + pair[1])));
                }
            }
        }

        [Fact]
        public void AdministerMembers()
        {
            using (TestSite site = new TestSite())
            {
                string guid = AddMember(site, "bob");
                // Modify, Lock, Recycle and the rest take the inner id, while Get accepts both the
                // guid and the inner id.
                string id = Text(site.Call(Q + "Member&Operation=GetInnerIDFromGuid&ID=" + guid));
                Text(site.Call(Q + "Member&Operation=Modify&ID=" + id, TestSite.Form("RealName", "Bob Smith")));
                Text(site.Call(Q + "Member&Operation=Lock&ID=" + id));
                Text(site.Call(Q + "Member&Operation=Recycle&ID=" + id));
                string got = Text(site.Call(Q + "Member&Operation=Get&ID=" + guid));
                Assert.Contains("<P2086_1_18>Bob Smith</P2086_1_18>", got);
                // After Lock and Recycle both flag columns read True. After UnLock, Recover and
                // Check they read False, and the P2086_1_38 column reads True.
                Assert.Contains("<P2086_1_39>True</P2086_1_39>", got);
                Assert.Contains("<P2086_1_40>True</P2086_1_40>", got);
                Text(site.Call(Q + "Member&Operation=UnLock&ID=" + id));
                Text(site.Call(Q + "Member&Operation=Recover&ID=" + id));
                Text(site.Call(Q + "Member&Operation=Check&ID=" + id));
                got = Text(site.Call(Q + "Member&Operation=Get&ID=" + id));
                Assert.Contains("<P2086_1_38>True</P2086_1_38>", got);
                Assert.Contains("<P2086_1_39>False</P2086_1_39>", got);
                Assert.Contains("<P2086_1_40>False</P2086_1_40>", got);
                // The ID value is the inner id followed by "|"; after the delete the name bob is
                // free again.
                Text(site.Call(Q + "Member&Operation=Delete&ID=" + id + "|"));
                Assert.Contains("False", Text(site.Call(Q + "Member&Operation=IsNameExist&Name=bob")));
            }
        }

        [Fact]
        public void MemberNamesAndEmailsStayUniqueAndAnonymousMayNotAdd()
        {
            using (TestSite site = new TestSite())
            {
                AddMember(site, "bob");
                string ann = AddMember(site, "ann");
                Assert.Contains("lang_user_exist", site.Call(Q + "Member&Operation=Add", TestSite.Form("Name", "bob", "Password", "p", "Email", "new@x.org")).Body);
                Assert.Contains("lang_user_email_exist", site.Call(Q + "Member&Operation=Add", TestSite.Form("Name", "cid", "Password", "p", "Email", "bob@x.org")).Body);
                // A form without a Name is refused with its own key.
                Assert.Contains("lang_enter_user_name", site.Call(Q + "Member&Operation=Add", TestSite.Form("Password", "p", "Email", "cid@x.org")).Body);
                string id = Text(site.Call(Q + "Member&Operation=GetInnerIDFromGuid&ID=" + ann));
                // Renaming ann to an existing name is refused the same way as adding one.
                Assert.Contains("lang_user_exist", site.Call(Q + "Member&Operation=Modify&ID=" + id, TestSite.Form("Name", "bob")).Body);
                site.Manager.Logout();
                // Once signed out, Add answers with status 403 instead of an error key.
                Assert.Equal(403, site.Call(Q + "Member&Operation=Add", TestSite.Form("Name", "eve", "Password", "p", "Email", "eve@x.org")).Status);
            }
        }

        [Fact]
        public void MoneyAndPoints()
        {
            using (TestSite site = new TestSite())
            {
                Guid member = new Guid(AddMember(site, "bob"));
                // The balance sums the amounts: 10.5 + (-3) = 7.5. The empty Time field is
                // accepted.
                Text(site.Call(Q + "Member.Money&Operation=Add", TestSite.Form("MemberID", member.ToString(), "Title", "deposit", "Amount", "10.5", "Time", "")));
                Text(site.Call(Q + "Member.Money&Operation=Add", TestSite.Form("MemberID", member.ToString(), "Title", "order", "Amount", "-3")));
                Text(site.Call(Q + "Member.Point&Operation=Add", TestSite.Form("MemberID", member.ToString(), "Title", "bonus", "Amount", "5", "Time", "")));
                string list = Text(site.Call(Q + "Member.Money&Operation=List&Sort=P2086_9_82"));
                Assert.Contains("deposit", list);
                Assert.Contains("order", list);
                Assert.Contains("bonus", Text(site.Call(Q + "Member.Point&Operation=List")));
                using (IMoney money = (IMoney)site.Manager.CreateObject("Member.Money", 8, "en", true))
                    Assert.Equal(7.5m, money.GetBalance(member));
                using (IPoint point = (IPoint)site.Manager.CreateObject("Member.Point", 8, "en", true))
                    Assert.Equal(5m, point.GetBalance(member));
                // The first id in the list sorted by that column is the deposit's, as the balance
                // after deleting it shows: 7.5 - 10.5 = -3.
                string id = Regex.Match(list, "<P2086_9_82>(\\d+)</P2086_9_82>").Groups[1].Value;
                Text(site.Call(Q + "Member.Money&Operation=Delete&ID=" + id));
                using (IMoney money = (IMoney)site.Manager.CreateObject("Member.Money", 8, "en", true))
                    Assert.Equal(-3m, money.GetBalance(member));
            }
        }

        [Theory]
        [InlineData("Region", "P2086_3_44", "P2086_3_46")]
        [InlineData("Industry", "P2086_4_51", "P2086_4_53")]
        public void RegionsAndIndustries(string obj, string idColumn, string nameColumn)
        {
            using (TestSite site = new TestSite())
            {
                foreach (string name in new[] { "A", "B", "C" })
                    Text(site.Call(Q + obj + "&Operation=Add", TestSite.Form("Name", name)));
                string list = Text(site.Call(Q + obj + "&Operation=List"));
                // Ids are read in list order, so a, b and c belong to A, B and C as added.
                MatchCollection ids = Regex.Matches(list, "<" + idColumn + ">(\\d+)<");
                string a = ids[0].Groups[1].Value, b = ids[1].Groups[1].Value, c = ids[2].Groups[1].Value;
                Text(site.Call(Q + obj + "&Operation=Modify&ID=" + b, TestSite.Form("Name", "B2")));
                // Move puts C in A's place; once A is deleted, the list reads C and then the
                // renamed B2.
                Text(site.Call(Q + obj + "&Operation=Move&From=" + c + "&To=" + a));
                Text(site.Call(Q + obj + "&Operation=Delete&ID=" + a));
                list = Text(site.Call(Q + obj + "&Operation=List"));
                Assert.Equal("C,B2", string.Join(",", Names(list, nameColumn)));
            }
        }

        [Theory]
        [InlineData("Region", "P2086_3_46")]
        [InlineData("Industry", "P2086_4_53")]
        public void ReparentingLeavesTheSubtreeOfASiblingWhoseIdStartsTheSame(string obj, string nameColumn)
        {
            using (TestSite site = new TestSite())
            {
                // ids 1 to 10, then K (id 11) under 10; 1 moves under 2, and deleting 2 deletes 1 but not K
                List<string> guids = new List<string>();
                for (int i = 1; i <= 10; i++) guids.Add(Text(site.Call(Q + obj + "&Operation=Add", TestSite.Form("Name", "N" + i))));
                Text(site.Call(Q + obj + "&Operation=Add", TestSite.Form("Name", "K", "ParentID", guids[9])));
                // Only ParentID is posted, so row 1, named N1, moves under N2, which is given by
                // its guid.
                Text(site.Call(Q + obj + "&Operation=Modify&ID=1", TestSite.Form("ParentID", guids[1])));
                Text(site.Call(Q + obj + "&Operation=Delete&ID=2"));
                List<string> names = Names(Text(site.Call(Q + obj + "&Operation=List")), nameColumn);
                Assert.Contains("K", names);
                // K stays under N10, while N1 goes with its new parent N2.
                Assert.DoesNotContain("N1", names);
            }
        }

        [Fact]
        public void Sexes()
        {
            using (TestSite site = new TestSite())
            {
                Text(site.Call(Q + "Sex&Operation=Add", TestSite.Form("Name", "female")));
                Text(site.Call(Q + "Sex&Operation=Add", TestSite.Form("Name", "male")));
                // Sorted by the id column, the first id is female's and the second is male's; male
                // is renamed to man and female is deleted.
                string list = Text(site.Call(Q + "Sex&Operation=List&Sort=P2086_6_62"));
                MatchCollection ids = Regex.Matches(list, "<P2086_6_62>(\\d+)<");
                Text(site.Call(Q + "Sex&Operation=Modify&ID=" + ids[1].Groups[1].Value, TestSite.Form("Name", "man")));
                Text(site.Call(Q + "Sex&Operation=Delete&ID=" + ids[0].Groups[1].Value));
                Assert.Equal("man", string.Join(",", Names(Text(site.Call(Q + "Sex&Operation=List")), "P2086_6_63")));
            }
        }

        [Fact]
        public void BasicSettings()
        {
            using (TestSite site = new TestSite())
            {
                Text(site.Call(Q + "InstanceConfig&Operation=SetBasicSettings", TestSite.Form("RegisterAgreement", "be nice", "TaxRate", "5")));
                using (IInstanceConfig config = (IInstanceConfig)site.Manager.CreateObject("InstanceConfig", 8, "en", true))
                {
                    Dictionary<string, string> settings = config.GetBasicSettings();
                    // Settings come back keyed by column names rather than by the posted field
                    // names.
                    Assert.Equal("be nice", settings["P2086_8_9"]);
                    Assert.Equal("5", settings["P2086_8_203"]);
                    // A setting that was never posted reads as the text "false".
                    Assert.Equal("false", settings["P2086_8_5"]);
                }
            }
        }

        private static List<string> Names(string xml, string column)
        {
            List<string> names = new List<string>();
            // Captures the text after each opening tag up to the next "<", in document order; an
            // empty element yields an empty string.
            foreach (Match m in Regex.Matches(xml, "<" + column + ">([^<]*)<")) names.Add(m.Groups[1].Value);
            return names;
        }
    }
}
