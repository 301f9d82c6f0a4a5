/*
 * Fades an on-screen button's colour back and forth between its own colour and PulseColor while
 * PulseOn is set. Each Update uses |cos(position)| as the lerp weight and advances position by the
 * elapsed milliseconds times a step derived from PulseRate, wrapping at π; with pulsing off, the
 * button shows its own colour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;

using RENRORIX.Contracts;
using RENRORIX.Component;

namespace RENRORIX
{
    public class PulsingButton : OnScreenButton
    {
        protected bool _PulseOn;
        /// <summary>
        /// Setting the same value does nothing. Switching pulsing on restarts at position 0, which
        /// shows the button's own colour.
        /// </summary>
        public bool PulseOn
        {
            get
            {
                return _PulseOn;
            }
            set
            {
                if (value == _PulseOn)
                {
                    return;
                }
                _PulseOn = value;
                if (_PulseOn)
                {
                    _PulsePosition = 0f;
                    base._BtnColor = _PulseBtnColor;
                }
            }
        }

        protected float _PulsePosition;

        protected uint _PulseRate = 1000;
        /// <summary>
        /// Values under 50 are raised to 50. The step is π/(2·rate) radians per millisecond, so
        /// position covers π in 2·rate ms; at 1000 a full cycle from own colour to PulseColor and
        /// back takes 2000 ms.
        /// </summary>
        public uint PulseRate
        {
            get
            {
                return _PulseRate;
            }
            set
            {
                _PulseRate = value;
                if (_PulseRate < 50)
                    _PulseRate = 50;

                _PulseStepVal = Math.PI / (2 * _PulseRate);
            }
        }
        /// <summary>
        /// Matches the default rate of 1000.
        /// </summary>
        protected double _PulseStepVal = Math.PI / 2000.0;

        /// <summary>
        /// Sets the resting colour the pulse returns to; the colour actually displayed is
        /// base.ButtonColor, which Update writes each frame.
        /// </summary>
        public Color ButtonColor
        {
            get
            {
                return _PulseBtnColor;
            }
            set
            {
                _PulseBtnColor = value;
            }
        }
        protected Color _PulseBtnColor = Color.Black;
        public Color PulseColor = Color.Black;

        public PulsingButton(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, Vector2 position, int width, int height, string fontname, string btntext, Color btnColor, ButtonBase.ButtonType btntype, ButtonBase.OSButtonState startingstate, Keys hotkey) :
            base(parentScreen, contentManager, panel, position, width, height, fontname, btntext, btnColor, btntype, startingstate, hotkey)
        {
            _PulseBtnColor = btnColor;
        }

        public PulsingButton(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, Vector2 position, int width, int height, Color btnColor, ButtonBase.ButtonType btnType, ButtonBase.OSButtonState startingState, Keys hotkey, string upTextureName = "!Default", string downTextureName = "!Default", string highlightTextureName = "!Default", string focusTextureName = "!Default", string fontName = "!Default", string btnText = null) :
            base(parentScreen, contentManager, panel, position, width, height, btnColor, btnType, startingState, hotkey, upTextureName, downTextureName, highlightTextureName, focusTextureName, null, fontName, btnText)
        {
            _PulseBtnColor = btnColor;
        }

        public override void Update(GameTime gameTime)
        {
            if (PulseOn)
            {
                // A weight of 1 at position 0 gives the button colour, and 0 at π/2 gives
                // PulseColor.
                base.ButtonColor = Color.Lerp(PulseColor, _PulseBtnColor, (float)Math.Abs(Math.Cos((double)_PulsePosition)));
                _PulsePosition += (float)(_PulseStepVal * gameTime.ElapsedGameTime.Ticks / (double)TimeSpan.TicksPerMillisecond);
                if (_PulsePosition > Math.PI)
                {
                    // Subtracting π keeps the same phase, since |cos| repeats every π.
                    _PulsePosition -= MathHelper.Pi;
                }
            }
            else
            {
                base.ButtonColor = _PulseBtnColor;
            }
            base.Update(gameTime);
        }
    }
}
