/*
 * Overlay screen for wayfinding controls: a vertical strip of zoom in and zoom out buttons and a
 * close button, each built once on request and positioned from a command location. It tracks one
 * active FloorComponent and subscribes to its zoom changes, so the buttons are enabled or disabled
 * whenever the floor's zoom scale moves, whether from a button press or from elsewhere. Pressing
 * close raises CloseButtonPressed, and Dispose detaches from the floor and drops subscribers.
 */
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace AlvoNo.Wayfinding
{
    public class WayfindingUIScreen : GameScreen
    {
        #region Fields

        private GroupPanel _ZoomButtonStrip;
        private ButtonBase _ZoomInButton;
        private ButtonBase _ZoomOutButton;
        private ButtonBase _CloseButton;

        /// <summary>
        /// Floor whose zoom the buttons drive; null disables both zoom buttons.
        /// </summary>
        private FloorComponent _CurrentFloor;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WayfindingUIScreen"/> class.
        /// </summary>
        /// <param name="parentScreen">The parent screen.</param>
        /// <param name="contentManager">The content manager.</param>
        /// <param name="panel">The panel scaler.</param>
        public WayfindingUIScreen(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, "WayfindingUIScreen", panel, parentScreen.Width, parentScreen.Height)
        {
            this.AddComponent(this.Parent);
        }

        #endregion

        #region Methods

        public void SetNewActiveFloor(FloorComponent floor)
        {
            // The listener is removed from the old floor first, so a replaced floor no longer
            // updates this screen's buttons.
            _CurrentFloor?.RemoveZoomChangedListener(OnCurrentFloorZoomLevelChanged);

            _CurrentFloor = floor;

            _CurrentFloor?.AddZoomChangedListener(OnCurrentFloorZoomLevelChanged);

            // Refreshes the buttons at once, since the new floor may already be at a zoom limit.
            UpdateZoomButtonStates();
        }

        #region Wayfinding UI

        public void CreateZoomButtonStrip(Vector2 zoomButtonPos)
        {
            // Repeat calls are ignored once the strip exists, so the first position given is kept.
            if (_ZoomButtonStrip == null)
            {
                _ZoomButtonStrip = new GroupPanel(this, _ContentManager, this, "Zoom Button Group Panel - " + this.Name, 200, 300);

                // Each button is 48 square and zoom out sits one button below zoom in, so the
                // strip used for positioning is 48 wide and 96 tall.
                int buttonDimension = 48;
                _ZoomInButton = new ButtonBase("Zoom In Button - " + Name, this, _ContentManager, _ZoomButtonStrip, Vector2.Zero,
                    buttonDimension, buttonDimension, Color.White, ButtonBase.ButtonType.SimpleButton, ButtonBase.OSButtonState.up,
                    "ZoomInUpButton", "ZoomInDownButton", null, "ZoomInDisabledButton", Keys.None, true);

                _ZoomOutButton = new ButtonBase("Zoom Out Button - " + Name, this, _ContentManager, _ZoomButtonStrip, new Vector2(0, buttonDimension),
                    buttonDimension, buttonDimension, Color.White, ButtonBase.ButtonType.SimpleButton, ButtonBase.OSButtonState.up,
                    "ZoomOutUpButton", "ZoomOutDownButton", null, "ZoomOutDisabledButton", Keys.None, true);

                _ZoomInButton.OnButtonReleased += OnZoomInPressed;
                _ZoomOutButton.OnButtonReleased += OnZoomOutPressed;

                _ZoomButtonStrip.AddGroupMember(_ZoomInButton);
                _ZoomButtonStrip.AddGroupMember(_ZoomOutButton);

                _ZoomButtonStrip.Position = this.GetIconCorrespondingPosition(zoomButtonPos, buttonDimension, buttonDimension * 2);
            }
        }

        public void CreateCloseButton(Vector2 location)
        {
            if (_CloseButton == null)
            {
                int buttonDimension = 48;
                var pos = this.GetIconCorrespondingPosition(location, buttonDimension, buttonDimension);

                _CloseButton = new ButtonBase("Close Button - " + this.Name, this, _ContentManager, this, pos,
                    buttonDimension, buttonDimension, Color.White, ButtonBase.ButtonType.SimpleButton, ButtonBase.OSButtonState.up,
                    "CloseUpButton", "CloseDownButton", null, "CloseDisabledButton", Keys.None, true);

                _CloseButton.OnButtonReleased += OnCloseButtonPressed;
            }
        }

        /// <summary>
        /// With a width of 1080 and X = -10, X becomes -58 after subtracting a 48 icon width, then
        /// 1080 - 58 = 1022, leaving the icon's right edge 10 pixels from the screen edge;
        /// non-negative values pass through unchanged.
        /// </summary>
        private Vector2 GetIconCorrespondingPosition(Vector2 cmdLocation, float iconWidth, float iconHeight)
        {
            Vector2 buttonLocation = cmdLocation;
            // Negative coordinates are measured from the right or bottom edge of the screen.
            if (buttonLocation.X < 0)
            {
                buttonLocation.X -= iconWidth;
                buttonLocation.X = this.Width + buttonLocation.X;
            }

            if (buttonLocation.Y < 0)
            {
                buttonLocation.Y -= iconHeight;
                buttonLocation.Y = this.Height + buttonLocation.Y;
            }

            return buttonLocation;
        }

        /// <summary>
        /// Zoom into the _CurrentFloor view.
        /// </summary>
        /// <param name="key"></param>
        private void OnZoomInPressed(Keys key)
        {
            // Each press asks for 0.5 more than the current horizontal zoom scale, animated over
            // the floor's own duration; the button states then refresh from whatever scale the
            // floor reports.
            _CurrentFloor?.ZoomPanelOnVisibleCenter(_CurrentFloor.Zoom_Scale.X + 0.5f, _CurrentFloor.PanelZoomAnimationDuration);

            UpdateZoomButtonStates();
        }

        /// <summary>
        /// Zoom out of the _CurrentFloor view.
        /// </summary>
        /// <param name="key"></param>
        private void OnZoomOutPressed(Keys key)
        {
            _CurrentFloor?.ZoomPanelOnVisibleCenter(_CurrentFloor.Zoom_Scale.X - 0.5f, _CurrentFloor.PanelZoomAnimationDuration);

            UpdateZoomButtonStates();
        }

        #endregion

        public event EventHandler<EventArgs> CloseButtonPressed;

        private void OnCloseButtonPressed(Keys key)
        {
            CloseButtonPressed?.Invoke(this, EventArgs.Empty);

            UpdateZoomButtonStates();
        }

        private void OnCurrentFloorZoomLevelChanged(float newZoom)
        {
            UpdateZoomButtonStates();
        }

        private void UpdateZoomButtonStates()
        {
            // Nothing happens until both zoom buttons exist, so calls before CreateZoomButtonStrip
            // have no effect.
            if ((_ZoomInButton != null) && (_ZoomOutButton != null))
            {
                if (_CurrentFloor != null)
                {
                    // Zoom out is disabled at a scale of 1.0 or below and zoom in at MaxZoom or
                    // above; for example, a scale of 1.5 with MaxZoom 2 enables both.
                    if (_CurrentFloor.Zoom_Scale.X <= 1.0f)
                    {
                        _ZoomOutButton.IsDisabled = true;
                    }
                    else
                    {
                        _ZoomOutButton.IsDisabled = false;
                    }

                    if (_CurrentFloor.Zoom_Scale.X >= _CurrentFloor.MaxZoom)
                    {
                        _ZoomInButton.IsDisabled = true;
                    }
                    else
                    {
                        _ZoomInButton.IsDisabled = false;
                    }
                }
                else
                {
                    _ZoomOutButton.IsDisabled = true;
                    _ZoomInButton.IsDisabled = true;
                }
            }
        }

        public override void Dispose()
        {
            // Passing null removes the zoom listener from the current floor before the buttons go
            // away.
            this.SetNewActiveFloor(null);

            _ZoomButtonStrip?.Dispose();
            _ZoomButtonStrip = null;

            _CloseButton?.Dispose();
            _CloseButton = null;

            // Clearing the event drops all external subscribers, so none are called after
            // disposal.
            CloseButtonPressed = null;

            base.Dispose();
        }

        #endregion
    }
}
