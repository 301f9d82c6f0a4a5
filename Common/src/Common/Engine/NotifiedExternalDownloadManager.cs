/*
 * Starts a file download through the Android system download manager, which shows a notification
 * and saves the file into the public Downloads folder. StartNotifiedDownload is the entry point.
 * It checks the API level with IsDownloadManagerAvailable, then calls
 * GetRequiredPermissionsForDownload, which requests any denied permission and reports false until
 * all are granted, and then it builds and enqueues the request. Every outcome except an empty URL
 * ends with a toast from the global service container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;

namespace Common.Engine
{
    public static class NotifiedExternalDownloadManager
    {
        /// <summary>
        /// Permissions checked before every download; the static constructor fills this list once.
        /// </summary>
        public static readonly List<string> RequiredPermissions;

        static NotifiedExternalDownloadManager()
        {
            var requiredPerms = new List<string>();
            requiredPerms.Add("android.permission.WRITE_EXTERNAL_STORAGE");
            requiredPerms.Add("android.permission.READ_EXTERNAL_STORAGE");
            requiredPerms.Add("android.permission.INTERNET");
            RequiredPermissions = requiredPerms;
        }

        public static bool IsDownloadManagerAvailable()
        {
            // the download manager isn't available before api 9
            return (int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.Gingerbread;
        }

        /// <summary>
        /// Returns true only when none of RequiredPermissions is denied. Otherwise it asks the user
        /// for just the denied ones and returns false at once, because the answer comes back later
        /// through the activity. The caller has to try again after the user grants them.
        /// </summary>
        public static bool GetRequiredPermissionsForDownload()
        {
            bool permissionsReady = false;
            List<string> permsNeeded = new List<string>();
            foreach (string permission in RequiredPermissions)
            {
                if (Game.Activity.ApplicationContext.CheckCallingOrSelfPermission(permission) == Permission.Denied)
                {
                    permsNeeded.Add(permission);
                }
            }
            if (permsNeeded.Any())
            {
                Game.Activity.RequestPermissions(permsNeeded.ToArray(), 234);
            }
            else
            {
                permissionsReady = true;
            }
            return permissionsReady;
        }

        public static bool StartNotifiedDownload(string url, string downloadedFileName,
            string title, string description)
        {
            bool didStart = false;
            string statusString = null;
            if (IsDownloadManagerAvailable())
            {
                if (GetRequiredPermissionsForDownload())
                {
                    // An empty URL leaves statusString null, so the method returns false without a
                    // toast.
                    if (!string.IsNullOrEmpty(url))
                    {
                        try
                        {
                            if (string.IsNullOrEmpty(downloadedFileName))
                            {
                                downloadedFileName = "DownloadedFile";
                            }

                            // A name without an extension borrows one from the URL path, which
                            // excludes the query. For a URL ending in /files/report.pdf?v=2 and no
                            // name given, the file becomes DownloadedFile.pdf. If the path has no
                            // extension either, the name stays bare.
                            if (!Path.HasExtension(downloadedFileName))
                            {
                                string urlPath = Android.Net.Uri.Parse(url).Path;
                                if(Path.HasExtension(urlPath))
                                {
                                    downloadedFileName = $"{downloadedFileName}{Path.GetExtension(urlPath)}";
                                }
                            }

                            DownloadManager.Request request = new DownloadManager.Request(
                                Android.Net.Uri.Parse(url));
                            request.SetTitle(title);
                            request.SetDescription(description);
                            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
                            {
                                request.AllowScanningByMediaScanner();
                                request.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);
                            }
                            request.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads,
                                downloadedFileName);

                            DownloadManager downloadManager = (DownloadManager)Game.Activity.GetSystemService(Context.DownloadService);
                            // Enqueue hands the download to the system and returns. Nothing here
                            // waits for or tracks it, so didStart only means the request was
                            // queued.
                            downloadManager.Enqueue(request);

                            statusString = "Started download";
                            didStart = true;
                        }
                        catch
                        {
                            statusString = "Failed to download file.";
                        }
                    }
                }
                else
                {
                    statusString = "Missing necessary permissions. Enable permissions and retry.";
                }
            }
            else
            {
                statusString = "Downloading not supported on this device version";
            }
            // The toast is skipped quietly when the service container or the toast service is
            // absent; the return value still reports the result.
            if (!string.IsNullOrEmpty(statusString))
            {
                var toastService = GlobalServicesHelper.GlobalServiceContainer;
                if (toastService != null)
                {
                    (toastService.GetService(typeof(IFWIToastService)) as IFWIToastService)?.ShowToast(statusString,
                        ZALVATROToastPosition.Center);
                }
            }
            return didStart;
        }
    }
}
