using System;
using ContentManager.DataModel.Wayfinding;

namespace AlvoNo.Wayfinding.Routing.Textures
{
    /// <summary>
    ///     Contains the necessary data needed to create a texture that represents a route arrow head.  The
    ///     actual texture will be created by an <see cref="ITextureFactory" />.
    /// </summary>
    public class ArrowheadTextureInfo : TextureInfo
    {
        #region Variables

        private int _FrameThickness;

        #endregion Variables

        #region Properties

        /// <summary>
        ///     Gets or sets a flag that indiciates whether the arrowhead will be drawn with a transparent fill.
        /// </summary>
        public bool Open { get; set; }

        /// <summary>
        ///     Gets or sets the thickness of the arrowhead's outer frame.
        /// </summary>
        public int FrameThickness
        {
            get { return _FrameThickness; }
            // A negative thickness is stored as its magnitude.
            set { _FrameThickness = Math.Abs(value); }
        }

        #endregion Properties

        #region Constructors

        public ArrowheadTextureInfo()
        {
        }

        /// <summary>
        /// Sizes are truncated to whole pixels. For example, 12.7 becomes 12.
        /// </summary>
        public ArrowheadTextureInfo(RouteArrowheadAppearance arrowheadAppearance)
        {
            if (null == arrowheadAppearance)
            {
                throw new ArgumentNullException("arrowheadAppearance");
            }

            Width = (int) arrowheadAppearance.Width;
            Height = (int) arrowheadAppearance.Height;
            SetColor(arrowheadAppearance.Color);
            Open = arrowheadAppearance.Open;
            FrameThickness = (int) arrowheadAppearance.FrameThickness;
        }

        #endregion Constructors
    }
}
