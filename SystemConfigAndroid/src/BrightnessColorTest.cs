/*
 * Paints a black full-screen backdrop. Below the main menu header it draws a row of eight 600 px
 * tall colour bars, and directly beneath them a 200 px tall strip of sixteen gray steps. Each bar
 * and step is the one white texture stretched to its rectangle and tinted. Widths come from the
 * screen width, so the pattern fits both landscape and portrait.
 */
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SystemConfig
{
    /// <summary>
    /// Show 8 color bars and a 16 step gray gradient on a black screen
    /// to check brightness and colors
    /// </summary>
    public class BrightnessColorTest : MenuBase
    {
        private Texture2D _WhiteSquare;

        public BrightnessColorTest(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel) :
            base(serviceContainer, parentScreen, contentManager, panel, "LCD Test", 1920, 1080, true)
        {
            _WhiteSquare = _ContentManager.Load<Texture2D>(this, "White Square.xnb");

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
            _DrawBackgroundInMenuBase = false;
        }

        public override void Draw(out System.Collections.Generic.SortedList<float, IDrawingObject> doNotBlendList, ComponentType renderType = ComponentType.All)
        {
            doNotBlendList = null;
            BeginDraw();

            // Covers the whole menu area in black, since the base background is switched off in
            // the constructor.
            _Engine.DrawRectObject(Panel, Vector2.Zero, this.Width, this.Height, Color.Black, 0.0f, Vector2.Zero, Vector2.One, 0.99f);
            DrawTestPattern();

            EndDraw();
            base.Draw(out doNotBlendList, renderType);
        }

        private void DrawTestPattern()
        {
            Color[] colors = new Color[8] {new Color(255, 255, 255), new Color(255, 255, 0), new Color(0, 255, 255), new Color(0, 255, 0),
                                           new Color(255, 0, 255), new Color(255, 0, 0), new Color(0, 0, 255), new Color(0, 0, 0)};

            int width = 1920;

            if (_InPortraitMode)
            {
                width = 1080;
            }

            Rectangle r;

            // Draw the 8 bars
            r.Width = width / 8;
            // Bar width is width / 8, which is 240 px in landscape and 135 px in portrait, so the
            // eight bars span the full width exactly.
            r.Height = 600;
            // Bars start just under the header, whose height depends on orientation.
            r.Y = (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y;

            for (int i = 0; i < 8; i++)
            {
                r.X = i * r.Width;
                Vector2 pos = new Vector2((float)r.X, (float)r.Y);
                Vector2 scale = new Vector2((float)r.Width / (float)_WhiteSquare.Width, (float)r.Height / (float)_WhiteSquare.Height);
                _Engine.DrawSpriteObject(this.Panel, _WhiteSquare, pos, null, colors[i], 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
            }

            Rectangle rGradient;
            // Integer division gives 120 px per step in landscape and 67 px in portrait, where the
            // sixteen steps cover 1072 of the 1080 px.
            rGradient.Width = width / 16;
            rGradient.Height = 200;
            rGradient.Y = r.Y + 600;

            Color cGradient = new Color();
            cGradient.A = 255;

            for (int i = 0; i < 16; i++)
            {
                rGradient.X = i * rGradient.Width;
                // Gray level (i + 1) * 16 - 1 runs 15, 31, up to 255, so the steps rise evenly to
                // full white and none is pure black. The largest value is 255, so the byte cast
                // always holds it.
                cGradient.R = (byte)(((i + 1) * 16) - 1);
                cGradient.G = cGradient.R;
                cGradient.B = cGradient.R;

                Vector2 pos = new Vector2((float)rGradient.X, (float)rGradient.Y);
                Vector2 scale = new Vector2((float)rGradient.Width / (float)_WhiteSquare.Width, (float)rGradient.Height / (float)_WhiteSquare.Height);
                _Engine.DrawSpriteObject(this.Panel, _WhiteSquare, pos, null, cGradient, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
            }
        }
    }
}
