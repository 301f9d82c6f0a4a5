/*
 * Shows progressive jackpot meter data from a data store in a scrollable text window, with four
 * buttons that jump to the top or bottom or scroll up and down. The constructor builds the buttons
 * into a list indexed by the Nav values and then calls CalculateRotatedPositions. That method
 * rebuilds the text window and places the buttons for portrait or landscape. Update rebuilds the
 * text through PopulateTextWindow about every five seconds, and each rebuild scrolls back to the
 * top. Draw renders the window's display strings and the menu background, then defers to the base
 * menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Common.MenuCreation;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using System;
using Common.Engine;
using System.Collections.Generic;
using ContentManager.DataModel.Progressive;
using System.Text;

namespace AlvoNo
{
    public class AlvoNoProgressiveMenu : MenuBase
    {
        /// <summary>
        /// Each member's value is its button's index in _Buttons; TOTAL_NAV_BUTTONS is the count,
        /// which sizes the list.
        /// </summary>
        enum Nav
        {
            TOP,
            UP,
            DOWN,
            BOTTOM,
            TOTAL_NAV_BUTTONS
        }

        private TextWindow _TextWindow;

        private IDataStore _DataStore;

        /// <summary>
        /// Starts at 1920x250 and is replaced by the interface's header size whenever the layout is
        /// rebuilt.
        /// </summary>
        private Vector2 _headerSize = new Vector2(1920, 250);

        private List<IconButton> _Buttons;

        /// <summary>
        /// Game time in seconds of the last refresh; -1 means Update refreshes once total game time
        /// passes 4 seconds, since 4 - (-1) = 5 is the threshold.
        /// </summary>
        private double _DataStoreCheckedTime = -1;
        

        public AlvoNoProgressiveMenu(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, int width, int height, AlvoNoConfig pluginConfig)
            : base(serviceContainer, parentScreen, contentManager, panel, "AlvoNo Progressive Menu", 1920, 1080, true)
        {
            // Resolved with 'as', so this stays null if the service is missing or of another type,
            // and PopulateTextWindow's lookups would then throw into its catch.
            _DataStore = _PluginServices.RENRORIXGameEngine.RENRORIXLocalServiceProvider.GetService(typeof(IDataStore)) as IDataStore;

            this.MenuBackgroundColor = CustomColors.Background_Light;

            this.Depth = .75f;
            
            this.PageHeader = "AlvoNo Progressive Menu";

            _Buttons = new List<IconButton>();

            // The list is padded with nulls so each button can be stored at its Nav index below,
            // whatever order they are created in.
            for (int i = 0; i < (int)Nav.TOTAL_NAV_BUTTONS; ++i)
            {
                _Buttons.Add(null);
            }

            // One bordered texture serves as every state image of all four buttons, and its width
            // and height set each button's size.
            Texture2D buttonBackground = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 220, 46, 3, 1, CustomColors.DarkenColor(CustomColors.Info, 1), CustomColors.Info);

            IconButton navButton;

            navButton = new IconButton("TOP", this, _ContentManager, this.Panel, new Vector2(1600, 250), buttonBackground.Width, buttonBackground.Height, ButtonBase.OSButtonState.ENABLED, ButtonBase.ButtonType.NORMAL, buttonBackground, buttonBackground, buttonBackground, buttonBackground);
            navButton.SetUpButton("icon-download.xnb", "TOP", Color.White, Color.White, .5f, 10, new Vector4(7.0F), IconButton.ContentAlignment.CENTER, Color.White, CustomColors.DarkenColor(Color.White, 1), true, true);
            // TOP uses the same download icon as BOTTOM, turned half a turn.
            navButton.SetIconRotation((float)Math.PI);
            navButton.OnButtonReleased = OnTop;
            navButton.AddComponent(this);
            _Buttons[(int)Nav.TOP] = navButton;

            navButton = new IconButton("UP", this, _ContentManager, this.Panel, new Vector2(1600, 400), buttonBackground.Width, buttonBackground.Height, ButtonBase.OSButtonState.ENABLED, ButtonBase.ButtonType.NORMAL, buttonBackground, buttonBackground, buttonBackground, buttonBackground);
            navButton.SetUpButton("icon-arrow.xnb", "UP", Color.White, Color.White, .5f, 10, new Vector4(7.0F), IconButton.ContentAlignment.CENTER, Color.White, CustomColors.DarkenColor(Color.White, 1), true, true);
            // UP and DOWN share the arrow icon and are told apart only by rotation: three quarters
            // of a turn here, one quarter for DOWN.
            navButton.SetIconRotation((float)Math.PI * (3.0F / 2.0F));
            navButton.OnButtonReleased = OnUp;
            navButton.AddComponent(this);
            _Buttons[(int)Nav.UP] = navButton;

            navButton = new IconButton("DOWN", this, _ContentManager, this.Panel, new Vector2(1600, 636), buttonBackground.Width, buttonBackground.Height, ButtonBase.OSButtonState.ENABLED, ButtonBase.ButtonType.NORMAL, buttonBackground, buttonBackground, buttonBackground, buttonBackground);
            navButton.SetUpButton("icon-arrow.xnb", "DOWN", Color.White, Color.White, .5f, 10, new Vector4(7.0F), IconButton.ContentAlignment.CENTER, Color.White, CustomColors.DarkenColor(Color.White, 1), true, true);
            navButton.SetIconRotation((float)Math.PI / 2);
            navButton.OnButtonReleased = OnDown;
            navButton.AddComponent(this);
            _Buttons[(int)Nav.DOWN] = navButton;

            navButton = new IconButton("BOTTOM", this, _ContentManager, this.Panel, new Vector2(1600, 786), buttonBackground.Width, buttonBackground.Height, ButtonBase.OSButtonState.ENABLED, ButtonBase.ButtonType.NORMAL, buttonBackground, buttonBackground, buttonBackground, buttonBackground);
            navButton.SetUpButton("icon-download.xnb", "BOTTOM", Color.White, Color.White, .5f, 10, new Vector4(7.0F), IconButton.ContentAlignment.CENTER, Color.White, CustomColors.DarkenColor(Color.White, 1), true, true);
            navButton.OnButtonReleased = OnBottom;
            navButton.AddComponent(this);
            _Buttons[(int)Nav.BOTTOM] = navButton;

            CalculateRotatedPositions(this._InPortraitMode, true);

            this.BlocksDraw = true;
            this.BlocksInput = true;
            this.BlocksUpdate = true;

            this._DrawBackgroundInMenuBase = false;
        }

        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            // The mode is always stored, but the layout is rebuilt only when forced and the menu
            // is already initialized.
            _InPortraitMode = _PortraitMode;

            if (force && _Initialized)
            {
                int w = this.Size_LandScape.X;
                int h = this.Size_LandScape.Y;

                if (_InPortraitMode)
                {
                    w = this.Size_Portrait.X;
                    h = this.Size_Portrait.Y;
                }

                _headerSize = GameInterface.MyInterface.GetHeaderSize(_InPortraitMode);

                if (_TextWindow != null)
                {
                    // The old window is disposed before a new one is built for the new
                    // orientation.
                    _TextWindow.Dispose();
                }

                if (this.InPortraitMode)
                {
                    int buttonWidth = _Buttons[(int)Nav.TOP].Width;
                    int gap = 16;
                    // Room kept above and below the text for two stacked buttons plus a gap; with
                    // 46-pixel-high buttons this is 16 + 92 = 108.
                    int textSize = gap + _Buttons[(int)Nav.UP].Height * 2;

                    // The window starts below the header by two gaps plus that button room, and
                    // its size takes that margin from both ends, so with the 108 above it starts
                    // 140 below the header and is 280 shorter than the space below the header.
                    _TextWindow = new TextWindow(this, _ContentManager, this.Panel, 40, (int)(h - _headerSize.Y - (gap * 2 + textSize) * 2), 64, (int)(_headerSize.Y + gap * 2 + textSize), 1000, this.Depth, _FontName);

                    // In portrait, the buttons sit in one column centred horizontally: UP one gap
                    // above the window, TOP one button height and a gap above UP, DOWN one gap
                    // below the text area, and BOTTOM below DOWN.
                    _Buttons[(int)Nav.UP].Position = new Vector2(w / 2 - buttonWidth / 2, _TextWindow.WindowPosition.Y - gap - _Buttons[(int)Nav.UP].Height);
                    _Buttons[(int)Nav.TOP].Position = new Vector2(_Buttons[(int)Nav.UP].Position.X, _Buttons[(int)Nav.UP].Position.Y - gap - _Buttons[(int)Nav.UP].Height);
                    _Buttons[(int)Nav.DOWN].Position = new Vector2(_Buttons[(int)Nav.UP].Position.X, _TextWindow.WindowPosition.Y + _TextWindow.TotalDisplayStringAreaHeight + gap);
                    _Buttons[(int)Nav.BOTTOM].Position = new Vector2(_Buttons[(int)Nav.UP].Position.X, _Buttons[(int)Nav.DOWN].Position.Y + _Buttons[(int)Nav.DOWN].Height + gap);
                }
                else
                {
                    _TextWindow = new TextWindow(this, _ContentManager, this.Panel, 40, 650, 60, StyleSettings.Panel_TopPosition, 1200, this.Depth, _FontName);
                    // Only the landscape branch fills the new window at once; a portrait window
                    // stays empty until the next timed refresh in Update.
                    PopulateTextWindow();

                    // In landscape, the buttons sit in a fixed column at x = 1600, offset 0, 100,
                    // 400 and 500 from the panel top.
                    _Buttons[(int)Nav.TOP].Position = new Vector2(1600, StyleSettings.Panel_TopPosition);
                    _Buttons[(int)Nav.UP].Position = new Vector2(1600, StyleSettings.Panel_TopPosition + 100);
                    _Buttons[(int)Nav.DOWN].Position = new Vector2(1600, StyleSettings.Panel_TopPosition + 400);
                    _Buttons[(int)Nav.BOTTOM].Position = new Vector2(1600, StyleSettings.Panel_TopPosition + 500);
                }
            }
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        private void PopulateTextWindow()
        {
            try
            {
                StringBuilder stringBuilder = new StringBuilder();

                // Ten seconds is shown when the data store has no timeout item.
                TimeSpan time = new TimeSpan(0, 0, 0, 10);

                IDSItem dataStoreItem;

                //first line - check the multicast timeout
                if (_DataStore.GetItem("ZalvatroProgressiveMCastTimeout", out dataStoreItem, false))
                {
                    // A payload that is not a TimeSpan throws here and is caught below, so the
                    // text is left as it was.
                    time = (TimeSpan)dataStoreItem.Payload;
                }

                //append the multicast timeout and current system time
                stringBuilder.Append(string.Format("Multicast Timeout: {0}\nCurrent System Time: {1}\n", time, DateTime.Now));
                stringBuilder.Append("------------------------------\n");

                //get the progressive data from the DataStore
                if (_DataStore.GetItem("ZalvaTroProgressivePacket", out dataStoreItem, false))
                {
                    //populate the menu with what you got
                    foreach (MeterUpdate meter in ((ProgressiveJackpots)dataStoreItem.Payload).MeterUpdates)
                    {
                        // One block per meter update in the packet, each followed by a separator
                        // line.
                        stringBuilder.Append(String.Format("Level: {0}, Amount: {1}, TimeStamp: {2}\n", meter.Level, meter.Amount, meter.TimeStamp));
                        stringBuilder.Append("*****\n");
                    }
                    // The header lines and the meter lines are built as one string and handed to
                    // the window to split into its list.
                    _TextWindow.CreateTextList(stringBuilder.ToString());
                }
                else
                {
                    // With no packet, the list is cleared and filled one line at a time, so the
                    // timeout and time lines still show above the notice.
                    _TextWindow.TextList.Clear();
                    _TextWindow.TextList.Add(string.Format("Multicast Timeout: {0}", time));
                    _TextWindow.TextList.Add(string.Format("Current System Time: {0}", DateTime.Now));
                    _TextWindow.TextList.Add("------------------------------");
                    _TextWindow.TextList.Add("No progressive data received");
                }
                
            }
            catch (Exception e)
            {
                // Any failure while reading or formatting is logged, not rethrown, so a bad store
                // item does not stop the menu from updating.
                _Log.Debug("Failed to populate TextWindow with progressive data", e);
            }
            // Runs after success or failure alike, so each refresh returns the view to the top;
            // the key argument is not read by OnTop.
            OnTop(Keys.A);
        }

        private void OnBackPressed(Keys k)
        {
            // Marks the menu exited with no selection before removing it through the base class.
            this.Exited = true;
            _SelectionMade = false;

            base.Remove();
        }

        public override void Update(GameTime gameTime)
        {
            //update text every 5 seconds
            if (gameTime.TotalGameTime.TotalSeconds - _DataStoreCheckedTime > 5)
            {
                _DataStoreCheckedTime = gameTime.TotalGameTime.TotalSeconds;
                PopulateTextWindow();
            }

            base.Update(gameTime);
        }

        public override void Draw(out SortedList<float, IDrawingObject> doNotBlendList, ComponentType renderType = ComponentType.BOTH)
        {
            // The out parameter is set before any early exit because the method skips all drawing
            // while hidden, uninitialized or without a background.
            doNotBlendList = null;

            if (this.Visible && this._Initialized)
            {
                if (this.MenuBackground != null)
                {
                    this.BeginDraw(true);

                    // Only the display strings the window currently shows are drawn, which gives
                    // the scrolled view.
                    for (int i = 0; i < _TextWindow.TotalDisplayStrings; i++)
                    {
                        _TextWindow.DisplayStrings[i].Draw();
                    }
                    // The background is drawn at a depth just past the menu's own depth, so its
                    // ordering against the text drawn above comes from depth, not from call order.
                    _Engine.DrawSpriteObject(this.Panel, this.MenuBackground, Vector2.Zero, null, MenuBackgroundColor, 0, Vector2.Zero, this.BackgroundImageScale, SpriteEffects.None, this.Depth + .0001f);

                    this.EndDraw();

                    base.Draw(out doNotBlendList, renderType);
                }
            }
        }

        /// <summary>
        /// Scroll text to the top.
        /// </summary>
        /// <param name="T">The key T.</param>
        private void OnTop(Keys T)
        {
            // Each scroll handler ignores its key argument and forwards to the matching TextWindow
            // scroll method.
            _TextWindow.Top();
        }

        /// <summary>
        /// Scroll text up.
        /// </summary>
        /// <param name="PageUp">The key Page Up.</param>
        private void OnUp(Keys PageUp)
        {
            _TextWindow.Up();
        }

        /// <summary>
        /// Scroll text down.
        /// </summary>
        /// <param name="PageDown">The key Page Down.</param>
        private void OnDown(Keys PageDown)
        {
            _TextWindow.Down();
        }

        /// <summary>
        /// Scroll text to the bottom.
        /// </summary>
        /// <param name="B">The key B.</param>
        private void OnBottom(Keys B)
        {
            _TextWindow.Bottom();
        }
    }
}
