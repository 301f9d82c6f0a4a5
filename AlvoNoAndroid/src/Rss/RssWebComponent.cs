/*
 * Renders a syndicated feed file as an HTML page in a web view. SetFile reads the file into Text,
 * parses it as XML and runs it through an XSLT stylesheet. The stylesheet combines fixed CSS with
 * per-item title, description and date blocks that the show flags select. The output has its
 * entities decoded and is loaded with JavaScript turned off. The compiled transform is built on
 * first use and cached, so the show flags only shape the output if they are set before the first
 * conversion.
 */
using ZalvaTro.Download.Parsers;
using Microsoft.Xna.Framework;
using System;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using RENRORIX;
using RENRORIX.ContentItem;
using Common;
using RENRORIX.Contracts;

namespace AlvoNo.Rss
{
    public class RssWebComponent : WebComponent
    {
        protected string _Fontname;
        public float FontSize;
        public float FontPointSize;
        
        /// <summary>
        /// disable-output-escaping lets HTML in the feed's titles and descriptions pass through as
        /// markup rather than as escaped text.
        /// </summary>
        string _TitleDiv = @"<DIV class=""PostTitle""><xsl:value-of select=""title"" disable-output-escaping=""yes""/></DIV>";
        string _DateDiv = @"<DIV class=""PostDate"">Published on: <xsl:value-of select=""pubDate"" /></DIV>";
        string _PostContent = @"<DIV class=""PostContent""><xsl:value-of select=""description"" disable-output-escaping=""yes""/></DIV>";
        /// <summary>
        /// CSS rules that are placed inside the page's style element.
        /// </summary>
        string _RssHeaderStyle = @".RssHeader { font-size:24pt; font-weight:bold;}";
        string _PostTitleStyle = @" .PostTitle { font-size:16pt; font-weight:bold; }";
        string _BodyStyle = @" BODY { font-family: verdana, arial, helvetica, sans-serif; font-size: 12pt; color: #000000; bgcolor: #FFFFFF} ";
        
        /// <summary>
        /// Returns an empty string when its flag is off, which removes the block from each item's
        /// output.
        /// </summary>
        private string DivPostTitle
        {
            get {
                string retval = String.Empty;
                if (ShowTitleRss) {
                    retval = _TitleDiv;
                }
                return retval;
            }
        }
        
        private string DivPostDate
        {
            get
            {
                string retval = String.Empty;
                if (ShowPublicationDateRss)
                {
                    retval = _DateDiv;
                }
                return retval;
            }
        }
        
        private string DivPostContent
        {
            get
            {
                string retval = String.Empty;
                if (ShowDescriptionRss)
                {
                    retval = _PostContent;
                }
                return retval;
            }
        }
        
        /// <summary>
        /// The template only matches a document whose root is rss with a channel child. Channel
        /// images float right in the header, and each item shows its title, description and date in
        /// that order.
        /// </summary>
        private string DefaultRssTransform
        {
            get {
                string retval = String.Empty;
                try {
                    retval = @"<?xml version=""1.0"" ?><xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"" xmlns:dc=""http://purl.org/dc/elements/1.1/"" xmlns:content=""http://purl.org/rss/1.0/modules/content/"" xmlns:ms=""urn:schemas-microsoft-com:xslt"" xmlns:dt=""urn:schemas-microsoft-com:datatypes""><xsl:template match=""/rss/channel""><HTML><HEAD><TITLE><xsl:value-of select=""title""/></TITLE><style type=""text/css"">" + _RssHeaderStyle + _PostTitleStyle + _BodyStyle+ "a:link { text-decoration: none; color: #000000; }" + "a:visited { text-decoration: none; color: #000000 }"
                                + @"a:hover { text-decoration: none; color: #000000 }</style></HEAD><BODY bgcolor=""white"" scroll=""no""><DIV class=""RssHeader"" ><xsl:for-each select=""image""><xsl:element name=""IMG""><xsl:attribute name=""src""><xsl:value-of select=""url""/></xsl:attribute><xsl:attribute name=""style"">float:right;</xsl:attribute></xsl:element></xsl:for-each><xsl:value-of select=""title"" disable-output-escaping=""yes""/></DIV><BR/><xsl:for-each select=""item"">" + DivPostTitle + DivPostContent + DivPostDate + @"<BR/><BR/></xsl:for-each></BODY></HTML></xsl:template></xsl:stylesheet>";
                }
                catch (Exception ex) {
                    _Log.Error(ex);
                }
                return retval;
            }
        }

        public string Text {
            get {
                return _SyndicatedText;
            }
            set {
                // The status depends on the previous text: 2 when it was empty, 3 when existing
                // text is replaced.
                if (String.IsNullOrEmpty(_SyndicatedText))
                    StatusCode = 2;
                else {
                    StatusCode = 3;
                }
                _SyndicatedText = value;
            }
        }

        public bool AutoShrink { get; set; } = true;

        public CenterMode TextCenterMode {
            get {return _TextCenterMode;}
            set{
                // Maps each requested mode onto None, CenterXY or AlignYCenter. For example,
                // CenterX becomes None, AlignYCenterScroll becomes AlignYCenter, and any unlisted
                // mode becomes CenterXY.
                switch(value){
                    case CenterMode.None:
                        _TextCenterMode = value;
                        break;
                    case CenterMode.CenterX:
                        _TextCenterMode = CenterMode.None;
                        break;
                    case CenterMode.CenterY:
                        _TextCenterMode = CenterMode.None;
                        break;
                    case CenterMode.CenterXY:
                        _TextCenterMode = value;
                        break;
                    case CenterMode.AlignYCenterX:
                        _TextCenterMode = CenterMode.CenterXY;
                        break;
                    case CenterMode.AlignYCenterXY:
                        _TextCenterMode = CenterMode.CenterXY;
                        break;
                    case CenterMode.AlignYCenter:
                        _TextCenterMode = value;
                        break;
                    case CenterMode.AlignYCenterScroll:
                        _TextCenterMode = CenterMode.AlignYCenter;
                        break;
                    case CenterMode.AlignYCenterScrollRepeat:
                        _TextCenterMode = CenterMode.AlignYCenter;
                        break;
                    default:
                        _TextCenterMode = CenterMode.CenterXY;
                        break;
                }
            }
        }

        public bool WrapText {
            get {
                return _WrapText;
            }
            set {
                _WrapText = value;
            }
        }

        public string Font {
            get {
                return _Fontname;
            }
            set {
                _Fontname = value;
            }
        }

        /// <summary>
        /// Whether or not to show the description text for the RSS player.
        /// </summary>
        public bool ShowDescriptionRss {get;set;}
        /// <summary>
        /// Whether or not to show the title of each RSS item being played.
        /// </summary>
        public bool ShowTitleRss {
            get;
            set;
        } = true;
        /// <summary>
        /// Whether or not to show the publication date of the RSS feed.
        /// </summary>
        public bool ShowPublicationDateRss {get;set;}
        public string SyndicatedDateFormatRss { get; set; } = string.Empty;





        protected string _SyndicatedText = String.Empty;

        private CenterMode _TextCenterMode = CenterMode.CenterXY;

        protected Vector2 _FontScale = Vector2.One;

        protected bool _WrapText = true;

        /// <summary>
        /// Constructor for Text Player.
        /// </summary>
        /// <param name="parentScreen">The screen it's being played on.</param>
        public RssWebComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel) {
		}

        /// <summary>
        /// Resets the position and size of the player, sets Done to false
        /// and sets the Text equal to the contents of a file..
        /// </summary>
        /// <remarks>Assumes syndicated feed file is UTF-8</remarks>
        /// <param name="filename">Location of the file on disk</param>
        /// <returns>0 indicates success</returns>
        public override int SetFile(string filename) {
            // A read failure is logged but does not stop conversion. The XML is then loaded from
            // whatever Text already holds. An empty Text makes LoadXml throw, and the outer catch
            // then leaves -1.
            int retval = -1;
            try {
                CreateWebPlayer();
                ResetVideoPositionAndSize();

                try {
                    if (System.IO.File.Exists(filename)) {
                        // Going through the Text setter also updates StatusCode.
                        Text = System.IO.File.ReadAllText(filename);
                        retval = 0;
                    }
                }
                catch (Exception ex) {
                    string errormessage = String.Format("Unable to read syndicated feed file: {0}.  Exception is {1}", filename, ex.Message);
                    _Log.Error(errormessage, ex);
                    _Done = true;
                }

                // Convert RSS.
                var xmlDoc = new XmlDocument();
                // A null resolver keeps external resources referenced by the feed from being
                // fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(Text);
                // Entities are decoded across the whole generated HTML after the transform.
                String rssText = WebUtility.HtmlDecode(TextFromFeed(xmlDoc));

                // With an empty result or no web view nothing is loaded, but 0 is still returned.
                if (!String.IsNullOrEmpty(rssText) && _WebView != null){
                    // The page carries the feed's own markup, so no script in it may run.
                    _WebView.Settings.JavaScriptEnabled = false;
                    _WebView.LoadData(rssText,"text/html","UTF-8");
                    // Records when the content started and sets status 3.
                    _ActualContentStartTime = _Engine.CurrentGameTime.TotalGameTime;
                    _Done = false;
                    _StatusCode = 3;
                }
                retval = 0;
                return retval;
            }
            catch (Exception ex) {
                _Log.Debug(String.Format("Web Player was unable or unwilling to Load syndicated feed file: {0}", filename), ex);
                _Done = true;
            }
            return retval;

        }

        protected string TextFromFeed(XmlDocument xmlDoc) {
            var sb = new StringBuilder();
            // The writer is disposed before the builder is read, so all transform output has been
            // flushed.
            using (var writer = XmlWriter.Create(sb)) {
                DefaultTransform.Transform(xmlDoc, writer);
            }
            return sb.ToString();
        }

        private XslCompiledTransform _DefaultTransform;

        /// <summary>
        /// Built on first access from DefaultRssTransform, loaded with XmlDataParser's XSLT
        /// settings and resolver, then reused by every later conversion.
        /// </summary>
        private XslCompiledTransform DefaultTransform {
            get {
                if (_DefaultTransform == null) {
                    using (var xmlStringReader = new System.IO.StringReader(DefaultRssTransform)) {
                        var xslCompiledTransform = new XslCompiledTransform();
                        using (XmlReader reader = XmlReader.Create(xmlStringReader)) {
                            xslCompiledTransform.Load(reader, XmlDataParser.CreateXsltSettings(), XmlDataParser.CreateStylesheetResolver());
                        }

                        _DefaultTransform = xslCompiledTransform;
                    }
                }
                return _DefaultTransform;
            }
        }
    }
}
