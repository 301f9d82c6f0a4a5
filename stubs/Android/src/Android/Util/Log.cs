// Stands in for Android.Util.Log: log lines are written to the console in logcat's "level/tag: message" form.
namespace Android.Util
{
    public partial class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Console.WriteLine("D/{0}: {1}", tag, msg);
            return 0;
        }
    }
}
