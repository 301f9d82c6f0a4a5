/*
 * Hosts one display component and swaps it for another kind whenever live data changes what the
 * region should show. UpdateLiveDataInformation drives the path: GetContentType decides a type and
 * a source from category fields, text converters, content references or URL typing.
 * DetermineShimFromContentType then either keeps and resets the current shim, or builds a new one
 * in SwitchToDifferentShim, and forwards the item or text to it. Geometry and appearance
 * properties forward to that shim, while Update finishes work deferred by downloads, shim
 * callbacks and font changes. Status reports from the shim become proof-of-play records, and Draw
 * adds an optional border and background.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Timers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using RENRORIX;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;

using Common.Component;
using Common.DataManagement;
using Common.Engine;

using CommonShared;

using ContentManager.DataModel;

using ZalvaTro.Download;

using CM = ContentManager.DataModel;
using AlvoNo.Behaviors;

namespace AlvoNo.LiveData
{
    /// <summary>
    /// The HybridShim component provides a container for one of the various shims:
    /// Video (VideoShim)
    /// Image (ImageShim)
    /// Text (TickerShim, TextShim)
    /// Url (UrlShim)
    /// Clock (ClockShim)
    /// NULL (NullShim)
    /// 
    /// The specific shim is determined based on the property value of the Url or Text field or a Syndicated or Content object
    /// and its value received in a LiveData notification.
    /// 
    /// Text, if received will result in a TextShim or TickerShim (dependent on the content feed)
    /// Video, Image, Syndicated or Content will result in a VideoShim, ImageShim or TickerShim, respectively
    /// An empty text value will result in loading a NullShim (no content)
    /// </summary>
    public class HybridShim : ScreenComponent, IContentShim
    {
        #region Members
        /// <summary>
        /// Schedule entry for the current _Content, looked up in UpdateLiveDataInformation.
        /// StatusUpdateHandler takes the content id, name, region and template for proof-of-play
        /// from it, and logs nothing while it is null.
        /// </summary>
        private ContentManager.DataModel.ScheduledContent _ScheduledContent;
        /// <summary>
        /// Content id last written by StatusUpdateHandler. The end-of-item logs in
        /// UpdateLiveDataInformation and Dispose use this value, so it stays Guid.Empty until a
        /// wrapped shim has reported a status.
        /// </summary>
        private Guid _ContentId;
        /// <summary>
        /// Content item currently shown. Its IsLogged flag decides whether proof-of-play end
        /// records are written and whether a newly built shim gets StatusUpdateHandler attached.
        /// </summary>
        private Content _Content;
        /// <summary>
        /// Pending download started by DetermineTypeFromAssetManager. Update polls its update
        /// event, switches the shim by the downloaded file's extension, then disposes and clears
        /// it.
        /// </summary>
        private IAssetTicket _AssetTicket;

        /// <summary>
        /// Frame settings filled by UpdateBorderAndBackground from the shim helper. Draw paints a
        /// border only when the thickness is above zero and the border color has nonzero alpha.
        /// </summary>
        protected Color _BackgroundColor = Color.Transparent;
        protected Color _BorderColor = Color.Transparent;
        protected int _BorderThickness = 0;

        /// <summary>
        /// Added to Depth for the background image component, and doubled for the drawn background
        /// rectangle, so both sit at a slightly different depth than the wrapped shim and the
        /// border, which use Depth itself.
        /// </summary>
        private float _BackgroundDepthOffset = 0.001f;
        /// <summary>
        /// The one live child component, starting as a NullShim. Geometry, visibility and
        /// appearance properties forward to it, and SwitchToDifferentShim disposes and replaces it
        /// when the content type changes.
        /// </summary>
        protected RENRORIX.ScreenComponent _WrappedShimComponent;
        /// <summary>
        /// Obtained with an 'as' cast in the constructor, so it is null when the engine's
        /// proof-of-play logger is of another type.
        /// </summary>
        protected RENRORIX.LogWriter_ProofOfPlay _ProofOfPlayLog;
        /// <summary>
        /// Set false at the start of DetermineShimFromContentType and true by
        /// SwitchToDifferentShim. When no switch happened, the existing shim's content is reset
        /// instead.
        /// </summary>
        protected bool _ShimSwitched;

        /// <summary>
        /// Image drawn from FreeFormItemData.BackgroundUrl. It is created lazily by
        /// CreateBackgroundImage the first time the Ticket setter receives a non-null ticket.
        /// </summary>
        protected RENRORIX.Component.ImageComponent _BackgroundComponent;
        /// <summary>
        /// URL text remembered by DetermineContentTypeByUrl, so that Update can pass it to the new
        /// shim once the asset download finishes.
        /// </summary>
        private string _OriginalUrlText = string.Empty;

        /// <summary>
        /// Background geometry held until the background image exists. CreateBackgroundImage copies
        /// these values in, and the setters push later changes to it directly.
        /// </summary>
        private Vector2 _BackgroundPos = Vector2.Zero;
        private int _BackgroundWidth = 1;
        private int _BackgroundHeight = 1;
        /// <summary>
        /// True when a border or a non-transparent background color is configured.
        /// SwitchToDifferentShim sets it true until UpdateBorderAndBackground recomputes it.
        /// </summary>
        private bool _DrawBorderAndBackground = true;

        protected ComponentCreationData _CreationData;
        /// <summary>
        /// Raised by OnFontDataChanged, so the frame refresh runs in the next Update instead of
        /// inside the helper's event.
        /// </summary>
        private bool _NeedToUpdateFrameAndBorders;
        /// <summary>
        /// Supplies font configuration, the last frame information and event-collection merging. It
        /// is unsubscribed, disposed and cleared in Dispose.
        /// </summary>
        internal ShimHelper _ShimHelper;
        /// <summary>
        /// Events collected while resolving the current content type. It starts as a fresh
        /// collection at each update, goes to the wrapped shim along with its new data, and is then
        /// set to null.
        /// </summary>
        protected IMCPSystemEventCollection _TypeEventCollection;

        /// <summary>
        /// Created on first use through Manager.
        /// </summary>
        protected BehaviorManager _BehaviorManager;
        #endregion

        #region Classes
        /// <summary>
        /// Pairs a resolved text with a resolved content item.
        /// </summary>
        public class ShimContentDataInfo
        {
            public string ResolvedText;
            public ContentManager.DataModel.Content ResolvedContent;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns null once Dispose has cleared _CreationData. Callers mostly use null-conditional
        /// access; IsCategorySource does not, so there a null resolver throws inside
        /// GetContentType's try and yields INVALID.
        /// </summary>
        private ZalvaTro.Download.ITextResolver _TextResolver
        {
            get { return _CreationData?.LocalTextResolver; }
        }

        /// <summary>
        /// Keys under which the background and frame event registrations are stored in ECHelper;
        /// Dispose removes both.
        /// </summary>
        public const string BackgroundVariableField = "BackgroundVariableField";
        public const string FrameVariableField = "FrameVariableField";

        #endregion

        #region Constructor
        /// <summary>
        /// The NullShim must exist before anything else, because FreeFormItemData, Manager and the
        /// geometry properties all read through _WrappedShimComponent. Click behaviors from the
        /// item data are set through Manager, which creates the BehaviorManager bound to that
        /// NullShim.
        /// </summary>
        public HybridShim(ComponentCreationData creationdata, ContentManager.DataModel.FreeFormItemData data)
            : base(creationdata.AttachedScreen, creationdata.LiveDataComponent.ContentMgr, creationdata.ParentPanel)
        {
            _CreationData = creationdata;

            // This is the wrapped content we will display to handle LiveData switching.
            _WrappedShimComponent = new NullShim(creationdata, data);


            // Calls the base setup directly, because this class overrides SetupScreenComponent
            // with an empty body.
            base.SetupScreenComponent(creationdata.ParentPanel);
            _ShimHelper = new ShimHelper( this, _CreationData, data);

            // Font configuration and its change subscription happen only when the item carries a
            // text format; Dispose unsubscribes.
            if (this.FreeFormItemData != null && this.FreeFormItemData.TextFormat != null)
            {
                _ShimHelper.ConfigureFont();
                _ShimHelper.OnFontDataChangedEvent += OnFontDataChanged;
            }

            if (data != null)
            {
                if (!string.IsNullOrEmpty(data.ClickBehaviors?.InnerContent))
                {
                    Manager.SetClickBehaviors(data.ClickBehaviors.InnerContent);
                }

                // Loads the initial frame and background settings. Without item data they stay at
                // their transparent defaults until the first live-data update.
                UpdateBorderAndBackground();
            }

            _ProofOfPlayLog = creationdata.ParentPanel.RENRORIXGameEngine.ProofOfPlayLogger as RENRORIX.LogWriter_ProofOfPlay;
        }

        /// <summary>
        /// Does nothing once the component exists, so later tickets reuse one image component. It
        /// copies in the current visibility and stored geometry, and a depth offset by
        /// _BackgroundDepthOffset.
        /// </summary>
        private void CreateBackgroundImage()
        {
            if (_BackgroundComponent == null)
            {
                _BackgroundComponent = new ImageComponent(_CreationData.AttachedScreen, _CreationData.LiveDataComponent.ContentMgr, _CreationData.ParentPanel)
                {
                    Visible = this.Visible,
                    ScaleMode = ImageScaleMode.Fill.ToString(),
                    Initialized = true,
                    Depth = this.Depth + _BackgroundDepthOffset,
                    Position = _BackgroundPos,
                    Width = _BackgroundWidth,
                    Height = _BackgroundHeight
                };
            }
        }

        /// <summary>
        /// A non-null ticket creates the background image on first use. Any ticket, null included,
        /// is then passed to Read whenever the image exists.
        /// </summary>
        public IAssetTicket Ticket
        {
            set
            {
                if ((null != value) && (null == _BackgroundComponent))
                {
                    CreateBackgroundImage();
                }
                _BackgroundComponent?.Read(value);
            }
        }

        /// <summary>
        /// Stores the value and, when the background image exists, applies it right away; otherwise
        /// CreateBackgroundImage picks it up. Width and height below follow the same pattern.
        /// </summary>
        public Vector2 BackgroundPos
        {
            set
            {
                _BackgroundPos = value;
                if (null != _BackgroundComponent)
                {
                    _BackgroundComponent.Position = _BackgroundPos;
                }
            }
        }

        public int BackgroundWidth
        {
            set
            {
                _BackgroundWidth = value;
                if (null != _BackgroundComponent)
                {
                    _BackgroundComponent.Width = _BackgroundWidth;
                }
            }
        }

        public int BackgroundHeight
        {
            set
            {
                _BackgroundHeight = value;
                if (null != _BackgroundComponent)
                {
                    _BackgroundComponent.Height = _BackgroundHeight;
                }
            }
        }

        /// <summary>
        /// Expands the background URL with a refresh interval of 24 hours, which is 86,400,000
        /// milliseconds. A returned ticket goes through the Ticket setter. Events reported during
        /// expansion register OnBackgroundChangeCallback, which calls this method again when they
        /// fire.
        /// </summary>
        public void LoadBackground()
        {
            IAssetTicket assetTicket = null;

            TimeSpan timeSpan = new TimeSpan(24, 0, 0);
            RENRORIX.Contracts.IMCPSystemEventCollection sysEventCollection = new RENRORIXSystemEventCollection();

            _CreationData.DataHelper.ExpandFile(FreeFormItemData.BackgroundUrl, timeSpan.TotalMilliseconds, ref assetTicket, sysEventCollection);

            if (assetTicket != null)
            {
                Ticket = assetTicket;
            }

            // Add only if sysevents have content...
            if (sysEventCollection.Events.Any())
            {
                ECHelper.Add(BackgroundVariableField, sysEventCollection, OnBackgroundChangeCallback);
            }
        }
        #endregion

        #region Event handlers
        #region EventCollectionHelper Callbacks
        /// <summary>
        /// Re-runs LoadBackground when an event behind the background URL fires.
        /// </summary>
        void OnBackgroundChangeCallback(IMCPSystemEventCollection collection)
        {
            LoadBackground();
        }
        #endregion

        #endregion

        #region Methods
        /// <summary>
        /// Built lazily. Component points at the shim that is current when the manager is created,
        /// and SwitchToDifferentShim rebinds it on every later switch.
        /// </summary>
        protected BehaviorManager Manager
        {
            get
            {
                if (null == _BehaviorManager)
                {
                    _BehaviorManager = new BehaviorManager
                    {
                        NotifyItem = _CreationData.LiveDataComponent.ItemNotify,
                        Services = base._Engine.RENRORIXLocalServiceProvider,
                        Component = _WrappedShimComponent,
                        Handler = _CreationData.LiveDataComponent.ScriptHandler,
                        TextResolverLocal = _CreationData.LocalTextResolver
                    };
                }

                return _BehaviorManager;
            }
        }

        /// <summary>
        /// Empty, so calls through the virtual method do no setup; the constructor runs the base
        /// version explicitly.
        /// </summary>
        public override void SetupScreenComponent(RENRORIX.PanelScaler panel)
        {

        }

        /// <summary>
        /// Decides the content type in a fixed order: first a category event, then, for an
        /// image-text converter, a content reference or URL typing, and finally plain text. It
        /// outputs the source, any content item found and the resolved text. Any exception resets
        /// all three to UNKNOWN, INVALID and null.
        /// </summary>
        protected virtual FileTypeHelper.FileContentType GetContentType(out LiveDataContentSource contentSource, out ContentManager.DataModel.Content foundContent, out string textData)
        {
            textData = null;
            foundContent = null;
            FileTypeHelper.FileContentType fileContentType;
            try
            {
                // A category event settles the type outright, even INVALID when the named content
                // is missing.
                if (IsCategorySource(out fileContentType, out contentSource, out foundContent))
                {
                    return fileContentType;
                }

                bool isImageOrText = false;
                FreeFormItemData freeFormItemData = FreeFormItemData;
                if (freeFormItemData?.Converters != null)
                {
                    if (freeFormItemData.Converters.OfType<ImageTextConverter>().Any())
                    {
                        // The resolved text may name a content item, a URL or plain text; the
                        // checks below test it in that order.
                        textData = ResolveTextData();
                        isImageOrText = true;
                        // For a content reference, an unmatched name leaves foundContent null and
                        // the type INVALID, while the source still becomes CONTENT.
                        if (IsContentSource(ref contentSource, ref foundContent, textData, out fileContentType))
                        {
                            // Default to Image content
                            if (fileContentType == FileTypeHelper.FileContentType.INVALID)
                            {
                                fileContentType = FileTypeHelper.FileContentType.IMAGECONTENT;
                            }
                            return fileContentType;
                        }

                        // When the filter, the URL and the downloaded file all fail to give a
                        // type, contentSource stays UNKNOWN and the text falls into the plain-text
                        // branch below.
                        DetermineContentTypeByUrl(textData, out fileContentType, out contentSource);
                    }

                    else if (freeFormItemData.Converters.OfType<DateTextConverter>().Any())
                    {
                        // Must call resolve text first - if it's not empty, there is a date text converter set and we
                        // need to switch to using the text data as a reference for determining the content type if
                        // none of the other options are available (content or url).
                        textData = ResolveTextData();
                    }
                }

                // Determine if Text, Ticker
                // Defaults to Text.
                if (contentSource == LiveDataContentSource.UNKNOWN)
                {
                    // Not Allowed
                    if (IsUrl(textData))
                    {
                        // IsUrl is false for null, so only text resolved by a converter above can
                        // reach this branch. Such a URL gets type INVALID and no text, which leads
                        // to a NullShim.
                        contentSource = LiveDataContentSource.UNKNOWN;
                        fileContentType = FileTypeHelper.FileContentType.INVALID;
                        textData = null;
                    }

                    else
                    {
                        contentSource = LiveDataContentSource.TEXT;
                        fileContentType = FileTypeHelper.FileContentType.TEXTCONTENT;
                        // If we did not set it earlier here, we may have received an ImageTextConverter, but the
                        // chosen property is of type Text.  In the case of a ScrollingText, the content type should be
                        // Ticker; for the others it should stay content type text.
                        if (textData == null)
                        {
                            IMCPSystemEventCollection sysEventCollection;
                            // Without a converter the text is read straight from the field, with
                            // no variable expansion, and its events are kept for the shim.
                            textData = LiveDataEvaluator.FieldDataValue(FreeFormItemData, _TextResolver, out sysEventCollection);
                            AddEventsForType(sysEventCollection);
                        }
                        // The image textconverter will ignore missing values providing a default image no variables present to check...
                        if (isImageOrText)
                        {
                            if (string.IsNullOrEmpty(textData) || textData.StartsWith("content://"))
                            {
                                fileContentType = FileTypeHelper.FileContentType.IMAGECONTENT;
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
                contentSource = LiveDataContentSource.UNKNOWN;
                fileContentType = FileTypeHelper.FileContentType.INVALID;
                textData = null;
            }

            return fileContentType;
        }

        /// <summary>
        /// Returns the resolved text string.
        /// </summary>
        /// <returns>The resolved text string</returns>
        private string ResolveTextData()
        {
            // Evaluate TextField value
            string resolvedtext = LiveDataEvaluator.FieldDataValue(FreeFormItemData, _TextResolver, out IMCPSystemEventCollection lde);
            // Events from both the field read and the variable expansion are merged into
            // _TypeEventCollection, so the shim can be told when either one changes.
            AddEventsForType(lde);

            string expandedText = null;
            if (!string.IsNullOrEmpty(resolvedtext))
            {
                // get the content or category type
                expandedText = _CreationData.Variables.ExpandedValue(resolvedtext, out lde);
                AddEventsForType(lde);
            }

            // Alternate content from variable expandsion.
            if (!string.IsNullOrEmpty(expandedText))
            {
                // If the expansion yields an empty string, the unexpanded field value is returned
                // unchanged.
                resolvedtext = expandedText;
            }

            return resolvedtext;
        }

        private void AddEventsForType(IMCPSystemEventCollection evtCollection)
        {
            // Both overloads merge through the shim helper and store whatever CombineCollections
            // returns back into _TypeEventCollection.
            _TypeEventCollection = _ShimHelper.CombineCollections(_TypeEventCollection, evtCollection);
        }

        private void AddEventsForType(IMCPSystemEvent evt)
        {
            _TypeEventCollection = _ShimHelper.CombineCollections(_TypeEventCollection, evt);
        }

        /// <summary>
        /// Returns true if the string represents a (valid) URL.  Only http, https or rss urls are supported
        /// </summary>
        /// <param name="urlString">The URL string to be checked.</param>
        /// <returns>True if the string is a supported url, false otherwise</returns>
        private bool IsUrl(string urlString)
        {
            bool isUrl = false;

            if (string.IsNullOrEmpty(urlString))
            {
                return false;
            }

            urlString = urlString.ToLower();
            if (urlString.StartsWith("http://") ||
                urlString.StartsWith("https://") ||
                urlString.StartsWith("rss://")
                )
            {
                isUrl = true;
            }

            return isUrl;
        }

        /// <summary>
        /// This method attempts to determine the content type of a URL - using a type filter (if any),
        /// the url itself or the downloaded file's extension, in that order
        /// </summary>
        /// <param name="urlText">The url to determine content type for</param>
        /// <param name="mt">The output parameter for the determined content type</param>
        /// <param name="contentSource">ContentSource</param>
        private void DetermineContentTypeByUrl(string urlText, out FileTypeHelper.FileContentType mt, out LiveDataContentSource contentSource)
        {
            // contentSource becomes URL at the first stage that succeeds. If none does, it stays
            // UNKNOWN and mt holds the INVALID left by the last stage.
            contentSource = LiveDataContentSource.UNKNOWN;
            // Saved before any stage runs, so a download that finishes later can still hand this
            // text to the new shim.
            _OriginalUrlText = urlText;

            // Check for Type filter first...
            if (DetermineContentTypeByFilter(out mt))
            {
                contentSource = LiveDataContentSource.URL;
                return;
            }

            if (FileTypeHelper.DetermineContentTypeByURL(urlText, out mt))
            {
                contentSource = LiveDataContentSource.URL;
                return;
            }

            if (DetermineTypeFromAssetManager(_OriginalUrlText, out mt))
            {
                contentSource = LiveDataContentSource.URL;
                return;
            }
        }

        /// <summary>
        /// Looks for a Filter entry in the resolver's event and maps it the same way as a content
        /// type name, so a value such as Video or ImageContent forces the type. Any exception in
        /// the lookup or the mapping is swallowed and reported as no filter.
        /// </summary>
        private bool DetermineContentTypeByFilter(out FileTypeHelper.FileContentType mt)
        {
            bool filterUsed = false;
            mt = FileTypeHelper.FileContentType.INVALID;

            try
            {
                string requestedContentType;
                if (_TextResolver?.Container?.Event != null
                    && _TextResolver.Container.Event.TryGetValue("Filter", out requestedContentType))
                {
                    mt = ContentTypeToEnumMap(requestedContentType);
                    if (mt != FileTypeHelper.FileContentType.INVALID)
                    {
                        filterUsed = true;
                    }
                }
            }
            catch
            {
            }

            return filterUsed;
        }

        /// <summary>
        /// Requests the URL with a refresh interval of one hour, 3,600,000 milliseconds written in
        /// invariant culture, and empty credentials. The ticket is kept in _AssetTicket. If its
        /// file already exists locally, the type comes from its extension now; otherwise Update
        /// acts when the download signals.
        /// </summary>
        private bool DetermineTypeFromAssetManager(string urlText, out FileTypeHelper.FileContentType mt)
        {
            bool urlProcessed = false;
            mt = FileTypeHelper.FileContentType.INVALID;

            TimeSpan assetRefreshTimespan = new TimeSpan(1, 0, 0);
            var assetUrl = new AssetUrl() { UpdateIntervalString = assetRefreshTimespan.TotalMilliseconds.ToString(CultureInfo.InvariantCulture) };
            assetUrl.PathTotal = urlText;
            assetUrl.User = "";
            assetUrl.Password = "";

            IMCPSystemEventCollection sysEventCollection = new RENRORIXSystemEventCollection();
            CreationData.DataHelper.ExpandFile(assetUrl, ref _AssetTicket, sysEventCollection);
            // File.Exists returns false for a null path, so a ticket without storage counts as not
            // processed.
            if (File.Exists(_AssetTicket?.Storage?.Path))
            {
                mt = EvaluateFileExtension(_AssetTicket.Storage.Path);
                if (mt != FileTypeHelper.FileContentType.INVALID)
                {
                    urlProcessed = true;
                }
            }
            return urlProcessed;
        }
        #endregion

        #region IMCPGameComponent Members
        public delegate void ContentTypeNeedsToChange();
        /// <summary>
        /// Set by ContentShimTypeNeedsToUpdateCallback and consumed once in the next Update.
        /// </summary>
        private bool _NeedToUpdateContentType;

        /// <summary>
        /// Handles deferred work before the base update: a finished asset download, a content-type
        /// re-check requested by the wrapped shim, and a frame refresh after a font change.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The new file data is downloaded, so we can update now...
            if ((null != _AssetTicket) && (_AssetTicket.AssetUpdatEvent.Event.WaitOne(0)))
            {
                _AssetTicket.AssetUpdatEvent.Event.Reset();
                if (!string.IsNullOrEmpty(_AssetTicket?.Storage?.Path))
                {
                    FileTypeHelper.FileContentType contentType = EvaluateFileExtension(_AssetTicket.Storage.Path);
                    // At this point the type comes only from the downloaded file's extension, and
                    // the remembered URL text is passed to the new shim.
                    DetermineShimFromContentType(contentType, LiveDataContentSource.URL, null, _OriginalUrlText);
                }

                // The ticket is released after its first signal, so nothing more is polled here
                // until another URL typing creates a new one.
                _AssetTicket.Dispose();
                _AssetTicket = null;
            }

            if (_NeedToUpdateContentType)
            {
                if (null != _WrappedShimComponent)
                {
                    // Re-runs the whole type decision from the current live data.
                    UpdateLiveDataInformation(null, null);
                }
                _NeedToUpdateContentType = false;
            }
            if (_NeedToUpdateFrameAndBorders)
            {
                UpdateBorderAndBackground();
                _NeedToUpdateFrameAndBorders = false;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Takes the text after the last dot of the path. Example: /cache/clip.mp4 gives mp4 for
        /// ExtensionToContentType. A path with no dot, ending in a dot, null or empty gives
        /// INVALID. An extension that maps to INVALID is treated as HTML, so a browser component
        /// shows it.
        /// </summary>
        private FileTypeHelper.FileContentType EvaluateFileExtension(string path)
        {
            FileTypeHelper.FileContentType fct = FileTypeHelper.FileContentType.INVALID;
            string extension = string.Empty;
            if (!string.IsNullOrEmpty(path))
            {
                int extIndex = path.LastIndexOf(".", StringComparison.InvariantCultureIgnoreCase);

                if (extIndex == -1)
                {
                    return FileTypeHelper.FileContentType.INVALID;
                }

                // Skips past the dot. Because the dot index is at most Length minus one, the bound
                // check always passes, and a trailing dot yields an empty extension.
                extIndex++;
                if (extIndex <= path.Length)
                {
                    extension = path.Substring(extIndex, path.Length - extIndex);
                }

                if (extension.Length == 0)
                {
                    return FileTypeHelper.FileContentType.INVALID;
                }
            }

            if (extension != string.Empty)
            {
                fct = FileTypeHelper.ExtensionToContentType(extension);
                if (fct == FileTypeHelper.FileContentType.INVALID)
                {
                    Logging.Logger.InfoFormat("Unable to determine content type from extension: {0}, defaulting to browser component", extension);
                    fct = FileTypeHelper.FileContentType.HTML;
                }
            }

            return fct;
        }

        /// <summary>
        /// When the text names a content item, the resolved tag is looked up in the data model and
        /// the source becomes CONTENT even if no item is found; in that case the item is null and
        /// the type INVALID. Otherwise the ref arguments stay untouched and false is returned.
        /// </summary>
        private bool IsContentSource(ref LiveDataContentSource contentSource, ref ContentManager.DataModel.Content foundContent, string urlText, out FileTypeHelper.FileContentType liveDataContentType)
        {
            liveDataContentType = FileTypeHelper.FileContentType.INVALID;

            FileTypeHelper.FileContentType fileContentType;
            string resolvedTagName;
            if (_CreationData.LiveDataComponent.DataHelper.IsContentItem(urlText, out resolvedTagName))
            {
                foundContent = _CreationData.DataModel?.FindContentByName(resolvedTagName);
                fileContentType = GetContentType(foundContent);

                contentSource = LiveDataContentSource.CONTENT;

                liveDataContentType = fileContentType;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Maps by the runtime class name of the content item, so the type follows which data-model
        /// class the item is. A null item gives INVALID.
        /// </summary>
        private FileTypeHelper.FileContentType GetContentType(ContentManager.DataModel.Content content)
        {
            FileTypeHelper.FileContentType fileContentType = FileTypeHelper.FileContentType.INVALID;

            if (content != null)
            {
                string contentTypeString = content.GetType().Name;
                fileContentType = ContentTypeToEnumMap(contentTypeString);
            }

            return fileContentType;
        }

        /// <summary>
        /// Matches only an event with exactly two fields, the content name field and the content
        /// type field. The type comes from the content type field. A named item missing from the
        /// data model downgrades the type to INVALID while the source stays CATEGORY. An empty name
        /// or a missing data model keeps the mapped type with no item.
        /// </summary>
        private bool IsCategorySource(out FileTypeHelper.FileContentType mt, out LiveDataContentSource contentSource, out ContentManager.DataModel.Content contentItem)
        {
            bool isCategory = false;

            contentSource = LiveDataContentSource.UNKNOWN;
            mt = FileTypeHelper.FileContentType.INVALID;
            contentItem = null;

            Event evt = _TextResolver.Container.Event;
            // Check for $ContentName and $ContentType both
            if (evt != null && evt.FieldNames.Count == 2 &&
                evt.HasFieldName(TypicalDataFields.ContentNameField.FieldName) &&
                evt.HasFieldName(TypicalDataFields.ContentTypeField.FieldName))
            {
                isCategory = true;

                IMCPSystemEventCollection events;
                string contentType = LiveDataEvaluator.FieldDataValue(TypicalDataFields.ContentTypeField, _TextResolver, out events);
                AddEventsForType(events);

                string contentName = LiveDataEvaluator.FieldDataValue(TypicalDataFields.ContentNameField, _TextResolver, out events);
                AddEventsForType(events);

                mt = this.ContentTypeToEnumMap(contentType);
                contentSource = LiveDataContentSource.CATEGORY;

                // If we have a valid content name, use it to determine the content type since
                // the content might be switched because of variables etc.
                if (!string.IsNullOrEmpty(contentName) && (_CreationData.DataModel != null))
                {
                    contentItem = _CreationData.DataModel.FindContentByName(contentName);
                    if (contentItem == null)
                    {
                        mt = FileTypeHelper.FileContentType.INVALID;
                    }
                }
            }

            return isCategory;
        }

        /// <summary>
        /// Case-insensitive, with the short name and the Content-suffixed name giving the same
        /// type; for example video and VideoContent both give VIDEOCONTENT. Text and syndicated
        /// types become their ticker forms when the text scrolls. The listed feed, slot, template
        /// and category names, like any unknown name, give INVALID. A null name throws from
        /// ToUpper.
        /// </summary>
        private FileTypeHelper.FileContentType ContentTypeToEnumMap(string type)
        {
            FileTypeHelper.FileContentType fileContentType = FileTypeHelper.FileContentType.INVALID;
            switch (type.ToUpper())
            {
                case "IMAGE":
                case "IMAGECONTENT":
                    fileContentType = FileTypeHelper.FileContentType.IMAGECONTENT;
                    break;
                case "TEXT":
                case "TEXTCONTENT":
                    if (_CreationData.ScrollsText)
                    {
                        fileContentType = FileTypeHelper.FileContentType.TICKERCONTENT;
                    }
                    else
                    {
                        fileContentType = FileTypeHelper.FileContentType.TEXTCONTENT;
                    }
                    break;
                case "VIDEO":
                case "VIDEOCONTENT":
                    fileContentType = FileTypeHelper.FileContentType.VIDEOCONTENT;
                    break;
                case "HTML":
                case "HTMLCONTENT":
                    fileContentType = FileTypeHelper.FileContentType.HTML;
                    break;
                case "SYNDICATED":
                case "SYNDICATEDCONTENT":
                    // Here ScrollsText is read from the wrapped shim's creation data, while the
                    // text case above reads this component's own creation data.
                    if (((IContentShim)_WrappedShimComponent).CreationData.ScrollsText)
                    {
                        fileContentType = FileTypeHelper.FileContentType.RSSTICKERCONTENT;
                    }
                    else
                    {
                        fileContentType = FileTypeHelper.FileContentType.RSSCONTENT;
                    }
                    break;

                case "CLOCKCONTENT":
                case "CLOCK":
                    fileContentType = FileTypeHelper.FileContentType.CLOCKCONTENT;
                    break;

                case "EVENTLIST":
                case "EVENTLISTCONTENT":
                    fileContentType = FileTypeHelper.FileContentType.EVENTLISTCONTENT;
                    break;

                case "CONTROLPANEL":
                case "CONTROLPANELCONTENT":
                    fileContentType = FileTypeHelper.FileContentType.CONTROLPANELCONTENT;
                    break;

                case "DETAILEVENTLIST":
                case "DETAILEVENTLISTCONTENT":
                case "CONTENTFEED":
                case "CONTENTFEEDCONTENT":
                case "SLOTTOPPER":
                case "SLOTTOPPERCONTENT":
                case "FORMATTEMPLATE":
                case "CONTENTCATEGORY":
                default:
                    fileContentType = FileTypeHelper.FileContentType.INVALID;
                    break;
            }
            return fileContentType;
        }

        /// <summary>
        /// Entry point for LiveData notifications and for deferred re-checks from Update. It
        /// recomputes the type, content and text, closes proof-of-play for a logged item being
        /// replaced, and tries a fallback content by name. It then switches or refreshes the shim
        /// and reloads the frame settings. Exceptions are logged and swallowed.
        /// </summary>
        public void UpdateLiveDataInformation(object payloadData, IMCPSystemEventCollection evtCollection)
        {
            // A fresh collection gathers the events met while resolving;
            // DetermineShimFromContentType hands it to the shim and then clears it.
            _TypeEventCollection = new RENRORIXSystemEventCollection();

            try
            {
                LiveDataContentSource contentSource;
                ContentManager.DataModel.Content content;
                string textString;
                FileTypeHelper.FileContentType contentType = GetContentType(out contentSource, out content, out textString);

                // Ends the proof-of-play record when a logged item is replaced by another item or
                // by nothing. An unchanged UniqueId keeps the record open.
                if ((null != _Content) && (_Content.IsLogged))
                {
                    if ((null == content) ||
                        (_Content.UniqueId != content.UniqueId))
                    {
                        _ProofOfPlayLog.WriteItemEndLog(_ContentId);
                    }
                }

                // Fallback: with no item and no text, a ContentName value in the resolver's event
                // is looked up directly. A match turns the source into CONTENT with the item's own
                // type.
                if (content == null && string.IsNullOrEmpty(textString) && _TextResolver?.Container?.Event != null)
                {
                    string textResolverContentName;
                    if (CreationData?.DataModel != null && 
                        _TextResolver.Container.Event.TryGetValue("ContentName", out textResolverContentName))
                    {
                        content = CreationData.DataModel.FindContentByName(textResolverContentName);
                        if (content != null)
                        {
                            contentSource = LiveDataContentSource.CONTENT;
                            contentType = GetContentType(content);
                        }
                    }
                }
                // _Content is replaced before the switch, so SwitchToDifferentShim sees the new
                // item's IsLogged when deciding whether to attach StatusUpdateHandler.
                _Content = content;
                // Update local scheduled content ID.
                _ScheduledContent = (_Content != null) ? CreationData?.FindScheduledContent(content) : null;

                DetermineShimFromContentType(contentType, contentSource, content, textString);

                UpdateBorderAndBackground();
            }
            catch (Exception e)
            {
                Logging.Logger.Error(e);
            }
        }

        /// <summary>
        /// Rebuilds the wrapped shim only when its class does not already match the type.
        /// Event-list and control-panel types are rebuilt every time, and for video the current
        /// VideoShim is asked first. A kept shim is reset, then the new data goes to the current
        /// shim according to the source. Exceptions are logged with the shim type.
        /// </summary>
        private void DetermineShimFromContentType(FileTypeHelper.FileContentType mt, LiveDataContentSource contentSource, ContentManager.DataModel.Content content = null, string textString = "")
        {
            try
            {
                _ShimSwitched = false;
                switch (mt)
                {
                    default:
                    case FileTypeHelper.FileContentType.INVALID:
                        if (!(_WrappedShimComponent is NullShim))
                        {
                            SwitchToDifferentShim(mt);
                        }
                        break;

                    case FileTypeHelper.FileContentType.HTML:
                        if (!(_WrappedShimComponent is HtmlShim))
                        {
                            SwitchToDifferentShim(mt);
                        }
                        break;

                    case FileTypeHelper.FileContentType.VIDEOCONTENT:
                        // A true result builds a new VideoShim; see SwitchToNewVideoShim for when
                        // that happens.
                        if (SwitchToNewVideoShim(contentSource, content, textString))
                        {
                            SwitchToDifferentShim(mt);
                        }
                        break;

                    case FileTypeHelper.FileContentType.TICKERCONTENT:
                        if (!(_WrappedShimComponent is TickerShim))
                        {
                            SwitchToDifferentShim(mt);
                        }
                        break;

                    case FileTypeHelper.FileContentType.TEXTCONTENT:
                        if (!(_WrappedShimComponent is TextShim))
                        {
                            SwitchToDifferentShim(mt);
                        }
                        break;

                    case FileTypeHelper.FileContentType.IMAGECONTENT:
                        if (!(_WrappedShimComponent is ImageShim))
                        {
                            SwitchToDifferentShim(mt);
                        }
                        break;

                    case FileTypeHelper.FileContentType.CLOCKCONTENT:
                        if (!(_WrappedShimComponent is ClockShim))
                        {
                            SwitchToDifferentShim(mt);
                        }
                        break;

                    case FileTypeHelper.FileContentType.RSSTICKERCONTENT:
                        if (!(_WrappedShimComponent is Rss.RssTickerShim))
                        {
                            SwitchToDifferentShim(mt);
                        }
                        break;

                    case FileTypeHelper.FileContentType.RSSCONTENT:
                        if (!(_WrappedShimComponent is Rss.RssWebShim))
                        {
                            SwitchToDifferentShim(mt);
                        }
                        break;

                    case FileTypeHelper.FileContentType.EVENTLISTCONTENT:
                        SwitchToDifferentShim(mt);
                        break;

                    case FileTypeHelper.FileContentType.CONTROLPANELCONTENT:
                        SwitchToDifferentShim(mt);
                        break;
                }

                // A kept shim has its content reset before the new data arrives; a freshly built
                // shim is not reset.
                if (!_ShimSwitched)
                {
                    this.ResetContent();
                }

                // CONTENT and CATEGORY pass the item, URL and TEXT pass the text, and UNKNOWN
                // gives the shim no data.
                switch (contentSource)
                {
                    case LiveDataContentSource.CONTENT:
                        // Ok - this shim comes from a content switch
                        ((IContentShim)_WrappedShimComponent).UpdateContentFeedInformation(content, _TypeEventCollection);
                        break;
                    case LiveDataContentSource.CATEGORY:
                        ((IContentShim)_WrappedShimComponent).UpdateCategoryFeedInformation(content, _TypeEventCollection);
                        break;
                    case LiveDataContentSource.URL:
                        // .... and this one comes from a url switch
                        ((IContentShim)_WrappedShimComponent).UpdateLiveDataInformation(textString, _TypeEventCollection);
                        break;
                    case LiveDataContentSource.TEXT:
                        // .... and this one comes from either text switch (or image switch)
                        ((IContentShim)_WrappedShimComponent).UpdateLiveDataInformation(textString, _TypeEventCollection);
                        break;
                    case LiveDataContentSource.UNKNOWN:
                        break;
                }

                // Cleared once the shim has received it; the next update starts a new collection.
                _TypeEventCollection = null;
            }
            catch (Exception e)
            {
                if (_WrappedShimComponent != null)
                {
                    Logging.Logger.Error(string.Format("Problem updating shim type:{0}", _WrappedShimComponent.GetType().Name), e);
                }
                else
                {
                    Logging.Logger.Error("Problem updating shim. Wrapped Component null.", e);
                }
            }
        }

        /// <summary>
        /// Returns true, which means build a new VideoShim, when the current shim is not a
        /// VideoShim or when the source is UNKNOWN. For an existing VideoShim with a known source,
        /// the answer comes from its own SwitchToNewVideoShim, called with the item or with the
        /// text.
        /// </summary>
        private bool SwitchToNewVideoShim(LiveDataContentSource contentSource, CM.Content content, string textString)
        {
            bool success = true;
            if (_WrappedShimComponent is VideoShim)
            {
                switch (contentSource)
                {
                    case LiveDataContentSource.UNKNOWN:
                        break;
                    case LiveDataContentSource.CONTENT:
                        success = (_WrappedShimComponent as VideoShim).SwitchToNewVideoShim(content);
                        break;
                    case LiveDataContentSource.CATEGORY:
                        success = (_WrappedShimComponent as VideoShim).SwitchToNewVideoShim(content);
                        break;
                    case LiveDataContentSource.URL:
                        success = (_WrappedShimComponent as VideoShim).SwitchToNewVideoShim(textString);
                        break;
                    case LiveDataContentSource.TEXT:
                        success = (_WrappedShimComponent as VideoShim).SwitchToNewVideoShim(textString);
                        break;
                    default:
                        break;
                }
            }
            return success;
        }

        /// <summary>
        /// Takes the last frame settings from the shim helper and discards the frame type it also
        /// returns. Example: thickness 0 with a background alpha of 0 turns frame drawing off,
        /// while thickness 2 or any non-transparent background turns it on.
        /// </summary>
        public void UpdateBorderAndBackground()
        {
            Type oldType = null;
            _ShimHelper.GetLastConfiguredFrameInformation(out oldType, out _BackgroundColor, out _BorderColor, out _BorderThickness);
            _DrawBorderAndBackground = (_BorderThickness != 0) || (_BackgroundColor.A != 0);
            _NeedToUpdateFrameAndBorders = false;
        }

        /// <summary>
        /// Only flags the change; Update applies it.
        /// </summary>
        private void OnFontDataChanged()
        {
            _NeedToUpdateFrameAndBorders = true;
        }

        //-------------------------------------------------------------
        // IContentShim members
        //-------------------------------------------------------------
        public void UpdateCategoryFeedInformation(ContentManager.DataModel.Content content, IMCPSystemEventCollection evtCollection)
        {
            // Calling this throws NotSupportedException. DetermineShimFromContentType sends
            // CATEGORY data to the wrapped shim instead.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Used when a content feed drives this component directly. The type comes from the item's
        /// class name, a null item gives INVALID and so a NullShim, and the text passed on is the
        /// default empty string.
        /// </summary>
        public void UpdateContentFeedInformation(ContentManager.DataModel.Content content, IMCPSystemEventCollection evtCollection)
        {
            _TypeEventCollection = new RENRORIXSystemEventCollection();

            FileTypeHelper.FileContentType contentType = FileTypeHelper.FileContentType.INVALID;
            if (content != null)
            {
                string contentTypeString = content.GetType().Name;
                contentType = ContentTypeToEnumMap(contentTypeString);
            }

            // Determine Content Feed Content type...
            DetermineShimFromContentType(contentType, LiveDataContentSource.CONTENT, content);
        }

        /// <summary>
        /// Captures the old shim's position, size, depth and visibility, disposes it, builds the
        /// class for the type and copies those values onto the new shim. Unlisted types fall back
        /// to NullShim. Some shims are wired back: video and image shims report type changes, and a
        /// text shim validates click behaviors and sets variables.
        /// </summary>
        protected void SwitchToDifferentShim(FileTypeHelper.FileContentType ct)
        {
            _DrawBorderAndBackground = true;
            Vector2 oldPos = this._WrappedShimComponent.Position;
            int width = this._WrappedShimComponent.Width;
            int height = this._WrappedShimComponent.Height;
            float depth = this._WrappedShimComponent.Depth;
            bool visible = this._WrappedShimComponent.Visible;

            this._WrappedShimComponent.Dispose();
            // Touching Manager here creates the BehaviorManager if needed. Clearing the validator
            // drops an old text shim's handler before a new one may be added.
            Manager.ExternallyValidateClickBehavior = null;

            // Read before the field is replaced, because FreeFormItemData goes through
            // _WrappedShimComponent; the new shim is built from the old one's item data.
            FreeFormItemData data = this.FreeFormItemData;

            _ShimSwitched = true;
            switch (ct)
            {
                default:
                case FileTypeHelper.FileContentType.INVALID:
                    _WrappedShimComponent = new NullShim(_CreationData, data);
                    break;

                case FileTypeHelper.FileContentType.HTML:
                    _WrappedShimComponent = new HtmlShim(_CreationData, data);
                    break;

                case FileTypeHelper.FileContentType.VIDEOCONTENT:
                    _WrappedShimComponent = new VideoShim(_CreationData, data);
                    (_WrappedShimComponent as VideoShim).ScaleMode = ScaleModeEnum.Stretch.ToString();
                    (_WrappedShimComponent as VideoShim).SetContentNeedsToUpdateCallback(this.ContentShimTypeNeedsToUpdateCallback);
                    break;

                case FileTypeHelper.FileContentType.TICKERCONTENT:
                    _WrappedShimComponent = new TickerShim(_CreationData, data);
                    break;

                case FileTypeHelper.FileContentType.TEXTCONTENT:
                    _WrappedShimComponent = new TextShim(_CreationData, data);
                    // The text shim decides which click behaviors are valid, and the variable
                    // changes it raises are run as scripts by SetNewVariable.
                    Manager.ExternallyValidateClickBehavior += (_WrappedShimComponent as TextShim).IsBehaviorValid;
                    var textComponent = _WrappedShimComponent as TextShim;
                    textComponent.SetNewVariableValue += SetNewVariable;
                    break;

                case FileTypeHelper.FileContentType.IMAGECONTENT:
                    _WrappedShimComponent = new ImageShim(_CreationData, data);
                    (_WrappedShimComponent as ImageShim).SetContentNeedsToUpdateCallback(this.ContentShimTypeNeedsToUpdateCallback);
                    break;

                case FileTypeHelper.FileContentType.RSSTICKERCONTENT:
                    _WrappedShimComponent = new Rss.RssTickerShim(_CreationData, data);
                    break;

                case FileTypeHelper.FileContentType.RSSCONTENT:
                    _WrappedShimComponent = new Rss.RssWebShim(_CreationData, data);
                    break;

                case FileTypeHelper.FileContentType.CLOCKCONTENT:
                    _WrappedShimComponent = new ClockShim(_CreationData, data);
                    break;

                case FileTypeHelper.FileContentType.EVENTLISTCONTENT:
                    _WrappedShimComponent = new LiveDataShim(_CreationData, data);
                    break;

                case FileTypeHelper.FileContentType.CONTROLPANELCONTENT:
                    _WrappedShimComponent = new ControlPadShim(_CreationData, data);
                    break;
            }
            
            _WrappedShimComponent.Position = oldPos;
            _WrappedShimComponent.Width = width;
            _WrappedShimComponent.Height = height;
            _WrappedShimComponent.Depth = depth;

            _WrappedShimComponent.Visible = visible;
            // Proof-of-play status tracking is attached only when the current item is logged at
            // switch time.
            if ((null != _Content) && (_Content.IsLogged))
            {
                _WrappedShimComponent.StatusUpdate += StatusUpdateHandler;
            }

            // Rebinds behaviors to the new shim, because the BehaviorManager keeps whichever shim
            // was current when it was built or last rebound.
            if (_BehaviorManager != null)
            {
                _BehaviorManager.Component = _WrappedShimComponent;
            }
        }

        /// <summary>
        /// Called by video and image shims. It only flags the request, so the switch happens in the
        /// next Update and not while the shim is inside its own callback.
        /// </summary>
        private void ContentShimTypeNeedsToUpdateCallback()
        {
            _NeedToUpdateContentType = true;
        }


        #region Status Update Handler
        /// <summary>
        /// Turns a wrapped shim's status code into proof-of-play start and end records for the
        /// scheduled content. Nothing is logged unless there is both a current item and its
        /// schedule entry. The type checks run in order, and the first match decides the mapping.
        /// </summary>
        void StatusUpdateHandler(RENRORIX.GameComponent gc)
        {
            if (null == _Content || null == _ScheduledContent)
            {
                return;
            }
            // The id recorded here is the one that later end logs in UpdateLiveDataInformation and
            // Dispose use.
            _ContentId = _ScheduledContent.ContentUniqueId;
            Guid contentID = _ContentId;
            String friendlyName = _ScheduledContent.Name;

            // We could be matching the wrong data model here, if another page in the new data contains the same content...
            Guid regionID = _ScheduledContent.FindParentRegion().UniqueId;
            Guid templateID = _ScheduledContent.FindParentTemplate().UniqueId;
            
            if (gc is HtmlShim)
            {
                LogWebComponentStatus(gc, contentID, friendlyName, regionID, templateID);
            }

            else if (gc is Rss.RssTickerShim)
            {
                // RSS ticker: codes 0 and 1 end the record, 2 starts it, and other codes are
                // ignored.
                switch (gc.StatusCode)
                {
                    case 0:
                    case 1:
                        _ProofOfPlayLog.WriteItemEndLog(contentID);
                        break;

                    case 2:
                        _ProofOfPlayLog.WriteItemStartLog(contentID, friendlyName, regionID, templateID);
                        break;
                }
            }

            else if (gc is Rss.RssWebShim)
            {
                LogWebComponentStatus(gc, contentID, friendlyName, regionID, templateID);
            }

            else if (gc is TickerShim)
            {
                // Text ticker: code 2 closes any open record and opens a new one, while 0 and 1
                // only close.
                switch (gc.StatusCode)
                {
                    case 0:
                    case 1:
                        _ProofOfPlayLog.WriteItemEndLog(contentID);
                        break;

                    case 2:
                        _ProofOfPlayLog.WriteItemEndLog(contentID);
                        _ProofOfPlayLog.WriteItemStartLog(contentID, friendlyName, regionID, templateID);
                        break;
                }
            }

            else if (gc is TextShim)
            {
                // Static text: codes 0 and 1 end the record and 2 starts it.
                switch (gc.StatusCode)
                {
                    case 0:
                    case 1:
                        _ProofOfPlayLog.WriteItemEndLog(contentID);
                        break;

                    case 2:
                        _ProofOfPlayLog.WriteItemStartLog(contentID, friendlyName, regionID, templateID);
                        break;
                }
            }

            else if (gc is VideoShim)
            {
                // Video: code 2 closes and reopens the record, 3, 4 and 6 end it, and 5 or any
                // other code is ignored.
                switch (gc.StatusCode)
                {
                    case 5:
                        break;

                    case 3:
                    case 4:
                    case 6:
                        _ProofOfPlayLog.WriteItemEndLog(contentID);
                        break;

                    case 2:
                        _ProofOfPlayLog.WriteItemEndLog(contentID);
                        _ProofOfPlayLog.WriteItemStartLog(contentID, friendlyName, regionID, templateID);
                        break;

                }
            }
            else if (gc is ClockShim)
            {
                LogLiveDataDerivedContent(gc, contentID, friendlyName, regionID, templateID);
            }

            else if (gc is LiveDataShim)
            {
                LogLiveDataDerivedContent(gc, contentID, friendlyName, regionID, templateID);
            }

            else if (gc is ControlPadShim)
            {
                LogLiveDataDerivedContent(gc, contentID, friendlyName, regionID, templateID);
            }

            else if (gc is ImageShim)
            {
                // Image: code 0 closes and reopens the record, and 1 ends it.
                switch (gc.StatusCode)
                {
                    case 0:
                        _ProofOfPlayLog.WriteItemEndLog(contentID);
                        _ProofOfPlayLog.WriteItemStartLog(contentID, friendlyName, regionID, templateID);
                        break;

                    case 1:
                        _ProofOfPlayLog.WriteItemEndLog(contentID);
                        break;
                }
            }
        }

        /// <summary>
        /// Web content: codes -1, 1 and 2 end the record, and 0 starts it.
        /// </summary>
        void LogWebComponentStatus(RENRORIX.GameComponent gc, Guid contentID, string friendlyName, Guid regionID, Guid templateID)
        {
            switch (gc.StatusCode)
            {
                case -1:
                case 2:
                    _ProofOfPlayLog.WriteItemEndLog(contentID);
                    break;

                case 0:
                    _ProofOfPlayLog.WriteItemStartLog(contentID, friendlyName, regionID, templateID);
                    break;

                case 1:
                    _ProofOfPlayLog.WriteItemEndLog(contentID);
                    break;
            }
        }

        /// <summary>
        /// Clock, event-list and control-panel shims: code 0 starts the record, and -1 and 4 end
        /// it.
        /// </summary>
        void LogLiveDataDerivedContent(RENRORIX.GameComponent gc, Guid contentId, string friendlyName, Guid regionId, Guid templateId)
        {
            // Live data derived content treats new content as the end of the previous element.
            switch (gc.StatusCode)
            {
                case -1:
                case 4:
                    _ProofOfPlayLog.WriteItemEndLog(contentId);
                    break;

                case 0:
                    _ProofOfPlayLog.WriteItemStartLog(contentId, friendlyName, regionId, templateId);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// This override and those below forward to the wrapped shim. On a switch,
        /// SwitchToDifferentShim carries over position, size, depth and visibility; origin,
        /// rotation, scale, color and transitions set on the old shim are not copied.
        /// </summary>
        public override Vector2 Position
        {
            get
            {
                return _WrappedShimComponent.Position;
            }
            set
            {
                _WrappedShimComponent.Position = value;
            }
        }

        public override Vector2 Origin
        {
            get
            {
                return _WrappedShimComponent.Origin;
            }
            set
            {
                _WrappedShimComponent.Origin = value;
            }
        }

        public override Vector2 RelativeOrigin
        {
            get
            {
                return _WrappedShimComponent.RelativeOrigin;
            }
            set
            {
                _WrappedShimComponent.RelativeOrigin = value;
            }
        }

        public override float Rotation
        {
            get
            {
                return _WrappedShimComponent.Rotation;
            }
            set
            {
                _WrappedShimComponent.Rotation = value;
            }
        }

        public override Vector2 Scale
        {
            get
            {
                return _WrappedShimComponent.Scale;
            }
            set
            {
                _WrappedShimComponent.Scale = value;
            }
        }

        /// <summary>
        /// Also moves the background image so it stays _BackgroundDepthOffset away from the shim.
        /// </summary>
        public override float Depth
        {
            get
            {
                return _WrappedShimComponent.Depth;
            }
            set
            {
                _WrappedShimComponent.Depth = value;
                if (null != _BackgroundComponent)
                {
                    _BackgroundComponent.Depth = value + _BackgroundDepthOffset;
                }
            }
        }

        public override bool Done
        {
            get { return _WrappedShimComponent.Done; }
        }

        public override int Width
        {
            get
            {
                return _WrappedShimComponent.Width;
            }
            set
            {
                _WrappedShimComponent.Width = value;
            }
        }

        public override int Height
        {
            get
            {
                return _WrappedShimComponent.Height;
            }
            set
            {
                _WrappedShimComponent.Height = value;
            }
        }

        /// <summary>
        /// Visibility is kept on this component as well. The background image follows the wrapped
        /// shim's resulting visibility.
        /// </summary>
        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;

                if (_WrappedShimComponent != null)
                {
                    _WrappedShimComponent.Visible = value;
                }
                if (_BackgroundComponent != null)
                {
                    _BackgroundComponent.Visible = _WrappedShimComponent != null ? _WrappedShimComponent.Visible : value;
                }
            }
        }

        public override Color ScreenComponentColor
        {
            get
            {
                return _WrappedShimComponent.ScreenComponentColor;
            }
            set
            {
                _WrappedShimComponent.ScreenComponentColor = value;
            }
        }

        public override TransitionHelper TransHelper
        {
            get
            {
                return _WrappedShimComponent.TransHelper;
            }
            set
            {
                _WrappedShimComponent.TransHelper = value;
            }
        }

        /// <summary>
        /// Unregisters both event keys and releases the helper, download ticket, behaviors, wrapped
        /// shim and background. It also closes an open proof-of-play record with the last recorded
        /// id before the base disposal. After this, _TextResolver and CreationData return null.
        /// </summary>
        public override void Dispose()
        {
            ECHelper.Remove(FrameVariableField);
            ECHelper.Remove(BackgroundVariableField);

            if (null != _ShimHelper)
            {
                _ShimHelper.OnFontDataChangedEvent -= OnFontDataChanged;
                _ShimHelper.Dispose();
                _ShimHelper = null;
            }
            _CreationData = null;

            if ((null != _Content) && (_Content.IsLogged))
            {
                _ProofOfPlayLog.WriteItemEndLog(_ContentId);
            }

            if (_AssetTicket != null)
            {
                _AssetTicket.Dispose();
                _AssetTicket = null;
            }

            if (null != _BehaviorManager)
            {
                _BehaviorManager.Dispose();
                _BehaviorManager = null;
            }

            _WrappedShimComponent.Dispose();

            _BackgroundComponent?.Dispose();
            _WrappedShimComponent = null;
            _BackgroundComponent = null;
            base.Dispose();
        }

        /// <summary>
        /// Paints only the frame; the shim and the background image are added to the parent screen
        /// in AddComponent. The background image is hidden whenever the shim is missing or hidden,
        /// and nothing is painted when the component color is fully transparent.
        /// </summary>
        public override void Draw()
        {
            if (_BackgroundComponent != null)
            {
                // If no shim component or shim component invisible, match visiblity and don't draw...
                _BackgroundComponent.Visible = _WrappedShimComponent != null && _WrappedShimComponent.Visible;
            }
            if (_WrappedShimComponent != null && _DrawBorderAndBackground)
            {
                if (_WrappedShimComponent.Visible)
                {
                    if (_BorderThickness > 0 && _BorderColor.A != 0)
                    {
                        // Top
                        if (ScreenComponentColor.A != 0)
                        {
                            // Example: a shim at (100,50), 200 by 100, with thickness 4 gives a
                            // top strip at (96,46) of 208 by 4, a left strip at (96,50) of 4 by
                            // 100, a right strip at (300,50) of 4 by 100 and a bottom strip at
                            // (96,150) of 208 by 4. Together they frame the shim without
                            // overlapping it.
                            _Engine.DrawRectObject(this.Panel, new Vector2(_WrappedShimComponent.Position.X - _BorderThickness, _WrappedShimComponent.Position.Y - _BorderThickness), _WrappedShimComponent.Width + _BorderThickness * 2, _BorderThickness, _BorderColor, 0, this.Origin, Vector2.One, Depth, null , false, true);
                            // Left
                            _Engine.DrawRectObject(this.Panel, new Vector2(_WrappedShimComponent.Position.X - _BorderThickness, _WrappedShimComponent.Position.Y), _BorderThickness, _WrappedShimComponent.Height, _BorderColor, 0, this.Origin, Vector2.One, Depth, null , false, true);
                            // Right
                            _Engine.DrawRectObject(this.Panel, new Vector2(_WrappedShimComponent.Position.X + _WrappedShimComponent.Width, _WrappedShimComponent.Position.Y), _BorderThickness, _WrappedShimComponent.Height, _BorderColor, 0, this.Origin, Vector2.One, Depth, null , false, true);
                            // Bottom
                            _Engine.DrawRectObject(this.Panel, new Vector2(_WrappedShimComponent.Position.X - _BorderThickness, _WrappedShimComponent.Position.Y + _WrappedShimComponent.Height), _WrappedShimComponent.Width + _BorderThickness * 2, _BorderThickness, _BorderColor, 0, this.Origin, Vector2.One, Depth, null , false, true);
                        }
                    }
                    if (_BackgroundColor.A != 0)
                    {
                        if (ScreenComponentColor.A != 0)
                        {
                            // The background rectangle covers exactly the shim's area and is drawn
                            // at Depth plus twice the offset.
                            _Engine.DrawRectObject(this.Panel, _WrappedShimComponent.Position, _WrappedShimComponent.Width, _WrappedShimComponent.Height, _BackgroundColor, 0, this.Origin, Vector2.One, Depth + _BackgroundDepthOffset * 2, null , false, true);
                        }
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Comes from the wrapped shim, so the value belongs to whichever shim is current.
        /// </summary>
        public FreeFormItemData FreeFormItemData
        {
            get
            {
                return ((IContentShim)_WrappedShimComponent).FreeFormItemData;
            }
        }

        public ComponentCreationData CreationData
        {
            get
            {
                return _CreationData;
            }
        }

        /// <summary>
        /// Where the current content came from. It selects which update method
        /// DetermineShimFromContentType calls on the wrapped shim.
        /// </summary>
        public enum LiveDataContentSource
        {
            UNKNOWN,
            CONTENT,
            CATEGORY,
            URL,
            TEXT
        };

        /// <summary>
        /// Property get and set go straight to the wrapped shim, so which names are supported
        /// depends on its class.
        /// </summary>
        public bool SetPropertyValue(string propName, object propValue)
        {
            return ((IContentShim)_WrappedShimComponent).SetPropertyValue(propName, propValue);
        }

        public bool GetPropertyValue(string propName, ref object propValue)
        {
            return ((IContentShim)_WrappedShimComponent).GetPropertyValue(propName, ref propValue);
        }


        // IMCPContentItemComponent
        public override void ResetContent()
        {
            // Resets the wrapped shim before the base component.
            if (null != _WrappedShimComponent)
            {
                _WrappedShimComponent.ResetContent();
            }

            base.ResetContent();
        }

        /// <summary>
        /// Forwards the reset to the pending download ticket, the wrapped shim and the background
        /// image.
        /// </summary>
        public override void SignalTicketOfItemReset()
        {
            if (_AssetTicket != null)
            {
                _AssetTicket.ItemReset();
            }
            _WrappedShimComponent?.SignalTicketOfItemReset();
            _BackgroundComponent?.SignalTicketOfItemReset();
        }

        /// <summary>
        /// Each behavior kind present on the schedule entry is loaded into Manager, and play
        /// behaviors are fired on the wrapped shim right away. A null entry or an empty section is
        /// skipped.
        /// </summary>
        public void ConfigureBehaviors(ContentManager.DataModel.ScheduledContent sc)
        {
            if (!string.IsNullOrEmpty(sc?.ClickBehaviors?.InnerContent))
            {
                Manager.SetClickBehaviors(sc.ClickBehaviors.InnerContent);
            }
            if (sc?.PlayBehaviors != null && !String.IsNullOrEmpty(sc.PlayBehaviors.InnerContent))
            {
                Manager.SetPlayBehaviors(sc.PlayBehaviors.InnerContent);
                _WrappedShimComponent?.TriggerPlayBehavior();
            }
            if (!string.IsNullOrEmpty(sc?.TriggeredBehaviors?.InnerContent))
            {
                Manager.SetTriggeredBehaviors(sc.TriggeredBehaviors.InnerContent);
            }
        }

        /// <summary>
        /// Invoked by a TextShim through SetNewVariableValue; an empty name is ignored. It uses
        /// _BehaviorManager directly, which SwitchToDifferentShim creates through Manager before
        /// subscribing this method.
        /// </summary>
        public void SetNewVariable(string varname, string varvalue, bool persistent)
        {
            if (!String.IsNullOrEmpty(varname))
            {
                // Builds a script call such as Player.SetPersistentVariable(name,"value"). The
                // value is quoted, so commas, quotes and semicolons in it stay part of it.
                var variableBehavior = new ExecuteScriptBehavior { Script = string.Format("Player.Set{0}Variable({1},{2})", persistent ? "Persistent" : string.Empty, varname, Signage.ScriptStatement.QuoteArg(varvalue)) };
                _BehaviorManager.RunBehavior(variableBehavior);
            }
        }

        /// <summary>
        /// Adds the wrapped shim and the background to the parent before this component;
        /// RemoveComponent removes them in reverse order.
        /// </summary>
        public override bool AddComponent(RENRORIX.GameScreen parent)
        {
            _WrappedShimComponent?.AddComponent(parent);
            _BackgroundComponent?.AddComponent(parent);
            return base.AddComponent(parent);
        }

        public override void RemoveComponent()
        {
            _BackgroundComponent?.RemoveComponent();
            _WrappedShimComponent?.RemoveComponent();
            base.RemoveComponent();
        }

        /// <summary>
        /// Returns true only when the wrapped shim supports media control and the command ran.
        /// Commands with data need the exact boxed type: TimeSpan for seeks, bool for mute, float
        /// for balance and UInt32 for volume. For example, a boxed int volume of 50 returns false,
        /// and so does any command not listed.
        /// </summary>
        public bool PassMediaCommandToShim(RENRORIX.Contracts.MediaCommands command, object data)
        {
            bool result = false;

            if ((_WrappedShimComponent != null) && (_WrappedShimComponent is IMediaControlledContent))
            {
                IMediaControlledContent mediaControlledContent = _WrappedShimComponent as IMediaControlledContent;

                switch (command)
                {
                    case MediaCommands.COMMAND_PLAY:
                        mediaControlledContent.Play();
                        result = true;
                        break;

                    case MediaCommands.COMMAND_TOGGLEPLAY:
                        mediaControlledContent.TogglePlay();
                        result = true;
                        break;

                    case MediaCommands.COMMAND_PAUSE:
                        mediaControlledContent.Pause();
                        result = true;
                        break;

                    case MediaCommands.COMMAND_STOP:
                        mediaControlledContent.Stop();
                        result = true;
                        break;

                    case MediaCommands.COMMAND_SEEKTO:
                        if ((data != null) && (data is TimeSpan))
                        {
                            mediaControlledContent.SeekTo((TimeSpan) data);
                            result = true;
                        }
                        break;

                    case MediaCommands.COMMAND_SEEKBY:
                        if ((data != null) && (data is TimeSpan))
                        {
                            mediaControlledContent.SeekBy((TimeSpan) data);
                            result = true;
                        }
                        break;

                    case MediaCommands.COMMAND_MUTE_SET:
                        if ((data != null) && (data is Boolean))
                        {
                            mediaControlledContent.Mute = (Boolean) data;
                            result = true;
                        }
                        break;

                    case MediaCommands.COMMAND_MUTE_TOGGLE:
                        mediaControlledContent.ToggleMute();
                        result = true;
                        break;

                    case MediaCommands.COMMAND_SET_BALANCE:
                        if ((data != null) && (data is float))
                        {
                            mediaControlledContent.SetBalance((float) data);
                            result = true;
                        }
                        break;

                    case MediaCommands.COMMAND_SET_VOLUME:
                        if ((data != null) && (data is UInt32))
                        {
                            mediaControlledContent.Volume = (UInt32) data;
                            result = true;
                        }
                        break;
                }
            }

            return result;
        }
    }
}
