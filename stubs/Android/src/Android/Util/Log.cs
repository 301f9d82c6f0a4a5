// Stands in for Android.Util.Log: the system log; messages are written to the console with their level and tag.
using System;

namespace Android.Util
{
    public static partial class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.WriteLine("D/{0}: {1}", tag, msg);
            return 0;
        }
    }
}
