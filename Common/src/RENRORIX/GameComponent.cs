using System;
using Microsoft.Xna.Framework;
using Common.DataManagement;
using System.Collections.Generic;
using RENRORIX.Contracts;
using log4net;


namespace RENRORIX
{
    /// <summary>
    /// Base for on-screen parts; a new component registers itself with its parent screen during
    /// construction.
    /// </summary>
    public abstract class GameComponent : IMCPGameComponent
    {
        #region private fields

        protected static int _ComponentInstanceCount = 0;

        protected readonly int _InstanceId;
        protected int _StatusCode = -2;
        
        protected RENRORIXGameEngine _Engine;
        public GameScreen Parent;
        
        protected ILog _Log;

        protected IMCPContentMgr _ContentManager;
        #endregion

        #region public methods & fields

        /// <summary>
        /// StatusUpdateDelegate
        /// passes the game component that called this delegate so you can check its status.
        /// </summary>
        /// <param name="gc"></param>
        public delegate void StatusUpdateDelegate(GameComponent gc);
        
        /// <summary>
        /// UI Components that are constantly in use can use this event or callback to know when something
        /// updates, allowing it to stop polling.
        /// </summary>
        public StatusUpdateDelegate StatusUpdate;

        public EventCollectionHelper ECHelper = new EventCollectionHelper();

        /// <summary>
        /// StatusCode values of content components (text, ticker) that play-logging listeners
        /// look for: the component shows its content, or has none left to show.
        /// </summary>
        public enum GAMECOMPONENT_STATUS
        {
            READY_TO_REMOVE = 0,
            SHOW = 2
        }

        /// <summary>
        /// The same StatusCode values under the names other listeners use; -1 is the components'
        /// unknown or failed state.
        /// </summary>
        public enum CompletionStatus
        {
            COMPLETION_STATUS_ERROR = -1,
            COMPLETION_STATUS_DONE = GAMECOMPONENT_STATUS.READY_TO_REMOVE,
            COMPLETION_STATUS_RUNNING = GAMECOMPONENT_STATUS.SHOW
        }
        #endregion

        #region IMCPGameComponent
        /// <summary>
        /// property to return the engine associated with the component
        /// </summary>
        public RENRORIXGameEngine RENRORIXGameEngine
        {
            get
            {
                return this._Engine;
            }
        }

        /// <summary>
        /// property to return the status of the component to determine if it has been 
        /// initialized yet.
        /// </summary>
        public int StatusCode
        {
            get
            {
                return this._StatusCode;
            }
            // Setting the code fires StatusUpdate synchronously on the setting thread, with the
            // component passed in.
            protected set
            {
                this._StatusCode = value;
                if (this.StatusUpdate != null)
                {
                    this.StatusUpdate(this);
                }
            }
        }

        /// <summary>
        /// Property whether the items is started.
        /// </summary>
        public virtual bool IsStarted
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Propertty whether the items is initialized.
        /// </summary>
        public virtual bool Initialized
        {
            get
            {
                return _Initialized;
            }
            set
            {
                _Initialized = value;
            }
        }

        /// <summary>
        /// Property whether the items is done.
        /// </summary>
        public virtual bool Done
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Property whether the items is done transitioning.
        /// </summary>
        public virtual bool DoneTransition
        {
            get
            {
                return true;
            }
        }

        public abstract void SignalTicketOfItemReset();
        #endregion

        public GameComponent(IGameScreen parentScreen, IMCPContentMgr contentManager)
        {
            // The instance count is static and incremented without a lock, so IDs are unique only
            // when components are created on one thread.
            this._InstanceId = GameComponent._ComponentInstanceCount = GameComponent._ComponentInstanceCount + 1;
            this.Visible = true;
            this._ContentManager = contentManager;
            
            this.Parent = parentScreen as GameScreen;

            if (this.Parent != null)
            {
                // A subclass field initializer may already have set _Engine; it is only filled
                // from the parent when still null.
                if (this._Engine == null)
                {
                    this._Engine = this.Parent._Engine;
                }

                this._Log = this.Parent._Log;

                // Throws if the engine is not initialized. With no parent, Initialize is never
                // called and _Engine stays null.
                this.Initialize(this.Parent);
            }

            _IsReady = true;
        }

        #region protected methods

        protected void Initialize(GameScreen parent = null)
        {
            if (!this._Engine.IsInitialized)
            {
                throw new Exception("Engine must be initialized with \"SetupEngine()\"before components can be initialized");
            }
            
            // Screens are GameComponents too, but a screen is never added to its own parent's
            // component list.
            if (parent != null && !(this is GameScreen))
            {
                this.AddComponent(parent);
            }
        }
        #endregion

        #region public methods
        public virtual bool LoadContent()
        {
            return true;
        }

        public virtual void Input()
        {

        }

        public virtual void Update(GameTime gameTime)
        {
            ECHelper.Update();
        }

        public virtual void Draw()
        {
        }

        public virtual bool AddComponent()
        {
            if (this.Parent == null)
            {
                return false;
            }

            if (this.Parent.Components.Contains(this))
            {
                return true;
            }
            else
            {
                this.Parent.Components.Add(this);
                return true;
            }
        }

        /// <summary>
        /// Moving a component takes it out of its old screen before it is added to the new one, so
        /// it never sits in two lists.
        /// </summary>
        public virtual bool AddComponent(GameScreen parent)
        {
            if (parent == null)
            {
                return false;
            }

            //first see if we are already the child of this parent
            if (this.Parent == parent && this.Parent.Components.Contains(this))
            {
                return true;
            }

            //If the component is within a screen, remove it.
            if (this.Parent != null && this.Parent.Components.Contains(this))
            {
                // RemoveComponent clears Parent, which is why Parent is set again right below.
                this.RemoveComponent();
            }

            //finally place the component into the screen.
            this.Parent = parent;
            this.Parent.Components.Add(this);
            return true;
        }

        public bool AddComponent(IGameScreen parent)
        {
            return AddComponent(parent as GameScreen);
        }

        public virtual void RemoveComponent()
        {
            if (this.Parent == null)
            {
                return;
            }

            this.Parent.Components.Remove(this);
            this.Parent = null;
        }

        protected bool _IsDisposed;
        public bool IsDisposed
        {
            get
            {
                return this._IsDisposed;
            }
        }

        /// <summary>
        /// A second call only logs, and only while _Log is still set; after the first call _Log is
        /// null, so repeats are silent.
        /// </summary>
        public virtual void Dispose()
        {
            if (this._IsDisposed && this._Log != null)
            {
                this._Log.Error("GameComponent Already Disposed.");
            }

            this.StatusUpdate = null;
            // Removed from its screen before the engine and log references are cleared.
            this.RemoveComponent();
            this._Engine = null;
            this._ContentManager = null;
            this._Log = null;
            if(ECHelper != null) ECHelper.Dispose();
            ECHelper = null;

            this._IsDisposed = true;
        }

        public virtual bool Visible
        {
            get;
            set;
        }

        protected bool _Initialized;

        protected bool _IsReady;

        public virtual bool IsReady
        {
            get
            {
                return _IsReady;
            }
        }

        protected bool _IsAlmostDone;

        public virtual bool IsAlmostDone
        {
            get
            {
                return this._IsAlmostDone;
            }
        }

        public virtual uint AlmostDoneWarningTime
        {
            get;
            set;
        }

        /// <summary>
        /// The helper resets its content before subclasses react through SignalTicketOfItemReset.
        /// </summary>
        public virtual void ResetContent()
        {
            if (ECHelper != null) ECHelper.ResetContent();
            SignalTicketOfItemReset();
        }
        #endregion
    }
}
