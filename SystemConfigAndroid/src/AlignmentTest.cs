/*
 * Draws a full-screen alignment pattern: a black fill, then 2 px white vertical and horizontal
 * lines every 32 px, plus a final line on the last pixel column and row so both far edges are
 * marked. Every shape is the one white texture, loaded in the constructor, stretched and tinted.
 * Draw wraps the pattern between BeginDraw and EndDraw before handing off to the base draw.
 */
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SystemConfig
{
    /// <summary>
    /// Show a black screen with a white 32px grid and border
    /// to allow better alignment
    /// </summary>
    public class AlignmentTest : MenuBase
    {
        private Texture2D _WhiteSquare;

        public AlignmentTest(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel) :
            base(serviceContainer, parentScreen, contentManager, panel, "Alignment Test", 1920, 1080, true)
        {
            _WhiteSquare = _ContentManager.Load<Texture2D>(this, "White Square.xnb");

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
            // Turned off because DrawAlignmentPattern paints its own black fill over the whole
            // area.
            _DrawBackgroundInMenuBase = false;
        }

        public override void Draw(out System.Collections.Generic.SortedList<float, IDrawingObject> doNotBlendList, ComponentType renderType = ComponentType.All)
        {
            doNotBlendList = null;
            BeginDraw();

            DrawAlignmentPattern();

            EndDraw();
            base.Draw(out doNotBlendList, renderType);
        }

        private void DrawAlignmentPattern()
        {
            Rectangle r, square, row;

            int width = 1920;
            int height = 1080;

            // Portrait swaps the dimensions, so the grid covers 1080 wide by 1920 tall.
            if (_InPortraitMode)
            {
                width = 1080;
                height = 1920;
            }

            r.X = r.Y = 0;
            r.Width = width;
            r.Height = height;

            square.Width = 1;
            square.Height = height;
            square.Y = 0;

            row.Height = 1;
            row.Width = width;
            row.X = 0;

            //Width of screen
            Vector2 scale = new Vector2((float)r.Width / (float)_WhiteSquare.Width, (float)r.Height / (float)_WhiteSquare.Height);
            // Dividing the target size by the texture size gives the stretch factor, so the
            // texture, tinted black, covers the full width and height.
            _Engine.DrawSpriteObject(Panel, _WhiteSquare, Vector2.Zero, null, Color.Black, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.51f);

            // The horizontal factor stretches the texture to 2 px and the vertical factor to the
            // full height, so each draw gives one vertical line.
            scale = new Vector2(2f / (float)_WhiteSquare.Width, (float)square.Height / (float)_WhiteSquare.Height);

            // Draw out columns
            int total = 0;

            while (true)
            {
                square.X = total * 32;
                // Landscape case: lines go at X = 0, 32, up to 1888 (60 lines). At total 60, X is
                // 1920, so one more line goes at 1919 and the loop ends.
                if (square.X >= width)
                {
                    // Draw last line at end
                    square.X = width - 1;
                    _Engine.DrawSpriteObject(Panel, _WhiteSquare, new Vector2((float)square.X, (float)0), null, Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
                    break;
                }

                _Engine.DrawSpriteObject(Panel, _WhiteSquare, new Vector2((float)square.X, (float)0), null, Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
                total += 1;
            }

            scale = new Vector2((float)row.Width / (float)_WhiteSquare.Width, 2f / (float)_WhiteSquare.Height);

            // Draw out rows
            total = 0;

            while (true)
            {
                row.Y = total * 32;
                // 1080 is not a multiple of 32, so rows go at 0 to 1056 (34 rows). Y = 1088 then
                // overshoots, and the closing row is drawn at 1079.
                if (row.Y >= height)
                {
                    // Draw last line at end
                    row.Y = height - 1;
                    _Engine.DrawSpriteObject(Panel, _WhiteSquare, new Vector2((float)0, (float)row.Y), null, Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
                    break;
                }

                _Engine.DrawSpriteObject(Panel, _WhiteSquare, new Vector2((float)0, (float)row.Y), null, Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
                total += 1;
            }
        }
    }
}
