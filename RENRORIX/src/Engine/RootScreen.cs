/*
 * RootScreen runs a script engine on a screen. Any thread can queue event names under a lock. On
 * each Update the screen passes queued events to the engine, advances the script until it blocks,
 * and resets the engine when the script ends or hits an illegal operation. Left Control combined
 * with arrow keys rotates the display or toggles proportion constraint. ScriptScreenInstance
 * creates a content manager, registers it as the engine's IMCPContentMgr service and builds a
 * RootScreen on it. It forwards Read and TriggerEvent to that screen and tears the screen down
 * again in DestroyScreen.
 */
using System;
using System.Collections.Generic;
using CommonShared;
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RENRORIX.Engine
{
    public partial class RootScreen : GameScreen
    {
        #region Properties

        public string LastScriptFile { get; protected set; }

        #endregion

        /// <summary>
        /// An empty contentDirectory falls back to the system configuration's full content
        /// directory. The engine's dimension change is wired to resize this screen's panel.
        /// </summary>
        public RootScreen(RENRORIXGameEngine engine, IMCPContentMgr contentManager, string Name, string contentDirectory = "", PanelScaler parentscaler = null, int startingwidth = 0, int startingheight = 0)
            : base(engine, contentManager, Name, parentscaler, startingwidth, startingheight)
        {
            if (!string.IsNullOrEmpty(contentDirectory))
            {
                _ContentDirectory = contentDirectory;
            }
            else
            {
                _ContentDirectory = AppMain.SystemConfigInfo.FullContentDirectory;          
            }
            Panel.BackgroundColor = Color.Transparent;

            _Engine.ScreenDimensionsChanged += ScreenDimensionsChanged;

            Initialize();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Input()
        {
            if (this._Engine.InputMgr.IsNewKeyPress(Keys.Left))
            {
                // Ctrl+Left subtracts one from the rotation enum value; at zero or below it wraps
                // to Degrees_270.
                if (this._Engine.InputMgr.CurrentKeyboardState.IsKeyDown(Keys.LeftControl))
                {
                    if (this._Engine.DisplayRotation <= 0)
                    {
                        this._Engine.DisplayRotation = DisplayRotationAngles.Degrees_270;
                    }
                    else
                    {
                        this._Engine.DisplayRotation -= 1;
                    }
                }
            }

            if (this._Engine.InputMgr.IsNewKeyPress(Keys.Up))
            {
                if (this._Engine.InputMgr.CurrentKeyboardState.IsKeyDown(Keys.LeftControl))
                {
                    // After toggling the constraint, the dimension-changed delegate is invoked
                    // with the native size so listeners, including this screen's panel, update at
                    // once.
                    this._Engine.ConstrainScreenProportions = !this._Engine.ConstrainScreenProportions;
                    this._Engine.ScreenDimensionsChanged(
                        (uint)this._Engine.NativeGameScreenDimensions.Width,
                        (uint)this._Engine.NativeGameScreenDimensions.Height);
                }
            }

            base.Input();
        }

        public override void Update(GameTime gameTime)
        {
            //Store the event for the time change
            if (_TimeChangeEvent != null)
            {
                // Fires at most once per second of game time. _LastDateChange is truncated to
                // whole seconds, so a fire at 3.7 s stores 3 and the next fire comes at 4.0 s or
                // later.
                if (gameTime.TotalGameTime.TotalSeconds - _LastDateChange >= 1)
                {
                    _LastDateChange = (int)gameTime.TotalGameTime.TotalSeconds;
                    _TimeChangeEvent.TriggerEvent();
                }
            }

            // Now inject the event into the script engine
            lock (_EventListLock)
            {
                var wevent = string.Empty;
                for (int i = 0; i < _EventList.Count; i++)
                {
                    // Items are taken from the front so events reach the engine in queue order.
                    // The lock keeps TriggerEvent from adding while the list is processed.
                    wevent = _EventList[0];
                    _EventList.RemoveAt(0);
                    if (_ScriptEngine != null)
                    {
                        _ScriptEngine.TriggerEvent(wevent);
                    }
                }
            }

            if (_ScriptEngine != null)
            {
                // EndOfScript and IllegalOperation reset the engine; parse errors and a running
                // script leave it as it is.
                var result = _ScriptEngine.RunTillBlock(gameTime);

                switch (result)
                {
                    case ScriptRunResults.EndOfScript:
                    case ScriptRunResults.IllegalOperation:
                        _ScriptEngine.Reset();
                        break;

                    case ScriptRunResults.ParseError:
                        break;

                    case ScriptRunResults.Running:
                        break;
                    default:
                        break;
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Read a script file and add it to the queue to be run
        /// </summary>
        /// <param name="filename">The script file name</param>
        /// <returns></returns>
        public int Read(string filename)
        {
            // The engine is replaced before reading, and LastScriptFile is recorded even if the
            // read fails; the engine's result is returned unchanged.
            CreateNewScriptEngine();

            // Store the script file so that at runtime we know what script is playing
            LastScriptFile = filename;

            return _ScriptEngine.Read(filename);
        }

        /// <summary>
        /// Trigger an event in the Script Engine
        /// </summary>
        /// <param name="eventName"></param>
        public void TriggerEvent(string eventName)
        {
            lock (_EventListLock)
            {
                // Events are dropped when no script engine exists.
                if (_ScriptEngine != null)
                {
                    _EventList.Add(eventName);
                }
            }
        }

        /// <summary>
        /// Safely destroy this script engine instance
        /// </summary>
        public void DestroyScriptEngine()
        {
            if (_ScriptEngine != null)
            {
                _ScriptEngine.Dispose();
            }

            _ScriptEngine = null;

            // Clearing the queue keeps old events from reaching an engine created later.
            lock (_EventListLock)
            {
                if (_EventList != null)
                {
                    _EventList.Clear();
                }
            }
        }

        private void ScreenDimensionsChanged(uint width, uint height)
        {
            // Resets the panel's original size to the new dimensions.
            Panel.ResetOriginalSize((int)width, (int)height);
        }

        #region Members
        
        protected ScriptEngine _ScriptEngine;
        protected string _ContentDirectory;
        
        protected ContentItem.PanelContentItem _PanelContentItem;

        protected IMCPSystemEvent _TimeChangeEvent;
        /// <summary>
        /// Whole seconds of total game time at the last time-change event.
        /// </summary>
        private double _LastDateChange;

        // Only used as storage. Always thread this
        protected List<string> _EventList = new List<string>();
        protected object _EventListLock = new object();

        #endregion

    }

    public class ScriptScreenInstance
    {
        public RENRORIXGameEngine Engine;
        public IMCPContentMgr LocalContentManager;
        public RootScreen Screen;

        public ScriptScreenInstance(RENRORIXGameEngine engine)
        {
            this.Engine = engine;

            // Resources come from the main app assembly under the base name
            // "RENRORIXAndroid.Resources".
            LocalContentManager = new RENRORIXContentMgr(
                this.Engine.GraphicsDevice,
                this.Engine.GameServices,
                this.Engine.DebugLogger,
                MiscUtilityFunctions.MainAppAssembly,
                new System.Resources.ResourceManager("RENRORIXAndroid.Resources", MiscUtilityFunctions.MainAppAssembly));

            try
            {
                // GameServiceContainer.AddService throws when the type is already registered, so
                // any existing content manager service is removed first. Failures are swallowed.
                if (this.Engine.GameServices.GetService(typeof(IMCPContentMgr)) != null)
                {
                    this.Engine.GameServices.RemoveService(typeof(IMCPContentMgr));
                }

                this.Engine.GameServices.AddService(typeof(IMCPContentMgr), LocalContentManager);
            }
            catch (Exception)
            {
            }

            // The root directory is set before CreateNewScreen because the screen takes it as its
            // content directory.
            LocalContentManager.RootDirectory = AppMain.SystemConfigInfo.FullContentDirectory;

            CreateNewScreen();
        }

        public void CreateNewScreen()
        {
            if (this.Engine != null && LocalContentManager != null)
            {
                if (this.Screen != null)
                {
                    // An existing screen is fully torn down before its replacement is built.
                    DestroyScreen();
                }

                this.Screen = new RootScreen(this.Engine,LocalContentManager,"RENRORIX.RootScreen",this.LocalContentManager.RootDirectory);
            }
        }

        public void TriggerEvent(string eventName)
        {
            // Needs a live Screen; after DestroyScreen, call CreateNewScreen first.
            Screen.TriggerEvent(eventName);
        }

        public int Read(string scriptFileName)
        {
            return this.Screen.Read(scriptFileName);
        }

        public string GetPlayingScript()
        {
            if (this.Screen == null)
            {
                return null;
            }
            else
            {
                return this.Screen.LastScriptFile;
            }
        }

        public void DestroyScreen()
        {
            if (this.Screen != null)
            {
                // Order: the screen is removed from screen management, then its script engine and
                // queued events are cleared, then the screen is disposed.
                Screen.Remove();
                Screen.DestroyScriptEngine();
                Screen.Dispose();
                Screen = null;
            }
        }
    }
}
