// Stand-in for Android.Provider.Settings.Secure: the device id (this machine's id, /etc/machine-id).
using System;

namespace Android.Provider
{
    public partial class Settings : Java.Lang.Object
    {
        public partial class Secure : Java.Lang.Object
        {
            public const string AndroidId = "android_id";

            /// <summary>The value of a secure setting, or null when there is none.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                    return null;
                foreach (string path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                {
                    try
                    {
                        string id = global::System.IO.File.ReadAllText(path).Trim();
                        if (id.Length >= 16)
                            return id.Substring(0, 16);
                    }
                    catch (Exception)
                    {
                    }
                }
                return null;
            }
        }
    }
}
