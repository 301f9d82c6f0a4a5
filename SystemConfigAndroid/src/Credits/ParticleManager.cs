/*
 * Pooled particle system drawn as line sprites. A fixed ring of Particle objects is allocated up
 * front and reused, so spawning only overwrites fields. CreateParticle fills the next free slot,
 * or the oldest slot when the pool is full. Update runs the supplied per-particle callback, ages
 * each particle by 1/Duration and compacts the live ones to the front, and Draw renders the first
 * Count slots. CreateARandomFireWork and CreateBurst spawn batches of randomly moving particles,
 * with ColorUtil supplying the firework hues.
 */
namespace SystemConfig.Credits
{
    using RENRORIX;
    using RENRORIX.Contracts;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    public class ParticleManager : ScreenComponent
    {
        #region Member Variables

        /// <summary>
        /// Per-particle step run once per Update before ageing. It moves the particle and sets its
        /// alpha, scale and velocity.
        /// </summary>
        private Action<Particle> updateParticle;
        private CircularParticleArray particleList;
        private Texture2D _LineParticle;

        #endregion

        #region Constructors

        /// <summary>
        /// Every slot is filled here, so the indexer never returns null within capacity. The line
        /// texture is loaded once and given to every particle.
        /// </summary>
        public ParticleManager(int capacity, Action<Particle> updateParticle, IGameScreen gameScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(gameScreen, contentManager, panel)
        {
            this.updateParticle = updateParticle;
            this.particleList = new CircularParticleArray(capacity);

            for (int i = 0; i < capacity; i++)
            {
                particleList[i] = new Particle();
            }

            _LineParticle = _ContentManager.Load<Texture2D>(this, "line.xnb");

            _Initialized = true;
        }

        /// <summary>
        /// Per-particle motion data, stored by value inside each Particle.
        /// </summary>
        public struct ParticleState
        {
            public Vector2 Velocity;
            public float LengthMultiplier;

            /// <summary>
            /// Moves the particle by its velocity and turns the sprite to face its motion. It then
            /// fades and shortens the sprite by the smaller of (remaining life times two) and
            /// speed, capped at 1 and squared. Example: PercentLife 0.25 and speed 3 give min(0.5,
            /// 3) = 0.5, squared to 0.25, so alpha is 63 and X scale is 0.25 times
            /// LengthMultiplier.
            /// </summary>
            public static void UpdateParticle(Particle particle)
            {
                Vector2 velocity = particle.State.Velocity;
                particle.Position += velocity;
                particle.Orientation = (float)Math.Atan2(velocity.Y, velocity.X);

                float length = velocity.Length();
                float raisedAlpha = Math.Min(1, Math.Min(particle.PercentLife * 2, length * 1));
                raisedAlpha *= raisedAlpha;
                particle.Color.A = (byte)(255f * raisedAlpha);
                particle.Scale.X = particle.State.LengthMultiplier * Math.Min(Math.Min(1f, 0.2f * length + 0.1f), raisedAlpha);

                // Drag
                if (Math.Abs(velocity.X) + Math.Abs(velocity.Y) < .00000000001f)
                {
                    velocity = Vector2.Zero;
                }
                // Drag keeps 97 percent of the velocity each update, so speed halves in about 23
                // updates.
                velocity *= .97f;
                particle.State.Velocity = velocity;
            }
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Mutable slot reused by the pool. Origin is static, so every particle rotates and scales
        /// about the same point.
        /// </summary>
        public class Particle
        {
            /// <summary>
            /// Gets or sets the texture of the particle.
            /// </summary>
            public Texture2D Texture;

            /// <summary>
            /// Gets or sets the particle's position.
            /// </summary>
            public Vector2 Position;

            /// <summary>
            /// Gets or sets the particle's orientation.
            /// </summary>
            public float Orientation;

            /// <summary>
            /// Gets or sets the particle's color.
            /// </summary>
            public Color Color;

            /// <summary>
            /// Gets or sets the particle's duration.
            /// </summary>
            public float Duration;

            /// <summary>
            /// Gets or sets the particle's scale.
            /// </summary>
            public Vector2 Scale = Vector2.One;

            /// <summary>
            /// Gets or sets the particle's life as a percentage.
            /// </summary>
            public float PercentLife = 1f;

            /// <summary>
            /// Gets or sets the particle's state.
            /// </summary>
            public ParticleState State;

            /// <summary>
            /// Gets or sets the origin of the particle.
            /// </summary>
            public static Vector2 Origin = new Vector2(4, 1);
        }

        /// <summary>
        /// Ring buffer over a fixed array: logical index i maps to (Start + i) mod length, so
        /// advancing Start drops the oldest entry without moving the others. Count is not checked
        /// here; CreateParticle keeps it within Capacity.
        /// </summary>
        private class CircularParticleArray
        {
            private int start;
            private Particle[] list;

            public int Start
            {
                get { return start; }
                set { start = value % list.Length; }
            }

            public int Count
            {
                get;
                set;
            }

            public int Capacity
            {
                get { return list.Length; }
            }

            public CircularParticleArray(int capacity)
            {
                list = new Particle[capacity];
            }

            public Particle this[int i]
            {
                get
                {
                    return list[(start + i) % list.Length];
                }
                set
                {
                    list[(start + i) % list.Length] = value;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// When the pool is full, the oldest particle (logical 0) is reused and Start advances,
        /// which makes it the newest. Example: with capacity 3 and Start 0, slot 0 is refilled and
        /// Start becomes 1, so the logical order is slots 1, 2, 0.
        /// </summary>
        public void CreateParticle(Vector2 position, Color tint, float duration, Vector2 scale, ParticleState state, float theta = 0)
        {
            Particle particle;

            if (particleList.Count == particleList.Capacity)
            {
                particle = particleList[0];
                particleList.Start++;
            }
            else
            {
                particle = particleList[particleList.Count];
                particleList.Count++;
            }

            particle.Texture = _LineParticle;

            particle.Position = position;
            particle.Color = tint;
            particle.Duration = duration;
            particle.PercentLife = 1f;
            particle.Scale = scale;
            particle.Orientation = theta;
            particle.State = state;
        }

        /// <summary>
        /// Stable compaction in one pass. j counts the dead particles seen so far, and each
        /// particle is swapped down by j, so live ones end up in order at the front and Count
        /// shrinks by j. A particle whose life drops below zero still gets its final update. A
        /// Duration of 30 gives roughly 30 updates of life, while a Duration of 0 makes the step
        /// infinite and drops the particle after one update.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            int j = 0;
            for (int i = 0; i < particleList.Count; i++)
            {
                Particle particle = particleList[i];

                updateParticle(particle);

                particle.PercentLife -= (1f / particle.Duration);

                Swap(particleList, i - j, i);
                if (particle.PercentLife < 0f)
                {
                    j++;
                }
            }
            particleList.Count -= j;
        }

        private static void Swap(CircularParticleArray list, int index1, int index2)
        {
            Particle particle = list[index1];
            list[index1] = list[index2];
            list[index2] = particle;
        }
        
        public override void Draw()
        {
            for (int i = 0; i < particleList.Count; i++)
            {
                Particle particle = particleList[i];
                _Engine.DrawSpriteObject(Panel, particle.Texture, particle.Position, null, particle.Color, particle.Orientation, Particle.Origin, particle.Scale, SpriteEffects.None,
                                        .3f);
            }

            base.Draw();
        }

        public override void SignalTicketOfItemReset() { }

        //Creates Fireworks-y confetti on new game
        public void CreateARandomFireWork(bool portrait, Random rand)
        {
            if (rand == null)
                return;

            int width = 1700;
            int height = 600;

            if (portrait)
            {
                width = 600;
                height = 1700;
            }

            // Hues are in ColorUtil sextant units. The second is the first plus 0 to 2, wrapped at
            // 6, so the pair is at most a third of the wheel apart.
            float hue0 = (float)rand.NextDouble() * 6;
            float hue1 = (hue0 + (float)rand.NextDouble() * 2.0f) % 6;
            Color color0 = ColorUtil.HSVToColor(hue0, 0.5f, 1);
            Color color1 = ColorUtil.HSVToColor(hue1, 0.5f, 1);

            // Landscape centres fall in X 200 to 1900 and Y 300 to 900; portrait centres fall in X
            // 200 to 800 and Y 300 to 2000.
            Vector2 location = new Vector2(200 + (float)rand.NextDouble() * width, 300 + (float)rand.NextDouble() * height);

            for (int i = 0; i < 45; i++)
            {
                // Speed is 60 * (1 - 1 / (9r + 1)) for r in [0, 1), running from 0 towards 54 and
                // skewed high: r 0.5 already gives about 49. Each velocity component is that speed
                // times a value in [-0.5, 0.5).
                float v = 30.0f * (1f - 1.0f / ((float)rand.NextDouble() * 9.0f + 1.0f)) * 2;

                ParticleState state = new ParticleState
                {
                    Velocity = new Vector2(
                        v * ((float)rand.NextDouble() - .5f),
                        v * ((float)rand.NextDouble() - .5f)),
                    LengthMultiplier = 1
                };

                Color c = Color.Lerp(color0, color1, (float)rand.NextDouble());
                // 45 particles from one point, each lasting about 30 updates, with colours mixed
                // at random between the two hues.
                CreateParticle(location, c, 30.0f, new Vector2(4, 1.5f), state);
            }

        }

        /// <summary>
        /// Uses the same speed curve scaled by 0.75 (up to about 40), with 2.5 times longer streaks
        /// and a 20-update life, in one given colour. A zero or negative amount or a null rand
        /// creates nothing.
        /// </summary>
        public void CreateBurst(Color color, Vector2 location, Random rand, int amount)
        {
            if (rand == null)
                return;

            if (amount < 0)
                return;

            for (int i = 0; i < amount; i++)
            {
                float v = 30.0f * (1f - 1.0f / ((float)rand.NextDouble() * 9.0f + 1.0f)) * 2;
                v = v * .75f;

                ParticleState state = new ParticleState
                {
                    Velocity = new Vector2(
                        v * ((float)rand.NextDouble() - .5f),
                        v * ((float)rand.NextDouble() - .5f)),
                    LengthMultiplier = 2.5f
                };

                CreateParticle(location, color, 20.0f, new Vector2(4, 1.5f), state);
            }

        }

        #endregion
    }
}
