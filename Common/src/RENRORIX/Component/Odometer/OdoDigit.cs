using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#nullable disable

namespace RENRORIX.Component.Odometer
{
    /// <summary>
    /// OdoDigit describes logic and functionlity associated with a single digit of an odometer.
    /// </summary>
    public abstract class OdoDigit : ScreenComponent
    {
        #region members
        /// <summary>
        /// Default acceleration of an odometer digit as it's in motion.
        /// </summary>
        public const float DEFAULT_ACCELERATION = 0.002f;
        /// <summary>
        /// Default MAX acceleration of an odometer digit.
        /// </summary>
        public const float DEFAULT_MAX_ACCELERATION = 0.02f;

        /// <summary>
        /// Velocity is capped by MaxVelocity, which starts at this value. The acceleration defaults
        /// are an order of magnitude apart (0.002 versus 0.02).
        /// </summary>
        public const float DEFAULT_MAX_VELOCITY = 100f;

        /// <summary>
        /// The next digit in the odometer sequence, in the ascending direction.
        /// </summary>
        public OdoDigit AscendingNeighbor;
        /// <summary>
        /// The next digit in the odometer sequence, in the descenting direction.
        /// </summary>
        public OdoDigit DescendingNeighbor;
        /// <summary>
        /// The value that this odometer digit is intending to rest on next.
        /// </summary>
        public byte FinalValue;
        /// <summary>
        /// The direction that this digit is currently spinning.
        /// </summary>
        public Odometer.SpinDirections SpinDirection { get; set;  }
        /// <summary>
        /// Used by subclasses; this base class only declares it.
        /// </summary>
        public bool FreeWheelFlag;
        public float RotationPosition;
        /// <summary>
        /// The acceleration that this odometer digit can reach while in motion.
        /// </summary>
        public float Acceleration;
        /// <summary>
        /// The current, global, maximum acceleration of any odometer digit while in motion.
        /// </summary>
        public float MaxAcceleration;
        /// <summary>
        /// Velocity and RotationPosition are public and mutable; subclasses and the parent odometer
        /// drive them.
        /// </summary>
        public float Velocity;
        public float MaxVelocity;
        /// <summary>
        /// Only changes through subclass implementations; GetCurrentValue exposes it read-only.
        /// </summary>
        protected byte _CurrentValue;
        /// <summary>
        /// A reference to the OdometerFont that provides the right textures and textures information to draw this digit.
        /// </summary>
        protected OdometerFont _OdoFont;
        public bool ShowDigit { get; set; }
        /// <summary>
        /// Backreference to parent odometer object, conatins odometer labels and any logic passed up from digits.
        /// </summary>
        protected Odometer _Odometer;

        #endregion

        #region methods

        /// <summary>
        /// The base component is attached to the odometer's parent rather than the odometer itself.
        /// After construction the digit is removed from the component list, so it is only drawn
        /// when the owning Odometer draws it.
        /// </summary>
        public OdoDigit(Odometer parent, IMCPContentMgr _contentmanager, PanelScaler panel, OdometerFont odofont) :
            base(parent.Parent, _contentmanager, panel)
        {
            _OdoFont = odofont;
            _Odometer = parent;
            // Scale starts at one; any scaling comes from the PanelScaler chain.
            Scale = Vector2.One;
            MaxAcceleration = DEFAULT_MAX_ACCELERATION;
            Acceleration = DEFAULT_ACCELERATION;
            MaxVelocity = DEFAULT_MAX_VELOCITY;
            if (odofont != null)
            {
                Microsoft.Xna.Framework.Rectangle tempRec;
                Texture2D tempTxt;
                // Only the rectangle of digit 0 is read; every digit is assumed to share its size.
                odofont.GetDigit(0, out tempRec, out tempTxt);
                _Width = tempRec.Width;
                _Height = tempRec.Height;
            }
            // The panel is sized from the glyph of digit 0 and clamped to at least 1x1, so a null
            // font or an empty glyph still gives a valid panel.
            _Panel = new PanelScaler(parent.Parent, _contentmanager, panel, "OdoDigit Panel", _Width > 0 ? _Width : 1, _Height > 0 ? _Height : 1);

            // Odometer digits don't need any LoadContent.
            _Initialized = true;
            // Initialized and Done are set here because a digit never loads content of its own, so
            // it never waits on a load step.
            _Done = true;

            // Odometer digit drawcalls are performed by their parent Odometer.
            RemoveComponent();
        }
        /// <summary>
        /// Tell this OdoDigit to roll to the next value (parameter, destination)
        /// </summary>
        /// <param name="value"></param>
        public abstract void RollToValue(byte value);
        /// <summary>
        /// Get this OdoDigit's current value.
        /// </summary>
        /// <returns></returns>
        public byte GetCurrentValue()
        {
            return _CurrentValue;
        }
        /// <summary>
        /// Tell this OdoDigit to quickly adjust to a certain value.
        /// Used in resetting a dirty odometer, brute forces
        /// </summary>
        /// <param name="value"></param>
        public abstract void SnapToValue(byte value);
        /// <summary>
        /// Tell this digit to roll back over top of itself
        /// Basically the upward sawtooth of an odometer
        /// (0 --> 1 ... then roll to 0)
        /// </summary>
        /// <param name="position"></param>
        public abstract void RolloverEvent(float position);
        /// <summary>
        /// Increment the value of this digit by 1 (+/- 1)
        /// </summary>
        public abstract void IncrCarry();
        /// <summary>
        /// Sets the pointers to the OdoDigit's ascending, and descending, neighbors in the sequence.
        /// </summary>
        /// <param name="ascendingneighbor"></param>
        /// <param name="descendingneighbor"></param>
        public virtual void SetNeighborDigits(OdoDigit ascendingneighbor, OdoDigit descendingneighbor)
        {
            // Either neighbour may be null, for example at the ends of the sequence; nothing here
            // checks them.
            AscendingNeighbor = ascendingneighbor;
            DescendingNeighbor = descendingneighbor;
        }
        #endregion

        #region ScreenComponent Overrides
        /// <summary>
        /// OdoDigit implementation of Dispose. Unhooks references.
        /// </summary>
        public override void Dispose()
        {
            // Only the references are dropped; the font is shared with other digits and is not
            // disposed here.
            _OdoFont = null;
            _Odometer = null;
        }
        #endregion
    }
}
