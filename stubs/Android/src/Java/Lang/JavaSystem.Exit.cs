// Stands in for Java.Lang.JavaSystem (java.lang.System): ending the process, after which the platform starts the app
// again if it has an alarm pending or asked for its activity (Android.App.Application).
namespace Java.Lang
{
    public partial class JavaSystem
    {
        public static void Exit(int status)
        {
            // Last of the handlers run at exit, once the others (such as the loggers' flush) are done.
            System.AppDomain.CurrentDomain.ProcessExit += (sender, e) => Android.App.Application.StartAgainIfPending();
            System.Environment.Exit(status);
        }
    }
}
