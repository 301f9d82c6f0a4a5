using CommonShared;
using System;

namespace Common.Engine
{
    /// <summary>
    /// This popup will prompt the user for a confirmation
    /// The calling AppScreenComponent will create a delegate that will handle the post confirmation process.
    /// NOTE: We cannot assume that all confirmation popups are the same, it is possible
    ///     to have difference situations that calls differing types of popups,
    ///     or to have popups that present differing responses.
    ///     This delegate and the use of a callback allows for the calling component to manage this situation.
    ///     The end result is that instead of this becoming the manager of the popup it is a service to the calling component.
    /// </summary>

    public class AndroidDialogPopup
    {
        //
        // Android implementation
        //
        public delegate void Response();

        /// <summary>
        /// The numeric values double as indexes into _Responses, so they must stay 0-based and
        /// contiguous.
        /// </summary>
        public enum ResponseTypes
        {
            NEUTRAL = 0,
            POSITIVE = 1,
            NEGATIVE = 2
        }
        
        /// <summary>
        /// Timer to help with automatically closing the dialog popup after a specified amount of time.
        /// If set to null the dialog does not automatically close.
        /// </summary>
        private System.Timers.Timer _CountdownTimer;

        /// <summary>
        /// Holds the Android AlertDialog object after its Create method
        /// has been invoked via the CreateDialogPopup(..) method.
        /// </summary>
        private Android.App.AlertDialog _AlertDialog;

        /// <summary>
        /// Internal Android AlertDialog.Builder object created to manage
        /// the display and on fired event functionality of the the AlertDialog
        /// popup.
        /// </summary>
        private Android.App.AlertDialog.Builder _DialogBuilder = 
            new Android.App.AlertDialog.Builder(Microsoft.Xna.Framework.Game.Activity);

        /// <summary>
        /// To store the set of response callbacks.
        /// Initialized in the constructor.
        /// </summary>
        private Response[] _Responses;

        /// <summary>
        /// Used to skip the visibility check of the dialog
        /// </summary>
        private bool _visibleTriggered;

        /// <summary>
        /// Set to true when the user picks a button, and never reset anywhere in this class.
        /// </summary>
        private bool _wasSelectionMade;
        /// <summary>
        /// Returns whether the user selected one of the responses that
        /// has been set during this are created (between CreateDialogPopup (default: Show)
        /// and Hide()) or if this was automatically dismissed.
        /// </summary>
        public bool WasSelectionMade
        {
            get { return _wasSelectionMade; }
            set { _wasSelectionMade = value; }
        }

        private ResponseTypes _selectedResponse;

        /// <summary>
        /// Returns the Enum value as to the selected value of
        /// NEUTRAL, POSITIVE, or NEGATIVE after a a user selects 
        /// one of the options.by tapping or clicking it.
        /// The default value is return when no selection has been made.
        /// </summary>
        public ResponseTypes SelectedResponse
        {
            get { return _selectedResponse; }
            // Assigning a response also marks that a selection was made, so SelectedResponse only
            // carries meaning when WasSelectionMade is true.
            private set { _selectedResponse = value; WasSelectionMade = true; }
        }

        /// <summary>
        /// This holds 3, one slot for each enum name, and sizes _Responses so that every enum value
        /// is a valid index.
        /// </summary>
        private int ResponseTypeCount = Enum.GetNames(typeof(ResponseTypes)).Length;

        public AndroidDialogPopup(double timeToShow = 0)
        {
            _Responses = new Response[ResponseTypeCount];
            _DialogBuilder.SetCancelable(true);
            // Zero, negative or too-large times give no timer, so the dialog stays until it is
            // closed.
            if (timeToShow > 0 && timeToShow < Int32.MaxValue)
            {
                // Setup the internal timer and the elapsed event handler method. 
                // The timer is AutoReset by default
                _CountdownTimer = new System.Timers.Timer(timeToShow);
                _CountdownTimer.Elapsed += OnTimerElapsed;
                // With AutoReset off the timer fires only once for each Show.
                _CountdownTimer.AutoReset = false;
            }
        }

        /// <summary>
        /// This runs on a timer thread rather than the UI thread, and only dismisses the dialog if
        /// one has been created.
        /// </summary>
        private void OnTimerElapsed(Object source, System.Timers.ElapsedEventArgs e)
        {
            if (_AlertDialog != null)
            {
                Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(() => Dismiss());
            }
        }

        /// <summary>
        /// Used to define a delegate responses assocated with different User response.of NEGATIVE, NEUTRAL or POSITIVE
        /// This has to be called for each usage.
        /// If this is not used, you will have to build in your own controls on how to handle the response. but this can have
        /// unintended results.
        /// By defining the response, the popup will automatically Hide/Dimiss it self when a user has made the selection.
        /// </summary>
        public void SetResponseCallBackButton(ResponseTypes responseType, String text, Response callBackMethod)
        {
            // The callback is also kept in _Responses, but the button handlers below use the
            // captured callBackMethod directly.
            _Responses[(int)responseType] = callBackMethod;

            // Using the responseType index as to which method you are setting up to disconnect the delegate corresponding to the
            // selected option that the user is selecting.
            switch (responseType)
            {
                case ResponseTypes.NEUTRAL:
                    // Buttons must be set before CreateDialogPopup or Show builds the dialog,
                    // because later builder changes do not reach a dialog already created.
                    _DialogBuilder.SetNeutralButton(text, (a,b) => 
                    {
                        // SelectedResponse is recorded before the callback runs, so the callback
                        // can read it.
                        SelectedResponse = responseType;
                        if (callBackMethod != null)
                        {
                            callBackMethod.Invoke();
                        }
                    });
                    break;

                case ResponseTypes.POSITIVE:
                    _DialogBuilder.SetPositiveButton(text, (a,b) => 
                    {
                        SelectedResponse = responseType;
                        if (callBackMethod != null)
                        {
                            callBackMethod.Invoke();
                        }
                    });
                    break;

                case ResponseTypes.NEGATIVE:
                    _DialogBuilder.SetNegativeButton(text, (a, b) =>
                    {
                        SelectedResponse = responseType;
                        if (callBackMethod != null)
                        {
                            callBackMethod.Invoke();
                        }
                    });
                    break;

                // Values outside the enum are stored above but have no button.
                default:
                    return;
            }
        }

        //
        // Set Methods to pass tittle and message
        //

        public void SetTitle(String title)
        {
            _DialogBuilder.SetTitle(title);
        }

        public void SetMessage(String message)
        {
            _DialogBuilder.SetMessage(message);
        }

        /// <summary>
        /// This method create the Popup dialog, based on the information setup and
        /// prepares it for show, or hide.
        /// </summary>
        public void CreateDialogPopup()
        {
            try
            {
                // Any exception during Create is swallowed, which leaves _AlertDialog null so Show
                // does nothing.
                if(_DialogBuilder != null)
                {
                    _DialogBuilder.SetCancelable(true);
                    _AlertDialog = _DialogBuilder.Create();
                }
            }
            catch(Exception){}
        }

        /// <summary>
        /// Shows the dialog that has been created, creating it first when needed.
        /// If the dialog was hidden using the Hide() method, hte dialog will be able to be redisplayed throught the
        /// Show() method call.
        /// </summary>
        public void Show()
        {
            // The dialog is built lazily on the first Show and again after Dismiss, since Dismiss
            // sets it back to null.
            if(_AlertDialog == null)
            {
                CreateDialogPopup();
            }

            if(_AlertDialog != null)
            {
                // IsShowing may stay false for a moment after Show, so this flag makes Visible
                // report true until the dialog actually appears.
                _visibleTriggered = true;

                if (_CountdownTimer != null)
                {
                    // Enabling the timer restarts the countdown on each Show.
                    _CountdownTimer.Enabled = true;
                }

                _AlertDialog.Show();
            }
        }

        //
        // Hide and Dismiss the dialog.
        //

        public void Hide()
        {
            if(_AlertDialog != null)
            {
                _AlertDialog.Hide();
            }
        }

        public void Dismiss()
        {
            if(_AlertDialog != null)
            {
                _AlertDialog.Dismiss();
                // After Dispose the dialog cannot be shown again; the next Show rebuilds it from
                // the builder.
                _AlertDialog.Dispose();
                _AlertDialog = null;
            }
        }

        public bool Visible
        {
            get
            {
                if(_AlertDialog != null)
                {
                    if (_AlertDialog.IsShowing)
                    {
                        // Once the dialog has really appeared the flag is cleared, so a later hide
                        // or dismiss reads as not visible.
                        _visibleTriggered = false;
                    }

                    if(_AlertDialog.IsShowing || _visibleTriggered)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
        }
    }
}
