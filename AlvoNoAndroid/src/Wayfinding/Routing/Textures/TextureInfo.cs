using System;
using Common.Engine;
using ContentManager.DataModel.Wayfinding;
using Microsoft.Xna.Framework;
using CommonShared;
using log4net;

namespace AlvoNo.Wayfinding.Routing.Textures
{
    /// <summary>
    ///     Cantains rendering information about a texture that is to be created.  The texture
    ///     is created by an <see cref="ITextureFactory" />.  Derrived classes can be used
    ///     by factories to create differnet types of textures.  For example, a
    ///     ShapeTextureFactory can create shaped textures is
    ///     given a ShapeTextureInfo instance to work with.  It would parse through
    ///     the ShapeTextureInfo members to determine what kind of shaped texture should be
    ///     created.  The appropriate code in the ShapeTextrueFactory would then be called to create the texture.
    /// </summary>
    /// <seealso cref="ITextureFactory" />
    /// <seealso cref="ShapeTextureFactory" />
    public abstract class TextureInfo
    {
        #region Variables

        private int _Width = 1;
        private int _Height = 1;

        #endregion Variables

        #region Properties

        /// <summary>
        ///     Gets or sets the width of the texture.
        /// </summary>
        public int Width
        {
            // Zero becomes 1 and negatives become their magnitude, so the stored width is at least
            // 1. For example, 0 gives 1 and -5 gives 5.
            get { return _Width; }
            set
            {
                if (value == 0)
                {
                    value = 1;
                }
                _Width = Math.Abs(value);
            }
        }

        /// <summary>
        ///     Gets or sets the height of the texture.
        /// </summary>
        public int Height
        {
            get { return _Height; }
            // Follows the same rule as Width: always at least 1.
            set
            {
                if (value == 0)
                {
                    value = 1;
                }
                _Height = Math.Abs(value);
            }
        }

        /// <summary>
        ///     Gets or sets the color of the texture.
        /// </summary>
        public Color Color { get; set; } = Color.Transparent;

        /// <summary>
        ///     Sets the <see cref="Color" /> property based on the specified
        ///     <see cref="System.Drawing.Color" /> parameter.
        /// </summary>
        /// <param name="color">
        ///     The <see cref="System.Drawing.Color" /> that will be converted
        ///     to a <see cref="Color" /> before being set to the <see cref="Color" /> property.
        /// </param>
        public void SetColor(System.Drawing.Color color)
        {
            Color = MiscUtilityFunctions.ToXnaColor(color);
        }

        #endregion Properties

        #region Constructors

        protected TextureInfo()
        {
        }

        #endregion Constructors
    }
}
