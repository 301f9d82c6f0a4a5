/*
 * Hosts an Android WebView on top of the game view, placed at the screen rectangle the engine
 * computes for this component. Content arrives in one of three ways: as HTML read from a local
 * file and loaded with LoadData, as a URL when the asset is streamed, or through an asset ticket
 * whose update event Update polls. Update does the per-frame work: timed reloads, handling touch
 * flags set by the WebView's touch handler, rereading a changed ticket, a simulated centre tap
 * after an autoplay page loads, the done-timer check and repositioning when the screen coordinates
 * change. A background thread started together with the WebView waits on the shutdown,
 * config-button and menu-exited events and moves the WebView below or above the game view on the
 * UI thread. Input and the touch handler also change that z-order, and Dispose signals the thread,
 * waits briefly, then tears down the WebView and its client.
 */
using System ;
using System.IO ;
using System.Text ;

using System.Threading ;

using Android.Views ;
using Microsoft.Xna.Framework ;
using Android.Webkit ;
using Android.Widget ;
using CommonShared ;
using RENRORIX ;
using RENRORIX.Contracts ;
using Android.Views.InputMethods;

namespace Common
{
	public class WebComponent : ScreenComponent, ISeekableContent
    {
        /// <summary>
        /// Reload period. It stays TimeSpan.Zero until UrlUpdateInterval receives a parsable
        /// number, and while it is zero Update never reloads.
        /// </summary>
        TimeSpan _AutoUpdateInterval;
        /// <summary>
        /// UTC wall-clock time at which Update next reloads the page. SetUrl and the
        /// UrlUpdateInterval setter restart it from now.
        /// </summary>
        DateTime _NextAutoUpdateIntervalTime;
        string _UrlUpdateInterval;
        /// <summary>
        /// The text is stored as given, but only a value Int32.TryParse accepts changes the period.
        /// It is read as milliseconds and raised to at least 1000, so "250" gives one second and
        /// "5000" gives five seconds. Text that does not parse leaves the previous period in place.
        /// </summary>
        public string UrlUpdateInterval 
        {
            get { return _UrlUpdateInterval; }
            set { _UrlUpdateInterval = value;
                int rate;
                if (Int32.TryParse(_UrlUpdateInterval, out rate))
                { 
                    if (rate < 1000)
                        rate = 1000;
                    _AutoUpdateInterval = new TimeSpan(0, 0, 0, 0, rate); 
                    _NextAutoUpdateIntervalTime = DateTime.UtcNow + _AutoUpdateInterval;
                }
            }                
        }

        public Color BackgroundColor
        { get { return _BackgroundColor; } set { _BackgroundColor = value; } }
        protected Color _BackgroundColor = Color.Transparent; 


		/// <summary>
		/// Setting this only resets _Done and picks StatusCode EMPTY or NEWTEXT, which CheckDone
		/// uses to choose its time limit. Nothing is loaded into the WebView here; SetFile does
		/// that after assigning.
		/// </summary>
		public string WebText
		{ get { return _WebText; }
			set
			{
			    _Done = false ; 
				_WebText = value;
				if (string.IsNullOrEmpty(_WebText))
			        StatusCode = (int)StatusCodes.EMPTY ;
			    else
			        StatusCode = (int)StatusCodes.NEWTEXT; 
			}
		}
		protected string _WebText = string.Empty;

		string _FileName = string.Empty;

		#region autoplay
		/// <summary>
		/// Guards _AutoPlayMediaOnPageLoad and _SimulateCenterTouchOnNextUpdate. The WebViewClient
		/// page-finished callback and SetUrl write them, and Update reads them on the game loop.
		/// </summary>
		private object _AutoplayLock = new object() ;
		#endregion

		#region touch locking
		/// <summary>
		/// Guards _WebViewTouchTriggered, which the WebView touch handler sets and Update consumes.
		/// </summary>
		private object _TouchLock = new object();

		#endregion

		/// <summary>
		/// CheckDone switches on CREATED, NEWTEXT and EMPTY; any other value, DESTROYED and URLSet
		/// included, takes the default branch.
		/// </summary>
		public enum StatusCodes
		{
			UNKNOWN = -1 ,
			CREATED = 0 ,
			DESTROYED = 1 ,
			EMPTY = 2,
			NEWTEXT = 3 
		}

        /// <summary>
        /// These are stored in the same integer StatusCode as StatusCodes; starting at 100 keeps
        /// them from colliding with those values.
        /// </summary>
        public enum POPStatusCodes
        {
            URLSet = 100,
            BrowserClosing = 101
        }

		/// <summary>
		/// Starts at 1x1 and subscribes to the config-button event; exceptions from that part are
		/// logged and swallowed. The menu-exited subscription sits outside the try, so a failure
		/// there propagates. Both events must exist before CreateWebPlayer starts the manager
		/// thread, because that thread waits on their Event handles. Registering OnParentRemoved
		/// makes the WebView go away together with its parent.
		/// </summary>
		public WebComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
		{
		    try
		    {
		        _Width = 1 ;
                _Height = 1 ;

		        Initialized = true;
                SubscribeToConfigButtonPressedEvent();
		    }
		    catch (Exception ex)
		    {
		        _Log.ErrorFormat("\n********** Catching unknown exception: {0}\n********** TargetSite: {1}\n********** Stack Trace:{2}\n",
		                 ex.Message,
		                 ex.TargetSite.ToString(),
		                 ex.StackTrace);
		    }

		    _Engine.RENRORIXSystemEventNotify.Subscribe("ConfigMenuExitedEvent", out _MenuExitedEvent);

            if (Parent != null)
                Parent.AddParentRemovedHandler(OnParentRemoved);
        }

		#region VIEW MANAGEMENT
	    /// <summary>
	    /// Kept so Dispose can unsubscribe the same delegate instance it added.
	    /// </summary>
	    EventHandler<View.TouchEventArgs> _TouchEvent ;
		
		// these events are only fired by the Config screen specifically
		// telling the webview that it needs to forward touches to an
		// overlaying config screen and mark when that event is done
		// we need to remember to free these objects
		protected IMCPSystemEvent _MenuExitedEvent;

		/// <summary>
		/// Checked by the manager thread on every pass of its loop; Dispose sets it after
		/// signalling _ShutdownEvent.
		/// </summary>
		protected bool _Disposed = false; 
		Thread _ViewManagerThread;  // when things appear and disappear from app
		protected ManualResetEvent _ShutdownEvent;  // when the app closes
		protected IMCPSystemEvent _ConfigButtonEvent; // if the config button is pressed

		/// <summary>
		/// Called only from CreateWebPlayer, so each newly created WebView gets a fresh shutdown
		/// event and its own thread.
		/// </summary>
		private void StartManagerThread()
		{
			_ShutdownEvent = new ManualResetEvent(false);
			_ViewManagerThread = new Thread(ManageViewsThreadFunc) {Priority = ThreadPriority.BelowNormal};
			_ViewManagerThread.Start();
		}

		/// <summary>
		/// The order of waitHandles fixes the switch cases: 0 is shutdown, 1 is config button, 2 is
		/// menu exited. The two system events are reset by hand after handling, so WaitAny blocks
		/// again until the next signal instead of returning the same index at once.
		/// </summary>
		private void ManageViewsThreadFunc()
		{
		    if (Thread.CurrentThread.Name == null)
				Thread.CurrentThread.Name = "WebView Manager Thread";

			var waitHandles = new WaitHandle[] { _ShutdownEvent, _ConfigButtonEvent.Event,  _MenuExitedEvent.Event};

		    var shutDown = false;
		    try
		    {
		        while (!_Disposed && !shutDown)
		        {
		            const int timeoutMS = 2000;

		            // The switch treats the result as WaitHandle.WaitAny does: the index of a
		            // signalled handle, or WaitTimeout after 2000 ms with none signalled.
		            var ev = MiscUtilityFunctions.WaitHandle_WaitAny(waitHandles, timeoutMS);
		            switch (ev)
		            {
		                case 0: // shutdown event
		                    {
		                        shutDown = true;
		                        break;
		                    }
		                // The config button puts the game view above the WebView so the overlaying
		                // config screen is visible and receives touches.
		                case 1:
		                    {
		                        // config button
		                        _ConfigButtonEvent.Event.Reset();
		                        SetViewOnBottom();
		                        // Marks the WebView as beneath, so the next Input call brings it
		                        // back to the front.
		                        _SentToBottomOfZOrder = true;
		                        break;
		                    }
		                case 2:
		                    {
		                        // exited menu
		                        _MenuExitedEvent.Event.Reset();
		                        // On leaving the menu the WebView returns to the front, and the
		                        // flag is cleared so Input does not repeat the reorder.
		                        SetViewOnTop();
		                        _SentToBottomOfZOrder = false;

		                        break;
		                    }
		                // Timeout pass: both events are polled without waiting, and each one found
		                // set is handled. If both are set, config is handled first and menu last,
		                // so the WebView ends on top.
		                case WaitHandle.WaitTimeout:
		                    {
		                        if (_ConfigButtonEvent.Event.WaitOne(0))
		                        {
		                            _Log.Debug("_ConfigButtonEvent event on timeout");
		                            _ConfigButtonEvent.Event.Reset();
		                            SetViewOnBottom();
		                            _SentToBottomOfZOrder = true;
		                        }

		                        if (_MenuExitedEvent.Event.WaitOne(0))
		                        {
		                            _Log.Debug("_MenuExitedEvent event on timeout");
		                            _MenuExitedEvent.Event.Reset();
		                            SetViewOnTop();
		                            _SentToBottomOfZOrder = false;
		                        }
		                        break;
		                    }
		            } // switch
		        } // while
		    }
		    catch (Exception e)
		    {
		        // Any exception ends the loop, and with it the thread. It is only logged, and
		        // nothing here restarts the thread.
		        _Log.Error("Exception in AndroidWebComponent ManageViewsThreadFunc", e);
		    }
		}

		/// <summary>
		/// put the web component on top of all other views.  it is normally below all others
		/// </summary>
		public void SetViewOnTop()
		{
			((Android.App.Activity)Game.Activity).RunOnUiThread(() =>
			{
			    // The lambda runs on the UI thread because Android views may only be reordered
			    // there. Exceptions are swallowed, for example a null Parent after RemoveWebView
			    // has detached the view.
			    try
			    {
			        if (_WebView != null)
			            ((ViewGroup)_WebView.Parent).BringChildToFront(_WebView);
			    }
			    catch
			    { }
			});
		}

		/// <summary>
		/// put the web component under all other views.  it is necessary as when webviews get
		/// focus they will overlay other views on top of them.
		/// </summary>
		private void SetViewOnBottom()
		{
			((Android.App.Activity)Game.Activity).RunOnUiThread(() =>
			{
			    try
			    {
			        // Bringing the game view to the front leaves the WebView beneath it. This
			        // needs the game view found in CreateWebPlayer; without it nothing happens.
			        if (_ContentPlayerView != null && _WebView != null)
			            ((ViewGroup)_WebView.Parent).BringChildToFront(_ContentPlayerView);
			    }
			    catch
			    {
			    }
			});
		}

		/// <summary>
		/// for now, if the web component needs to print a flash screen we will just simulate a
		/// touch event in the middle of whatever web content it has.
		/// </summary>
		private void SimulateTouchOnCenterOfView()
		{
			// A down and an up event with the same timestamp and position make a tap at the view's
			// centre; an 800x600 WebView is tapped at (400, 300). It runs from Update, not from
			// the page-finished callback.
			if (_WebView != null)
			{
				long downTime = Android.OS.SystemClock.UptimeMillis();
				// down touch event
				var downEvent = MotionEvent.Obtain(downTime, downTime, MotionEventActions.Down, _WebView.Width / 2.0f, _WebView.Height / 2.0f, 0);
				_WebView.DispatchTouchEvent(downEvent);

				// and up touch event
				var upEvent = MotionEvent.Obtain(downTime, downTime, MotionEventActions.Up, _WebView.Width / 2.0f, _WebView.Height / 2.0f, 0);
				_WebView.DispatchTouchEvent(upEvent);
			}
		}

		/// <summary>
		/// Subscribes at most once, and only when the engine's event service exists.
		/// </summary>
		private void SubscribeToConfigButtonPressedEvent()
		{
			if (_ConfigButtonEvent == null)
			{
				if (_Engine.RENRORIXSystemEventNotify != null)
					_Engine.RENRORIXSystemEventNotify.Subscribe("ConfigButtonPressedEvent", out _ConfigButtonEvent);
			}
		}
		#endregion

        /// <summary>
        /// Every finished page load calls this, but only the first one after SetUrl detects
        /// "autoplay=1" asks for a tap. Clearing the flag stops later page loads from tapping
        /// again. The tap itself is deferred to Update through _SimulateCenterTouchOnNextUpdate.
        /// </summary>
        private void OnCurrentUrlFinishedLoading()
        {
            lock (_AutoplayLock)
            {
                if (_AutoPlayMediaOnPageLoad)
                {            
                    _AutoPlayMediaOnPageLoad = false;
            
                    _SimulateCenterTouchOnNextUpdate = true; 
                }
            }
        }
        /// <summary>
        /// Set by ReadTicket from the storage medium. When true, ReadFile treats the path as a URL
        /// instead of a local HTML file.
        /// </summary>
        protected bool _IsStreaming;
		/// <summary>
		/// True while the game view sits above the WebView. Input uses it to bring the WebView back
		/// on the next input pass.
		/// </summary>
		bool _SentToBottomOfZOrder; 
		/// <summary>
		/// Game time in seconds of the last Input call. The touch handler compares against it with
		/// a one-second threshold.
		/// </summary>
		double _InputLoggedTime;
		protected WebView _WebView = null;
		CustomWebViewClient _CustomWebClient = null;
		/// <summary>
		/// The MonoGame view found among the WebView's siblings. If it is not found it stays null,
		/// and then SetViewOnBottom does nothing and SeekFromScript returns false.
		/// </summary>
		Android.Views.View _ContentPlayerView = null;
		bool _AutoPlayMediaOnPageLoad;
		bool _SimulateCenterTouchOnNextUpdate;

		FrameLayout.LayoutParams _WebFrameLayoutPosition;

        /// <summary>
        /// Last screen coordinates the engine returned for this component. Update compares a fresh
        /// array against it element by element to detect moves, and ResetVideoPositionAndSize reads
        /// corners 0, 1 and 3.
        /// </summary>
        Microsoft.Xna.Framework.Vector3[] _ScreenCoords;

        /// <summary>
        /// Forwards OnPageFinished to the owning component. Dispose drops the callback so a
        /// disposed client no longer calls back into it.
        /// </summary>
        class CustomWebViewClient : WebViewClient
        {
            public CustomWebViewClient(OnPageFinishedLoadingDelegate onpageLoadedCallback)
            {
                OnPageFinishedLoading = onpageLoadedCallback;
            }
            public delegate void OnPageFinishedLoadingDelegate();
            private OnPageFinishedLoadingDelegate OnPageFinishedLoading;
            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                if (OnPageFinishedLoading != null)
                    OnPageFinishedLoading();
            }
            protected override void Dispose(bool disposing)
            {
                OnPageFinishedLoading = null;    
                base.Dispose(disposing);
            }
        }

       protected IAssetTicket _WebAssetTicket;
	   /// <summary>
	   /// Does nothing when a WebView already exists. The game-view search must follow
	   /// AddContentView, because the WebView has no parent until then. The thread, status CREATED
	   /// and timer start come last, once the view is in place. Any exception is only logged.
	   /// </summary>
	   protected void CreateWebPlayer()
	   {
		 
	       if (_WebView == null)
		   {
			   try
			   {
				   //based on Android.Views.Gravity, choices are (most apply to SurfaceView too) :
				   //Bottom, Center, CenterHorizontal, CenterVertical, ClipHorizontal, ClipVertical, Left, NoGravity
				   //Right, Start, Top
				   _WebFrameLayoutPosition = new FrameLayout.LayoutParams(_Width, _Height, GravityFlags.Fill);

				   _WebView = new WebView(Game.Activity.ApplicationContext);
                   // On API level 19 and below the view renders with a software layer.
                   if ((int)Android.OS.Build.VERSION.SdkInt <= 19)//19 being kitkat
                       _WebView.SetLayerType(Android.Views.LayerType.Software, null);

                    // Disposes any leftover client before replacing it, so an old callback does
                    // not stay attached.
                    if (_CustomWebClient != null)
                        _CustomWebClient.Dispose();
                    _CustomWebClient = new CustomWebViewClient(OnCurrentUrlFinishedLoading); 
				   _WebView.SetWebViewClient(_CustomWebClient);
				   

				   _WebView.LayoutParameters = _WebFrameLayoutPosition;
				   
				   // JavaScript and DOM storage are on. File URLs cannot reach other origins or
				   // other files. Media may start without a user gesture, which the autoplay tap
				   // relies on.
				   _WebView.Settings.JavaScriptEnabled = true;
				   _WebView.Settings.SetPluginState(WebSettings.PluginState.On);
				   _WebView.Settings.AllowUniversalAccessFromFileURLs = false;
				   _WebView.Settings.AllowFileAccessFromFileURLs = false;
				   _WebView.Settings.AllowContentAccess = true;
				   _WebView.Settings.MediaPlaybackRequiresUserGesture = false;
				   _WebView.Settings.DomStorageEnabled = true; 

			       // Zoom is only switched on here, never off.
			       if (CanPinchAndZoom)
			           _WebView.Settings.BuiltInZoomControls = true;
			       // Applies the current scrollbar setting now that the view exists;
			       // EnableScrollbars only touches the view when it is non-null.
			       EnableScrollbars(_ShowScrollbars);
                   
                   Game.Activity.AddContentView(_WebView, _WebFrameLayoutPosition);
				   var parentLayout = (ViewGroup)_WebView.Parent;
				   // Matches siblings by exact ordinal runtime type name; if several match, the
				   // last one wins.
				   for (var childIndex = 0; childIndex < parentLayout.ChildCount; childIndex++)
				   {
				       var view = parentLayout.GetChildAt(childIndex);

				       if (String.Equals(view.GetType().ToString(), "Microsoft.Xna.Framework.MonoGameAndroidGameView", StringComparison.Ordinal))
				           _ContentPlayerView = view;
				   }

				   _TouchEvent = _WebView_Touch;
				   _WebView.Touch += _TouchEvent;
                   // Stores the current coordinates, so Update does not see a move until the
                   // component actually changes position.
                   _ScreenCoords = _Engine.LocalToScreenCoordinates(this);
				   StartManagerThread();
                   StatusCode = (int)StatusCodes.CREATED;
                 
                    // Starts the done timer that CheckDone measures from when ExactDuration is
                    // false.
                    _ActualContentStartTime = _Engine.CurrentGameTime.TotalGameTime;
				   _Done = false;
			   }
			   catch (Exception e)
			   {
				   _Log.Debug("could not create web player", e);
			   }
		   }
	   }

		bool _WebViewTouchTriggered;
		/// <summary>
		/// Runs for every touch on the WebView. If more than one second of game time has passed
		/// since the last Input call, the game view is brought in front and the flag is set so
		/// Input later restores the WebView. With Input at 10.0 s, a touch at 11.5 s gives 1.5 &gt;
		/// 1.0 and reorders, while a touch at 10.4 s does not.
		/// </summary>
		void _WebView_Touch(object sender, View.TouchEventArgs e)
		{
		    if (_Engine.CurrentGameTime.TotalGameTime.TotalSeconds - _InputLoggedTime > 1.0)
			{
			    // update zorder to put the content player back on bottom now
			    var parentLayout = (ViewGroup)_WebView.Parent;
			    parentLayout.BringChildToFront(_ContentPlayerView);
			    _SentToBottomOfZOrder = true;
			}

		    // Each touch is queued to the engine twice with the same raw position, the third
		    // component 1 and then 0.
		    _Engine.InputMgr.PassedInRawTouchLocations.Enqueue(new Microsoft.Xna.Framework.Vector3(e.Event.RawX, e.Event.RawY, 1));
		    _Engine.InputMgr.PassedInRawTouchLocations.Enqueue(new Microsoft.Xna.Framework.Vector3(e.Event.RawX, e.Event.RawY, 0));

            // A Touch subscriber consumes the event in Xamarin.Android by default, so the handler
            // forwards it to OnTouchEvent itself. Move events are forwarded only when scrolling is
            // allowed; with scrollbars off the page cannot be dragged, but taps still work.
            if (e.Event.Action == MotionEventActions.Move)
            {
                if (_AllowScrolling)
                    _WebView.OnTouchEvent(e.Event);
            }
            else
                _WebView.OnTouchEvent(e.Event);


		    // Update picks this up and calls ResetContent once, however many touches arrived since
		    // the last frame.
		    lock (_TouchLock)
			{
				_WebViewTouchTriggered = true;
			}
		}

		/// <summary>
		/// The arguments are unused; the rectangle is always recomputed from the engine's screen
		/// coordinates.
		/// </summary>
		void DisplaySizeHandler(uint width, uint height, uint rotation)
		{
			ResetVideoPositionAndSize();
		}

		/// <summary>
		/// Assigning loads the file through SetFile. The getter returns _FileName.
		/// </summary>
		public string FileName
		{
			get { return _FileName; }
			set { SetFile(value); }
		}

		/// <summary>
		/// Values of zero or less are ignored. Without a WebView, ResetVideoPositionAndSize returns
		/// at once, so the size is only recorded until one exists.
		/// </summary>
		public override int Width
		{
			get { return _Width; }
			set
			{
				if (value > 0)
				{
					_Width = value;
                    Scale = new Vector2((float)_Width / (float)_Width, Scale.Y);

					ResetVideoPositionAndSize();

					if (_WebView != null)
						_WebView.LayoutParameters = _WebFrameLayoutPosition;
				}
			}
		}

		/// <summary>
		/// Same as Width: values of zero or less are ignored, and only the recorded size changes
		/// while there is no WebView.
		/// </summary>
		public override int Height
		{
			get { return _Height; }
			set
			{
				if (value > 0)
				{
					_Height = value;
                    Scale = new Vector2(Scale.X, (float)_Height / (float)_Height);

					ResetVideoPositionAndSize();

					if (_WebView != null)
						_WebView.LayoutParameters = _WebFrameLayoutPosition;
				}
			}
		}

		/// <summary>
		/// Invisible hides the WebView but keeps its layout space. A WebView created later does not
		/// receive this value from here.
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
				if (_WebView != null)
				{
					if (value == false)
						_WebView.Visibility = ViewStates.Invisible;
					else
						_WebView.Visibility = ViewStates.Visible;
				}

			}
		}

        public override void SignalTicketOfItemReset()
		{
		}

        /// <summary>
        /// Creates and positions the WebView on first use, then reads the whole file as HTML. A
        /// missing file leaves WebText as it was, and that text is what gets loaded below. A read
        /// error replaces the text with the error message, which is then displayed. The return
        /// value is 0 whenever the outer try completes, even for a missing file; -1 comes only from
        /// the outer catch.
        /// </summary>
        public virtual int SetFile(string filename)
        {
            var retval = -1;
            try
            {
                if (_WebView == null)
                {
                    CreateWebPlayer();
                    ResetVideoPositionAndSize();
                }

                try
                {
                    if (File.Exists(filename))
                    {
                        WebText = File.ReadAllText(filename);
                        retval = 0;
                    }
                }
                catch (Exception e)
                {
                    var msg = string.Format("Unable to read ticker file: {0}.  Exception is {1}", filename, e.Message);
                    WebText = msg;
                    _Log.Error(msg);
                    _Done = true;
                }

                if (!string.IsNullOrEmpty(WebText) && _WebView != null)
                {
                    // Loading new text restarts the done timer and marks the status NEWTEXT.
                    _WebView.LoadData(WebText, "text/html", "UTF-8");
                    _ActualContentStartTime = _Engine.CurrentGameTime.TotalGameTime;
                    _Done = false;
                    _StatusCode = (int)StatusCodes.NEWTEXT;
                }
                else
                    _Done = true;
                retval = 0;
                return retval;
            }
            catch (Exception e)
            {
                _Log.Error(string.Format("Web Component failed to SetFile(): {0}", filename), e);
                _Done = true;
            }
            return retval;
        }

		/// <summary>
		/// Records the time for the touch handler's one-second check. If the WebView was pushed
		/// beneath the game view, it is brought back to the front before base input runs.
		/// </summary>
		public override void Input()
		{
            _InputLoggedTime = _Engine.CurrentGameTime.TotalGameTime.TotalSeconds;
            if (_SentToBottomOfZOrder)
            {
                _SentToBottomOfZOrder = false;
                try
                {
                    if (_WebView != null)
                    {
                        var viewGroup = (ViewGroup)_WebView.Parent;
                        viewGroup.BringChildToFront(_WebView);
                    }
                    else
                        _Log.Debug("cant set view on top, _WebView is null");
                }
                catch (Exception e0)
                {
                    _Log.Error("exception trying to change z order", e0);
                }
            }
            base.Input();
		}


		public override void Update(GameTime gameTime)
		{

            // The next reload is scheduled from the moment of this pass, so missed periods are not
            // caught up. With 5000 ms, a pass 5.2 s after the last reload reloads and schedules
            // the next one 5 s later.
            if (_AutoUpdateInterval > TimeSpan.Zero)
			{
			    if (DateTime.UtcNow > _NextAutoUpdateIntervalTime)
			    {
			        _NextAutoUpdateIntervalTime = DateTime.UtcNow + _AutoUpdateInterval;
			        if (_WebView != null)
			            _WebView.Reload();
			    }
			}
            lock (_TouchLock)
		    {
                if (_WebViewTouchTriggered)
                {
                    _WebViewTouchTriggered = false;
                    ResetContent();
                }
		    }

			// The ticket's update event is polled without waiting; ReadTicket resets it.
			if (_WebAssetTicket != null && _WebAssetTicket.AssetUpdatEvent != null && _WebAssetTicket.AssetUpdatEvent.Event.WaitOne(0))
			{
				ReadTicket();
			}

            // Performs the centre tap requested by the page-finished callback here, on the game
            // loop.
            lock (_AutoplayLock)
		    {
                if (_SimulateCenterTouchOnNextUpdate)
                {
                    _SimulateCenterTouchOnNextUpdate = false;
                    SimulateTouchOnCenterOfView();
                }
		    }
			

            CheckDone();

            // A missing stored array or any differing corner triggers one reposition; the loop
            // stops at the first difference.
            var ScreenCoords = _Engine.LocalToScreenCoordinates(this);

            for (int i = 0; i < ScreenCoords.Length; i++)
            {
                if (_ScreenCoords == null || ScreenCoords[i] != _ScreenCoords[i])
                {
                    ResetVideoPositionAndSize();
                    break;
                }
            }

			base.Update(gameTime);
		}


		/// <summary>
		/// Corner 0 gives the top-left position, corner 1 the right edge and corner 3 the bottom
		/// edge. Width and height are each at least 1. The view is moved with TranslationX/Y inside
		/// its fill layout, while the Layout call uses the component's _Width and _Height. Example:
		/// X0=100, X1=500, Y0=50, Y3=350 with TranslationX already 100 gives xadjust 1, width 399,
		/// X 101, height 300. The next call with the same corners finds 101 and gives width 400 at
		/// X 100.
		/// </summary>
		protected void ResetVideoPositionAndSize()
		{
			if (_WebView == null)
				return;


            _ScreenCoords = _Engine.LocalToScreenCoordinates(this);

            int xadjust = _WebView.TranslationX == _ScreenCoords[0].X ? 1 : 0;//this prevents a bug where the webview does not resize properly if the new size is the same as the old size and the x and y are the same as old x and y...ie if only y changes then it is resizes fine..

            int width = Math.Abs((int)(_ScreenCoords[1].X - _ScreenCoords[0].X)) - xadjust;//for whatever reason having both match leads to a problem where it does not repaint...it is trippy...
            if (width < 1)
                width = 1;
            int height = Math.Abs((int)(_ScreenCoords[3].Y - _ScreenCoords[0].Y));
            if (height < 1)
                height = 1;
            _WebView.TranslationX = _ScreenCoords[0].X + xadjust; //ViewGroup.RTranslation is not supported below 11 so we use underlying matrix transformations supported with all APIs.
            _WebView.TranslationY = _ScreenCoords[0].Y;
            _WebFrameLayoutPosition.Width = width; 
            _WebFrameLayoutPosition.Height = height;
            _WebView.LayoutParameters = _WebFrameLayoutPosition;
            _WebView.Layout(0, 0, _Width, _Height);

            //we have to do this as the widthcount of the webview changes during the startup after we are done setting the webview layout to the right size...
            //setting it double makes the webview work correctly and recalc also
            if (CanPinchAndZoom)
               _WebView.Settings.BuiltInZoomControls = true;

            _Log.Debug(string.Format("New web window coordinates - X:{0}\tY:{1}\tWidth:{2}\tHeight:{3}", _WebView.TranslationX, _WebView.TranslationY, _WebFrameLayoutPosition.Width, _WebFrameLayoutPosition.Height));
		}

		/// <summary>
		/// Disposes the previous ticket and restarts the done timer for a new read.
		/// </summary>
		void NewReadBegin()
		{
			ClearTicket();

			// since we re-use the images, we have to reset the timer here, but only here - NOT in ReadFile
			_ActualContentStartTime = _Engine.CurrentGameTime.TotalGameTime;
			_Done = false;
		}


		/// <summary>
		/// The ticket is kept so Update can reread it when its update event fires. A null ticket
		/// returns -1.
		/// </summary>
		public int Read(IAssetTicket webTicket)
		{
			NewReadBegin();

			int retval = -1;

			if (webTicket != null)
			{
				_WebAssetTicket = webTicket;
				retval = ReadTicket();
			}
			return retval;
		}

		public int Read(string filename)
		{
			NewReadBegin();
			return ReadFile(filename);
		}

		/// <summary>
		/// The update event is reset before reading, so a signal raised after this point triggers
		/// another read. A path present means a read, streamed or local. An empty path with an
		/// error marks the content done. An empty path without an error returns -1 and waits for
		/// the next update.
		/// </summary>
		protected int ReadTicket()
		{
			int retval = -1;

			if (_WebAssetTicket?.Storage != null)
			{
				_WebAssetTicket.AssetUpdatEvent?.Event?.Reset();

				//if there is an error and it is not being updated in the background we mark it done.
				if (!string.IsNullOrEmpty(_WebAssetTicket.Storage.Path))
				{
					_IsStreaming = _WebAssetTicket.Storage.Medium == AssetStorageMedium.Streamed;

					retval = ReadFile(_WebAssetTicket.Storage.Path);
				}
				else if (_WebAssetTicket.Storage.IsError())
				{
					_Done = true;
				}
			}
			return retval;
		}


        /// <summary>
        /// A streamed path goes to the URL setter and always returns 0. Anything else is read as an
        /// HTML file by SetFile.
        /// </summary>
        protected int ReadFile(string filename)
        {
            var retval = -1;
            if (_IsStreaming)
            {
                retval = 0;
                URL = filename;
            }
            else
                retval = SetFile(filename);
            return retval;

        }


        /// <summary>
        /// The order is: status DESTROYED, ticket disposed, touch unhooked, thread signalled and
        /// joined for up to 100 ms, then the view removed. If no WebView was ever created,
        /// _ShutdownEvent is still null, so Set throws and the catch just nulls the fields; there
        /// is no view to remove in that case.
        /// </summary>
        public override void Dispose()
        {
			//tell video to stop now
			StatusCode = (int)StatusCodes.DESTROYED;
			ClearTicket();
            try
            {
                if (_WebView != null)
                {
                    _WebView.Touch -= _TouchEvent;
                    _TouchEvent = null; 
                }
                _ShutdownEvent.Set();
				_Disposed = true;
                try
                {
                    if (_ViewManagerThread != null)
                    {
                        if (_ViewManagerThread.ThreadState != System.Threading.ThreadState.Unstarted)
                        {
                            if (!_ViewManagerThread.Join(100))
                            {
                                if (_ViewManagerThread.ThreadState == System.Threading.ThreadState.Running)
                                {
                                    _ViewManagerThread.Abort();
                                }
                            }
                        }
                    }
                }
                //we allow to pass through for some ms to allow the thrad to exit cleanly...
                catch (Exception)
                {
                }
                _ViewManagerThread = null;
				RemoveWebView();
            }
            catch
            {
                _FileName = null;
				_WebView = null;
            }

			Initialized = false;
			base.Dispose();
        }

		/// <summary>
		/// The view is first detached from its parent, then cleared, pointed at about:blank and
		/// destroyed. The null checks let OnParentRemoved and Dispose both call this.
		/// </summary>
		protected void RemoveWebView()
		{
		    if (_WebView != null)
		    {
		        // we were orphaning the dialog box and it was somehow floating above all other content in the window
		        ((ViewGroup)_WebView.Parent).RemoveView(_WebView);
		        _WebView.RemoveAllViews();
		        _WebView.ClearHistory();
		        _WebView.ClearCache(true);
		        _WebView.LoadUrl("about:blank");
		        _WebView.Destroy();
		        _WebView = null;
		    }
		    if (_CustomWebClient != null)
		    {
		        _CustomWebClient.Dispose();
		        _CustomWebClient = null;
		    }
		}

        /// <summary>
        /// Removes the WebView before the base class handles the removal.
        /// </summary>
        protected override void OnParentRemoved()
        {
            RemoveWebView();
            base.OnParentRemoved();
        }

        protected void ClearTicket()
		{
			//make sure we dispose of any ticket
			if (_WebAssetTicket != null)
			{
				_WebAssetTicket.Dispose();
				_WebAssetTicket = null;
			}
		}

        /// <summary>
        /// Limits are in milliseconds, compared with elapsed TotalMilliseconds. NEWTEXT with
        /// EffectiveDuration 10000 is done 10 s after _ActualContentStartTime. EMPTY with
        /// EffectiveDuration 10000, ExactDuration true and MinContentLoadTime 2000 uses 2000. With
        /// ExactDuration true, the timer starts from _ExactDurationStartTime.
        /// </summary>
        protected override void CheckDone()
        {
            if (_Done == false)
            {
                double limit = 0.0;
                switch (StatusCode)
                {
                    case (int)StatusCodes.CREATED:
                    case (int)StatusCodes.NEWTEXT:
                        {
                            // just created, just assume we're done till we start clearly
                            // in the process of loading the new content
                            limit = EffectiveDuration;
                            break;
                        }
                    case (int)StatusCodes.EMPTY:
                        {
                            // just became empty, either force us to display for our
                            // post-content duration if we actually have one, or our preload
                            // duration if our post-content duration is 0
                            if (EffectiveDuration > 0)
                            {
                                if (ExactDuration == true)
                                    limit = Math.Min(EffectiveDuration, MinContentLoadTime);
                                else
                                    limit = MinContentLoadTime;
                            }
                            else
                                limit = MinContentLoadTime;
                            break;
                        }
                    case (int)StatusCodes.DESTROYED:
                    default:
                        {
                            // error or og done, no content forever
                            limit = MinContentLoadTime;
                            break;
                        }
                }

                //	special case - if limit happens to be 0, just wait till we get real content asynchronously before we fire again
                if (limit > 0)
                {
                    var elapsedIzeTime = TimeSpan.Zero;
                    if (ExactDuration == true)
                        elapsedIzeTime = _Engine.CurrentGameTime.TotalGameTime - _ExactDurationStartTime; // for this to work you must also set the w to be the max of effective duration, and minimum of post content duration, when setting exact to true
                    else
                        elapsedIzeTime = _Engine.CurrentGameTime.TotalGameTime - _ActualContentStartTime; // for this to work the w must be effectiveDuration.
                    if (elapsedIzeTime.TotalMilliseconds > limit)
                        _Done = true;
                }
            } // if (_Done == false)
        }

        /// <summary>
        /// A null value is logged and ignored; an empty string still goes to SetUrl.
        /// </summary>
        public string URL
        {
            get { return _Url; }
            set
            {
                if (value != null)
                {
                    SetUrl(value);
                }
                else
                {
                    _Log?.Debug("HTML Component will not set WebView URL to null string");
                }
            }
        }

        public virtual void ResetPosition()
        {
            ResetVideoPositionAndSize();
        }

        /// <summary>
        /// The first call creates and positions the WebView, resumes its timers and restarts the
        /// reload countdown. The "autoplay=1" check ignores case and matches anywhere in the URL,
        /// so "?autoplay=1&amp;mute=1" arms the tap. The URLSet status and new start time then feed
        /// CheckDone. Exceptions are only logged.
        /// </summary>
        public virtual void SetUrl(string url)
        {
            try
            {
                _Url = url;

                if (_WebView == null)
                {
                    CreateWebPlayer();
                    ResetVideoPositionAndSize();
                    _WebView.ResumeTimers();
                    _NextAutoUpdateIntervalTime = DateTime.UtcNow + _AutoUpdateInterval;
                }

                _WebView.LoadUrl(_Url);

                _AutoPlayMediaOnPageLoad = false;
                if (!string.IsNullOrEmpty(_Url))
                {
                    if (_Url.IndexOf("autoplay=1", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        lock (_AutoplayLock)
                        {                    
                            _AutoPlayMediaOnPageLoad = true;
                        }
                    }
                }
                StatusCode = (int)POPStatusCodes.URLSet;
                if (_Engine != null)
                    _ActualContentStartTime = _Engine.CurrentGameTime.TotalGameTime;
            }
            catch (Exception ex)
            {
              _Log?.Error(string.Format("HTML Component could not Set URL: {0}", _Url), ex);
            }
        }

        protected string _Url;

        /// <summary>
        /// Parsed with Boolean.TryParse, which accepts "true" or "false" in any case. Text that
        /// does not parse is ignored without a log.
        /// </summary>
        public string AllowPopups
        {
            get { return _AllowPopups.ToString(); }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    bool newAllowPopups = false;
                    if (Boolean.TryParse(value, out newAllowPopups))
                    {
                        EnablePopups(newAllowPopups);
                    }
                }
                else
                {
                    _Log?.Debug("HTML Component will not set WebView AllowPopups value is null or empty string");
                }
            }
        }

        /// <summary>
        /// In this class only the field changes.
        /// </summary>
        public virtual void EnablePopups(bool enable)
        {
            _AllowPopups = enable;
        }
        protected bool _AllowPopups;

        /// <summary>
        /// Parsed like AllowPopups; text that does not parse is ignored.
        /// </summary>
        public string ShowScrollbars
        {
            get { return _ShowScrollbars.ToString(); }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    bool newShowScrollbars = false;
                    if (Boolean.TryParse(value, out newShowScrollbars))
                    {
                        EnableScrollbars(newShowScrollbars);
                    }
                }
                else
                {
                    _Log?.Debug("HTML Component will not set WebView AllowPopups value is null or empty string");
                }
            }
        }

        /// <summary>
        /// One flag drives both scrollbar visibility and whether the touch handler forwards move
        /// events, so hiding scrollbars also stops drag scrolling.
        /// </summary>
        public virtual void EnableScrollbars(bool enable)
        {
            _ShowScrollbars = enable;
            _AllowScrolling = enable;
            if (_WebView != null)
            {
                _WebView.VerticalScrollBarEnabled = _ShowScrollbars;
                _WebView.HorizontalScrollBarEnabled = _ShowScrollbars;
            }           
        }
        protected bool _ShowScrollbars;
        protected bool _AllowScrolling;

        /// <summary>
        /// Returns true whenever the WebView, client, game view and args are all present, even if
        /// no navigation happened or the operation is another value. Rewind goes back in the
        /// WebView history and FastForward goes forward, each only when possible.
        /// </summary>
        public bool SeekFromScript(ISeekEventArgs args)
        {
            var output = false;
            if (_WebView != null && (_CustomWebClient != null && (_ContentPlayerView != null && args != null)))
            {
                output = true;
                switch (args.Operation)
                {
                    case SeekOperation.Rewind:
                        if (_WebView.CanGoBack())
                            _WebView.GoBack();
                        break;

                    case SeekOperation.FastForward:
                        if (_WebView.CanGoForward())
                            _WebView.GoForward();
                        break;
                }
            }
            return output;
        }
	}
}
