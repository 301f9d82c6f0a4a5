/*
 * Shows a numeric value as a row of up to sixteen digit objects, with a currency sign, separators
 * and a decimal point, and moves it toward a target that is read each frame from a data-store item
 * or a string. Digit 0 is the least significant, and when fractionals are shown, digits 0 and 1
 * sit after the decimal point. Update reads the source, then RollToValue or SnapToValue sets each
 * digit's target, and only the lowest driven digit is advanced, with a velocity capped by the
 * remaining distance. RepositionDigits lays out the visible elements inside a PanelScaler and
 * scales it to Width and Height. Setters raise RepositionFlag or _NeedToReinitialize, and Update
 * acts on those flags.
 */
#region

using System;
using System.Diagnostics;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using RENRORIX.Contracts;

#endregion

namespace RENRORIX.Component.Odometer
{
    /// <summary>
    /// Implements IOdometerControl on top of ScreenComponent. The _Digits array, the symbol layout
    /// and the current and final values are shared state that the setters, Update, Draw and
    /// RepositionDigits all read.
    /// </summary>
    public class Odometer : ScreenComponent, IOdometerControl
    {
        /// <summary>
        /// Lower bound on digit slots in the width budget of RepositionDigits, so short values are
        /// scaled as if this many digits were present.
        /// </summary>
        public const int DEFAULT_OPTIMUM_DIGITS = 6;
        /// <summary>
        /// Measured in raw units, which are hundredths when fractionals show. A rise larger than
        /// this jumps instead of rolling, and the same value scales the slow-down curve in Update.
        /// </summary>
        public const int DEFAULT_SNAP_THRESHOLD = 2000;
        /// <summary>
        /// Number of digit objects always created, the two fractional positions included.
        /// </summary>
        public const int MAX_DIGITS = 16;
        /// <summary>
        /// One separator slot for each position after digits 5, 8, 11 and 14, the only places
        /// RepositionDigits puts a separator.
        /// </summary>
        public const int MAX_COMMAS = 4;

        /// <summary>
        /// Chooses the digit class in InitializeOdometer: Spinner builds OdoSpinner, and the other
        /// three values all build OdoWheel.
        /// </summary>
        public enum OdometerType
        {
            Wheel = 0,
            Spinner,
            Flipper,
            Animated
        }

        /// <summary>
        /// Selects what Update reads: a data-store item found by name, or the string given to
        /// SetDataSource.
        /// </summary>
        public enum DataSourceType
        {
            DataStore = 0,
            Variable,

            /// <summary>
            /// Has the same value as DataStore, so either spelling selects the same switch case.
            /// </summary>
            Datastore = DataStore
        }

        /// <summary>
        /// Values written into the base StatusCode. CheckDone picks its minimum time by whether the
        /// code is DRAWINGVALUES.
        /// </summary>
        public enum StatusCodes
        {
            NULL = -1,
            CHANGEDDATA,
            DRAWINGVALUES
        }

        /// <summary>
        /// Handed to each digit by the Spindirection setter. TopToBottom is value 0, so it is what
        /// an unset field holds.
        /// </summary>
        public enum SpinDirections
        {
            TopToBottom = 0,
            BottomToTop = 1,

            // The names the digit wheels use: the digits roll up from the bottom or down from
            // the top.
            UPWARD = BottomToTop,
            DOWNWARD = TopToBottom
        }

        //Member Variables :

        protected IMCPSystemEvent _WinEvent = null;
        /// <summary>
        /// Win and clear events subscribed in SetDataSource. IsJackpotWinOccurring polls them to
        /// decide whether Update snaps instead of rolling.
        /// </summary>
        protected IMCPSystemEvent _ClearEvent = null;

        protected DataSourceType _DataSourceType;

        /// <summary>
        /// Text source for DataSourceType.Variable, parsed with Convert.ToUInt32 on each Update.
        /// </summary>
        protected string _VariableValue;

        /// <summary>
        /// Used both as the data-store key and as the suffix of the WIN_ and CLEAR_ event names.
        /// </summary>
        private string _LevelName = string.Empty;

        /// <summary>
        /// Cached data-store item. While it is null, Update retries the lookup every frame.
        /// </summary>
        protected IDSItem _DataValueItem;

        /// <summary>
        /// Index 0 is the lowest digit, and each element is linked to its neighbours in
        /// InitializeOdometer.
        /// </summary>
        protected OdoDigit[] _Digits;

        protected SymbolInfo _CurrencySymbol;
        /// <summary>
        /// An array of structs, so elements are changed in place. InitializeOdometer replaces the
        /// array, which clears every ShowHide flag.
        /// </summary>
        protected SymbolInfo[] _Commas = new SymbolInfo[MAX_COMMAS];
        protected SymbolInfo _Decimal;

        /// <summary>
        /// Rebuilt from the digits' current values after each roll and each Update, so it tracks
        /// what is displayed rather than the target.
        /// </summary>
        protected ulong _CurrentValue;
        /// <summary>
        /// Target value in raw units. RollToValue treats any value below it as a reason to snap.
        /// </summary>
        protected ulong _FinalValue;

        /// <summary>
        /// Recomputed every Update from the remaining distance, and never lower than 0.5.
        /// </summary>
        protected float _ClampedMaxVelocity;

        /// <summary>
        /// Once set, the not-found and conversion messages on the data-store lookup path stop. This
        /// class never clears it.
        /// </summary>
        protected bool _SetDataSourceErrorMute;

        private PanelScaler _OdometerRenderPanel;
        protected Texture2D _BackgroundTex;
        protected OdometerFont _OdoFont;

        /// <summary>
        /// Raised by every layout-affecting setter. This class clears it only at the end of a
        /// RepositionDigits call that finds digits to lay out.
        /// </summary>
        public bool RepositionFlag;

        /// <summary>
        /// OdoJustify.Right is value 0, so an odometer whose Justify is never set is right-aligned.
        /// </summary>
        protected OdoJustify _Justify;

        protected SpinDirections _SpinDirection;

        protected IAssetTicket _FontImageAssetTicket;
        protected string _FontName;
        protected OdometerType _OdoType;
        protected byte _FramesPerDigit;
        /// <summary>
        /// Both coefficients stay within 1 to 10 through their properties. Acceleration becomes
        /// 0.0015 times this value per roll, and deceleration shapes the velocity cap in Update.
        /// </summary>
        protected float _accelCoefficient = 5;
        protected float _decelCoefficient = 5;

        protected int _JackpotLevelIndex = -1;

        protected byte _OptimumDigits;
        protected bool _ShowLeadingZeros;
        protected bool _TrailingCurrencySymbol;
        protected bool _DisplayFractionals;
        protected bool _DisplaySeperators;
        protected bool _DisplayCurrencySymbol;

        public bool BackgroundOn { get; set; }
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// When false, the two fractional digits are not driven, and rolls and snaps work in whole
        /// units from digit 2.
        /// </summary>
        public bool IncrementFractionals { get; set; }
        public ulong SnapThreshold { get; set; }
        /// <summary>
        /// Upper velocity for the driving digit. InitializeOdometer sets it to 100 each time it
        /// builds digits.
        /// </summary>
        public float MaxVelocity { get; set; }
        public string LevelName
        {
            get
            {
                return _LevelName;
            }
        }
        public DataSourceType CurrentDataSourceType
        {
            get
            {
                return _DataSourceType;
            }
        }

        /// <summary>
        /// Clamped to 1..10. For example, setting 25 stores 10, which gives a digit acceleration of
        /// 0.015 in RollToValue.
        /// </summary>
        public float MaxAcceleration
        {
            get
            {
                return _accelCoefficient;
            }

            set
            {
                _accelCoefficient = Math.Min(value, 10.0f);
                _accelCoefficient = Math.Max(_accelCoefficient, 1.0f);
            }
        }

        /// <summary>
        /// Clamped to 1..10. In Update the cap multiplier is 3 + value / 5, so 1 gives 3.2 and 10
        /// gives 5.
        /// </summary>
        public float Deceleration
        {
            get
            {
                return _decelCoefficient;
            }

            set
            {
                _decelCoefficient = Math.Min(value, 10.0f);
                _decelCoefficient = Math.Max(_decelCoefficient, 1.0f);
            }
        }

        public int JackpotLevelIndex
        {
            get
            {
                return _JackpotLevelIndex;
            }

            set
            {
            }
        }

        /// <summary>
        /// This setter and the display-option setters below only raise RepositionFlag; the layout
        /// work happens in the next Update.
        /// </summary>
        public byte OptimumDigits
        {
            get
            {
                return _OptimumDigits;
            }

            set
            {
                _OptimumDigits = value;
                RepositionFlag = true;
            }
        }

        public bool ShowLeadingZeros
        {
            get
            {
                return _ShowLeadingZeros;
            }

            set
            {
                _ShowLeadingZeros = value;
                RepositionFlag = true;
            }
        }

        public bool TrailingCurrencySymbol
        {
            get
            {
                return _TrailingCurrencySymbol;
            }

            set
            {
                _TrailingCurrencySymbol = value;
                RepositionFlag = true;
            }
        }

        public bool DisplayFractionals
        {
            get
            {
                return _DisplayFractionals;
            }

            set
            {
                _DisplayFractionals = value;
                RepositionFlag = true;
            }
        }

        public bool DisplaySeperators
        {
            get
            {
                return _DisplaySeperators;
            }

            set
            {
                _DisplaySeperators = value;
                RepositionFlag = true;
            }
        }

        public bool DisplayCurrencySymbol
        {
            get
            {
                return _DisplayCurrencySymbol;
            }

            set
            {
                _DisplayCurrencySymbol = value;
                RepositionFlag = true;
            }
        }

        /// <summary>
        /// Unlike the other size and position setters, Scale does not raise RepositionFlag.
        /// </summary>
        public override Vector2 Scale
        {
            get
            {
                return _Scale;
            }

            set
            {
                _Scale = value;
            }
        }

        public ulong FinalValue
        {
            get
            {
                return _FinalValue;
            }
        }

        public ulong CurrentValue
        {
            get
            {
                return _CurrentValue;
            }
        }

        public PanelScaler OdometerRenderPanel
        {
            get
            {
                return _OdometerRenderPanel;
            }
        }

        /// <summary>
        /// Moving the odometer means moving the render panel, so the setter requests a new layout.
        /// </summary>
        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }

            set
            {
                base.Position = value;
                RepositionFlag = true;
            }
        }

        /// <summary>
        /// Pushes the new depth to every existing digit. Before digits are built only the base
        /// value is stored, and InitializeOdometer copies it onto each digit it creates.
        /// </summary>
        public override float Depth
        {
            get
            {
                return base.Depth;
            }

            set
            {
                base.Depth = value;

                if (_Digits != null)
                {
                    for (int i = 0; i < MAX_DIGITS; i++)
                    {
                        if (_Digits[i] != null)
                        {
                            _Digits[i].Depth = base.Depth; 
                        }
                    }
                }
            }
        }

        public override int Width
        {
            get
            {
                return _Width;
            }

            set
            {
                _Width = value;
                RepositionFlag = true;
            }
        }

        public override int Height
        {
            get
            {
                return _Height;
            }

            set
            {
                _Height = value;
                RepositionFlag = true;
            }
        }


        public OdoJustify Justify
        {
            get
            {
                return _Justify;
            }

            set
            {
                _Justify = value;
                RepositionFlag = true;
            }
        }

        /// <summary>
        /// Stores the direction and passes it to the digits that exist at the time of the call.
        /// </summary>
        public SpinDirections Spindirection
        {
            get
            {
                return _SpinDirection;
            }

            set
            {
                _SpinDirection = value;
                if (_Digits != null)
                {
                    for (int i = 0; i < MAX_DIGITS; i++)
                    {
                        if (_Digits[i] != null)
                        {
                            _Digits[i].SpinDirection = _SpinDirection;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Setting the font path defers a full rebuild of digits and symbols to the next Update.
        /// </summary>
        public string FileName
        {
            get
            {
                return _FontName;
            }

            set
            {
                _FontName = value;
                _NeedToReinitialize = true;
            }
        }

        /// <summary>
        /// A type change triggers a rebuild only when a font name is known, since
        /// InitializeOdometer needs one.
        /// </summary>
        public OdometerType MeterType
        {
            get
            {
                return _OdoType;
            }

            set
            {
                _OdoType = value;
                if (!string.IsNullOrEmpty(_FontName))
                {
                    _NeedToReinitialize = true;
                }
            }
        }

        public byte FramesPerDigit
        {
            get
            {
                return _FramesPerDigit;
            }

            set
            {
                _FramesPerDigit = value;
                _NeedToReinitialize = true;
            }
        }

        #region Initialization

        private bool _NeedToReinitialize;

        /// <summary>
        /// Rebuilds the digits from the stored font settings, lays them out, then drives them to
        /// FinalValue again. InitializeOdometer sets _CurrentValue to 0, so RollToValue sees the
        /// whole value as distance: with the default threshold of 2000, a final of 1500 rolls up
        /// from zero while 5000 snaps.
        /// </summary>
        private void Reinitialize()
        {
            // Cleared before the rebuild, so a failed rebuild is not repeated every frame unless a
            // setter flags it again.
            _NeedToReinitialize = false;
            InitializeOdometer(_FontName, _OdoType, _FramesPerDigit);

            RepositionDigits();
            RollToValue(FinalValue);
        }


        /// <summary>
        /// Builds the odometer through the main constructor, then loads an optional background
        /// texture. An empty name skips the load, and a failed load reports -1 through returnvalue
        /// while the object is still constructed.
        /// </summary>
        public Odometer(IGameScreen gamescreen, IMCPContentMgr contentManager, PanelScaler panel, OdometerType odotype, string fontname, string backgroundtexture, Rectangle position, byte framesperdigit, out int returnvalue)
            : this(gamescreen, contentManager, panel, odotype, fontname, position, framesperdigit, out returnvalue)
        {
            if (!(backgroundtexture.Length == 0))
            {
                try
                {
                    _BackgroundTex = _ContentManager.Load<Texture2D>(this, backgroundtexture);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed when attempting to load Odometer background _CurrentTexture: {0}\n", backgroundtexture);
                    Console.WriteLine(ex);
                    returnvalue = -1;
                }
            }
        }



        /// <summary>
        /// Seeds the display defaults, creates the render panel from the base Panel at the given
        /// rectangle, builds the digits and performs a first layout. returnvalue is the result of
        /// InitializeOdometer (0 on success), and Initialized is set either way.
        /// </summary>
        public Odometer(IGameScreen gamescreen, IMCPContentMgr contentManager, PanelScaler panel, OdometerType odotype, string fontname, Rectangle position, byte framesperdigit, out int returnvalue)
            : base(gamescreen, contentManager, panel)
        {
            Position = new Vector2(position.X, position.Y);
            _Width = position.Width;
            _Height = position.Height;
            _OptimumDigits = DEFAULT_OPTIMUM_DIGITS;
            _DisplayFractionals = true;
            IncrementFractionals = true;
            _DisplaySeperators = true;
            _DisplayCurrencySymbol = true;
            SnapThreshold = DEFAULT_SNAP_THRESHOLD;
            _Scale = Vector2.One;


                // Runs before any digits exist, so only the field is set here.
                Spindirection = SpinDirections.TopToBottom;
                // The render panel must exist before InitializeOdometer, because each digit
                // receives it when created.
                _OdometerRenderPanel = new PanelScaler(gamescreen, contentManager, Panel, "Odometer Render Panel");
                _OdometerRenderPanel.Position = Position;
                _OdometerRenderPanel.ResetOriginalSize(Width, Height);
            if (string.IsNullOrEmpty(fontname))
            {
                // Fallback font used when none is given.
                fontname = @"Bingo_Silver.xnb";
            }
                returnvalue = InitializeOdometer(fontname, odotype, framesperdigit);
            Initialized = true;
            RepositionDigits();
        }


        /// <summary>
        /// Loads the font, builds sixteen digit objects of the class for the type and links them
        /// into a chain. It then copies glyph rectangles and textures for the currency sign, the
        /// separators and the decimal point. On failure it returns the font's non-zero code before
        /// touching _Digits; otherwise it returns 0.
        /// </summary>
        protected virtual int InitializeOdometer(string fontname, OdometerType odotype, byte framesperdigit)
        {
            // A fresh array resets every separator's position and ShowHide.
            _Commas = new SymbolInfo[MAX_COMMAS];

            _FontName = fontname;
            _OdoType = odotype;
            _FramesPerDigit = framesperdigit;

            int i;

            int returnvalue;
            _OdoFont = new OdometerFont(Engine, _ContentManager, this, fontname, odotype, framesperdigit, out returnvalue);

            // On font failure any earlier digits remain. The null checks on _Digits elsewhere
            // cover the case where none were ever built.
            if (returnvalue != 0)
            {
                return returnvalue;
            }

            RepositionFlag = true;
            // Every branch makes MAX_DIGITS digits, sets MaxVelocity to 100 and copies the current
            // Depth; only Spinner uses a different class.
            switch (odotype)
            {
                case OdometerType.Wheel:
                    {
                        _Digits = new OdoWheel[MAX_DIGITS];
                        for (i = MAX_DIGITS - 1; i > -1; i--)
                        {
                            _Digits[i] = new OdoWheel(this, _ContentManager, _OdoFont, _OdometerRenderPanel);
                            MaxVelocity = 100;
                            _Digits[i].Depth = Depth;
                        }
                    }
                    break;
                case OdometerType.Spinner:
                    {
                        _Digits = new OdoSpinner[MAX_DIGITS];
                        for (i = MAX_DIGITS - 1; i > -1; i--)
                        {
                            _Digits[i] = new OdoSpinner(this, _ContentManager, _OdoFont, _OdometerRenderPanel);
                            MaxVelocity = 100;
                            _Digits[i].Depth = Depth;
                        }
                    }
                    break;
                case OdometerType.Flipper:
                    {
                        _Digits = new OdoWheel[MAX_DIGITS];
                        for (i = MAX_DIGITS - 1; i > -1; i--)
                        {
                            _Digits[i] = new OdoWheel(this, _ContentManager, _OdoFont, _OdometerRenderPanel);
                            MaxVelocity = 100;
                            _Digits[i].Depth = Depth;
                        }
                    }
                    break;

                case OdometerType.Animated:
                    {
                        _Digits = new OdoWheel[MAX_DIGITS];
                        for (i = MAX_DIGITS - 1; i > -1; i--)
                        {
                            _Digits[i] = new OdoWheel(this, _ContentManager, _OdoFont, _OdometerRenderPanel);
                            MaxVelocity = 100;
                            _Digits[i].Depth = Depth;
                        }
                    }
                    break;
            }

            // The first argument is the next higher digit and the second the next lower one. Digit
            // 0 has no lower neighbour and digit 15 has no higher one.
            for (i = 0; i < MAX_DIGITS; i++)
            {
                if (i == 0)
                {
                    _Digits[i].SetNeighborDigits(_Digits[i + 1], null);
                }
                else if (i == (MAX_DIGITS - 1))
                {
                    _Digits[i].SetNeighborDigits(null, _Digits[i - 1]);
                }
                else
                {
                    _Digits[i].SetNeighborDigits(_Digits[i + 1], _Digits[i - 1]);
                }
            }

            // The out targets are fields inside struct fields, so the font writes straight into
            // the stored symbols.
            _OdoFont.GetCurrencySymbol(out _CurrencySymbol.SrcRect, out _CurrencySymbol.Tex);
            // All four separator slots get the same glyph; only their positions differ.
            for (i = 0; i < MAX_COMMAS; i++)
            {
                _OdoFont.GetSeperator(out _Commas[i].SrcRect, out _Commas[i].Tex);
            }

            _OdoFont.GetDecimal(out _Decimal.SrcRect, out _Decimal.Tex);


            returnvalue = 0;

            // Digits start at zero, so after any rebuild the displayed value restarts from zero.
            _CurrentValue = 0;

            return returnvalue;
        }

        #endregion

        /// <summary>
        /// Set a final value to roll to.
        /// This will attempt to snap if in best interest.
        /// </summary>
        /// <param name="value">value to roll to. NOTE values will be truncated into a 16 digit decimal number</param>
        public void RollToValue(ulong value)
        {
            // A lower target never rolls backwards; the digits jump to it directly.
            if (value < FinalValue)
            {
                SnapToValue(value);
                return;
            }

            _FinalValue = value;

            // Before digits exist only the target is stored, and Reinitialize drives it later.
            if ((_Digits == null) || (_Digits[0] == null))
            {
                return;
            }

            // Distance is measured from the displayed value. With the default threshold of 2000,
            // going from 100 to 2101 snaps, while going from 100 to 2100 rolls.
            if ((FinalValue - _CurrentValue) > SnapThreshold)
            {
                SnapToValue(value);
                return;
            }

            // Whole-unit mode: the two fractional digits are pinned to zero and digit 2 drives.
            // For example, 12345 becomes 123; with a displayed 12300, 123 - 123 = 0, so digit 2
            // does not free-wheel and rolls to 3.
            if (!DisplayFractionals || !IncrementFractionals)
            {
                value = value / 100;

                if ((value - _CurrentValue / 100) > 10)
                {
                    _Digits[2].FreeWheelFlag = true;
                }
                else
                {
                    _Digits[2].FreeWheelFlag = false;
                }


                // With the coefficient clamped to 1..10 this is 0.0015 to 0.015, and the default
                // of 5 gives 0.0075.
                _Digits[2].Acceleration = (float)(.0015 * _accelCoefficient);
                _Digits[2].RollToValue((byte)(value % 10));


                _Digits[0].FinalValue = 0;
                _Digits[1].FinalValue = 0;
                // Each higher digit gets its own target digit, peeled off by dividing by ten;
                // digit 2's target is set here as well as through its roll above.
                for (int i = 2; i < MAX_DIGITS; i++)
                {
                    _Digits[i].FinalValue = (byte)(value % 10);
                    value /= 10;
                }
            }
            else
            {
                // Fractional mode: digit 0 drives and free-wheels while more than 9 hundredths
                // remain. For example, 12300 to 12345 leaves 45, so digit 0 free-wheels toward 5,
                // and digits 0 to 4 get targets 5, 4, 3, 2 and 1.
                if ((FinalValue - _CurrentValue) > 9)
                {
                    _Digits[0].FreeWheelFlag = true;
                }
                else
                {
                    _Digits[0].FreeWheelFlag = false;
                }

                _Digits[0].Acceleration = (float)(.0015 * _accelCoefficient);
                _Digits[0].RollToValue((byte)(value % 10));

                for (int i = 0; i < MAX_DIGITS; i++)
                {
                    _Digits[i].FinalValue = (byte)(value % 10);
                    value /= 10;
                }
            }

            // Rebuilds the displayed value from the digits, highest first, multiplying by ten at
            // each step.
            _CurrentValue = 0;
            for (int i = MAX_DIGITS - 1; i > -1; i--)
            {
                _CurrentValue *= 10;
                _CurrentValue += _Digits[i].GetCurrentValue();
            }
        }

        /// <summary>
        /// Snap to value immediately. Does not roll our odometer 
        /// </summary>
        /// <param name="value"></param>
        public void SnapToValue(ulong value)
        {
            // Both values change at once, so the distance seen by Update and RollToValue becomes
            // zero.
            _FinalValue = value;
            _CurrentValue = value;

            if ((_Digits == null) || (_Digits[0] == null))
            {
                return;
            }

            // When IncrementFractionals is off the hundredths are dropped, and digits 0 and 1 keep
            // whatever they were showing.
            if (IncrementFractionals)
            {
                for (int i = 0; i < MAX_DIGITS; i++)
                {
                    _Digits[i].SnapToValue((byte)(value % 10));
                    value /= 10;
                }
            }
            else
            {
                value /= 100;
                for (int i = 2; i < MAX_DIGITS; i++)
                {
                    _Digits[i].SnapToValue((byte)(value % 10));
                    value /= 10;
                }
            }
            // A snap can change the number of leading digits, so the layout is redone immediately.
            RepositionDigits();
        }

        /// <summary>
        /// Returns true if a jackpot win is occurring on us and the clear event (if supplied) has not been processed.
        /// </summary>
        protected bool IsJackpotWinOccurring()
        {
            bool occurring = false;

            try
            {
                // Polls without blocking. With no clear event the win is one-shot: the event is
                // reset and reported once. With a clear event the win keeps reporting true every
                // frame until the clear is signalled, which resets both events and reports false.
                if ((_WinEvent != null) && (_WinEvent.Event != null) && (_WinEvent.Event.WaitOne(0)))
                {
                    occurring = true;
                    if ((_ClearEvent == null) || (_ClearEvent.Event == null))
                    {
                        _WinEvent.Event.Reset();
                    }
                    else if (_ClearEvent.Event.WaitOne(0))
                    {
                        _WinEvent.Event.Reset();
                        _ClearEvent.Event.Reset();
                        occurring = false;
                    } 
                }
            }
            catch (Exception)
            {
            }

            // Exceptions from the events are swallowed, and the value set up to that point is
            // returned.
            return occurring;
        }

        /// <summary>
        /// Per-frame order: the jackpot state is sampled first, and a font ticket update flags a
        /// rebuild that runs in this same frame. Layout is then refreshed and the source value
        /// applied. Finally the driving digit is advanced and layout is checked again in case the
        /// flag was raised in between.
        /// </summary>
        public override void Update(GameTime gametime)
        {
            bool jackpotOccuring = IsJackpotWinOccurring();

            // Load resets the ticket's event, so each signalled update is handled once.
            if ((_FontImageAssetTicket != null) && (_FontImageAssetTicket.AssetUpdatEvent.Event.WaitOne(0)))
            {
                Load(_FontImageAssetTicket);
            }

            CheckDone();

            if (_NeedToReinitialize)
            {
                Reinitialize();
            }

            if (RepositionFlag)
            {
                RepositionDigits();
            }

            switch (_DataSourceType)
            {
                case DataSourceType.DataStore:
                    {
                        if (_DataValueItem != null)
                        {
                            try
                            {
                                if (jackpotOccuring)
                                {
                                    // During a win the display jumps straight to the stored value.
                                    // Convert.ToUInt32 limits the value to the 32-bit range;
                                    // larger or non-numeric payloads throw and are logged on every
                                    // frame in this path.
                                    SnapToValue(Convert.ToUInt32(_DataValueItem.Payload));
                                }
                                else
                                {
                                    RollToValue(Convert.ToUInt32(_DataValueItem.Payload));
                                }
                            }
                            catch (Exception ex)
                            {
                                Engine.DebugLogger.Debug("Odometer Update could not convert datastore payload to Uint32", ex);
                            }
                        }
                        else
                        {
                            // The item may appear later, so the lookup is retried every frame
                            // until it is found, and the not-found message is logged once. A
                            // successful lookup is applied in the same frame.
                            if (Engine.LocalDataStore.GetItem(_LevelName, out _DataValueItem, false))
                            {
                                Engine.DebugLogger.Info("Odometer SetDataSource - DataStore Item: " + _LevelName + "found.");
                            }
                            else
                            {
                                if (!_SetDataSourceErrorMute)
                                {
                                    Engine.DebugLogger.Info("Odometer SetDataSource - DataStore Item: " + _LevelName + "does not exist.");
                                }
                                _SetDataSourceErrorMute = true;
                            }

                            if (_DataValueItem != null)
                            {
                                try
                                {
                                    if (jackpotOccuring)
                                    {
                                        SnapToValue(Convert.ToUInt32(_DataValueItem.Payload));
                                    }
                                    else
                                    {
                                        RollToValue(Convert.ToUInt32(_DataValueItem.Payload));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (!_SetDataSourceErrorMute)
                                    {
                                        Engine.DebugLogger.Debug("Odometer Update could not convert datastore payload to Uint32", ex);
                                    }
                                    _SetDataSourceErrorMute = true;
                                }
                            }
                        }
                    }
                    break;
                case DataSourceType.Variable:
                    {
                        // Null or empty text leaves the display unchanged.
                        if (!string.IsNullOrEmpty(_VariableValue))
                        {
                            try
                            {
                                uint convertedValue = Convert.ToUInt32(_VariableValue);
                                if (jackpotOccuring)
                                {
                                    SnapToValue(convertedValue);
                                }
                                else
                                {
                                    RollToValue(convertedValue);
                                }
                            }
                            catch (Exception ex)
                            {
                                Engine.DebugLogger.Debug("Odometer Update could not convert _VariableValue to Uint32", ex);
                            }
                        }
                    }
                    break;
            }

            if ((_Digits == null) || (_Digits[0] == null))
            {
                return;
            }

            // The displayed value is rebuilt after the source step, so the velocity cap uses the
            // latest digit state.
            _CurrentValue = 0;
            for (int i = MAX_DIGITS - 1; i > -1; i--)
            {
                _CurrentValue *= 10;
                _CurrentValue += _Digits[i].GetCurrentValue();
            }

            // Cap = min(MaxVelocity, MaxVelocity × (3 + decel / 5) × remaining / (3 ×
            // SnapThreshold)). For example, with MaxVelocity 100, decel 5 and threshold 2000, 600
            // remaining gives 100 × 4 × 0.1 = 40, and 1500 or more gives the full 100.
            _ClampedMaxVelocity = Math.Min(MaxVelocity,
                MaxVelocity * (3 + _decelCoefficient / 5) *
                    (((float)(_FinalValue - CurrentValue)) / (SnapThreshold * 3)));//this function makes the odometer slow down as it reached it's final value

            // A floor of 0.5 keeps the digit moving over the last few steps, and the check that
            // follows repeats the upper clamp.
            _ClampedMaxVelocity = Math.Max(_ClampedMaxVelocity, .5f * 1);
            if (_ClampedMaxVelocity > MaxVelocity)
            {
                _ClampedMaxVelocity = MaxVelocity;
            }

            // Only the driving digit receives Update here, chosen by the same condition as in
            // RollToValue: digit 2 or digit 0.
            if (!DisplayFractionals || !IncrementFractionals)
            {
                if (_Digits[2].Velocity > _ClampedMaxVelocity)
                {
                    _Digits[2].Velocity = _ClampedMaxVelocity;
                }
                _Digits[2].Update(gametime);

                // Free-wheeling stops once fewer than 10 raw units remain, compared in raw units
                // in both branches.
                if ((_FinalValue - _CurrentValue) < 10)
                {
                    _Digits[2].FreeWheelFlag = false;
                }
            }
            else
            {
                if (_Digits[0].Velocity > _ClampedMaxVelocity)
                {
                    _Digits[0].Velocity = _ClampedMaxVelocity;
                }
                _Digits[0].Update(gametime);

                if ((_FinalValue - _CurrentValue) < 10)
                {
                    _Digits[0].FreeWheelFlag = false;
                }
            }

            if (RepositionFlag)
            {
                RepositionDigits();
            }

            base.Update(gametime);

        }

        /// <summary>
        /// Draws into the render panel: the background at depth + 0.00003, all sixteen digits
        /// through their own Draw, then the visible separators, decimal point and currency sign at
        /// depth + 0.00001. Depth is capped at 0.99997, so the background offset stays at or below
        /// 1.
        /// </summary>
        public override void Draw()
        {
            if (_OdometerRenderPanel != null)
            {
                float odometerDepth = Math.Min(.99997f, Depth);

                if ((_Digits == null) || (_Digits[0] == null))
                {
                    return;
                }

                if (_BackgroundTex != null)
                {
                    Rectangle sourceRectangle =
                        new Rectangle(0, 0, _BackgroundTex.Width, _BackgroundTex.Height);

                    Engine.DrawSpriteObject(_OdometerRenderPanel, _BackgroundTex, Vector2.Zero, sourceRectangle, BackgroundColor, Rotation, _Origin, _Scale, SpriteEffects.None,
                                                    odometerDepth + 0.00003f);

                }

                for (int i = 0; i < MAX_DIGITS; i++)
                {
                    _Digits[i].Draw();
                }

                // The first visible frame with a font switches the status to DRAWINGVALUES, which
                // changes how long CheckDone waits.
                if ((StatusCode != (int)StatusCodes.DRAWINGVALUES) && Visible && (_OdoFont != null))
                {
                    StatusCode = (int)StatusCodes.DRAWINGVALUES;
                }

                for (int i = 0; i < MAX_COMMAS; i++)
                {
                    if (_Commas[i].ShowHide)
                    {
                        Engine.DrawSpriteObject(_OdometerRenderPanel, _Commas[i].Tex, _Commas[i].Position, _Commas[i].SrcRect, ScreenComponentColor, Rotation, _Commas[i].Origin, _Scale, SpriteEffects.None,
                            odometerDepth + 0.00001f);
                    }
                }

                if (_Decimal.ShowHide)
                {
                    Engine.DrawSpriteObject(_OdometerRenderPanel, _Decimal.Tex, _Decimal.Position, _Decimal.SrcRect, ScreenComponentColor, Rotation, _Decimal.Origin, _Scale, SpriteEffects.None,
                            odometerDepth + 0.00001f);
                }

                if (_CurrencySymbol.ShowHide)
                {
                        Engine.DrawSpriteObject(_OdometerRenderPanel, _CurrencySymbol.Tex, _CurrencySymbol.Position, _CurrencySymbol.SrcRect, ScreenComponentColor, Rotation, _CurrencySymbol.Origin, _Scale, SpriteEffects.None,
                            odometerDepth + 0.00001f);
                }
            }
        }

        /// <summary>
        /// Marks the component done once enough time has passed: EffectiveDuration while drawing
        /// values, MinContentLoadTime otherwise, both in milliseconds. A minimum of zero or less
        /// never completes here, and once _Done is set the check stops.
        /// </summary>
        protected override void CheckDone()
        {
            if (!_Done)
            {
                double minTime;
                switch (StatusCode)
                {
                    case (int)StatusCodes.DRAWINGVALUES:
                        minTime = EffectiveDuration;
                        break;
                    default:
                        minTime = MinContentLoadTime;
                        break;
                }

                if (minTime > TimeSpan.Zero.TotalMilliseconds)
                {
                    var elapsedTimeInLevel = TimeSpan.Zero;

                    // ExactDuration measures from its own start time instead of the content start
                    // time.
                    if (ExactDuration)
                    {
                        elapsedTimeInLevel = (Engine.CurrentGameTime.TotalGameTime - _ExactDurationStartTime);
                    }
                    else
                    {
                        elapsedTimeInLevel = (Engine.CurrentGameTime.TotalGameTime - _ActualContentStartTime);
                    }

                    if (elapsedTimeInLevel.TotalMilliseconds > minTime)
                    {
                        _Done = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the ticket, so a null ticket clears it. When the ticket has a storage path, that
        /// path becomes the font file, which schedules a rebuild. Returns 1 for a path and -1
        /// otherwise.
        /// </summary>
        public int Load(IAssetTicket imageTicket)
        {
            _FontImageAssetTicket = imageTicket;
            //Load Asset Ticket
            if (imageTicket != null)
            {
                // Resetting the event stops Update from calling Load again until the asset
                // changes.
                imageTicket.AssetUpdatEvent.Event.Reset();

                if (!string.IsNullOrEmpty(imageTicket.Storage.Path))
                {
                    FileName = imageTicket.Storage.Path;
                    return 1;
                }
            }
            return -1;
        }
        /// <summary>
        /// Switches the value source and subscribes to the WIN_ and CLEAR_ events for sourceName.
        /// For example, a source named L1 listens for WIN_L1 and CLEAR_L1.
        /// </summary>
        public void SetDataSource(DataSourceType dt, string sourceName, string variableValue = null)
        {
            // CHANGEDDATA is raised only when both the type and the name differ from the current
            // ones.
            if ((_DataSourceType != dt) && (sourceName != _LevelName))
            {
                StatusCode = (int)StatusCodes.CHANGEDDATA;
            }
            _DataSourceType = dt;
            switch (dt)
            {
                case DataSourceType.DataStore:
                    {

                        _LevelName = sourceName;
                        // A missing item is not treated as an error here, because Update keeps
                        // retrying the lookup under _LevelName.
                        if (Engine.LocalDataStore.GetItem(sourceName, out _DataValueItem, false))
                        {
                            Engine.DebugLogger.Info("Odometer SetDataSource - DataStore Item: " + sourceName + "found.");
                        }
                        else
                        {
                            if (!_SetDataSourceErrorMute)
                            {
                                Engine.DebugLogger.Info("Odometer SetDataSource - DataStore Item: " + sourceName + "does not exist.");
                            }
                            _SetDataSourceErrorMute = true;
                        }
                    }
                    break;
                case DataSourceType.Variable:
                    {
                        // Variable mode keeps the string, and Update parses it every frame.
                        _VariableValue = variableValue;
                        _LevelName = sourceName;
                    }
                    break;
            }

            _WinEvent = null;
            Engine.RENRORIXSystemEventNotify.Subscribe("WIN_" + sourceName, out _WinEvent);

            _ClearEvent = null;
            Engine.RENRORIXSystemEventNotify.Subscribe("CLEAR_" + sourceName, out _ClearEvent);
        }

        #region ReArrange

        /// <summary>
        /// Lays the visible elements out left to right in unscaled panel coordinates, then scales
        /// the panel to fit Height and, where narrower, Width, and applies justification. The order
        /// is an optional leading currency sign, the integer digits from the highest down to digit
        /// 2 with separators, the decimal point and two fractional digits, then an optional
        /// trailing currency sign.
        /// </summary>
        private void RepositionDigits()
        {
            if (_OdometerRenderPanel != null)
            {
                // The panel transform is reset first, so the layout below starts from a known
                // origin and scale.
                _OdometerRenderPanel.Position = Position;
                _OdometerRenderPanel.Origin = Vector2.Zero;
                _OdometerRenderPanel.Scale = Vector2.One;

                // Without digits the flag stays raised, so the layout is retried on the next
                // Update.
                if ((_Digits == null) || (_Digits[0] == null))
                {
                    return;
                }

                // fmax ends one past the highest digit that has a non-zero value or a
                // RotationPosition above zero, and never below 3. For example, 12345 (123.45)
                // leaves digits 5 to 15 at zero, so fmax is 5 and digits 4, 3 and 2 show 123.
                int fmax = MAX_DIGITS;
                for (int i = MAX_DIGITS - 1; i > 2; i--)
                {
                    if ((_Digits[i].GetCurrentValue() > 0) || (_Digits[i].RotationPosition > 0))
                    {
                        break;
                    }
                    else
                    {
                        fmax = i;
                    }
                }

                // Separator count reserved in the width budget. For fmax 5 this is 1, while the
                // loop below places no separator until digit 5 is shown.
                int numCommas = (fmax - 1) / 3;

                int digitWidth = _Digits[0].Width;
                int digitHeight = _Digits[0].Height;
                float lastX = 0;

                int fullWidth;
                // The width budget uses at least OptimumDigits digit slots plus the decimal glyph.
                // Without fractionals the two fractional digits are left out of the count, but the
                // decimal width is still added.
                if (DisplayFractionals)
                {
                    if (fmax < OptimumDigits)
                    {
                        fullWidth = OptimumDigits * digitWidth + _Decimal.SrcRect.Width;
                    }
                    else
                    {
                        fullWidth = fmax * digitWidth + _Decimal.SrcRect.Width;
                    }
                }
                else
                {
                    if ((fmax - 2) < OptimumDigits)
                    {
                        fullWidth = OptimumDigits * digitWidth + _Decimal.SrcRect.Width;
                    }
                    else
                    {
                        fullWidth = (fmax - 2) * digitWidth + _Decimal.SrcRect.Width;
                    }
                }
                if (DisplaySeperators)
                {
                    fullWidth += numCommas * _Commas[0].SrcRect.Width;
                }

                if (DisplayCurrencySymbol)
                {
                    fullWidth += _CurrencySymbol.SrcRect.Width;
                }

                Vector2 _DisplayRatio = Vector2.One;

                // Each ratio is target size over content size, and a zero content size leaves the
                // ratio at 1.
                if (fullWidth != 0)
                {
                    _DisplayRatio.X = (float)Width / fullWidth;
                }

                if (digitHeight != 0)
                {
                    _DisplayRatio.Y = (float)Height / digitHeight;
                }

                // The smaller ratio is used for both axes so glyphs keep their proportions. For
                // example, Width 300 over fullWidth 158 and Height 50 over digit height 40 give
                // 1.9 and 1.25, so 1.25 is used for both.
                if (_DisplayRatio.X > _DisplayRatio.Y)
                {
                    fullWidth = (int)((fullWidth * _DisplayRatio.X) / _DisplayRatio.Y);
                    _DisplayRatio.X = _DisplayRatio.Y;
                }


                // Digits are centred on their origin, so the positions below add half a digit to
                // the left edge.
                for (int i = 0; i < MAX_DIGITS; i++)
                {
                    _Digits[i].Panel.ResetOriginalSize(digitWidth, digitHeight);
                    _Digits[i].Origin = new Vector2((float)(_Digits[i].Width / 2), (float)(_Digits[i].Height / 2));
                }

                int currentX = 0;
                int commacount = 0;
                for (int c = 0; c < MAX_COMMAS; c++)
                {
                    _Commas[c].ShowHide = false;
                }
                if (DisplayCurrencySymbol)
                {
                    _CurrencySymbol.ShowHide = true;
                }
                else
                {
                    _CurrencySymbol.ShowHide = false;
                }

                if (DisplayCurrencySymbol && !TrailingCurrencySymbol)
                {
                    _CurrencySymbol.Origin = new Vector2((float)(_CurrencySymbol.SrcRect.Width / 2), (float)(_CurrencySymbol.SrcRect.Height / 2));
                    _CurrencySymbol.Position = new Vector2(currentX + _CurrencySymbol.Origin.X, _CurrencySymbol.Origin.Y);
                    _CurrencySymbol.ShowHide = true;
                    // A leading sign takes two digit widths of space, whatever its own glyph
                    // width.
                    currentX += digitWidth * 2;
                }

                for (int i = fmax - 1; i > 1; i--)
                {
                    _Digits[i].Position = new Vector2(currentX + _Digits[i].Origin.X, _Digits[i].Origin.Y);
                    lastX = _Digits[i].Position.X + _Digits[i].Width / 2;
                    _Digits[i].ShowDigit = true;
                    currentX += digitWidth;
                    // A separator follows digits 5, 8, 11 and 14, that is every three whole-unit
                    // digits above digit 2, and advances half a digit width.
                    if (DisplaySeperators)
                    {
                        if ((i > 2) && (((i - 2) % 3) == 0))
                        {
                            _Commas[commacount].Origin = new Vector2((float)(_Commas[commacount].SrcRect.Width / 2), (float)(_Commas[commacount].SrcRect.Height / 2));
                            _Commas[commacount].Position = new Vector2(currentX + _Commas[commacount].Origin.X, _Commas[commacount].Origin.Y);
                            _Commas[commacount].ShowHide = true;
                            commacount++;
                            currentX += digitWidth >> 1;
                        }
                    }
                }

                // Digits at or above fmax are hidden and their separator slots are stepped over;
                // together with the loop above, commacount reaches at most four.
                for (long i = fmax; i < MAX_DIGITS; i++)
                {
                    if ((i > 2) && (((i - 2) % 3) == 0))
                    {
                        _Commas[commacount].ShowHide = false;
                        commacount++;
                    }
                    _Digits[i].ShowDigit = false;
                }

                // The decimal point takes half a digit width and is followed by digits 1 and 0, so
                // lastX becomes the right edge of digit 0.
                if (DisplayFractionals)
                {
                    _Decimal.Origin = new Vector2((float)(_Decimal.SrcRect.Width / 2), (float)(_Decimal.SrcRect.Height / 2));
                    _Decimal.Position = new Vector2(currentX + _Decimal.Origin.X, _Decimal.Origin.Y);
                    _Decimal.ShowHide = true;
                    currentX += digitWidth >> 1;


                    _Digits[1].Position = new Vector2(currentX + _Digits[1].Origin.X, _Digits[1].Origin.Y);
                    _Digits[1].ShowDigit = true;
                    currentX += digitWidth;
                    _Digits[0].Position = new Vector2(currentX + _Digits[0].Origin.X, _Digits[0].Origin.Y);
                    _Digits[0].ShowDigit = true;
                    currentX += digitWidth;
                    lastX = (int)_Digits[0].Position.X + _Digits[0].Width / 2;
                }
                else
                {
                    // Without fractionals both fractional digits and the decimal point are hidden,
                    // so digit 2 ends the row.
                    _Digits[0].ShowDigit = false;
                    _Digits[1].ShowDigit = false;
                    _Decimal.ShowHide = false;
                }

                if (DisplayCurrencySymbol && TrailingCurrencySymbol)
                {
                    _CurrencySymbol.Origin = new Vector2((float)(_CurrencySymbol.SrcRect.Width / 2), (float)(_CurrencySymbol.SrcRect.Height / 2));
                    _CurrencySymbol.Position = new Vector2(currentX + _CurrencySymbol.Origin.X, _CurrencySymbol.Origin.Y);
                    _CurrencySymbol.ShowHide = true;
                    lastX = (int)_CurrencySymbol.Position.X + _CurrencySymbol.Origin.X;
                }

                // The unscaled content size is the right edge of the last element. The displayed
                // width is that edge times the fitted ratio, capped at Width.
                _OdometerRenderPanel.ResetOriginalSize((int)lastX, digitHeight);

                lastX = (int)(_DisplayRatio.X * lastX);

                _OdometerRenderPanel.Width = (int)lastX > Width ? Width : (int)lastX;
                _OdometerRenderPanel.Height = Height;

                _OdometerRenderPanel.Origin = Vector2.Zero;

                Vector2 justifyOffset = Vector2.Zero;

                // Right offsets by the spare width, never by a negative amount, and Center offsets
                // by half of the spare width.
                switch (Justify)
                {
                    case OdoJustify.Left:
                        {
                            justifyOffset = Vector2.Zero;
                        }
                        break;
                    case OdoJustify.Right:
                        {
                            justifyOffset = new Vector2(Width - (int)lastX < 0 ? 0 : Width - (int)lastX, 0);
                        }
                        break;
                    case OdoJustify.Center:
                        {
                            justifyOffset = new Vector2((Width / 2) - (lastX / 2), 0);
                        }
                        break;
                }

                _OdometerRenderPanel.Position = Position + justifyOffset - Origin;

                // Cleared only here, after a complete layout.
                RepositionFlag = false;
            }
        }

        #endregion

        /// <summary>
        /// Releases the font ticket, then detaches and disposes the render panel before the base
        /// cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            _VariableValue = null;

            if (_FontImageAssetTicket != null)
            {
                _FontImageAssetTicket.Dispose();
                _FontImageAssetTicket = null;
            }

            if (_OdometerRenderPanel != null)
            {
                _OdometerRenderPanel.RemoveComponent();
                _OdometerRenderPanel.Dispose();
                _OdometerRenderPanel = null;
            }

            base.Dispose();
        }
        
        #region ReloadableContent Members

        /// <summary>
        /// Forwards the reset signal to the render panel if it still exists.
        /// </summary>
        public override void SignalTicketOfItemReset()
        {
            _OdometerRenderPanel?.SignalTicketOfItemReset();
        }

        #endregion

        /// <summary>
        /// Layout and glyph data for one non-digit symbol: Position and Origin come from
        /// RepositionDigits, SrcRect and Tex from the font, and ShowHide decides whether Draw
        /// renders it.
        /// </summary>
        protected struct SymbolInfo
        {
            public Vector2 Position;
            public Vector2 Origin;
            public Rectangle SrcRect;
            public Texture2D Tex;
            public bool ShowHide;
        }

        public enum OdoJustify
        {
            Right,
            Left,
            Center
        }
    }
}
