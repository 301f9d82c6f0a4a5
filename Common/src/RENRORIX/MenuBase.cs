/*
 * Menu screen base class that loads a font and a background texture when it is built, stretches
 * the background to the screen and centres a page header near the top. Keyboard and gamepad input
 * move a focus highlight through the SubMenus list, and a released button opens the matching child
 * menu; entry 0 is always treated as "back". Child menus are fetched through the entry's
 * GameInterface the first time they are needed and are reused after that. For rotation, the screen
 * keeps a landscape size and a portrait size, and it reads the current portrait flag from the data
 * store each time it is added. Removal goes through OnBackButtonClicked until Exited is set, and
 * only then runs the base removal and the OnMenuRemoved callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Contracts = RENRORIX.Contracts;

using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace RENRORIX
{
    public class MenuBase :  GameScreen, Contracts.IMenuBase
    {
        #region PROPERTIES
            /// <summary>
            /// Setting the header text recalculates its centred position, so it stays centred for
            /// the new width; nothing moves until the console font has been loaded.
            /// </summary>
            protected string PageHeader 
            { 
                get 
                { 
                    return _PageHeader; 
                } 
                set 
                { 
                    _PageHeader = value;
                    CalculatePageHeaderPosition();
                } 
            }

            /// <summary>
            /// Changing the scale does not move the header; the centred position uses the scale
            /// that was current when PageHeader was last set or the content was loaded.
            /// </summary>
            protected Vector2 PageHeaderScale 
            { 
                get 
                { 
                    return _PageHeaderScale; 
                } 
                set 
                { 
                    _PageHeaderScale = value; 
                } 
            }

            protected Vector2 PageHeaderPosition 
            { 
                get 
                { 
                    return _PageHeaderPosition; 
                } 
                set 
                { 
                    _PageHeaderPosition = value;
                } 
            }

            protected Color PageHeaderColor 
            { 
                get 
                { 
                    return _PageHeaderColor; 
                } 
                set 
                { 
                    _PageHeaderColor = value; 
                } 
            }

            protected Vector2 BackgroundImageScale
            {
                get
                {
                    return _BackgroundScaleBase;
                }
                set
                {
                    _BackgroundScaleBase = value;
                }
            }

            /// <summary>
            /// Assigning a texture rescales it to fill the screen; assigning null keeps the
            /// previous scale.
            /// </summary>
            protected Texture2D MenuBackground
            {
                get
                {
                    return _MenuBackgroundBase;
                }
                set
                {
                    _MenuBackgroundBase = value;
                    if (_MenuBackgroundBase != null)
                    {
                        CalculateScaleForBackgroundImage();
                    }
                }
            }

            /// <summary>
            /// CheckForButtonPress indexes SubMenus with this value directly, so it must be a valid
            /// index whenever that method runs.
            /// </summary>
            public virtual int SelectedButton
            {
                get
                {
                    return _SelectedButton;
                }
                set
                {
                    _SelectedButton = value;
                }
            }

            protected List<ButtonMenuPair> SubMenus
            {
                get
                {
                    return _SubMenus;
                }
                set
                {
                    _SubMenus = value;
                }
            }

            protected string _FontName
            {
                get
                {
                    return _MenuFontName;
                }
                set
                {
                    _MenuFontName = value;
                }
            }

            protected string _FontBoldName
            {
                get
                {
                    return _MenuBoldFontName;
                }
                set
                {
                    _MenuBoldFontName = value;
                }
            }

            public virtual SpriteFont ConsoleFont
            {
                get
                {
                    return _ConsoleFont;
                }
                set
                {
                    _ConsoleFont = value;
                }
            }

            public bool CustomExitLogic
            {
                get
                {
                    return _CustomExitLogic;
                }
            }

            public bool SupportsRotation
            {
                get
                {
                    return _SupportsRotation;
                }
            }
            public bool InPortraitMode
            {
                get
                {
                    return _InPortraitMode;
                }
            }
            /// <summary>
            /// The constructor orders the two dimensions so that X is never smaller than Y;
            /// Size_Portrait holds the same two values the other way round.
            /// </summary>
            public Point Size_LandScape
            {
                get
                {
                    return _Size_LandScape;
                }
            }
            public Point Size_Portrait
            {
                get
                {
                    return _Size_Portrait;
                }
            }
        #endregion

        #region DATA
            private Vector2 _BackgroundScaleBase;
            private Texture2D _MenuBackgroundBase;
            protected int _SelectedButton;
            /// <summary>
            /// Gate for Remove and RemoveComponent: while false they take the back-button path, and
            /// once true they perform the real removal.
            /// </summary>
            public bool Exited;
            protected bool _SelectionMade;
            protected SpriteFont _ConsoleFont;
            public RENRORIX.Engine.SystemConfigHandler SystemCfgHandler;
            public Contracts.IMCPServiceContainer GlobalServiceContainer;
            public RENRORIX.Engine.PluginServices _PluginServices;
            protected bool _CustomExitLogic;
            protected bool _SupportsRotation;
            /// <summary>
            /// Set when CalculateRotatedPositions runs without force; Update then redoes the work
            /// on the next frame.
            /// </summary>
            private bool _NeedToRecalculate;
            protected bool _InPortraitMode;
            private Point _Size_LandScape;
            private Point _Size_Portrait;

            /// <summary>
            /// Subclasses that draw their own background can clear this to skip the background and
            /// header drawing done here.
            /// </summary>
            protected bool _DrawBackgroundInMenuBase = true;

            string _PageHeader = "Menu"; //header drawn at the top of the page
            private Vector2 _PageHeaderScale = new Vector2( 0.8f );
            private Vector2 _PageHeaderPosition = new Vector2( 0f, 0f );
            private Color _PageHeaderColor = Color.GhostWhite;

            protected Color MenuBackgroundColor = Color.White;


            private List<ButtonMenuPair> _SubMenus = new List<ButtonMenuPair>();


            private String _MenuFontName = "Open_Sans.xnb";
            private String _MenuBoldFontName = "Open_Sans_Bold.xnb";

            /// <summary>
            /// Starts at -1 and is set to 0 by Reset when there are submenus.
            /// </summary>
            protected int _SelectionIndex = -1;
        #endregion

            /// <summary>
            /// Width and height are sorted into the two stored sizes. For example, width 480 and
            /// height 800 give landscape (800, 480) and portrait (480, 800). Initialize runs before
            /// LoadMenuContent, so content is loaded into an initialized screen. If pluginServices
            /// is not a PluginServices, _PluginServices ends up null and the portrait flag is never
            /// read from the store. The explicit cast of the config handler throws if the service
            /// has a different type.
            /// </summary>
            public MenuBase(  Contracts.IPluginServices pluginServices
                            , Contracts.IGameScreen parentScreen
                            , Contracts.IMCPContentMgr contentManager
                            , PanelScaler panel
                            , String menuname
                            , int width = 0
                            , int height = 0
                            , bool supportsRotation = false)
            : base(parentScreen, contentManager, menuname, panel, width, height)
        {
            _SupportsRotation = supportsRotation;

            int setWidth = width;
            int setHeight = height;
            if( height > width )
            {
                setWidth = height;
                setHeight = width;
            }
            _Size_LandScape = new Point( setWidth, setHeight );
            _Size_Portrait = new Point( setHeight, setWidth );

            _PluginServices = pluginServices as RENRORIX.Engine.PluginServices;
            SystemCfgHandler = (RENRORIX.Engine.SystemConfigHandler)pluginServices.GlobalServiceContainer.GetService<Contracts.ISystemConfigHandler>();
            this.Initialize();            
            LoadMenuContent();
            if(_SupportsRotation)
            {
                // The return value is discarded because the method writes _InPortraitMode itself.
                GetDataStoreInPortraitMode();
            }
        }

        /// <summary>
        /// Width and Height are temporarily swapped to the target orientation so the background
        /// scale is computed for it, then restored so the screen's own size is unchanged. For
        /// example, with landscape (800, 480) in portrait and a 10x10 texture, the scale becomes
        /// (48, 80). Only the background scale is recomputed, and only when rotation is supported.
        /// </summary>
        public virtual void CalculateRotatedPositions( bool _PortraitMode, bool force )
        {
            _InPortraitMode = _PortraitMode;
            // Without force, the work is only flagged and Update carries it out.
            _NeedToRecalculate = true;

            if( force )
            {
                int currentWidth = Width;
                int currentHeight = Height;
                Width = _Size_LandScape.X;
                Height = Size_LandScape.Y;
                if( _InPortraitMode )
                {
                    Width = _Size_LandScape.Y;
                    Height = Size_LandScape.X;
                }

                if( _SupportsRotation )
                {
                    CalculateScaleForBackgroundImage();
                }

                Width = currentWidth;
                Height = currentHeight;

                _NeedToRecalculate = false;
            }
        }

        /// <summary>
        /// Each of the three add paths re-reads the stored orientation and forces a recalculation
        /// before the base add, so a menu shown again picks up any rotation that happened while it
        /// was hidden.
        /// </summary>
        public override void Add()
        {
            _InPortraitMode = GetDataStoreInPortraitMode();
            CalculateRotatedPositions( _InPortraitMode, true );

            base.Add();
        }

        public override bool AddComponent()
        {
            _InPortraitMode = GetDataStoreInPortraitMode();
            CalculateRotatedPositions( _InPortraitMode, true );

            return base.AddComponent();
        }

        public override bool AddComponent( GameScreen parent )
        {
            _InPortraitMode = GetDataStoreInPortraitMode();
            CalculateRotatedPositions( _InPortraitMode, true );

            return base.AddComponent( parent );
        }

        /// <summary>
        /// Keeps the current flag when the plugin services, the container, the store or the
        /// "InPortraitMode" item is missing, or when the item's payload is not a bool.
        /// </summary>
        private bool GetDataStoreInPortraitMode()
        {
            bool tmpBool = _InPortraitMode;
            if(_PluginServices != null && _PluginServices.GlobalServiceContainer != null && _PluginServices.GlobalServiceContainer.ContainsService( typeof( Contracts.IDataStore ) ) )
            {
                Contracts.IDataStore store = (Contracts.IDataStore)_PluginServices.GlobalServiceContainer.GetService( typeof( Contracts.IDataStore ) );
                if( store != null )
                {
                    Contracts.IDSItem item;
                    store.GetItem( "InPortraitMode", out item, false );
                    if( item != null && item.Payload != null && item.Payload is bool )
                    {
                        tmpBool = (bool)item.Payload;
                    }
                }
            }

            _InPortraitMode = tmpBool;

            return tmpBool;
        }

        /// <summary>
        /// Load's menu content from Content
        /// </summary>
        private void LoadMenuContent()
        {
            // The font is loaded first because CalculatePageHeaderPosition does nothing while
            // ConsoleFont is null.
            _ConsoleFont = _ContentManager.Load<SpriteFont>( this, _FontName);
            _MenuBackgroundBase = _ContentManager.Load<Texture2D>(this, "Pixel.xnb");
            CalculateScaleForBackgroundImage();            
            CalculatePageHeaderPosition();
        }

        /// <summary>
        /// Calculates the position of the page header
        /// </summary>
        private void CalculatePageHeaderPosition()
        {
            // The header is centred horizontally using its scaled width and placed 50 units from
            // the top. For example, with Width 800, a measured width of 300 and a scale of 0.8:
            // (800 − 240) / 2 = 280.
            if (this.ConsoleFont != null)//to ensure that content is loaded
                this._PageHeaderPosition = new Vector2((this.Width - ConsoleFont.MeasureString( _PageHeader ).X * this.PageHeaderScale.X) / 2, 50);
        }

        /// <summary>
        /// calculates the scaling for the menu background so that it can be used to draw the image to fit the screen
        /// </summary>
        private void CalculateScaleForBackgroundImage()
        {
            if( _MenuBackgroundBase != null && _MenuBackgroundBase.Width > 0 && _MenuBackgroundBase.Height > 0 )
            {
                // Scales each axis separately so the texture fills the screen exactly. For
                // example, an 800x480 screen with a 4x4 texture gives (200, 120).
                BackgroundImageScale = new Vector2( (float)this.Width / (float)_MenuBackgroundBase.Width, (float)this.Height / (float)_MenuBackgroundBase.Height );
            }
            else
            {
                // A missing or zero-sized texture falls back to unit scale, which avoids dividing
                // by zero.
                BackgroundImageScale = new Vector2( 1, 1 );
            }
        }

        public override void Update( GameTime gameTime )
        {
            // Carries out a recalculation deferred by a non-forced CalculateRotatedPositions call,
            // before the base update runs.
            if (_NeedToRecalculate)
            {
                CalculateRotatedPositions( _InPortraitMode, true );
                _NeedToRecalculate = false;
            }
            base.Update( gameTime );
        }

        public override void Draw( out SortedList<float, Contracts.IDrawingObject> doNotBlendList, Contracts.ComponentType renderType = Contracts.ComponentType.Opaque | Contracts.ComponentType.Transparent )
        {
            // The out parameter must be assigned on every path; when the screen is visible and
            // initialized, base.Draw overwrites it.
            doNotBlendList = null;
            if (Visible && Initialized)
            {
                if( _DrawBackgroundInMenuBase )
                {
                    // BeginDraw and EndDraw run only when there is a background or a header to
                    // draw.
                    if (MenuBackground != null || !String.IsNullOrEmpty( this.PageHeader ))
                    {
                        BeginDraw( true );
                        //the background
                        if( MenuBackground != null )
                        {
                            // The background gets a depth 0.00001 above the header's depth, so the
                            // two have distinct sort keys.
                            _Engine.DrawSpriteObject( Panel, MenuBackground, Vector2.Zero, null ,MenuBackgroundColor, 0f, Vector2.Zero, BackgroundImageScale, SpriteEffects.None, Depth + 0.00001f);
                        }

                        //the pageheader
                        if (!String.IsNullOrEmpty(this.PageHeader))
                        {
                            _Engine.DrawStringObject( Panel, ConsoleFont, PageHeader, PageHeaderPosition, PageHeaderColor, 0f, Vector2.Zero, PageHeaderScale, SpriteEffects.None, Depth );
                        }
                        EndDraw();
                    }
                }

                base.Draw( out doNotBlendList, renderType );
            }
        }

        /// <summary>
        /// SubMenus must not be empty, because entry 0 is read on every call. Right wraps forwards:
        /// with 3 entries, index 2 becomes 0. Left wraps backwards: index 0 goes to −1 and is reset
        /// to 2. The highlight is cleared on the old entry before the index changes.
        /// </summary>
        public virtual void CheckForButtonPress()
        {
            if( _Engine.InputMgr.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Right) || _Engine.InputMgr.IsNewButtonPress( Microsoft.Xna.Framework.Input.Buttons.DPadRight, PlayerIndex.One ) )
            {
                SubMenus[_SelectedButton].Button.FocusHighlight = false;
                _SelectedButton = (_SelectedButton + 1) % SubMenus.Count;
                SubMenus[_SelectedButton].Button.FocusHighlight = true;                
            }
            if (_Engine.InputMgr.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Left) || _Engine.InputMgr.IsNewButtonPress( Microsoft.Xna.Framework.Input.Buttons.DPadLeft, PlayerIndex.One ) )
            {
                SubMenus[_SelectedButton].Button.FocusHighlight = false;
                _SelectedButton--;
                if (_SelectedButton < 0)
                {
                    _SelectedButton = (SubMenus.Count - 1);
                }
                SubMenus[_SelectedButton].Button.FocusHighlight = true;                
            }

            // Back or A on entry 0 marks the menu as exited before Remove, so Remove goes straight
            // to the base removal and the callback. On any other entry, a missing child menu is
            // created once; if it is still null, the selection is undone.
            if( _Engine.InputMgr.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Back) || _Engine.InputMgr.IsNewButtonPress( Microsoft.Xna.Framework.Input.Buttons.A, PlayerIndex.One ) )
            {
                if( _SelectedButton == 0 )
                {
                    Exited = true;
                    _SelectionMade = false;
                    this.Remove();
                }
                else
                {
                    _SelectionMade = true;
                    if( SubMenus[_SelectedButton].Menu == null )
                    {
                        SubMenus[_SelectedButton].Menu = (MenuBase)SubMenus[_SelectedButton].GameInterface.GetMenu( _Engine );
                    }
                    if( SubMenus[_SelectedButton].Menu != null )
                    {
                        SubMenus[_SelectedButton].Menu.Add();
                    }
                    else
                    {
                        _SelectionMade = false;
                    }
                }
            }

            //We should always treat the 0th element as the menu "back"
            if( SubMenus[ 0 ].Button.ReleaseTrigger )
            {
                this.OnBackButtonClicked();
            }
            else
            {
                foreach (ButtonMenuPair sub in SubMenus)
                {
                    if (sub.Button.ReleaseTrigger)
                    {
                        // SelectedButton is set from the entry's own MenuSelection, not from its
                        // position in the list.
                        this.SelectedButton = sub.MenuSelection;
                            _SelectionMade = true;
                        if( sub.Menu == null )
                        {
                            sub.Menu = (MenuBase)sub.GameInterface.GetMenu( _Engine );
                        }
                        if (sub.Menu == null)
                        {
                            // When no child menu can be created, a stack trace is logged and
                            // Exited is set, but the menu stays on screen.
                            System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace( new System.Diagnostics.StackFrame( true ) );
                            _Log.Error( String.Format("The menu to be added is null:  Stack trace for current level: {0}", t) );
                            _SelectionMade = false;
                            Exited = true;
                            break;
                        }
                        else
                        {
                            sub.Menu.Add();
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clearing entry 0's ReleaseTrigger stops the same release from firing back again. Because
        /// Exited is set first, the Remove call takes the real removal path. An override that calls
        /// Remove without setting Exited would make Remove and this method call each other
        /// endlessly.
        /// </summary>
        public virtual void OnBackButtonClicked()
        {
            Exited = true;
            _SelectionMade = false;
            if(this.SubMenus != null && this.SubMenus.Count > 0 && this.SubMenus[0] != null)
            {
                this.SubMenus[ 0 ].Button.ReleaseTrigger = false;
            }
            this.Remove();
        }

        public delegate void MenuRemoved();
        /// <summary>
        /// Invoked after every real removal through Remove, RemoveComponent or ForceRemove.
        /// </summary>
        public MenuRemoved OnMenuRemoved;

        /// <summary>
        /// Skips the Exited check and the back logic entirely, and leaves Exited unchanged.
        /// </summary>
        public void ForceRemove()
        {
            base.Remove();

            if( OnMenuRemoved != null )
                OnMenuRemoved();
        }

        /// <summary>
        /// Clears every focus highlight, returns each button to its up state and resets Exited so
        /// the next removal goes through the back logic again. _SelectedButton is left unchanged.
        /// </summary>
        public override void Reset()
        {
            if(this.SubMenus != null && this.SubMenus.Count > 0)
            {
                foreach( ButtonMenuPair pair in this.SubMenus )
                {
                    pair.Button.FocusHighlight = false;
                    pair.Button.Up();
                }
                this._SelectionIndex = 0;
            }

            Exited = false;
            base.Reset();
        }

        /// <summary>
        /// First call with Exited false: OnBackButtonClicked sets Exited and calls Remove again,
        /// which then reaches the base removal and the callback.
        /// </summary>
        public override void Remove()
        {
            if( !this.Exited )
            {
                this.OnBackButtonClicked();
            }
            else
            {
                base.Remove();

                if( OnMenuRemoved != null )
                    OnMenuRemoved();
            }
        }

        public override void RemoveComponent()
        {
            // With Exited false this ends in Remove, not base.RemoveComponent, because
            // OnBackButtonClicked calls Remove.
            if( !this.Exited )
            {
                this.OnBackButtonClicked();
            }
            else
            {
                base.RemoveComponent();

                if( OnMenuRemoved != null )
                    OnMenuRemoved();
            }
        }

        public override void Dispose()
        {
            // Drops all subscribers before the base disposal, so the delegate stops referencing
            // them.
            this.OnMenuRemoved = null;
            base.Dispose();
        }

        /// <summary>
        /// Both shorter overloads pass this screen and, unless one is given, this screen's panel to
        /// the full overload.
        /// </summary>
        protected virtual ContentItem.TextComponent CreateNewLabel( Vector2 position, int width, int height, string text, Contracts.CenterMode alignment, Color fontcolor, bool visible = true, bool wordWrap = true, bool bold = false )
        {
            return this.CreateNewLabel( this, this.Panel, position, width, height, text, alignment, fontcolor, visible, wordWrap, bold );
        }

        protected ContentItem.TextComponent CreateNewLabel(PanelScaler panel, Vector2 position, int width, int height, string text, Contracts.CenterMode alignment, Color fontcolor, bool visible = true, bool wordWrap = true, bool bold = false)
        {
            return this.CreateNewLabel( this, panel, position, width, height, text, alignment, fontcolor, visible, wordWrap, bold );
        }

        protected ContentItem.TextComponent CreateNewLabel( GameScreen screen, PanelScaler panel, Vector2 position, int width, int height, string text, Contracts.CenterMode alignment, Color fontcolor, bool visible = true, bool wordWrap = true, bool bold = false )
        {
            ContentItem.TextComponent lab = new ContentItem.TextComponent(screen, _ContentManager, panel );
            lab.BackgroundColor = Color.Transparent;
            lab.ScreenComponentColor = fontcolor;
            // The label sits 0.00001 below the menu's depth, the opposite direction from the
            // background's offset.
            lab.Depth = ( this.Depth - 0.00001f );
            if( bold )
            {
                lab.FontName = _FontBoldName;
            }
            else
            {
                lab.FontName = _FontName;
            }
            lab.Height = height;
            lab.Width = width;
            lab.Position = position;
            lab.TextCenterMode = alignment;
            // The font size is half the label height; for example, a height of 40 gives a font
            // size of 20.
            lab.FontSize = (height * 0.5f);
            lab.Text = text;
            lab.Visible = visible;
            lab.WrapText = wordWrap;

            return lab;
        }
    }
}
