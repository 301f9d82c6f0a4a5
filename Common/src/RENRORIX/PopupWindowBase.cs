/*
 * Builds a centered popup window on top of MenuBase. The constructor sets defaults, centers the
 * window inside its parent scaler, loads its font and then blocks input and updates to what lies
 * beneath. On rotation it re-centers against the reference display, with width and height swapped
 * for portrait. A Back key or gamepad A press closes the window while the first button is
 * selected.
 */
using RENRORIX.Contracts;

namespace RENRORIX
{
    using log4net;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public class PopupWindowBase : MenuBase
    {
        #region Protected

        protected SpriteFont _Font;

        #endregion Protected

        #region Public Properties

        /// <summary>
        /// Default font for the window
        /// </summary>
        public virtual SpriteFont Font
        {
            get
            {
                return this._Font;
            }

            set
            {
                this._Font = value;
            }
        }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Window with list of default items(header, background, buttons, etc...)
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="parentScreen"></param>
        /// <param name="contentManager"></param>
        /// <param name="menuname"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public PopupWindowBase(Contracts.IPluginServices plugin,
            Contracts.IGameScreen parentScreen,
            Contracts.IMCPContentMgr contentManager,
            PanelScaler panel,
            string menuname,
            int width, int height)
            : base(plugin, parentScreen, contentManager, panel, menuname, width, height, true)
        {
            this._SupportsRotation = true;
            _DrawBackgroundInMenuBase = false;

            #region Defaults and Position

            this.PageHeader = string.Empty;
            this._FontName = "Open_Sans.xnb";

            // Centering example: a 400-wide window in a 1280-wide scaler gets X = (1280 - 400) / 2
            // = 440. A window wider than the scaler gets a negative offset.
            int centerX = (this.ParentScaler.Width - this.Width) / 2;
            int centerY = (this.ParentScaler.Height-this.Height) / 2;

            this.Position = new Vector2(centerX, centerY); // centered window

            // _FontName is set above because LoadMenuContent loads the font by that name.
            this.Initialize();
            this.LoadMenuContent();

            #endregion Defaults and Position

            //Pseudo Modal Window
            BlocksInput = true;
            BlocksUpdate = true;
            OverrideInputBlocked = true;
            OverrideUpdateBlocked = true;
        }

        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            _InPortraitMode = _PortraitMode;
            // Only a forced recalculation re-centers; otherwise only the portrait flag is recorded
            // before the base call.
            if (force)
            {
                int currentWidth = Size_LandScape.X;
                int currentHeight = Size_LandScape.Y;
                int currentScaler_Width = Common.Engine.EngineSettings.ReferenceDisplayWidth;
                int currentScaler_Height = Common.Engine.EngineSettings.ReferenceDisplayHeight;

                if (_InPortraitMode)
                {
                    currentWidth = Size_Portrait.X;
                    currentHeight = Size_Portrait.Y;
                    // In portrait the reference width and height are swapped, so a 1280x720
                    // reference centers within 720 wide by 1280 high.
                    currentScaler_Width = Common.Engine.EngineSettings.ReferenceDisplayHeight;
                    currentScaler_Height = Common.Engine.EngineSettings.ReferenceDisplayWidth;
                }

                int centerX = (currentScaler_Width - currentWidth) / 2;
                int centerY = (currentScaler_Height - currentHeight) / 2;

                Position = new Vector2(centerX, centerY); // centered window
            }

            // The base call runs after Position has been updated.
            base.CalculateRotatedPositions(_PortraitMode, force);
        }

        #endregion Constructors

        #region Methods

        #region Public Methods
        private void LoadMenuContent()
        {
            this._Font = _Engine.GlobalContentMgr.Load<SpriteFont>(this, _FontName);
        }

        public override void CheckForButtonPress()
        {
            // A new Back key press or a new A press on player one's gamepad closes the popup. This
            // happens only while button index 0 is selected; other selections do nothing here.
            if (_Engine.InputMgr.IsNewKeyPress(Keys.Back) || _Engine.InputMgr.IsNewButtonPress(Buttons.A, PlayerIndex.One))
            {
                if (this._SelectedButton == 0)
                {
                    this.Exited = true;
                    this._SelectionMade = false; //defaults to false, but resetting to be safe
                    this.Remove();
                }
            }
        }

        public override void Reset()
        {
            // The selection returns to the first item before the base reset runs.
            this._SelectionIndex = 0;
            base.Reset();
        }

        #endregion Public Methods
        #endregion Methods
    }
}
