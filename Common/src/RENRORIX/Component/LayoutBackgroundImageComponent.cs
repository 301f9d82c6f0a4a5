/*
 * Draws a background image, then draws the bottom strip of its texture again, pinned to the bottom
 * of the component, as a footer. The source strip is rebuilt whenever the texture or FooterHeight
 * changes, so Draw only reads the cached rectangle.
 */
namespace RENRORIX.Component
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using RENRORIX.Contracts;

    using System;

    public class LayoutBackgroundImageComponent : ImageComponent
    {
        /// <summary>
        /// Source rectangle of the footer strip within the texture; the 1x1 value set when there is
        /// no texture or no positive footer height tells Draw to skip the footer.
        /// </summary>
        private Rectangle _FooterRectangle;

        private int _FooterHeight;

        public LayoutBackgroundImageComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
        }

        /// <summary>
        /// Gets or sets how height of panel used for footer.
        /// </summary>
        public int FooterHeight
        {
            get
            {
                return _FooterHeight;
            }
            set
            {
                _FooterHeight = value;
                CreateFooterRect();
            }
        }

        protected override void SetTexture(Texture2D texture)
        {
            base.SetTexture(texture);

            CreateFooterRect();
        }

        private void CreateFooterRect()
        {
            if (_ImageTexture != null && _FooterHeight > 0)
            {
                int width = Width;

                width = width < _ImageTexture.Width ? width : _ImageTexture.Width;

                // For a 200x100 texture, Width 150 and FooterHeight 30, this gives (0, 70, 150,
                // 30): the bottom 30 rows, clipped to both widths.
                int height = _FooterHeight < _ImageTexture.Height ? _FooterHeight : _ImageTexture.Height;

                _FooterRectangle = new Rectangle(0, _ImageTexture.Height - height, width, height);
            }
            else
            {
                _FooterRectangle = new Rectangle(0, 0, 1, 1);
            }
        }


        public override void Draw()
        {
            base.Draw();

            // Skips when no footer height is set or the 1x1 placeholder rectangle is in place.
            if (_FooterHeight == 0 || _FooterRectangle.Width < 2)
            {
                return;
            }

            // set depth
            float depth;
            depth = Math.Min(0.99999f, Depth);

            // Uses the unclipped FooterHeight, so the strip's top edge sits FooterHeight above the
            // component's bottom.
            Vector2 position = new Vector2(0, Height - _FooterHeight);

            if (_ImageTexture != null)
            {
                // Drawn 0.001 below the clamped component depth so it sorts apart from the base
                // image drawn above.
                _Engine.DrawSpriteObject(_ImageRenderPanel, _ImageTexture, position, _FooterRectangle, ScreenComponentColor,
                    Rotation, Vector2.Zero, Vector2.One, SpriteEffects.None, depth - 0.001f, null, false, false, true, null);
            }
            return;
        }
    }
}
