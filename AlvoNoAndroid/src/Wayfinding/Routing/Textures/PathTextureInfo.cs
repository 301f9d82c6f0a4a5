using System;
using ContentManager.DataModel;

namespace AlvoNo.Wayfinding.Routing.Textures
{
    /// <summary>
    ///     Contains the necessary data needed to create a texture that represents a route path.
    ///     The actual texture will be created by an <see cref="ITextureFactory" />.
    /// </summary>
    public class PathTextureInfo : TextureInfo
    {
        #region Properties

        public LineDashStyle LineStyle { get; set; }

        #endregion Properties

        #region Constructors

        public PathTextureInfo()
        {
        }

        /// <summary>
        /// Width is the segment width. Height is the line thickness, which also scales the dash
        /// pattern.
        /// </summary>
        public PathTextureInfo(RoutePathAppearance pathAppearance, float width)
        {
            if (null == pathAppearance)
            {
                throw new ArgumentNullException("pathAppearance");
            }

            Width = (int) width;
            Height = (int) pathAppearance.Thickness;
            SetColor(pathAppearance.Color);
            LineStyle = pathAppearance.LineStyle;
        }

        #endregion Constructors
    }
}
