/*
 * Keeps three rolling histories of 500 timing samples, one each for input, update and draw, and
 * renders them as stacked, semi-transparent bar graphs. Callers push one sample at a time through
 * the Append methods, which shift the history left and put the new value at the end. Draw walks
 * all three arrays by index and draws a bar for every non-zero entry.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX.Contracts;
namespace RENRORIX.Component {
    public class PerformanceMonitor : ScreenComponent {
        /// <summary>
        /// Also the number of bars per graph; at two pixels each, a full graph spans 1000 pixels.
        /// </summary>
        protected const int MAX_SAMPLES = 500;

        /// <summary>
        /// Zero marks a slot that was never filled, because appended values are clamped to at least
        /// 1.
        /// </summary>
        protected long[] _InputSamples = new long[MAX_SAMPLES];
        protected long[] _UpdateSamples = new long[MAX_SAMPLES];
        protected long[] _DrawSamples = new long[MAX_SAMPLES];

        Color _InputColor = new Color(new Vector4(1.0f, 0.0f, 0.0f, 0.5f));
        /// <summary>
        /// Draw adds the start position twice, so the bar baselines sit at twice these Y values:
        /// 300 for input, 600 for update and 900 for draw.
        /// </summary>
        Vector2 _InputStartPos = new Vector2(0.0f, 150.0f);

        Color _UpdateColor = new Color(new Vector4(0.0f, 1.0f, 0.0f, 0.5f));
        Vector2 _UpdateStartPos = new Vector2(0.0f, 300.0f);

        Color _DrawColor = new Color(new Vector4(0.0f, 0.0f, 1.0f, 0.5f));
        Vector2 _DrawStartPos = new Vector2(0.0f, 450.0f);

        /// <summary>
        /// Constructor
        /// </summary>
        public PerformanceMonitor(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
            Initialized = true;
            Visible = true;
        }
        /// <summary>
        /// Called by the IGameScreen when we need to set the Component back to "like new" state
        /// </summary>
        public override void SignalTicketOfItemReset()
        {
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public void AppendInputSample(long inputSample)
        {
            // Moves every sample one slot toward index 0 and drops the oldest, so each append
            // costs 499 copies.
            for (int i = 0; i < MAX_SAMPLES - 1; ++i)
            {
                _InputSamples[i] = _InputSamples[i + 1];
            }

            // A zero or negative sample becomes 1, so it still draws and stays distinct from an
            // empty slot.
            if (inputSample < 1)
            {
                inputSample = 1;
            }

            _InputSamples[MAX_SAMPLES - 1] = inputSample;
        }

        public void AppendUpdateSample(long updateSample)
        {
            for (int i = 0; i < MAX_SAMPLES - 1; ++i)
            {
                _UpdateSamples[i] = _UpdateSamples[i + 1];
            }

            if (updateSample < 1)
            {
                updateSample = 1;
            }

            _UpdateSamples[MAX_SAMPLES - 1] = updateSample;
        }

        public void AppendDrawSample(long drawSample)
        {
            for (int i = 0; i < MAX_SAMPLES - 1; ++i)
            {
                _DrawSamples[i] = _DrawSamples[i + 1];
            }

            if (drawSample < 1)
            {
                drawSample = 1;
            }

            _DrawSamples[MAX_SAMPLES - 1] = drawSample;
        }

        public override void Draw()
        {
            for (int i = 0; i < MAX_SAMPLES; ++i)
            {
                if (_InputSamples[i] != 0)
                {
                    // Example: sample 40 at index 10 gives (20, 150 - 40) + (0, 150) = (20, 260),
                    // a 2 by 40 bar ending at y 300. The newest sample is drawn furthest right.
                    _Engine.DrawRectObject(Parent, new Vector2(i * 2, _InputStartPos.Y - _InputSamples[i]) + _InputStartPos,
                            2, (int)_InputSamples[i], _InputColor, 0.0f, Vector2.Zero, Vector2.One, 0.0f,
                            (Effect)null, false, true, (DepthStencilState)null);
                }

                if (_UpdateSamples[i] != 0)
                {
                    _Engine.DrawRectObject(Parent, new Vector2(i * 2, _UpdateStartPos.Y - _UpdateSamples[i]) + _UpdateStartPos,
                            2, (int)_UpdateSamples[i], _UpdateColor, 0.0f, Vector2.Zero, Vector2.One, 0.0f,
                            (Effect)null, false, true, (DepthStencilState)null);
                }

                if (_DrawSamples[i] != 0)
                {
                    _Engine.DrawRectObject(Parent, new Vector2(i * 2, _DrawStartPos.Y - _DrawSamples[i]) + _DrawStartPos,
                            2, (int)_DrawSamples[i], _DrawColor, 0.0f, Vector2.Zero, Vector2.One, 0.0f,
                            (Effect)null, false, true, (DepthStencilState)null);
                }
            }

            base.Draw();
        }

    }
}
