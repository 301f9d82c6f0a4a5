using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX;
using RENRORIX.Contracts;
using AlvoNo.Wayfinding.Routing.Textures;

namespace AlvoNo.Wayfinding.Routing
{
    #region RouteArrowheadComponent

    /// <summary>
    /// Represents an arrowhead component of a <see cref="WayfindingRoutePath"/>.
    /// </summary>
    public class RouteArrowheadComponent : RouteComponent
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether or not this arrowhead is for at the egress of the <see cref="WayfindingRoutePath"/>
        /// and so should be transformed such that the arrowhead faces away from the <see cref="RouteComponent.Texture"/> rather than toward it.
        /// </summary>
        public bool IsEgress { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// RouteArrowheadComponent constructor, sets <see cref="RouteComponent.ScaleFactor"/> to 3f.
        /// </summary>
        /// <param name="parentScreen">See <see cref="ScreenComponent"/> constructor.</param>
        /// <param name="contentManager">See <see cref="ScreenComponent"/> constructor.</param>
        /// <param name="panel">See <see cref="ScreenComponent"/> constructor.</param>
        public RouteArrowheadComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
            //Can't use 4 here, as that is what the point height uses, and if they are the same the header will not face in the right direction
            ScaleFactor = 3f;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the <see cref="RouteComponent.Texture"/> of this arrowhead using the associated <see cref="RouteArrowheadAppearance"/>.
        /// <para>Call after changing the <see cref="RouteArrowheadAppearance"/> of this arrowhead, if the texture needs to be regenerated.</para>
        /// </summary>
        /// <param name="appearance">The <see cref="RouteArrowheadAppearance"/> containing the information on how the new texture should be generated.</param>
        /// <param name="pathThickness">The width in pixels of the <see cref="WayfindingRoutePath"/> that this arrowhead is associated with.</param>
        public void UpdateTexture(RouteArrowheadAppearance appearance, float pathThickness)
        {
            // The old texture is released first, so a null appearance leaves the component with no
            // texture at all, not a stale one.
            if (Texture != null)
            {
                ClearTexture();
            }

            if (appearance == null)
            {
                return;
            }

            // Width and height start out from the appearance as set. They are replaced only when
            // either one is not positive.
            ArrowheadTextureInfo arrowTextureInfo = new ArrowheadTextureInfo(appearance);

            // When the size is derived from the path, it is upscaled by ScaleFactor. For example,
            // thickness 5 at scale 3 gives 60 by 45 pixels. An explicit size is upscaled the same
            // way, so that drawing at DownScale shows it at the size given.
            if (appearance.Width <= 0 || appearance.Height <= 0)
            {
                System.Drawing.SizeF size = RouteArrowheadAppearance.GetSizeBasedOnPathThickness(pathThickness);
                // The cast to int truncates, so fractional sizes round down.
                arrowTextureInfo.Width = (int)(size.Width * UpScale.X);
                arrowTextureInfo.Height = (int)(size.Height * UpScale.Y);
                //No need to scale by 4
                arrowTextureInfo.FrameThickness = (int)(UpScale.Y * arrowTextureInfo.FrameThickness);
            }
            else
            {
                arrowTextureInfo.Width = (int)(arrowTextureInfo.Width * UpScale.X);
                arrowTextureInfo.Height = (int)(arrowTextureInfo.Height * UpScale.Y);
                arrowTextureInfo.FrameThickness = (int)(UpScale.Y * arrowTextureInfo.FrameThickness);
            }

            // The texture setter recomputes Width, Height and Origin from the new texture.
            Texture = RouteTextureFactory.CreateTexture(_Engine.GraphicsDevice, arrowTextureInfo);
        }

        /// <inheritdoc />
        public override void Draw()
        {
            // The texture was generated at UpScale, so drawing it at DownScale brings it back to
            // its intended on-screen size.
            RENRORIXGameEngine.DrawSpriteObject(Panel, Texture, Position, null, Color.White, Rotation, Origin, DownScale, 0, Depth, null, false, false);
            base.Draw();
        }

        #endregion
    }

    #endregion
}
