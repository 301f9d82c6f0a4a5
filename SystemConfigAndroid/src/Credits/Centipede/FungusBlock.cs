/*
 * Two helper types for the centipede minigame. FungusBlock is a grid obstacle with three health
 * points: it draws a bordered rounded rectangle whose visible height shrinks with damage, keeps an
 * optional credit character image centered on itself, and keeps its collision rectangle in step
 * with Position. Follower is one centipede segment that moves its image toward a pixel target and
 * remembers the grid cell it targeted before the current one.
 */
using Common;
using Common.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Component;
using SystemConfig.Credits.Utility;

namespace SystemConfig.Credits.Centipede
{
    public class FungusBlock : ScreenComponent
    {
        static readonly Color _BorderColor = Color.Green;
        static readonly Color _BackgroundColor = Color.OliveDrab;

        Texture2D _Background;

        Rectangle _DamageSourceRect;

        const int MAX_HEALTH = 3;
        int _Health = MAX_HEALTH;

        public Rectangle _CollisionRect;

        public ImageComponent Image { get; private set; }

        public int Health { get { return _Health; } }

        public Point GridPosition { get; private set; }

        public Rectangle CollisionRect { get { return _CollisionRect; } }

        /// <summary>
        /// Each position change also moves the collision rectangle, so collision checks follow
        /// slides and grid placement.
        /// </summary>
        public override Vector2 Position { get => base.Position;
            set { base.Position = value; UpdateCollisionRectPosition(); }
        }

        /// <summary>
        /// Removes one health point and shrinks the drawn source height to the remaining fraction;
        /// for example, with height 40, going from 3 to 2 gives (int)(40 × 2/3) = 26 pixels. At 0
        /// the character image is hidden, and calls at zero health do nothing.
        /// </summary>
        public void DecreaseHealth()
        {
            if (_Health > 0)
            {
                _Health--;
                float percentage = _Health / (float)MAX_HEALTH;
                _DamageSourceRect.Height = (int)(Height * percentage);
                if (_Health <= 0)
                {
                    if (Image != null)
                    {
                        Image.Visible = false;
                    }
                }
            }
        }

        public FungusBlock(IGameScreen parent, IMCPContentMgr content, RENRORIX.PanelScaler panel, ImageComponent characterTexture, Point gridPos, int width, int height) : base(parent, content, panel)
        {
            Image = characterTexture;
            _Background = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, width, height, 4, 2, _BorderColor, _BackgroundColor);
            _DamageSourceRect = new Rectangle(0, 0, width, height);
            _Health = MAX_HEALTH;
            GridPosition = gridPos;
            Width = width;
            Height = height;

            _Initialized = true;

            if (Image != null)
            {
                // Starts the block on top of the character it takes over, so the intro slide moves
                // it from the text to the grid.
                Position = Image.Position;
            }
            // Created after Position is set because a new Rectangle resets X and Y, so the next
            // call places it again.
            _CollisionRect = new Rectangle(0, 0, Width, Height);
            UpdateCollisionRectPosition();
        }

        private void UpdateCollisionRectPosition()
        {
            _CollisionRect.X = (int)(Position.X - Origin.X);
            _CollisionRect.Y = (int)(Position.Y - Origin.Y);
        }

        public override void Dispose()
        {
            Image = null;
            _Background?.Dispose();
            _Background = null;
            base.Dispose();
        }

        public override void SignalTicketOfItemReset()
        {
        }

        public override void Update(GameTime gameTime)
        {
            if (Image != null)
            {
                // Re-centers the character image on the block every frame so the image follows any
                // slide.
                var pos = Position;
                pos.X = pos.X + (Width / 2f) - (Image.Width / 2f);
                pos.Y = pos.Y + (Height / 2f) - (Image.Height / 2f);
                Image.Position = pos;
            }
            base.Update(gameTime);
        }

        public override void Draw()
        {
            // Drawn only while alive; the source rectangle crops the background from the bottom as
            // health drops.
            if (_Health > 0)
            {
                //Image background.
                _Engine.DrawSpriteObject(Panel, _Background, Position, _DamageSourceRect, ScreenComponentColor,
                                         0f, this.Origin, Scale, SpriteEffects.None, Depth);
            }
            base.Draw();
        }
    }
    public class Follower : IDisposable
    {
        public ImageComponent Image;
        public float Speed = 20f;
        public Point LastPointReached = Point.Zero;
        public Point TargetPoint = Point.Zero;
        public Vector2 Target = Vector2.Zero;

        public Rectangle _CollisionRect;
        public Rectangle CollisionRect { get { return _CollisionRect; } }

        public Follower(ImageComponent image, float speed)
        {
            Image = image;
            Speed = speed;
            // The rectangle size is fixed here from the image, so the image must not be null.
            _CollisionRect = new Rectangle(0, 0, Image.Width, Image.Height);
        }

        public void Update(GameTime gameTime)
        {
            // A Vector2.Zero target means no movement, and GetGridPointPosition also returns zero
            // for a point outside the grid.
            if (Target != Vector2.Zero && Image != null)
            {
                Helper.MoveTowards(Image, Target, Speed, gameTime);
                UpdateCollisionRectPosition();
            }
        }

        public void SetTarget(Vector2 positionPixels, Point gridPosition)
        {
            // The previous target becomes LastPointReached, giving the two cells the segment lies
            // between; CreateNewFungus picks the nearer of them.
            LastPointReached = TargetPoint;
            Target = positionPixels;
            TargetPoint = gridPosition;
        }

        private void UpdateCollisionRectPosition()
        {
            _CollisionRect.X = (int)(Image.Position.X - Image.Origin.X);
            _CollisionRect.Y = (int)(Image.Position.Y - Image.Origin.Y);
        }

        public void Dispose()
        {
            if (Image != null)
            {
                Image.Dispose();
                Image = null;
            }
        }
    }
}
