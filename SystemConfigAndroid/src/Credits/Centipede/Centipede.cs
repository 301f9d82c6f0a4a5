/*
 * Drives a chain-shaped game object made of a head, drawn by this component, and a list of
 * Follower body parts that each own an image. Update moves the head toward Target. When the head
 * arrives, it records the grid point, invokes the reached-target callback and passes each body
 * part the target that the node ahead of it just held, so the chain retraces the head's path.
 * Splitting moves Follower objects into a new Centipede whose head starts where a removed part
 * was. All instances share one bordered-rectangle texture, which is released when a lock-guarded
 * reference count drops to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Common.Engine;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using SystemConfig.Credits.Utility;

namespace SystemConfig.Credits.Centipede
{
    /// <summary>
    /// Fully navigateable game object that handles movement pattern and splitting behavior.
    /// </summary>
    public class Centipede : ScreenComponent
    {
        #region Fields

        private bool _InPortrait = false;

        /// <summary>
        /// Shared by every instance. Its size comes from the head dimensions passed to whichever
        /// constructor runs while it is null, and later instances reuse it as is.
        /// </summary>
        private static Texture2D _BodyTexture;

        private float _Speed_Normal = 200f;
        private float _Speed_Portrait = 300f;

        /// <summary>
        /// Overwritten in the constructor with 300 in portrait or 200 otherwise, and handed to each
        /// Follower that the counting constructor creates.
        /// </summary>
        private float _Speed = 200f;

        private readonly Color _BodyPartFillerColor = Color.White;
        private readonly Color _BodyPartBorderColor = Color.Gray;

        private Color _BodyColor = Color.Pink;
        private Color _HeadColor = Color.Red;

        public bool MovingLeft;

        public bool TransitioningRows;

        public Point LastPointReached = new Point(0, 0);

        public Vector2 Target = Vector2.Zero;
        public Point TargetPoint = new Point(0, 0);

        private ReachedTargetDelegate OnTargetReached;

        private static object _TextureReferenceLock = new object();
        /// <summary>
        /// Incremented once per construction, because the counting constructor passes through the
        /// list constructor only once. It is decremented in Dispose.
        /// </summary>
        private static int _TextureReferenceCount = 0;

        public delegate void ReachedTargetDelegate(Centipede us);

        public Rectangle _CollisionRect;

        #endregion Fields

        #region Properties

        public override Color ScreenComponentColor
        {
            get
            {
                return base.ScreenComponentColor;
            }
            // Pushes the new color, alpha included, to each body part image so the whole chain
            // matches the head, whose alpha Draw reads from this property.
            set
            {
                base.ScreenComponentColor = value;

                if (BodyParts != null)
                {
                    foreach (var part in BodyParts)
                    {
                        if (part.Image != null)
                            part.Image.ScreenComponentColor = base.ScreenComponentColor;
                    }
                }
            }
        }

        public List<Follower> BodyParts { get; private set; }

        public Rectangle CollisionRect
        {
            get
            {
                return _CollisionRect;
            }
        }

        #endregion Properties

        #region Constructors

        public Centipede(IGameScreen parent, IMCPContentMgr content, PanelScaler panel, Vector2 position, int headWidth, int headHeight, Point lastGridPos, int childCount, bool inPortrait, ReachedTargetDelegate callbackForReachedTarget)
            : this(parent, content, panel, position, headWidth, headHeight, lastGridPos, null, inPortrait, callbackForReachedTarget)
        {
            // Runs after the chained constructor, so _Speed, Position and the shared texture are
            // already set. The null list passed there is replaced here.
            BodyParts = new List<Follower>();
            
            for (int i = 0; i < childCount; i++)
            {
                Follower bodyPart;

                // Each part starts stacked on the head position and takes the shared texture's
                // size.
                ImageComponent image = new ImageComponent(Parent, _ContentManager, Panel);

                image.Read(_BodyTexture);
                image.Position = this.Position;
                image.Width = _BodyTexture.Width;
                image.Height = _BodyTexture.Height;
                image.Initialized = true;

                bodyPart = new Follower(image, _Speed);

                BodyParts.Add(bodyPart);
            }
        }

        public Centipede(IGameScreen parent, IMCPContentMgr content, PanelScaler panel, Vector2 position, int headWidth, int headHeight, Point lastGridPos, List<Follower> bodyparts, bool inPortrait, ReachedTargetDelegate callbackForReachedTarget)
            : base(parent, content, panel)
        {
            Position = position;
            TargetPoint = lastGridPos;
            BodyParts = bodyparts;
            OnTargetReached = callbackForReachedTarget;
            this.Width = headWidth;
            this.Height = headHeight;

            // The same lock is used by Draw and Dispose, keeping the count, lazy creation and
            // release of the texture consistent with each other.
            lock (_TextureReferenceLock)
            {
                _TextureReferenceCount++;

                if (_BodyTexture == null)
                {
                    _BodyTexture = RoundedRectangle.CreateBorderedRectangle
                    (
                        _Engine.GraphicsDevice, 
                        headWidth, 
                        headHeight, 
                        4, 
                        2, 
                        _BodyPartBorderColor, 
                        _BodyPartFillerColor
                    );
                }
            }

            // The rectangle keeps the head size given at construction; only its position is
            // refreshed afterwards.
            this._CollisionRect = new Rectangle(0, 0, this.Width, this.Height);
            this.UpdateCollisionRectPosition();

            this._InPortrait = inPortrait;
            this._Speed = inPortrait ? _Speed_Portrait : _Speed_Normal;

            this._Initialized = true;
        }

        /// <summary>
        /// Places the rectangle's top-left at Position minus Origin. For example, Position (100,
        /// 50) and Origin (16, 16) give X 84 and Y 34; the int cast truncates toward zero.
        /// </summary>
        private void UpdateCollisionRectPosition()
        {
            _CollisionRect.X = (int)(this.Position.X - this.Origin.X);
            _CollisionRect.Y = (int)(this.Position.Y - this.Origin.Y);
        }

        #endregion Constructors

        #region Methods

        public void SetNewTarget(Vector2 position, Point gridPoint)
        {
            Target = position;
            TargetPoint = gridPoint;
        }

        /// <summary>
        /// Returns null when the part is null, is not in the list, or is the tail. Example with
        /// parts [A, B, C, D, E] and B destroyed (index 1): C becomes the new head, D and E become
        /// its body, this centipede keeps only A, and B and C are disposed.
        /// </summary>
        public Centipede SplitAtBodyPart(Follower destroyedBodyPart, ReachedTargetDelegate callbackForReachedTarget)
        {
            Centipede newCentipede = null;

            if (destroyedBodyPart != null && BodyParts != null && BodyParts.Contains(destroyedBodyPart))
            {
                var index = BodyParts.IndexOf(destroyedBodyPart);

                var destroyedPart = BodyParts[index];

                // A destroyed tail has nothing behind it, so the part is only disposed and
                // removed.
                if (index == BodyParts.Count - 1)
                {
                    //last
                    destroyedPart.Dispose();
                    BodyParts.RemoveAt(index);
                    return newCentipede;
                }

                var nextPart = BodyParts[index + 1];

                var newBodyParts = new List<Follower>();
                for (int i = index + 2; i < BodyParts.Count; i++)
                {
                    newBodyParts.Add(BodyParts[i]);
                }

                // Moved parts leave this list so this centipede's Dispose won't dispose images the
                // new centipede now owns.
                foreach (var part in newBodyParts)
                {
                    BodyParts.Remove(part);
                }

                BodyParts.Remove(nextPart);
                BodyParts.Remove(destroyedPart);
                destroyedPart.Dispose();

                // The new head takes nextPart's position, size and targets, so it continues along
                // nextPart's path. nextPart is then disposed because the new head stands in its
                // place.
                newCentipede = new Centipede(Parent, _ContentManager, Panel, nextPart.Image.Position, nextPart.Image.Width, nextPart.Image.Height, nextPart.TargetPoint, newBodyParts, _InPortrait, callbackForReachedTarget);
                newCentipede.SetNewTarget(nextPart.Target, nextPart.TargetPoint);

                nextPart.Dispose();
                nextPart = null;
            }

            return newCentipede;
        }

        /// <summary>
        /// The first body part's position and targets seed a new centipede whose body is a copy of
        /// the remaining list. Returns null when there are no body parts.
        /// </summary>
        public Centipede SplitAtHead(ReachedTargetDelegate callbackForReachedTarget)
        {
            Centipede newCentipede = null;

            if (BodyParts != null && BodyParts.Any())
            {
                var bodyPart = BodyParts[0];
                BodyParts.RemoveAt(0);

                newCentipede = new Centipede(Parent, _ContentManager, Panel, bodyPart.Image.Position, bodyPart.Image.Width, bodyPart.Image.Height, bodyPart.TargetPoint, new List<Follower>(BodyParts), _InPortrait, callbackForReachedTarget);
                newCentipede.SetNewTarget(bodyPart.Target, bodyPart.TargetPoint);

                bodyPart.Dispose();
                // Clearing hands the moved Followers to the new centipede, so disposing this one
                // later won't dispose their images.
                BodyParts.Clear();
            }

            return newCentipede;
        }

        public override void Update(GameTime gameTime)
        {
            //move towards target and check if we have reached
            var reach = Helper.MoveTowards(this, Target, _Speed, gameTime);

            //if we have moved and reached the target
            if (reach)
            {
                LastPointReached = TargetPoint;

                //move body parts
                Vector2 done_target = this.Target;
                // The reached target is captured before the callback runs, since the callback
                // receives this centipede and may call SetNewTarget. Body parts must follow the
                // point just reached, not the next one.
                Point done_gridpoint = this.TargetPoint;

                if (OnTargetReached != null)
                {
                    OnTargetReached(this);
                }

                if (BodyParts != null && BodyParts.Any())
                {
                    // Targets shift down the chain: the first part gets the head's reached target,
                    // and each later part gets the target its predecessor held. With parts
                    // targeting P1 and P2 and the head reaching H, the parts end up targeting H
                    // and P1.
                    foreach (var part in BodyParts)
                    {
                        //delay one node behind
                        Point delay_gridtarget = part.TargetPoint;

                        //remember this node for use in next node
                        Vector2 delay_target = part.Target;
                        part.SetTarget(done_target, done_gridpoint);

                        //save delayed node
                        done_gridpoint = delay_gridtarget;
                        done_target = delay_target;
                    }
                }
            }

            // Refreshed every frame, not only on arrival, because the head moves between targets.
            UpdateCollisionRectPosition();

            if (BodyParts != null)
            {
                foreach (var bodypart in BodyParts)
                {
                    bodypart.Update(gameTime);
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws only the head, using the head color with the alpha of ScreenComponentColor. The
        /// lock stops the shared texture from being disposed mid-draw by another instance's
        /// Dispose.
        /// </summary>
        public override void Draw()
        {
            lock (_TextureReferenceLock)
            {
                var bodyColor = _HeadColor;
                bodyColor.A = this.ScreenComponentColor.A;

                if (_BodyTexture != null)
                    _Engine.DrawSpriteObject(Panel, _BodyTexture, Position, null, bodyColor, 0.0f, this.Origin, Scale, SpriteEffects.None, Depth, null);
            }
        }

        public override void Dispose()
        {
            lock (_TextureReferenceLock)
            {
                // When the last instance goes, the shared texture is released and nulled so the
                // next construction recreates it. The count is clamped at zero.
                _TextureReferenceCount--;

                if (_TextureReferenceCount <= 0)
                {
                    _TextureReferenceCount = 0;

                    _BodyTexture.Dispose();

                    _BodyTexture = null;
                }
            }

            // Only images of Followers still in this list are disposed, which is why the splits
            // remove moved parts first.
            if (BodyParts != null)
            {
                foreach (var part in BodyParts)
                {
                    if (part.Image != null)
                        part.Image.Dispose();
                }
            }

            if (BodyParts != null)
                BodyParts.Clear();

            base.Dispose();
        }

        public override void SignalTicketOfItemReset()
        {

        }

        #endregion Methods
    }
}
