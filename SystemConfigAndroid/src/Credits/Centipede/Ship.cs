/*
 * Draws the player ship as a rounded-rectangle sprite centred on Position and, on each update
 * while TrackMousePosition is set, moves it to the pointer. The pointer position is converted to
 * local coordinates, clamped, and assigned through the Position override, which also moves the
 * collision rectangle. The ship owns its texture: the constructor creates it and Dispose releases
 * it.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using RENRORIX;
using RENRORIX.Contracts;

using Common.Engine;
using Common.Engine.Transitions;


namespace SystemConfig.Credits.Centipede
{
    /// <summary>
    /// Player ship. It follows the pointer while TrackMousePosition is set and is kept entirely
    /// inside _Bounds.
    /// </summary>
    public class Ship : ScreenComponent
    {
        #region Construc/Destruc

       
        public Ship(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, int width, int height, Rectangle bounds)
            : base(parentScreen, contentManager, panel)
        {
            _ShipTexture = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice,
                                                                    width, height, 4, 4, _ShipColor, Common.MenuCreation.CustomColors.LightColor(_ShipColor, 1.0f));

            this.Width = width;
            this.Height = height;
            _Bounds = bounds;

            // Integer division sets the origin, so an odd width of 61 gives an origin X of 30, not
            // 30.5.
            this.Origin = new Vector2(width / 2, height / 2);

            _Initialized = true;

            // Width and Height are already set at this point, so the rectangle copies the ship
            // size. Its corner is then placed at Position minus Origin.
            _CollisionRect = new Rectangle(0, 0, Width, Height);
            UpdateCollisionRectPosition();
        }

        private void UpdateCollisionRectPosition()
        {
            _CollisionRect.X = (int)(Position.X - Origin.X);
            _CollisionRect.Y = (int)(Position.Y - Origin.Y);
        }

        public override void Update(GameTime gameTime)
        {
            // While the flag is off, the ship keeps its last position.
            if (TrackMousePosition)
            {
                UpdateShipPosition();
            }

            base.Update(gameTime);
        }

        private void UpdateShipPosition()
        {
            // The raw mouse coordinates are mapped into this component's local space before any
            // comparison with _Bounds.
            var resultant = _Engine.ScreenToLocalCoord(this, new Vector2(_Engine.InputMgr.CurrentRawMouseState.X,
                                                                         _Engine.InputMgr.CurrentRawMouseState.Y));

            // The clamp is applied to the top-left corner, so the whole sprite stays inside the
            // bounds. Origin is added back afterwards. For example, with Left 0, Right 800 and
            // Width 60, the corner X is held within 0..740 and the centre within 30..770.
            resultant -= this.Origin;

            // If the bounds are narrower than the ship, Right minus Width is below Left and Min
            // wins, so the corner is placed at Right minus Width.
            resultant.X = MathHelper.Min(MathHelper.Max(_Bounds.Left, resultant.X), _Bounds.Right - Width);
            resultant.Y = MathHelper.Min(MathHelper.Max(_Bounds.Top, resultant.Y), _Bounds.Bottom - Height);

            resultant += this.Origin;

            this.Position = resultant;
        }

        public override void Draw()
        {
            // Dispose nulls the texture, so a later Draw skips the sprite but still runs
            // base.Draw.
            if (_ShipTexture != null)
            {
                _Engine.DrawSpriteObject(Panel, _ShipTexture, Position, null, ScreenComponentColor,
                                     0, Origin, Scale, SpriteEffects.None, Depth);
            }

            base.Draw();
        }

        public override void Dispose()
        {
            if (_ShipTexture != null)
            {
                _ShipTexture.Dispose();
                _ShipTexture = null;
            }

            base.Dispose();
        }
        public override void SignalTicketOfItemReset()
        {
            return;
        }


        #endregion

        #region Private Member Vars

        private Texture2D _ShipTexture;
        private Color _ShipColor = Color.Blue;
        public bool TrackMousePosition;

        private Rectangle _Bounds;

        #endregion

        /// <summary>
        /// Rectangle is a struct, so this getter returns a copy. _CollisionRect is a public field
        /// and can be changed directly.
        /// </summary>
        public Rectangle CollisionRect
        {
            get { return _CollisionRect; }
        }
        public Rectangle _CollisionRect;

        #region Properties

        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                base.Position = value;
                // Every position write, including the one from UpdateShipPosition, moves the
                // collision rectangle. The int casts truncate toward zero.
                UpdateCollisionRectPosition();
            }
        }
        #endregion
    }
}
