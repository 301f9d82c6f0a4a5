// Stands in for Android.App.NotificationManager and Notification: the notifications shown, each kept as a file
// "<name>.txt" (title and text) in the folder "notifications/<package>" under the user's application data folder,
// where <name> is "<tag>-<id>", or "<id>" without a tag. The user taps one by creating "<name>.tap" there: its tap
// intent is sent, and an auto-cancel notification goes away.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Android.App
{
    public partial class Notification
    {
        public bool AutoCancel { get; set; }
    }

    public partial class NotificationManager
    {
        private static readonly Dictionary<string, Notification> _Shown = new Dictionary<string, Notification>();
        private static Thread _Taps;

        private static string Folder => Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create), "notifications",
            Application.Context.PackageName);

        /// <summary>
        /// A notification with the tag and id of a shown one replaces it.
        /// </summary>
        private static void Show(string tag, int id, Notification notification)
        {
            string name = (tag == null ? string.Empty : string.Join("_", tag.Split(Path.GetInvalidFileNameChars())) + "-") + id;
            Directory.CreateDirectory(Folder);
            lock (_Shown)
            {
                _Shown[name] = notification;
                File.WriteAllLines(Path.Combine(Folder, name + ".txt"), new[] { notification.Title ?? string.Empty, notification.Text ?? string.Empty });
                if (_Taps == null)
                {
                    _Taps = new Thread(WatchTaps) { IsBackground = true, Name = "NotificationTaps" };
                    _Taps.Start();
                }
            }
        }

        /// <summary>
        /// Looks for taps twice a second.
        /// </summary>
        private static void WatchTaps()
        {
            while (true)
            {
                Thread.Sleep(500);
                string[] taps;
                try
                {
                    taps = Directory.GetFiles(Folder, "*.tap");
                }
                catch (IOException)
                {
                    continue;
                }

                foreach (string tap in taps.OrderBy(t => t, StringComparer.Ordinal))
                {
                    string name = Path.GetFileNameWithoutExtension(tap);
                    Notification notification;
                    lock (_Shown)
                    {
                        File.Delete(tap);
                        if (_Shown.TryGetValue(name, out notification) && notification.AutoCancel)
                        {
                            _Shown.Remove(name);
                            File.Delete(Path.Combine(Folder, name + ".txt"));
                        }
                    }

                    Console.WriteLine(notification == null ? "[Notification] {0}: no such notification" : "[Notification] {0} tapped", name);
                    try
                    {
                        notification?.ContentIntent?.Send();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[Notification] {0}: tap not delivered: {1}", name, e.GetBaseException().Message);
                    }
                }
            }
        }
    }
}
