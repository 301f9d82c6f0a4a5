/*
 * Shows Android's soft keyboard over the game through a native single-line EditText and a
 * transparent button, and hands the typed text back to the engine. ShowKeyBoard lays the edit box
 * over a screen component, or over a strip at the top, and hides the target text field. It then
 * attaches both views and forces the input method open. Enter, or a newline typed into the text,
 * only sets a flag that Update acts on, while a tap on the button calls HideKeyBoard directly.
 * Window layout changes likewise set a flag so Update relayouts on the game loop. HideKeyBoard
 * copies the text without newlines, removes the views and runs the caller's callback.
 */
using Microsoft.Xna.Framework;

namespace RENRORIX
{
    using System;
    using Android.Views;
    using Android.Widget;
    using Common.Engine;
    using Microsoft.Xna.Framework.Graphics;
    using RENRORIX.Contracts;
    using Android.Util;
    using Android.Views.InputMethods;
    using Android.Text;
    using Android.App;
    using System.Linq;

    public class VirtualKeyboard : VirtualKeyBoardBase
    {
        #region Fields

        private EditText _EditView;
        private FrameLayout.LayoutParams _EditLayout;
        private EnterKeyListener _PhysicalKeyListener;
        private KeyTextWatcher _SoftKeyListener;
        private CloseButtonListener _CloseListener;
        private WindowViewSizeChangedListener _WindowSizedChangedListener;
        private CompletedDelegate _ClosedDelegate;
        private CompletedDelegate _CompletedDelegate;
        private WindowSizedChangedDelegate _WindowSizeChanged;

        private Button _ExitButton;
        private FrameLayout.LayoutParams _ExitLayout;

        /// <summary>
        /// Height in pixels of the default input strip across the top of the screen; the exit
        /// button's layout starts just below it.
        /// </summary>
        private const int _ConstantInputHeight = 100;
        /// <summary>
        /// Default text size in raw pixels when neither a component nor an override supplies one.
        /// </summary>
        private const int _FontPixelHeightSize = 80;

        /// <summary>
        /// Component the edit box is laid over, or null for the default top strip. It is read on
        /// every relayout and cleared when the keyboard hides.
        /// </summary>
        private ScreenComponent _LastScreenComponentMatched;
        /// <summary>
        /// Set from Android's global layout callback and consumed by Update, so relayout only
        /// happens there while the keyboard is visible.
        /// </summary>
        private bool _WindowSizeChangesPending = false;
        /// <summary>
        /// Set by the Enter key and newline listeners, and read and cleared by Update under
        /// _HideKeyboardLock.
        /// </summary>
        private bool _InternalTriggerToHideKeyboard;

        private Vector2 _InputPosition = new Vector2(0f, 0f);
        private int _InputBorderSize = 3;
        private Vector2 _InputSize = new Vector2(Common.Engine.EngineSettings.ReferenceDisplayWidth, _ConstantInputHeight);

        /// <summary>
        /// Guards _InternalTriggerToHideKeyboard, which listener callbacks set and Update reads and
        /// clears.
        /// </summary>
        private object _HideKeyboardLock = new object();

        #endregion Fields

        #region Properties

        /// <summary>
        /// Keeps the native edit box color in step with the base value. Before the edit box exists,
        /// only the base value is stored.
        /// </summary>
        public override Color InputArea_BackgroundColor
        {
            get
            {
                return base.InputArea_BackgroundColor;
            }
            set
            {
                base.InputArea_BackgroundColor = value;
                if (_EditView != null)
                {
                    _EditView.SetBackgroundColor(new Android.Graphics.Color(value.R, value.G, value.B, value.A));
                }
            }
        }

        public override Color InputArea_Foregroundcolor
        {
            get
            {
                return base.InputArea_Foregroundcolor;
            }
            set
            {
                base.InputArea_Foregroundcolor = value;
                if (_EditView != null)
                {
                    _EditView.SetTextColor(new Android.Graphics.Color(value.R, value.G, value.B, value.A));
                }
            }
        }

        #endregion Properties

        /// <summary>
        /// Init a new virtual keyboard related to the specified screen.
        /// </summary>
        /// <param name="gameScreen">The screen this keyboard's display will be quad scaled to.</param>
        /// <param name="contentMgr">.</param>
        public VirtualKeyboard(Contracts.IGameScreen gameScreen, Contracts.IMCPContentMgr contentMgr, PanelScaler panel) : base(gameScreen, contentMgr, panel)
        {
            this.KeyboardBackgroundColor = Color.Black;

            // The edit view is created before the color properties are assigned, so their setters
            // can push the colors to it.
            _EditView = new EditText(Game.Activity.ApplicationContext);

            this.InputArea_BackgroundColor = _DefaultInputArea_BackgroundColor;
            this.InputArea_Foregroundcolor = _DefaultInputArea_Foregroundcolor;

            // The default strip spans the full display width at the constant height, replacing the
            // field initializer's reference-width size.
            _InputSize = new Vector2(_Engine.DisplayDimensions.X, _ConstantInputHeight);

            _EditView.SetMaxLines(1);
            _EditView.SetSingleLine(true);
            _EditView.SetTextSize(ComplexUnitType.Px, _FontPixelHeightSize);
            _EditView.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
            _EditView.SetPadding(5, 1, 5, 1);
            _EditView.InputType = InputTypes.ClassText;

            // The border insets each side. A 1080-wide strip gives an edit box 1080 - 2*3 = 1074
            // wide and 100 - 6 = 94 high, with both margins at 3.
            _EditLayout = new FrameLayout.LayoutParams(((int)_InputSize.X - _InputBorderSize * 2), ((int)_InputSize.Y - (_InputBorderSize * 2)), GravityFlags.Fill);
            _EditLayout.TopMargin = ((int)_InputPosition.X) + _InputBorderSize;
            _EditLayout.LeftMargin = ((int)_InputPosition.Y) + _InputBorderSize;

            // The exit button layout covers the display below the input strip, so taps outside the
            // edit box land on the button.
            _ExitLayout = new FrameLayout.LayoutParams(_Engine.DisplayDimensions.X, _Engine.DisplayDimensions.Y, GravityFlags.Fill);
            _ExitLayout.TopMargin = _ConstantInputHeight;
            _ExitLayout.LeftMargin = 0;

            // A physical Enter key only queues a hide; the hide itself happens in Update.
            _CompletedDelegate += OnKeyboardNeedsToHideInternal;
            _PhysicalKeyListener = new EnterKeyListener(_CompletedDelegate);

            // A tap on the button calls HideKeyBoard(true) straight from the click, so the typed
            // text is still captured and the callback runs.
            _ClosedDelegate += CancelKeyboard;
            _ExitButton = new Button(Game.Activity);
            _CloseListener = new CloseButtonListener(_ClosedDelegate);
            _ExitButton.SetOnClickListener(_CloseListener);
            if (gameScreen != null)
            {
                _ExitButton.SetWidth(gameScreen.Width);
                _ExitButton.SetHeight(gameScreen.Height);
            }
            // A fully transparent button takes taps without covering the game visually.
            _ExitButton.SetBackgroundColor(new Android.Graphics.Color(0,0,0,0)); // Arguments should always be bytes.

            _EditView.SetOnKeyListener(_PhysicalKeyListener);

            // This watcher covers input where a newline reaches the text itself instead of
            // arriving as an Enter key event, and it queues the same hide.
            _SoftKeyListener = new KeyTextWatcher(this.OnKeyboardNeedsToHideInternal);
            _EditView.AddTextChangedListener(_SoftKeyListener);

            //needed to resize the layout after keyboard occurences.
            _WindowSizeChanged += OnWindowSizedChanged;
            _WindowSizedChangedListener = new WindowViewSizeChangedListener(_WindowSizeChanged);
            // The listener is registered on the whole window's view tree and removed in Dispose.
            Game.Activity.Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(_WindowSizedChangedListener);

            // Colors are applied again once every view and listener is in place.
            AdjustAndroidComponentsToNewcolors();
        }

        private void OnWindowSizedChanged()
        {
            _WindowSizeChangesPending = true;
        }

        /// <summary>
        /// Only records the request under the lock; Update performs the hide on its next run.
        /// </summary>
        private bool OnKeyboardNeedsToHideInternal()
        {
            lock (_HideKeyboardLock)
            {
                _InternalTriggerToHideKeyboard = true;
            }
            return true;
        }

        #region Public Methods

        /// <summary>
        /// Updates the keyboard and handles an input manager if one exists
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // Layout changes reported while hidden stay pending until the keyboard is visible
            // again.
            if (Visible && _WindowSizeChangesPending)
            {
                _WindowSizeChangesPending = false;
                RecalculateLayoutPositioning();
            }
            lock (_HideKeyboardLock)
            {
                // The flag is cleared before HideKeyBoard runs, so each queued request produces
                // one hide, and the parameterless overload delivers the callback.
                if (_InternalTriggerToHideKeyboard)
                {
                    _InternalTriggerToHideKeyboard = false;
                    HideKeyBoard();
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// No text field, no component, empty text and placeholder, and the default TEXT keyboard.
        /// </summary>
        public override bool ShowKeyBoard(Common.Engine.CallBack _callback)
        {
            return ShowKeyBoard(_callback, null, null, string.Empty, string.Empty, string.Empty, "");
        }

        public override bool ShowKeyBoard(Common.Engine.CallBack _callback, ITextField field, ScreenComponent componentTooverlay, KeyboardTypes keyboardtype = KeyboardTypes.TEXT, float fontsizeOverride = 0.0f)
        {
            return ShowKeyBoard(_callback, field, componentTooverlay, string.Empty, string.Empty, string.Empty, string.Empty, keyboardtype, fontsizeOverride);
        }

        public override bool ShowKeyBoard(Common.Engine.CallBack _callback, ITextField field, ScreenComponent componentTooverlay, string _currentString, KeyboardTypes keyboardtype = KeyboardTypes.TEXT, float fontsizeOverride = 0.0f)
        {
            // currentString becomes the initial text; title, description and placeholder passed on
            // are empty.
            return ShowKeyBoard(_callback, field, componentTooverlay, string.Empty, string.Empty, _currentString, string.Empty, keyboardtype, fontsizeOverride);
        }

        /// <summary>
        /// Returns true once the views are attached and the input method has been told to show. On
        /// any exception it detaches both views, logs the message and returns false. title and
        /// description are not used here.
        /// </summary>
        public override bool ShowKeyBoard(Common.Engine.CallBack _callback, ITextField field, ScreenComponent componentTooverlay, string title, string description, string currentString, string placeholder = "", KeyboardTypes keyboardtype = KeyboardTypes.TEXT, float fontsizeOverride = 0.0f)
        {
            bool result = false;

            if (this.Visible)
            {
                // A keyboard already showing is hidden first without its callback, so the earlier
                // caller's method is cleared and never runs.
                HideKeyBoard(false);
            }

            //FUNCTIONALITY:
            // First popup the keyboard and set the text in the text field.
            //

            try
            {

                // Layout is computed before the views are attached, so they are added with their
                // final margins and size.
                ConfigurePositioningAndDisplayData(componentTooverlay, field, fontsizeOverride);

                //Setting the field will make it invisible.
                if (field != null)
                {
                    // The field's own text is hidden while the native edit box draws over it;
                    // ResetLastField shows it again after a hide.
                    _CurrentTextField = field;
                    _CurrentTextField.TextVisible = false;
                }

                Game.Activity.AddContentView(this._ExitButton, this._ExitLayout);
                Game.Activity.AddContentView(this._EditView, this._EditLayout);
                _CallBackMethod = _callback;

                // Removing and re-adding leaves the exit button and then the edit box last among
                // the parent's children. The edit box therefore sits above the full-screen button
                // and receives taps inside its bounds.
                ViewGroup parent = (ViewGroup)_EditView.Parent;
                parent.RemoveView(this._ExitButton);
                parent.AddView(this._ExitButton);
                parent.RemoveView(this._EditView);
                parent.AddView(this._EditView);//added back to the top so it draws first and doesn't break when rotated.

                _EditView.RequestFocus();

                // Text is set before the selection so the cursor can be placed at its end; for
                // "abc" the cursor goes to index 3. A null currentString throws at Length, and the
                // method returns false.
                _EditView.SetText(currentString, TextView.BufferType.Editable);
                _EditView.SetSelection(currentString.Length);
                _EditView.Hint = placeholder;

                //Allow the developer to choose how they want to center the text in this input area
                if(_CurrentTextField != null)
                {
                    // With a field, its center mode and censored flag decide the alignment and the
                    // input type.
                    _EditView.Gravity = GetGravityFlagsForCenterMode(_CurrentTextField.TextCenterMode);
                    _EditView.InputType = GetInputTypesFromKeyboardType(keyboardtype, _CurrentTextField.TextCensored);
                }
                else
                {
                    // Without a field the text is centered and treated as censored, so a TEXT
                    // keyboard becomes a password input.
                    _EditView.Gravity = GetGravityFlagsForCenterMode(CenterMode.CENTER);
                    _EditView.InputType = GetInputTypesFromKeyboardType(keyboardtype, true);
                }

                _ExitButton.Top = _ConstantInputHeight;
                _ExitButton.Left = 0;

                // The factor works out to DisplayDimensions.Y divided by Display.Height. For
                // example, 1080 / 720 = 1.5 makes the input height 150 for the constant 100.
                float newheightSize = 1.0f / (_Engine.Display.Height / (_Engine.DisplayDimensions.Y * 1.0f));//new DPI
                _InputSize.Y = newheightSize * _ConstantInputHeight; //scale height by newer DPI size

                InputMethodManager manager = Game.Activity.GetSystemService(Android.Content.Context.InputMethodService) as InputMethodManager;
                // Both calls force the input method to show; a null manager throws here and the
                // method returns false.
                manager.ShowSoftInput(_EditView, ShowFlags.Forced);
                manager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);

                // The base Add and Visible run only after every view step succeeds, so a failure
                // leaves Visible false from the earlier hide or initial state.
                this.Add();

                result = true;
                this.Visible = true;
            }
            catch (System.Exception e)
            {
                result = false;
                // Each view is detached separately, so a partly completed attach is undone.
                DetachView(_EditView);
                DetachView(_ExitButton);
                if (_Engine.DebugLogger != null)
                {
                    _Engine.DebugLogger.Error(string.Format("Could not start up Android Keyboard. {0}", e.Message));
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the view only when its parent is a ViewGroup, so the failure path can call this
        /// on views that were never attached.
        /// </summary>
        private void DetachView(View view)
        {
            ViewGroup owner = view.Parent as ViewGroup;
            if (owner != null)
                owner.RemoveView(view);
        }

        /// <summary>
        /// Defaults to visible-password text for any keyboard type not listed in the switch.
        /// Censoring only changes TEXT and NUMBER; EMAIL, URI, PHONE and DATETIME ignore it. For
        /// example, NUMBER with censoring gives ClassNumber | NumberVariationPassword.
        /// </summary>
        private Android.Text.InputTypes GetInputTypesFromKeyboardType(KeyboardTypes type, bool textCensored)
        {
            Android.Text.InputTypes result = InputTypes.ClassText | InputTypes.TextVariationVisiblePassword; 

            switch (type)
            {
                case KeyboardTypes.DATETIME:
                    result = InputTypes.ClassDatetime;
                    break;
                case KeyboardTypes.EMAIL:
                    result = InputTypes.ClassText | InputTypes.TextVariationWebEmailAddress;
                    break;
                case KeyboardTypes.NUMBER:
                    if (textCensored)
                        result = InputTypes.ClassNumber | InputTypes.NumberVariationPassword;
                    else
                        result = InputTypes.ClassNumber;
                    break;
                case KeyboardTypes.PHONE:
                    result = InputTypes.ClassPhone;
                    break;
                case KeyboardTypes.TEXT:
                    if (textCensored)
                        result = InputTypes.ClassText | InputTypes.TextVariationPassword;
                    else
                        result = InputTypes.ClassText;
                    break;
                case KeyboardTypes.URI:
                    result = InputTypes.ClassText | InputTypes.TextVariationUri; 
                    break;
            }

            return result;
        }

        /// <summary>
        /// Maps the engine center mode onto Android gravity, and any unlisted mode keeps vertical
        /// centering only. The LEFT_MIDDLE and RIGHT_MIDDLE modes combine full Center with Left or
        /// Right.
        /// </summary>
        private Android.Views.GravityFlags GetGravityFlagsForCenterMode(CenterMode mode)
        {
            Android.Views.GravityFlags result = GravityFlags.CenterVertical;//default

            switch (mode)
            {
                case CenterMode.BOTTOM_LEFT:
                    result = GravityFlags.Bottom | GravityFlags.Left;
                    break;
                case CenterMode.BOTTOM_MIDDLE:
                    result = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
                    break;
                case CenterMode.BOTTOM_RIGHT:
                    result = GravityFlags.Bottom | GravityFlags.Right;
                    break;
                case CenterMode.CENTER:
                    result = GravityFlags.Center;
                    break;
                case CenterMode.LEFT_MIDDLE:
                    result = GravityFlags.Center | GravityFlags.Left;
                    break;
                case CenterMode.RIGHT_MIDDLE:
                    result = GravityFlags.Center | GravityFlags.Right;
                    break;
                case CenterMode.TOP_LEFT:
                    result = GravityFlags.Top | GravityFlags.Left;
                    break;
                case CenterMode.TOP_MIDDLE:
                    result = GravityFlags.Top | GravityFlags.CenterHorizontal;
                    break;
                case CenterMode.TOP_RIGHT:
                    result = GravityFlags.Top | GravityFlags.Right;
                    break;
            }

            return result;
        }


        public void SetFont(Android.Graphics.Typeface font)
        {
            if (this._EditView != null)
            {
                // A null font falls back to the typeface registered under "DEFAULT" in the
                // engine's factory.
                if (font != null)
                    _EditView.SetTypeface(font, Android.Graphics.TypefaceStyle.Normal);
                else
                {
                    Android.Graphics.Typeface tyface;
                    Common.Engine.TypeFaceFactory.TryGet("DEFAULT", out tyface);
                    _EditView.SetTypeface(tyface, Android.Graphics.TypefaceStyle.Normal);
                }
            }
        }

        public override void SetKeyboardColors(Color _keyboardBackgroundColor, Color _keyColorUp, Color _keyColorDown, Color _fontColor, Color _InputStringBackgroundColor, Color _InputStringFontColor, Color _titleColor, Color _descriptionColor)
        {
            // After the base stores the new colors, the input-area colors are pushed to the native
            // edit box.
            base.SetKeyboardColors(_keyboardBackgroundColor, _keyColorUp, _keyColorDown, _fontColor, _InputStringBackgroundColor, _InputStringFontColor, _titleColor, _descriptionColor);
            AdjustAndroidComponentsToNewcolors();
        }

        private void AdjustAndroidComponentsToNewcolors()
        {
            _EditView.SetTextColor(new Android.Graphics.Color(this.InputArea_Foregroundcolor.R, InputArea_Foregroundcolor.G, InputArea_Foregroundcolor.B, InputArea_Foregroundcolor.A));
            _EditView.SetBackgroundColor(new Android.Graphics.Color(this.InputArea_BackgroundColor.R, InputArea_BackgroundColor.G, InputArea_BackgroundColor.B, InputArea_BackgroundColor.A));
        }

        /// <summary>
        /// Returns true to satisfy CompletedDelegate; the click listener ignores the value.
        /// </summary>
        private bool CancelKeyboard()
        {
            this.HideKeyBoard(true);
        	return true;
        }

        public override bool HideKeyBoard()
        {
            // The parameterless hide delivers the text through the callback.
            return this.HideKeyBoard(true);
        }

        /// <summary>
        /// Does nothing while hidden except restore the text field. Otherwise it hides the input
        /// method, captures the text when the callback is due and removes both views. It then runs
        /// the callback and clears it, logging any exception instead of throwing.
        /// </summary>
        public override bool HideKeyBoard(bool triggerCallBack)
        {
            bool result = false;

            //Prevent closing keyboard unless its up. (Android can't handle this)
            if (this.Visible)
            {
                //FUNCTIONALITY:
                // Hide the keyboard
                // Clean up allocated resources
                // Trigger Callback if necessary.
                try
                {
                    // Visible is cleared first, so a repeated hide request, such as one queued for
                    // Update, only resets the field.
                    this.Visible = false;
                    _LastScreenComponentMatched = null;

                    InputMethodManager manager = Game.Activity.GetSystemService(Android.Content.Context.InputMethodService) as InputMethodManager;
                    manager.HideSoftInputFromWindow(_EditView.WindowToken, 0);

                    if (_EditView != null)
                    {
                        if (triggerCallBack)
                        {
                            _RawInputString = _EditView.Text;
                            // Newlines are stripped, so "abc\r\n" becomes "abc". A hide without
                            // the callback leaves _RawInputString unchanged.
                            _RawInputString = _RawInputString.Replace("\r\n", string.Empty).Replace("\n",string.Empty).Replace(System.Environment.NewLine,string.Empty);//Carriage return
                        }
                        
                        // Both views were moved into the edit box's parent when shown, so this one
                        // parent removes both.
                        ViewGroup parent = (ViewGroup)_EditView.Parent;
                        
                        if (parent != null)
                        {
                            parent.RemoveView(_EditView);
                            parent.RemoveView(_ExitButton);
                        }
                    }

                    this.Remove();

                    if (triggerCallBack && _CallBackMethod != null)
                        _CallBackMethod();

                    // The callback is cleared even when it was not triggered, so a later hide
                    // cannot call an earlier caller's method.
                    _CallBackMethod = null;
                }
                catch (System.Exception e)
                {
                    if (_Engine.DebugLogger != null)
                    {
                        _Engine.DebugLogger.Error(string.Format("Could not properly close Android keyboard. {0}", e.Message));
                    }
                    result = false;
                }
            }

            // Runs after every hide attempt, visible or not, so a hidden text field is shown
            // again.
            ResetLastField();
            return result;
        }

        /// <summary>
        /// With an overlay component the text fills 90% of its height unless overridden, so a
        /// 60-pixel-high component gives 54-pixel text. Without one the 80-pixel default applies,
        /// and any override below 1 counts as none. A field then replaces this size with its own
        /// only when that size is positive and below the input height.
        /// </summary>
        private void ConfigurePositioningAndDisplayData(ScreenComponent toOverlay, ITextField itemData, float fontOverride)
        {
            _LastScreenComponentMatched = toOverlay;

            RecalculateLayoutPositioning();

            //font sizes shouldn't be scaled, as the font controls the size of the elements without scaling.
            if (_LastScreenComponentMatched != null)
                _EditView.SetTextSize(ComplexUnitType.Px, fontOverride < 1 ? _InputSize.Y * 0.9f : fontOverride);
            else
                _EditView.SetTextSize(ComplexUnitType.Px, fontOverride < 1 ? _FontPixelHeightSize : fontOverride);

            if (itemData != null)
            {
                InputArea_Foregroundcolor = itemData.FontColor;
                // The background turns transparent so the component beneath shows through, and the
                // text takes the field's font color.
                this.InputArea_BackgroundColor = Color.Transparent;
                this.AdjustAndroidComponentsToNewcolors();

                //allow default font size and an override
                float fontSizeToUse = fontOverride < 1 ? itemData.FontSize : fontOverride;
            
                // In a 60-high input, a field size of 40 applies, while 70 is skipped and the
                // earlier size stays.
                if (fontSizeToUse > 0 && fontSizeToUse < _InputSize.Y)
                    _EditView.SetTextSize(ComplexUnitType.Px, fontSizeToUse);
            }
        }

        private void RecalculateLayoutPositioning()
        {
            if (_LastScreenComponentMatched != null)
            {
                // The first and third returned points give the origin and far corner. For example,
                // (100,200) and (400,260) give margins 100,200 and a 300x60 box.
                Microsoft.Xna.Framework.Vector3[] calculatedSize = _Engine.LocalToScreenCoordinates(_LastScreenComponentMatched);
                Rectangle finalBounds = new Rectangle((int)calculatedSize[0].X, (int)calculatedSize[0].Y, (int)(calculatedSize[2].X - calculatedSize[0].X), (int)(calculatedSize[2].Y - calculatedSize[0].Y));
                _InputSize = new Vector2(finalBounds.Width, finalBounds.Height);
                _EditLayout.LeftMargin = finalBounds.X;
                _EditLayout.TopMargin = finalBounds.Y;
                _EditLayout.Width = finalBounds.Width;
                _EditLayout.Height = finalBounds.Height;
            }
            else
            {
                // Without a component the full-width top strip is restored, inset by the border on
                // each side.
                _InputSize = new Vector2(_Engine.DisplayDimensions.X, _ConstantInputHeight);
                _EditLayout.TopMargin = ((int)_InputPosition.X) + _InputBorderSize;
                _EditLayout.LeftMargin = ((int)_InputPosition.Y) + _InputBorderSize;
                _EditLayout.Width = (int)_InputSize.X - _InputBorderSize * 2;
                _EditLayout.Height = (int)_InputSize.Y - _InputBorderSize * 2;
            }

            if (_EditView != null)
            {
                _EditView.Left = _EditLayout.LeftMargin;
                _EditView.Top = _EditLayout.TopMargin;
                _EditView.SetWidth(_EditLayout.Width);
                _EditView.SetHeight(_EditLayout.Height);
            }
        }

        private void ResetLastField()
        {
            if (_CurrentTextField != null)
            {
                _CurrentTextField.TextVisible = true;
                _CurrentTextField = null;
            }
        }

        public override void Dispose()
        {
            // Listener wrappers drop their delegates on dispose. The global layout listener is
            // removed from the window's view tree before it is disposed.
            _LastScreenComponentMatched = null;

            if (this._PhysicalKeyListener != null)
            {
                this._PhysicalKeyListener.Dispose();
                this._PhysicalKeyListener = null;
            }

            if (this._SoftKeyListener != null)
            {
                this._SoftKeyListener.Dispose();
                this._SoftKeyListener = null;
            }

            if (this._WindowSizedChangedListener != null)
            {
                Game.Activity.Window.DecorView.ViewTreeObserver.RemoveOnGlobalLayoutListener(_WindowSizedChangedListener);
                _WindowSizedChangedListener.Dispose();
                _WindowSizedChangedListener = null;
            }

            _WindowSizeChanged = null;
            _CompletedDelegate = null;
            _ClosedDelegate = null;

            base.Dispose();
        }
        #endregion Public Methods

        #region Private Classes

        /// <summary>
        /// Forwards Android's global layout events to the keyboard; once disposed, late events do
        /// nothing.
        /// </summary>
        private class WindowViewSizeChangedListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            private WindowSizedChangedDelegate _OnChanged;

            public WindowViewSizeChangedListener(WindowSizedChangedDelegate callback)
            {
                _OnChanged = callback;
            }

            public void OnGlobalLayout()
            {
                if (_OnChanged != null) _OnChanged();
            }

            protected override void Dispose(bool disposing)
            {
                _OnChanged = null;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Click listener for the transparent button; it invokes the close delegate while one is
        /// set.
        /// </summary>
        private class CloseButtonListener : Java.Lang.Object, View.IOnClickListener
        {
            CompletedDelegate closeDelegate;
            public CloseButtonListener()
            {
            }

            public CloseButtonListener(CompletedDelegate completed)
            {
                this.closeDelegate += completed;
            }


            public void OnClick(View v)
            {
                if (this.closeDelegate != null)
                {
                    this.closeDelegate.Invoke();
                }
            }

            protected override void Dispose(bool disposing)
            {
                closeDelegate = null;
                base.Dispose(disposing);
            }
        }

        private class EnterKeyListener : Java.Lang.Object, View.IOnKeyListener
        {
            CompletedDelegate completedDelegate;
            public EnterKeyListener()
            {
            }

            public EnterKeyListener(CompletedDelegate completed)
            {
                this.completedDelegate += completed;
            }

            /// <summary>
            /// Returns true for down, multiple and up Enter actions, which consumes the key, but
            /// only key-down triggers completion. Any other key returns false and is handled by the
            /// view as usual.
            /// </summary>
            public bool OnKey(View v, Keycode keyCode, KeyEvent e)
            {
                bool result = false;

                if (e.Action == KeyEventActions.Down && keyCode == Keycode.Enter)
                {
                    result = true;
                    if (this.completedDelegate != null)
                    {
                        this.completedDelegate.Invoke();
                    }
                }
                else if (e.Action == KeyEventActions.Multiple && keyCode == Keycode.Enter)
                {
                    result = true;
                }
                else if (e.Action == KeyEventActions.Up && keyCode == Keycode.Enter)
                {
                    result = true;
                }

                return result;
            }

            protected override void Dispose(bool disposing)
            {
                completedDelegate = null;
                base.Dispose(disposing);
            }
        }

        private class KeyTextWatcher : Java.Lang.Object, ITextWatcher
        {
            CompletedDelegate completedDelegate;
            public KeyTextWatcher(CompletedDelegate _delegate)
            {
                this.completedDelegate += _delegate;
            }

            /// <summary>
            /// Queues completion whenever the edited text contains a newline; empty text is
            /// skipped.
            /// </summary>
            public void AfterTextChanged(IEditable s)
            {
                if (s.Length() > 0)
                {
                    if (s.Contains('\n'))
                    {
                        if (this.completedDelegate != null)
                        {
                            this.completedDelegate.Invoke();
                        }
                    }
                }
            }

            public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
            {
            }

            public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
            {
            }

            protected override void Dispose(bool disposing)
            {
                completedDelegate = null;
                base.Dispose(disposing);
            }
        }

        #endregion Private Classes

        #region delegates

        /// <summary>
        /// Returns true when handled; none of the listeners read the value.
        /// </summary>
        private delegate bool CompletedDelegate();
        private delegate void WindowSizedChangedDelegate();

        #endregion delegates

    }
}
