/*
 * Runs the MonoGame game loop for one Android display, hosting plugins, and keeps the debug log
 * directory within its age and size limits. The constructor first calls EarlyInitialize, which
 * builds the local service container and logger, registers shared services, starts a background
 * log-cleanup thread and applies the watchdog setting. The constructor then sizes the back buffer
 * to the real screen, fixes the orientation and reads the plugin list. Initialize publishes
 * loggers, services, a device ID and screen capture to the global containers and fills
 * PluginServices before base.Initialize runs LoadContent, which loads the plugins, the
 * system-config plugin, the main menu and the cursor. Exit and OnExiting both signal the cleanup
 * thread, trigger the global exit event, stop the plugins and stop the asset manager.
 */
using log4net;
using RENRORIX.Contracts;
using RENRORIX.Engine;
using Common.Engine;
using Common.Toasts;
using System;
using System.Net.Security;
using System.Collections.Generic;
using System.IO;
using CommonShared;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using System.Threading;
using System.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Content;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Easy.Logger;

namespace RENRORIX
{
    /// <summary>
    /// EarlyInitialize registers the instance in the global container as IMCPWatchdog, so code that
    /// resolves that interface gets this object's EnableWatchdog and DisableWatchdog.
    /// </summary>
    public class GameMain : Microsoft.Xna.Framework.Game,IMCPWatchdog
	{
        public PluginServices PluginService
        {
            get
            {
                return _PluginServices;
            }
        }
        /// <summary>
        /// Returns null on an instance made by CreateDummyGameMain, because only the full
        /// constructor creates the engine.
        /// </summary>
        public UserInputMgr UserInputManager
        {
            get
            {
                // Return the user input manager from the game engine
                return (null != this._RENRORIXGameEngine) ?
                    (this._RENRORIXGameEngine.InputMgr) :
                    (null);
            }
        }
		public RENRORIXGameInterface ActiveGame
		{
			get { return _ActiveGame; }
		}

		public int LastExitCode { get; set; }
		/// <summary>
		/// Read once in Initialize, when the proof-of-play writer is created and given this value,
		/// so it must be set before Initialize to reach that writer.
		/// </summary>
		public long LastTransactionId { get; set; }

		/// <summary>
		/// Starts at construction time, so PeriodicLogCleanup can run its first directory cleanup
		/// only after more than one minute has passed.
		/// </summary>
		private DateTime _LogCleanupStartingTime = DateTime.UtcNow;
		private PluginServices _PluginServices = new PluginServices();
		
		/// <summary>
		/// ConfigureAppenders fills both roll-over events on the cleanup thread.
		/// ConfigureWaitHandles adds them to the wait set only when both are non-null.
		/// </summary>
		private IMCPSystemEvent _LogRollOverSizeEvent;
		private IMCPSystemEvent _LogRollOverTimeEvent;
		private GraphicsDeviceManager _Graphics;
		private RENRORIXGameEngine _RENRORIXGameEngine;
		private MainMenu _MainMenu;
		private IMCPGameInterface _Config;
		private RENRORIXGameInterface _ActiveGame;
		/// <summary>
		/// Set by DeviceResetHandler and consumed on the next Update, which resizes the back buffer
		/// to the window's client bounds.
		/// </summary>
		private bool _PendingSizeChange;
		private CommonShared.Display _Display;
		/// <summary>
		/// Index into AppMain.DisplayThreads that Update reads each frame to poll for an exit
		/// request.
		/// </summary>
		private int _ThreadIndex;
		private UInt16 _PluginCount;
		private RENRORIXServiceContainer _ServiceProvider;
		private Thread _LogCleanupThread;
		/// <summary>
		/// Manual-reset event, so once Exit or OnExiting sets it, it stays signalled and the
		/// cleanup thread's next wait returns on it.
		/// </summary>
		private ManualResetEvent _LogCleanupExitEvent = new ManualResetEvent(false);
		public PluginLoader Loader;
		private BasicCursor _Cursor;
		// Added 2019-08-06 - Save last screen shot of video, URL or image app
		private Common.Engine.ScreenCapture screenCapture;
		//Screen capture class for apps
	public RENRORIX.Engine.ScriptScreenInstance _RENRORIXScreen;
		private ILog _Log;

		/// <summary>
		/// Static, so every GameMain shares one generator. EarlyInitialize registers this same
		/// instance as IRNG in both the local and the global container.
		/// </summary>
		private static RNG _RNG = new RNG();

		//Added for POP
		private LogWriter_ProofOfPlay LogWriter_POP;

        // Added 2020-Aug-05 - Report data logger
        private ILog _ReportDataLog;

		//Added ON ONLINE
		public delegate void ClearRestartStateInfoDelegate();
		/// <summary>
		/// Raised through ClearRestartStateInformation, which the engine's own
		/// OnClearRestartStateInfo event calls. Exit and the finalizer drop every subscriber.
		/// </summary>
		public event ClearRestartStateInfoDelegate OnClearRestartStateInfo;

		//Added ON ONLINE
		// Delegate to be called when an incriment transaction ID is to be performed 
		public delegate void IncrimentTransactionIdDelegate(Int64 transID);

		// Track the event by creating an event of this type 
		public event IncrimentTransactionIdDelegate OnIncrementTransaction;
		
		/// <summary>
		/// Only creates and registers the graphics device manager. No engine, loader, service
		/// container, logger or cleanup thread exists afterwards.
		/// </summary>
		private GameMain()
		{
			this._Graphics = new GraphicsDeviceManager(this);
			Services.AddService(typeof(GraphicsDeviceManager), _Graphics);
		}
		
		// Dummy Constructor for Connect
		public static GameMain CreateDummyGameMain()
		{
			return new GameMain();
		}
		
		public void OnAppPaused()
		{
			// Each plugin with a non-null GameInterface is paused. Plugins without one, and a
			// missing loader or plugin list, are skipped without error.
			if (this.Loader != null && this.Loader.Plugins != null && this.Loader.Plugins.Any())
			{
				foreach (var p in this.Loader.Plugins)
				{
					if (p.GameInterface != null)
					{
						p.GameInterface.Pause();
					}
				}
			}
		}

		/// <summary>
		/// Mirrors OnAppPaused, calling Resume on each plugin that has a GameInterface.
		/// </summary>
		public void OnAppResumed()
		{
			if (this.Loader != null && this.Loader.Plugins != null && this.Loader.Plugins.Any())
			{
				foreach (var p in this.Loader.Plugins)
				{
					if (p.GameInterface != null)
					{
						p.GameInterface.Resume();
					}
				}
			}
		}

		/// <summary>
		/// Order matters here: EarlyInitialize builds the logger and service container, the engine
		/// is constructed from them, and only then are the display settings read and graphics
		/// applied. The plugin list is read last.
		/// </summary>
		public GameMain(UInt16 threadIndex, out int retval)
        {
	        // Stays -1 unless every step below completes and reaches the final assignment.
	        retval = -1;

			Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
			Thread.CurrentThread.Name = "Main UI Thread";

            EarlyInitialize();

			this._ThreadIndex = 0;

			this._Graphics = new GraphicsDeviceManager(this);
			Services.AddService(typeof(GraphicsDeviceManager), _Graphics);
			
			this._RENRORIXGameEngine = new RENRORIXGameEngine(GlobalServicesHelper.GlobalDataStore, Content, Services, _ServiceProvider, GlobalServicesHelper.GlobalServiceContainer, Window);

			// Fills _Display for the given index. The lines below read InputDisabled,
			// LockRotation, Rotation, Width and Height from it.
			AppMain.SystemConfigInfo.Displays.GetDisplay(threadIndex, out this._Display);

			Content.RootDirectory = AppMain.DefaultPath;

			this._RENRORIXGameEngine.InputDisabled = this._Display.InputDisabled;
			
			Android.Graphics.Point scrSize = new Android.Graphics.Point(Window.ClientBounds.Width, Window.ClientBounds.Height);
			//Use the real screen size to support notched screens
			Game.Activity.WindowManager.DefaultDisplay.GetRealSize(scrSize);
			// The chained assignment writes the real screen size into both _Display and the
			// preferred back buffer. The UInt16 casts keep only the low 16 bits of a larger size.
			_Graphics.PreferredBackBufferWidth = (int)(_Display.Width = (UInt16)scrSize.X);
			_Graphics.PreferredBackBufferHeight = (int)(_Display.Height = (UInt16)scrSize.Y);

			this._Display.Width = (UInt16)scrSize.X;
			this._Display.Height = (UInt16)scrSize.Y;

			// PreparingDeviceSettings chooses the adapter and buffer formats. DeviceReset only
			// raises _PendingSizeChange for the next Update.
			_Graphics.PreparingDeviceSettings += PreparingDeviceSettings;
			_Graphics.DeviceReset += DeviceResetHandler;

			_RENRORIXGameEngine.OnClearRestartStateInfo += this.ClearRestartStateInformation;

			this.Window.AllowUserResizing = false;
			_Graphics.IsFullScreen = true;

			// With rotation unlocked, all five orientations are allowed. With it locked, the
			// configured angle selects exactly one orientation for both MonoGame and the Android
			// activity.
			if (!this._Display.LockRotation)
			{
				_Graphics.SupportedOrientations =
					(DisplayOrientation.Default |
					 DisplayOrientation.Portrait |
					 DisplayOrientation.PortraitDown |
					 DisplayOrientation.LandscapeLeft |
					 DisplayOrientation.LandscapeRight);
			}
			else
			{
				// A value that matches none of the four named angles falls to default and gives
				// landscape, the same as Angles_0.
				switch ((DisplayRotationAngles)(int)this._Display.Rotation)
				{
					case DisplayRotationAngles.Angles_0:
					default:
						_Graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft;
						Game.Activity.RequestedOrientation = ScreenOrientation.Landscape;
						break;
					case DisplayRotationAngles.Angles_90:
						_Graphics.SupportedOrientations = DisplayOrientation.PortraitDown;
						Game.Activity.RequestedOrientation = ScreenOrientation.ReversePortrait;
						break;
					case DisplayRotationAngles.Angles_180:
						_Graphics.SupportedOrientations = DisplayOrientation.LandscapeRight;
						Game.Activity.RequestedOrientation = ScreenOrientation.ReverseLandscape;
						break;
					case DisplayRotationAngles.Angles_270:
						_Graphics.SupportedOrientations = DisplayOrientation.Portrait;
						Game.Activity.RequestedOrientation = ScreenOrientation.Portrait;
						break;
				}
			}
			// DesktopGL makes the game window before the device, and an OpenGL context with
			// multisampling cannot be made for a window made without it.
			_Graphics.PreferMultiSampling = false;
			_Graphics.SynchronizeWithVerticalRetrace = true;

			this.IsFixedTimeStep = false;
		    // 166667 ticks of 100 ns each is 16.6667 ms, one frame at 60 per second. Because
		    // IsFixedTimeStep is false, MonoGame steps once per drawn frame instead of pacing
		    // Update by this value.
		    this.TargetElapsedTime = TimeSpan.FromTicks(166667L);
			// Cap the update rates to 60fps.
			this.InactiveSleepTime = TimeSpan.FromTicks(0);


			// Commits the back buffer size, full-screen flag, orientations and sync settings set
			// above, in one device change.
			_Graphics.ApplyChanges();
			SetFps();

			// Install callback to allow for easy SSL certificate validation
			ServicePointManager.ServerCertificateValidationCallback =
				RENRORIXDownload.DynamicUrlDownloader.RemoteCertificateValidationCallback;

			// Load the PluginList.xml in the content directory then load all the plugins based on that.
			string loaderFileName = Path.Combine(AppMain.SystemConfigInfo.FullPluginConfigDirectory, "PluginList.xml");
			// Path.Combine returns the second argument unchanged when it is rooted. An absolute
			// plugin config directory is therefore kept as is, and a relative one is placed under
			// AppMain.DefaultPath.
			loaderFileName = Path.Combine(AppMain.DefaultPath, loaderFileName);

			this.Loader = new PluginLoader();
			// The loader returned by LoadPluginList replaces the fresh instance. LoadPlugins later
			// handles a null Loader by building a default one.
			this.Loader = this.Loader.LoadPluginList(loaderFileName);

			retval = 0;
		}
		
		protected void EarlyInitialize()
		{
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			
			// Prefers the "DebugLog" logger already registered in the global container and creates
			// one by name only when none is registered.
			_Log = (ILog)GlobalServicesHelper.GlobalServiceContainer.GetService(typeof(ILog), "DebugLog");
						if (_Log == null)
							_Log = CommonShared.MiscUtilityFunctions.GetLogger("DebugLog");
				
			// _ServiceProvider must exist before the constructor builds RENRORIXGameEngine, which
			// receives it as an argument; that is why this runs first.
			_ServiceProvider = new RENRORIXServiceContainer(_Log);
			_ServiceProvider.AddService(typeof(ILog), _Log);
			_ServiceProvider.AddService(typeof(IDataStore), GlobalServicesHelper.GlobalDataStore);

			// Registers the Game in MonoGame's own service collection, while the other services go
			// to the local RENRORIX container and two go to the global one.
			Services.AddService(typeof(Microsoft.Xna.Framework.Game), this);
			_ServiceProvider.AddService(typeof(IMCPSystemEventNotify), GlobalServicesHelper.GlobalEventSystem);
			_ServiceProvider.AddService(typeof(IAssetDownloadManager), RENRORIX.RENRORIXDownload.AssetManager.GetInstance());
			_ServiceProvider.AddService(typeof(IRNG), _RNG);
			_ServiceProvider.AddService(typeof(IServiceProvider), GlobalServicesHelper.GlobalServiceContainer);

			GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(IRNG), _RNG);
			GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(IMCPWatchdog), this);

			// A background thread does not keep the process alive at shutdown. The thread also
			// ends on its own once _LogCleanupExitEvent is set.
			_LogCleanupThread = new Thread(this.PeriodicLogCleanup);
			_LogCleanupThread.Name = "Periodic Log Cleanup Thread";
			_LogCleanupThread.IsBackground = true;
			_LogCleanupThread.Priority = ThreadPriority.BelowNormal;
			_LogCleanupThread.Start();
			
			// Both branches also write the flag back to SystemConfigInfo, so the stored setting
			// and AppMain stay in step.
			if (AppMain.SystemConfigInfo.WatchdogEnabled)
				this.EnableWatchdog();
			else
				this.DisableWatchdog();
		}

		/// <summary>
		/// Loops until the exit event or an unexpected wait result. It polls every 5 seconds until
		/// ConfigureAppenders succeeds, then waits up to 12 hours or for a roll-over event before
		/// pruning the log directory. An exception ends the thread, and log maintenance stops for
		/// the rest of the run.
		/// </summary>
		private void PeriodicLogCleanup()
		{
			TimeSpan CleanupInterval = new TimeSpan(0, 1, 0);

			int timerInterval = 5 * 1000;
			var allAppendersFound = false;

			// At first this holds only the exit event, because the roll-over events are not
			// subscribed until ConfigureAppenders runs.
			var waitHandles = ConfigureWaitHandles();

			var exitNow = false;
			try
			{
				while (!exitNow)
				{
					int WaitHandle_Result = MiscUtilityFunctions.WaitHandle_WaitAny(waitHandles, timerInterval);
					switch (WaitHandle_Result)
					{
						// The exit-event case: the loop stops after this pass and the thread
						// returns.
						case (int)Offsets.WaitHandle_0:
						{
							// Exit Event Triggered
							exitNow = true;
							break;
						}
						case (int)Offsets.WaitHandle_1:
						case (int)Offsets.WaitHandle_2:
						// A roll-over event and a timeout are handled alike: a cleanup pass, gated
						// by the one-minute rule below.
						case WaitHandle.WaitTimeout: // default time out of 5 seconds
						{
							// Timer expired do the checks or log roll over happened
							if (!allAppendersFound)
							{
								// Retried on every 5-second timeout until it returns true.
								allAppendersFound = ConfigureAppenders();

								if (allAppendersFound)
								{
									// set the cleanup poll to once every 12 hours
									timerInterval = TWELVE_HOURS;
									// The rebuilt array now also holds the two roll-over events,
									// because ConfigureAppenders has subscribed them. Either one
									// can then wake the thread before the 12-hour timeout.
									waitHandles = ConfigureWaitHandles();
								}
							}
							else
							{
								// Runs only if more than one minute has passed since the last run.
								// For example, a roll-over event 30 seconds after a cleanup does
								// no work on that pass.
								if ((DateTime.UtcNow - _LogCleanupStartingTime) > CleanupInterval)
								{
									_LogCleanupStartingTime = DateTime.UtcNow;
									this.DeleteReallyOldLogs();
									this.CheckLogDirectorySize();
									// The roll-over events are reset only after a cleanup pass has
									// run.
									this._LogRollOverSizeEvent.Event.Reset();
									this._LogRollOverTimeEvent.Event.Reset();
								}
							}
							break;
						}

						// Any other wait result ends the thread permanently, leaving old logs and
						// directory size unmanaged until restart.
						default:
						{
							exitNow = true;
							global::Logging.Logger.ErrorFormat("Periodic Log Cleanup wait result is: {0}, and therefore is exiting the thread. Log directory maintenance will no longer be active",
									WaitHandle_Result);
							break;
						}
					}
				}
			}
			catch (Exception e)
			{
				global::Logging.Logger.Error("Periodic Log Cleanup thread had and exception and is exiting the thread.", e);
			}
		}

		/// <summary>
		/// Returns just the exit event until both roll-over events exist, then all three. The exit
		/// event always sits first.
		/// </summary>
		private WaitHandle[] ConfigureWaitHandles()
		{
			WaitHandle[] waitHandles = new WaitHandle[] { this._LogCleanupExitEvent };

			if (this._LogRollOverSizeEvent != null && this._LogRollOverTimeEvent != null)
				waitHandles = new WaitHandle[] { this._LogCleanupExitEvent, this._LogRollOverSizeEvent.Event, this._LogRollOverTimeEvent.Event };

			return waitHandles;
		}

		/// <summary>
		/// Hands each custom rolling appender the age limit and its own roll-over event handles.
		/// Returns false if the appenders cannot be read or any appender fails to configure, so the
		/// cleanup thread tries again 5 seconds later.
		/// </summary>
		private bool ConfigureAppenders()
		{
			int limit = 0;
			// A LogAgeLimitDays that fails to parse leaves the limit at 0.
			Int32.TryParse(AppMain.SystemConfigInfo.LogAgeLimitDays, out limit);
			bool allAppendersFound = true;
			log4net.Appender.IAppender[] appenders = null;
			try
			{
				//Changed 2019-07-29 if debug is turned off the debug log does not exist so GetAppenders returns null. Added "as" cast before GetAppenders
				appenders = (_Log as EasyLogWrapper).GetAppenders();
			}
			catch
			{
				// If _Log is not an EasyLogWrapper, the 'as' cast yields null and the call throws,
				// which lands here.
				allAppendersFound = false;
				Console.WriteLine("Failed to get logger appenders");
			}

			// The fields subscribed here are what ConfigureWaitHandles watches. They are
			// resubscribed on every retry.
			GlobalServicesHelper.GlobalEventSystem.Subscribe("LogRollOverSizeEvent", out _LogRollOverSizeEvent);
			GlobalServicesHelper.GlobalEventSystem.Subscribe("LogRollOverTimeEvent", out _LogRollOverTimeEvent);
			if (appenders != null && appenders.Length > 0)
			{
				foreach (log4net.Appender.IAppender appender in appenders)
				{
					// Matches on the runtime type's short name, so a class with any other name is
					// skipped even if it implements ICustomRollingAppender.
					if (appender.GetType().Name.Equals("CustomRollingAppender", StringComparison.InvariantCulture))
					{
						IMCPSystemEvent logRollOverSizeEvent;
						IMCPSystemEvent logRollOverTimeEvent;
						ICustomRollingAppender customAppender = appender as ICustomRollingAppender;
						try
						{
							// Each matching appender gets its own subscription handles, distinct
							// from the fields the cleanup thread waits on.
							GlobalServicesHelper.GlobalEventSystem.Subscribe("LogRollOverSizeEvent", out logRollOverSizeEvent);
							GlobalServicesHelper.GlobalEventSystem.Subscribe("LogRollOverTimeEvent", out logRollOverTimeEvent);

							customAppender.MaxAgeLimitDays = limit;
							customAppender.LogRollOverSizeEvent = logRollOverSizeEvent;
							customAppender.LogRollOverTimeEvent = logRollOverTimeEvent;
						}
						catch (Exception e)
						{
							allAppendersFound = false;
							_Log?.Error(e);
						}
					}
				}
			}
			// Also true when GetAppenders returns null or an empty array without throwing, because
			// the flag starts true and nothing clears it.
			return allAppendersFound;
		}

		/// <summary>
		/// Deletes every file directly in the debug log directory whose creation time is older than
		/// LogAgeLimitDays. A failure on one file is logged and the loop moves on. A failure to
		/// list the directory is logged and ends the pass.
		/// </summary>
		public void DeleteReallyOldLogs()
		{
			DirectoryInfo debugLogDirectory = new DirectoryInfo(AppMain.SystemConfigInfo.FullDebugLogDirectory);
			int logAgeLimit = 0;
			Int32.TryParse(AppMain.SystemConfigInfo.LogAgeLimitDays, out logAgeLimit);
			// If LogAgeLimitDays fails to parse, this is zero days, and any file created before
			// now qualifies for deletion.
			TimeSpan expiredDirectory = TimeSpan.FromDays(logAgeLimit);

			DateTime now = DateTime.UtcNow;
			
			try
			{
				_Log?.Info("Starting log cleanup process...");

				// GetFiles lists only top-level files, so subdirectories and their contents are
				// left alone.
				FileInfo[] debugFileList = debugLogDirectory.GetFiles();
				foreach (FileInfo debugFile in debugFileList)
				{
					// With a 30-day limit, a file created 30 days and 1 hour ago is deleted, and
					// one created 29 days ago is kept.
					if (now - debugFile.CreationTimeUtc > expiredDirectory)
					{
						_Log?.Info(string.Format("Deleting file: {0} because it is more than {1} days old.", debugFile.Name, expiredDirectory.Days));

						try
						{
							debugFile.Delete();
						}
						catch (Exception e)
						{
							_Log?.Error(string.Format("Error trying to delete file {0} during the log cleanup process.", debugFile.FullName), e);
						}
					}
				}
				_Log?.Info("Completing log cleanup process...");
			}
			catch (Exception e)
			{
				_Log?.Error("Error trying to cleanup log files.", e);
			}
		}

		/// <summary>
		/// Compares the log directory size with LogDirectorySizeLimit. While over, it asks the
		/// appenders to delete files older than a shrinking age limit, and if still over at age 0
		/// it rolls the logs up to LogMaxBackups times. The size is measured again after every
		/// step.
		/// </summary>
		public void CheckLogDirectorySize()
		{
			//do a directory size check in bytes
			long logDirSizeInBytes = CommonShared.MiscUtilityFunctions.GetDirectorySize(AppMain.SystemConfigInfo.FullDebugLogDirectory, _Log);

			int logAgeLimit = 0;
			Int32.TryParse(AppMain.SystemConfigInfo.LogAgeLimitDays, out logAgeLimit);

			double logDirSizeLimitInBytes = 0;
			long tmpLogDirSizeLimit = 0;

			//AppMain.SystemConfigInfo.LogDirectorySizeLimit may include an optional size unit specifier
			string[] sizeAndUnits = CommonShared.MiscUtilityFunctions.SplitStringWithSizeUnits(AppMain.SystemConfigInfo.LogDirectorySizeLimit);
			
			// Defaults to megabytes when the setting has no unit or its unit does not parse as a
			// SizeUnits name.
			CommonShared.MiscUtilityFunctions.SizeUnits units = CommonShared.MiscUtilityFunctions.SizeUnits.MB;
			if (null != sizeAndUnits)
			{
				//parse the size
				if (!Int64.TryParse(sizeAndUnits[0], out tmpLogDirSizeLimit))
					tmpLogDirSizeLimit = 0;

				//parse the size units
				try
				{
					// A parse failure is only logged at debug level, so a bad unit silently keeps
					// the megabyte default.
					if (sizeAndUnits.Length > 1)
						units = (CommonShared.MiscUtilityFunctions.SizeUnits)
							Enum.Parse(typeof(CommonShared.MiscUtilityFunctions.SizeUnits), sizeAndUnits[1]);
				}
				catch (Exception e)
				{
					_Log?.Debug(e);
				}
			}

			// A size number that fails to parse becomes 0 before conversion.
			logDirSizeLimitInBytes = CommonShared.MiscUtilityFunctions.ToSize(tmpLogDirSizeLimit, units);

			bool doShrink = true;

			// Example with a 7-day age limit and the directory over its size limit:
			// ShrinkLogDirectory runs with 7, 6, 5 and so on, stopping as soon as a measurement is
			// under the limit. If it is still over after the pass with 0, the age limit is -1 and
			// the loop ends with doShrink true. A negative configured age skips the loop
			// altogether.
			while ((logAgeLimit >= 0) & doShrink)
			{
				//Do a size check to see if we need to shrink the files
				if (logDirSizeInBytes > logDirSizeLimitInBytes)
				{
					doShrink = true;
					this.ShrinkLogDirectory(logAgeLimit);
					logAgeLimit--;
					logDirSizeInBytes = CommonShared.MiscUtilityFunctions.GetDirectorySize(AppMain.SystemConfigInfo.FullDebugLogDirectory, _Log);
				}
				else
					doShrink = false;
			}
			// Reached only when the directory is still over its limit after shrinking, or
			// immediately when the age limit was already zero or below.
			if (doShrink && logAgeLimit <= 0)
			{
				//need to roll the logs
				int logMaxBackups = 0;
				Int32.TryParse(AppMain.SystemConfigInfo.LogMaxBackups, out logMaxBackups);

				// At most LogMaxBackups rolls. A value that fails to parse gives 0, so no roll
				// happens.
				for (int i = 0; i < logMaxBackups && doShrink != false; i++)
				{
					if (logDirSizeInBytes > logDirSizeLimitInBytes)
					{
						doShrink = true; //we need to shrink the backup logs so keep going
						this.RollLogs();
						logDirSizeInBytes = CommonShared.MiscUtilityFunctions.GetDirectorySize(AppMain.SystemConfigInfo.FullDebugLogDirectory, _Log);
					}
					else
						doShrink = false;
				}
			}
		}
		
		/// <summary>
		/// Asks every appender whose runtime type is named CustomRollingAppender to roll its file.
		/// Each appender's failure is logged separately.
		/// </summary>
		private void RollLogs()
		{
			log4net.Appender.IAppender[] appenders = (_Log as EasyLogWrapper).GetAppenders();
			if (appenders != null)
			{
				foreach (log4net.Appender.IAppender appender in appenders)
				{
					if (appender.GetType().Name.Equals("CustomRollingAppender", StringComparison.InvariantCulture))
					{
						ICustomRollingAppender customAppender = appender as ICustomRollingAppender;
						try
						{
							customAppender.RollFile();
						}
						catch (Exception e)
						{
							_Log?.Error(e);
						}
					}
				}
			}
		}

		/// <summary>
		/// Passes the age limit to DeleteOldFiles on every CustomRollingAppender. A failure on one
		/// does not stop the others.
		/// </summary>
		private void ShrinkLogDirectory(int logAgeLimit)
		{
			log4net.Appender.IAppender[] appenders = (_Log as EasyLogWrapper).GetAppenders();
			if (appenders != null)
			{
				foreach (log4net.Appender.IAppender appender in appenders)
				{
					if (appender.GetType().Name.Equals("CustomRollingAppender", StringComparison.InvariantCulture))
					{
						ICustomRollingAppender customAppender = appender as ICustomRollingAppender;
						try
						{
							customAppender.DeleteOldFiles(logAgeLimit);
						}
						catch (Exception e)
						{
							_Log?.Error(e);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Ensures a logger exists even if the exception arrives before EarlyInitialize has
		/// assigned one, logs the exception, then shows a dialog to the user.
		/// </summary>
		void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			if (_Log == null)
				_Log = CommonShared.MiscUtilityFunctions.GetLogger("DebugLog");

			_Log?.Error(string.Format("Unhandled Global Exception in application. Must exit."), (Exception)e.ExceptionObject);


			// The handler can run on any thread, but the dialog must be built on the activity's UI
			// thread.
			Game.Activity.RunOnUiThread(() =>
				{
					try
					{
						AndroidDialogPopup popup = new AndroidDialogPopup(30000d);
						popup.SetTitle("Oops");
						popup.SetMessage("Content Player has encountered an error that it cannot recover from.\n If you continue to experience this problem, please contact support.");
						// Ok ends the process through okBtn_Click. Ignore only closes the dialog
						// and leaves the process running.
						popup.SetResponseCallBackButton(AndroidDialogPopup.ResponseTypes.POSITIVE, "Ok", okBtn_Click);
						//Need to pass a null call back here as the authors of the library assume a non-null or non-default value to call the response callback on.
						popup.SetResponseCallBackButton(AndroidDialogPopup.ResponseTypes.NEGATIVE, "Ignore", null);

						//Create dialog first and then show it. 
						popup.CreateDialogPopup();
						popup.Show();
					}
					catch (Exception exception)
					{
						_Log?.Debug(exception);
					}
				});
		}

		/// <summary>
		/// Passes true to KillProcess, where the Back-button path in Update passes false.
		/// </summary>
		void okBtn_Click()
		{
			MiscUtilityFunctions.KillProcess(_Log, true);
		}

		void SetFps()
		{
			//Framerate on android is controlled by visual syncronization
		}

		/// <summary>
		/// Sets up the engine on the now-created GraphicsDevice, then publishes shared services,
		/// fills PluginServices and records a device ID. base.Initialize is called last because
		/// MonoGame's Game.Initialize runs LoadContent, and the plugins loaded there read what is
		/// set up here.
		/// </summary>
		protected override void Initialize()
		{
			_Log?.Info(string.Format("COSU Class name: {0}", AppMain.COSUName));

			_Log?.Debug("GameMain - Initialize()");
			
			_RENRORIXGameEngine.SetupEngine(GraphicsDevice, Services, this._Display, Window.ClientBounds.Width, Window.ClientBounds.Height, AppMain.SystemConfigInfo.FullContentDirectory, MiscUtilityFunctions.MainAppAssembly);

			// Each display's local container is published under its own name, for example
			// "Display: 0", so several displays do not collide.
			GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(IMCPServiceContainer), 
				string.Format("Display: {0}", this._Display.DisplayIndex), this._ServiceProvider);
			// The ContainsService checks mean the first GameMain to initialize supplies the shared
			// loggers and proof-of-play writer, and later instances reuse them.
			if (!GlobalServicesHelper.GlobalServiceContainer.ContainsService(typeof(ILog), "DebugLog"))
			{
				GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(ILog), "DebugLog", this._Log);
			}
			
			if (!GlobalServicesHelper.GlobalServiceContainer.ContainsService(typeof(ILog), "AuditLogger"))
			{
				GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(ILog), "AuditLogger", this._RENRORIXGameEngine.AuditLogger);
			}

            ILog pl;

            // LogWriter_POP stays null in an instance that finds the writer already registered.
            if (!GlobalServicesHelper.GlobalServiceContainer.ContainsService(typeof(LogWriter_ProofOfPlay), "ProofOfPlayLogger"))
			{
				// Create the Proof Of Play log writer and register it with the global container for all plugins to pickup
			    pl = MiscUtilityFunctions.GetLogger("ProofOfPlayLogger");
                LogWriter_POP = new LogWriter_ProofOfPlay(pl, _Log);
				GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(ILogWriter_ProofOfPlay), "ProofOfPlayLogger", this.LogWriter_POP);
				// A transaction increment in the writer flows through IncrimentTransactionId to
				// this class's OnIncrementTransaction subscribers.
				LogWriter_POP.OnIncrimentTransaction += this.IncrimentTransactionId;
				LogWriter_POP.LastTransactionId = LastTransactionId;
			}

            //Added 2020-Aug-05 - Report data logger
            if (!GlobalServicesHelper.GlobalServiceContainer.ContainsService(typeof(ILog), "ReportDataLogger"))
            {
                this._ReportDataLog = LogManager.GetLogger("ReportDataLogger");

                GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(ILog), "ReportDataLogger", this._ReportDataLog);

                global::Logging.SetReportDataLogger(_ReportDataLog);       
            }

			GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(IDataStore), "G_DataStore", GlobalServicesHelper.GlobalDataStore);
			
			ContentItemDepot.GetInstance().SetLogger(this._Log);

			GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(IContentItemDepot), "IContentItemDepot", ContentItemDepot.GetInstance());

            //Added 2019-07-1 Updated moved static assignments to plugin services
		    _PluginServices.GameScreen = _RENRORIXGameEngine.DefaultScreen;
		    _PluginServices.RENRORIXGameEngine = _RENRORIXGameEngine;
		    _PluginServices.GlobalContentManager = _RENRORIXGameEngine.GlobalContentMgr;
		    _PluginServices.GlobalServiceContainer = GlobalServicesHelper.GlobalServiceContainer;
		    _PluginServices.LocalContentManager = _RENRORIXGameEngine.GlobalContentMgr;


            //Kiosk will continue to need this hardware ID to pass an "L" authorization for POP logging. This needs refactored at some time in the future.
            byte[] machineGuidBytes = null;
            string s = String.Empty;

			//On Android, all well made ROMs will have a machineID. We have had some devices with corrupted ROMs that don't
			try
			{
				// The view is stored for Update and BeginDraw, which both check it for null before
				// use.
				_GameView = (View)Services.GetService(typeof(View));
				s = Common.Engine.GraphicalUtilities.GetAndroidId();
				// PadLeft pads a shorter ID with leading zeros to 16 characters, for example "abc"
				// becomes "0000000000000abc". Longer IDs are left as they are.
				string tempString = $"{s.PadLeft(16, '0'):16}";
                _Log?.Debug($"MachineGuid: {tempString:16}");
                machineGuidBytes = MiscUtilityFunctions.ConvertHexStringToByteArray($"{s.PadLeft(16, '0'):16}");
            }
            catch (Exception ex)
            {
                // Any failure in the try block, including a failed hex conversion, falls back to
                // the custom device ID, padded the same way.
                _Log?.Error("Error getting MachineGuid using AndroidID, using CustomDeviceID as a fallback", ex);
	            s = $"{Common.Engine.GraphicalUtilities.GetCustomAndroidId().PadLeft(16, '0'):16}";
                machineGuidBytes = MiscUtilityFunctions.ConvertHexStringToByteArray($"{s}");
            }

            // A result of 8 bytes or fewer is copied to the start of a zeroed 16-byte array. For
            // example, 8 bytes fill positions 0 to 7 and positions 8 to 15 stay zero.
            if(machineGuidBytes.Length <= 8)
            {
                byte[] temp = new byte[16];
                machineGuidBytes.CopyTo(temp, 0);
                machineGuidBytes = temp;
            }

			// Only an array longer than 8 bytes is stored under "UniqueDeviceID".
			if (machineGuidBytes.Length > 8)
			{
				//NOw adding the actual MachineGuid
				IDSItem dsItemMachineGuid = new DSItem(machineGuidBytes);
				GlobalServicesHelper.GlobalDataStore.AddItem("UniqueDeviceID", ref dsItemMachineGuid);
			}

			// Stored in the data store so other code can read it by key. Update raises its
			// ShouldTakeScreenShot flag when a screenshot event fires.
			screenCapture = new Common.Engine.ScreenCapture(GlobalServicesHelper.GlobalServiceContainer, this._Graphics.GraphicsDevice);
			IDSItem dsItemScreenCapture = new DSItem(screenCapture);
			GlobalServicesHelper.GlobalDataStore.AddItem("ScreenShotClassData", ref dsItemScreenCapture);
				
			try
			{
				// A rotation value the engine rejects falls back to Angles_0, keeping the
				// configured lock setting.
				this._RENRORIXGameEngine.ApplyScreenRotation((DisplayRotationAngles)(int)this._Display.Rotation, this._Display.LockRotation);
			}
			catch (Exception)
			{
				_Log?.Debug("Could not determine the rotation. Make sure it is between 0 and 3 in value.");
				this._RENRORIXGameEngine.ApplyScreenRotation(DisplayRotationAngles.Angles_0, this._Display.LockRotation);
			}

			// Update polls this event each frame. Subscribing here lets the game view's background
			// be cleared once the main app reports it has loaded.
			GlobalServicesHelper.GlobalEventSystem.Subscribe("MainAppDoneLoadingEvent", out _MainAppLoaded);

			_ToastService = new ZALVATROToastService();

			GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(IFWIToastService), "ZalvatroToastService", _ToastService);
			
			base.Initialize();
		}

        #region ScreenMode

        protected void ResetGraphicsDevice()
        {
        }
		#endregion

		#region Update and Draw
		/// <summary>
		/// Runs in this order each frame: Back-button check, exit-request poll, pending resize,
		/// engine input, engine update, loaded-event check and screenshot trigger. Any exception is
		/// written to the console and the next frame runs normally.
		/// </summary>
		protected override void Update(GameTime gameTime)
		{
			try
			{
                // A new Back press ends the process unless the input manager has already marked it
                // processed or kiosk mode is on.
                if (this._RENRORIXGameEngine != null
                    && this._RENRORIXGameEngine.InputMgr != null
                    && this._RENRORIXGameEngine.InputMgr.IsNewButtonPress(Buttons.Back, PlayerIndex.One)
                    && !this._RENRORIXGameEngine.InputMgr.WasButtonInputProcessed(Buttons.Back)
                    && !MiscUtilityFunctions.IsKioskModeEnabled())
                {
                    MiscUtilityFunctions.KillProcess(this._Log, false);
                }

                // Exit can be called on every frame for as long as the display thread's exit
                // request stays set.
                if (AppMain.DisplayThreads[_ThreadIndex].exitRequest)
                {
                    Exit();
                }

                //for DX Issue
                if (this._PendingSizeChange)
                {
                    try
                    {
                        // The flag is cleared before the work, so a resize that throws is not
                        // retried every frame.
                        this._PendingSizeChange = false;

                        this._Graphics.PreferredBackBufferWidth = Window.ClientBounds.Width;
                        this._Graphics.PreferredBackBufferHeight = Window.ClientBounds.Height;
                        this._Graphics.ApplyChanges();

                        this._RENRORIXGameEngine.SetClientWindowSize(Window.ClientBounds.Width, Window.ClientBounds.Height);
                    }
                    catch (Exception e)
                    {
                        this._Log?.Error("Catching exception while trying to make a window size change", e);
                    }
                }


                // Input is handled before Update, so the engine's update sees this frame's input.
                this._RENRORIXGameEngine.Input(gameTime);

                this._RENRORIXGameEngine.Update(gameTime);

				// WaitOne(0) polls without blocking. On the first signal the view background
				// becomes transparent and the event is reset. The reference is then nulled, so
				// this runs only once.
				if (_MainAppLoaded != null && _MainAppLoaded.Event != null && _MainAppLoaded.Event.WaitOne(0) && _GameView != null)
				{
					_GameView.SetBackgroundColor(new Android.Graphics.Color(0, 0, 0, 0)); //When app is loaded clear not necessacary window
					_MainAppLoaded.Event.Reset();
					_MainAppLoaded = null;
				}


				//Added 2019-08-06
				if (screenCapture != null && screenCapture.IsScreenShotEventTriggered())
				{
					screenCapture.ShouldTakeScreenShot = true;
				}

                base.Update(gameTime);

                // The watchdog is kicked only when the whole frame completes. An exception jumps
                // to the catch, so no kick happens that frame.
                AppMain.SystemWatchDog.KickWatchDog();
			}
			catch (Exception e)
			{
				Console.WriteLine("\n********** Catching unknown exception: {0}\n********** TargetSite: {1}\n********** Stack Trace:{2}\n",
					e.Message, e.TargetSite.ToString(), e.StackTrace);
			}
		}

		/// <summary>
		/// Signals the cleanup thread, announces the exit globally, stops each plugin and clears
		/// restart-state subscribers before MonoGame's exit. The asset manager is stopped last.
		/// </summary>
		public void Exit()
		{
			this._LogCleanupExitEvent.Set();

			if (this._Log != null)
			{
				this._Log?.Info(string.Format("Application has been requested to exit at {0}", DateTime.Now));
			}
			GlobalServicesHelper.TriggerExitEvent();
			// Before we exit, exit all plugin
			// NOTE: Don't Let the plugins shutdown automatically, they each need to do their own cleanup.
			StopAllPlugins();

			this.OnClearRestartStateInfo = null;

			base.Exit();

			RENRORIX.RENRORIXDownload.AssetManager.Stop();
		}
        
		/// <summary>
		/// Repeats the shutdown steps of Exit for exits that do not come through it, and also
		/// removes the main menu and clears the engine window.
		/// </summary>
		protected override void OnExiting(Object sender, ExitingEventArgs args)
	    {
			this._LogCleanupExitEvent.Set();

			GlobalServicesHelper.TriggerExitEvent();

			if (this._MainMenu != null)
			{
				this._MainMenu.Remove();
			}

			// _RENRORIXGameEngine is not null-checked here, so this assumes the full constructor ran;
			// an instance from CreateDummyGameMain would throw.
			this._RENRORIXGameEngine.ClearWindow();

	        // Before we exit, exit all plugin
	        // NOTE: Don't Let the plugins shutdown automatically, they each need to do their own cleanup.
	        StopAllPlugins();

			RENRORIX.RENRORIXDownload.AssetManager.Stop();

			base.OnExiting(sender, args);
	    }

		

		/// <summary>
		/// Walks the plugins by index up to PluginCount and calls Stop on each one that has a
		/// GameInterface.
		/// </summary>
		private void StopAllPlugins()
		{
			if (this.Loader != null)
			{
				for (UInt16 i = 0; i < this.Loader.PluginCount; ++i)
				{
					if (this.Loader.Plugins[i].GameInterface != null)
					{
						this.Loader.Plugins[i].GameInterface.Stop();
					}
				}
			}
		}
		
		protected override bool BeginDraw()
		{
			// The bar counts as hidden only when both HideNavigation and Immersive are set. If
			// either is missing, the counter grows.
			int flagSetting = ((int)(SystemUiFlags.HideNavigation |
										 SystemUiFlags.Immersive));

			if (_GameView != null && (((int)_GameView.SystemUiVisibility) & (flagSetting)) != (flagSetting))
			{
				_UiVisibilityCounter++;
				// Flags are reapplied on the 301st consecutive draw that finds them missing, and
				// the counter starts over. A draw that finds them present also resets it.
				if (_UiVisibilityCounter > 300)
				{
					_GameView.SystemUiVisibility = (StatusBarVisibility)flagSetting; //Hide navigation bar
					_UiVisibilityCounter = 0;
				}
			}
			else
			{
				_UiVisibilityCounter = 0;
			}

			// Only the NotReset state triggers any action. Lost and Normal fall through to the
			// normal BeginDraw.
			GraphicsDeviceStatus device = GraphicsDevice.GraphicsDeviceStatus;
			switch (device)
			{
				case GraphicsDeviceStatus.Lost:
					// you may wait until to reset the device
					break;
				case GraphicsDeviceStatus.NotReset:
					// attempt to reset
					this.ResetGraphicsDevice();
					break;
				case GraphicsDeviceStatus.Normal:
				default:
					// regular behavior: success for BeginScene
					break;
			}
			return base.BeginDraw();
		}

		/// <summary>
		/// Draws only sprite components, and only once a graphics device exists. base.Draw still
		/// runs either way.
		/// </summary>
		protected override void Draw(GameTime gameTime)
		{
			if (GraphicsDevice != null)
			{
				this._RENRORIXGameEngine.Draw(gameTime, RENRORIX.Contracts.ComponentType.Sprite, false);
			}
			
			base.Draw(gameTime);
		}
		#endregion
		
		#region LoadContent
		/// <summary>
		/// Called by base.Initialize. Loads all plugins, then the engine content, and builds the
		/// main menu. When input is enabled, it also sets up the system-config plugin and the
		/// cursor.
		/// </summary>
		protected override void LoadContent()
		{
			LoadPlugins();

			this._RENRORIXGameEngine.LoadContent();
			// Taken after LoadPlugins, so it counts the plugins just loaded.
			this._PluginCount = this.Loader.PluginCount;

			this._MainMenu = new MainMenu(this, this._RENRORIXGameEngine, this._RENRORIXGameEngine.GlobalContentMgr);

			//Display Resources
			if (!this._Display.InputDisabled)
			{
				Path.GetDirectoryName(MiscUtilityFunctions.GetPreferredAppDirectory());
				
				// Attempt to Locate Plugins
				this._Config = this.Loader.FindPlugin("SystemConfigAndroid");

				// If we haven't found it, then just load it manually.
				ushort currentPluginIndex;
				// If the plugin list did not include SystemConfigAndroid, it is loaded directly
				// from its DLL.
				if (this._Config == null)
				{
					this._Config = this.Loader.LoadPluginInstance("SystemConfigAndroid.dll", out currentPluginIndex);
				}

				if (this._Config != null)
				{
					this._Config.Initialize(this._PluginServices);
					this._Config.LoadContent();
				}

				// The plugin list is published only once, by the first instance to get here.
				if (!GlobalServicesHelper.GlobalServiceContainer.ContainsService(typeof(List<IPluginInfo>), "Plugins"))
				{
					var temp = this.Loader.Plugins.ToList<IPluginInfo>();
					GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(List<IPluginInfo>), "Plugins", temp);
				}

				// Cause the system configuration plugin to autostart
				IDSItem dsItem = new DSItem(this._Config);
				// Stored even when _Config is null, so readers of "SYSTEMCONFIGDLL" must allow for
				// a null item.
				GlobalServicesHelper.GlobalDataStore.AddItem("SYSTEMCONFIGDLL", ref dsItem);
				
				this._MainMenu.Add();
			}
			else
			{
				this._MainMenu.Add();
			}

			// Added 2018-11-12 - Added back basic cursor component here
			// Per the release notes the mouse is not added unless it is enabled with the system options.
				if (!this._Display.InputDisabled)
				{
					//Set the depth value to just in front of the MainMenu so that the mouse is above everything but not interfearing with other content.
					this._Cursor = new BasicCursor(this._RENRORIXGameEngine.UserInterfaceScreen, this._RENRORIXGameEngine.GlobalContentMgr, this._MainMenu.Panel)
					{Depth = 0.000000f};
					// A disabled cursor is removed from the screen and its animation stopped, but
					// it is still registered below as the BasicCursor service.
					this._Cursor.Enabled = AppMain.SystemConfigInfo.MouseCursorEnabled;
					if (!this._Cursor.Enabled)
					{
						this._Cursor.RemoveComponent();
						this._Cursor.SetState(SpriteAnimation.PlayState.Stopped);
					}

					if (this._PluginServices != null && !this._PluginServices.GlobalServiceContainer.ContainsService(typeof(BasicCursor)))
					{
						this._PluginServices.GlobalServiceContainer.AddService(typeof(BasicCursor), this._Cursor);
					}
				}

			base.LoadContent();
		}
		#endregion

		/// <summary>
		/// Only raises a flag, so the actual back-buffer change happens on the game thread in
		/// Update.
		/// </summary>
		private void DeviceResetHandler(object sender, EventArgs e)
		{
			this._PendingSizeChange = true;
		}

		// works...whenever the device changes like when resizing the window, it can't draw until we tell it to resize correctly
		void PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
		{
			try
			{
				// With fewer than two adapters the first one is used. Otherwise the adapter at
				// this display's DisplayIndex is used.
				if (GraphicsAdapter.Adapters.Count < 2)
					e.GraphicsDeviceInformation.Adapter = GraphicsAdapter.Adapters[0];
				else
					e.GraphicsDeviceInformation.Adapter = GraphicsAdapter.Adapters[this._Display.DisplayIndex];

				// Get the presentation parameters
				e.GraphicsDeviceInformation.PresentationParameters.DeviceWindowHandle = Window.Handle;
				// Presents once per vertical retrace, matching SynchronizeWithVerticalRetrace set
				// in the constructor.
				e.GraphicsDeviceInformation.PresentationParameters.PresentationInterval = PresentInterval.One;

				// depth stencil format needed to be 24 bit because our spine code now uses masks
				e.GraphicsDeviceInformation.PresentationParameters.DepthStencilFormat = DepthFormat.Depth24;
				
				// The back buffer uses the adapter's current display format.
				var format = e.GraphicsDeviceInformation.Adapter.CurrentDisplayMode.Format;

				e.GraphicsDeviceInformation.PresentationParameters.BackBufferFormat = format;
				e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PlatformContents;

				// In full screen the back buffer takes the physical screen size, which includes
				// areas such as a notch that the client bounds leave out.
				if (this._Display.FullScreen)
				{
					//Use REAL size, not client size.
					Android.Graphics.Point scrSize = new Android.Graphics.Point(Window.ClientBounds.Width, Window.ClientBounds.Height);
					Game.Activity.WindowManager.DefaultDisplay.GetRealSize(scrSize);
					
					e.GraphicsDeviceInformation.PresentationParameters.BackBufferWidth = scrSize.X;
					e.GraphicsDeviceInformation.PresentationParameters.BackBufferHeight = scrSize.Y;
				}
			}
			catch (Exception ex)
			{
				this._Log?.Debug("Failed to PrepareDeviceSettings", ex);
			}
		}

        /// <summary>
        /// Starts the config plugin on a new F1 press without checking IsStarted.
        /// </summary>
        public void CheckForServiceModeentry()
        {
			if (_RENRORIXGameEngine.InputMgr.IsNewKeyPress(Keys.F1) && this._Config != null)
            {
	            this._Config.Start();
            }
        }

        /// <summary>
        /// Starts the config plugin only if it exists and is not already running.
        /// </summary>
        public void EnterServiceMode()
        {
            if (null != this._Config && !this._Config.IsStarted)
            {
                this._Config.Start();
            }
        }

		/// <summary>
		/// Returns false when the loader has no plugin under DefaultPluginName. Otherwise stores
		/// the plugin as "ACTIVEGAME", registers it as IMCPGameInterface and starts it.
		/// </summary>
		public bool StartDefaultGame()
		{
			var iPlugin = this.Loader.FindPlugin(this.Loader.DefaultPluginName);
			var retval = false;
			if (iPlugin != null)
			{
				// If the plugin is not an RENRORIXGameInterface the cast gives null, and Start then
				// throws after the null has already been stored.
				this._ActiveGame = iPlugin as RENRORIXGameInterface;
				IDSItem dsItem = new DSItem(this._ActiveGame);
				GlobalServicesHelper.GlobalDataStore.AddItem("ACTIVEGAME", ref dsItem);

				// Register the Active Game with the Services Container
				GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(IMCPGameInterface), iPlugin);

				this._ActiveGame.Start();
				retval = true;
			}
			return retval;
		}
		
		private void Graphics_DeviceCreated(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// A null Loader is replaced by one built from the plugin config directory. A loader with
		/// no plugin directory gets that directory. Either way, plugins are then loaded with
		/// _PluginServices.
		/// </summary>
		public void LoadPlugins()
		{
			if (this.Loader == null)
			{
				System.Console.WriteLine("Unable to find {0} file for the PluginLoader. Initializing a default loader.", "PluginList.xml");
				this.Loader = new PluginLoader(Path.Combine(AppMain.SystemConfigInfo.FullPluginConfigDirectory, "PluginList.xml"));
			}
			else if(string.IsNullOrEmpty(this.Loader.PluginDirectory))
			{
				this.Loader.PluginDirectory = AppMain.SystemConfigInfo.FullPluginConfigDirectory;
			}

			this.Loader.LoadPlugins(this._PluginServices);
		}

		#region UnloadAllPluginContent
		protected override void UnloadContent()
		{
			UnloadAllPluginContent();
			base.UnloadContent();
		}

		/// <summary>
		/// Asks each plugin that has a GameInterface to unload its content, walking by index up to
		/// PluginCount.
		/// </summary>
		public void UnloadAllPluginContent()
		{
			for (UInt16 i = 0; i < this.Loader.PluginCount; ++i)
			{
				if (this.Loader.Plugins[i].GameInterface != null)
				{
					this.Loader.Plugins[i].GameInterface.UnloadContent();
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Exposes the local per-display container built in EarlyInitialize.
		/// </summary>
		public IServiceProvider RENRORIXServiceProvider { get { return _ServiceProvider; } }

		#region RNG Test
		/// <summary>
		/// Draws 10,000,000 values from the shared generator between 1 and 100, counts them into
		/// 100 bins and prints each count and the total. It always returns true.
		/// </summary>
		public bool VerifyRandomness()
        {
            const int lowValue = 1;
            const int highValue = 100;
            const int count = highValue - lowValue + 1;
            long[] values = new long[count];
            
            const int loopCount = 10000000;

            for (int i = 0; i < loopCount; i++)
            {
                // Generate a random number, then count it in the proper bin
                UInt32 random = _RNG.GetRandom(lowValue, highValue);
                // Bin index is the value minus 1, so 1 lands in bin 0 and 100 in bin 99, which
                // requires GetRandom to stay inside 1 to 100 inclusive.
                values[random - lowValue]++;

            }

            long total = 0;

            // Print out the counts
            for (int i = 0; i <= highValue - lowValue; i++)
            {
                System.Console.WriteLine("{0} Count: {1}", (i + lowValue), values[i]);
                total += values[i];
            }

            System.Console.WriteLine("\nTotal Randoms: {0}", total);

            return true;
        }
        #endregion
		/// <summary>
		/// Enables the RENRORIX.dll to talk to the kick wathdog code in the AppMain
		/// </summary>
		public void EnableWatchdog()
		{
			AppMain.SystemConfigInfo.WatchdogEnabled = true;
			AppMain.EnableWatchdog();
		}

		/// <summary>
		/// Disables the RENRORIX.dll from talking to the kick wathdog code in the AppMain
		/// </summary>
		public void DisableWatchdog()
		{
			AppMain.SystemConfigInfo.WatchdogEnabled = false;
			AppMain.DisableWatchdog();
		}
        
        /// <summary>
        /// Forwards the engine's restart-state clear to this class's subscribers and does nothing
        /// when there are none.
        /// </summary>
        public void ClearRestartStateInformation()
        {
	        if (this.OnClearRestartStateInfo != null)
	        {
		        this.OnClearRestartStateInfo();
	        }
        }

        /// <summary>
        /// Forwards the proof-of-play writer's transaction ID to OnIncrementTransaction
        /// subscribers, if any.
        /// </summary>
        private void IncrimentTransactionId(Int64 transID)
        {
            if (this.OnIncrementTransaction != null)
            {
                this.OnIncrementTransaction(transID);
            }
		}

	    /// <summary>
	    /// Set to null in Update after its first signal, so the loaded check runs only once.
	    /// </summary>
	    private IMCPSystemEvent _MainAppLoaded;
	    private View _GameView;
	    /// <summary>
	    /// Counts consecutive draws in which the navigation-hiding flags were found missing.
	    /// </summary>
	    private int _UiVisibilityCounter;
	    private ZALVATROToastService _ToastService;
	    /// <summary>
	    /// 12 × 60 × 60 × 1000 = 43,200,000 ms, the cleanup thread's wait timeout once its
	    /// appenders are configured.
	    /// </summary>
	    private const int TWELVE_HOURS = 12 * 60 * 60 * 1000;

		/// <summary>
		/// Clears the restart-state subscribers when the object is finalized.
		/// </summary>
		~GameMain()
        {
            this.OnClearRestartStateInfo = null;
        }
    }
}
