using Microsoft.Xna.Framework.Graphics;
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using AlvoNo.Wayfinding.Routing.Textures;

namespace AlvoNo.Wayfinding.Routing
{
    /// <summary>
    /// Represents the elbow component of a <see cref="WayfindingRoutePath"/>.
    /// </summary>
    public class RouteElbowComponent : RouteComponent
    {
        #region Constructor

        /// <summary>
        /// RouteElbowComponent constructor, sets <see cref="RouteComponent.ScaleFactor"/> to 4f.
        /// </summary>
        /// <param name="parentScreen">See <see cref="ScreenComponent"/> constructor.</param>
        /// <param name="contentManager">See <see cref="ScreenComponent"/> constructor.</param>
        /// <param name="panel">See <see cref="ScreenComponent"/> constructor.</param>
        public RouteElbowComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
            ScaleFactor = 4f;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the <see cref="RouteComponent.Texture"/> of this elbow using the associated <see cref="RoutePathPointAppearance"/>.
        /// <para>Call after changing the <see cref="RoutePathPointAppearance"/> of this elbow, if the texture needs to be regenerated.</para>
        /// </summary>
        /// <param name="appearance">The <see cref="RoutePathPointAppearance"/> containing the information on how the new texture should be generated.</param>
        public void UpdateTexture(RoutePathPointAppearance appearance)
        {
            if (Texture != null)
            {
                ClearTexture();
            }

            // MarkerShape.None means no marker, so the cleared texture stays null and nothing is
            // drawn.
            if (appearance == null || appearance.Shape == ContentManager.DataModel.Wayfinding.MarkerShape.None)
            {
                return;
            }

            ShapeTextureInfo textureInfo = new ShapeTextureInfo(appearance);
            // The shape is generated at ScaleFactor times its size. At the default of 4, a 10
            // pixel marker becomes a 40 pixel texture, and the DownScale applied in Draw restores
            // it.
            textureInfo.Width = (int)(textureInfo.Width * UpScale.X);
            textureInfo.Height = (int)(textureInfo.Height * UpScale.Y);
            // The frame thickness is scaled by the same factor as the size so that its proportion
            // to the shape is kept.
            textureInfo.FrameThickness = (int)(textureInfo.FrameThickness * ScaleFactor);

            Texture = RouteTextureFactory.CreateTexture(_Engine.GraphicsDevice, textureInfo);
        }

        /// <inheritdoc />
        public override void Draw()
        {
            RENRORIXGameEngine.DrawSpriteObject(Panel, Texture, Position, null, Color.White, Rotation, Origin, DownScale, 0, Depth, null, false, false);
            base.Draw();
        }

        #endregion
    }
}
