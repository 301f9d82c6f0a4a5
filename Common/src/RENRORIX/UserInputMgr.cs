using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace RENRORIX
{
    /// <summary>
    /// Reads keyboard, game pad, mouse and touch once per frame for the engine and answers the
    /// components' questions about it. Raw positions are window pixels; the relative ones are in the
    /// space a component's position is given in. With a mouse, taps, double taps and drags are made
    /// into gestures here, the way a touch screen gives them.
    /// </summary>
    public class UserInputMgr
    {
        #region Constants

        // A press that moves less than this many pixels before release is a tap.
        private const float DRAG_THRESHOLD = 8f;

        // Two taps this close in time and space make a double tap.
        private const double DOUBLE_TAP_MILLISECONDS = 300;
        private const float DOUBLE_TAP_DISTANCE = 20f;

        #endregion

        #region Fields

        private readonly RENRORIXGameEngine _Engine;

        private KeyboardState _CurrentKeyboardState;
        private KeyboardState _LastKeyboardState;
        private readonly GamePadState[] _CurrentGamePadStates = new GamePadState[4];
        private readonly GamePadState[] _LastGamePadStates = new GamePadState[4];
        private MouseState _CurrentRawMouseState;
        private MouseState _LastRawMouseState;
        private TouchCollection _CurrentRawTouchCollection;
        private TouchCollection _LastRawTouchCollection;

        private GestureSample[] _NewGestures = new GestureSample[0];
        private readonly List<Buttons> _ProcessedButtons = new List<Buttons>();

        private bool _PassedInTouchPress;
        private bool _PassedInTouchRelease;
        private bool _AnyUserInput;

        // Mouse gesture tracking.
        private bool _MouseDown;
        private bool _MouseDragging;
        private GestureType _MouseDragType;
        private Vector2 _MouseDownPosition;
        private TimeSpan? _LastTapTime = null;
        private Vector2 _LastTapPosition;

        // Characters typed by a reader, gathered until the line ends.
        private readonly StringBuilder _ReaderBuffer = new StringBuilder();
        private readonly object _ReaderLock = new object();
        private volatile bool _KeyTyped;

        #endregion

        #region Properties

        /// <summary>
        /// Maps window pixels to layout units; set by the engine whenever the display scale or
        /// rotation changes.
        /// </summary>
        public Matrix MouseInputTranslationMatrix { get; set; } = Matrix.Identity;

        /// <summary>
        /// While false, no input is seen: nothing is new and no gestures come.
        /// </summary>
        public bool IsInputEnabled { get; set; } = true;

        public KeyboardState CurrentKeyboardState
        {
            get { return _CurrentKeyboardState; }
        }

        public MouseState CurrentRawMouseState
        {
            get { return _CurrentRawMouseState; }
        }

        public MouseState LastRawMouseState
        {
            get { return _LastRawMouseState; }
        }

        public TouchCollection LastRawTouchCollection
        {
            get { return _LastRawTouchCollection; }
        }

        /// <summary>
        /// The first touch point, or the mouse while its left button is held; zero when there is
        /// neither.
        /// </summary>
        public Vector2 CurrentRawInputPosition { get; private set; }
        public Vector2 LastRawInputPosition { get; private set; }

        /// <summary>
        /// Touches seen by views laid over the game, as (x, y, 1) for a press and (x, y, 0) for a
        /// release in window pixels. They are taken in on the next update.
        /// </summary>
        public ConcurrentQueue<Vector3> PassedInRawTouchLocations { get; } = new ConcurrentQueue<Vector3>();

        /// <summary>
        /// The last complete line typed by a card or code reader.
        /// </summary>
        public string LastReaderID { get; private set; }

        #endregion

        public UserInputMgr(RENRORIXGameEngine engine)
        {
            _Engine = engine;
            TouchPanel.EnabledGestures = GestureType.Tap | GestureType.DoubleTap | GestureType.Hold | GestureType.FreeDrag |
                                         GestureType.HorizontalDrag | GestureType.VerticalDrag | GestureType.DragComplete |
                                         GestureType.Flick | GestureType.Pinch | GestureType.PinchComplete;
        }

        /// <summary>
        /// Reads the devices for this frame. With ignoreInput set (or input disabled) the devices
        /// are still read, so nothing shows up as new once input comes back.
        /// </summary>
        public void Update(GameTime gameTime, bool ignoreInput)
        {
            _LastKeyboardState = _CurrentKeyboardState;
            _LastRawMouseState = _CurrentRawMouseState;
            _LastRawTouchCollection = _CurrentRawTouchCollection;
            LastRawInputPosition = CurrentRawInputPosition;
            for (int i = 0; i < _CurrentGamePadStates.Length; i++)
            {
                _LastGamePadStates[i] = _CurrentGamePadStates[i];
            }
            _ProcessedButtons.Clear();
            _PassedInTouchPress = false;
            _PassedInTouchRelease = false;

            _CurrentKeyboardState = Keyboard.GetState();
            _CurrentRawMouseState = Mouse.GetState();
            _CurrentRawTouchCollection = TouchPanel.GetState();
            for (int i = 0; i < _CurrentGamePadStates.Length; i++)
            {
                _CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
            }

            List<GestureSample> gestures = new List<GestureSample>();
            while (TouchPanel.IsGestureAvailable)
            {
                gestures.Add(TouchPanel.ReadGesture());
            }

            List<Vector3> passedIn = new List<Vector3>();
            while (PassedInRawTouchLocations.TryDequeue(out Vector3 location))
            {
                passedIn.Add(location);
            }

            bool keyTyped = _KeyTyped;
            _KeyTyped = false;

            if (ignoreInput || !IsInputEnabled)
            {
                // Last equals current, so no press or release is new this frame.
                _LastKeyboardState = _CurrentKeyboardState;
                _LastRawMouseState = _CurrentRawMouseState;
                _LastRawTouchCollection = _CurrentRawTouchCollection;
                for (int i = 0; i < _CurrentGamePadStates.Length; i++)
                {
                    _LastGamePadStates[i] = _CurrentGamePadStates[i];
                }
                _NewGestures = new GestureSample[0];
                _MouseDown = false;
                _MouseDragging = false;
                CurrentRawInputPosition = Vector2.Zero;
                LastRawInputPosition = Vector2.Zero;
                _AnyUserInput = false;
                return;
            }

            foreach (Vector3 location in passedIn)
            {
                if (location.Z != 0)
                {
                    _PassedInTouchPress = true;
                }
                else
                {
                    _PassedInTouchRelease = true;
                    gestures.Add(new GestureSample(GestureType.Tap, gameTime.TotalGameTime, new Vector2(location.X, location.Y), Vector2.Zero, Vector2.Zero, Vector2.Zero));
                }
            }

            AddMouseGestures(gameTime, gestures);

            if (_CurrentRawTouchCollection.Count > 0)
            {
                CurrentRawInputPosition = _CurrentRawTouchCollection[0].Position;
            }
            else if (_CurrentRawMouseState.LeftButton == ButtonState.Pressed)
            {
                CurrentRawInputPosition = new Vector2(_CurrentRawMouseState.X, _CurrentRawMouseState.Y);
            }
            else
            {
                CurrentRawInputPosition = Vector2.Zero;
            }

            _NewGestures = gestures.ToArray();

            _AnyUserInput = keyTyped || passedIn.Count > 0 || _NewGestures.Length > 0 || IsNewTouchPress() ||
                            IsNewLeftMousePress() || IsNewRightMousePress() ||
                            _CurrentRawMouseState.ScrollWheelValue != _LastRawMouseState.ScrollWheelValue ||
                            _CurrentKeyboardState.GetPressedKeys().Any(key => _LastKeyboardState.IsKeyUp(key)) ||
                            Enumerable.Range(0, _CurrentGamePadStates.Length).Any(i => _CurrentGamePadStates[i].Buttons != _LastGamePadStates[i].Buttons || _CurrentGamePadStates[i].DPad != _LastGamePadStates[i].DPad);
        }

        /// <summary>
        /// Turns the left mouse button into touch gestures: a press and release in about the same
        /// place is a tap (a second one soon after is also a double tap), a press that moves is a
        /// drag each frame it moves and a drag complete on release. As on the touch panel, a drag
        /// that sets off mostly sideways is a horizontal drag, mostly up or down a vertical drag
        /// (each keeping to its axis) where those are enabled, and any other a free drag.
        /// </summary>
        private void AddMouseGestures(GameTime gameTime, List<GestureSample> gestures)
        {
            Vector2 position = new Vector2(_CurrentRawMouseState.X, _CurrentRawMouseState.Y);
            Vector2 lastPosition = new Vector2(_LastRawMouseState.X, _LastRawMouseState.Y);

            if (IsNewLeftMousePress())
            {
                _MouseDown = true;
                _MouseDragging = false;
                _MouseDownPosition = position;
            }
            else if (_MouseDown && _CurrentRawMouseState.LeftButton == ButtonState.Pressed)
            {
                if (!_MouseDragging && Vector2.Distance(position, _MouseDownPosition) >= DRAG_THRESHOLD)
                {
                    _MouseDragging = true;
                    lastPosition = _MouseDownPosition;
                    Vector2 start = position - lastPosition;
                    _MouseDragType = (TouchPanel.EnabledGestures & GestureType.HorizontalDrag) != 0 && Math.Abs(start.X) > Math.Abs(start.Y * 2f) ? GestureType.HorizontalDrag
                        : (TouchPanel.EnabledGestures & GestureType.VerticalDrag) != 0 && Math.Abs(start.Y) > Math.Abs(start.X * 2f) ? GestureType.VerticalDrag
                        : GestureType.FreeDrag;
                }
                if (_MouseDragging && position != lastPosition)
                {
                    Vector2 delta = position - lastPosition;
                    if (_MouseDragType == GestureType.HorizontalDrag)
                        delta.Y = 0;
                    else if (_MouseDragType == GestureType.VerticalDrag)
                        delta.X = 0;
                    gestures.Add(new GestureSample(_MouseDragType, gameTime.TotalGameTime, position, Vector2.Zero, delta, Vector2.Zero));
                }
            }
            else if (_MouseDown && IsNewLeftMouseRelease())
            {
                _MouseDown = false;
                if (_MouseDragging)
                {
                    _MouseDragging = false;
                    gestures.Add(new GestureSample(GestureType.DragComplete, gameTime.TotalGameTime, position, Vector2.Zero, Vector2.Zero, Vector2.Zero));
                }
                else
                {
                    gestures.Add(new GestureSample(GestureType.Tap, gameTime.TotalGameTime, position, Vector2.Zero, Vector2.Zero, Vector2.Zero));
                    if (_LastTapTime != null && (gameTime.TotalGameTime - _LastTapTime.Value).TotalMilliseconds <= DOUBLE_TAP_MILLISECONDS &&
                        Vector2.Distance(position, _LastTapPosition) <= DOUBLE_TAP_DISTANCE)
                    {
                        gestures.Add(new GestureSample(GestureType.DoubleTap, gameTime.TotalGameTime, position, Vector2.Zero, Vector2.Zero, Vector2.Zero));
                        _LastTapTime = null;
                    }
                    else
                    {
                        _LastTapTime = gameTime.TotalGameTime;
                        _LastTapPosition = position;
                    }
                }
            }
        }

        #region Keyboard

        public bool IsNewKeyPress(Keys key)
        {
            return _CurrentKeyboardState.IsKeyDown(key) && _LastKeyboardState.IsKeyUp(key);
        }

        public bool IsNewKeyRelease(Keys key)
        {
            return _CurrentKeyboardState.IsKeyUp(key) && _LastKeyboardState.IsKeyDown(key);
        }

        /// <summary>
        /// A character from the platform's key events. Readers type their id followed by Enter; the
        /// finished line becomes LastReaderID and the "READERID" event is raised.
        /// </summary>
        public void OnKeyDown(char keyChar)
        {
            _KeyTyped = true;
            string readerId = null;
            lock (_ReaderLock)
            {
                if (keyChar == '\n' || keyChar == '\r')
                {
                    if (_ReaderBuffer.Length > 0)
                    {
                        readerId = _ReaderBuffer.ToString();
                        _ReaderBuffer.Clear();
                    }
                }
                else
                {
                    _ReaderBuffer.Append(keyChar);
                }
            }

            if (readerId != null)
            {
                LastReaderID = readerId;
                _Engine?.RENRORIXSystemEventNotify?.TriggerEvent("READERID");
            }
        }

        #endregion

        #region Game pad

        public bool IsNewButtonPress(Buttons button, PlayerIndex playerIndex = PlayerIndex.One)
        {
            return _CurrentGamePadStates[(int)playerIndex].IsButtonDown(button) && _LastGamePadStates[(int)playerIndex].IsButtonUp(button);
        }

        public bool IsNewButtonRelease(Buttons button, PlayerIndex playerIndex = PlayerIndex.One)
        {
            return _CurrentGamePadStates[(int)playerIndex].IsButtonUp(button) && _LastGamePadStates[(int)playerIndex].IsButtonDown(button);
        }

        /// <summary>
        /// Whether a component has already acted on this button in this frame.
        /// </summary>
        public bool WasButtonInputProcessed(Buttons button)
        {
            return _ProcessedButtons.Contains(button);
        }

        public void SetButtonInputProcessed(Buttons button)
        {
            if (!_ProcessedButtons.Contains(button))
            {
                _ProcessedButtons.Add(button);
            }
        }

        #endregion

        #region Mouse and touch

        public bool IsNewLeftMousePress()
        {
            return _CurrentRawMouseState.LeftButton == ButtonState.Pressed && _LastRawMouseState.LeftButton == ButtonState.Released;
        }

        public bool IsNewLeftMouseRelease()
        {
            return _CurrentRawMouseState.LeftButton == ButtonState.Released && _LastRawMouseState.LeftButton == ButtonState.Pressed;
        }

        public bool IsNewRightMousePress()
        {
            return _CurrentRawMouseState.RightButton == ButtonState.Pressed && _LastRawMouseState.RightButton == ButtonState.Released;
        }

        public bool IsNewTouchPress()
        {
            return _PassedInTouchPress || _CurrentRawTouchCollection.Any(touch => touch.State == TouchLocationState.Pressed);
        }

        public bool IsNewTouchRelease()
        {
            return _PassedInTouchRelease || _CurrentRawTouchCollection.Any(touch => touch.State == TouchLocationState.Released);
        }

        /// <summary>
        /// The gestures of this frame; every component asking in the same frame gets the same ones.
        /// </summary>
        public GestureSample[] GetNewGestures()
        {
            return _NewGestures;
        }

        /// <summary>
        /// The mouse with its position moved into the space the component's position is given in.
        /// </summary>
        public MouseState GetCurrentMouseState(ScreenComponent component)
        {
            MouseState raw = _CurrentRawMouseState;
            Vector2 position = GetRelativeCoordinates(component, new Vector2(raw.X, raw.Y));
            return new MouseState((int)position.X, (int)position.Y, raw.ScrollWheelValue, raw.LeftButton, raw.MiddleButton,
                                  raw.RightButton, raw.XButton1, raw.XButton2);
        }

        /// <summary>
        /// A window position in the space the component's position is given in: layout units, then
        /// back through the panels above the component. A panel's position lies in its parent
        /// panel's space.
        /// </summary>
        public Vector2 GetRelativeCoordinates(ScreenComponent component, Vector2 rawPosition)
        {
            Vector3 position = Vector3.Transform(new Vector3(rawPosition, 0f), MouseInputTranslationMatrix);

            PanelScaler panel = component is PanelScaler scaler ? scaler.ParentScaler : component?.Panel;
            Matrix panelMatrix = Matrix.Identity;
            for (; panel != null; panel = panel.ParentScaler)
            {
                panelMatrix *= panel.PanelMatrix;
            }
            position = Vector3.Transform(position, Matrix.Invert(panelMatrix));
            return new Vector2(position.X, position.Y);
        }

        public Vector2 GetRelativeCoordinates(IScreen screen, Vector2 rawPosition)
        {
            return GetRelativeCoordinates(screen as ScreenComponent, rawPosition);
        }

        /// <summary>
        /// Whether anything was pressed, typed, scrolled or touched in this frame.
        /// </summary>
        public bool WasThereAnyUserInput()
        {
            return _AnyUserInput;
        }

        #endregion
    }
}
