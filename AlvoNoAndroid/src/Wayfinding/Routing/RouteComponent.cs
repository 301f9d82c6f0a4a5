using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX;
using RENRORIX.Contracts;

namespace AlvoNo.Wayfinding.Routing
{
    /// <summary>
    /// Represents a component of a <see cref="WayfindingRoutePath"/> such as a <see cref="RouteArrowheadComponent"/> or
    /// the <see cref="RouteElbowComponent"/>.
    /// </summary>
    public abstract class RouteComponent : ScreenComponent
    {
        #region Private Member Variables

        /// <summary>
        /// The scale factor.
        /// 
        /// Since the pixel density of the delivery device may be too high, we must scale each component up and cache it at that
        /// higher resolution, then scale it back down when we render it to the screen.
        /// <para/>
        /// This allows us to vastly improve the resolution of each component's <see cref="Texture"/> while maintaing the same size
        /// when rendered to the screen.
        /// </summary>
        private float _ScaleFactor = 1f;

        /// <summary>
        /// Contains internal storage for the <see cref="RouteComponent.Texture"/> property.
        /// </summary>
        private Texture2D _Texture;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the texture to use for this route component.
        /// <para>Updating this will refresh the values of <see cref="ScreenComponent.Width"/>, <see cref="ScreenComponent.Height"/>
        /// and <see cref="ScreenComponent.Origin"/> accordingly.</para>
        /// </summary>
        public virtual Texture2D Texture
        {
            get { return _Texture; }
            protected set
            {
                _Texture = value;
                // A null texture sets the size to zero, which keeps Width, Height and Origin
                // consistent after ClearTexture.
                Width = _Texture?.Width ?? 0;
                Height = _Texture?.Height ?? 0;
                // The origin at the texture centre makes rotation and placement pivot around the
                // middle of the component.
                Origin = new Vector2(Width / 2f, Height / 2f);
            }
        }

        /// <summary>
        /// Gets or sets the scale factor for this component. 
        /// <para>Since the pixel density of the delivery device is often too high, we need to generate the texture at a higher
        /// resolution, and then scale it back down when the component is rendered by the <see cref="RouteComponent"/> factory
        /// that contains this component.</para>
        /// Minimum valid value is 1.
        /// </summary>
        public float ScaleFactor
        {
            get { return _ScaleFactor; }
            set
            {
                // Values below 1 are clamped, so DownScale is never above 1 and never divides by
                // zero. A NaN fails the comparison and is stored as it is.
                if (value < 1)
                {
                    value = 1;
                }
                _ScaleFactor = value;
            }
        }

        /// <summary>
        /// Gets the up scale vector for the <see cref="ScaleFactor"/>.
        /// </summary>
        public Vector2 UpScale
        {
            get { return new Vector2(ScaleFactor); }
        }

        /// <summary>
        /// Gets the down scale vector for the <see cref="ScaleFactor"/>.
        /// </summary>
        public Vector2 DownScale
        {
            // This is the reciprocal of UpScale. For example, ScaleFactor 4 gives 0.25, which
            // undoes the upscaling done at texture generation.
            get { return new Vector2(1/ScaleFactor); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// RouteComponent constructor, sets <see cref="ScreenComponent.Visible"/> to default to false and
        /// <see cref="ScreenComponent.Initialized"/> to default to true.
        /// </summary>
        /// <param name="parentScreen">See <see cref="ScreenComponent"/> constructor.</param>
        /// <param name="contentManager">See <see cref="ScreenComponent"/> constructor.</param>
        /// <param name="panel">See <see cref="ScreenComponent"/> constructor.</param>
        protected RouteComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
            // Components start hidden until their owner places them and makes them visible.
            Visible = false;
            Initialized = true;
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public override void Dispose()
        {
            if (Texture != null)
            {
                ClearTexture();
            }

            base.Dispose();
        }

        /// <summary>
        /// Disposes of the <see cref="Texture"/>.
        /// </summary>
        public void ClearTexture()
        {
            // The texture is disposed before the reference is cleared. Clearing alone would leave
            // the graphics resource alive, and the setter also resets the size and origin.
            Texture?.Dispose();
            Texture = null;
        }

        /// <inheritdoc />
        public override void SignalTicketOfItemReset()
        {
           //Do nothing
        }


        #endregion
    }
}
