/*
 * Displays one image inside a pinch-zoomable panel, taking it from an asset ticket, a file path or
 * a ready Texture2D. File loads run on a background Task that either asks the content manager for
 * a Texture2DEnhanced or builds an APNGHelper. Each frame, Update collects the result: the worker
 * parks a texture in _asyncNextTexture or sets a reset event, and _TextureSource tells
 * UpdateTexture which path to poll. When one loader yields nothing, the other is tried once before
 * the component is marked done. Once a texture and its true dimensions are known,
 * CalcImageRenderPanel fits a child render panel inside _ZoomPanelScaler by scale mode, and Draw
 * renders the texture into that panel, optionally through a source rectangle.
 */
using Common.Component;
using Common.Engine;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace RENRORIX.Component
{
    /// <summary>
    /// Component geometry (position, origins, size) lives on _ZoomPanelScaler, while the image
    /// itself is drawn into _ImageRenderPanel, a child panel recomputed whenever
    /// _NeedToCalculateRenderPanel is raised.
    /// </summary>
    public class ImageComponent : ScreenComponent, IZoomCommandHandler
    {
        /// <summary>
        /// Passed to AsyncReadTexture to force one loader: PNG forces the APNG helper,
        /// CONTENT_MANAGER sends only ".apng" files to the helper, and NO_PREFERENCE decides by
        /// extension.
        /// </summary>
        public enum PreferredLoaderTypes { NO_PREFERENCE, PNG, CONTENT_MANAGER };
        // Allows publishers to know whether an image load was successful or not...
        public enum StatusCodes { UNKNOWN = -1, NEWIMAGELOADED = 0, NOIMAGELOADED = 1 };
        /// <summary>
        /// Starts signalled so the first AsyncReadTexture does not wait; the content-manager worker
        /// resets it while loading and sets it again once its texture is parked.
        /// </summary>
        protected ManualResetEvent _AsyncLoadThreadStartEvent = new ManualResetEvent(true);
        /// <summary>
        /// Set by the content-manager worker when the load returned null; UpdateContentMgrLoad
        /// polls it without blocking to detect a failed load.
        /// </summary>
        protected ManualResetEvent _AsyncLoadNoTexture = new ManualResetEvent(false);
        // Allows source rect augmentation for mega-dimension images 
        //   (generally larger than either 4k x 4k or the maximum supported resolution for the device GPU)
        private RectangleF? _SourceRectangle = null;
        /// <summary>
        /// Texture drawn by Draw; for APNG assets it is replaced every frame with the helper's
        /// current frame.
        /// </summary>
        protected Texture2D _ImageTexture = null;
        protected Color _BackgroundColor = Color.Black;
        protected PanelScaler _ImageRenderPanel = null;
        // Allows fail-safe attempts at multiple load techniques for an asset in one run
        bool _AttemptedBothImageLoaders = false;
        /// <summary>
        /// Set while the asset of the current ticket is not yet available on the filesystem.
        /// </summary>
        bool _PendingTicketDownload = false;
        /// <summary>
        /// Allows non-GC access to the filename associated with an Async load operation.
        /// </summary>
        protected string _AsyncLoadFilename = null;
        /// <summary>
        /// Allows the load of an image texture and/or apng asset to be separated, asynchronously, from
        /// the parent thread.
        /// </summary>
        protected CancellationTokenSource _AsynCancellationToken = null;
        /// <summary>
        /// Handle on our task instance for loading, separating, and decoding the background texture.
        /// </summary>
        protected Task _asyncTextureLoaderTask = null;
        /// <summary>
        /// Non-GC reference to hold the freshly loaded, decoded, and separated texture data
        /// until the main thread is ready to assume responsibility.
        /// Having an additional reference until the handoff is tidier than the alternative,
        /// which involves locking the loader thread should a handoff be delayed for any reason.
        /// </summary>
        protected Texture2D _asyncNextTexture = null;
        // Allows checking of current image ticket validity
        protected IAssetTicket _ImageAssetTicket = null;
        /// <summary>
        /// Full image size reported by the loader, which can differ from the texture's own size;
        /// render panel calculation is skipped while either axis is zero.
        /// </summary>
        protected Point _TrueImageDimensions = Point.Zero;
        /// <summary>
        /// Outer panel that owns position, size, depth and pinch-zoom state; created in the
        /// constructor and set to null only in Dispose.
        /// </summary>
        private PanelScaler _ZoomPanelScaler = null;
        protected APNGHelper _ApngHelper = null;
        /// <summary>
        /// True when the next load goes through the APNG helper rather than the content manager.
        /// </summary>
        protected bool _IsApng = false;
        /// <summary>
        /// Ensures the helper's dimensions are copied and a panel recalculation is requested only
        /// once per load, not on every animation frame.
        /// </summary>
        protected bool _ApngDimensionsSet = false;
        public ImagePanelRenderInformation.OnLastKnownRenderInformationChanged OnNewRenderPanelSetUp = null;
        /// <summary>
        /// Tells UpdateTexture which loader to poll; Processing means a worker is still running,
        /// and each worker switches it when it finishes.
        /// </summary>
        protected TextureSourceType _TextureSource = TextureSourceType.Processing;
        /// <summary>
        /// Returns the loaded texture's own size, or (0,0) when nothing is loaded; this may differ
        /// from _TrueImageDimensions.
        /// </summary>
        public Point ImageSize
        {
            get
            {
                Point ptRet = Point.Zero;
                if (_ImageTexture != null)
                    ptRet = new Point(_ImageTexture.Width, _ImageTexture.Height);
                return ptRet;
            }
        }

        public Color BackgroundColor
        {
            get { return _BackgroundColor; }
            set
            {
                // Forwarded to the zoom panel, so this setter assumes the component has not been
                // disposed.
                _BackgroundColor = value;
                _ZoomPanelScaler.BackgroundColor = BackgroundColor;
            }
        }

        #region IScreenComponentRenderTransforms Implementation

        /// <summary>
        /// These overrides store on the zoom panel and request a render panel recalculation only
        /// when the value actually changes.
        /// </summary>
        public override Vector2 Position
        {
            get { return _ZoomPanelScaler.Position; }
            set
            {
                if (_ZoomPanelScaler.Position != value)
                    _NeedToCalculateRenderPanel = true;
                _ZoomPanelScaler.Position = value;
            }
        }

        public override Vector2 Origin
        {
            get { return _ZoomPanelScaler.Origin; }
            set
            {
                if (_ZoomPanelScaler.Origin != value)
                    _NeedToCalculateRenderPanel = true;
                _ZoomPanelScaler.Origin = value;

            }
        }

        public override Vector2 RelativeOrigin
        {
            get { return _ZoomPanelScaler.RelativeOrigin; }
            set
            {
                if (_ZoomPanelScaler.RelativeOrigin != value)
                    _NeedToCalculateRenderPanel = true;
                _ZoomPanelScaler.RelativeOrigin = value;
            }
        }

        public override float Depth
        {
            get
            {
                return base.Depth;
            }
            set
            {
                // Changes under 0.0001 are ignored, the same step used to place the image panel
                // just in front of the component.
                if (Math.Abs(base.Depth - value) > 0.0001)
                    _NeedToCalculateRenderPanel = true;
                base.Depth = value;
                _ZoomPanelScaler.Depth = value;
            }
        }
        #endregion
        private ScaleModeEnum _ScaleModeEnum = ScaleModeEnum.FillProportionate;
        protected string _ScaleMode = Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.FillProportionate);
        public bool LockAspectRatio { get; set; }
        /// <summary>
        /// Accepts any casing of a ScaleModeEnum name; a string matching none is stored in
        /// _ScaleMode but leaves the effective mode unchanged.
        /// </summary>
        public virtual string ScaleMode
        {
            get { return _ScaleMode; }
            set
            {

                if (_ScaleMode != value)
                {
                    _NeedToCalculateRenderPanel = true;
                    _ScaleMode = value;
                    if (Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.FillProportionate).Equals(value, StringComparison.OrdinalIgnoreCase))
                        _ScaleModeEnum = ScaleModeEnum.FillProportionate;
                    else if (Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.FillNonProportionate).Equals(value, StringComparison.OrdinalIgnoreCase))
                        _ScaleModeEnum = ScaleModeEnum.FillNonProportionate;
                    else if (Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.Center).Equals(value, StringComparison.OrdinalIgnoreCase))
                        _ScaleModeEnum = ScaleModeEnum.Center;
                    else if (Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.None).Equals(value, StringComparison.OrdinalIgnoreCase))
                        _ScaleModeEnum = ScaleModeEnum.None;
                    else if (Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.FillProportionateTopLeft).Equals(value, StringComparison.OrdinalIgnoreCase))
                        _ScaleModeEnum = ScaleModeEnum.FillProportionateTopLeft;
                    else if (Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.ClipProportionate).Equals(value, StringComparison.OrdinalIgnoreCase))
                        _ScaleModeEnum = ScaleModeEnum.ClipProportionate;
                }
            }
        }

        public ImagePanelRenderInformation LastKnownRenderInformation { get; private set; } = null;
        #region IScreenComponentRenderPanel Implementation
        public override int Width
        {
            get { return _ZoomPanelScaler.Width; }
            set
            {
                // Some serializers reset the dimensions for all screen components after they are loaded...
                if (_ZoomPanelScaler.Width != value)
                    _NeedToCalculateRenderPanel = true;
                // Width and height both go through ResetOriginalSize so the zoom panel's base size
                // follows the new dimensions and not only the current one.
                _ZoomPanelScaler.ResetOriginalSize(value, _ZoomPanelScaler.Height);
                _ZoomPanelScaler.Width = value;
            }
        }
        public override int Height
        {
            get { return _ZoomPanelScaler.Height; }
            set
            {
                if (_ZoomPanelScaler.Height != value)
                    _NeedToCalculateRenderPanel = true;
                _ZoomPanelScaler.ResetOriginalSize(_ZoomPanelScaler.Width, value);
                _ZoomPanelScaler.Height = value;
            }
        }
        #endregion
        /// <summary>
        /// Reports false when the zoom panel is gone, and silently ignores writes in that case.
        /// </summary>
        public override bool CanPinchAndZoom
        {
            get { return _ZoomPanelScaler != null && _ZoomPanelScaler.CanUserPinchZoomPan; }
            set { if (_ZoomPanelScaler != null) _ZoomPanelScaler.CanUserPinchZoomPan = value; }
        }

        public bool CanPinchRotate
        {
            get
            {
                return (_ZoomPanelScaler != null && _ZoomPanelScaler.CanUserPinchRotate);
            }
            set { if (_ZoomPanelScaler != null) _ZoomPanelScaler.CanUserPinchRotate = value; }
        }

        /// <summary>
        /// Returns true when no zoom panel exists, so callers see the argument as accepted.
        /// </summary>
        public bool PassPinchZoomArgument(string name, string value)
        {
            return (_ZoomPanelScaler == null ? true : _ZoomPanelScaler.SetArgument(name, value));
        }

        /// <summary>
        /// The render color is currently the component color unchanged; it is refreshed when that
        /// color changes and before each asynchronous load.
        /// </summary>
        private void CalculateRenderColor()
        {
            _FinalRenderColor = ScreenComponentColor;
        }

        public override Color ScreenComponentColor
        {
            get
            {
                return base.ScreenComponentColor;
            }
            set
            {
                if (base.ScreenComponentColor != value)
                {
                    base.ScreenComponentColor = value;

                    CalculateRenderColor();
                }
            }
        }

        /// <summary>
        /// Tint used by Draw; set only through CalculateRenderColor.
        /// </summary>
        Color _FinalRenderColor;
        /// <summary>
        /// Raised by any geometry, texture or scale change and cleared only once
        /// CalcImageRenderPanel finds a texture with non-zero true dimensions, so the calculation
        /// retries every Update until then.
        /// </summary>
        bool _NeedToCalculateRenderPanel = false;

        /// <summary>
        /// Full path of the last file handed to a loader; ReadFile skips loading when asked for the
        /// same path again.
        /// </summary>
        private string _CurFileName = string.Empty;
        /// <summary>
        /// Starts true so the first calculation creates the render panel; SetTexture raises it to
        /// force the panel to be rebuilt for a new texture.
        /// </summary>
        private bool _TextureChanged = true;
        /// <summary>
        /// Constructor.
        /// 
        /// This component does not support audio tags...
        /// </summary>        
        public ImageComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
            // Zoom panel starts at the parent panel's size and is named after it.
            _ZoomPanelScaler = new PanelScaler(parentScreen, contentManager, panel, panel.Name + "-ChildComponent", panel.Width, panel.Height);
            _ZoomPanelScaler.SupportsZoomableControls = true;
        }
        private void StoreNewFileName(string filename)
        {
            _CurFileName = filename;
        }

        /// <summary>
        /// requests that the image transferred to the Screen Component be read from the contents manager.
        /// </summary>
        /// <param name="imageTicket"></param>
        public int Read(IAssetTicket imageTicket)
        {
            // The reset runs first because it disposes the currently held ticket; doing it after
            // storing the new ticket would dispose the ticket just received.
            ResetImageContent();
            return ReadInternal(imageTicket);
        }

        protected int ReadInternal(IAssetTicket imageTicket)
        {
            // Returns -1 for a null ticket or a ticket not yet on the filesystem, otherwise
            // ReadFile's result.
            int iRet = -1;
            if (imageTicket != null)
            {
                _ImageAssetTicket = imageTicket;
                iRet = ReadTicket();
                Initialized = true;
            }
            else
            {
                // A null ticket ends the component at once and reports NOIMAGELOADED.
                _Done = true;
                SwitchToNewImage();
                ClearImage();
            }
            return iRet;
        }

        protected void ResetImageContent()
        {
            // The helper is released below, so the same file has to be loaded again.
            if (_ApngHelper != null)
                StoreNewFileName(string.Empty);
            ClearPngHelper();
            ClearTicket();
        }

        /// <summary>
        /// Note that we are going to ensure that the texture in the source is disposed of by the new component first and
        /// then we are going to inform the new component that it is no longer responsible for the texture. -- The
        /// supplied texture will be set to null as a courtesy in case we want to use the source component at a
        /// later time for some reason. At the very least, this will allow a Texture2DEnhanced instance to self-destruct correctly
        /// and recover usage.
        /// </summary>
        /// <param name="texture"></param>
        public int Read(Texture2D texture)
        {
            // Cancels any running worker first so it cannot hand over a texture after the external
            // one has been set.
            DisposeLoadTask();
            // External makes UpdateTexture discard leftovers from both loaders instead of polling
            // them.
            _TextureSource = TextureSourceType.External;
            if (texture != null)
                _TrueImageDimensions = new Point(texture.Width, texture.Height);
            ResetImageContent();
            SetTexture(texture);
            // A null texture marks the component done immediately; the return value is
            // SwitchToNewImage's 0 or -1.
            if (texture == null)
                _Done = true;
            return SwitchToNewImage();
        }

        /// <summary>
        /// Description:  Setter for any screen component derivations which really need the texture directly.
        /// 
        /// While we could have used Read(ScreenComponent component, Texture2D texture), doing otherwise would have
        /// killed our ability to pool orphaned ImageComponent elements in the order in which they arrived...
        /// </summary>
        /// <param name="texture"></param>
        protected virtual void SetTexture(Texture2D texture)
        {
            // Status reflects only whether a texture is present; the texture field, change flag
            // and recalculation flag are always updated together.
            if (texture != null)
                StatusCode = (int)StatusCodes.NEWIMAGELOADED;
            else
                StatusCode = (int)StatusCodes.NOIMAGELOADED;
            _ImageTexture = texture;
            _TextureChanged = true;
            _NeedToCalculateRenderPanel = true;
        }

        /// <summary>
        /// Processing while a worker runs, ContentMgrLoad or PngHelper once a worker has finished,
        /// External for textures supplied directly.
        /// </summary>
        protected enum TextureSourceType { Processing, ContentMgrLoad, PngHelper, External };

        /// <summary>
        /// requests that the image transferred to the Ltexture is read from the supplied filename.
        /// </summary>
        /// <param name="filename"></param>
        public int Read(string filename)
        {
            // Returns 0 when the file exists and -1 when the name is empty or the file is missing.
            ResetImageContent();
            return ReadFile(filename);
        }

        protected int ReadTicket()
        {
            int iRet = -1;
            // Cleared first so a ticket that is now on the filesystem or in error no longer
            // suppresses the loader fallback.
            _PendingTicketDownload = false;
            if (_ImageAssetTicket != null)
            {
                // Resetting the ticket's update event means Update rereads the ticket only after
                // the next signal.
                _ImageAssetTicket.AssetUpdatEvent.Event.Reset();
                if (!string.IsNullOrEmpty(_ImageAssetTicket.Storage.Path) && _ImageAssetTicket.Storage.Medium == AssetStorageMedium.Filesystem)
                {
                    // ReadFile combines this path with the content root; Path.Combine returns the
                    // second path unchanged when it is rooted.
                    iRet = ReadFile(_ImageAssetTicket.Storage.Path);   
                }
                else
                {
                    ClearImage();
                    // An errored ticket ends the component; otherwise the asset is assumed to be
                    // still downloading and the read is retried on the next update event.
                    if (_ImageAssetTicket.Storage.IsError())
                        _Done = true;
                    else
                        _PendingTicketDownload = true;
                }
            }
            return iRet;
        }

        /// <summary>
        /// A weak attempt at parallelization using tasks. Cooperates with .Update to ensure
        /// that the Content Manager Load Asset status and the PNG Apng status are synchronized.
        /// </summary>
        /// <param name="filename"></param>
        protected void AsyncReadTexture(string filename, PreferredLoaderTypes loader = PreferredLoaderTypes.NO_PREFERENCE)
        {
            // Gives a previous content-manager worker up to 500 ms to park its texture; the wait
            // returns at once when the event is already set.
            _AsyncLoadThreadStartEvent.WaitOne(500);

            _IsApng = false;
            _ApngDimensionsSet = false;
            ClearPngHelper();

            bool isApng = false;
            if (!string.IsNullOrEmpty(filename))
            {
                string ext = Path.GetExtension(filename);
                if (!string.IsNullOrEmpty(ext))
                {
                    ext = ext.ToUpper();
                    isApng = (ext == ".APNG");
                    // Both ".png" and ".apng" go to the APNG helper by default; for example
                    // "photo.PNG" gives ext ".PNG", so _IsApng is true while isApng stays false.
                    if (isApng || ext == ".PNG")
                        _IsApng = true;
                }
            }
            // A new filename re-arms the loader fallback; HandleUnsuccessfulTextureLoad passes the
            // same name back, so the flag survives its retry.
            if (!string.Equals(_AsyncLoadFilename, filename, StringComparison.OrdinalIgnoreCase))
                _AttemptedBothImageLoaders = false;
            _AsyncLoadFilename = filename;
            switch (loader)
            {
                // With this preference only ".apng" files use the helper, so a ".png" that the
                // helper could not open is retried through the content manager.
                case PreferredLoaderTypes.CONTENT_MANAGER:
                    _IsApng = isApng;
                    break;
                case PreferredLoaderTypes.PNG:
                    _IsApng = true;
                    break;
                default:
                    break;
            }

            CalculateRenderColor();
            // An empty filename starts no worker, leaving the helper cleared and the previous task
            // untouched.
            if (!string.IsNullOrEmpty(filename))
            {
                // Cancels and drops the previous task and its token source, so a fresh source is
                // created for the new worker.
                DisposeLoadTask();
                if (_AsynCancellationToken == null)
                    _AsynCancellationToken = new CancellationTokenSource();
                _TextureSource = TextureSourceType.Processing;
                if (!_IsApng)
                    _asyncTextureLoaderTask = new Task(AsyncReadWorker, _AsynCancellationToken.Token);
                else
                {
                    // Only the APNG path re-opens the component here; the content-manager path
                    // relies on the caller's state.
                    _Done = false;
                    _asyncTextureLoaderTask = new Task(AsyncAPNGWorker, _AsynCancellationToken.Token);
                }
                _asyncTextureLoaderTask.Start();
            }
            return;
        }

        protected void AsyncAPNGWorker()
        {
            // The token source is captured once, so a later replacement in AsyncReadTexture does
            // not affect this run's cancellation checks.
            CancellationTokenSource cts = _AsynCancellationToken;
            try
            {
                if (cts == null || cts.IsCancellationRequested)
                    return;
                // The helper is published only after construction and a last cancellation check,
                // and disposed instead when the load was cancelled meanwhile.
                APNGHelper helper = new APNGHelper(_Engine, _AsyncLoadFilename, 30000000);
                if (cts.IsCancellationRequested)
                {
                    helper.Dispose();
                    return;
                }
                _ApngHelper = helper;
            }
            catch (Exception)
            {
            }
            // Reached after success or an exception, but not after a cancellation return, so a
            // cancelled worker leaves the source at Processing.
            _TextureSource = TextureSourceType.PngHelper;
        }
        /// <summary>
        /// Read an asset or texture directly without the intermediary of
        /// an asset ticket.
        /// </summary>
        protected void AsyncReadWorker()
        {
            CancellationTokenSource cts = _AsynCancellationToken;
            try
            {
                if (cts == null || cts.IsCancellationRequested)
                    return;
                string currentfile = _AsyncLoadFilename;
                // Cleared so a following AsyncReadTexture waits for this worker before starting
                // another.
                _AsyncLoadThreadStartEvent.Reset();
                // Wait up to 100 ms for the main thread to take over the previous texture..
                for (int i = 0; i < (20); i++)
                {
                    if (cts.IsCancellationRequested)
                        return;
                    if (_asyncNextTexture == null)
                        break;
                    Thread.Sleep(5);
                }
                if (cts.IsCancellationRequested)
                    return;
                _AsyncLoadNoTexture?.Reset();
                _TrueImageDimensions = new Point(0, 0);
                // Any exception from the load is swallowed below; on a null result the true
                // dimensions remain (0,0).
                Texture2DEnhanced nextTexture = _ContentManager.Load<Texture2DEnhanced>(this, currentfile);
                if (nextTexture != null)
                    _TrueImageDimensions = nextTexture.TrueImageDimensions;
                else
                    _TrueImageDimensions = new Point(0, 0);
                if (cts.IsCancellationRequested)
                    return;
                // The texture is parked for UpdateContentMgrLoad to take over on the main thread;
                // a null result sets the no-texture event instead.
                _asyncNextTexture = nextTexture;
                if (nextTexture == null && _AsyncLoadNoTexture != null)
                    _AsyncLoadNoTexture.Set();
                _AsyncLoadThreadStartEvent.Set();
            }
            catch (Exception)
            {
            }
            _TextureSource = TextureSourceType.ContentMgrLoad;
        }

        protected int ReadFile(string filename)
        {
            int retVal = -1;
            if (!string.IsNullOrEmpty(filename))
            {
                // Relative names are resolved against the content root before the existence check.
                filename = Path.Combine(_ContentManager.RootDirectory, filename);
                if (File.Exists(filename))
                {
                    _NeedToCalculateRenderPanel = true;
                    // Compares full paths case-sensitively, so repeating the current file only
                    // requests a panel recalculation.
                    if (!filename.Equals(_CurFileName))
                    {
                        // ZIP files are not decoded here; the image is cleared and the component
                        // waits for later content.
                        if (Path.GetExtension(filename).ToUpper() == ".ZIP")
                        {
                            if (_ImageTexture != null)
                                ResetImageContent();
                            ClearImage(); // Allows a NEW pre-load to begin.
                        }
                        else
                        {
                            // Clears the visible texture and records the name before starting the
                            // worker so a repeated read is not started twice.
                            SetTexture(null);
                            StoreNewFileName(filename);
                            AsyncReadTexture(filename);
                        }
                    }
                    retVal = 0;
                }
                else
                {
                    // A missing file ends the component with NOIMAGELOADED status.
                    ClearImage(); // Allows a NEW pre-load to begin.
                    _Done = true;
                }
            }
            else
            {
                // An empty name still runs AsyncReadTexture to dispose any helper and record the
                // empty filename, then ends the component.
                AsyncReadTexture(string.Empty);
                ClearImage(); // Allows a NEW pre-load to begin.
                _Done = true;
            }
            Initialized = true;
            return retVal;
        }

        /// <summary>
        /// Leaves no texture, zero true dimensions and no current filename, so the next ReadFile
        /// for any path starts a fresh load.
        /// </summary>
        private void ClearImage()
        {
            _TrueImageDimensions = new Point(0, 0);
            SetTexture(null);
            StoreNewFileName(string.Empty);
        }

        protected void UpdateTexture(GameTime gameTime)
        {
            // The loader that delivered the image is polled and leftovers of the other loader are
            // discarded; during Processing nothing happens.
            switch (_TextureSource)
            {
                case TextureSourceType.ContentMgrLoad:
                    // Despite its name, this value is true when no failure was signalled; false
                    // triggers the fallback.
                    bool textureSourceError = UpdateContentMgrLoad();
                    ClearPngHelper();
                    if (!textureSourceError)
                        HandleUnsuccessfulTextureLoad();
                    break;
                case TextureSourceType.PngHelper:
                    // False means the helper is missing or reported a bad format, which triggers
                    // the fallback.
                    bool pngHelperError = UpdatePngHelper(gameTime);
                    ClearContentMgrLoad();
                    if (!pngHelperError)
                        HandleUnsuccessfulTextureLoad();
                    break;
                case TextureSourceType.External:
                    ClearContentMgrLoad();
                    ClearPngHelper();
                    break;
                default:
                    break;
            }
        }

        private void HandleUnsuccessfulTextureLoad()
        {
            // Ignored while an image is showing or a ticket download is pending; otherwise the
            // other loader gets exactly one attempt before the component is marked done.
            if (_ImageTexture == null && !_PendingTicketDownload)
            {
                if (_AttemptedBothImageLoaders)
                {
                    _Done = true;
                    return;
                }
                _AttemptedBothImageLoaders = true;
                // For example a ".jpg" first fails in the content manager, is retried with the PNG
                // helper, and a second failure sets _Done.
                if (_TextureSource == TextureSourceType.ContentMgrLoad)
                {
                    AsyncReadTexture(_AsyncLoadFilename, PreferredLoaderTypes.PNG);
                }
                else if (_TextureSource == TextureSourceType.PngHelper)
                {
                    AsyncReadTexture(_AsyncLoadFilename, PreferredLoaderTypes.CONTENT_MANAGER);
                }
            }
        }

        private bool UpdateContentMgrLoad()
        {
            bool noTextureError = true;
            // WaitOne(0) only tests the event, so polling never blocks the frame.
            if (_AsyncLoadNoTexture != null && _AsyncLoadNoTexture.WaitOne(0))
                noTextureError = false;
            // Handing the texture over and nulling the slot also releases the worker's 100 ms wait
            // for the next load.
            if (_asyncNextTexture != null)
            {
                SetTexture(_asyncNextTexture);
                _asyncNextTexture = null;
                SwitchToNewImage();
            }
            return noTextureError;
        }

        private bool UpdatePngHelper(GameTime gameTime)
        {
            // Returns true only while a helper exists and reports a valid format.
            bool textureError = false;
            if (_ApngHelper != null)
            {
                textureError = true;
                if (_ApngHelper.BadImageFormat)
                {
                    StatusCode = (int)StatusCodes.NOIMAGELOADED;
                    textureError = false;
                }
                else
                {
                    _ApngHelper.Update(gameTime);
                    // Frames are assigned directly instead of through SetTexture so the render
                    // panel is not rebuilt on every animation frame.
                    _ImageTexture = _ApngHelper.CurrentRenderedFrame;
                    if (!_ApngDimensionsSet)
                    {
                        _TrueImageDimensions = _ApngHelper.Dimensions;
                        _ApngDimensionsSet = true;
                        _NeedToCalculateRenderPanel = true;
                    }
                    if (_ImageTexture != null && StatusCode != (int)StatusCodes.NEWIMAGELOADED)
                        StatusCode = (int)StatusCodes.NEWIMAGELOADED;
                }
            }
            return textureError;
        }

        private void ClearContentMgrLoad()
        {
            _AsyncLoadNoTexture?.Reset();
            _asyncNextTexture = null;
        }

        private void ClearPngHelper()
        {
            // Disposing the helper also drops the frames it produced; callers then reload from the
            // file.
            _ApngHelper?.Dispose();
            _ApngHelper = null;
        }

        private void ClearImagePanel()
        {
            if (_ImageRenderPanel != null)
            {
                _ImageRenderPanel.RemoveComponent();
                _ImageRenderPanel.Dispose();
                _ImageRenderPanel = null;
            }
        }

        private void CalcImageRenderPanel()
        {
            // Without a texture and positive true dimensions nothing is computed and the flag
            // stays set for the next Update.
            if (_ImageTexture != null && _TrueImageDimensions.X > 0 && _TrueImageDimensions.Y > 0)
            {
                _NeedToCalculateRenderPanel = false;
                // The panel is rebuilt only for a new texture; size, position and mode changes
                // reuse it.
                if (_TextureChanged || _ImageRenderPanel == null)
                {
                    _TextureChanged = false;
                    ClearImagePanel();
                    int MaxX = _ImageTexture.Width;
                    int MaxY = _ImageTexture.Height;
                    // In mode None the initial panel size is capped to the component, e.g. a
                    // 2000x1000 texture in an 800x600 component starts at 800x600.
                    if (_ScaleModeEnum == ScaleModeEnum.None)
                    {
                        MaxX = Math.Min(MaxX, Width);
                        MaxY = Math.Min(MaxY, Height);
                    }
                    _ImageRenderPanel = new PanelScaler(Parent, _ContentManager, _ZoomPanelScaler, "Image-Modifier Panel", MaxX, MaxY);
                }
                _SourceRectangle = null;
                // Now, invert scaling and stretch in order to get the image completely on the render panel.
                _ImageRenderPanel.Origin = Vector2.Zero;
                // Places the image panel 0.0001 in front of the component depth.
                _ImageRenderPanel.Depth = Depth - 0.0001f;
                // A fitting image keeps its true size and is centered, e.g. 400x300 in 800x600
                // lands at (200,150).
                if (_ScaleModeEnum == ScaleModeEnum.Center && _TrueImageDimensions.Y <= Height && _TrueImageDimensions.X <= Width)
                {
                    LockAspectRatio = true;
                    _ImageRenderPanel.Width = _TrueImageDimensions.X;
                    _ImageRenderPanel.Height = _TrueImageDimensions.Y;
                    _ImageRenderPanel.Position = new Vector2((Width - _ImageRenderPanel.Width) / 2.0f, (Height - _ImageRenderPanel.Height) / 2.0f);
                }
                else if (_ScaleModeEnum == ScaleModeEnum.FillProportionate || (_ScaleModeEnum == ScaleModeEnum.Center && (_TrueImageDimensions.Y >= Height || _TrueImageDimensions.X >= Width)))
                {
                    LockAspectRatio = true;
                    AdjustRenderPanelSizeProportionate();
                    _ImageRenderPanel.Position = new Vector2((Width - _ImageRenderPanel.Width) / 2.0f, (Height - _ImageRenderPanel.Height) / 2.0f);
                }
                else if (_ScaleModeEnum == ScaleModeEnum.None)
                {
                    LockAspectRatio = true;
                    // Shows the top-left part at true size, scaled from texture to true pixels;
                    // e.g. true 8000x4000 on a 4000x2000 texture in 800x600 gives a 1600x1200
                    // panel and a 400x300 source rectangle.
                    _ImageRenderPanel.Width = Math.Min(_TrueImageDimensions.X, Width) * _TrueImageDimensions.X / _ImageTexture.Width;
                    _ImageRenderPanel.Height = Math.Min(_TrueImageDimensions.Y, Height) * _TrueImageDimensions.Y / _ImageTexture.Height;
                    _ImageRenderPanel.Position = Vector2.Zero;
                    float trueTextureScaler = (float)_TrueImageDimensions.X / (float)_ImageTexture.Width;
                    int sourceRectangleW = (Width < _TrueImageDimensions.X ? Width : _TrueImageDimensions.X);
                    int sourceRectangleH = (Height < _TrueImageDimensions.Y ? Height : _TrueImageDimensions.Y);
                    _SourceRectangle = new RectangleF(
                        0.0f,
                        0.0f,
                        sourceRectangleW / trueTextureScaler,
                        sourceRectangleH / trueTextureScaler);
                }
                else if (_ScaleModeEnum == ScaleModeEnum.FillNonProportionate)
                {// Stretch source to match destination rectangle...
                    LockAspectRatio = false;
                    _ImageRenderPanel.Width = Width;
                    _ImageRenderPanel.Height = Height;
                    _ImageRenderPanel.Position = Vector2.Zero;
                }
                else if (_ScaleModeEnum == ScaleModeEnum.FillProportionateTopLeft)
                {
                    // Same fit as FillProportionate but without centering, so no position is
                    // assigned here.
                    LockAspectRatio = true;
                    AdjustRenderPanelSizeProportionate();
                }
                else if (_ScaleModeEnum==ScaleModeEnum.ClipProportionate)
                {
                    LockAspectRatio = true;
                    // Fills the component and crops the overflow through the source rectangle.
                    AdjustRenderPanelSizeProportionate(true);
                }
                // The resulting geometry is recorded and pushed to the zoom panel and to any
                // subscriber.
                LastKnownRenderInformation = new ImagePanelRenderInformation(_ImageRenderPanel.Position, _ImageRenderPanel.Width, _ImageRenderPanel.Height, _ImageRenderPanel.Scale);
                if (_ZoomPanelScaler != null)
                {
                    _ZoomPanelScaler.LastKnownContentInfo = LastKnownRenderInformation;
                    OnNewRenderPanelSetUp?.Invoke(LastKnownRenderInformation);
                }
            }
        }

        /// <summary>
        /// Without fillContainer, fits inside the component keeping the aspect ratio; with it,
        /// covers the component and crops the centre of the texture through _SourceRectangle.
        /// </summary>
        private void AdjustRenderPanelSizeProportionate(bool fillContainer=false)
        {
            _ImageRenderPanel.Width = _ImageTexture.Width;
            _ImageRenderPanel.Height = _ImageTexture.Height;
            int w = _ImageRenderPanel.Width;
            int h = _ImageRenderPanel.Height;

            if (fillContainer)
            {
                // See which requires the smallest source-directed scaling to fit...
                float rw = (float)Width / (float)_ImageRenderPanel.Width; // container width ~= source width * rw
                float rh = (float)Height / (float)_ImageRenderPanel.Height;
                RectangleF destinationSource = new RectangleF(0, 0, 
                    (float)_ImageRenderPanel.Width, 
                    (float)_ImageRenderPanel.Height);
                // The larger of the two ratios is used, so the image covers both axes and only the
                // other axis is cropped.
                if (rw > rh)
                {
                    // Normalize so that rw (now one) can be used as multiplier for 
                    // desired properties on source image.
                    rh = Width / (float)_ImageRenderPanel.Width;
                    // Example: texture 400x400 in 800x600 gives rw 2 and rh 1.5, so the panel
                    // becomes 800x800 and the source keeps 300 rows from Y 50.
                    w = (int)((float)_ImageRenderPanel.Width * rh);
                    h = (int)((float)_ImageRenderPanel.Height * rh);
                    // Now, compute destinationSource
                    // pixels/vert = new size
                    // pixels/scaledvert = height
                    // factor is height/new size
                    destinationSource.Height = (int)((float)Height / (float)h * ((float)_ImageRenderPanel.Height));
                    destinationSource.Y = (int)(_ImageRenderPanel.Height / 2.0f - destinationSource.Height / 2.0f);
                }
                else
                {
                    // Normalize so that rh (now one) can be used as multiplier for 
                    // desired properties on source image. rh = 1, rw = width/originalwidth
                    rh = Height / (float)_ImageRenderPanel.Height;
                    // Example: texture 400x200 in 600x600 gives rh 3 over rw 1.5, so the panel
                    // becomes 1200x600 and the source keeps 200 columns from X 100.
                    w = (int)((float)_ImageRenderPanel.Width * rh);
                    h = (int)((float)_ImageRenderPanel.Height * rh);
                    destinationSource.Width = (int)((float)Width / (float)w * ((float)_ImageRenderPanel.Width));
                    destinationSource.X = (int)(_ImageRenderPanel.Width / 2.0f - destinationSource.Width / 2.0f);
                }

                _ImageRenderPanel.Width = w;
                _ImageRenderPanel.Height = h;
                _SourceRectangle = new RectangleF(destinationSource.X, destinationSource.Y, destinationSource.Width, destinationSource.Height);
            }
            else
            {
                Point trueDimensions = new Point(_TrueImageDimensions.X, _TrueImageDimensions.Y);

                // Apply the same ratio across the TRUE horizontal and vertical axes as is applied
                // between the assigned area (Width/Height) and the APPARENT size (_ImageRenderPanel.Width/Height)
                // adjust for the FACT that this adjusted assigned area must be normalized to the the TRUE
                // dimensions...
                float skewCorrector = (float)trueDimensions.X / (float)_ImageTexture.Width;
                Vector2 ar = new Vector2((float)Width / (float)trueDimensions.X, (float)Height / (float)trueDimensions.Y) * skewCorrector * GetAspectRatioModifier();
                // Now we maintain this aspect ratio when applied...
                w = (int)((Width * ar.Y) / ar.X);
                if (w < Width)
                {
                    _ImageRenderPanel.Width = w;
                    _ImageRenderPanel.Height = Height;
                }
                else
                {
                    _ImageRenderPanel.Width = Width;
                    _ImageRenderPanel.Height = (int)((Height * ar.X) / ar.Y);
                }
            }
        }

        /// <summary>
        /// Returns 0 when the switch completed and -1 when it threw; a missing texture only sets
        /// NOIMAGELOADED.
        /// </summary>
        private int SwitchToNewImage()
        {
            int iRet = -1;
            try
            {
                if (_ImageTexture != null)
                {
                    if (StatusCode != (int)StatusCodes.NEWIMAGELOADED)
                        StatusCode = (int)StatusCodes.NEWIMAGELOADED;
                    _NeedToCalculateRenderPanel = true;
                    // LoadingContent runs only when a texture is actually present.
                    LoadingContent();
                }
                else
                    StatusCode = (int)StatusCodes.NOIMAGELOADED;
                Initialized = true;
                iRet = 0;
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("Unable to switch texture", new object[] { });
                _Log.Error(errMsg, ex);
                iRet = -1;
            }
            return iRet;
        }

        /// <summary>
        /// With a locked aspect ratio, compares the texture's width/height ratio with the ratio of
        /// the render panel's combined scale and shrinks one axis; e.g. a 400x200 texture against a
        /// ratio of 1 gives (1, 0.5).
        /// </summary>
        private Vector2 GetAspectRatioModifier()
        {
            Vector2 ar = Vector2.One;
            if (LockAspectRatio)
            {
                float zoomRatio = (float)_ImageTexture.Width / (float)_ImageTexture.Height;
                Vector2 renderPanelInvScale = RENRORIXGameEngine.ConcatScaleMatrixes(_ImageRenderPanel);
                float serverRatio = renderPanelInvScale.X / renderPanelInvScale.Y;
                if (zoomRatio < serverRatio)
                {
                    float convert = zoomRatio / serverRatio;
                    ar.X = convert;
                }
                else
                {
                    float convert = serverRatio / zoomRatio;
                    ar.Y = convert;
                }
            }
            return ar;
        }

        public override void Draw()
        {
            if (_ImageRenderPanel != null && _ImageTexture != null && Visible)
            {
                // While pinch-zoom is enabled the whole texture is drawn and any crop rectangle is
                // ignored.
                RectangleF? drawRect = (_ZoomPanelScaler.CanUserPinchZoomPan ? (RectangleF?)null : _SourceRectangle);
                // Ensure real, bindable, depth is greater than zero and less than 1 while preserving
                // relative order...
                float correctedDepth = Math.Min(0.99999f, _ImageRenderPanel.Depth - 0.0001f);
                correctedDepth = Math.Max(0.00001f, correctedDepth);

                _Engine.DrawSpriteObject(
                    _ImageRenderPanel,
                    _ImageTexture,
                    Vector2.Zero,
                    drawRect,
                    _FinalRenderColor,
                    Rotation,
                    Vector2.Zero,
                    Vector2.One,
                    SpriteEffects.None,
                    correctedDepth,
                    _ZalvaTroEffectHelper.ParsedEffects[0],
                    false,
                    false,
                    true,
                    (DepthStencilState)null);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // The ticket is reread only when its update event is signalled; WaitOne(0) keeps this
            // a non-blocking check.
            if (_ImageAssetTicket != null)
                if (_ImageAssetTicket.AssetUpdatEvent.Event.WaitOne(0))
                    ReadTicket();
            CheckDone();
            UpdateTexture(gameTime);
            base.Update(gameTime);
            // The panel is recalculated last so a texture handed over in this same frame is laid
            // out before the next Draw.
            if (_NeedToCalculateRenderPanel)
                CalcImageRenderPanel();
        }

        public override void Dispose()
        {
            try
            {
                // The worker is stopped before the events it uses are closed and nulled below.
                DisposeLoadTask();
                ClearPngHelper();
            }
            catch (Exception) { }
            OnNewRenderPanelSetUp = null;
            ClearImagePanel();
            _ZoomPanelScaler?.RemoveComponent();
            _ZoomPanelScaler?.Dispose();
            _ZoomPanelScaler = null;
            ClearTicket();
            _AsyncLoadNoTexture?.Close();
            _AsyncLoadNoTexture?.Dispose();
            _AsyncLoadNoTexture = null;
            _AsyncLoadThreadStartEvent?.Close();
            _AsyncLoadThreadStartEvent?.Dispose();
            _AsyncLoadThreadStartEvent = null;
            base.Dispose();
        }

        protected void DisposeLoadTask()
        {
            try
            {
                if (_asyncTextureLoaderTask != null)
                {
                    _AsynCancellationToken?.Cancel();
                    // Waits at most 100 ms; any exception, such as disposing a task that has not
                    // finished, is swallowed and the references are dropped regardless.
                    _asyncTextureLoaderTask.Wait(100);
                    _asyncTextureLoaderTask.Dispose();
                } 
            }
            catch (Exception) { }
            _asyncTextureLoaderTask = null;
            try
            {
                _AsynCancellationToken?.Dispose();
            }
            catch (Exception) { }
            _AsynCancellationToken = null;
        }

        public override void SignalTicketOfItemReset()
        {
            // Forwards the reset to the ticket and to both panels.
            _ImageAssetTicket?.ItemReset();
            _ZoomPanelScaler?.SignalTicketOfItemReset();
            _ImageRenderPanel?.SignalTicketOfItemReset();
        }

        protected void ClearTicket()
        {
            // Disposes the held ticket; callers that need a new one store it afterwards.
            _PendingTicketDownload = false;
            if (_ImageAssetTicket != null)
            {
                _ImageAssetTicket.Dispose();
                _ImageAssetTicket = null;
            }
        }

        protected override void CheckDone()
        {
            if (!_Done)
            {
                double duration;
                // A loaded image runs for EffectiveDuration; a failed load uses
                // MinContentLoadTime, capped by EffectiveDuration when ExactDuration is set, e.g.
                // 5000 and 2000 give 2000.
                if (StatusCode == (int)StatusCodes.NEWIMAGELOADED)
                {
                    duration = EffectiveDuration;
                }
                else if (StatusCode == (int)StatusCodes.NOIMAGELOADED)
                {
                    if (EffectiveDuration > 0)
                    {
                        if (ExactDuration)
                            duration = Math.Min(EffectiveDuration, MinContentLoadTime);
                        else
                            duration = MinContentLoadTime;
                    }
                    else
                        duration = MinContentLoadTime;
                }
                else
                {
                    duration = MinContentLoadTime;
                }
                // Elapsed time is measured from ExactDurationStartTime or from
                // _ActualContentStartTime; a duration of zero or less never ends the component
                // here.
                if (duration > 0 && (ExactDuration ? _Engine.CurrentGameTime.TotalGameTime - ExactDurationStartTime : _Engine.CurrentGameTime.TotalGameTime - _ActualContentStartTime).TotalMilliseconds > duration)
                    _Done = true;
            }
        }

        /// <summary>
        /// Zoom commands go to the zoom panel; false is returned when it no longer exists.
        /// </summary>
        public bool HandleNewCommand(ZoomCommands command, object data, ZoomAnimationData animationData)
        {
            bool processed = false;
            if (_ZoomPanelScaler != null)
                processed = _ZoomPanelScaler.HandleNewCommand(command, data, animationData);
            return processed;
        }
    }
}
