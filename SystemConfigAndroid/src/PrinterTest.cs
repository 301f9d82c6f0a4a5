/*
 * Displays a block of printer information text, scaled and centred on the screen, with a single
 * Back button. The constructor fills the text with RetrievePrinterInfo and then sizes it with
 * RecalculateTextScale. Update repeats that pair every 3000 ms of game time and, through the
 * inherited button handling, tracks the selection state.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;


using Common.MenuCreation;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using SystemConfig;

namespace SystemConfig
{
    public class PrinterTest : MenuBase
    {
        #region Constructor

        public PrinterTest(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Printer Test", GameInterface.Width, GameInterface.Height, false)
        {
            PageHeader = "Printer Test";
            PageHeaderColor = new Color(128, 140, 147, 255);

            // Prepare submenus
            SubMenus = new List<ButtonMenuPair>(1);

            //Back button and submenu
            ButtonMenuPair backButton = new ButtonMenuPair(new OnScreenButton(this, _ContentManager, null, new Vector2(10, 10), 230, 128,
                _FontName, "Back", new Color(248, 151, 29, 255), ButtonBase.ButtonType.Rectangle_Border_Selection, ButtonBase.OSButtonState.TEXT_ONLY, Keys.Back), null, (int)MenuSelectionTypes.Back);
            // The Back entry sits at index 0 of SubMenus, matching MenuSelectionTypes.Back, and
            // carries no submenu.
            SubMenus.Insert((int)MenuSelectionTypes.Back, backButton);

            //Highlight the back button
            backButton.Button.FocusHighlight = true;
            // Every button gets its text shrunk to 60% and is registered as a component; only
            // entries that have a submenu get the blocking flags.
            foreach (ButtonMenuPair pairButton in SubMenus)
            {
                pairButton.Button.FocusHighlight = false;
                pairButton.Button.TextScale *= .6f; //Shrink down menu text
                pairButton.Button.AddComponent();

                if (pairButton.Menu != null)
                {
                    pairButton.Menu.BlocksDraw = true;
                    pairButton.Menu.BlocksInput = true;
                    pairButton.Menu.BlocksUpdate = true;
                }
            }

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
            
            // The text must be filled before RecalculateTextScale measures it.
            RetrievePrinterInfo(_Engine.CurrentGameTime);
            RecalculateTextScale();

        }

        /// <summary>
        /// Scales the text to fill half the menu width and two thirds of its height, then centres
        /// it. With a 1280 by 720 menu and text measuring 400 by 60, the scale is 640/400 = 1.6 by
        /// 480/60 = 8, and the position is ((1280 - 640)/2, (720 - 480)/2) = (320, 120). Text that
        /// measures zero falls back to a scale of one.
        /// </summary>
        private void RecalculateTextScale()
        {
            Vector2 measurement = this.ConsoleFont.MeasureString(_PrinterInfoText);

            if (_PrinterInfoText != null && measurement.X > 0 && measurement.Y > 0)
            {
                _PrinterTxtScale = new Vector2(this.Width / 2 / measurement.X, (float)(this.Height / 1.5) / measurement.Y);
            }
            else
            {
                _PrinterTxtScale = Vector2.One;
            }

            _TextPosition = new Vector2((float)(this.Width - measurement.X * _PrinterTxtScale.X) / 2.0f, (float)(this.Height - measurement.Y * _PrinterTxtScale.Y) / 2.0f);
        }
        #endregion
        
        #region Properties
        #endregion
        #region UI Methods

        public override void Update(GameTime gameTime)
        {
            if (_SelectionMade == false)
            {
                CheckForButtonPress();
            }
            else
            {
                // Index Back clears the selection at once; higher indices wait until their submenu
                // reports Exited.
                if (_SelectedButton > (int)MenuSelectionTypes.Back)
                {
                    if (SubMenus[_SelectedButton].Menu.Exited == true)
                    {
                        _SelectionMade = false;
                    }
                }
                else
                {
                    _SelectionMade = false;
                }
            }

            // _CheckedTimeDelay is never changed in this class, so the text is rebuilt and
            // rescaled every 3000 ms of game time.
            if (_CheckedTimeDelay < gameTime.TotalGameTime.TotalMilliseconds - _CheckedTime)
            {
                RetrievePrinterInfo(gameTime);
                RecalculateTextScale();
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Sets the info text to a fixed heading followed by a blank line, records the check time
        /// for Update and returns true.
        /// </summary>
        private bool RetrievePrinterInfo(GameTime gameTime)
        {

            StringBuilder sb = new StringBuilder(1024);
            sb.Append("A list of installed printers\n\n");


            _PrinterInfoText = sb.ToString();
            
            _CheckedTime = gameTime.TotalGameTime.TotalMilliseconds;
            _Engine.DebugLogger.Debug("PrinterSettings checked from PrinterTest.cs");
            return true;
        }
        #endregion
        #region Event Handling 
        #endregion
        #region Variables

        private Vector2 _TextPosition = new Vector2(640, 400);
        private Vector2 _PrinterTxtOrigin = new Vector2(0, 0);
        private Vector2 _PrinterTxtScale = new Vector2(.8f, .8f);

        //Timing
        private double _CheckedTimeDelay = 3000;
        private double _CheckedTime = 0;

        /// <summary>
        /// Values index SubMenus; TOTAL_TYPES is the count of entries.
        /// </summary>
        public enum MenuSelectionTypes
        {
            Back,
            TOTAL_TYPES
        }

        private string _PrinterInfoText;

        #endregion
    }
}
