/*
 * A horizontal slider holding a value between a minimum and a maximum. Touch and horizontal drag
 * gestures map the touch X within the control's width to a value. SetSliderValue clamps that
 * value, stores the filled fraction and notifies listeners, and Draw renders a track, end stoppers
 * and a knob at that fraction. InitializeSliders sets the range, size and styling, then reapplies
 * the current value to the new range.
 */
using Common;
using Common.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using RENRORIX.Contracts;
using RENRORIX.Component;
using RENRORIX;

namespace Common.MenuCreation
{
    public class Slider : ScreenComponent
    {
        public delegate void SliderValueChangedDelegate(float val);

        /// <summary>
        /// A single multicast delegate holds all listeners; AddOnValueChangedListener prevents
        /// duplicates and Dispose clears it.
        /// </summary>
        private SliderValueChangedDelegate OnSliderValueChanged;

        public float CurrentValue => _Currentvalue;

        public float MinValue => _MinValue;
        public float MaxValue => _MaxValue;

        private Texture2D _SliderIndicator;

        private float _Currentvalue = 0.0f;
        /// <summary>
        /// The value's place in the range, from 0 to 1, kept in step by SetSliderValue; Draw uses
        /// it for the knob and the split of the track.
        /// </summary>
        private float _PercentFill = 0.0f;

        private float _MaxValue = 1.0f;
        private float _MinValue = 0.0f;

        private int _SliderThickness = 1;

        private Color _InactiveBGColor = Color.DarkGray;
        private Color _ActiveBGColor = Color.LightGray;

        private int _StopperHeight = 5;

        public Slider(IGameScreen parent, IMCPContentMgr manager, PanelScaler panel)
            : base(parent, manager ,panel)
        {
            _Initialized = true;
            Visible = true;
            // A default 3-pixel knob texture, replaced by InitializeSliders with one sized by its
            // radius.
            _SliderIndicator = RoundedRectangle.CreateRectangle(_Engine.GraphicsDevice, 3, 3, 3, Color.White);

            OnTouchGesture += OnSliderTouch;
            OnHorizontalDragGesture += OnSliderTouch;
        }
        
        private void OnSliderTouch(GestureSample gesture, ref bool handled)
        {
            // Touch position in the control's own coordinates. For example, width 200, range 0 to
            // 10 and touch X 50 give 2.5. Touches beyond either end are clamped by SetSliderValue.
            Vector2 realPosOfTouch = _Engine.InputMgr.GetRelativeCoordinates(this, gesture.Position) - this.Position;
            if (Width > 0)
            {
                float lengthOfSlider = _MinValue + realPosOfTouch.X / Width * (_MaxValue - _MinValue);
                SetSliderValue(lengthOfSlider);
                handled = true;
            }
            
        }

        public void AddOnValueChangedListener(SliderValueChangedDelegate listener)
        {
            // Removing first means that registering the same listener twice still calls it only
            // once.
            OnSliderValueChanged -= listener;
            OnSliderValueChanged += listener;
        }

        public void InitializeSliders(float min, float max, Color notActiveSliderColor, Color activeSliderColor, int width, int height, int sliderRadius = 9, int sliderthickness = 1, int stopperHeight = 5)
        {
            // An empty or reversed range falls back to 0 to 1, and sizes and styling values are
            // floored rather than rejected.
            if (min >= max)
            {
                min = 0;
                max = 1;
            }
            _MinValue = min;
            _MaxValue = max;
            if (width < 0)
            {
                width = 0;
            }
            this.Width = width;

            if (height < 0)
            {
                height = 0;
            }
            this.Height = height;

            if (sliderRadius < 4)
            {
                sliderRadius = 4;
            }
            if (sliderthickness < 1)
            {
                sliderthickness = 1;
            }

            _SliderIndicator = RoundedRectangle.CreateRectangle(_Engine.GraphicsDevice, sliderRadius, sliderRadius, sliderRadius, Color.White);

            _SliderThickness = sliderthickness;
            _InactiveBGColor = notActiveSliderColor;
            _ActiveBGColor = activeSliderColor;


            if(stopperHeight < 0)
                stopperHeight = 0;

            this._StopperHeight = stopperHeight;

            // Re-clamps the held value into the new range and refreshes the fill; listeners fire
            // if that clamp changed the value.
            SetSliderValue(_Currentvalue);
        }

        public void SetSliderValue(float val, bool silentChange = false)
        {
            float oldValue = _Currentvalue;

            if(val < _MinValue)
                val = _MinValue;

            if (val > _MaxValue)
                val = _MaxValue;
            _Currentvalue = val;

            float range = _MaxValue - _MinValue;

            // Fill fraction; for example, range 2 to 6 and value 5 give 0.75.
            _PercentFill = range == 0 ? 0 : (_Currentvalue - _MinValue) / range;

            // Listeners fire only when the value actually changes and the change is not silent.
            if(!silentChange && oldValue != _Currentvalue)
            {
                OnSliderValueChanged?.Invoke(_Currentvalue);
            }
        }

        public override void Input()
        {
            base.Input();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw()
        {
            if(Width > 0 && Height > 0 && Visible == true)
            {
                // Track, stoppers and knob are all centred vertically at half the height, using
                // integer division.
                Vector2 heightPositioning = new Vector2(0, Height / 2);
                _Engine.DrawRectObject(this.Panel, this.Position + heightPositioning, 1, 1, _InactiveBGColor, 0, Vector2.Zero, new Vector2(Width, _SliderThickness), this.Depth + 0.001f);

                if (_StopperHeight > 0)
                {
                    _Engine.DrawRectObject(this.Panel, this.Position  + new Vector2(-1, -_StopperHeight) + heightPositioning, 1, _StopperHeight * 2, _InactiveBGColor, 0, Vector2.Zero, Vector2.One, this.Depth + 0.001f);
                    _Engine.DrawRectObject(this.Panel, this.Position + new Vector2(Width + 1, -_StopperHeight) + heightPositioning, 1, _StopperHeight * 2, _InactiveBGColor, 0, Vector2.Zero, Vector2.One, this.Depth + 0.001f);
                }
                // The active colour covers the track from the knob to the right end, drawn over
                // the full inactive line.
                _Engine.DrawRectObject(this.Panel, this.Position + new Vector2(Width * _PercentFill, 0) + heightPositioning, 1, 1, _ActiveBGColor, 0, Vector2.Zero, new Vector2(Width * (1 - _PercentFill), _SliderThickness), this.Depth + 0.001f);


                if (_SliderIndicator != null)
                {
                    // The knob is centred on the fill point and drawn at the control's own depth,
                    // while the other parts are drawn at depth + 0.001.
                    _Engine.DrawSpriteObject(this.Panel, _SliderIndicator, new Vector2(Position.X + _PercentFill * Width, Position.Y) + heightPositioning, null, _ActiveBGColor, 0, new Vector2(_SliderIndicator.Width / 2, _SliderIndicator.Height / 2), Vector2.One, SpriteEffects.None, this.Depth);
                }

                base.Draw();
            }
        }

        public override void Dispose()
        {
            // Gesture handlers are detached and listeners dropped before the base dispose.
            OnTouchGesture -= OnSliderTouch;
            OnHorizontalDragGesture -= OnSliderTouch;
            OnSliderValueChanged = null;
            base.Dispose();
        }

        public override void SignalTicketOfItemReset()
        {

        }

    }
}
