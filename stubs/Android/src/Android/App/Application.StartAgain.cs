// Stands in for Android.App.Application: the platform starting the app again in a new process. The alarms of the app
// still pending when its process ends (JavaSystem.Exit), and a start of its activity asked for while it finished,
// outlive the process: the program is started again in its place, with the same arguments, environment and folder.
// There the alarms go off at their times, to the app's own receivers and services, and the launcher creates the
// activity once the app asks for it.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Android.Content;

namespace Android.App
{
    public partial class Application
    {
        // What the platform hands to the process it starts again: the pending alarms and the asked-for start.
        private const string PendingVariable = "ANDROID_PENDING";

        private static readonly string _HandedOver = TakePendingVariable();

        /// <summary>
        /// True in a process the platform started again, rather than the launcher's first start.
        /// </summary>
        public static bool StartedAgain => _HandedOver != null;

        private static string TakePendingVariable()
        {
            string pending = Environment.GetEnvironmentVariable(PendingVariable);
            Environment.SetEnvironmentVariable(PendingVariable, null);
            return pending;
        }

        /// <summary>
        /// In a process started again: sets the alarms handed over and waits until the app asks for its
        /// activity (true), or until no alarm is left to go off (false).
        /// </summary>
        public static bool WaitForActivityStart()
        {
            var alarms = (AlarmManager)_Context.GetSystemService(AlarmService);
            foreach (string entry in _HandedOver.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] alarm = entry.Split(' ', 2);
                if (alarm[0] == "activity")
                {
                    ActivityStartAsked = true;
                }
                else
                {
                    alarms.Set(AlarmType.Rtc, long.Parse(alarm[0]), PendingIntent.FromKey(alarm[1]));
                }
            }

            while (!ActivityStartAsked && AlarmManager.Pending().Count > 0)
            {
                Thread.Sleep(100);
            }
            return ActivityStartAsked;
        }

        /// <summary>
        /// Called as the process ends: with an alarm pending or the activity asked for, the program is
        /// started again in place of this process.
        /// </summary>
        internal static void StartAgainIfPending()
        {
            var pending = AlarmManager.Pending();
            if (ActivityStartAsked)
            {
                pending.Add("activity");
            }
            if (pending.Count == 0)
            {
                return;
            }

            Console.WriteLine("[Process] ended; started again for {0}", string.Join(", ", pending));
            Console.Out.Flush();
            string[] arguments = File.ReadAllText("/proc/self/cmdline").Split('\0', StringSplitOptions.RemoveEmptyEntries);
            string[] environment = File.ReadAllText("/proc/self/environ").Split('\0', StringSplitOptions.RemoveEmptyEntries)
                .Where(v => !v.StartsWith(PendingVariable + "=")).Append(PendingVariable + "=" + string.Join(";", pending)).ToArray();
            // Only the standard streams go to the new process, as to any started program.
            foreach (string fd in Directory.GetFileSystemEntries("/proc/self/fd"))
            {
                if (int.TryParse(Path.GetFileName(fd), out int number) && number > 2)
                {
                    fcntl(number, 2 /* F_SETFD */, 1 /* FD_CLOEXEC */);
                }
            }
            execve("/proc/self/exe", arguments.Append(null).ToArray(), environment.Append(null).ToArray());
            Console.WriteLine("[Process] could not start again: error {0}", Marshal.GetLastPInvokeError());
        }

        [DllImport("libc")]
        private static extern int fcntl(int fd, int cmd, int arg);

        [DllImport("libc", SetLastError = true)]
        private static extern int execve(string path, string[] argv, string[] envp);
    }
}
