/*
 * Animates a pulsing set of concentric rings around the marker centre. The constructor first lets
 * a variable resolver set the begin and end ring colours. It then forces the marker properties
 * into usable radii, thicknesses and timings and precomputes each ring's start and end time within
 * one pulse. On each Update, total game time is mapped into the pulse-plus-pause cycle, and every
 * ring inside its window gets an interpolated radius, thickness, colour and alpha. Draw renders
 * the rings that Update marked visible, and the colour properties are lock-guarded because the
 * resolver's change callback can set them.
 */
using System;
using System.Linq;
using ContentManager.DataModel.Wayfinding;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using AlvoNo.Labeling;
using Microsoft.Xna.Framework;

namespace AlvoNo.Wayfinding.Markers
{
    public class BeaconMarkerComponent : MarkerComponent
    {
        /// <summary>
        /// Separate lock objects for the two colours, so reading one never waits on a write of the
        /// other.
        /// </summary>
        private readonly object _BeginColorSync = new object();
        private readonly object _EndColorSync = new object();
        private BeaconMarkerVariableResolver _VariableResolver;
        /// <summary>
        /// Number of fade alphas: 0 falls back to the colours' own alpha, 1 gives a constant alpha,
        /// and 2 or more are interpolated by radius.
        /// </summary>
        private readonly int _TotalAlphas;

        /// <summary>
        /// Per-ring state. It is a struct held in an array, so Update writes through
        /// _RingArray[index] to change the stored element rather than a copy.
        /// </summary>
        public struct RingParams
        {
            public Vector2 Position;
            public Vector2 Origin;
            public int CurrentRadius;
            public float CurrentThickness;
            public Color CurrentColor;
            public ulong StartTimeOffset;
            public ulong EndTimeOffset;
            public bool Visible;
        }

        protected int RingCount { get; }
        protected float RingSpacing { get; }
        protected float BeginRadius { get; }
        protected float EndRadius { get; }
        protected float BeginThickness { get; }
        protected float EndThickness { get; }
        protected int[] FadeAlphas { get; }
        protected ulong PulseDuration { get; }
        protected ulong PauseInterval { get; }
        protected RingParams[] _RingArray;

        private System.Drawing.Color _BeginColor;

        public System.Drawing.Color BeginColor
        {
            get
            {
                lock (_BeginColorSync)
                {
                    return _BeginColor;
                }
            }
            set
            {
                lock (_BeginColorSync)
                {
                    _BeginColor = value;
                }
            }
        }

        private System.Drawing.Color _EndColor;

        public System.Drawing.Color EndColor
        {
            get
            {
                lock (_EndColorSync)
                {
                    return _EndColor;
                }
            }
            set
            {
                lock (_EndColorSync)
                {
                    _EndColor = value;
                }
            }
        }

        #region Constructors

        public BeaconMarkerComponent(
            IGameScreen parentScreen,
            IMCPContentMgr contentManager,
            RENRORIX.PanelScaler panel,
            IExpandingDataHelper dataHelper,
            int startingWidth,
            int startingHeight,
            MarkerData markerData)
            : base(parentScreen, contentManager, panel, dataHelper, startingWidth, startingHeight, markerData)
        {
            // Colours are resolved before anything else; the resolver reads MarkerData, which the
            // base constructor has already stored.
            _VariableResolver = new BeaconMarkerVariableResolver(this, DataHelper.Variables, ECHelper);
            _VariableResolver.ResolveVariables();

            var m = markerData.MarkerProperties;
            // Each value below is forced into a usable range, starting with at least one ring and
            // a non-negative begin radius.
            RingCount = (m.RingsPerIteration > 0) ? m.RingsPerIteration : 1;

            var addOffset = m.BeginDiameter / 2f;
            BeginRadius = (addOffset >= 0) ? addOffset : 0;

            addOffset = m.EndDiameter / 2f;
            // The end radius must exceed the begin radius, so an equal or smaller end becomes
            // begin + 1; for example, diameters 10 and 6 give radii 5 and 6.
            EndRadius = (addOffset > BeginRadius) ? addOffset : BeginRadius + 1;

            // Spacing and thicknesses outside 0 to the radius they are measured against fall back
            // to that radius.
            RingSpacing = (m.RingSpacing >= 0) && (m.RingSpacing <= EndRadius) ? m.RingSpacing : EndRadius;
            BeginThickness = (m.BeginThickness >= 0) && (m.BeginThickness <= BeginRadius) ? m.BeginThickness : BeginRadius;
            EndThickness = (m.EndThickness >= 0) && (m.EndThickness <= EndRadius) ? m.EndThickness : EndRadius;
            // Clamping before the cast turns negative durations into 0 instead of huge unsigned
            // values.
            PulseDuration = (ulong)MathHelper.Clamp(m.Duration, 0, int.MaxValue);
            PauseInterval = (ulong)MathHelper.Clamp(m.IterationInterval, 0, int.MaxValue);
            // FadeAlphas is indexed at [i] and [i + 1] in Update when it has at least two
            // entries.
            FadeAlphas = m.Alphas.ToArray();
            _TotalAlphas = FadeAlphas.Length;

            // Runs last because it needs the final RingCount, radii, spacing and PulseDuration, as
            // well as the component's Width and Height.
            CalculateRingCollection();
        }

        #endregion

        #region MarkerComponent overrides

        protected void CalculateRingCollection()
        {
            _RingArray = new RingParams[RingCount];

            var halfSpacing = (double)RingSpacing / 2f;
            // totalRingTime is a rate in pixels per second: the distance the last ring covers,
            // including half the spacing of lag per extra ring, divided by the pulse length.
            // Example: 3 rings, spacing 20, radii 0 to 50 and a 1000 ms pulse give (2 × 10 + 50) ×
            // 1000 / 1000 = 70, so each ring needs 50 × 1000 / 70 ≈ 714 ms to grow.
            var totalRingTime = (((RingCount - 1) * halfSpacing) + EndRadius - BeginRadius) * 1000 / PulseDuration;
            var ringDuration = (EndRadius - BeginRadius) * 1000 / totalRingTime;
            // The start times spread the remaining time evenly. In the example, (1000 - 714)/2
            // gives about 143 ms between ring starts. A single ring starts at 0.
            var ringOffsetTime = (RingCount > 1) ? (PulseDuration - ringDuration) / (float)(RingCount - 1) : 0;

            for (var ringIndex = 0; ringIndex < RingCount; ringIndex++)
            {
                _RingArray[ringIndex] = new RingParams();
                // Origin is the component centre; Position starts there and is recomputed in
                // Update once the ring has a radius.
                _RingArray[ringIndex].Origin = new Vector2(Width / 2f, Height / 2f);
                _RingArray[ringIndex].Position = _RingArray[ringIndex].Origin;
                // Start times step by ringOffsetTime, and every ring stays in its window for the
                // same ringDuration.
                _RingArray[ringIndex].StartTimeOffset = (ulong)(ringOffsetTime * ringIndex);
                _RingArray[ringIndex].EndTimeOffset = (ulong)(_RingArray[ringIndex].StartTimeOffset + ringDuration);
            }
        }

        public override void Update(GameTime gameTime)
        {
            var totalMs = (ulong)gameTime.TotalGameTime.TotalMilliseconds;
            var pulseCycle = PulseDuration + PauseInterval;
            // The last ring's window ends by PulseDuration, so during the pause no ring is
            // visible. With a 1000 ms pulse and a 500 ms pause, 3200 ms of game time gives offset
            // 200. A zero cycle keeps the offset at 0.
            var pulseOffset = (pulseCycle > 0) ? totalMs % pulseCycle : 0;

            for (var ringIndex = 0; ringIndex < RingCount; ringIndex++)
            {
                if (pulseOffset >= _RingArray[ringIndex].StartTimeOffset && pulseOffset < _RingArray[ringIndex].EndTimeOffset)
                {
                    _RingArray[ringIndex].Visible = true;

                    var ringDuration = Convert.ToSingle(_RingArray[ringIndex].EndTimeOffset - _RingArray[ringIndex].StartTimeOffset);
                    // This is the progress through the ring's own window, from 0 to 1. In the
                    // example, ring 1 spans 142 to 856 ms, so at offset 200 it is 58/714 ≈ 0.08
                    // along, which gives radius 4 after truncation.
                    var interpolationAmount = MathHelper.Clamp(Convert.ToSingle(pulseOffset - _RingArray[ringIndex].StartTimeOffset) / ringDuration, 0, 1);

                    _RingArray[ringIndex].CurrentRadius = (int)MathHelper.Lerp(BeginRadius, EndRadius, interpolationAmount);
                    _RingArray[ringIndex].Position =
                        new Vector2(Width - _RingArray[ringIndex].CurrentRadius, Height - _RingArray[ringIndex].CurrentRadius);

                    _RingArray[ringIndex].CurrentThickness = (int)MathHelper.Lerp(BeginThickness, EndThickness, interpolationAmount);

                    // Each colour is read once, so all four channels come from one snapshot even
                    // if the resolver changes a colour during this update.
                    var beginColor = BeginColor;
                    var endColor = EndColor;
                    int r = (int)((beginColor.R * (1f - interpolationAmount)) + (endColor.R * interpolationAmount));
                    int g = (int)((beginColor.G * (1f - interpolationAmount)) + (endColor.G * interpolationAmount));
                    int b = (int)((beginColor.B * (1f - interpolationAmount)) + (endColor.B * interpolationAmount));

                    // The alpha table spans radius 0 to EndRadius. With three alphas and EndRadius
                    // 50, radius 25 gives index 1.0 and so exactly FadeAlphas[1], while radius 10
                    // gives 0.4, which is 40% of the way from FadeAlphas[0] to FadeAlphas[1].
                    var fadeIndexReal = ((float)_RingArray[ringIndex].CurrentRadius) * (_TotalAlphas - 1) / ((float)EndRadius);
                    var fadeIndexInteger = (int)fadeIndexReal;
                    var fadeInterpolationAmount = fadeIndexReal - fadeIndexInteger;
                    float a = (_TotalAlphas >= 2)
                        ? MathHelper.Lerp(FadeAlphas[fadeIndexInteger], FadeAlphas[fadeIndexInteger + 1], fadeInterpolationAmount)
                        : (_TotalAlphas == 1)
                            ? FadeAlphas[0]
                            : (beginColor.A * (1f - interpolationAmount)) + (endColor.A * interpolationAmount);

                    _RingArray[ringIndex].CurrentColor = new Color(r, g, b, (int)a);
                }
                else
                {
                    // Rings outside their window keep their last values but are skipped by Draw.
                    _RingArray[ringIndex].Visible = false;
                }
            }

            base.Update(gameTime);
        }

        public override void Draw()
        {
            // Each visible ring is drawn with its diameter as both width and height; r is a copy
            // of the struct and is only read.
            for (int i = 0; i < RingCount; i++)
            {
                var r = _RingArray[i];
                if (r.Visible)
                {
                    _Engine.DrawEllipseObject(
                        this,
                        r.Position,
                        r.CurrentRadius * 2,
                        r.CurrentRadius * 2,
                        r.CurrentColor,
                        0.0f,
                        r.CurrentThickness,
                        r.Origin,
                        Vector2.One,
                        Depth,
                        null,
                        false,
                        false,
                        true,
                        null,
                        0u);
                }
            }

            base.Draw();
        }

        public override void Dispose()
        {
            // Nulling after the null-conditional call keeps a second Dispose from reaching the
            // resolver again.
            _VariableResolver?.Dispose();
            _VariableResolver = null;

            base.Dispose();
        }

        #endregion
    }
}
