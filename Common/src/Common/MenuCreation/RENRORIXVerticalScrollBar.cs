using Microsoft.Xna.Framework;

using Common.MenuCreation;
using RENRORIX.Contracts;

namespace RENRORIX.MenuItems
{
    /// <summary>
    /// Vertical scroll bar of a scrolling drop down: a bordered track with a thumb whose height is the
    /// visible share of the items and whose place follows the scroll percent.
    /// </summary>
    public class RENRORIXVerticalScrollBar : ScreenComponent
    {
        private Color _StrokeColor = Color.Gray;
        private Color _BackgroundColor = Color.LightGray;
        private int _BorderThickness = 1;

        /// <summary>
        /// Share of the track the thumb covers, 0 to 1.
        /// </summary>
        private float _ThumbFraction = 1.0f;
        /// <summary>
        /// Scroll position, 0 (top) to 1 (bottom).
        /// </summary>
        private float _ScrollPercent = 0.0f;

        public RENRORIXVerticalScrollBar(ScrollingDropDown parentScreen, IMCPContentMgr contentManager, ScrollingDropDown panel)
            : base(parentScreen, contentManager, panel)
        {
            _Initialized = true;
            Visible = true;
        }

        /// <summary>
        /// Sizes the bar and sets its colours; negative sizes become 0 and the border at least 1.
        /// </summary>
        public void SetUpScrollBar(int width, int height, Color strokeColor, Color backgroundColor, int borderThickness)
        {
            Width = width < 0 ? 0 : width;
            Height = height < 0 ? 0 : height;
            _StrokeColor = strokeColor;
            _BackgroundColor = backgroundColor;
            _BorderThickness = borderThickness < 1 ? 1 : borderThickness;
        }

        /// <summary>
        /// The thumb covers itemsPerPage of totalItems; with everything visible it fills the track.
        /// For example, 5 of 20 items give a thumb a quarter of the track high.
        /// </summary>
        public void SetAndCalculateScrollTicks(int itemsPerPage, int totalItems)
        {
            if (totalItems <= 0 || itemsPerPage >= totalItems)
                _ThumbFraction = 1.0f;
            else
                _ThumbFraction = itemsPerPage <= 0 ? 0.0f : (float)itemsPerPage / totalItems;
        }

        /// <summary>
        /// Places the thumb; the percent is clamped to 0..1.
        /// </summary>
        public void SetScrollPercent(float percent)
        {
            _ScrollPercent = MathHelper.Clamp(percent, 0.0f, 1.0f);
        }

        public override void Draw()
        {
            if (Width > 0 && Height > 0 && Visible == true)
            {
                // Border, then the track inside it.
                _Engine.DrawRectObject(this.Panel, this.Position, 1, 1, _StrokeColor, 0, Vector2.Zero, new Vector2(Width, Height), this.Depth + 0.002f);
                float innerWidth = Width - _BorderThickness * 2;
                float innerHeight = Height - _BorderThickness * 2;
                if (innerWidth > 0 && innerHeight > 0)
                {
                    Vector2 inner = this.Position + new Vector2(_BorderThickness, _BorderThickness);
                    _Engine.DrawRectObject(this.Panel, inner, 1, 1, _BackgroundColor, 0, Vector2.Zero, new Vector2(innerWidth, innerHeight), this.Depth + 0.001f);

                    // The thumb travels over the track height it does not cover.
                    float thumbHeight = innerHeight * _ThumbFraction;
                    float thumbTop = (innerHeight - thumbHeight) * _ScrollPercent;
                    if (thumbHeight > 0)
                        _Engine.DrawRectObject(this.Panel, inner + new Vector2(0, thumbTop), 1, 1, _StrokeColor, 0, Vector2.Zero, new Vector2(innerWidth, thumbHeight), this.Depth);
                }

                base.Draw();
            }
        }

        public override void SignalTicketOfItemReset()
        {
        }
    }
}
