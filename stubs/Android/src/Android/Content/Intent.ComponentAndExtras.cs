// Stands in for Android.Content.Intent: the component or action to start, its data and MIME type, and its extras.
using System;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    public partial class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionInsert = "android.intent.action.INSERT";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string ActionUserPresent = "android.intent.action.USER_PRESENT";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraBcc = "android.intent.extra.BCC";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        public Intent()
        {
        }

        /// <summary>
        /// An explicit intent for the given component class.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            // packageContext is ignored and only the class is kept. Android builds a ComponentName
            // from the context's package and the class.
            ComponentType = type;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public Type ComponentType { get; private set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; private set; }

        /// <summary>
        /// Null until an extra is put.
        /// </summary>
        public Bundle Extras { get; private set; }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public IParcelable GetParcelableExtra(string name)
        {
            return Extras?.Get(name) as IParcelable;
        }

        private Intent Put(string name, object value)
        {
            if (Extras == null)
            {
                Extras = new Bundle();
            }
            Extras.Put(name, value);
            return this;
        }

        public override string ToString()
        {
            string extras = Extras == null ? string.Empty
                : " extras {" + string.Join(", ", Extras.KeySet().Select(k => k + "=" + FormatExtra(Extras.Get(k)))) + "}";
            return string.Format("Intent {{ act={0} dat={1} typ={2} cmp={3}{4} }}", Action, Data, Type, ComponentType?.FullName, extras);
        }

        private static string FormatExtra(object value)
        {
            return value is string[] values ? "[" + string.Join(", ", values) + "]" : Convert.ToString(value);
        }
    }
}
