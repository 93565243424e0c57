// Stand-in: the host framework's Manager: object creation by instance, paths under the site root,
// the signed-in user (kept in the session, or for the process where there is none), and the
// site's languages, instances and channels from the system tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Mono.Data.Sqlite;

namespace QuanoRen
{
    public class Manager
    {
        private const string UserKey = "QuanoRen.User";
        private static string _siteRoot;
        private static Dictionary<string, string> _processUser;

        /// <summary>The site's folder: the web application's, or one set by whoever hosts the parts.</summary>
        public static string SiteRoot
        {
            get
            {
                if (_siteRoot == null && HttpRuntime.AppDomainAppPath != null) return HttpRuntime.AppDomainAppPath;
                return _siteRoot;
            }
            set { _siteRoot = value; }
        }

        #region objects

        public object CreateObject(string name, int instanceID, string lang)
        {
            return CreateObject(name, instanceID, lang, true);
        }

        /// <summary>The instance row names the module; "Order.Detail" is the nested class Detail of Order; instance 0 is the system.</summary>
        public object CreateObject(string name, int instanceID, string lang, bool checkRight)
        {
            Type type;
            if (instanceID == 0)
            {
                type = Type.GetType("QuanoRen.SystemModule.Bll." + name.Replace('.', '+'), false);
            }
            else
            {
                DataRow[] rows = Channels.Select("P2131_3_56=" + instanceID);
                if (rows.Length == 0) throw new ArgumentException("lang_instance_not_found: " + instanceID);
                string module = rows[0]["P2131_5_116"].ToString();
                type = Type.GetType(module + ".Bll." + name.Replace('.', '+') + ", " + module + ".Bll", false);
            }
            if (type == null) throw new ArgumentException("lang_object_not_found: " + name);
            ConstructorInfo ctor = type.GetConstructor(new[] { typeof(int), typeof(string), typeof(bool), typeof(string) });
            try
            {
                if (ctor != null) return ctor.Invoke(new object[] { instanceID, lang, checkRight, "OleDb" });
                return Activator.CreateInstance(type, instanceID, lang, checkRight);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        #endregion

        #region paths

        public string MapPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return SiteRoot;
            return Path.Combine(SiteRoot, path.Replace('\\', '/').TrimStart('~', '/'));
        }

        /// <summary>Virtual folder of an instance's files, per language where one is given.</summary>
        public string GetDataPath(int instanceID, string lang)
        {
            return "/data/" + instanceID + "/" + (string.IsNullOrEmpty(lang) ? "" : lang + "/");
        }

        public string GetDataPath(int instanceID)
        {
            return GetDataPath(instanceID, null);
        }

        /// <summary>Virtual folder of a module's shared files.</summary>
        public string GetModulePath(string moduleNamespace)
        {
            return "/module/" + moduleNamespace + "/";
        }

        public string GetCachePath()
        {
            return "/cache/";
        }

        public string GetWebPath()
        {
            return "/";
        }

        public void MakeSureFolderExist(string folder)
        {
            Directory.CreateDirectory(folder);
        }

        public void DeleteFolder(string folder, bool recursive)
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, recursive);
        }

        #endregion

        #region user

        public Dictionary<string, string> User
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context != null && context.Session != null) return context.Session[UserKey] as Dictionary<string, string>;
                return _processUser;
            }
        }

        /// <summary>Signs a user in: ID, Name, RoleID, Namespace, HasSelfLimitation, IsLocked.</summary>
        public void Login(Dictionary<string, string> user, int minutes)
        {
            HttpContext context = HttpContext.Current;
            if (context != null && context.Session != null)
            {
                context.Session[UserKey] = user;
                if (minutes > 0) context.Session.Timeout = minutes;
            }
            else _processUser = user;
        }

        public void Logout()
        {
            HttpContext context = HttpContext.Current;
            if (context != null && context.Session != null) context.Session.Remove(UserKey);
            else _processUser = null;
        }

        public string GenerateRandomPassword(int length)
        {
            const string chars = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            byte[] bytes = new byte[length];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes) sb.Append(chars[b % chars.Length]);
            return sb.ToString();
        }

        #endregion

        #region site tables

        public DataTable Languages
        {
            get { return Query("SELECT * FROM O2131_4 ORDER BY P2131_4_67"); }
        }

        public DataTable Instances
        {
            get { return Query("SELECT * FROM O2131_3 ORDER BY P2131_3_56"); }
        }

        /// <summary>Each instance with its module (P2131_5_116 the module's namespace) and its channel's settings.</summary>
        public DataTable Channels
        {
            get
            {
                return Query("SELECT * FROM O2131_3 i INNER JOIN O2131_5 m ON m.P2131_5_115=i.P2131_3_59"
                    + " INNER JOIN O2131_9 c ON c.P2131_9_144=i.P2131_3_60 ORDER BY i.P2131_3_56");
            }
        }

        internal static DataTable Query(string sql, params object[] values)
        {
            using (SqliteConnection connection = Database.Open())
            {
                DataTable table = new DataTable();
                new OleDbDataAdapter(NewCommand(connection, sql, values)).Fill(table);
                return table;
            }
        }

        internal static int Execute(string sql, params object[] values)
        {
            using (SqliteConnection connection = Database.Open())
            {
                return NewCommand(connection, sql, values).ExecuteNonQuery();
            }
        }

        private static OleDbCommand NewCommand(SqliteConnection connection, string sql, object[] values)
        {
            OleDbCommand command = new OleDbCommand(connection);
            command.CommandText = sql;
            foreach (object value in values) command.Parameters.Add("@p", System.Data.OleDb.OleDbType.Variant).Value = value;
            return command;
        }

        #endregion

        #region text and images

        /// <summary>Stamps the site's watermark text in the image's lower right corner.</summary>
        public void AddWaterMark(string file, string lang)
        {
            byte[] original = File.ReadAllBytes(file);
            using (MemoryStream input = new MemoryStream(original))
            using (Image source = Image.FromStream(input))
            using (Bitmap image = new Bitmap(source))
            {
                ImageFormat format = source.RawFormat;
                using (Graphics g = Graphics.FromImage(image))
                using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(8, image.Height / 12f), GraphicsUnit.Pixel))
                using (Brush brush = new SolidBrush(Color.FromArgb(128, Color.White)))
                {
                    string text = HttpContext.Current != null ? HttpContext.Current.Request.Url.Host : "QuanoRen";
                    SizeF size = g.MeasureString(text, font);
                    g.DrawString(text, font, brush, image.Width - size.Width - 4, image.Height - size.Height - 4);
                }
                image.Save(file, format.Guid == ImageFormat.MemoryBmp.Guid ? ImageFormat.Png : format);
            }
        }

        /// <summary>Whether the text holds Arabic-script letters (Uyghur).</summary>
        public bool HasUyghurText(string text)
        {
            return text != null && Regex.IsMatch(text, @"[\u0600-\u06FF\uFB50-\uFDFF\uFE70-\uFEFF]");
        }

        private static readonly string UkyFrom = "ئابپتجچخدرزژسشغفقكگڭلمنھوۇۆۈۋېىي";
        private static readonly string[] UkyTo = { "", "a", "b", "p", "t", "j", "ch", "x", "d", "r", "z", "zh", "s", "sh", "gh", "f", "q", "k", "g", "ng", "l", "m", "n", "h", "o", "u", "ö", "ü", "w", "ë", "i", "y" };

        /// <summary>Transliterates Uyghur Arabic script; "UKY" is the Latin (Uyghur Kompyutér Yéziqi) form.</summary>
        public string Translate(string text, string lang, string to)
        {
            if (text == null || to != "UKY") return text;
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c == 'ە') { sb.Append('e'); continue; }
                int i = UkyFrom.IndexOf(c);
                sb.Append(i < 0 ? c.ToString() : UkyTo[i]);
            }
            return sb.ToString();
        }

        #endregion
    }
}
