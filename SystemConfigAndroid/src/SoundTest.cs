/*
 * Offers three big buttons that play stereo test sounds: TEST LEFT plays a clip panned fully left,
 * TEST RIGHT a clip panned fully right, and TEST BOTH an intro clip at default pan. The
 * constructor loads the three SoundEffects and then builds and lays out the buttons. Add creates a
 * playable instance of each effect and Remove disposes of them, so the buttons make sound only
 * between those two calls. Each button toggles its instance, stopping it if it is playing and
 * starting it otherwise.
 */
using System.Collections.Generic;

using Android.OS;

using Common.MenuCreation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;

namespace SystemConfig
{
    public class SoundTest : MenuBase
    {
        #region Constructor

        public SoundTest(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Sound Test", 1920, 1080, true)
        {
            // The effects are loaded once here; the playable instances come from Add.
            _WrongSound = _ContentManager.Load<SoundEffect>(this,"game-sound-wrong.xnb");
            _CorrectSound = _ContentManager.Load<SoundEffect>(this,"game-sound-correct.xnb"); ;
            _IntroClip = _ContentManager.Load<SoundEffect>(this,"game-sound-intro-to-game.xnb");

            MenuBackgroundColor = CustomColors.Background_Light;
            // The header height is subtracted from the panel height so the panel fits below the
            // title.
            Vector2 titleSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);
            
            // Create menu panel
            _MainPanel = new PanelScaler(this, _ContentManager, Panel, "Test Menu - Main Panel", 1920, 1080 - (int)titleSize.Y);

            //Left Button
            BigMenuButton tempMenuButton = new BigMenuButton("TEST LEFT", this, contentManager, _MainPanel, Vector2.Zero, 305, 392);
            tempMenuButton.SetUpBigMenuButton("icon-volume.xnb",
                "TEST LEFT",
                CustomColors.Background_Light,
                CustomColors.Text_Main_Dark,
                0.50f,
                new Vector4(50),
                CustomColors.Accent_Green,
                CustomColors.Stroke_Dark,
                CustomColors.Stroke_Light,
                new Color(255, 255, 255, 255), true);

            // Buttons are added in left, both, right order, and the layout loop places them across
            // one row in that order.
            tempMenuButton.OnButtonReleased = OnTestLeft;
            _Buttons.Add(tempMenuButton);

            //Both Button
            tempMenuButton = new BigMenuButton("TEST BOTH", this, contentManager, _MainPanel, Vector2.Zero, 305, 392);
            tempMenuButton.SetUpBigMenuButton("icon-volume.xnb",
                "TEST BOTH",
                CustomColors.Background_Light,
                CustomColors.Text_Main_Dark,
                0.50f,
                new Vector4(50),
                CustomColors.Accent_Green,
                CustomColors.Stroke_Dark,
                CustomColors.Stroke_Light,
                new Color(255, 255, 255, 255), true);

            tempMenuButton.OnButtonReleased = OnTestSound;
            _Buttons.Add(tempMenuButton);
            
            //Right Button
            tempMenuButton = new BigMenuButton("TEST RIGHT", this, contentManager, _MainPanel, Vector2.Zero, 305, 392);
            tempMenuButton.SetUpBigMenuButton("icon-volume.xnb",
                "TEST RIGHT",
                CustomColors.Background_Light,
                CustomColors.Text_Main_Dark,
                0.50f,
                new Vector4(50),
                CustomColors.Accent_Green,
                CustomColors.Stroke_Dark,
                CustomColors.Stroke_Light,
                new Color(255, 255, 255, 255), true);

            tempMenuButton.OnButtonReleased = OnTestRight;
            _Buttons.Add(tempMenuButton);

            foreach (BigMenuButton btn in _Buttons)
                btn.AddComponent();

            // Runs after the buttons exist, since it positions them.
            CalculateRotatedPositions(_InPortraitMode, true);

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
        }

        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            _InPortraitMode = _PortraitMode;
            // Layout happens only on a forced call once the menu is initialized; otherwise only
            // the portrait flag is stored.
            if (force && _Initialized)
            {
                int width = Size_LandScape.X;
                int height = Size_LandScape.Y;

                if (_InPortraitMode)
                {
                    width = Size_Portrait.X;
                    height = Size_Portrait.Y;
                }

                int titlePanelHeight = (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y;
                // The main panel spans the full width and the height left under the header, and
                // starts right below it.
                _MainPanel.ResetOriginalSize(width, height - titlePanelHeight);
                _MainPanel.Width = width;
                _MainPanel.Height = height - titlePanelHeight;
                _MainPanel.Position = new Vector2(0, titlePanelHeight);

                // Place Buttons
                int rowCount = _Buttons.Count / 3;
                int row = 0;
                int col = 0;
                // Three buttons give one row. The start point centres three button widths plus two
                // gaps across the panel, and centres rowCount rows vertically: with a panel width
                // of 1920, a button width of 300 and spacing of 20, x = 960 - 450 - 20 = 490, and
                // the buttons land at 490, 810 and 1130.
                Vector2 startPoint = new Vector2((_MainPanel.Width / 2) - (StyleSettings.BigButton_Width * 3 / 2) - (StyleSettings.General_Spacing_Small * 2/2), (_MainPanel.Height / 2) - (StyleSettings.BigButton_Height * rowCount / 2) - (StyleSettings.General_Spacing_Small * (rowCount-1) / 2));

                foreach (BigMenuButton tempButton in _Buttons)
                {
                    tempButton.Position = new Vector2(startPoint.X + (StyleSettings.BigButton_Width + StyleSettings.General_Spacing_Small) * col, startPoint.Y + (StyleSettings.BigButton_Height + StyleSettings.General_Spacing_Small) * row);
                    col++;
                    // Every third button wraps to column 0 of the next row.
                    if (col%3 == 0)
                    {
                        row++;
                        col = 0;
                    }
                }
            }
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        /// <summary>
        /// Re-applies full right pan before toggling; pressing while the clip plays stops it
        /// instead of restarting it.
        /// </summary>
        private void OnTestRight(Keys D)
        {
            if (_CorrectInstance != null)
            {
                _CorrectInstance.Pan = 1.0f;
                if (_CorrectInstance.State == SoundState.Playing)
                {
                    _CorrectInstance.Stop();
                    return;
                }
                _CorrectInstance.Play();
            }
        }

        /// <summary>
        /// Toggles the left-panned clip; nothing happens when Add has not run or Remove has
        /// disposed of the instance.
        /// </summary>
        private void OnTestLeft(Keys D)
        {
            if (_WrongInstance != null)
            {
                if (_WrongInstance.State == SoundState.Playing)
                {
                    _WrongInstance.Stop();
                    return;
                }
                _WrongInstance.Play();
            }
        }

        private void OnTestSound(Keys D)
        {
            if (_IntroInstance != null)
            {
                if (_IntroInstance.State == SoundState.Playing)
                {
                    _IntroInstance.Stop();
                    return;
                }
                _IntroInstance.Play();
            }
        }

        #endregion

        #region XNA Methods

        /// <summary>
        /// Disposes of each instance and nulls it so the button handlers skip it, then lets the
        /// base class remove the menu.
        /// </summary>
        public override void Remove()
        {
            if (_WrongInstance != null)
            {
                _WrongInstance.Dispose();
                _WrongInstance = null;
            }

            if (_CorrectInstance != null)
            {
                _CorrectInstance.Dispose();
                _CorrectInstance = null;
            }

            if (_IntroInstance != null)
            {
                _IntroInstance.Dispose();
                _IntroInstance = null;
            }
            base.Remove();
        }

        public override void Add()
        {
            

            // Each Add makes fresh instances from the loaded effects; pan is set on the instances,
            // not on the effects.
            _WrongInstance = _WrongSound.CreateInstance();
            _CorrectInstance = _CorrectSound.CreateInstance();
            _IntroInstance = _IntroClip.CreateInstance();

            // Correct is panned right and wrong left; the intro sound keeps its default pan.
            _CorrectInstance.Pan = 1.0f;
            _WrongInstance.Pan = -1.0f;

            base.Add();
           
        }

        #endregion
        #region Variables

        // Panels
        private PanelScaler _MainPanel;

        // Buttons On Panel
        private List<BigMenuButton> _Buttons = new List<BigMenuButton>();

        /// <summary>
        /// The loaded effects are kept in fields so Add can create instances again after a Remove.
        /// </summary>
        SoundEffect _WrongSound;
        SoundEffect _CorrectSound;
        SoundEffect _IntroClip;

        //Stuff for sound effects
        SoundEffectInstance _WrongInstance;
        SoundEffectInstance _CorrectInstance;
        SoundEffectInstance _IntroInstance;        
        #endregion
    }
}
