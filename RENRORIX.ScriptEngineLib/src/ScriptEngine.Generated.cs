namespace RENRORIX.ScriptEngineLib
{
    using System;
    using System.Linq;
    using System.Timers;
    using System.Diagnostics; 
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using System.IO; 
    using System.Resources;
    
    using log4net;
    using RENRORIX.Contracts;
    using RENRORIX.Contracts.BaseClasses;
    
    using Microsoft.Xna.Framework.Graphics; 
    using System.Xml.Serialization; 
    

public class ScriptEngine : IDisposable
	{                                        		
		public const string ConfigGameScreenTag = "GameScreen";
		public const string ConfigScriptDirTag = "ScriptDirectory";
		public const string ConfigLocalContentManagerTag = "LocalContentManager";
		public const string ConfigContentDepotTag = "ContentItemDepot";
		public const string ConfigRootPanelTag = "RootPanelItem";
		public const string ConfigRootPanelOwnerTag = "RootPanelTakeOwnership";
		public const string ConfigVariablesTag = "Variables";
		public const string ConfigVariableFactoryTag = "VariableFactory";
		public const string ConfigDownloadTag = "AssetDownload";
		public const string ConfigFontContainer = "FontsContainer";
		public const string ConfigGlobalServiceContainer = "GlobalServiceContainer";
		public const string ConfigIsMainDeploymentScript = "IsMainDeploymentScript";
		

		#region Private Member Vars
		private RegionStack _MainRegionStack;
		/// <summary>
		/// The script engine can fire off events, and different 
		/// times. By storing them in a normal list, I might conflict
		/// with the actual game's draw/update loop. 
		/// So these events are stored until the next dispatch time.
		/// </summary>
		private readonly ConcurrentBag<ScriptEventHelper> _EventsToProcess;
		#endregion

		#region Static Read Values
		// used by the Read method and its return value
		public const int ReadFail = -1;
		public const int ReadSUCCESS = 0;
		public const int ReadPartialSUCCESS = 1;
		#endregion

		/// <summary>
		/// Tickets are owned by the engine and are disposed and cleared on every Read and on
		/// Dispose.
		/// </summary>
		private readonly List<IAssetTicket> _AssetList;

		private readonly ScriptSystemEventHandler _SysEventHandler; 

		#region Optionally Available Configuration Settings
		private ILog _Log; // The logger, if available, used for outputing warning messages that could be helpful for the designer.
		public ILog Log { get { return _Log; } }
		private IContentItem _RootPanel;
		private readonly IGameScreen _GameScreen; 
		private readonly IContentItemDepot _ItemDepot; // If the script contains Layout they can be created if the depot is supplied. 
		private readonly IMCPContentMgr _LocalContentMgr;

		// This is the raw configuration information.
		private readonly Dictionary<string, object> _Configuration;

		private readonly IVariableContainerFactory _VariableFactory;
		private readonly IAssetDownloadManager _DownloadMgr;

		private readonly IFontContainer _FontContainer;
		private readonly IQualificationFactory _QualificationFactory; 
		#endregion

		private readonly IVariableContainer _ParentScriptVariables;
 
		// Things read from Script File
		private ScriptData _ScriptData; 

		// Instance variables 
		private IVariableContainer _InstanceVariables;


		#region properties
		public uint ScriptWidth { get; protected set; }
		public uint ScriptHeight { get; protected set; }

		public bool IsMainEngine { get; protected set; } = true; 
		public bool IsRootPanelOwner { get; protected set; } = true; 
		#endregion

        #region Construction / Initilization
		public ScriptEngine(IDictionary<string, object> configuration)
		{
			_Configuration = new Dictionary<string, object>(configuration);

			// _Log is only assigned below, so any warnings from these two lookups go to a null
			// logger and are dropped.
			_GameScreen = GetConfigurationItem<IGameScreen>(ConfigGameScreenTag, true); 
			_RootPanel = GetConfigurationItem<IContentItem>(ConfigRootPanelTag, true);


			// When the key is absent, both flags fall back to true.
			IsMainEngine = GetConfigurationItem<bool>(ConfigIsMainDeploymentScript, false, true);
			IsRootPanelOwner = GetConfigurationItem<bool>(ConfigRootPanelOwnerTag, false, true); 

			if (_GameScreen?.Engine != null)
			{
				_Log = _GameScreen.Engine.DebugLogger;
				_SysEventHandler = new ScriptSystemEventHandler(_GameScreen.Engine.RENRORIXSystemEventNotify); 
			}


			_ItemDepot = GetConfigurationItem<IContentItemDepot>(ConfigContentDepotTag, true);

			_LocalContentMgr = GetConfigurationItem<IMCPContentMgr>(ConfigLocalContentManagerTag, true); 
			_EventsToProcess = new ConcurrentBag<ScriptEventHelper>();
			_AssetList = new List<IAssetTicket>(); 

			_VariableFactory = GetConfigurationItem<IVariableContainerFactory>(ConfigVariableFactoryTag, false);
			if (_VariableFactory != null)
			{
				_ParentScriptVariables = GetConfigurationItem<IVariableContainer>(ConfigVariablesTag, false);
			}
			else
			{
				_ParentScriptVariables = null; 
			}
			_InstanceVariables = null;

			_DownloadMgr = GetConfigurationItem<IAssetDownloadManager>(ConfigDownloadTag, true);

			_FontContainer = GetConfigurationItem<IFontContainer>(ConfigFontContainer, true);
			var service = GetConfigurationItem<IMCPServiceContainer>(ConfigGlobalServiceContainer, true);
			if (service != null)
			{
				_QualificationFactory = service.GetService(typeof(IQualificationFactory)) as IQualificationFactory; 
			}
		} 

		/// <summary>
		/// Ensured it cast as T or it returns the default. 
		/// </summary>
		private T GetConfigurationItem<T>(string configName, bool msgIfNotFound = true)
		{
			var retItem = default(T); 
			if (_Configuration != null)
			{
				try
				{
					if (_Configuration.ContainsKey(configName))
					{
						// If the stored value has a different type, the cast throws, the exception
						// is caught, and the default is returned.
						retItem = (T)_Configuration[configName];
					}
					else
					{
						if (msgIfNotFound)
						{
							Log?.Warn($"Script Engine could not find the configuration for {configName}.");
						}
					}
				}
				catch (Exception ex)
				{
					if (msgIfNotFound)
					{
						Log?.Warn($"Script Engine could not find the configuration for {configName}:\n{ex.Message}\n{ex.StackTrace}");
					}
				}
			}

			return retItem;
		}

		private T GetConfigurationItem<T>(string configName, bool msgIfNotFound, T defaultVal)
		{
			var retItem = defaultVal;
			if (_Configuration != null)
			{
				try
				{
					if (_Configuration.ContainsKey(configName))
					{
						retItem = (T)_Configuration[configName];
					}
					else
					{
						if (msgIfNotFound)
						{
							Log?.Warn($"Script Engine could not find the configuration for {configName}.");
						}
					}
				}
				catch (Exception ex)
				{
					if (msgIfNotFound)
					{
						Log?.Warn($"Script Engine could not find the configuration for {configName}:\n{ex.Message}\n{ex.StackTrace}");
					}
				}
			}

			return retItem;
		}
		#endregion

		#region Read File and Parse
		public int Read(string filename)
		{
			var parseResult = ReadFail; 
			if (string.IsNullOrEmpty(filename))
			{
				return parseResult; 
			}

			var scriptDir = GetConfigurationItem<string>(ConfigScriptDirTag, true);
			var fullPath = Path.Combine(scriptDir, filename); 

			ScriptParser parser = new ScriptParser(_VariableFactory, _QualificationFactory, Log, _DownloadMgr, _FontContainer);
			// A failed or partial parse still replaces the loaded script, its asset tickets and
			// the running stack, because none of the following steps depend on parseResult.
			parseResult = parser.Read(fullPath);
			// The old tickets are disposed before the new script data is taken, so each Read
			// leaves only the current script's downloads registered.
			DisposeAssets(); 
			_ScriptData = parser._ScriptData;

			RegisterAssets();

			// Reset must run after _ScriptData is replaced, since it clones the new script-wide
			// variables and starts the new startup region.
			Reset();
			return parseResult; 
		}

		private void RegisterAssets()
		{
			if (_DownloadMgr != null)
			{
				var isZalvatroDeployment = IsZalvatroServicesDeployment();

				// Register all of the game assets for downloading, but do not attach.
				// Essentially this will download the assets and put them into the ready state. 
				// Only register resources that are not dependant on PROPERTIES, which are only available at runtime. 
				foreach (var assetUrl in _ScriptData.ResourceUrls)
				{
					// do not register variables that require dynamic instance variables.
					if (_ScriptData.ScriptWideVariables.AssetContainsNoVariables(assetUrl))
					{
						IAssetTicket ticket = null;
						// On a Zalvatro deployment, assets marked LocalOnly get no download ticket.
						if (_DownloadMgr != null && !(assetUrl.BehaviorInt == (int)Behavior.LocalOnly && isZalvatroDeployment))
						{
							_DownloadMgr.Register(assetUrl, out ticket, false);
						}

						if (ticket != null)
						{
							// Tickets are kept only as observers so the engine can dispose them on
							// the next Read or on Dispose.
							ticket.IsObserverOnly = true;
							_AssetList.Add(ticket);
						}
					}
				}
			}
		}

		/// <summary>
		/// Special purpose deployment check, not a generally used tag. 
		/// </summary>
		protected bool IsZalvatroServicesDeployment()
		{
			var isZALVATRODeployment = false;
			string variableValue;
			// if these variables exist, a sponsored/created region has overriden the region variables. 
			// so we need it to be set to "1", a copy from the Script Wide variables. 
			if ( _ScriptData?.ScriptWideVariables != null && 
				 _ScriptData.ScriptWideVariables.TryGet("DeployMachineIsZalvatroDeployment", out variableValue))
			{
				if (!TryGetBoolean(variableValue, out isZALVATRODeployment))
				{
					isZALVATRODeployment = false;
				}
			}
			return isZALVATRODeployment; 
		}

		private static readonly string[] _TrueValues = { "1", "true", "yes", "y", "on", "aww yeah", "yeah buddy"};
		private static readonly string[] _FalseValues = { "0", "false", "no", "n", "off", "oh heck no", "naw dawg" };
		/// <summary>
		/// Matching ignores case through ToLower, so "Yes" gives true and a return of true. An
		/// unknown word such as "maybe", or null, returns false with result false.
		/// </summary>
		public static bool TryGetBoolean(string value, out bool result)
		{
			if (value == null)
			{
				result = false;
				return false;
			}

			value = value.ToLower();
			if (Array.IndexOf(_TrueValues, value) >= 0)
			{
				result = true;
				return true;
			}

			if (Array.IndexOf(_FalseValues, value) >= 0)
			{
				result = false;
				return true;
			}

			result = false;
			return false;
		}

		private void DisposeAssets()
		{
			foreach (var item in _AssetList)
			{
				item.Dispose(); 
			}
			_AssetList.Clear(); 

		}
		#endregion

		#region Run the Script
		public void Reset()
		{
			// Basically we are trying to force a reboot of the script. 
			// Discard all current running instances, and restart the main region stack. 
			TearDownEntireScript(); 
			if (_VariableFactory != null)
			{
				_InstanceVariables = _ScriptData.ScriptWideVariables.Clone();
				_InstanceVariables.Parent = _ParentScriptVariables;
			}
			StartMainStack(); 
		}

		public ScriptRunResults RunTillBlock( Microsoft.Xna.Framework.GameTime gametime) 
		{
			// We are currently running till the first block is needed or there
			// are no more lines.
			var retResult = ScriptRunResults.ScriptNotLoaded; 
			if (_MainRegionStack != null)
			{
				// call the evaluator every 20 seconds or so
				// this staticly assigns things like
				// weather and local time. 
				if (_QualifyTimer == null)
				{
					// The first frame only records the reference time, so the first qualification
					// check happens about 20 seconds after the script starts running. A copy is
					// stored so that later changes to the caller's GameTime cannot move this
					// reference point.
					_QualifyTimer = new Microsoft.Xna.Framework.GameTime(new TimeSpan(gametime.TotalGameTime.Ticks),
																		 new TimeSpan(gametime.ElapsedGameTime.Ticks),
																		gametime.IsRunningSlowly);
				}
				else if ( (gametime.TotalGameTime - _QualifyTimer.TotalGameTime).TotalMilliseconds > CheckQualificationPeriod)
				{
					_QualifyTimer = new Microsoft.Xna.Framework.GameTime(new TimeSpan(gametime.TotalGameTime.Ticks),
																		 new TimeSpan(gametime.ElapsedGameTime.Ticks),
																		gametime.IsRunningSlowly);
					
					_MainRegionStack.EvalutateQualifications();
				}

				// Queued events are handled before the commands run, so a command that blocks on
				// an event can be released in the same frame the event arrives.
				ProcessEvents(); 
				retResult = _MainRegionStack.RunCommandsTillBlock(gametime);
			}

			if (retResult == ScriptRunResults.ScriptEnd)
			{
				_Log?.Info("Script ending with no more commands.");
			}
			else if (retResult == ScriptRunResults.ScriptMajorError)
			{
				_Log?.Error("Script ending with an error.");
			}

			return retResult; 
		}

		private void ProcessEvents()
		{
			if (_MainRegionStack != null)
			{
				ScriptEventHelper helper;
				// ConcurrentBag gives no ordering, so events queued in one frame may be handled in
				// any order.
				while(_EventsToProcess.TryTake(out helper))
				{
					_MainRegionStack.ProcessEvent(helper);
				}

				if (_SysEventHandler != null)
				{
					// At most one batch of system events is taken per frame.
					helper = _SysEventHandler.GetSystemEvents();
					if (helper != null)
					{
						_MainRegionStack.ProcessEvent(helper);
					}
				}
			}
		}

        /// <summary>
        /// Simple way of triggering GLOBAL/SCRIPT wide events from OUTSIDE the engine. 
        /// </summary>
		public void TriggerEvent(string eventName)
		{
			if (!string.IsNullOrEmpty(eventName))
			{
				var evColl = new ConcurrentBag<IScriptEventData>();
				// External events are always global in scope, and their names are upper-cased to
				// match the names used inside the script.
				evColl.Add(new ScriptEventDataImpl(ScopeType.Global)
				{
					Name = eventName.ToUpper()
				});

				TriggerEvents((evColl as ConcurrentBag<IScriptEventData>));
			}
		}

		/// <summary>
		/// Create an event helper with the collection, and trigger and process the event. 
		/// </summary>
		/// <param name="eventCollection"></param>
		public void TriggerEvents(ConcurrentBag<IScriptEventData> eventCollection)
		{
			TriggerEvents(new ScriptEventHelper()
			{
				EventCollection = eventCollection
			});
		}

        /// <summary>
		///	Internals call with this with the helper (has message sender listed)
		/// </summary>
		internal void TriggerEvents(ScriptEventHelper eventHelper)
		{
			// Events are queued here and only reach the regions at the next RunTillBlock. Global
			// events are also passed to the system handler straight away.
			_EventsToProcess.Add(eventHelper);
			if (_SysEventHandler != null)
			{
				foreach (var ev in eventHelper.EventCollection)
				{
					if (ev.Scope == ScopeType.Global)
					{
						_SysEventHandler.TriggerGlobalEvent(ev.Name); 
					}
				}
			}
		}


		public void AddRegionGlobalEvent(RegionStack rs, string eventName)
		{
			if (_SysEventHandler != null)
			{
				_SysEventHandler.AddRegionGlobalEvent(rs, eventName);
			}
		}

		public void RemoveAllRegionGlobalEvents(RegionStack rs)
		{
			if (_SysEventHandler != null)
			{
				_SysEventHandler.RemoveAllRegionGlobalEvents(rs);
			}
		}

		/// <summary>
		/// Fully tears down the script, so it cannot be used. 
		/// Used for re-parsing the script when Reset is called. 
		/// </summary>
		protected void TearDownEntireScript()
		{
			if ( _MainRegionStack != null )
			{
				_MainRegionStack.Dispose();
				_MainRegionStack = null; 
			}
		}

        internal IContentItem CreateContentItemInstance( string itemType, IContentItemNotify notify, IContentItem parentPanel, IVariableContainer vars)
        {
            IContentItem retItem = null;
            // With no depot configured, this always returns null.
            if (_ItemDepot != null)
            {
				IGameScreen gs = _GameScreen;
				// A panel that owns a child screen hosts its new content on that screen rather
				// than on the engine's main screen.
				if (parentPanel != null && parentPanel.ChildScreen != null)
				{
					gs = parentPanel.ChildScreen; 
				}
				
                retItem = _ItemDepot.CreateContentItem(itemType, gs, notify, parentPanel, _LocalContentMgr); 
                if (retItem != null)
                {
                    retItem.Variables = vars; 
                }
            }

            return retItem;
        }
		#endregion

		#region Run the Script - Main Stack
		/// <summary>
		/// Starts the main region stack. 
		/// </summary>
		private void StartMainStack()
		{
			Log?.Info("Start playing script");

			IVariableContainer regionVars = null; 
			if (_ScriptData.RegionCollection.Count > 0 &&
				!string.IsNullOrEmpty(_ScriptData.StartupRegionName))
			{
				// We cannot start the stacking unless we have some regions. 
				var firstRegion = _ScriptData.RegionCollection[_ScriptData.StartupRegionName];

				// We need to make a copy of the variables, so it does not 
				// save the variables permenantly. 
				if (_RootPanel != null)
				{
					if (firstRegion.Variables != null)
					{
						_RootPanel.Variables = firstRegion.Variables.Clone();
						// But we also always clone the script wide variables. 
						// then always set to the parent. That way, the region variables
						// take precedence, but only for the region. 
						_RootPanel.Variables.Parent = _InstanceVariables;

						regionVars = firstRegion.Variables.Clone();
						regionVars.Parent = _RootPanel.Variables;
					}
					else
					{
						_RootPanel.Variables = _InstanceVariables;
					}
				}

				if (regionVars == null && _VariableFactory != null)
				{
					// Add a clone of the container. 
					regionVars = firstRegion.Variables?.Clone() ?? _VariableFactory.CreateVarContainer();
					regionVars.Parent = _InstanceVariables;
				}

				if (_RootPanel != null)
				{
					_RootPanel.Initialize(firstRegion.RegionInitializeInstruction.Attributes);
				}

				_MainRegionStack = new RegionStack(null, firstRegion, this);
                _MainRegionStack.ParentPanel = CreateContentItemInstance("PLAYLISTITEM", _MainRegionStack, _RootPanel, regionVars); 
				_MainRegionStack.ParentPanel?.Initialize(firstRegion.RegionInitializeInstruction.Attributes);

				// We also want to set our size if the game has some
				// attribute that tells us as such.
				uint width = 0;
				uint height = 0;
				if (firstRegion.RegionInitializeInstruction.Attributes.ContainsKey("WIDTH"))
				{
					// The template can have higher defintion resolution than the game screen, but it is scaled down. 
					width = (uint)firstRegion.RegionInitializeInstruction.Attributes["WIDTH"].lValue;
					// A template larger than the screen is clamped. For example, WIDTH 3840 with
					// MaxScreenWidth 1920 gives 1920.
					width = (uint)Math.Min(width, _GameScreen.Engine.MaxScreenWidth);
				}
				if (firstRegion.RegionInitializeInstruction.Attributes.ContainsKey("HEIGHT"))
				{
					// The template can have higher defintion resolution than the game screen, but it is scaled down. 
					height = (uint)firstRegion.RegionInitializeInstruction.Attributes["HEIGHT"].lValue;
					height = (uint)Math.Min(height, _GameScreen.Engine.MaxScreenHeight);
				}

				// sets up the game engine to be the size of the first region in the script, if one exists. 
				// only the main engine can do this, as there can be sub engines that follow the aesthetic
				// but are playing other items besides the template video. 
				TemplateSizeChanged(width, height); 
			}
		}


		private void TemplateSizeChanged(uint width, uint height)
		{
			ScriptWidth = width;
			ScriptHeight = height;

			// Sub engines record the template size but never resize the screen; only the main
			// engine does.
			if (IsMainEngine && width > 0 && height > 0)
			{
				_GameScreen.Engine.SetNativeGameScreenDimensions(width, height);
			}

			// The change notice is raised even when the size is 0 or when this engine is not the
			// main one.
			_GameScreen?.Engine?.RENRORIXSystemEventNotify?.TriggerEvent("ScriptTemplateSizeChanged"); 
		}

		/// <summary>
		/// Searches the Script Parse Data for the given region and returns a Running RegionStack Instance. This should be
		/// stored with any other local variables related to the Region Instance.
		/// </summary>
		internal RegionStack CreateRegionInstance(string regionName, RegionStack parentStack)
		{
			RegionStack retRegion = null;
			// Region names are looked up upper-cased. parentStack must not be null, because its
			// ParentPanel is read below.
			var parsedRegion = _ScriptData.RegionCollection[regionName.ToUpper()];
			if (parsedRegion != null)
			{
				retRegion = new RegionStack(parentStack, parsedRegion, this);

				// Make a clone of the parsed variables, if they exist.
				// Set the parent, keep the original. 
				IVariableContainer regionVars = null;
				if (parsedRegion.Variables != null)
				{
					regionVars = parsedRegion.Variables.Clone();
					// Cloned region variables point back to the parent panel's variables for any
					// name they do not define. A region without its own variables shares the
					// parent's container directly.
					if (parentStack.ParentPanel != null)
					{
						regionVars.Parent = parentStack.ParentPanel.Variables;
					}
				}
				else if (parentStack.ParentPanel != null)
				{
					regionVars = parentStack.ParentPanel.Variables;
				}

				// Template regions also resize the screen, so entering a nested template changes
				// the script size again.
				if (parsedRegion.Template)
				{
					retRegion.ParentPanel = CreateContentItemInstance("TEMPLATEITEM", retRegion, parentStack.ParentPanel, regionVars);
					// We also want to set our size if the game has some
					// attribute that tells us as such.
					uint width = 0;
					uint height = 0;
					if (parsedRegion.RegionInitializeInstruction.Attributes.ContainsKey("WIDTH"))
					{
						width = (uint)parsedRegion.RegionInitializeInstruction.Attributes["WIDTH"].lValue;
						width = (uint)Math.Min(width, _GameScreen.Engine.MaxScreenWidth);
					}
					if (parsedRegion.RegionInitializeInstruction.Attributes.ContainsKey("HEIGHT"))
					{
						height = (uint)parsedRegion.RegionInitializeInstruction.Attributes["HEIGHT"].lValue;
						height = (uint)Math.Min(height, _GameScreen.Engine.MaxScreenHeight);
					}
					TemplateSizeChanged(width, height); 
				}
				else if ( parsedRegion.Playlist )
				{
					retRegion.ParentPanel = CreateContentItemInstance("PLAYLISTITEM", retRegion, parentStack.ParentPanel, regionVars);

                }
                else
				{ 
					retRegion.ParentPanel = CreateContentItemInstance("REGIONITEM", retRegion, parentStack.ParentPanel, regionVars);
				}

				// A missing required attribute is only logged, and the region is returned anyway.
				if (retRegion.ParentPanel?.Initialize(parsedRegion.RegionInitializeInstruction.Attributes) == ParseAttributeStatus.MissingRequiredAttribute)
				{
					Log.Error($"Error initializing panel for the region {regionName}.");
				}
			}
			else
			{
				Log.Error($"Failed to create region since {regionName} could not be located.");
			}

			// just return a created (not running) region
			return retRegion; 
		}

		/// <summary>
		/// Returns an independent copy, or null when the name is empty, unknown, or the region has
		/// no variables.
		/// </summary>
		internal IVariableContainer FindCloneOfRegionVars(string regionName)
		{
			if (string.IsNullOrEmpty(regionName)) return null;

			// start by getting a reference to the content region for the Region by name.
			IVariableContainer retVal = null;
			var parsedRegion = _ScriptData.RegionCollection[regionName.ToUpper()];
			if (parsedRegion != null && parsedRegion.Variables != null)
			{
				retVal = parsedRegion.Variables.Clone();
			}

			return retVal; 
		}


		#endregion

		#region IDisposable 
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing)
		{
			if (_Log != null)
			{
				_Log.Info("Destroy the script");
			}

			TearDownEntireScript(); 

			_ScriptData = null;

			_Log = null;
			_Configuration.Clear();

			_FontContainer?.ClearAllFonts();

			DisposeAssets(); 

			// The root panel is disposed only when this engine owns it. In either case the
			// reference is dropped.
			if (IsRootPanelOwner)
			{
				_RootPanel?.Dispose(); 
			}
			_RootPanel = null;
 
		}
		~ScriptEngine()
		{
			Dispose(false); 
		}
		#endregion

        private Microsoft.Xna.Framework.GameTime _QualifyTimer;
        /// <summary>
        /// The interval is in milliseconds: 20 000 ms is 20 seconds.
        /// </summary>
        private const double CheckQualificationPeriod = 1000*20; // every 20 seconds


        public Microsoft.Xna.Framework.GameTime EngineTime => _GameScreen.Engine.CurrentGameTime;
    }


    /// <summary>
    /// Just a simple container of the concurrent bag and a local
    /// content item notify. 
    /// </summary>
    internal class ScriptEventHelper
    {
        public ConcurrentBag<IScriptEventData> EventCollection { get; set; }
        public IContentItemNotify LocalNotify { get; set; }
    }
}
