/*
 * Stores per-instance picture-module settings in an XML document kept as instance.config under the
 * instance's data path. It also serves HTTP operations that read, change or upload into those
 * settings. The constructor loads that file, or creates and saves an empty configuration root when
 * the file is absent. Every later read and write works on the in-memory XmlDoc held by the base
 * class, and nothing reaches disk until Save runs. GetBasicSettings maps the BasicSettings child
 * elements to P2218_9_* keys with defaults, and SetBasicSettings writes them back. The three
 * upload methods, reached through NortefenUpload, work in two steps: they first rewrite the target
 * path, then on the last call they record it and save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Xml;
using QuanoRen;

namespace QuanoRen.PictureModule.Bll
{
    /// <summary>
    /// نۇسخا تەڭشەكلىرى
    /// </summary>

    public class InstanceConfig : XmlObjectBase, IInstanceConfig
    {

        /// <summary>
        /// Loads the XML during construction, so GetBasicSettings, SetBasicSettings and the upload
        /// methods always find a document that has a DocumentElement to hang BasicSettings on.
        /// </summary>
        public InstanceConfig(Int32 instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight)
        {
            // The folder is derived from both InstanceID and Lang, so each language of an instance
            // keeps its own instance.config. MakeSureFolderExist runs first so that either the
            // load or the initial save below finds the folder in place.
            String xmlPath = base.Manager.MapPath(base.Manager.GetDataPath(instanceID, this.Lang));
            base.Manager.MakeSureFolderExist(xmlPath);

            // The file name is appended straight to the mapped path, exactly as Save builds it.
            // Both places must agree, or a file written by Save would not be found here on the
            // next construction.
            String configFile = xmlPath + "instance.config";
            if (!File.Exists(configFile))
            {
                // A missing file yields a document whose only element is the empty configuration
                // root. It is saved at once so the file exists from the first construction on.
                // BasicSettings itself is added later by SetBasicSettings or by an upload.
                base.XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
                this.Save();
            }
            else
            {
                // An existing file is loaded as it is; if the file is not well-formed XML,
                // XmlDocument.Load throws and construction fails.
                base.XmlDoc.Load(configFile);
            }
        }

        /// <summary>
        /// تەقدىم قىلىنغان ئىجرا قىلىش مېتودى
        /// </summary>
        /// <param name="context">HTTP تەلەپنىڭ جەريان ئەھۋالى</param>

        public override object ExecuteService(System.Web.HttpContext context)
        {
            // SetBasicSettings is the only operation handled here and it produces no value, so the
            // method returns null whenever it does not throw.
            object returnObj = null;
            String operation = context.Request.QueryString["Operation"];

            // Each recognised form field that was posted is copied under its P2218_9_* key. A
            // field absent from the form leaves its setting untouched. A field posted empty
            // reaches SetBasicSettings as an empty string, which removes the stored element so
            // GetBasicSettings falls back to the default.
            if (operation == "SetBasicSettings")
            {
                Dictionary<String, String> values = new Dictionary<String, String>();
                String val = null;

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە FirstLetter بولسا
                //
                val = context.Request.Form["FirstLetter"];
                if (val != null)
                {
                    // The keys are the same names GetBasicSettings returns, so a form round-trips
                    // through both methods: FirstLetter is P2218_9_1, the six folders are
                    // P2218_9_11 to 16, the six sizes P2218_9_2 to 7, the three default thumbnails
                    // P2218_9_8 to 10, and the two comment flags P2218_9_342 and 343.
                    values["P2218_9_1"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PictureThumbnailFolder بولسا
                //
                val = context.Request.Form["PictureThumbnailFolder"];
                if (val != null)
                {
                    values["P2218_9_11"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PictureFolder بولسا
                //
                val = context.Request.Form["PictureFolder"];
                if (val != null)
                {
                    values["P2218_9_12"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە AlbumThumbnailFolder بولسا
                //
                val = context.Request.Form["AlbumThumbnailFolder"];
                if (val != null)
                {
                    values["P2218_9_13"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە AlbumPictureFolder بولسا
                //
                val = context.Request.Form["AlbumPictureFolder"];
                if (val != null)
                {
                    values["P2218_9_14"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PersonThumbnailFolder بولسا
                //
                val = context.Request.Form["PersonThumbnailFolder"];
                if (val != null)
                {
                    values["P2218_9_15"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PersonPictureFolder بولسا
                //
                val = context.Request.Form["PersonPictureFolder"];
                if (val != null)
                {
                    values["P2218_9_16"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PictureThumbnailWidth بولسا
                //
                val = context.Request.Form["PictureThumbnailWidth"];
                if (val != null)
                {
                    // Values are passed through as text; nothing on this path parses sizes as
                    // numbers or flags as booleans.
                    values["P2218_9_2"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PictureThumbnailHeight بولسا
                //
                val = context.Request.Form["PictureThumbnailHeight"];
                if (val != null)
                {
                    values["P2218_9_3"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە AlbumThumbnailWidth بولسا
                //
                val = context.Request.Form["AlbumThumbnailWidth"];
                if (val != null)
                {
                    values["P2218_9_4"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە AlbumThumbnailHeight بولسا
                //
                val = context.Request.Form["AlbumThumbnailHeight"];
                if (val != null)
                {
                    values["P2218_9_5"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PersonThumbnailWidth بولسا
                //
                val = context.Request.Form["PersonThumbnailWidth"];
                if (val != null)
                {
                    values["P2218_9_6"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PersonThumbnailHeight بولسا
                //
                val = context.Request.Form["PersonThumbnailHeight"];
                if (val != null)
                {
                    values["P2218_9_7"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PictureDefaultThumbnail بولسا
                //
                val = context.Request.Form["PictureDefaultThumbnail"];
                if (val != null)
                {
                    values["P2218_9_8"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە AlbumDefaultThumbnail بولسا
                //
                val = context.Request.Form["AlbumDefaultThumbnail"];
                if (val != null)
                {
                    values["P2218_9_9"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە PersonDefaultThumbnail بولسا
                //
                val = context.Request.Form["PersonDefaultThumbnail"];
                if (val != null)
                {
                    values["P2218_9_10"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە EnableComment بولسا
                //
                val = context.Request.Form["EnableComment"];
                if (val != null)
                {
                    values["P2218_9_342"] = val;
                }

                //
                //ئىگەر POST قىلىنغان سانلىق مەلۇماتلار ئىچىدە CheckComment بولسا
                //
                val = context.Request.Form["CheckComment"];
                if (val != null)
                {
                    values["P2218_9_343"] = val;
                }


                // SetBasicSettings changes only the in-memory document, so Save must follow for
                // the change to persist. If the right check inside SetBasicSettings throws, Save
                // is never reached and the file stays as it was.
                this.SetBasicSettings(values);
                this.Save();
            }
            else
            {
                // Any other Operation value, including a missing one, is rejected with this
                // message key before anything is changed.
                throw new Exception("lang_header_param");
            }
            return returnObj;
        }

        /// <summary>
        /// قۇر ھۆججەتنى يۈكلەش
        /// </summary>
        /// <param name="fieldName">پەقەت مۇقۇم مەزمۇندىكىلا ئىشلىتىلىدۇ</param>
        /// <param name="uploadFile">يۈكلەنگەن ھۆججەتنىڭ نەشرى</param>
        /// <param name="isLast">بۇ يۈكلەش كىرمە پارامېتىردىكى يۈكلەشنىڭ ئاخېرقى قېتىمى</param>

        public override void NortefenUpload(String fieldName, ref String uploadFile, bool isLast)
        {
            // Dispatches by the Operation query value of the current request, so this must run
            // inside an HTTP request. Each target method is called both for the non-last and the
            // last upload step and decides from isLast what to do. The same ref is forwarded, so a
            // path rewritten by the target is seen by the caller.
            String operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadPictureDefaultThumbnail")
            {
                this.UploadPictureDefaultThumbnail(fieldName, ref uploadFile, isLast);
            }
            else if (operation == "UploadAlbumDefaultThumbnail")
            {
                this.UploadAlbumDefaultThumbnail(fieldName, ref uploadFile, isLast);
            }
            else if (operation == "UploadPersonDefaultThumbnail")
            {
                this.UploadPersonDefaultThumbnail(fieldName, ref uploadFile, isLast);
            }
            else
            {
                // Unknown operations throw before uploadFile is rewritten or any setting is
                // stored.
                throw new Exception("lang_header_param");
            }
        }

        /// <summary>
        /// اساسىي تەڭشەكلەرنى ئالىدۇ
        /// </summary>
        /// <returns>سۆزلۈك جەدۋەل</returns>

        public Dictionary<String, String> GetBasicSettings()
        {
            // With CheckRight off the right check is skipped entirely; otherwise the
            // GetBasicSettings right is checked with Guid.Empty instead of a record guid.
            if (base.CheckRight)
            {
                base.ValidateRight("GetBasicSettings", Guid.Empty);
            }

            Dictionary<String, String> items = new Dictionary<String, String>();

            // The // query finds BasicSettings anywhere in the document, while SetBasicSettings
            // and the uploads only ever create it directly under the root.
            XmlNode bsNode = base.XmlDoc.SelectSingleNode("//BasicSettings");
            // Without a BasicSettings element every key gets its default: folders under the
            // instance data path, thumbnail widths of 100 and heights of 90, an empty FirstLetter
            // and empty default thumbnails, EnableComment true and CheckComment false. The else
            // branch applies the same defaults to each missing element, so the returned dictionary
            // always holds all 18 keys.
            if (bsNode == null)
            {
                items["P2218_9_1"] = String.Empty;
                // The data path is asked for with a null language here, unlike the path of
                // instance.config itself. Example: if GetDataPath returned ~/data/1/, the picture
                // thumbnail folder would be ~/data/1/picture/small/.
                items["P2218_9_11"] = this.Manager.GetDataPath(this.InstanceID, null) + "picture/small/";
                items["P2218_9_12"] = this.Manager.GetDataPath(this.InstanceID, null) + "picture/big/";
                items["P2218_9_13"] = this.Manager.GetDataPath(this.InstanceID, null) + "album/small/";
                items["P2218_9_14"] = this.Manager.GetDataPath(this.InstanceID, null) + "album/big/";
                items["P2218_9_15"] = this.Manager.GetDataPath(this.InstanceID, null) + "person/small/";
                items["P2218_9_16"] = this.Manager.GetDataPath(this.InstanceID, null) + "person/big/";
                items["P2218_9_2"] = "100";
                items["P2218_9_3"] = "90";
                items["P2218_9_4"] = "100";
                items["P2218_9_5"] = "90";
                items["P2218_9_6"] = "100";
                items["P2218_9_7"] = "90";
                items["P2218_9_8"] = String.Empty;
                items["P2218_9_9"] = String.Empty;
                items["P2218_9_10"] = String.Empty;
                items["P2218_9_342"] = "true";
                items["P2218_9_343"] = "false";
            }
            else
            {
                // Each element is read separately, so a partly filled BasicSettings mixes stored
                // values with defaults. A stored element's InnerText is returned as it is, even
                // when it is not a valid number or boolean.
                XmlNode node = null;

                node = bsNode.SelectSingleNode("FirstLetter");
                if (node == null)
                {
                    items["P2218_9_1"] = String.Empty;
                }
                else
                {
                    items["P2218_9_1"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("PictureThumbnailFolder");
                if (node == null)
                {
                    items["P2218_9_11"] = this.Manager.GetDataPath(this.InstanceID, null) + "picture/small/";
                }
                else
                {
                    items["P2218_9_11"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("PictureFolder");
                if (node == null)
                {
                    items["P2218_9_12"] = this.Manager.GetDataPath(this.InstanceID, null) + "picture/big/";
                }
                else
                {
                    items["P2218_9_12"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("AlbumThumbnailFolder");
                if (node == null)
                {
                    items["P2218_9_13"] = this.Manager.GetDataPath(this.InstanceID, null) + "album/small/";
                }
                else
                {
                    items["P2218_9_13"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("AlbumPictureFolder");
                if (node == null)
                {
                    items["P2218_9_14"] = this.Manager.GetDataPath(this.InstanceID, null) + "album/big/";
                }
                else
                {
                    items["P2218_9_14"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("PersonThumbnailFolder");
                if (node == null)
                {
                    items["P2218_9_15"] = this.Manager.GetDataPath(this.InstanceID, null) + "person/small/";
                }
                else
                {
                    items["P2218_9_15"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("PersonPictureFolder");
                if (node == null)
                {
                    items["P2218_9_16"] = this.Manager.GetDataPath(this.InstanceID, null) + "person/big/";
                }
                else
                {
                    items["P2218_9_16"] = node.InnerText;
                }

                // Sizes stay strings in the dictionary; a caller that needs a number must parse
                // them itself.
                node = bsNode.SelectSingleNode("PictureThumbnailWidth");
                if (node == null)
                {
                    items["P2218_9_2"] = "100";
                }
                else
                {
                    items["P2218_9_2"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("PictureThumbnailHeight");
                if (node == null)
                {
                    items["P2218_9_3"] = "90";
                }
                else
                {
                    items["P2218_9_3"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("AlbumThumbnailWidth");
                if (node == null)
                {
                    items["P2218_9_4"] = "100";
                }
                else
                {
                    items["P2218_9_4"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("AlbumThumbnailHeight");
                if (node == null)
                {
                    items["P2218_9_5"] = "90";
                }
                else
                {
                    items["P2218_9_5"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("PersonThumbnailWidth");
                if (node == null)
                {
                    items["P2218_9_6"] = "100";
                }
                else
                {
                    items["P2218_9_6"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("PersonThumbnailHeight");
                if (node == null)
                {
                    items["P2218_9_7"] = "90";
                }
                else
                {
                    items["P2218_9_7"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("PictureDefaultThumbnail");
                if (node == null)
                {
                    items["P2218_9_8"] = String.Empty;
                }
                else
                {
                    items["P2218_9_8"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("AlbumDefaultThumbnail");
                if (node == null)
                {
                    items["P2218_9_9"] = String.Empty;
                }
                else
                {
                    items["P2218_9_9"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("PersonDefaultThumbnail");
                if (node == null)
                {
                    items["P2218_9_10"] = String.Empty;
                }
                else
                {
                    items["P2218_9_10"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("EnableComment");
                if (node == null)
                {
                    items["P2218_9_342"] = "true";
                }
                else
                {
                    items["P2218_9_342"] = node.InnerText;
                }

                node = bsNode.SelectSingleNode("CheckComment");
                if (node == null)
                {
                    items["P2218_9_343"] = "false";
                }
                else
                {
                    items["P2218_9_343"] = node.InnerText;
                }
            }


            return items;
        }

        /// <summary>
        /// اساسىي تەڭشەكلەرنى تەڭشەيدۇ
        /// </summary>
        /// <param name="value">سۆزلۈك جەدۋەل</param>

        public void SetBasicSettings(Dictionary<String, String> value)
        {
            // Requires the SetBasicSettings right when CheckRight is set. Only the in-memory
            // document changes; a caller must call Save to persist it, as ExecuteService does.
            if (base.CheckRight)
            {
                base.ValidateRight("SetBasicSettings", Guid.Empty);
            }

            XmlNode node = null;
            // BasicSettings is created under the document root when missing, so the first call on
            // a fresh file builds it. This relies on the constructor having loaded a document with
            // a DocumentElement.
            XmlNode root = base.XmlDoc.SelectSingleNode("//BasicSettings");
            if (root == null)
            {
                root = base.XmlDoc.CreateElement("BasicSettings");
                base.XmlDoc.DocumentElement.AppendChild(root);
            }

            // Every block follows one pattern. A key absent from value is skipped; a present key
            // first gets its element created if needed, then either has it removed for a null or
            // empty value or has the text stored. Example: {P2218_9_2: "120", P2218_9_3: ""}
            // writes PictureThumbnailWidth as 120 and removes PictureThumbnailHeight, so
            // GetBasicSettings then reports 120 and the default 90.
            if (value.ContainsKey("P2218_9_1"))
            {
                node = root.SelectSingleNode("FirstLetter");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("FirstLetter");
                    root.AppendChild(node);
                }
                // Because the element is created before this test, an empty value always ends with
                // no element, whether or not one existed before the call.
                if (String.IsNullOrEmpty(value["P2218_9_1"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_1"];
                }
            }

            if (value.ContainsKey("P2218_9_11"))
            {
                node = root.SelectSingleNode("PictureThumbnailFolder");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("PictureThumbnailFolder");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_11"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_11"];
                }
            }

            if (value.ContainsKey("P2218_9_12"))
            {
                node = root.SelectSingleNode("PictureFolder");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("PictureFolder");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_12"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_12"];
                }
            }

            if (value.ContainsKey("P2218_9_13"))
            {
                node = root.SelectSingleNode("AlbumThumbnailFolder");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("AlbumThumbnailFolder");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_13"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_13"];
                }
            }

            if (value.ContainsKey("P2218_9_14"))
            {
                node = root.SelectSingleNode("AlbumPictureFolder");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("AlbumPictureFolder");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_14"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_14"];
                }
            }

            if (value.ContainsKey("P2218_9_15"))
            {
                node = root.SelectSingleNode("PersonThumbnailFolder");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("PersonThumbnailFolder");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_15"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_15"];
                }
            }

            if (value.ContainsKey("P2218_9_16"))
            {
                node = root.SelectSingleNode("PersonPictureFolder");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("PersonPictureFolder");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_16"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_16"];
                }
            }

            // The size keys are stored as the given text without any range or number check.
            if (value.ContainsKey("P2218_9_2"))
            {
                node = root.SelectSingleNode("PictureThumbnailWidth");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("PictureThumbnailWidth");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_2"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_2"];
                }
            }

            if (value.ContainsKey("P2218_9_3"))
            {
                node = root.SelectSingleNode("PictureThumbnailHeight");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("PictureThumbnailHeight");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_3"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_3"];
                }
            }

            if (value.ContainsKey("P2218_9_4"))
            {
                node = root.SelectSingleNode("AlbumThumbnailWidth");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("AlbumThumbnailWidth");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_4"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_4"];
                }
            }

            if (value.ContainsKey("P2218_9_5"))
            {
                node = root.SelectSingleNode("AlbumThumbnailHeight");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("AlbumThumbnailHeight");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_5"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_5"];
                }
            }

            if (value.ContainsKey("P2218_9_6"))
            {
                node = root.SelectSingleNode("PersonThumbnailWidth");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("PersonThumbnailWidth");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_6"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_6"];
                }
            }

            if (value.ContainsKey("P2218_9_7"))
            {
                node = root.SelectSingleNode("PersonThumbnailHeight");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("PersonThumbnailHeight");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_7"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_7"];
                }
            }

            if (value.ContainsKey("P2218_9_8"))
            {
                node = root.SelectSingleNode("PictureDefaultThumbnail");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("PictureDefaultThumbnail");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_8"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_8"];
                }
            }

            if (value.ContainsKey("P2218_9_9"))
            {
                node = root.SelectSingleNode("AlbumDefaultThumbnail");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("AlbumDefaultThumbnail");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_9"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_9"];
                }
            }

            if (value.ContainsKey("P2218_9_10"))
            {
                node = root.SelectSingleNode("PersonDefaultThumbnail");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("PersonDefaultThumbnail");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_10"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_10"];
                }
            }

            // The comment flags follow the same rule: an empty value removes the element, and
            // GetBasicSettings then reports EnableComment as true and CheckComment as false.
            if (value.ContainsKey("P2218_9_342"))
            {
                node = root.SelectSingleNode("EnableComment");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("EnableComment");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_342"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_342"];
                }
            }

            if (value.ContainsKey("P2218_9_343"))
            {
                node = root.SelectSingleNode("CheckComment");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("CheckComment");
                    root.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P2218_9_343"]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P2218_9_343"];
                }
            }
        }

        /// <summary>
        /// سۈرەتنىڭ سىرتقى قىياپىتىنى يۈكلەش
        /// </summary>
        /// <param name="fieldName">پەقەت مۇقۇم مەزمۇندىكىلا ئىشلىتىلىدۇ</param>
        /// <param name="uploadFile">يۈكلەنگەن سۈرەت ھۆججەتنىڭ نەشرى</param>
        /// <param name="isLast">بۇ يۈكلەش كىرمە پارامېتىردىكى يۈكلەشنىڭ ئاخېرقى قېتىمى</param>

        public void UploadPictureDefaultThumbnail(String fieldName, ref String uploadFile, bool isLast)
        {
            // The upload runs in two calls. With isLast false the method only computes where the
            // file goes and rewrites uploadFile through ref. With isLast true it records the final
            // uploadFile under PictureDefaultThumbnail and saves.
            if (base.CheckRight)
            {
                base.ValidateRight("UploadPictureDefaultThumbnail", Guid.Empty);
            }

            //يۈكلىمەكچى بولغان ھۆججەت تولۇق يول ئىسمىغا ئايلاندۇرۇلىدۇ

            if (!isLast)
            {
                // The target folder comes from the current PictureThumbnailFolder setting, or its
                // default when unset. TrimEnd plus one slash leaves exactly one trailing slash:
                // both picture/small// and picture/small become picture/small/.
                Dictionary<String, String> items = this.GetBasicSettings();
                String serverPath = items["P2218_9_11"].ToString().TrimEnd('/') + "/";
                // The folder is created before the rewritten path is handed back, so the upload
                // can be written into it.
                base.Manager.MakeSureFolderExist(base.Manager.MapPath(serverPath));

                // Convert.ToBoolean treats a missing query value as false and throws
                // FormatException for text other than true or false in any letter case.
                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    // System naming keeps only the original extension: uploading photo.PNG gives
                    // the folder path plus default.PNG, so a later upload with the same extension
                    // gets the same name.
                    uploadFile = serverPath + "default" + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Otherwise the client file name is kept without its directory, after
                    // GetThumbnailFileName has checked it for an image extension.
                    uploadFile = serverPath + GetThumbnailFileName(uploadFile);
                }
                return;
            }

            // On the final call the BasicSettings and PictureDefaultThumbnail elements are created
            // if missing. The path held in uploadFile is stored, and the document is saved at
            // once, unlike SetBasicSettings.
            XmlNode bsNode = base.XmlDoc.SelectSingleNode("//BasicSettings");
            if (bsNode == null)
            {
                bsNode = base.XmlDoc.CreateElement("BasicSettings");
                base.XmlDoc.DocumentElement.AppendChild(bsNode);
            }

            XmlNode defaultNode = bsNode.SelectSingleNode("PictureDefaultThumbnail");
            if (defaultNode == null)
            {
                defaultNode = base.XmlDoc.CreateElement("PictureDefaultThumbnail");
                bsNode.AppendChild(defaultNode);
            }
            // Whatever string uploadFile holds at this point becomes the stored default thumbnail;
            // it is normally the path produced by the earlier non-last call.
            defaultNode.InnerText = uploadFile;
            this.Save();
        }

        /// <summary>
        /// سۈرەت توپىنىڭ سىرتقى قىياپىتىنى يۈكلەش
        /// </summary>
        /// <param name="fieldName">پەقەت مۇقۇم مەزمۇندىكىلا ئىشلىتىلىدۇ</param>
        /// <param name="uploadFile">يۈكلەنگەن سۈرەت توپى ھۆججەتنىڭ نەشرى</param>
        /// <param name="isLast">بۇ يۈكلەش كىرمە پارامېتىردىكى يۈكلەشنىڭ ئاخېرقى قېتىمى</param>

        public void UploadAlbumDefaultThumbnail(String fieldName, ref String uploadFile, bool isLast)
        {
            // Same two-step flow as UploadPictureDefaultThumbnail, with its own right name. The
            // folder here is AlbumThumbnailFolder and the result is stored under
            // AlbumDefaultThumbnail.
            if (base.CheckRight)
            {
                base.ValidateRight("UploadAlbumDefaultThumbnail", Guid.Empty);
            }

            //يۈكلىمەكچى بولغان ھۆججەت تولۇق يول ئىسمىغا ئايلاندۇرۇلىدۇ

            if (!isLast)
            {
                Dictionary<String, String> items = this.GetBasicSettings();
                // P2218_9_13 is the album thumbnail folder, by default album/small/ under the data
                // path; the trailing slash is normalised as for pictures.
                String serverPath = items["P2218_9_13"].ToString().TrimEnd('/') + "/";
                base.Manager.MakeSureFolderExist(base.Manager.MapPath(serverPath));

                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = serverPath + "default" + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = serverPath + GetThumbnailFileName(uploadFile);
                }
                return;
            }

            XmlNode bsNode = base.XmlDoc.SelectSingleNode("//BasicSettings");
            if (bsNode == null)
            {
                bsNode = base.XmlDoc.CreateElement("BasicSettings");
                base.XmlDoc.DocumentElement.AppendChild(bsNode);
            }

            XmlNode defaultNode = bsNode.SelectSingleNode("AlbumDefaultThumbnail");
            if (defaultNode == null)
            {
                defaultNode = base.XmlDoc.CreateElement("AlbumDefaultThumbnail");
                bsNode.AppendChild(defaultNode);
            }
            defaultNode.InnerText = uploadFile;
            this.Save();
        }

        /// <summary>
        /// شەخسنىڭ سىرتقى قىياپىتىنى يۈكلەش
        /// </summary>
        /// <param name="fieldName">پەقەت مۇقۇم مەزمۇندىكىلا ئىشلىتىلىدۇ</param>
        /// <param name="uploadFile">يۈكلەنگەن شەخس ھۆججىتىنىڭ نەشرى</param>
        /// <param name="isLast">بۇ يۈكلەش كىرمە پارامېتىردىكى يۈكلەشنىڭ ئاخېرقى قېتىمى</param>

        public void UploadPersonDefaultThumbnail(String fieldName, ref String uploadFile, bool isLast)
        {
            // Same two-step flow as UploadPictureDefaultThumbnail, with its own right name. The
            // folder here is PersonThumbnailFolder and the result is stored under
            // PersonDefaultThumbnail.
            if (base.CheckRight)
            {
                base.ValidateRight("UploadPersonDefaultThumbnail", Guid.Empty);
            }

            //يۈكلىمەكچى بولغان ھۆججەت تولۇق يول ئىسمىغا ئايلاندۇرۇلىدۇ

            if (!isLast)
            {
                Dictionary<String, String> items = this.GetBasicSettings();
                // P2218_9_15 is the person thumbnail folder, by default person/small/ under the
                // data path.
                String serverPath = items["P2218_9_15"].ToString().TrimEnd('/') + "/";
                base.Manager.MakeSureFolderExist(base.Manager.MapPath(serverPath));

                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = serverPath + "default" + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = serverPath + GetThumbnailFileName(uploadFile);
                }
                return;
            }

            XmlNode bsNode = base.XmlDoc.SelectSingleNode("//BasicSettings");
            if (bsNode == null)
            {
                bsNode = base.XmlDoc.CreateElement("BasicSettings");
                base.XmlDoc.DocumentElement.AppendChild(bsNode);
            }

            XmlNode defaultNode = bsNode.SelectSingleNode("PersonDefaultThumbnail");
            if (defaultNode == null)
            {
                defaultNode = base.XmlDoc.CreateElement("PersonDefaultThumbnail");
                bsNode.AppendChild(defaultNode);
            }
            defaultNode.InnerText = uploadFile;
            this.Save();
        }

        /// <summary>
        /// Returns the file name without its directory after checking the extension
        /// case-insensitively against jpg, jpeg, gif, png and bmp. Example: uploads/Cat.JPG gives
        /// Cat.JPG, since only the comparison is lowercased. notes.txt, or a name with no extension
        /// at all, throws.
        /// </summary>
        private static String GetThumbnailFileName(String uploadFile)
        {
            String fileName = Path.GetFileName(uploadFile);
            String extension = Path.GetExtension(fileName).ToLowerInvariant();
            if (extension != ".jpg" && extension != ".jpeg" && extension != ".gif" && extension != ".png" && extension != ".bmp")
            {
                throw new Exception("lang_header_param");
            }
            return fileName;
        }

        /// <summary>
        /// ھۆججەتنى ساقلاش
        /// </summary>

        public void Save()
        {
            // Rebuilds the same path as the constructor from InstanceID and Lang and overwrites
            // instance.config with the whole in-memory document. The folder is ensured again
            // before writing.
            String xmlPath = base.Manager.MapPath(base.Manager.GetDataPath(this.InstanceID, this.Lang));
            base.Manager.MakeSureFolderExist(xmlPath);
            base.XmlDoc.Save(xmlPath + "instance.config");
        }

    }
}
