/*
 * Drives the hosting module of instance 6 through the request handler and checks the XML-like list
 * output with regular expressions. Each test opens its own TestSite and adds rows through Ok. Id
 * turns a returned guid into the inner id that later Modify, Move and Delete calls take. Tests
 * that need a host server call StartServer. It starts a HostServer on a free loopback port and
 * keeps the new server row's guid in _serverID, and the HostServer records sites, pools, settings
 * and calls so tests can read what the module sent. Member and Balance skip the handler and use
 * the Member.Money object of instance 8 directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using QuanoRen.HostServer;
using QuanoRen.MemberModule.Member;
using Xunit;

namespace Backend.Tests
{
    public class HostTests
    {
        /// <summary>
        /// Every query is appended to this prefix, so all handler calls in a test reach the same
        /// instance and language.
        /// </summary>
        private const string Host = "InstanceID=6&Lang=en&Object=";
        /// <summary>
        /// Passed as UnitID to every product and detail, so they all share one unit.
        /// </summary>
        private const string Month = "59A2E817-95D2-499C-A149-49F91376BD21";

        /// <summary>
        /// Sends a null form when no pairs are given. Any status other than 200 fails the test with
        /// the query and reply text, and the body is returned so Add calls can hand back the new
        /// row's guid.
        /// </summary>
        private static string Ok(TestSite site, string query, params string[] form)
        {
            Reply r = site.Call(Host + query, form.Length == 0 ? null : TestSite.Form(form));
            Assert.True(r.Status == 200, query + ": " + r);
            return r.Body;
        }

        /// <summary>
        /// Lists the object filtered by the escaped condition. The alternation allows one field
        /// code per object this file looks up, and the captured number is what callers pass as ID.
        /// Only the first match is used, so the condition must select a single row.
        /// </summary>
        private static int Id(TestSite site, string obj, string condition)
        {
            Match m = Regex.Match(Ok(site, obj + "&Operation=List&Condition=" + Uri.EscapeDataString(condition)),
                @"<P1900_\d+_(?:33|47|73|78|82|97|142|164|189|231|239|249|254|271|283|297|311|325)>(\d+)<");
            Assert.True(m.Success, obj + " " + condition);
            return int.Parse(m.Groups[1].Value);
        }

        /// <summary>
        /// The reply body is a virtual path, and the test passes only if MapPath resolves it to a
        /// file that exists.
        /// </summary>
        private static void Upload(TestSite site, string query, byte[] content)
        {
            // The name is picked by length: content over 10 bytes goes up as f.png (every Png
            // result), and the 4-byte Zip goes up as f.zip.
            Reply r = site.Upload(Host + query, "File", content.Length > 10 ? "f.png" : "f.zip", content);
            Assert.True(r.Status == 200 && File.Exists(site.MapPath(r.Body)), query + ": " + r);
        }

        /// <summary>
        /// Encodes a blank 200x150 bitmap as PNG in memory; the result is far over the 10-byte
        /// threshold in Upload.
        /// </summary>
        private static byte[] Png()
        {
            using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(200, 150))
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Four bytes, under the 10-byte threshold in Upload, so it is always sent as f.zip.
        /// </summary>
        private static readonly byte[] Zip = { 80, 75, 5, 6 };

        // a hosting-server stand-in on a free port, the module's host-server port set to it, a server row at 127.0.0.1
        private string _serverID;

        /// <summary>
        /// Has to run inside a test's TestSite and before any call that reaches hosts, pools or the
        /// SetBasicSettings fan-out. It sets _serverID, which DetailServices and Infrastructure
        /// read later.
        /// </summary>
        private HostServer StartServer(TestSite site)
        {
            // Port 0 lets the OS assign a free loopback port. The listener is stopped once the
            // port is read, so HostServer.Start can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HostServer server = HostServer.Start(port, null);
            Ok(site, "InstanceConfig&Operation=SetHostServerSettings", "Port", port.ToString());
            // Only this row allows hosts. SellHosting expects a host binding of the form
            // H(1000000+id).example.org:80 from this domain with HostPortBase 0; for detail id 5
            // that is H1000005.example.org:80.
            _serverID = Ok(site, "Server&Operation=Add", "Name", "web1", "IP", "127.0.0.1", "AllowCreateHost", "true", "MaxHostCount", "10",
                "HostDefaultDomain", "*.example.org", "HostPortBase", "0");
            return server;
        }

        /// <summary>
        /// The number is always "P-" plus the name, which is the ProductNumber AddDetail sends. The
        /// trial fields (CanTry, 7 days) are what the Try operation in DetailServices acts on.
        /// </summary>
        private static string AddProduct(TestSite site, string name, string kind)
        {
            return Ok(site, "Product&Operation=Add", "Number", "P-" + name, "Name", name, "Kind", kind, "Price", "10", "UnitID", Month,
                "SpaceSize", "100", "MaxConnections", "50", "MaxBandwidth", "1024", "Script", "|asp|", "CanTry", "true", "TrialDay", "7");
        }

        /// <summary>
        /// Adds a new product for each call, named after kind, then adds a detail at price 10 on
        /// the order's guid. The detail's guid is turned into its inner id through the field-188
        /// condition.
        /// </summary>
        private static int AddDetail(TestSite site, string order, string kind, string amount)
        {
            string guid = Ok(site, "Order.Detail&Operation=Add", "OrderID", order, "ProductID", AddProduct(site, kind, kind), "ProductNumber", "P-" + kind,
                "Name", kind, "Kind", kind, "Amount", amount, "UnitID", Month, "Price", "10", "Sum", "10", "LogEnabled", "true");
            return Id(site, "Order.Detail", "P1900_10_188=" + guid);
        }

        private static Guid Member(TestSite site, decimal deposit)
        {
            Guid member = Guid.NewGuid();
            // Credits the deposit as a money row keyed by a fresh guid, so each call starts a
            // member whose balance equals the deposit.
            using (IMoney money = (IMoney)site.Manager.CreateObject("Member.Money", 8, "en", false))
                money.Add(new Dictionary<string, object> { { "P2086_9_83", member }, { "P2086_9_84", "deposit" }, { "P2086_9_85", deposit } });
            return member;
        }

        /// <summary>
        /// Reads the balance through the same money object, so tests can check charges and refunds
        /// made by order operations.
        /// </summary>
        private static decimal Balance(TestSite site, Guid member)
        {
            using (IMoney money = (IMoney)site.Manager.CreateObject("Member.Money", 8, "en", false))
                return money.GetBalance(member);
        }

        [Fact]
        public void Catalogue()
        {
            using (TestSite site = new TestSite())
            {
                string parent = Ok(site, "ProductCategory&Operation=Add", "Name", "Hosting", "Kind", "Host");
                string child = Ok(site, "ProductCategory&Operation=Add", "ParentID", parent, "Name", "Linux", "Kind", "Host");
                // Both categories are looked up by their guid field, because Modify and Move take
                // inner ids.
                int parentID = Id(site, "ProductCategory", "P1900_5_81=" + parent), childID = Id(site, "ProductCategory", "P1900_5_81=" + child);
                Ok(site, "ProductCategory&Operation=Modify&ID=" + childID, "Name", "Windows");
                // Places the child category under the parent by inner id.
                Ok(site, "ProductCategory&Operation=Move&From=" + childID + "&To=" + parentID);
                Upload(site, "ProductCategory&Operation=UploadPicture&ID=" + childID, Png());

                string product = AddProduct(site, "basic", "Host"), other = AddProduct(site, "mail", "Host");
                int id = Id(site, "Product", "P1900_8_96=" + product), otherID = Id(site, "Product", "P1900_8_96=" + other);
                Ok(site, "Product&Operation=Modify&ID=" + id, "Name", "basic plan", "CategoryID", child, "CategoryInnerID", childID.ToString());
                // pair, flag, id's recommend and hold weights, move: set on both, the other moved before id (weight 1 to 2), cleared on the other; the flag lists id alone
                foreach (string op in new[] { "Recycle Recover 135 0 0", "Check UnCheck 132 0 0", "Recommend UnRecommend 122 2 0 MoveRecommend", "Hold UnHold 123 2 2 MoveHold" })
                {
                    // Fields of each entry: on-operation, off-operation, flag field, the two
                    // expected weights, and an optional move operation. Traced for Recommend: both
                    // rows are recommended, other is moved before id, and other is unrecommended.
                    // The list for P1900_8_122=true then yields id, 2 and 0.
                    string[] p = op.Split(' ');
                    // "|" joins two inner ids, so one call flags both products.
                    Ok(site, "Product&Operation=" + p[0] + "&ID=" + id + "|" + otherID);
                    if (p.Length > 5) Ok(site, "Product&Operation=" + p[5] + "&From=" + otherID + "&To=" + id);
                    Ok(site, "Product&Operation=" + p[1] + "&ID=" + otherID);
                    // Collects the values of fields 97, 117 and 118 in the order they appear and
                    // joins them. The expected string has id first, so the flag list must hold
                    // that one product only.
                    Assert.Equal(id + " " + p[3] + " " + p[4], string.Join(" ", Regex.Matches(Ok(site, "Product&Operation=List&Condition=P1900_8_" + p[2] + "%3Dtrue"),
                        @"<P1900_8_(?:97|117|118)>(\d+)<").Cast<Match>().Select(m => m.Groups[1].Value)));
                }
                // A new product's counter reads 0, so one increment returns "1".
                Ok(site, "Product&Operation=IncrementHitCount&ID=" + id);
                Assert.Equal("1", Ok(site, "Product&Operation=GetHitCount&ID=" + id));
                // Replaces "plan" with "package" inside the Name of products, turning "basic plan"
                // into "basic package".
                Ok(site, "Product&Operation=Replace", "Property", "Name", "From", "plan", "To", "package");
                Assert.Contains("basic package", Ok(site, "Product&Operation=List&Condition=" + Uri.EscapeDataString("P1900_8_100=" + child)));
                foreach (string op in "Picture Thumbnail WebSite".Split(' '))
                    Upload(site, "Product&Operation=Upload" + op + "&ID=" + id, op == "WebSite" ? Zip : Png());
                Ok(site, "Product&Operation=CreateAllThumbnail");

                // The first binding's amount goes from 1 to 2. The reversed Set adds a row with
                // amount 3, and the first row is then deleted, so exactly one field-145 value of 3
                // remains.
                string binding = Ok(site, "Product.Binding&Operation=Add", "ProductID", product, "BindingID", other, "Amount", "1", "IsPresent", "false");
                int bindingID = Id(site, "Product.Binding", "P1900_7_141=" + binding);
                Ok(site, "Product.Binding&Operation=Modify&ID=" + bindingID, "Amount", "2");
                Ok(site, "Product.Binding&Operation=Set", "ProductID", other, "BindingID", product, "Amount", "3");
                Ok(site, "Product.Binding&Operation=Delete&ID=" + bindingID);
                Assert.Single(Regex.Matches(Ok(site, "Product.Binding&Operation=List"), "<P1900_7_145>3<"));
                Ok(site, "Product&Operation=Delete&ID=" + id);
                Ok(site, "ProductCategory&Operation=Delete&ID=" + childID);
                // "Windows" in the category list is swapped for "basic", so this one check fails
                // if either the deleted product or the deleted child category is still listed.
                Assert.DoesNotContain("basic", Ok(site, "Product&Operation=List") + Ok(site, "ProductCategory&Operation=List").Replace("Windows", "basic"));
                // Unit rows use the same add, look up by guid, modify cycle, with field 77 as the
                // guid condition.
                string unit = Ok(site, "Unit&Operation=Add", "Name", "year");
                Ok(site, "Unit&Operation=Modify&ID=" + Id(site, "Unit", "P1900_6_77=" + unit), "Name", "annum");
                Assert.Contains("annum", Ok(site, "Unit&Operation=List"));
            }
        }

        /// <summary>
        /// After its product is deleted, the binding that product owns leaves no field-142 tag in
        /// the list. The record count then counts only categories whose flag field 94 is true.
        /// </summary>
        [Fact]
        public void DeletingProductDropsItsOwnBindingsAndCategoriesCountByFlag()
        {
            using (TestSite site = new TestSite())
            {
                string product = AddProduct(site, "basic", "Host"), other = AddProduct(site, "mail", "Host");
                Ok(site, "Product.Binding&Operation=Set", "ProductID", product, "BindingID", other, "Amount", "1");
                Ok(site, "Product&Operation=Delete&ID=" + Id(site, "Product", "P1900_8_96=" + product));
                Assert.DoesNotContain("<P1900_7_142>", Ok(site, "Product.Binding&Operation=List"));

                Ok(site, "ProductCategory&Operation=Add", "Name", "Hosting", "IsRecommended", "true");
                Ok(site, "ProductCategory&Operation=Add", "Name", "Mail", "IsRecommended", "false");
                // This goes through the business object instead of the handler, because
                // GetRecordCount takes a raw condition.
                using (QuanoRen.HostModule.Bll.ProductCategory category = (QuanoRen.HostModule.Bll.ProductCategory)site.Manager.CreateObject("ProductCategory", 6, "en", true))
                    Assert.Equal(1, category.GetRecordCount("P1900_5_94=true"));
            }
        }

        /// <summary>
        /// CMS and Data go through the same cycle: add, look up, modify, upload a zip, delete. Only
        /// the guid field used in the lookup condition differs.
        /// </summary>
        [Fact]
        public void Packages()
        {
            using (TestSite site = new TestSite())
            {
                foreach (string obj in new[] { "CMS", "Data" })
                {
                    string guid = Ok(site, obj + "&Operation=Add", "Number", obj + "1", "Name", "Portal", "Version", "2.0", "Description", "d", "CMSVersion", "2.0");
                    int id = Id(site, obj, (obj == "CMS" ? "P1900_12_230=" : "P1900_13_238=") + guid);
                    Ok(site, obj + "&Operation=Modify&ID=" + id, "Name", "Portal X");
                    Assert.Contains("Portal X", Ok(site, obj + "&Operation=List"));
                    Upload(site, obj + "&Operation=Upload&ID=" + id, Zip);
                    Ok(site, obj + "&Operation=Delete&ID=" + id);
                    Assert.DoesNotContain("Portal", Ok(site, obj + "&Operation=List"));
                }
            }
        }

        /// <summary>
        /// Discount and Percentage both keep one row per role. The checks depend on the order Set,
        /// Set, Add, Modify, Set, Delete.
        /// </summary>
        [Fact]
        public void Pricing()
        {
            using (TestSite site = new TestSite())
            {
                foreach (string obj in new[] { "Discount", "Percentage" })
                {
                    Ok(site, obj + "&Operation=Set", "RoleInnerID", "2", "Amount", "90");
                    Ok(site, obj + "&Operation=Set", "RoleInnerID", "2", "Amount", "80");
                    // The second Set for role 2 overwrites the first, so amount 80 appears exactly
                    // once.
                    Assert.Single(Regex.Matches(Ok(site, obj + "&Operation=List"), "<P1900_\\d+_(75|251)>80<"));
                    Ok(site, obj + "&Operation=Add", "RoleInnerID", "3", "Amount", "70");
                    int id = Id(site, obj, obj == "Discount" ? "P1900_4_74=3" : "P1900_14_250=3");
                    Ok(site, obj + "&Operation=Modify&ID=" + id, "Amount", "60");
                    // Setting role 2 to 100 for Discount or 0 for Percentage leaves no role-2 row:
                    // once role 3 is deleted, the list has no P1900_ tag at all.
                    Ok(site, obj + "&Operation=Set", "RoleInnerID", "2", "Amount", obj == "Discount" ? "100" : "0");
                    Ok(site, obj + "&Operation=Delete&ID=" + id);
                    Assert.DoesNotContain("<P1900_", Ok(site, obj + "&Operation=List"));
                }
                // After logout, Add is refused with 403 instead of 200, so Ok is bypassed and the
                // raw status is checked.
                site.Manager.Logout();
                foreach (string obj in new[] { "Discount", "Percentage" })
                    Assert.Equal(403, site.Call(Host + obj + "&Operation=Add", TestSite.Form("RoleInnerID", "3", "Amount", "70")).Status);
            }
        }

        /// <summary>
        /// Follows one hosting sale from payment through delivery, change, return, refund and
        /// deletion. After each step it checks the member balance, the order counts, and the site
        /// the module pushed to HostServer.
        /// </summary>
        [Fact]
        public void SellHosting()
        {
            using (TestSite site = new TestSite())
            using (HostServer server = StartServer(site))
            {
                Guid member = Member(site, 100m);
                // The detail is 3 units at price 10, which gives the order sum of 30.
                string order = Ok(site, "Order&Operation=Add", "Number", "", "Member", "bob", "MemberID", member.ToString(), "Price", "30", "Sum", "30");
                int orderID = Id(site, "Order", "P1900_9_163=" + order);
                int id = AddDetail(site, order, "Host", "3");
                string key = id.ToString();

                // Paying 30 from the deposit of 100 leaves 70.
                Ok(site, "Order&Operation=Pay&ID=" + orderID, "Amount", "30", "PaymentNumber", "PAY1");
                Assert.Equal(70m, Balance(site, member));
                Assert.Contains("<P1900_9_176>3</P1900_9_176>", Ok(site, "Order&Operation=List"));

                // Delivery creates a site on HostServer keyed by the detail's inner id. The server
                // row's field 45 moves to 1 and the order's field 177 to 3.
                Ok(site, "Order.Detail&Operation=Deliver&ID=" + id, "Amount", "3", "Time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                Assert.Equal("Started H" + (1000000 + id) + ".example.org:80", server.Sites[key]["State"] + " " + server.Sites[key]["P1900_10_213"]);
                Assert.Contains("<P1900_2_45>1</P1900_2_45>", Ok(site, "Server&Operation=List"));
                Assert.Contains("<P1900_9_177>3</P1900_9_177>", Ok(site, "Order&Operation=List"));

                // Changing MaxConnections on the detail pushes the new value to the existing site.
                Ok(site, "Order.Detail&Operation=Modify&ID=" + id, "MaxConnections", "80");
                Assert.Equal("80", server.Sites[key]["P1900_10_215"]);
                // Returning all 3 units stops the site but leaves it on the server.
                Ok(site, "Order.Detail&Operation=Return&ID=" + id, "Amount", "3");
                Assert.Equal("Stopped", server.Sites[key]["State"]);

                // Refunding 30 brings the balance back to 100. Confirm, Archive and Cancel follow
                // in this order, after which the detail's field 224 is true.
                Ok(site, "Order&Operation=Refund&ID=" + orderID, "Amount", "30", "RefundNumber", "R1");
                Assert.Equal(100m, Balance(site, member));
                foreach (string op in new[] { "Confirm", "Archive", "Cancel" }) Ok(site, "Order&Operation=" + op + "&ID=" + orderID);
                Assert.Contains("<p1900_10_224>true<", Ok(site, "Order.Detail&Operation=List").ToLowerInvariant());

                // Deleting the detail removes the site from HostServer and sets the server's field
                // 45 back to 0.
                Ok(site, "Order.Detail&Operation=Delete&ID=" + id);
                Assert.False(server.Sites.ContainsKey(key));
                Assert.Contains("<P1900_2_45>0</P1900_2_45>", Ok(site, "Server&Operation=List"));
                Ok(site, "Order&Operation=Delete&ID=" + orderID);
                Assert.DoesNotContain("<P1900_9_164>", Ok(site, "Order&Operation=List"));
            }
        }

        /// <summary>
        /// Uses one order with a 50 deposit for a trial host and a web-site item. The site item
        /// depends on the host detail's id.
        /// </summary>
        [Fact]
        public void DetailServices()
        {
            using (TestSite site = new TestSite())
            using (HostServer server = StartServer(site))
            {
                Guid member = Member(site, 50m);
                string order = Ok(site, "Order&Operation=Add", "Member", "bob", "MemberID", member.ToString(), "Sum", "20");
                int host = AddDetail(site, order, "Host", "1");
                // a host put on web1 goes into web1's pool, not into a pool of another server (one that takes no hosts)
                Ok(site, "AppPool&Operation=Add", "ServerID", Ok(site, "Server&Operation=Add", "Name", "web2", "IP", "127.0.0.1"), "Name", "pool2", "MaxHostCount", "5");
                Ok(site, "AppPool&Operation=Add", "ServerID", _serverID, "Name", "pool1", "MaxHostCount", "5");
                // Try places the host on web1 and sends an Add with pool1, the pool on web1, even
                // though pool2 was added first.
                Ok(site, "Order.Detail&Operation=Try&ID=" + host);
                Assert.Equal("Add", server.Sites[host.ToString()]["Operation"]);
                Assert.Equal("pool1", server.Sites[host.ToString()]["P1900_3_49"]);
                Assert.Contains("<p1900_10_199>true<", Ok(site, "Order.Detail&Operation=List").ToLowerInvariant());
                // Update with a payment number charges the detail price of 10, leaving 40 of 50.
                Ok(site, "Order.Detail&Operation=Update&ID=" + host, "PaymentNumber", "U1");
                Assert.Equal(40m, Balance(site, member));

                // a web site is built on the server this site runs on, found by the request's host name
                int webSite = AddDetail(site, order, "WebSite", "1");
                // Delivering the web-site item makes the module call CreateWebSite on the server,
                // as recorded in server.Calls.
                Ok(site, "Order.Detail&Operation=Deliver&ID=" + webSite, "Amount", "1", "Time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                Assert.Contains(server.Calls, c => c.Key == "Host CreateWebSite");
                File.WriteAllBytes(site.MapPath("/data/6/shop.zip"), Zip);
                Ok(site, "Order.Detail&Operation=SetFile&ID=" + webSite, "Auto", "false", "File", "/data/6/shop.zip");
                Assert.Contains("/data/6/shop.zip", Ok(site, "Order.Detail&Operation=List"));
                // Installing the site onto the host rewrites the host's entry on the server: its
                // Operation becomes InstallWebSite and field 193 carries the site product's
                // number.
                Ok(site, "Order.Detail&Operation=InstallWebSite", "WebSiteID", webSite.ToString(), "HostID", host.ToString());
                Assert.Equal("InstallWebSite", server.Sites[host.ToString()]["Operation"]);
                Assert.Equal("P-WebSite", server.Sites[host.ToString()]["P1900_10_193"]);
                // deleting the site item removes a package only from the temp-file folder, not a file the client named elsewhere
                Ok(site, "Order.Detail&Operation=Delete&ID=" + webSite);
                Assert.True(File.Exists(site.MapPath("/data/6/shop.zip")));
            }
        }

        /// <summary>
        /// Runs six record objects through add, modify, list and delete against one order and
        /// detail. Each entry is "Name:table_field", and the part after the colon forms the guid
        /// condition. For "Payment:17_282" the condition is P1900_17_282=guid.
        /// </summary>
        [Fact]
        public void Records()
        {
            using (TestSite site = new TestSite())
            {
                string order = Ok(site, "Order&Operation=Add", "Number", "O-1", "Member", "bob", "MemberID", Guid.NewGuid().ToString(), "Sum", "10");
                string detail = Ok(site, "Order.Detail&Operation=Add", "OrderID", order, "ProductID", AddProduct(site, "basic", "Host"), "ProductNumber", "P-basic", "Kind", "Host", "Amount", "1");
                foreach (string obj in new[] { "Payment:17_282", "Refund:18_296", "Return:20_324", "Delivery:19_310", "Feedback:16_270", "Invoice:15_253" })
                {
                    string name = obj.Split(':')[0];
                    // One shared form is sent to every object, so the same call works for all six.
                    string guid = Ok(site, name + "&Operation=Add", "Number", "N1", "OrderID", order, "OrderDetailID", detail, "Amount", "1", "Time", "2020-01-02",
                        "Memo", "m", "Content", "m", "Member", "bob", "MemberID", Guid.NewGuid().ToString(), "InvoiceRise", "Bob Ltd", "Phone", "1", "Address", "a", "Zip", "1");
                    int id = Id(site, name, "P1900_" + obj.Split(':')[1] + "=" + guid);
                    // Memo, Content and InvoiceRise are all set to "changed", so the list check
                    // passes whichever of these the object keeps.
                    Ok(site, name + "&Operation=Modify&ID=" + id, "Memo", "changed", "Content", "changed", "InvoiceRise", "changed");
                    string list = Ok(site, name + "&Operation=List");
                    Assert.Contains("changed", list);
                    // Except for Invoice, each list must show the order number O-1 of the order
                    // the record refers to.
                    if (name != "Invoice") Assert.Contains("O-1", list);
                    else
                    {
                        // Confirm moves the invoice's state field 265 to 2. Cancel followed by
                        // Post with a tracking number and time moves it to 4.
                        Ok(site, "Invoice&Operation=Confirm&ID=" + id);
                        Assert.Contains("<P1900_15_265>2<", Ok(site, "Invoice&Operation=List"));
                        Ok(site, "Invoice&Operation=Cancel&ID=" + id);
                        Ok(site, "Invoice&Operation=Post&ID=" + id, "Number", "EMS1", "UpdateTime", "2020-01-02");
                        Assert.Contains("<P1900_15_265>4<", Ok(site, "Invoice&Operation=List"));
                    }
                    Ok(site, name + "&Operation=Delete&ID=" + id);
                    Assert.DoesNotContain("changed", Ok(site, name + "&Operation=List"));
                }
            }
        }

        /// <summary>
        /// Checks that server and pool changes reach HostServer. Pools are keyed by name there, so
        /// the pool's field 57 can be read right after each Add or Modify.
        /// </summary>
        [Fact]
        public void Infrastructure()
        {
            using (TestSite site = new TestSite())
            using (HostServer server = StartServer(site))
            {
                // The server row added by StartServer is found by its guid field 32.
                int id = Id(site, "Server", "P1900_2_32=" + _serverID);
                Ok(site, "Server&Operation=Modify&ID=" + id, "Name", "web2");
                string pool = Ok(site, "AppPool&Operation=Add", "ServerID", _serverID, "Name", "pool1", "IdleTimeout", "20", "MaxHostCount", "5");
                Assert.Equal("20", server.AppPools["pool1"]["P1900_3_57"]);
                int poolID = Id(site, "AppPool", "P1900_3_46=" + pool);
                Ok(site, "AppPool&Operation=Modify&ID=" + poolID, "IdleTimeout", "30");
                Assert.Equal("30", server.AppPools["pool1"]["P1900_3_57"]);
                Assert.Contains("web2", Ok(site, "Server&Operation=List") + Ok(site, "AppPool&Operation=List"));
                Ok(site, "AppPool&Operation=Delete&ID=" + poolID);
                Assert.False(server.AppPools.ContainsKey("pool1"));
                // Deleting the server after its pool leaves both lists empty.
                Ok(site, "Server&Operation=Delete&ID=" + id);
                Assert.DoesNotContain("<P1900_", Ok(site, "Server&Operation=List") + Ok(site, "AppPool&Operation=List"));
            }
        }

        /// <summary>
        /// Checks that basic and host-server settings are saved, sent to the servers, and readable
        /// through the config object.
        /// </summary>
        [Fact]
        public void Settings()
        {
            using (TestSite site = new TestSite())
            using (HostServer server = StartServer(site))
            {
                Ok(site, "InstanceConfig&Operation=SetBasicSettings", "TaxRate", "5", "AutoOrder", "true");
                Ok(site, "Order&Operation=Add", "Member", "bob", "MemberID", Guid.NewGuid().ToString());
                // With AutoOrder on, a new order has its field 175 set to true.
                Assert.Contains("<p1900_9_175>true<", Ok(site, "Order&Operation=List").ToLowerInvariant());

                // sent to every server, on the port set before (not among these changes), each with the old password's token
                Ok(site, "Server&Operation=Add", "Name", "web2", "IP", "127.0.0.1");
                string oldToken = server.Token();
                Ok(site, "InstanceConfig&Operation=SetHostServerSettings", "Password", "secret", "ServiceUrl", "agent.example.org");
                Assert.Equal("secret", server.Settings["P1900_1_12"]);
                Assert.Equal(new[] { oldToken, oldToken }, server.Calls.FindAll(c => c.Key == "Config SetBasicSettings").ConvertAll(c => c.Value));
                // The rewrite list of instance 0 must carry the new service host; the dots are
                // escaped because the list stores it as a regex.
                Assert.Contains(@"agent\.example\.org", site.Call("InstanceID=0&Lang=en&Object=Rewrite&Operation=List").Body);

                Reply thumbnail = site.Upload(Host + "InstanceConfig&Operation=UploadProductDefaultThumbnail", "Thumbnail", "d.png", Png());
                Assert.True(thumbnail.Status == 200 && File.Exists(site.MapPath(thumbnail.Body)), thumbnail.ToString());
                // Reads the tax rate sent above and the uploaded thumbnail path back through the
                // business object instead of the handler.
                using (QuanoRen.HostModule.IInstanceConfig config = (QuanoRen.HostModule.IInstanceConfig)site.Manager.CreateObject("InstanceConfig", 6, "en", false))
                {
                    Assert.Equal("5", config.GetBasicSettings()["P1900_1_6"]);
                    Assert.Equal(thumbnail.Body, config.GetBasicSettings()["P1900_1_3"]);
                }
            }
        }

        /// <summary>
        /// Checks that calls to the agent carry the current token, and that the ServiceUrl
        /// operations answer only a request whose User-Agent matches it.
        /// </summary>
        [Fact]
        public void AgentCalls()
        {
            using (TestSite site = new TestSite())
            using (HostServer server = StartServer(site))
            {
                Ok(site, "InstanceConfig&Operation=SetHostServerSettings", "Password", "secret");
                string order = Ok(site, "Order&Operation=Add", "Member", "bob", "MemberID", Guid.NewGuid().ToString());
                int id = AddDetail(site, order, "Host", "1");
                // web2 has a pool but does not allow hosts. The host still goes to web1, so its
                // site entry has no pool field 49.
                Ok(site, "AppPool&Operation=Add", "ServerID", Ok(site, "Server&Operation=Add", "Name", "web2", "IP", "127.0.0.1"), "Name", "pool2", "MaxHostCount", "5");
                // The delivery time is two months back, so the host shows as expired when listed
                // from a year back.
                Ok(site, "Order.Detail&Operation=Deliver&ID=" + id, "Amount", "1", "Time", DateTime.Now.AddMonths(-2).ToString("yyyy-MM-dd HH:mm:ss"));
                Assert.False(server.Sites[id.ToString()].ContainsKey("P1900_3_49"));
                Assert.Equal(server.Token(), server.Calls[server.Calls.Count - 1].Value);

                // without the agent's token the service answers nothing
                Assert.Equal("", Ok(site, "ServiceUrl&Operation=ListExpiredHost&LastTime=2000-01-01"));
                // the agent sends its token as the User-Agent
                site.UserAgent = server.Token();
                // With LastTime one year back, the expired listing includes this host until
                // DeleteFromIIS removes it.
                string lastTime = "&LastTime=" + DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd");
                Assert.Contains("<P1900_10_", Ok(site, "ServiceUrl&Operation=ListExpiredHost" + lastTime));
                Ok(site, "ServiceUrl&Operation=DeleteFromIIS&ID=" + id);
                Assert.DoesNotContain("<P1900_10_", Ok(site, "ServiceUrl&Operation=ListExpiredHost" + lastTime));
            }
        }
    }
}
