/*
 * Runs an LCD panel test screen with a Back button and three test buttons: a brightness and color
 * pattern, an alignment grid and a touch trail. Input moves focus with the D-pad and picks a test
 * with A or a touch release, which sets _SelectionMade and _SelectedButton. Draw reads those two
 * fields each frame to decide which pattern to render. While a test runs, its three buttons are
 * taken out of the component list, and they are re-added when Back or A ends the test. The touch
 * test keeps a fixed array of trail entries that UpdateTouchCircleTest shifts each frame and
 * DrawTouchCircleTest renders.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization.Json;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Component;


namespace SystemConfig
{
    public class LCDDisplaysTest : MenuBase
    {

        /// <summary>
        /// Values double as indexes into Btns, and TOTAL_BUTTONS is the count (4) used to size the
        /// array and to wrap focus; loops that start at 1 skip Back and touch only the three test
        /// buttons.
        /// </summary>
        private enum TestButtons
        {
            Back=0,
            BrightnessColor,
            Alignment,
            TouchScreenXY,
            TOTAL_BUTTONS
        }

        private OnScreenButton[] Btns = new OnScreenButton[(int)TestButtons.TOTAL_BUTTONS];
        /// <summary>
        /// Shared top edge of the three test buttons along the bottom row; with their 128-pixel
        /// height they end at 1070, inside the 1080 height passed to the base constructor.
        /// </summary>
        private const int Y_BUTTON_POS = 942;
        /// <summary>
        /// Drawn at the foot of the brightness and alignment patterns; its measured size feeds
        /// _TPTOrigin and _TPTScale, so changing the text changes both.
        /// </summary>
        private string _TestPatternText = "Press \"Back\" Button To Exit";

        private Texture2D _WhiteSquare = null;
        private Texture2D _TouchCircle = null;

        /// <summary>
        /// Half the measured text size, used as the draw origin so the text is centered on its draw
        /// position.
        /// </summary>
        private Vector2 _TPTOrigin;
        private float _TPTScale;

        const int MAX_TRAIL_CIRCLES = 120;
        /// <summary>
        /// Phase for the pulsing circle in DrawTouchCalibrateTest, kept in 0..PULSE_MAX-1 so one
        /// wrap equals one full sine period.
        /// </summary>
        private int _PulseCounter = 0;
        const int PULSE_MAX = 360;

        private enum TouchPos
        {
            TPLL = 0,
            TPUR
        }
        /// <summary>
        /// Which target the calibration sequence is waiting on, lower left first and then upper
        /// right; Input resets it to TPLL whenever a test starts.
        /// </summary>
        private TouchPos _TouchPos;

        // Contains Position, Scale, and Alpha for circles drawn on touchscreen test
        private CircleTrail[] _CircleTrailArray;
        /// <summary>
        /// A value type, so assigning one array element to another copies all three fields, which
        /// the trail shift in UpdateTouchCircleTest relies on.
        /// </summary>
        private struct CircleTrail
        {
            public Vector2 Position;
            public byte Alpha;
            public float Scale;
        }


        public LCDDisplaysTest ( IPluginServices serviceContainer,
                                 IGameScreen parentScreen,
                                 IMCPContentMgr contentManager,
                                 PanelScaler panel)
            : base (serviceContainer, parentScreen, contentManager, panel, "LCD Test", 1920, 1080, false)
        {
            _CircleTrailArray = new CircleTrail[MAX_TRAIL_CIRCLES];

            _TPTOrigin = ConsoleFont.MeasureString(_TestPatternText);
            _TPTOrigin /= 2;
            // The scale makes the string 960 pixels wide whatever the font: 3840 / (width * 4).
            // For a string measuring 480 pixels the scale is 2.
            _TPTScale = 3840f / (ConsoleFont.MeasureString(_TestPatternText).X * 4);

            // Every button uses this 230 by 128 size; the test buttons sit at x = 10, 250 and 490,
            // 240 apart, which leaves a 10-pixel gap between them.
            System.Drawing.Size bsize = new System.Drawing.Size(230, 128);

            // Back sits in the top-left corner and is the only button created with its focus
            // highlight on.
            Btns[(int)TestButtons.Back] = new OnScreenButton(this, _ContentManager, null, new Vector2(10, 10), bsize.Width, bsize.Height, _FontName, "Back", Color.FromNonPremultiplied(248, 151, 29, 255), ButtonBase.ButtonType.Radio, ButtonBase.OSButtonState.On, Keys.Back);
            // AddComponent(this) registers each button under this menu; Input removes and re-adds
            // the three test buttons as tests start and end, while Back stays registered
            // throughout.
            Btns[(int)TestButtons.Back].AddComponent(this);
            Btns[(int)TestButtons.Back].FocusHighlight = true;

            Btns[(int)TestButtons.BrightnessColor] = new OnScreenButton(this, _ContentManager, null, new Vector2(10, Y_BUTTON_POS), bsize.Width, bsize.Height, _FontName, "Brightness/\nColor Test", Color.FromNonPremultiplied(0, 167, 207, 255), ButtonBase.ButtonType.Radio, ButtonBase.OSButtonState.On, Keys.B);
            Btns[(int)TestButtons.BrightnessColor].AddComponent(this);
            Btns[(int)TestButtons.BrightnessColor].FocusHighlight = false;

            Btns[(int)TestButtons.Alignment] = new OnScreenButton(this, _ContentManager, null, new Vector2(250, Y_BUTTON_POS), bsize.Width, bsize.Height, _FontName, "Alignment\n  Test", Color.FromNonPremultiplied(0, 167, 207, 255), ButtonBase.ButtonType.Radio, ButtonBase.OSButtonState.On, Keys.A);
            Btns[(int)TestButtons.Alignment].AddComponent(this);
            Btns[(int)TestButtons.Alignment].FocusHighlight = false;

            Btns[(int)TestButtons.TouchScreenXY] = new OnScreenButton(this, _ContentManager, null, new Vector2(490, Y_BUTTON_POS), bsize.Width, bsize.Height, _FontName, "Touchscreen\n XY Test", Color.FromNonPremultiplied(0, 167, 207, 255), ButtonBase.ButtonType.Radio, ButtonBase.OSButtonState.On, Keys.A);
            Btns[(int)TestButtons.TouchScreenXY].AddComponent(this);
            Btns[(int)TestButtons.TouchScreenXY].FocusHighlight = false;

            // Both textures are loaded once here and reused by every draw method.
            _WhiteSquare = _ContentManager.Load<Texture2D> (this, "White Square.xnb");
            _TouchCircle = _ContentManager.Load<Texture2D> (this, "Touch Circle.xnb");

            /////////////////////////////////////////////////////////////////
            for (int i = 0; i < MAX_TRAIL_CIRCLES; ++i)
            {
                // Every trail entry starts with zero alpha at full scale, so the trail carries no
                // opacity until the first touch.
                _CircleTrailArray[i].Scale = 1.0f;
                _CircleTrailArray[i].Alpha = 0;
            }

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
            _DrawBackgroundInMenuBase = false;
        }


        /// <summary>
        /// Works in two modes keyed by _SelectionMade: in menu mode the D-pad, A and touch releases
        /// choose a test or exit, and in test mode each test watches for its own end condition.
        /// base.Input runs last in both modes.
        /// </summary>
        public override void Input()
        {
            if (_SelectionMade == false)
            {
                // Right wraps forward with modulo: from TouchScreenXY (3), 4 % 4 gives Back (0).
                // The old button loses its highlight before the index moves, so only one button is
                // highlighted.
                if (_Engine.InputMgr.IsNewButtonPress (Buttons.DPadRight))       // Func            
                {
                    Btns[_SelectedButton].FocusHighlight = false;
                    _SelectedButton++;
                    _SelectedButton %= (int)TestButtons.TOTAL_BUTTONS;
                    Btns[_SelectedButton].FocusHighlight = true;
                }

                if (_Engine.InputMgr.IsNewButtonPress (Buttons.DPadLeft))      // Set           
                {
                    Btns[_SelectedButton].FocusHighlight = false;
                    // Left wraps backward by hand because -1 % 4 stays negative in C#; from Back
                    // (0) it goes to TouchScreenXY (3).
                    _SelectedButton--;
                    if (_SelectedButton < 0)
                        _SelectedButton = (int)TestButtons.TOTAL_BUTTONS - 1;
                    Btns[_SelectedButton].FocusHighlight = true;
                }

                if(_Engine.InputMgr.IsNewButtonPress(Buttons.A))      // S
                {
                    _SelectionMade = true;

                    // A on Back leaves the screen, and _SelectionMade is cleared again right after
                    // being set so no test counts as running.
                    if (_SelectedButton == (int)TestButtons.Back)
                    {
                        Exited = true;
                        _SelectionMade = false;
                        Remove();
                    }
                    else
                    {
                        // Starting a test resets the calibration target, then unhighlights the
                        // three test buttons and removes them from the component list, so only
                        // Back stays registered during the test.
                        _TouchPos = TouchPos.TPLL;
                        _SelectionMade = true;
                        for (var i = 1; i < (int)TestButtons.TOTAL_BUTTONS; ++i)
                        {
                            Btns[i].FocusHighlight = false;
                            Btns[i].RemoveComponent();
                        }
                    }
                }
                // Touch path: a released Back button exits the same way as A on Back; otherwise a
                // released test button becomes _SelectedButton and starts its test just like the A
                // path.
                if (Btns[(int)TestButtons.Back].ReleaseTrigger)
                {
                    Exited = true;
                    _SelectionMade = false;
                    Remove();
                }
                else
                { 
                    for (int i = 1; i < (int)TestButtons.TOTAL_BUTTONS; ++i)
                    {
                        if (Btns[i].ReleaseTrigger)
                        {
                            _TouchPos = TouchPos.TPLL;
                            _SelectedButton = i;
                            _SelectionMade = true;
                            for (var j = 1; j < (int)TestButtons.TOTAL_BUTTONS; ++j)
                            {
                                Btns[j].FocusHighlight = false;
                                Btns[j].RemoveComponent();
                            }
                        }
                    }
                }
            }
            else
            {
                // Selection has been made, so check for reset of main menu...
                Btns[(int)TestButtons.Back].FocusHighlight = true;

                // Back stays highlighted during any test. The two static patterns end on a Back
                // release or on A, and both paths restore menu mode with focus on Back and re-add
                // the three test buttons.
                switch(_SelectedButton)
                {
                    case (int)TestButtons.BrightnessColor:
                        if (Btns[(int)TestButtons.Back].ReleaseTrigger)
                        {
                            _SelectionMade = false;
                            _SelectedButton = (int)TestButtons.Back;
                            for (var j = 1; j < (int)TestButtons.TOTAL_BUTTONS; ++j)
                            {
                                Btns[j].AddComponent(this);
                            }
                        }
                        if (_Engine.InputMgr.IsNewButtonPress (Buttons.A))
                        {
                            _SelectionMade = false;
                            _SelectedButton = (int)TestButtons.Back;
                            for (var j = 1; j < (int)TestButtons.TOTAL_BUTTONS; ++j)
                            {
                                Btns[j].AddComponent(this);
                            }
                        }
                        break;
                    case (int)TestButtons.Alignment:
                        if (Btns[(int)TestButtons.Back].ReleaseTrigger)
                        {
                            _SelectionMade = false;
                            _SelectedButton = (int)TestButtons.Back;
                            for (var j = 1; j < (int)TestButtons.TOTAL_BUTTONS; ++j)
                            {
                                Btns[j].AddComponent(this);
                            }
                        }
                        if (_Engine.InputMgr.IsNewButtonPress (Buttons.A))
                        {
                            _SelectionMade = false;
                            _SelectedButton = (int)TestButtons.Back;
                            for (var j = 1; j < (int)TestButtons.TOTAL_BUTTONS; ++j)
                            {
                                Btns[j].AddComponent(this);
                            }
                        }
                        break;
                    case (int)TestButtons.TouchScreenXY:
                        // UpdateTouchCircleTest runs on every Input call while this test is
                        // active. It advances the trail and returns nonzero once the user asks to
                        // leave, which triggers the same restore as the other tests.
                        if(UpdateTouchCircleTest() != 0)
                        {
                            _SelectionMade = false;
                            _SelectedButton = (int)TestButtons.Back;
                            for (var j = 1; j < (int)TestButtons.TOTAL_BUTTONS; ++j)
                            {
                                Btns[j].AddComponent(this);
                            }
                        }
                        break;
                }
            }
            base.Input();
        }


        /// <summary>
        /// Renders the active test between BeginDraw and EndDraw, then calls base Draw.
        /// doNotBlendList is set to null first because an out parameter must be assigned; the base
        /// call assigns it again.
        /// </summary>
        public override void Draw (out SortedList<float, IDrawingObject> doNotBlendList, ComponentType renderType = ComponentType.Both)
        {
            doNotBlendList = null;

            BeginDraw(true);
            if (_SelectionMade == true)
            {
                switch (_SelectedButton)
                {
                    case (int)TestButtons.BrightnessColor:
                        DrawTestPattern();
                        break;
                    case (int)TestButtons.Alignment:
                        DrawAlignmentPattern();
                        break;
                    case (int)TestButtons.TouchScreenXY:
                        DrawTouchCircleTest();
                        break;
                    // A selection with no pattern of its own, such as Back, drops back to menu
                    // mode.
                    default:
                        _SelectionMade = false;
                        break;
                }
            }
            EndDraw();

            base.Draw (out doNotBlendList, renderType);
        }

    
        // Brightness and Color Test:
        private void DrawTestPattern()
        {

            // Draws eight color bars, each a white-square texture scaled to a Width/8 by 600
            // rectangle starting at y = 200, then sixteen gray steps across the screen starting at
            // y = 600.
            int NUM_BLOCKS_HORIZ = 8;
            int NUM_BLOCKS_VERT = 2;

            Color[] colors = { new Color(255, 255, 255)   //Paints the screen White and Manu options
                         , new Color(255, 255, 00)  //Paints the screen yellow
                         , new Color(00, 255, 255)  //Paints the screen cyan
                         , new Color(00, 255, 00)   //Paints the screen green
                         , new Color(255, 00, 255)  //Paints the screen Pink
                         , new Color(255, 00, 00)   //Paints the screen red
                         , new Color(00, 00, 255)   //Paints the screen Blue
                         , new Color(0, 0, 0)          //Paints the screen black
                        };

            Rectangle RectColor = new Rectangle();
            RectColor.Width = GameInterface.Width / NUM_BLOCKS_HORIZ;
            RectColor.Height = 600;
            RectColor.Y = 200;

            for (int i = 0; i < NUM_BLOCKS_HORIZ; ++i)
            {
                RectColor.X = i * RectColor.Width;
                Vector2 rectPos = new Vector2 (RectColor.X, RectColor.Y);
                // The scale maps the texture onto the target rectangle whatever the texture size:
                // target width divided by texture width, and the same for height.
                Vector2 rectScale = new Vector2 ((float)RectColor.Width / _WhiteSquare.Width, (float)RectColor.Height / _WhiteSquare.Height);
                _Engine.DrawSpriteObject (Panel, _WhiteSquare, rectPos, null, colors [i], 0.0f, Vector2.Zero, rectScale, SpriteEffects.None, 0.50f);
            }

            Rectangle whiteRect = new Rectangle();
            // 8 * NUM_BLOCKS_VERT is 16, so the gray steps are Width/16 wide; with a width of 1280
            // each step is 80 pixels.
            whiteRect.Width = GameInterface.Width / (8 * NUM_BLOCKS_VERT);
            whiteRect.Height = 200;
            whiteRect.Y = 600;

            // new Color() starts all channels at 0; only alpha is fixed at 255, and the gray level
            // is written for each step.
            Color whiteColor = new Color();
            whiteColor.A = 255;

            for (int i = 0; i < NUM_BLOCKS_HORIZ * NUM_BLOCKS_VERT; ++i)
            {
                whiteRect.X = i * whiteRect.Width;
                // The gray level (i + 1) * 256 / 16 - 1 rises in steps of 16: i = 0 gives 15, i =
                // 1 gives 31, and i = 15 gives 255, so the last step is full white.
                whiteColor.R = (byte)(((i + 1) * 256 / (NUM_BLOCKS_HORIZ * NUM_BLOCKS_VERT)) - 1);
                whiteColor.G = whiteColor.R;
                whiteColor.B = whiteColor.R;
                Vector2 rectPos = new Vector2 (whiteRect.X, whiteRect.Y);
                Vector2 rectScale = new Vector2 ((float)whiteRect.Width / _WhiteSquare.Width, (float)whiteRect.Height / _WhiteSquare.Height);
                _Engine.DrawSpriteObject (Panel, _WhiteSquare, rectPos, null, whiteColor, 0.0f, Vector2.Zero, rectScale, SpriteEffects.None, 0.50f);

            }

            // The text is centered on (640, 850) through _TPTOrigin and scaled by _TPTScale.
            Vector2 textOrigins = new Vector2 (640, 850);
            _Engine.DrawStringObject (Panel, ConsoleFont, _TestPatternText, textOrigins, Color.Navy, 0.0f, _TPTOrigin, new Vector2 (_TPTScale), SpriteEffects.None, 0.0f, null, false, true);

        }

        // Alignment Test:
        private void DrawAlignmentPattern()
        {
            // Fills the screen black at layer depth 0.51, then lays white lines every 32 pixels in
            // both directions at depth 0.50. One extra line goes on the last pixel column and row
            // so the edges are marked.
            Rectangle whole = new Rectangle();
            whole.X = 0;
            whole.Y = 0;
            whole.Width = GameInterface.Width;
            whole.Height = GameInterface.Height;

            Rectangle vertLines = new Rectangle();
            vertLines.Width = 1;
            vertLines.Height = GameInterface.Height;
            vertLines.Y = 0;

            Rectangle horizLines = new Rectangle();
            horizLines.Height = 1;
            horizLines.Width = GameInterface.Width;
            horizLines.X = 0;

            // Paint Black Background
            Vector2 rectScale = new Vector2 ((float)whole.Width / _WhiteSquare.Width, (float)whole.Height / _WhiteSquare.Height);
            _Engine.DrawSpriteObject (Panel, _WhiteSquare, Vector2.Zero, null, Color.Black, 0.0f, Vector2.Zero, rectScale, SpriteEffects.None, 0.51f);
            // Each vertical line is 2 pixels wide, because the x scale stretches the texture to 2
            // pixels rather than to vertLines.Width.
            rectScale = new Vector2 (2f / _WhiteSquare.Width, (float)vertLines.Height / _WhiteSquare.Height);

            // The loop condition reads X from the previous pass, so the first step that reaches
            // the width draws the edge line at Width - 1 and then breaks. With a width of 1280, i
            // = 40 gives 1280, so the last line lands at 1279.
            for (int i = 0; vertLines.X < GameInterface.Width; ++i )
            {
                vertLines.X = i * 32; // spacing
                if (vertLines.X >= GameInterface.Width)
                {
                    vertLines.X = GameInterface.Width - 1;
                    _Engine.DrawSpriteObject (Panel, _WhiteSquare, new Vector2 (vertLines.X, 0), null, Color.White, 0.0f, Vector2.Zero, rectScale, SpriteEffects.None, 0.50f);
                    break;
                }
                else
                {
                    _Engine.DrawSpriteObject (Panel, _WhiteSquare, new Vector2 (vertLines.X, 0), null, Color.White, 0.0f, Vector2.Zero, rectScale, SpriteEffects.None, 0.50f);
                }
            }
                
            rectScale = new Vector2 ((float)horizLines.Width / _WhiteSquare.Width, 2f / _WhiteSquare.Height);
            // Horizontal lines use the same scheme: with a height of 720, lines fall at 0, 32,
            // ..., 704, and i = 23 gives 736, so the last line is drawn at 719.
            for (int i = 0; horizLines.Y < GameInterface.Height; ++i)
            {
                horizLines.Y = i * 32;
                if (horizLines.Y >= GameInterface.Height)
                {
                    horizLines.Y = GameInterface.Height - 1;
                    _Engine.DrawSpriteObject (Panel, _WhiteSquare, new Vector2 (0, horizLines.Y), null, Color.White, 0.0f, Vector2.Zero, rectScale, SpriteEffects.None, 0.50f);
                    break;
                }
                else
                    _Engine.DrawSpriteObject (Panel, _WhiteSquare, new Vector2 (0, horizLines.Y), null, Color.White, 0.0f, Vector2.Zero, rectScale, SpriteEffects.None, 0.50f);
            }

            Vector2 textOrigins = new Vector2 (640, 850);
            _Engine.DrawStringObject (Panel, ConsoleFont, _TestPatternText, textOrigins, Color.Cyan, 0.0f, _TPTOrigin, new Vector2 (_TPTScale), SpriteEffects.None, 0.0f, null, false, true);

        }

        // Touch Circle Test:
        private void DrawTouchCircleTest()
        {
            // Draws each trail entry as a dark gray touch circle with that entry's alpha and
            // scale, centered on its position through the half-size origin. The instructions
            // follow at (640, 400) at 0.3 scale.
            int i;
            Rectangle sourceRectTCT = new Rectangle (0, 0, _TouchCircle.Width, _TouchCircle.Height);
            Vector2 origin = new Vector2 (sourceRectTCT.Width / 2, sourceRectTCT.Height / 2);
            string exitText = "Draw on Screen. Press \"Back\" button to exit.";
            Vector2 textOrigins = ConsoleFont.MeasureString (exitText);
            textOrigins *= 0.5f;
            Vector2 textPos = new Vector2 (640, 400);
            // Walking from the oldest entry (119) to the newest (0) submits the newest circle
            // last.
            for (i = MAX_TRAIL_CIRCLES - 1; i > -1; --i)
            {
                Color thisColor = Color.DarkGray;
                thisColor.A = _CircleTrailArray[i].Alpha;
                _Engine.DrawSpriteObject (Panel, _TouchCircle, _CircleTrailArray[i].Position, sourceRectTCT, thisColor, 0, origin, new Vector2 (_CircleTrailArray[i].Scale), SpriteEffects.None, 0.0f);
            }

            _Engine.DrawStringObject (Panel, ConsoleFont, exitText, textPos, Color.White, 0.0f, textOrigins, new Vector2 (0.3f), SpriteEffects.None, 0.0f, null, false, true);
        }


        /// <summary>
        /// Returns 1 when the user leaves the test with A or a Back release, after making the test
        /// buttons visible again. Otherwise it returns 0 and advances the trail by one step from
        /// the current mouse state.
        /// </summary>
        private int UpdateTouchCircleTest()
        {
            int ret = 0;
            int i;


            if (_Engine.InputMgr.IsNewButtonPress (Buttons.A))
            {
                _SelectionMade = false;
                ret = 1;
                for(i=1; i<(int)TestButtons.TOTAL_BUTTONS; ++i)
                {
                    Btns[i].Visible = true;
                }
                return (ret);
            }

            if (Btns[(int)TestButtons.Back].ReleaseTrigger)
            {
                _SelectionMade = false;
                ret = 1;
                for (i = 1; i < (int)TestButtons.TOTAL_BUTTONS; ++i)
                {
                    Btns[i].Visible = true;
                }
                return (ret);
            }

            MouseState currentMouse = _Engine.InputMgr.GetCurrentMouseState (this);

            // A fresh press collapses the whole trail onto the touch point at full scale, so the
            // trail restarts at the new point.
            if (_Engine.InputMgr.IsNewLeftMousePress())
            {
                // Reset all dots:
                for (i = 0; i < MAX_TRAIL_CIRCLES; ++i)
                {
                    _CircleTrailArray[i].Position.X = currentMouse.X;
                    _CircleTrailArray[i].Position.Y = currentMouse.Y;
                    _CircleTrailArray[i].Alpha = (byte)(255.0f * (180.0f / (180.0f - (float)i)));
                    _CircleTrailArray[i].Scale = 1.0f;
                }
            }
            else
            {
                if (currentMouse.LeftButton == ButtonState.Pressed)
                {
                    // While the button is held, entries shift one slot toward the tail. The walk
                    // goes backward so each slot copies its predecessor before that one is
                    // overwritten, and each shifted entry loses 2 percent of its scale and alpha.
                    // One step turns a head at alpha 255 and scale 1 into alpha 249 (255 * 0.98 =
                    // 249.9, truncated by the byte cast) and scale 0.98.
                    for (i = MAX_TRAIL_CIRCLES-1; i > 0; --i)
                    {
                        _CircleTrailArray[i] = _CircleTrailArray[i - 1];
                        _CircleTrailArray[i].Scale *= 0.98f;
                        _CircleTrailArray[i].Alpha = (byte)(_CircleTrailArray[i].Alpha * 0.98f);
                        _CircleTrailArray[i].Position = _CircleTrailArray[i - 1].Position;
                    }
                    // The head always takes the current touch point at full opacity.
                    _CircleTrailArray[0].Scale = 1.0f;
                    _CircleTrailArray[0].Alpha = 255;
                    _CircleTrailArray[0].Position.X = currentMouse.X;
                    _CircleTrailArray[0].Position.Y = currentMouse.Y;
                }
                else
                {
                    // When the button is not pressed the trail keeps shifting, but the new head is
                    // transparent at (0, 0), so existing entries fade and leave through the tail
                    // within the next 119 updates.
                    for (i = MAX_TRAIL_CIRCLES-1; i > 0; --i)
                    {
                        _CircleTrailArray[i] = _CircleTrailArray[i - 1];
                        _CircleTrailArray[i].Scale *= 0.98f;
                        _CircleTrailArray[i].Alpha = (byte)(_CircleTrailArray[i].Alpha * 0.98f);
                        _CircleTrailArray[i].Position = _CircleTrailArray[i - 1].Position;
                    }
                    _CircleTrailArray[0].Scale = 1.0f;
                    _CircleTrailArray[0].Alpha = 0;
                    _CircleTrailArray[0].Position.X = 0;
                    _CircleTrailArray[0].Position.Y = 0;
                }
            }

            return (ret);
        }

        /// <summary>
        /// Draws a pulsing cyan target for the current _TouchPos step with its instruction text,
        /// then advances the pulse phase.
        /// </summary>
        private void DrawTouchCalibrateTest()
        {
            Vector2 location = new Vector2();
            Rectangle sourceRectTCT = new Rectangle (0, 0, _TouchCircle.Width, _TouchCircle.Height);
            Vector2 origin = new Vector2 (sourceRectTCT.Width / 2, sourceRectTCT.Height / 2);
            Vector2 dotScale = new Vector2 (0.7f, 0.7f);
            // pulse = 1 + 0.3 * sin(counter * π / 180), so PULSE_MAX (360) calls make one cycle.
            // It is 1.3 at counter 90 and 0.7 at 270, so after dotScale 0.7 the circle scale
            // ranges from 0.49 to 0.91.
            float pulse = 1.0F + (float)(Math.Sin ((double)((float)_PulseCounter / 180.0f * (float)Math.PI)) * 0.3);
            switch (_TouchPos)
            {
                case TouchPos.TPLL:
                    // The target's center sits 1.2 times its scaled radius from the left edge, at
                    // y = 800.
                    location = new Vector2 (origin.X * dotScale.X * 1.2f, 800);
                    string strLL = "Touch the Pulsing Circle in the Lower Left.\n     Press any machine button to abort.";
                    Vector2 textOrigins = ConsoleFont.MeasureString (strLL);
                    textOrigins *= 0.5f;
                    Vector2 textPos = new Vector2 (640, 400);
                    _Engine.DrawSpriteObject (Panel, _TouchCircle, location, sourceRectTCT, Color.Cyan, 0, origin, Vector2.Multiply (dotScale, pulse), SpriteEffects.None, 0.0f);

                    _Engine.DrawStringObject (Panel, ConsoleFont, strLL, textPos, Color.White, 0.0f, textOrigins, new Vector2 (0.3f), SpriteEffects.None, 0.0f, null, false, true);
                    break;
                case TouchPos.TPUR:
                    // Mirrors the lower-left inset: x is 1280 minus the same inset, and y is the
                    // same inset measured from the top.
                    location = new Vector2 (1280 - (origin.X * dotScale.X * 1.2f), origin.Y * dotScale.Y * 1.2f);
                    string strUR = "Touch the Pulsing Circle in the Upper Right.\n     Press any machine button to abort.";
                    textOrigins = ConsoleFont.MeasureString (strUR);
                    textOrigins *= 0.5f;
                    textPos = new Vector2 (640, 400);

                    _Engine.DrawSpriteObject (Panel, _TouchCircle, location, sourceRectTCT, Color.Cyan, 0, origin, Vector2.Multiply (dotScale, pulse), SpriteEffects.None, 0.0f);
                    _Engine.DrawStringObject (Panel, ConsoleFont, strUR, textPos, Color.White, 0.0f, textOrigins, new Vector2 (0.3f), SpriteEffects.None, 0.0f, null, false, true);
                    break;
            }
            // Update _PulseCounter
            _PulseCounter++;
            _PulseCounter %= PULSE_MAX;
        }


        /// <summary>
        /// Returns -1 on A, 1 when the upper-right target is touched, and 0 otherwise; a new press
        /// while on the lower-left target moves the sequence to the upper right. A press on the
        /// upper right in the same call as A returns 1, because the switch runs after the A check
        /// and overwrites ret.
        /// </summary>
        private int UpdateTouchCalibrateTest()
        {
            int ret = 0;

            if(_Engine.InputMgr.IsNewButtonPress(Buttons.A))
            {
                ret = -1;
            }

            switch ( _TouchPos)
            {
                case TouchPos.TPLL:
                    if (_Engine.InputMgr.IsNewLeftMousePress())
                        _TouchPos = TouchPos.TPUR;
                    break;
                case TouchPos.TPUR:
                    if (_Engine.InputMgr.IsNewLeftMousePress())
                        ret = 1;
                    break;
            }

            return (ret);
        }
    }
}
