// Stand-in for Android.App.DownloadManager: downloads a URL to a file in the background (http, https or file);
// the notification is written to the console when the download ends.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Android.App
{
    public enum DownloadVisibility
    {
        Visible = 0,
        VisibleNotifyCompleted = 1,
        Hidden = 2,
    }

    [Android.Content.SystemService(Android.Content.Context.DownloadService)]
    public partial class DownloadManager : Java.Lang.Object
    {
        private static readonly HttpClient Http = new HttpClient();
        private static long _NextId;

        public partial class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri)
            {
                Uri = uri;
            }

            internal Android.Net.Uri Uri;
            internal string Title;
            internal string Description;
            internal string Destination;
            internal DownloadVisibility Visibility;

            public Request SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public Request SetDescription(string description)
            {
                Description = description;
                return this;
            }

            /// <summary>
            /// This does nothing here. On Android it lets the media scanner index the finished
            /// file.
            /// </summary>
            public void AllowScanningByMediaScanner()
            {
            }

            public Request SetNotificationVisibility(DownloadVisibility visibility)
            {
                Visibility = visibility;
                return this;
            }

            public Request SetDestinationInExternalPublicDir(string dirType, string subPath)
            {
                Destination = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(dirType).AbsolutePath, subPath);
                return this;
            }
        }

        /// <summary>Starts the download and returns its id.</summary>
        public long Enqueue(Request request)
        {
            long id = Interlocked.Increment(ref _NextId);
            string url = request.Uri.ToString();
            string destination = request.Destination ?? Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(
                Android.OS.Environment.DirectoryDownloads).AbsolutePath, Path.GetFileName(url));
            Task.Run(async () =>
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    Uri uri;
                    if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile)
                        File.Copy(uri.LocalPath, destination, true);
                    else
                        using (Stream body = await Http.GetStreamAsync(url).ConfigureAwait(false))
                        using (FileStream file = File.Create(destination))
                            await body.CopyToAsync(file).ConfigureAwait(false);
                    // Every visibility but Hidden writes the completion line. On Android, Visible
                    // shows the notification only while the download runs.
                    if (request.Visibility != DownloadVisibility.Hidden)
                        Console.WriteLine("[Notification] {0}: download complete ({1})", request.Title, destination);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[Notification] {0}: download failed ({1})", request.Title, ex.Message);
                }
            });
            return id;
        }
    }
}
