/*
 * Collects digits typed on a PIN pad into a string of limited length and, on confirm, calls a
 * caller-supplied OnEnter callback instead of checking an authorization level. Reset puts the pad
 * back to an empty, visible, idle state. AttemptAuthorize runs OnEnter before clearing the entry,
 * so the callback must read PinString while it runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using RENRORIX;
using RENRORIX.Contracts;

namespace SystemConfig
{

    public class PasswordPinPad : PinPad
    {
        #region local variables
        int _MaxLength = 6;
        #endregion local variables

        #region constructors
        public PasswordPinPad(
            IPluginServices serviceContainer,
            IGameScreen parentScreen,
            IMCPContentMgr contentManager,
            string Name)
            : base(serviceContainer, parentScreen, contentManager, Name, null, false)
        {
        }
        #endregion constructors

        #region overridden methods
        public override bool LoadContent()
        {
            bool retVal = base.LoadContent();
            Reset();

            // Copies the vertical scale onto the horizontal one so the digits scale evenly.
            _PinFontScale.X = _PinFontScale.Y;
            // AppendNumberToLogin compares the window text against this placeholder and clears it
            // before the first digit is added.
            _DefaultPINWindowText = " ";

            return retVal;
        }
        public override void Reset()
        {
            BlocksInput = false;
            BlocksUpdate = false;
            BlocksDraw = false;

            _LastDigitEntryTime = -1;

            _FadeStatus = FadeStatus.FADIN_COMPLETE;
            Visible = true;

            // Sets alpha to 255 so the pad is fully opaque after a reset, whatever fade came
            // before.
            ScreenComponentColor = new Color(ScreenComponentColor.R, ScreenComponentColor.G, ScreenComponentColor.B, (byte)255);
            _Pin = "";
            PinWindowString = "";
            _AuthorizationLevel = -1;
            _InternalState = State.IDLE;
        }
        public override void Update(GameTime gameTime)
        {
            _LastUpdateTime = gameTime;
            // Fade states finish in a single update, so there is no gradual fade.
            switch (_InternalState)
            {
                default:
                    break;
                case State.FADING_IN:
                    _InternalState = State.RUNNING;
                    break;
                case State.FADING_OUT:
                    _InternalState = State.IDLE;
                    break;
                case State.EXITING_WINDOW:
                    Remove();
                    break;
                case State.IDLE:
                case State.RUNNING:
                    break;
            }
        }
        public override void AppendNumberToLogin(string s)
        {
            if (_PinWindowString == _DefaultPINWindowText)
            {
                _PinWindowString = string.Empty;
            }

            // With the default limit of 6, a seventh digit is dropped without notice.
            if (_Pin.Length < _MaxLength)
            {
                _Pin = _Pin + s;
                PinWindowString += s;
            }
        }
        #endregion overridden methods

        #region public  methods
        public delegate void OnEnterDelegate();
        public OnEnterDelegate OnEnter;

        public override void AttemptAuthorize()
        {
            if (OnEnter != null)
            {
                // The callback runs before the entry is cleared, so PinString still holds the
                // typed digits here.
                OnEnter();
            }
            _Pin = "";
            PinWindowString = "";
        }



        public string PinString
        {
            get { return PinWindowString; }
        }

        /// <summary>
        /// Clamps the limit to the range 1 to 28: 40 becomes 28 and 0 becomes 1. A PIN already
        /// longer than the new limit is not trimmed.
        /// </summary>
        public void SetMaxNumberLength(int length)
        {
            _MaxLength = length;
            if (_MaxLength > 28)
            {
                _MaxLength = 28;
            }

            if (_MaxLength < 1)
            {
                _MaxLength = 1;
            }
        }

        #endregion public  methods

    }
}
