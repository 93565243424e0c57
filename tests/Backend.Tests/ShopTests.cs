/*
 * Drives the shop back end end to end through a TestSite: each request is a query string for
 * instance 13 in English, naming an object and an operation, with optional form pairs, and the XML
 * or plain-text reply body is read back. Ok, Upload, Col and List are the building blocks, and
 * AddGoods, Stock, AddOrder and AddDetail stack on them to seed and read records. Each fact
 * creates rows, changes them through operations, then checks the result by listing columns,
 * opening stored files, asking server objects made by site.Manager, or querying the database. Ids
 * returned by Add replies are fed straight into later forms, so the calls in each fact must run in
 * the order written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using QuanoRen;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// xUnit constructs a new instance for every fact, so each test gets its own TestSite, and
    /// Dispose releases it once that test ends.
    /// </summary>
    public class ShopTests : IDisposable
    {
        /// <summary>
        /// Every shop call starts with this prefix and appends the object name; Sell also reaches
        /// instance 8 separately for member money.
        /// </summary>
        private const string Shop = "InstanceID=13&Lang=en&Object=";
        private readonly TestSite site = new TestSite();

        public void Dispose() { site.Dispose(); }

        /// <summary>
        /// The operation is concatenated raw, so it can carry extra query pairs such as
        /// "Modify&amp;ID=1". Form pairs alternate name and value, and with none the body is null.
        /// The reply's text goes into the failure message, and the returned body is the new id for
        /// Add operations.
        /// </summary>
        private string Ok(string obj, string op, params string[] form)
        {
            Reply r = site.Call(Shop + obj + "&Operation=" + op, form.Length > 0 ? TestSite.Form(form) : null);
            Assert.True(r.Status == 200, obj + " " + op + ": " + r);
            return r.Body;
        }

        /// <summary>
        /// A blank 40x30 bitmap is saved as PNG into memory and posted as field "File" named a.png;
        /// the query must begin with the object and contain its own "&amp;Operation=".
        /// </summary>
        private void Upload(string query)
        {
            MemoryStream png = new MemoryStream();
            // The bitmap is disposed once saved; ToArray copies the whole stream whatever its
            // position, so no rewind is needed.
            using (Bitmap image = new Bitmap(40, 30)) image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            Reply r = site.Upload(Shop + query + "&UploadFileNameBySystem=true", "File", "a.png", png.ToArray());
            Assert.True(r.Status == 200, query + ": " + r);
        }

        /// <summary>
        /// Collects the inner text of every element named exactly column, in document order; for
        /// example
        /// "&lt;Row&gt;&lt;a&gt;1&lt;/a&gt;&lt;/Row&gt;&lt;Row&gt;&lt;a&gt;2&lt;/a&gt;&lt;/Row&gt;"
        /// with "a" gives ["1", "2"]. Elements holding child tags or written self-closing are not
        /// matched, and text is not XML-unescaped.
        /// </summary>
        private static List<string> Col(string xml, string column)
        {
            List<string> values = new List<string>();
            foreach (Match m in Regex.Matches(xml, "<" + column + ">([^<]*)</")) values.Add(m.Groups[1].Value);
            return values;
        }

        /// <summary>
        /// The condition is percent-escaped, so "P1896_2_66=0" travels as P1896_2_66%3D0; an empty
        /// condition still sends an empty Condition pair.
        /// </summary>
        private List<string> List(string obj, string column, string condition = "")
        {
            return Col(Ok(obj, "List&Condition=" + Uri.EscapeDataString(condition)), column);
        }

        /// <summary>
        /// Number and Name both take the given name, and every goods starts at SalePrice 10 and
        /// Stock 5, the figures Sell and Deliver count down from.
        /// </summary>
        private string AddGoods(string name, string kind, params string[] extra)
        {
            List<string> form = new List<string> { "Number", name, "Name", name, "Kind", kind, "SalePrice", "10", "Stock", "5" };
            form.AddRange(extra);
            return Ok("Goods", "Add", form.ToArray());
        }

        /// <summary>
        /// Takes the first P1896_2_31 value among rows whose P1896_2_24 equals the goods id, and
        /// throws if none match.
        /// </summary>
        private string Stock(string goods)
        {
            return List("Goods", "P1896_2_31", "P1896_2_24=" + goods)[0];
        }

        /// <summary>
        /// Each order gets a fresh random PaymentID and Sum 30; an empty member is allowed and is
        /// used where no money moves.
        /// </summary>
        private string AddOrder(string member)
        {
            return Ok("Order", "Add", "Number", "", "MemberID", member, "PaymentID", Guid.NewGuid().ToString(), "PaymentName", "Deposit", "Sum", "30");
        }

        /// <summary>
        /// Adds a line of 3 at price 10, then finds its id as the first row whose P1896_30_213
        /// equals the goods, so two lines for one goods would both yield the first; Deliver uses
        /// distinct goods per line.
        /// </summary>
        private int AddDetail(string order, string goods, string kind, params string[] extra)
        {
            List<string> form = new List<string> { "OrderID", order, "GoodsID", goods, "Number", "N", "Price", "10", "Amount", "3", "Kind", kind };
            form.AddRange(extra);
            Ok("Order.Detail", "Add", form.ToArray());
            return int.Parse(List("Order.Detail", "P1896_30_210", "P1896_30_213=" + goods)[0]);
        }

        [Fact]
        public void Goods()
        {
            // PageID 77 matches the CategoryPageID given to the goods on the next line.
            string category = Ok("GoodsCategory", "Add", "Name", "Phones", "ParentID", "", "PageID", "77");
            AddGoods("Phone", "Physical", "CategoryID", category, "CategoryPageID", "77", "BrandID", Ok("Brand", "Add", "Name", "Acme"));
            File.WriteAllText(site.MapPath("/shared.png"), "");
            AddGoods("Second", "Physical", "Picture", "/shared.png"); // a site picture, not an upload of the goods
            Ok("Goods", "Modify&ID=1", "Name", "Smart phone");
            // "ID=1|2" applies each operation to both goods in one call.
            foreach (string op in new[] { "Release", "Recommend", "Hold" }) Ok("Goods", op + "&ID=1|2");
            Ok("Goods", "MoveRecommend&From=2&To=1");
            Ok("Goods", "MoveHold&From=2&To=1");
            // After both moves, sorting by P1896_2_60 must list goods 2 before goods 1.
            Assert.Equal(new[] { "Second", "Smart phone" }, Col(Ok("Goods", "List&Sort=P1896_2_60"), "P1896_2_30"));
            // One hit, two ups and one down must read back as "1 2 1" on the next line.
            foreach (string op in new[] { "IncrementHitCount", "IncrementUp", "IncrementUp", "IncrementDown" }) Ok("Goods", op + "&ID=1");
            Assert.Equal("1 2 1", Ok("Goods", "GetHitCount&ID=1") + " " + Ok("Goods", "GetUp&ID=1") + " " + Ok("Goods", "GetDown&ID=1"));
            // Goods 2 is taken out of every state and put through a recycle and recover round, so
            // only it matches P1896_2_66=0 and only goods 1 matches P1896_2_67=1.
            foreach (string op in new[] { "UnRelease", "UnRecommend", "UnHold", "Recycle", "Recover" }) Ok("Goods", op + "&ID=2");
            Assert.Equal(new[] { "Second" }, List("Goods", "P1896_2_30", "P1896_2_66=0"));
            Assert.Equal(new[] { "Smart phone" }, List("Goods", "P1896_2_30", "P1896_2_67=1"));
            Ok("Goods", "Delete&ID=2");
            Assert.True(File.Exists(site.MapPath("/shared.png")));
            // Replace rewrites "Smart" to "Clever" in Name, turning "Smart phone" into "Clever
            // phone".
            Ok("Goods", "Replace", "Property", "Name", "From", "Smart", "To", "Clever");
            Upload("Goods&Operation=UploadPicture&ID=1");
            Upload("Goods&Operation=UploadThumbnail&ID=1");
            Ok("Goods", "CreateAllThumbnail");
            string listed = Ok("Goods", "List");
            Assert.Equal(new[] { "Clever phone" }, Col(listed, "P1896_2_30"));
            // The path comes from P1896_2_43 of the listing; the image is disposed inside the
            // using so the file is released after its size is read.
            using (Image t = Image.FromFile(site.MapPath(Col(listed, "P1896_2_43")[0]))) Assert.Equal(new Size(100, 90), t.Size); // was 40x30
        }

        [Fact]
        public void GoodsDetails()
        {
            // Two goods are needed: the second becomes the related goods further down.
            string goods = AddGoods("Phone", "Physical"), other = AddGoods("Case", "Physical");
            string type = Ok("Type", "Add", "Name", "Phone");
            Ok("Type.Property", "Add", "TypeID", type, "Name", "Colour", "Control", "Text");
            Ok("Type.ParameterGroup", "Add", "TypeID", type, "Name", "Screen");
            Ok("Type.ParameterGroup.Parameter", "Add", "GroupID", List("Type.ParameterGroup", "P1896_31_143")[0], "Name", "Inches");
            // Both Sets run twice, with 5 then 6, and the first listed row of each must show the
            // later value.
            foreach (string value in new[] { "5", "6" })
            {
                Ok("Goods.Property", "Set", "GoodsID", goods, "PropertyID", List("Type.Property", "P1896_7_130")[0], "OptionInnerIDs", "", "Value", value);
                Ok("Goods.Parameter", "Set", "GoodsID", goods, "ParameterID", List("Type.ParameterGroup.Parameter", "P1896_32_149")[0], "Value", value);
            }
            Assert.Equal(new[] { "6", "6" }, new[] { List("Goods.Property", "P1896_3_90")[0], List("Goods.Parameter", "P1896_33_96")[0] });
            Upload("Goods.Pictures&Operation=Upload&GoodsInnerID=1&GoodsID=" + goods);
            Assert.True(File.Exists(site.MapPath(List("Goods.Pictures", "P1896_29_23")[0])));
            // The spec starts at stock 3 and the Modify below must leave the list showing 4.
            Ok("Goods.Spec", "Add", "GoodsID", goods, "Number", "P-R", "Name", "Red", "Stock", "3");
            Ok("Goods.Spec", "Modify&ID=1", "Stock", "4");
            Assert.Equal(new[] { "4" }, List("Goods.Spec", "P1896_24_102"));
            string tag = Ok("Tag", "Add", "Name", "new");
            Ok("Goods.Tag", "Add", "GoodsID", goods, "TagID", tag);
            Assert.Equal(new[] { "new" }, List("Goods.Tag", "P1896_5_81"));
            // Assert.Equal compares as object here, so the cell must hold a boxed Int32 1; a long
            // or decimal 1 would not be equal.
            using (QuanoRen.ShopModule.Bll.Goods.Tag tags = (QuanoRen.ShopModule.Bll.Goods.Tag)site.Manager.CreateObject("Goods.Tag", 13, "en", true))
                Assert.Equal(1, tags.FilterList(1, 10, null).Rows[0]["P1896_5_442"]); // no page of its own: the inner id's
            Ok("Goods.Tag", "Delete&GoodsID=" + goods + "&TagID=" + tag);
            // Both is true, and the Delete below must clear the link so the related list ends
            // empty.
            Ok("Goods.RelatedGoods", "Set", "MainID", goods, "RelatedID", other, "Both", "true");
            Assert.Equal(new[] { "Case" }, List("Goods.RelatedGoods", "P1896_4_13"));
            Ok("Goods.RelatedGoods", "Delete&MainID=" + goods + "&RelatedID=" + other);
            Assert.Empty(List("Goods.Tag", "P1896_5_78"));
            Assert.Empty(List("Goods.RelatedGoods", "P1896_4_10"));
        }

        [Fact]
        public void Types()
        {
            // owner starts as the type id and is carried from one child object to the next.
            string type = Ok("Type", "Add", "Name", "Phone", "Kind", "Physical"), owner = type;
            Ok("Type", "Modify&ID=1", "Name", "Mobile");
            Assert.Equal(new[] { "Mobile" }, List("Type", "P1896_23_127"));
            string[] objects = { "Type.Property", "Type.Property.Option", "Type.ParameterGroup", "Type.ParameterGroup.Parameter" };
            // These arrays run parallel to objects: the owner field each child is added under and
            // the column its name is listed from.
            string[] owners = { "TypeID", "PropertyID", "TypeID", "GroupID" }, names = { "P1896_7_133", "P1896_8_140", "P1896_31_146", "P1896_32_152" };
            for (int i = 0; i < objects.Length; i++)
            {
                // Parameter groups belong to the type, not to the option made before them, so the
                // owner is reset to the type id.
                if (i == 2) owner = type;
                Ok(objects[i], "Add", owners[i], owner, "Name", "a", "Control", "Text");
                Ok(objects[i], "Add", owners[i], owner, "Name", "b", "Control", "Text");
                // Moving row 2 before row 1 gives order b, a; renaming ID 1 from a to c then lists
                // b, c.
                Ok(objects[i], "Move&From=2&To=1");
                Ok(objects[i], "Modify&ID=1", "Name", "c");
                Assert.Equal(new[] { "b", "c" }, List(objects[i], names[i]));
                // The first GUID-shaped text in the listing (8 hex digits, then 27 hex digits or
                // dashes) becomes the owner of the next object, and it is read before row 2 is
                // deleted.
                owner = Regex.Match(Ok(objects[i], "List"), "[0-9a-f]{8}-[0-9a-f-]{27}").Value;
                Ok(objects[i], "Delete&ID=2");
            }
            // Deleting the type must leave the type list empty.
            Ok("Type", "Delete&ID=1");
            Assert.Empty(List("Type", "P1896_23_127"));
        }

        [Fact]
        public void Catalogue()
        {
            string parent = Ok("GoodsCategory", "Add", "Name", "Phones", "ParentID", "");
            Ok("GoodsCategory", "Add", "Name", "Smart", "ParentID", parent, "IsRecommended", "true");
            Ok("GoodsCategory", "Add", "Name", "Feature", "ParentID", parent, "IsRecommended", "true", "IsHeld", "true");
            // Category 3 is moved before 2 in the plain, recommended and held orders.
            foreach (string op in new[] { "Move", "MoveRecommend", "MoveHold" }) Ok("GoodsCategory", op + "&From=3&To=2");
            Assert.Equal(new[] { "Phones" }, List("GoodsCategory", "P1896_6_114", "P1896_6_123=0"));
            Assert.Equal(2, List("GoodsCategory", "P1896_6_114", "P1896_6_123=1").Count);
            // Each toggle is applied to category 2, and Display ends the run.
            foreach (string op in new[] { "UnRecommend", "Hold", "UnHold", "UnDisplay", "Display" }) Ok("GoodsCategory", op + "&ID=2");
            File.WriteAllText(site.MapPath("/shared.png"), "");
            Ok("GoodsCategory", "Modify&ID=2", "Name", "Smartphones", "Picture", "/shared.png");
            Upload("GoodsCategory&Operation=UploadPicture&ID=2");
            Ok("GoodsCategory", "Delete&ID=3");
            Assert.Equal(new[] { "Phones", "Smartphones" }, List("GoodsCategory", "P1896_6_114"));
            Assert.True(File.Exists(site.MapPath(List("GoodsCategory", "P1896_6_115")[0])));
            // Nine roots c4 to c12 get ids 4 to 12, so roots[0] is c4 and roots[8] is c12.
            string[] roots = Enumerable.Range(4, 9).Select(i => Ok("GoodsCategory", "Add", "Name", "c" + i, "ParentID", "")).ToArray(); // ids 4 to 12
            Ok("GoodsCategory", "Add", "Name", "leaf", "ParentID", roots[8]);
            Ok("GoodsCategory", "Modify&ID=1", "ParentID", roots[0]); // Phones under c4; c12's child is no child of Phones
            // Deleting category 4, which now holds Phones, must leave leaf, whose parent is
            // category 12, in the list.
            Ok("GoodsCategory", "Delete&ID=4");
            Assert.Contains("leaf", List("GoodsCategory", "P1896_6_114"));
            Ok("Brand", "Add", "Name", "Acme");
            Ok("Brand", "Modify&ID=1", "URL", "http://acme", "Logo", "/shared.png");
            Upload("Brand&Operation=UploadLogo&ID=1");
            Assert.True(File.Exists(site.MapPath(List("Brand", "P1896_11_251")[0])));
            Assert.True(File.Exists(site.MapPath("/shared.png"))); // the old picture and logo were no uploads: kept
            Ok("Spec", "Add", "Name", "Colour");
            Ok("Spec.Option", "Add", "SpecID", List("Spec", "P1896_25_396")[0], "Name", "Red");
            // The part links two new goods, so Part has a row with ID 1 for the loop below.
            Ok("Part", "Add", "GoodsID", AddGoods("Phone", "Physical"), "SourceID", AddGoods("Battery", "Physical"), "Number", "B", "Name", "b");
            Ok("Unit", "Add", "Name", "b");
            Ok("Tag", "Add", "Name", "b");
            // Options come before Spec so each option is deleted before its spec; every object
            // here has one row with ID 1 at this point.
            string[] objects = { "Spec.Option", "Spec", "Part", "Unit", "Tag", "Brand" }, names = { "P1896_26_394", "P1896_25_398", "P1896_18_411", "P1896_9_241", "P1896_10_245", "P1896_11_250" };
            for (int i = 0; i < objects.Length; i++)
            {
                Ok(objects[i], "Modify&ID=1", "Name", "renamed");
                Assert.Equal(new[] { "renamed" }, List(objects[i], names[i]));
                Ok(objects[i], "Delete&ID=1");
                Assert.Empty(List(objects[i], names[i]));
            }
        }

        [Fact]
        public void Prices()
        {
            // Trace: row 1 for role 1 is 90, Set makes it 80, Set adds row 2 for role 2 at 70,
            // Modify makes it 60, and deleting row 1 leaves only 60, which holds only if Set for
            // role 1 changes row 1 rather than adding a row.
            Ok("Discount", "Add", "RoleInnerID", "1", "Amount", "90");
            Ok("Discount", "Set", "RoleInnerID", "1", "Amount", "80");
            Ok("Discount", "Set", "RoleInnerID", "2", "Amount", "70");
            Ok("Discount", "Modify&ID=2", "Amount", "60");
            Ok("Discount", "Delete&ID=1");
            Assert.Equal(new[] { "60" }, List("Discount", "P1896_15_297"));
            string goods = AddGoods("Phone", "Physical");
            Ok("MemberPrice", "Add", "GoodsID", goods, "RoleInnerID", "1", "Price", "9");
            // Role 1 is set to 8, then role 2 to 7 and again to 6, so the list reads 6 and 8.
            foreach (string price in new[] { "8", "7", "6" }) // a Set without a spec finds the price set before
                Ok("MemberPrice", "Set", "GoodsID", goods, "GoodsSpecID", "", "RoleInnerID", price == "8" ? "1" : "2", "Price", price);
            Assert.Equal(new[] { "6", "8" }, List("MemberPrice", "P1896_28_418"));
            Ok("MemberPrice", "Modify&ID=1", "Price", "5");
            string spec = Ok("Goods.Spec", "Add", "GoodsID", goods, "Number", "P-R", "Name", "Red", "Stock", "3");
            // A price for the spec is added and then removed by goods, spec and role, before the
            // plain role-2 price is removed by goods and role alone.
            Ok("MemberPrice", "Add", "GoodsID", goods, "GoodsSpecID", spec, "RoleInnerID", "2", "Price", "4");
            Ok("MemberPrice", "Delete&GoodsID=" + goods + "&GoodsSpecID=" + spec + "&RoleInnerID=2");
            Ok("MemberPrice", "Delete&GoodsID=" + goods + "&RoleInnerID=2");
            // Only row 1, changed to 5, remains until it is deleted.
            Assert.Equal(new[] { "5" }, List("MemberPrice", "P1896_28_418"));
            Ok("MemberPrice", "Delete&ID=1");
            Assert.Empty(List("MemberPrice", "P1896_28_418"));
        }

        [Fact]
        public void Sell()
        {
            string member = Guid.NewGuid().ToString();
            // The member is credited 100 on instance 8, so paying the 30 order leaves the 70
            // checked below.
            Assert.Equal(200, site.Call("InstanceID=8&Lang=en&Object=Member.Money&Operation=Add", TestSite.Form("MemberID", member, "Amount", "100")).Status);
            string goods = AddGoods("Phone", "Physical");
            int detail = AddDetail(AddOrder(member), goods, "Physical");
            Ok("Order", "Modify&ID=1", "Memo", "ring first");
            Ok("Order", "Confirm&ID=1");
            Ok("Order", "Pay&ID=1", "Amount", "30", "PaymentNumber", "P1");
            using (QuanoRen.MemberModule.Member.IMoney money = (QuanoRen.MemberModule.Member.IMoney)site.Manager.CreateObject("Member.Money", 8, "en", true))
                Assert.Equal(70m, money.GetBalance(new Guid(member)));
            // Delivering 2 of the 3 ordered takes the goods stock from 5 to 3, and returning 1
            // brings it to 4.
            Ok("Order.Detail", "Deliver&ID=" + detail, "Amount", "2");
            Assert.Equal("3", Stock(goods));
            Ok("Order.Detail", "Return&ID=" + detail, "Amount", "1");
            Assert.Equal("4", Stock(goods));
            Ok("Order", "Refund&ID=1", "Amount", "10", "RefundNumber", "R1");
            string listed = Ok("Order", "List");
            // The first order row must read true, 3, 3 and 20 in columns 191, 192, 193 and 208.
            Assert.Equal("true 3 3 20", string.Join(" ", new[] { "191", "192", "193", "208" }.Select(c => Col(listed, "P1896_13_" + c)[0])));
            // Archive, Cancel and Delete run in that order before the line is deleted, and both
            // lists must then be empty.
            foreach (string op in new[] { "Archive", "Cancel", "Delete" }) Ok("Order", op + "&ID=1");
            Ok("Order.Detail", "Delete&ID=" + detail);
            Assert.Empty(List("Order", "P1896_13_156"));
            Assert.Empty(List("Order.Detail", "P1896_30_210"));
        }

        [Fact]
        public void Deliver()
        {
            // Physical, card and file goods are delivered differently; source supplies the part
            // for main.
            string main = AddGoods("Phone", "Physical"), source = AddGoods("Battery", "Physical"), card = AddGoods("Card", "Card");
            Directory.CreateDirectory(site.MapPath("/data/13/file"));
            File.WriteAllText(site.MapPath("/data/13/file/book.txt"), "book");
            string file = AddGoods("Book", "File", "File", "/data/13/file/book.txt"), order = AddOrder("");
            // Three cards are added, card 1 becomes 4 and cards 2 and 3 are deleted together,
            // leaving one card.
            foreach (string content in new[] { "1", "2", "3" }) Ok("Card", "Add", "GoodsID", card, "Content", content);
            Ok("Card", "Modify&ID=1", "Content", "4");
            Ok("Card", "Delete&ID=2|3");
            Assert.Equal(new[] { "4" }, List("Card", "P1896_12_259"));
            // The card goods shows stock 1, matching its single card, while main keeps the 5 set
            // by AddGoods.
            Assert.Equal("1 5", Stock(card) + " " + Stock(main));
            string part = Ok("Part", "Add", "GoodsID", main, "SourceID", source, "Number", "B1", "Name", "Battery");
            Ok("Goods.Spec", "Add", "GoodsID", main, "Number", "P-R", "Name", "Red", "Stock", "3");
            // Four lines: the source via the part, main via its spec, the card and the file; + ""
            // turns each int id into a string.
            string[] details = { AddDetail(order, source, "Physical", "PartID", part) + "", AddDetail(order, main, "Physical", "GoodsSpecID",
                List("Goods.Spec", "P1896_24_98")[0]) + "", AddDetail(order, card, "Card") + "", AddDetail(order, file, "File") + "" };
            foreach (string detail in details) Ok("Order.Detail", "Deliver&ID=" + detail, "Amount", "1", "File", "");
            // The part takes the source from 5 to 4, main stays 5 because the spec is drawn on
            // instead, and the card goods falls to 0.
            Assert.Equal("4 5 0", Stock(source) + " " + Stock(main) + " " + Stock(card));
            // The spec falls from 3 to 2.
            Assert.Equal(new[] { "2" }, List("Goods.Spec", "P1896_24_102"));
            Ok("Order.Detail", "Return&ID=" + details[0], "Amount", "1"); // the other lines stay delivered
            // Returning the part line restores the source to 5, and the order's P1896_13_193 reads
            // 3.
            Assert.Equal("5 3", Stock(source) + " " + List("Order", "P1896_13_193")[0]);
            // The delivered card line's P1896_30_209 values must equal the card list's
            // P1896_12_260 values element by element.
            Assert.Equal(List("Order.Detail", "P1896_30_209", "P1896_30_210=" + details[2]), List("Card", "P1896_12_260"));
            Assert.Equal("book", File.ReadAllText(site.MapPath(List("Order.Detail", "P1896_30_227", "P1896_30_210=" + details[3])[0])));
        }

        [Fact]
        public void Records()
        {
            string order = AddOrder("");
            // creators runs parallel to objects and names the column each object lists its creator
            // in.
            string[] objects = { "Payment", "Refund", "Delivery", "Return" }, creators = { "P1896_19_323", "P1896_20_344", "P1896_14_281", "P1896_21_364" };
            for (int i = 0; i < objects.Length; i++)
            {
                Ok(objects[i], "Add", "Number", "R", "OrderID", order, "Name", "Bob", "Amount", "5", "Time", "2026-01-02", "Memo", "m");
                Ok(objects[i], "Modify&ID=1", "Memo", "changed", "PaymentName", "Card", "DeliveryName", "Post");
                Assert.Contains(">changed<", Ok(objects[i], "List"));
                if (i % 2 == 0) Assert.Contains(i == 0 ? ">Card<" : ">Post<", Ok(objects[i], "List")); // the name field Add reads
                // The creator column must read admin for each object.
                Assert.Equal(new[] { "admin" }, List(objects[i], creators[i]));
            }
            // The detail hangs on the first Delivery row's P1896_14_263 value; the Return detail
            // below does the same with P1896_21_349.
            Ok("Delivery.Detail", "Add", "DeliveryID", List("Delivery", "P1896_14_263")[0], "GoodsName", "Phone", "Amount", "2");
            Ok("Return.Detail", "Add", "ReturnID", List("Return", "P1896_21_349")[0], "GoodsName", "Phone", "Amount", "1");
            Ok("Delivery.Detail", "Modify&ID=1", "Amount", "3");
            Ok("Return.Detail", "Modify&ID=1", "Amount", "2");
            Assert.Equal("3 2", List("Delivery.Detail", "P1896_34_292")[0] + " " + List("Return.Detail", "P1896_35_374")[0]);
            // The sorted listing is only required to answer 200.
            Ok("Return.Detail", "List&Sort=P1896_35_374");
            // Details are deleted before the records they hang on, and each list must then contain
            // no row.
            foreach (string obj in new[] { "Delivery.Detail", "Return.Detail", "Payment", "Refund", "Delivery", "Return" })
            {
                Ok(obj, "Delete&ID=1");
                Assert.DoesNotContain("<Row>", Ok(obj, "List"));
            }
        }

        [Fact]
        public void CommentsAndFeedback()
        {
            // The comment starts unchecked so that Check and UnCheck each change the flag.
            Ok("Comment", "Add", "GoodsID", AddGoods("Phone", "Physical"), "ToID", "", "Content", "nice", "IsChecked", "false");
            Ok("Comment", "Check&ID=1");
            Assert.True(Checked());
            Ok("Comment", "UnCheck&ID=1");
            Assert.False(Checked());
            Ok("Comment", "Modify&ID=1", "Content", "very nice");
            Assert.Equal(new[] { "very nice" }, List("Comment", "P1896_22_380"));
            // The condition quotes the value as 'Phone'.
            Assert.Equal(new[] { "very nice" }, List("Comment", "P1896_22_380", "P1896_22_390='Phone'"));
            Ok("Comment", "Delete&ID=1");
            Ok("Feedback", "Add", "OrderID", AddOrder(""), "Content", "late");
            Ok("Feedback", "Modify&ID=1", "Content", "very late");
            Assert.Equal(new[] { "very late" }, List("Feedback", "P1896_16_302"));
            Ok("Feedback", "Delete&ID=1");
            Assert.Empty(List("Feedback", "P1896_16_302"));
            Assert.Empty(List("Comment", "P1896_22_380"));
            string goods = List("Goods", "P1896_2_24")[0];
            // The editor is granted only Comment Add, Modify and List.
            site.SignInEditor(false, 13, "Comment:Add", "Comment:Modify", "Comment:List");
            // Adding a comment already checked must answer 403 for this editor.
            Assert.Equal(403, site.Call(Shop + "Comment&Operation=Add", TestSite.Form("GoodsID", goods, "Content", "x", "IsChecked", "true")).Status);
            Ok("Comment", "Add", "GoodsID", goods, "Content", "mine", "IsChecked", "0", "Creator", "admin", "CreatorID", Guid.Empty.ToString());
            Ok("Comment", "Modify&ID=" + List("Comment", "P1896_22_377")[0], "Content", "edited", "IsChecked", "false"); // needs no Check or UnCheck right
            Assert.Equal("edited editor", List("Comment", "P1896_22_380")[0] + " " + List("Comment", "P1896_22_381")[0]);
        }

        private static bool Checked() // the comment's checked flag, which no list shows
        {
            // ExecuteScalar returns the first column of the first row, and with no rows
            // Convert.ToBoolean of null gives false.
            using (var connection = Database.Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT P1896_22_387 FROM O1896_22";
                return Convert.ToBoolean(command.ExecuteScalar());
            }
        }

        [Fact]
        public void Settings()
        {
            Ok("InstanceConfig", "SetBasicSettings", "GoodsThumbnailWidth", "50", "TaxRate", "5", "CheckComment", "true");
            Upload("InstanceConfig&Operation=UploadGoodsDefaultThumbnail");
            // A one-byte a.txt must be refused with a status other than 200.
            Assert.NotEqual(200, site.Upload(Shop + "InstanceConfig&Operation=UploadGoodsDefaultThumbnail", "File", "a.txt", new byte[1]).Status); // no image
            using (QuanoRen.ShopModule.IInstanceConfig config = (QuanoRen.ShopModule.IInstanceConfig)site.Manager.CreateObject("InstanceConfig", 13, "en", true))
            {
                Dictionary<string, string> settings = config.GetBasicSettings();
                Assert.Equal("50 90 5 true", settings["P1896_1_1"] + " " + settings["P1896_1_2"] + " " + settings["P1896_1_6"] + " " + settings["P1896_1_414"]);
                // The uploaded default thumbnail's path is also the failure message.
                Assert.True(File.Exists(site.MapPath(settings["P1896_1_3"])), settings["P1896_1_3"]);
            }
        }
    }
}
