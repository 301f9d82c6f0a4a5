// Stand-in for Android.Views.KeyEvent: a key press or release, with the character it types.
namespace Android.Views
{
    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
        Multiple = 2,
    }

    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        Del = 67,
        Enter = 66,
        Space = 62,
        Tab = 61,
        Escape = 111,
    }

    public partial class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        /// <summary>A key that types a character (key code Unknown unless the key has one of its own).</summary>
        public KeyEvent(KeyEventActions action, Keycode code, char unicodeChar) : this(action, code)
        {
            UnicodeChar = unicodeChar;
        }

        public KeyEventActions Action { get; private set; }
        public Keycode KeyCode { get; private set; }
        public int UnicodeChar { get; private set; }
    }
}
