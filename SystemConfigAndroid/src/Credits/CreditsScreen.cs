/*
 * Credits menu that renders each credit line as a centred row of per-character images and runs a
 * mini-game controller over those images. CalculateRotatedPositions builds the layout on the first
 * call and whenever the orientation changes. It tears down the old controller and glyphs, resets
 * the shared TextHelper font for the new size, lays out new glyphs and creates a fresh controller
 * that shares the line and glyph lists. Each glyph's starting position is kept in a parallel list,
 * so when the controller reports GameDone in Update the glyphs can spring back into place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.MenuCreation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SystemConfig.Credits
{
    using RENRORIX;
    using RENRORIX.Contracts;
    using RENRORIX.Component;
    using Credits;

    public class CreditsScreen : MenuBase
    {
        #region Member Variables

        /// <summary>
        /// One row per entry. The count also drives the font height through TextHelper.
        /// </summary>
        private List<string> _WordAssembly;
        /// <summary>
        /// Home position of each DisplayCharacters entry, index for index.
        /// </summary>
        private List<Vector2> _DisplayCharacterOriginalPositions;
        private BaseGameController _Controller;
        /// <summary>
        /// Layout values in pixels: total height for all rows, the gap between rows and the Y of
        /// the first row. They are swapped per orientation.
        /// </summary>
        private int _VerticalSpace;
        private int _VerticalLineGap;
        private float _VerticalStartingHeight;
        /// <summary>
        /// Set once the glyphs are built and cleared by DisposeWordCharacters, so a new build only
        /// runs after the old glyphs are gone.
        /// </summary>
        private bool _InitialSetupDone;
        private bool _LastInPortraitMode;
        /// <summary>
        /// Forces a rebuild on the next CalculateRotatedPositions even without an orientation
        /// change. Remove sets it again.
        /// </summary>
        private bool _FirstRecalculate;

        #endregion

        #region Properties

        /// <summary>
        /// Glyph images in line order, shared with the controller. This screen is the one that
        /// disposes them.
        /// </summary>
        public List<ImageComponent> DisplayCharacters
        {
            get;
            private set;
        }

        #endregion

        #region Methods (Setup and Transition)

        /// <summary>
        /// The base call sets a 1920 by 1080 layout. Glyphs are not built until
        /// CalculateRotatedPositions runs.
        /// </summary>
        public CreditsScreen(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Credits Screen", 1920, 1080, true)
        {
            _WordAssembly = new List<string> {
                "Alex Morgan - Head Code Monkey",
                "Ben Carter - Lead Code Monkey",
                "Chris Dalton - The Punny Code Monkey",
                "Drew Ellison - Simian Code Assistant",
                "Evan Fischer - Insert Monkey Joke",
                "Frank Gibson - QA Tester",
                "Greg Holland - QA Tester",
                "Ian Jensen - Development Manager"
                };

            // Landscape defaults, the same values CalculateRotatedPositions sets for landscape.
            _VerticalSpace = 450;
            _VerticalLineGap = 18;
            _VerticalStartingHeight = 300;
            _FirstRecalculate = true;

            DisplayCharacters = new List<ImageComponent>();

            MenuBackgroundColor = CustomColors.Background_Light;
            _CustomExitLogic = true;

            GameInterface.MainMenuHeader.SetMenuHeader(Name);

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
        }

        /// <summary>
        /// Rebuilds only when needed, because a rebuild reloads the font, re-rasterises every
        /// character and replaces the controller.
        /// </summary>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            _InPortraitMode = _PortraitMode;

            if (_FirstRecalculate || _LastInPortraitMode != _InPortraitMode)
            {
                _FirstRecalculate = false;

                CleanUpCreditsScreen();

                // FontHeight becomes (space - gap * (lines - 1)) / lines. With 8 lines, portrait
                // gives (340 - 126) / 8 = 26 and landscape gives (450 - 126) / 8 = 40, after
                // integer division.
                if (_InPortraitMode)
                {
                    _VerticalSpace = 340;
                    _VerticalLineGap = 18;
                    _VerticalStartingHeight = 400;
                }
                else
                {
                    _VerticalSpace = 450;
                    _VerticalLineGap = 18;
                    _VerticalStartingHeight = 300;
                }
                
                // Both clears must come first. IntializeFontAndSizing ignores calls while it is
                // initialised, and cached glyph textures would keep the old size.
                TextHelper.CleanupFontsAndTypeFaces();
                TextHelper.CleanUpTextures();
                TextHelper.IntializeFontAndSizing(_WordAssembly.Count, _VerticalSpace, _VerticalLineGap);

                SetUpInitialCreditsScreenCharacters();

                if (_Controller != null)
                {
                    _Controller.Dispose();
                }

                // The new controller gets the same list objects, so the glyphs it hides are the
                // ones this screen later repositions or disposes.
                _Controller = new Centipede.CentipedeGameController(this, _ContentManager, _WordAssembly, DisplayCharacters);
                _Controller.AddComponent();
                _Controller.Visible = true;
                _Controller.InPortraitMode = InPortraitMode;
            }

            // Stored after the check so the next call rebuilds only on a real orientation change.
            _LastInPortraitMode = _InPortraitMode;

            base.CalculateRotatedPositions(_PortraitMode, force);
        }


        
        /// <summary>
        /// Detaches and disposes the controller first, then removes and disposes the glyphs.
        /// </summary>
        private void CleanUpCreditsScreen()
        {
            if (_Controller != null)
            {
                _Controller.RemoveComponent();
                _Controller.Dispose();
                _Controller = null;
            }

            DisposeWordCharacters();
        }

        /// <summary>
        /// Detaches without disposing. The rebuild flag makes the next layout pass build fresh
        /// glyphs and a new controller.
        /// </summary>
        public override void Remove()
        {
            _FirstRecalculate = true;
            
            _Controller.RemoveComponent();

            if (DisplayCharacters != null && DisplayCharacters.Any())
            {
                foreach (ImageComponent image in DisplayCharacters)
                {
                    image.RemoveComponent();
                }
            }

            base.Remove();
        }

        private void SetUpInitialCreditsScreenCharacters()
        {
            if (!_InitialSetupDone)
            {
                int screenWidth = 1920;
                if (InPortraitMode)
                {
                    screenWidth = 1080;
                }

                if (_DisplayCharacterOriginalPositions != null)
                {
                    _DisplayCharacterOriginalPositions.Clear();
                }
                _DisplayCharacterOriginalPositions = new List<Vector2>();

                DisposeWordCharacters();

                List<Texture2D>[] Textures = new List<Texture2D>[_WordAssembly.Count];
                int[] widthsOfTextures = new int[_WordAssembly.Count];

                int i = 0;
                int maxWidth = 0;
                foreach (string s in _WordAssembly)
                {
                    // Get me the textures and the width of the string.
                    int widthOfTextureString = 0;
                    // Characters are cached in TextHelper, so repeated letters share one texture.
                    Textures[i] = TextHelper.GetTexturesForString(_Engine, s, out widthOfTextureString);
                    widthsOfTextures[i] = widthOfTextureString;

                    if (widthOfTextureString > maxWidth)
                        maxWidth = widthOfTextureString;
               
                    // Go up one for the next string.
                    i++;
                }

                // Start rendering them in order.
                i = 0;
                float currentY = _VerticalStartingHeight;
                float currentX = 0;

                for (i = 0; i < Textures.Length; ++i)
                {
                    int width = widthsOfTextures[i];

                    currentX = (screenWidth / 2) - (width / 2);

                    int maxHeight = 0;
                    foreach (Texture2D texture in Textures[i])
                    {
                        // Create our image.
                        ImageComponent component = new ImageComponent(this, _ContentManager, this);
                        component.Visible = true;
                        component.Read(texture);
                        component.Width = texture.Width;
                        component.Height = texture.Height;
                        component.LockAspectRatio = false;
                        component.Position = new Vector2(currentX, currentY);
                        // Every glyph starts black and fades in. The home position recorded next
                        // is where RepositionCreditsCharacters returns it.
                        component.ScreenComponentColor = Color.Black;

                        // Do a quick fade here.
                        component.TransHelper.FadeIn(_Engine.CurrentGameTime, 255, 2000);

                        // Save it.
                        DisplayCharacters.Add(component);
                        _DisplayCharacterOriginalPositions.Add(component.Position);

                        // Increment our width count.
                        currentX += texture.Width;

                        // Set our max height.
                        if (texture.Height > maxHeight)
                            maxHeight = texture.Height;
                    }

                    currentY += maxHeight + 10;
                }

                _InitialSetupDone = true;
            }
        }

        /// <summary>
        /// Runs only when the glyph and position lists are non-empty and the same length, so a
        /// partly built layout is left alone. Each glyph is made visible, spring-slid back to its
        /// stored home and faded in again.
        /// </summary>
        private void RepositionCreditsCharacters()
        {
            if (DisplayCharacters != null && DisplayCharacters.Any()
                && _DisplayCharacterOriginalPositions != null && _DisplayCharacterOriginalPositions.Any() && DisplayCharacters.Count == _DisplayCharacterOriginalPositions.Count)
            {
                for (int i = 0; i < DisplayCharacters.Count; ++i)
                {
                    if (DisplayCharacters[i] != null)
                    {
                        DisplayCharacters[i].Visible = true;
                        DisplayCharacters[i].TransHelper.SlideWindow(_Engine.CurrentGameTime, _DisplayCharacterOriginalPositions[i], DisplayCharacters[i].Width, DisplayCharacters[i].Height,
                                                                     1000, true, AnimationTypes.Spring);
                        DisplayCharacters[i].TransHelper.FadeIn(_Engine.CurrentGameTime, 255, 1000);
                    }
                }
            }
        }

        #endregion

        #region Overrides

        public override void Update(GameTime gameTime)
        {
            if (_Controller != null)
            {
                // The flag is cleared before ResetGame, so the reset and slide-back happen once
                // per finished game.
                if (_Controller.GameDone)
                {
                    _Controller.GameDone = false;
                    _Controller.ResetGame();

                    RepositionCreditsCharacters();
                }
            }

            base.Update(gameTime);
        }

        public override void Dispose()
        {
            if (_Controller != null)
            {
                _Controller.Dispose();
            }

            DisposeWordCharacters();

            base.Dispose();
        }
        #endregion
        #region Overridden Methods


        public override void OnBackButtonClicked()
        {
            base.OnBackButtonClicked();
        }

        #endregion

        #region Methods (Private)

        /// <summary>
        /// Clearing _InitialSetupDone lets the next SetUpInitialCreditsScreenCharacters rebuild.
        /// The list is emptied rather than replaced because the controller holds the same list
        /// object.
        /// </summary>
        private void DisposeWordCharacters()
        {
            _InitialSetupDone = false;
            if (DisplayCharacters != null)
            {
                foreach (ImageComponent image in DisplayCharacters)
                {
                    image.RemoveComponent();
                    image.Dispose();
                }
                DisplayCharacters.Clear();
            }
        }
        
        #endregion
    }
}
