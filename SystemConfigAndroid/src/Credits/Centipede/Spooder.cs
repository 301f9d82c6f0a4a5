/*
 * A purple enemy zig-zags inside a bounds rectangle and respawns after a delay once killed; each
 * kill makes it faster and shortens the next delay. While Alive, Update moves it toward
 * _TargetPosition through Helper.MoveTowards and calls CalculateNewTarget when that reports true.
 * While dead, Update waits for _NextSpawnTime and then calls RespawnSpider. That places it at a
 * random X on the off-screen Y and sends it to the bottom edge. The Position setter keeps
 * CollisionRect in step with every move.
 */
using System;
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
    public class Spooder : ScreenComponent
    {
        #region Construc/Destruc

        public Spooder(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, int width, int height, Rectangle bounds, Vector2 offScreenStartPos)
            : base(parentScreen, contentManager, panel)
        {
            _Texture = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice,
                                                                    width, height, 4, 4, _SpooderColor, Common.MenuCreation.CustomColors.LightColor(_SpooderColor, 1.0f));

            Width = width;
            Height = height;
            _Bounds = bounds;

            Origin = new Vector2(width / 2, height / 2);

            _Initialized = true;

            _OffScreenStartPosition = offScreenStartPos;

            _CollisionRect = new Rectangle(0, 0, Width, Height);
            UpdateCollisionRectPosition();

            // Alive starts false, so the first appearance comes through Update's respawn check, 7
            // seconds after construction.
            _NextSpawnTime = _Engine.CurrentGameTime.TotalGameTime + new TimeSpan(0, 0, _RespawnTimeInSeconds);
        }

        private void UpdateCollisionRectPosition()
        {
            _CollisionRect.X = (int)(Position.X - Origin.X);
            _CollisionRect.Y = (int)(Position.Y - Origin.Y);
        }

        /// <summary>
        /// Speed climbs by 50 per kill, from 350 to the 850 cap after ten kills. The respawn delay
        /// drops by one second per kill, from 7 to the 2 second floor after five kills. Killing an
        /// already dead spider changes nothing.
        /// </summary>
        public void KillSpider()
        {
            if (Alive)
            {
                Alive = false;
                _Speed += _SpeedIncrement;
                _Speed = Math.Min(_Speed, _MaxSpeed);

                _RespawnTimeInSeconds--;
                _RespawnTimeInSeconds = Math.Max(_MinRespawnTime, _RespawnTimeInSeconds);
                _NextSpawnTime = _Engine.CurrentGameTime.TotalGameTime + new TimeSpan(0, 0, _RespawnTimeInSeconds);
            }
        }

        public void RespawnSpider()
        {
            if (!Alive)
            {
                Alive = true;
                // Clearing this flag makes CalculateNewTarget choose a fresh entry point instead
                // of continuing the old zig-zag.
                _CalculatedFirstTarget = false;
                CalculateNewTarget();
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (Alive)
            {
                if (SystemConfig.Credits.Utility.Helper.MoveTowards(this, _TargetPosition, _Speed, gameTime))
                {
                  CalculateNewTarget();
                }
            }
            else
            {
                if (_Engine.CurrentGameTime.TotalGameTime > _NextSpawnTime)
                {
                    RespawnSpider();
                }
            }
            

            base.Update(gameTime);
        }

        private void CalculateNewTarget()
        {
            if (!_CalculatedFirstTarget)
            {
                // Next(width) yields an offset from 0 to width-1, so both X values land between
                // Left and Right-1. This branch returns without toggling _MovingUp, so the next
                // leg goes upward.
                this.Position = new Vector2(_Rand.Next(_Bounds.Width) + _Bounds.Left,
                                            _OffScreenStartPosition.Y);

                _TargetPosition = new Vector2(_Rand.Next(_Bounds.Width) + _Bounds.Left,
                                              _Bounds.Bottom);
                _MovingUp = false;
                _CalculatedFirstTarget = true;
                return;
            }


            // True means the leg just finished went up. The next leg then drops straight to the
            // bottom at the same X, so only upward legs move sideways.
            if (_MovingUp)
            {
                _TargetPosition.Y = _Bounds.Bottom;
            }
            else
            {
                // The step is 0 to 299 pixels. If a leftward step would cross Left, direction
                // flips and the step is mirrored: from X 100 with Left 50 and a step of 120,
                // targetX becomes -20, then 220.
                int xOffset = _Rand.Next(_MaxHorizontalDistanceFromSelf);
                int targetX = (int)this.Position.X;

                if (_MovingLeft)
                {
                    targetX -= xOffset;
                    if (targetX < _Bounds.Left)
                    {
                        _MovingLeft = !_MovingLeft;
                        targetX += (xOffset * 2);
                    }
                }
                else
                {
                    targetX += xOffset;
                    if (targetX > _Bounds.Right)
                    {
                        _MovingLeft = !_MovingLeft;
                        targetX -= (xOffset * 2);
                    }
                }

                // The clamp still keeps the target inside the bounds when a mirrored step
                // overshoots the other edge in narrow bounds.
                _TargetPosition.X = MathHelper.Max(MathHelper.Min(targetX, _Bounds.Right), _Bounds.Left);
                _TargetPosition.Y = _Bounds.Top;
            }
            _MovingUp = !_MovingUp;
        }

        public override void Draw()
        {
            // A dead spider is neither drawn nor passed to base.Draw.
            if (Alive && _Texture != null)
            {
                _Engine.DrawSpriteObject(Panel, _Texture, Position, null, ScreenComponentColor,
                                     0, Origin, Scale, SpriteEffects.None, Depth);

                base.Draw();
            }
        }

        /// <summary>
        /// Each spider owns its texture, unlike the shared projectile texture, so it is disposed
        /// directly.
        /// </summary>
        public override void Dispose()
        {
            if (_Texture != null)
            {
                _Texture.Dispose();
            }

            base.Dispose();
        }
        public override void SignalTicketOfItemReset()
        {
            return;
        }


        #endregion

        #region Private Member Vars

        private Texture2D _Texture;
        private Color _SpooderColor = Color.Purple;

        private float _Speed = 350;
        private float _SpeedIncrement = 50;
        private float _MaxSpeed = 850;

        private Rectangle _Bounds;
        private Random _Rand = new Random();

        private int _MaxHorizontalDistanceFromSelf = 300;

        private Vector2 _OffScreenStartPosition;

        private bool _MovingLeft = false;

        private int _RespawnTimeInSeconds = 7;
        private int _MinRespawnTime = 2;

        #endregion

        public Rectangle CollisionRect
        {
            get { return _CollisionRect; }
        }
        public Rectangle _CollisionRect;

        /// <summary>
        /// Other code reads this to decide whether hits count; KillSpider and RespawnSpider are the
        /// only places here that change it.
        /// </summary>
        public bool Alive;

        private bool _MovingUp;
        private bool _CalculatedFirstTarget;

        private Vector2 _TargetPosition;

        private TimeSpan _NextSpawnTime;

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
                UpdateCollisionRectPosition();
            }
        }
        #endregion
    }
}
