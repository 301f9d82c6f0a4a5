#region Namespace

using System.Diagnostics;

using System.Drawing;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

#endregion

using CommonShared;
using Contracts;
using System.Xml.Serialization;
using static Logging;
using RENRORIX;
using RENRORIX.Contracts;

namespace AlvoNo
{
    /// <summary>
    /// PIN pad used for entering limit values rather than logging in: digits are capped at six and
    /// Enter raises OnEnter instead of authorizing.
    /// </summary>
    public class MinMaxPinPad : RENRORIX.PinPad
    {
        public delegate void OnEnterDelegate();

        public OnEnterDelegate OnEnter = null;

        #region Constructors

        public MinMaxPinPad(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, string name)
            : base(serviceContainer, parentScreen, contentManager, panel, name)
        {
            
        }

        #endregion

        #region Methods

        public override bool LoadContent()
        {
            bool retVal = base.LoadContent();

            // Reset runs after base loading so the pad starts visible, fully opaque and unblocked
            // whatever state the base left it in.
            Reset();

            _PinFontScale.X = _PinFontScale.Y; // only want 1 value, so make x the same as y, and then always use y
            // A single space lets the box draw when no digits are entered; an empty string would
            // hide it.
            _DefaultPINWindowText = " "; // make it a blank char, so that it will draw, and the box will show up even when empty.

            return retVal;
        }

        public override void Reset()
        {
            BlocksInput = false;
            BlocksUpdate = false;
            BlocksDraw = false;

            _LastDigitEntryTime = -1.0f;

            _FadeStatus = FadeStatus.NotFading;
            Visible = true;
            ScreenComponentColor = new Microsoft.Xna.Framework.Color(ScreenComponentColor.R, ScreenComponentColor.G,ScreenComponentColor.B, (byte)255);

            // Reset Pin and Prompts
            _Pin = "";
            _PinWindowString = "";

            _AuthorizationLevel = -1;

            // NotUsed means Update does nothing until something moves the pad to Starting.
            _InternalState = State.NotUsed;
        }

        #endregion

        #region Class methods

        /// <summary>
        /// Update the component internal state
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            _LastUpdateTime = gameTime;

            // Starting settles to Idle and Finished to NotUsed one frame later; Removed calls
            // Remove on every Update while it stays in that state.
            switch (_InternalState)
            {
                case State.Starting:
                    _InternalState = State.Idle;
                    break;

                case State.Idle:
                    break;

                case State.Finished:
                    _InternalState = State.NotUsed;
                    break;

                case State.Removed:
                    Remove();
                    break;
            }
            // The keypad buttons are components of the pad and read their presses in their update.
            foreach (RENRORIX.GameComponent component in Components.ToArray())
            {
                component.Update(gameTime);
            }
        }

        public override void AppendNumberToLogin(string s)
        {
            // Process standard numbers.
            if (_Pin.Length < 6)
            {
                _Pin = _Pin + s;

                _PinWindowString += s;
            }
        }

        public override void AttemptAuthorize()
        {
            // The handler must read PinString before returning, because both strings are cleared
            // right after it.
            if (OnEnter != null)
                OnEnter();

            _Pin = "";
            _PinWindowString = "";
        }

        public string PinString
        { get
            {
                return _PinWindowString;
            }
        }
        #endregion
    }
}
