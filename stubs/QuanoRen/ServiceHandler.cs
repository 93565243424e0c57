// Stand-in: the host's service endpoint, /Service.ashx (and /nortefen.aspx, the ads' click-through link).
// ?InstanceID=&Object=&Operation=&Lang= -> Manager.CreateObject(Object, InstanceID, Lang, true).ExecuteService;
// a multipart upload goes through NortefenUpload; Operation=Login/Logout without Object signs a
// system user in or out (O2131_1), kept in the session; Operation=CheckCode gives the check-code image. Results: DataTable and Dictionary as XML,
// other values as text, an exception as a 500 with its message.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using System.Collections.Generic;

namespace QuanoRen
{
    public class ServiceHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;
            try
            {
                object result = Execute(context);
                if (result is byte[])
                {
                    response.ContentType = "image/png";
                    response.BinaryWrite((byte[])result);
                    return;
                }
                response.ContentType = result is DataTable || result is IDictionary ? "text/xml" : "text/plain";
                response.Write(Format(result));
            }
            catch (Exception e)
            {
                while (e.InnerException != null && (e is System.Reflection.TargetInvocationException || e is HttpUnhandledException)) e = e.InnerException;
                response.Clear();
                response.StatusCode = e is UnauthorizedAccessException ? 403 : 500;
                response.ContentType = "text/plain";
                response.Write(e.Message);
            }
        }

        private static object Execute(HttpContext context)
        {
            HttpRequest request = context.Request;
            string objectName = request.QueryString["Object"];
            string operation = request.QueryString["Operation"];
            Manager manager = new Manager();
            if (request.QueryString["Action"] == "Ad")
            {
                // nortefen.aspx?Action=Ad: an ad cache file's click-through link; record the click, then go on to the ad's URL
                object click = manager.CreateObject("Click", Convert.ToInt32(request.QueryString["InstanceID"]), request.QueryString["Lang"], false);
                using ((IDisposable)click)
                {
                    click.GetType().GetMethod("ClickAd").Invoke(click, new object[] { Convert.ToInt32(request.QueryString["ID"]) });
                }
                context.Response.Redirect(request.QueryString["Redirect"], false);
                return null;
            }
            if (string.IsNullOrEmpty(objectName))
            {
                if (operation == "Login") return Login(manager, request.Form["Name"], request.Form["Password"]);
                if (operation == "Logout") { manager.Logout(); return null; }
                if (operation == "CheckCode") return CheckCode(context);
                throw new Exception("lang_header_param");
            }
            int instanceID = Convert.ToInt32(request.QueryString["InstanceID"]);
            string lang = request.QueryString["Lang"];
            ObjectBase target = (ObjectBase)manager.CreateObject(objectName, instanceID, lang, true);
            using (target)
            {
                if (request.Files.Count == 0) return target.ExecuteService(context);
                List<string> saved = new List<string>();
                for (int i = 0; i < request.Files.Count; i++)
                {
                    HttpPostedFile file = request.Files[i];
                    string field = request.Files.AllKeys[i];
                    string path = Path.GetFileName(file.FileName);
                    target.NortefenUpload(field, ref path, false);
                    string physical = manager.MapPath(path);
                    Directory.CreateDirectory(Path.GetDirectoryName(physical));
                    file.SaveAs(physical);
                    target.NortefenUpload(field, ref path, true);
                    saved.Add(path);
                }
                return string.Join("|", saved.ToArray());
            }
        }

        private static string Login(Manager manager, string name, string password)
        {
            DataTable users = Manager.Query(
                "SELECT P2131_1_1, P2131_1_2, P2131_1_4, P2131_1_5 FROM O2131_1 WHERE P2131_1_2=? AND P2131_1_3=?",
                name ?? string.Empty, Hash(password ?? string.Empty));
            if (users.Rows.Count == 0) throw new UnauthorizedAccessException("lang_cant_login");
            DataRow row = users.Rows[0];
            Dictionary<string, string> user = new Dictionary<string, string>();
            user["ID"] = row[0].ToString();
            user["Name"] = row[1].ToString();
            user["RoleID"] = row[2].ToString();
            user["IsLocked"] = row[3].ToString().ToLowerInvariant();
            user["Namespace"] = "QuanoRen.SystemModule";
            user["HasSelfLimitation"] = "false";
            manager.Login(user, 0);
            return user["ID"];
        }

        /// <summary>The check-code image: a new random code, kept in Session["CheckCode"], drawn as a PNG.</summary>
        private static byte[] CheckCode(HttpContext context)
        {
            string code = new Manager().GenerateRandomPassword(4);
            context.Session["CheckCode"] = code;
            using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(64, 24))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image))
            using (System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 14f, System.Drawing.GraphicsUnit.Pixel))
            using (MemoryStream png = new MemoryStream())
            {
                g.Clear(System.Drawing.Color.White);
                g.DrawString(code, font, System.Drawing.Brushes.Black, 4, 3);
                image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                return png.ToArray();
            }
        }

        /// <summary>Passwords are kept as the hex SHA-256 of their UTF-8 text.</summary>
        public static string Hash(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(password))) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        public static string Format(object result)
        {
            if (result == null) return string.Empty;
            DataTable table = result as DataTable;
            if (table != null)
            {
                if (string.IsNullOrEmpty(table.TableName)) table.TableName = "Row";
                // a column of computed values (typed object) is written as text, like the others
                DataTable plain = table.Clone();
                foreach (DataColumn column in plain.Columns)
                    if (column.DataType == typeof(object)) column.DataType = typeof(string);
                foreach (DataRow row in table.Rows) plain.ImportRow(row);
                table = plain;
                StringWriter writer = new StringWriter();
                table.WriteXml(writer, XmlWriteMode.IgnoreSchema, false);
                return writer.ToString();
            }
            IDictionary dictionary = result as IDictionary;
            if (dictionary != null)
            {
                StringBuilder sb = new StringBuilder();
                using (XmlWriter xml = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    xml.WriteStartElement("Item");
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        xml.WriteStartElement(XmlConvert.EncodeLocalName(entry.Key.ToString()));
                        xml.WriteString(Convert.ToString(entry.Value, System.Globalization.CultureInfo.InvariantCulture));
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                }
                return sb.ToString();
            }
            return Convert.ToString(result, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
