// Stand-in for Android.App.AlertDialog: a dialog with a title, message and up to three buttons. The desktop has
// no native dialog window: showing writes the dialog to the console, and a button is chosen with Click.
using System;

namespace Android.App
{
    public partial class AlertDialog : Java.Lang.Object
    {
        private readonly Builder _Builder;

        private AlertDialog(Builder builder)
        {
            _Builder = builder;
        }

        public bool IsShowing { get; private set; }

        public void Show()
        {
            IsShowing = true;
            Console.WriteLine("[Dialog] {0}: {1} [{2}]", _Builder.Title, _Builder.Message,
                string.Join("|", new[] { _Builder.PositiveText, _Builder.NegativeText, _Builder.NeutralText }));
        }

        public void Hide()
        {
            IsShowing = false;
        }

        public void Dismiss()
        {
            IsShowing = false;
        }

        /// <summary>Chooses a button (-1 positive, -2 negative, -3 neutral, as Android numbers them) and closes.</summary>
        public void Click(int which)
        {
            EventHandler<DialogClickEventArgs> handler = which == -1 ? _Builder.Positive : which == -2 ? _Builder.Negative : _Builder.Neutral;
            Dismiss();
            if (handler != null)
                handler(this, new DialogClickEventArgs(which));
        }

        public partial class Builder : Java.Lang.Object
        {
            public Builder(Android.Content.Context context)
            {
            }

            internal string Title;
            internal string Message;
            internal string PositiveText, NegativeText, NeutralText;
            internal EventHandler<DialogClickEventArgs> Positive, Negative, Neutral;
            internal bool Cancelable;

            public Builder SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                Message = message;
                return this;
            }

            /// <summary>
            /// The value is only stored. Nothing here cancels the dialog, while Android cancels a
            /// cancelable dialog on the back key.
            /// </summary>
            public Builder SetCancelable(bool cancelable)
            {
                Cancelable = cancelable;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                PositiveText = text;
                Positive = handler;
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                NegativeText = text;
                Negative = handler;
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                NeutralText = text;
                Neutral = handler;
                return this;
            }

            public AlertDialog Create()
            {
                return new AlertDialog(this);
            }
        }
    }

    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; private set; }
    }
}
