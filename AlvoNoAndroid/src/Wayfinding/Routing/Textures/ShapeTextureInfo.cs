using System;
using CommonShared;
using Microsoft.Xna.Framework;
using ContentManager.DataModel.Wayfinding;

namespace AlvoNo.Wayfinding.Routing.Textures
{
    /// <summary>
    /// Marker description; the frame is drawn around the fill colour.
    /// </summary>
    public class ShapeTextureInfo : TextureInfo
    {
        #region Variables

        private int _FrameThickness;

        #endregion Variables

        #region Properties

        /// <summary>
        ///     Gets or sets the shape of the texture.
        /// </summary>
        public MarkerShape Shape { get; set; }

        /// <summary>
        ///     Gets or sets the thickness of the path point's outter frame.
        /// </summary>
        public int FrameThickness
        {
            get { return _FrameThickness; }
            // Stored as a magnitude; a frame thickness of 0 means no frame.
            set { _FrameThickness = Math.Abs(value); }
        }

        /// <summary>
        ///     Gets or sets the color of the path point's outter frame.
        /// </summary>
        public Color FrameColor { get; set; } = Color.Transparent;

        #endregion Properties

        #region Constructors

        public ShapeTextureInfo()
        {
        }

        public ShapeTextureInfo(RoutePathPointAppearance pathPointAppearance)
        {
            if (null == pathPointAppearance)
            {
                throw new ArgumentNullException("pathPointAppearance");
            }

            Width = (int) pathPointAppearance.Size;
            Height = (int) pathPointAppearance.Size;
            SetColor(pathPointAppearance.Color);
            Shape = pathPointAppearance.Shape;
            FrameThickness = (int) pathPointAppearance.FrameThickness;
            FrameColor = MiscUtilityFunctions.ToXnaColor(pathPointAppearance.FrameColor);
        }

        #endregion Constructors
    }
}
