using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Common.Engine;
using Common.Engine.Transitions;

using RENRORIX;
using RENRORIX.Contracts;

using Microsoft.Xna.Framework.Graphics;

namespace SystemConfig.Credits.Centipede
{
    /// <summary>
    /// Pooled projectile. All instances share one static texture, and _TextureCounter counts the
    /// instances that use it.
    /// </summary>
    public class Projectile : ScreenComponent
    {
        #region Construc/Destruc

        /// <summary>
        /// Delegate that is called when the projectile has finished its movement
        /// </summary>
        /// <param name="us"></param>
        public delegate void OnProjectileExpiredDelegate(Projectile us);

        private OnProjectileExpiredDelegate _OnProjectileExpired;

        //lock var guarding the shared projectile texture and its usage counter
        private static object _TextureLock = new object();
        /// <summary>
        /// Number of live projectiles using the shared texture. When the last one is disposed, the
        /// texture is released.
        /// </summary>
        private static int _TextureCounter = 0;

        public Projectile(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, OnProjectileExpiredDelegate onDone)
            : base(parentScreen, contentManager, panel)
        {
            lock (_TextureLock)
            {
                // Only the first instance, or the first one after the texture was released,
                // creates the texture. Later instances reuse it.
                if (_ProjectileTexture == null)
                {
                    _ProjectileTexture = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice,
                                                                                    _StartWidth, _StartHeight, 0, 1, _BorderColor, _FillColor);
                }

                //always set the origin to be the center in X
                this.Origin = new Vector2(_StartWidth / 2, _StartHeight / 2);

                _TextureCounter++;
            }

            //set the width and height as these are what is used in our drawing method
            this.Width = _StartWidth;
            this.Height = _StartHeight;

            //wire for the callback for the transition 
            TransHelper.AddExternalTransitionCompletedListener(OnSlideComplete);

            _OnProjectileExpired = onDone;

            // The rectangle matches the sprite size. Its corner is Position minus Origin, so with
            // Origin (3,8) and Position (100,200) it sits at (97,192).
            _CollisionRect = new Rectangle(0, 0, Width, Height);
            UpdateCollisionRectPosition();


            _Initialized = true;
        }

        private void UpdateCollisionRectPosition()
        {
            _CollisionRect.X = (int)(Position.X - Origin.X);
            _CollisionRect.Y = (int)(Position.Y - Origin.Y);
        }

        public void BeginProjectileMovement(Vector2 startingPosition, Vector2 maxEndingPosition)
        {
            this.Position = startingPosition;

            // The duration is derived from a constant speed. For example, 400 px at 800 px/s takes
            // 0.5 s, which is passed as 500 ms.
            float distanceInPixels = (maxEndingPosition - startingPosition).Length();
            float secondsToTraveled = distanceInPixels / _Speed;

            // A recycled projectile may still have a slide from its previous shot. That slide is
            // cancelled before a new one starts.
            TransHelper.CancelTransitions();

            TransHelper.SlideWindow(_Engine.CurrentGameTime,
                                    maxEndingPosition,
                                    this.Width,
                                    this.Height,
                                    (uint)(secondsToTraveled * 1000),
                                    true, //once complete we want to remove the component so no matter what we call remove component
                                    RENRORIX.Contracts.AnimationTypes.Linear);

            // Draw and the expiry callback both act only while this flag is true.
            _ProjectileActive = true;
                                    
        }


        /// <summary>
        /// Callback to when the slide is complete so that the projectile can be reported as expired
        /// </summary>
        /// <param name="completedTransition"></param>
        private void OnSlideComplete(BaseTransition completedTransition)
        {
            // Completions that arrive after CleanUpProjectile or Dispose are ignored, so the pool
            // is not told about an expiry twice.
            if (_ProjectileActive)
            {
                if (_OnProjectileExpired != null)
                {
                    _OnProjectileExpired(this);
                }
            }
        }

        public override void Draw()
        {
            lock (_TextureLock)
            {
                // The lock is held because Dispose on another instance can null the shared
                // texture.
                if (_ProjectileActive && _ProjectileTexture != null)
                {
                    _Engine.DrawSpriteObject(Panel, _ProjectileTexture, Position, null, ScreenComponentColor,
                                     0, Origin, Scale, SpriteEffects.None, Depth);
                }
            }

            base.Draw();
        }

        public void CleanUpProjectile()
        {
            _ProjectileActive = false;
        }


        public override void Dispose()
        {
            lock (_TextureLock)
            {
                _TextureCounter--;

                // Releases the shared texture when no instances remain. The next constructor will
                // recreate it.
                if (_TextureCounter <= 0)
                {
                    _ProjectileTexture.Dispose();
                    _ProjectileTexture = null;
                }
            }

            _ProjectileActive = false;

            //remove the callback wire
            TransHelper.RemoveExternalTransitionCompletedListener(OnSlideComplete);

            _OnProjectileExpired = null;

            base.Dispose();
        }
        public override void SignalTicketOfItemReset()
        {
            return;
        }

        #endregion

        #region Private Member Vars

        /// <summary>
        /// Texture shared by all projectiles
        /// </summary>
        private static Texture2D _ProjectileTexture;

        private Color _BorderColor = Color.Red;
        private Color _FillColor = Color.Yellow;


        /// <summary>
        /// Speed of the projectile in pixels per second
        /// </summary>
        private float _Speed = 800;

        private int _StartWidth = 6;
        private int _StartHeight = 16;

        private bool _ProjectileActive;

        #endregion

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
                // Keeps the collision rectangle in step with every position change.
                UpdateCollisionRectPosition();
            }
        }
        #endregion
    }
}
