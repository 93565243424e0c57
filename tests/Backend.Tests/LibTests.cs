/*
 * Renders the Lib's admin and member page base classes inside a hand-built HttpContext and checks
 * their text against sample rows that a SQL script loads. Site creates a TestSite and then runs
 * that script. Get builds a request that carries the site's session and an optional language
 * cookie, and sets it as HttpContext.Current. It then runs a page and returns either the redirect
 * target or the flushed output. The nested page classes write a compact text form: the content
 * language, then the objects with their operations. That lets each test compare one string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using Mono.Data.Sqlite;
using QuanoRen;
using QuanoRen.SystemModule.Module;
using Xunit;

namespace Backend.Tests
{
    public class LibTests
    {
        /// <summary>
        /// These role and instance ids are passed as the RoleID and InstanceID query values in the
        /// privilege tests.
        /// </summary>
        private const string Editors = "00000002-0000-0000-0000-000000000002";
        private const string AdInstance = "00000003-0000-0000-0000-000000000001";

        // the Lib's pages as the site's templates derive them (stubs/site/privilege.aspx, member.aspx, language.ascx)
        private class PrivilegePage : QuanoRen.Lib.SystemModule.Privilege.List
        {
            public PrivilegePage() : base("SystemModule/Privilege/List") { }

            protected override void OnInit(EventArgs e)
            {
                base.OnInit(e);
                // The control is added after base.OnInit, so RenderChildren writes the content
                // language before the object list. That gives the leading "English|" or "Chinese|"
                // the tests assert.
                Controls.Add(new LanguageControl());
            }

            /// <summary>The content language, then each object's full name with its operations: the privilege id's end, or "-".</summary>
            protected override void Render(HtmlTextWriter writer)
            {
                RenderChildren(writer);
                foreach (DataRow item in ObjectTable.Rows)
                {
                    writer.Write("|" + item["FullName"]);
                    // A new operation object is made and disposed for each object row, created for
                    // the page's instance and content language.
                    using (IOperation operation = (IOperation)Manager.CreateObject("Module.Operation", InstanceID, ContentLang, false))
                    {
                        // The filter keeps only operation rows whose key column equals this object
                        // row's id value, so each line lists that object's own operations.
                        // Substring(33) keeps the last three characters of a 36-character GUID
                        // string.
                        foreach (DataRow row in operation.List(-1, -1, new Dictionary<string, object> { { "P2131_8_97", item["P2131_6_102"] } }, null).Rows)
                            writer.Write(" " + row["P2131_8_96"] + "=" + (HasPrivilege(row) ? GetPrivilegeID(row).Substring(33) : "-"));
                    }
                }
            }
        }

        private class LanguageControl : QuanoRen.Lib.AdminUserControlBase
        {
            public LanguageControl() : base("SystemModule/Language") { }

            /// <summary>
            /// Writing CurrentLanguage here is what puts the language name at the start of every
            /// rendered body.
            /// </summary>
            protected override void Render(HtmlTextWriter writer) { writer.Write(CurrentLanguage); }
        }

        private class MemberPage : QuanoRen.Lib.MemberPageBase
        {
            public MemberPage() : base("MemberModule/Home") { }

            /// <summary>
            /// Writes the signed-in user's name, so a test can tell whose session the page served.
            /// </summary>
            protected override void Render(HtmlTextWriter writer) { writer.Write("member " + Manager.User["Name"]); }
        }

        /// <summary>A fresh site with the Lib's sample rows (stubs/site/App_Data/schema/001_lib_sample.sql).</summary>
        private static TestSite Site(bool signIn = true)
        {
            TestSite site = new TestSite(signIn);
            using (SqliteConnection connection = Database.Open())
            using (SqliteCommand command = connection.CreateCommand())
            {
                // The whole script is sent as a single command text, run once on a new connection
                // after the TestSite has been created.
                command.CommandText = File.ReadAllText(Path.Combine(TestSite.RepoRoot, "stubs", "site", "App_Data", "schema", "001_lib_sample.sql"));
                command.ExecuteNonQuery();
            }
            return site;
        }

        /// <summary>GET the page with the query (and the language cookie): the redirect's target, else the page's output.</summary>
        private static Reply Get(TestSite site, System.Web.UI.Page page, string query, string cookie = null)
        {
            FakeRequest request = new FakeRequest(query, null, null);
            HttpContext context = new HttpContext(request);
            // The site's own session is attached, so a Login made through site.Manager between
            // calls is seen by the next page.
            SessionStateUtility.AddHttpSessionStateToContext(context, site.Session);
            // In the language test, a Lang query value outweighs this cookie.
            if (cookie != null) context.Request.Cookies.Add(new HttpCookie("DefaultContentLanguage", cookie));
            HttpContext previous = HttpContext.Current;
            // Current is swapped so that code reading HttpContext.Current sees this request. The
            // finally block puts the previous context back even when the page throws.
            HttpContext.Current = context;
            try
            {
                // An HttpException counts as the end of a redirect only when a redirect location
                // was set; any other one propagates and fails the test.
                try { page.ProcessRequest(context); }
                catch (HttpException) { if (context.Response.RedirectLocation == null) throw; }
                // For a redirect the target becomes the Body, which is why the sign-in checks
                // compare Body with "/login.aspx".
                if (context.Response.RedirectLocation != null) return new Reply(context.Response.StatusCode, context.Response.RedirectLocation);
                // Flushing pushes the buffered page output into the request before its Output is
                // read.
                context.Response.Flush();
                return new Reply(context.Response.StatusCode, request.Output);
            }
            finally
            {
                HttpContext.Current = previous;
            }
        }

        [Fact]
        public void PrivilegeListForAdminAndOtherRole()
        {
            using (TestSite site = Site())
            {
                // For this role each operation shows its privilege id's ending, or "-" where the
                // role lacks it, as for Add here.
                Assert.Equal("English|Module|Module.Object List=001|Privilege List=002 Add=-",
                    Get(site, new PrivilegePage(), "RoleID=00000002-0000-0000-0000-000000000001").Body);
                // In AdInstance the Editors role sees that instance's objects, with list
                // privileges but no Add.
                Assert.Equal("English|Ad List=011 Add=-|Type|Type.Resource List=012",
                    Get(site, new PrivilegePage(), "RoleID=" + Editors + "&InstanceID=" + AdInstance).Body);
                // CurrentLang picks the privilege rows of another language only
                Assert.Equal("English|Ad List=- Add=013|Type|Type.Resource List=-",
                    Get(site, new PrivilegePage(), "RoleID=" + Editors + "&InstanceID=" + AdInstance + "&CurrentLang=zh").Body);
            }
        }

        [Fact]
        public void AdminPageSendsAnonymousAndOtherNamespacesToLogin()
        {
            using (TestSite site = Site(false))
            {
                Assert.Equal("/login.aspx", Get(site, new PrivilegePage(), "").Body);
                // A user signed in under another namespace is still sent to the login page by the
                // admin page.
                site.Manager.Login(new Dictionary<string, string> { { "ID", Guid.NewGuid().ToString() }, { "Name", "bob" }, { "Namespace", "QuanoRen.MemberModule" } }, 0);
                Assert.Equal("/login.aspx", Get(site, new PrivilegePage(), "").Body);
            }
            using (TestSite site = Site())
            {
                Reply r = Get(site, new PrivilegePage(), "");
                Assert.Equal(200, r.Status);
                // A signed-in user without a RoleID query gets the page, with every operation
                // shown as "-".
                Assert.Equal("English|Module|Module.Object List=-|Privilege List=- Add=-", r.Body);
            }
        }

        [Fact]
        public void MemberPageServesAnySignedInUser()
        {
            using (TestSite site = Site(false))
            {
                Assert.Equal("/login.aspx", Get(site, new MemberPage(), "").Body);
                site.Manager.Login(new Dictionary<string, string> { { "ID", Guid.NewGuid().ToString() }, { "Name", "bob" }, { "Namespace", "QuanoRen.MemberModule" } }, 0);
                // The member page accepts the same user the admin page refused.
                Assert.Equal("member bob", Get(site, new MemberPage(), "").Body);
            }
            using (TestSite site = Site())
            {
                Assert.Equal("member admin", Get(site, new MemberPage(), "").Body);
            }
        }

        [Fact]
        public void ContentLanguageFromQueryThenCookieThenChannel()
        {
            using (TestSite site = Site())
            {
                // The Lang query value wins over the cookie, the cookie is used when the query has
                // none, and with neither the page shows English.
                Assert.StartsWith("Chinese|", Get(site, new PrivilegePage(), "Lang=zh", "en").Body);
                Assert.StartsWith("Chinese|", Get(site, new PrivilegePage(), "", "zh").Body);
                Assert.StartsWith("English|", Get(site, new PrivilegePage(), "").Body);
                // the name is given in the page's language
                Assert.StartsWith("中文|", Get(site, new PrivilegePage(), "Lang=zh&PageLang=zh").Body);
            }
        }
    }
}
