// Stand-in for Android.OS.Build, BuildVersionCodes and SystemClock: what this machine is and how long it has run.
using System;
using System.Runtime.InteropServices;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Gingerbread = 9,
        Honeycomb = 11,
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
    }

    public partial class Build : Java.Lang.Object
    {
        public static string Hardware
        {
            // The CPU architecture, where Android gives the board's hardware name.
            get { return RuntimeInformation.OSArchitecture.ToString(); }
        }

        public static string Manufacturer
        {
            get { return ReadFirstLine("/sys/class/dmi/id/sys_vendor") ?? "unknown"; }
        }

        public static string Model
        {
            get { return ReadFirstLine("/sys/class/dmi/id/product_name") ?? System.Environment.MachineName; }
        }

        public static string Product
        {
            get { return System.Environment.MachineName; }
        }

        public partial class VERSION : Java.Lang.Object
        {
            /// <summary>The API level the app was written for (the desktop stands in for a current device).</summary>
            public static BuildVersionCodes SdkInt
            {
                // Fixed at Q; Android gives the device's own level.
                get { return BuildVersionCodes.Q; }
            }

            public static string Release
            {
                get { return System.Environment.OSVersion.VersionString; }
            }

            public static string Codename
            {
                get { return "REL"; }
            }
        }

        private static string ReadFirstLine(string path)
        {
            try
            {
                string text = System.IO.File.ReadAllText(path).Trim();
                return text.Length > 0 ? text : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public partial class SystemClock : Java.Lang.Object
    {
        /// <summary>Milliseconds since the machine started.</summary>
        public static long UptimeMillis()
        {
            return System.Environment.TickCount64;
        }
    }
}
