// Stand-in for Android.Widget.TextView, EditText and Button: views holding text. An edit text takes typed
// characters from key events (Del removes the last one) and tells its text watchers of every change.
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class TextView : View
    {
        private readonly List<ITextWatcher> _Watchers = new List<ITextWatcher>();
        private string _Text = string.Empty;

        public TextView(Android.Content.Context context) : base(context)
        {
        }

        public enum BufferType
        {
            Normal,
            Spannable,
            Editable,
        }

        public string Text
        {
            get { return _Text; }
            set { SetText(value, BufferType.Normal); }
        }

        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; }
        public float TextSize { get; private set; }
        public Android.Graphics.Color CurrentTextColor { get; private set; }
        public Android.Graphics.Typeface Typeface { get; private set; }
        public int MaxLines { get; private set; }
        public int SelectionStart { get; private set; }

        public void SetText(string text, BufferType type)
        {
            string before = _Text;
            string after = text ?? string.Empty;
            foreach (ITextWatcher watcher in Watchers())
                watcher.BeforeTextChanged(new Editable(before), 0, before.Length, after.Length);
            _Text = after;
            SelectionStart = after.Length;
            foreach (ITextWatcher watcher in Watchers())
                watcher.OnTextChanged(new Editable(after), 0, before.Length, after.Length);
            foreach (ITextWatcher watcher in Watchers())
                watcher.AfterTextChanged(new Editable(after));
        }

        public void SetTextColor(Android.Graphics.Color color)
        {
            CurrentTextColor = color;
        }

        /// <summary>
        /// The unit is ignored here; Android converts the size to pixels, and TextSize then returns
        /// pixels.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size)
        {
            TextSize = size;
        }

        public void SetTypeface(Android.Graphics.Typeface typeface, Android.Graphics.TypefaceStyle style)
        {
            Typeface = typeface;
        }

        public void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }

        /// <summary>
        /// False changes nothing here; Android then lifts the line limit.
        /// </summary>
        public void SetSingleLine(bool singleLine)
        {
            if (singleLine)
                MaxLines = 1;
        }

        public void SetWidth(int pixels)
        {
            Layout(Left, Top, Left + pixels, Top + Height);
        }

        public void SetHeight(int pixels)
        {
            Layout(Left, Top, Left + Width, Top + pixels);
        }

        public void AddTextChangedListener(ITextWatcher watcher)
        {
            lock (_Watchers)
                _Watchers.Add(watcher);
        }

        public void RemoveTextChangedListener(ITextWatcher watcher)
        {
            lock (_Watchers)
                _Watchers.Remove(watcher);
        }

        private ITextWatcher[] Watchers()
        {
            lock (_Watchers)
                return _Watchers.ToArray();
        }

        internal void SetSelectionStart(int index)
        {
            SelectionStart = index;
        }

        private sealed class Editable : Java.Lang.Object, IEditable
        {
            private readonly string _Value;

            public Editable(string value)
            {
                _Value = value;
            }

            public int Length()
            {
                return _Value.Length;
            }

            public char CharAt(int index)
            {
                return _Value[index];
            }

            public IEnumerator<char> GetEnumerator()
            {
                return _Value.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public override string ToString()
            {
                return _Value;
            }
        }
    }

    public partial class EditText : TextView
    {
        public EditText(Android.Content.Context context) : base(context)
        {
        }

        public void SetSelection(int index)
        {
            SetSelectionStart(index);
        }

        /// <summary>
        /// Edits always happen at the end of the text here, not at the cursor as on Android.
        /// </summary>
        protected override bool OnKeyEvent(KeyEvent e)
        {
            if (e.Action != KeyEventActions.Down)
                return false;
            if (e.KeyCode == Keycode.Del)
            {
                if (Text.Length > 0)
                    SetText(Text.Substring(0, Text.Length - 1), BufferType.Editable);
                return true;
            }
            if (e.UnicodeChar != 0 && (e.UnicodeChar != '\n' || MaxLines != 1))
            {
                SetText(Text + (char)e.UnicodeChar, BufferType.Editable);
                return true;
            }
            return false;
        }
    }

    public partial class Button : TextView
    {
        public Button(Android.Content.Context context) : base(context)
        {
        }
    }
}
