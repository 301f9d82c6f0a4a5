/*
 * Builds and posts Android notifications from push messages. CreateNotification loads the app
 * icons once and turns the message's sound and color strings into an Android Uri and Color through
 * the two parse helpers. It then wraps the message in an intent that reopens the game activity
 * with click extras. Each post gets a new pending-intent request code from a locked counter, and
 * any error is swallowed, so failure shows only as a false return.
 */
using System;
using Android.Content;
using Android.Support.V4.App;
using PushNotificationPluginAndroid;
using NotificationCompat = Android.Support.V4.App.NotificationCompat;
using Android.Graphics;
using RENRORIX.Contracts.Notifications;
using Contracts.Notifications;
using RENRORIXApp;
using Android.App;
using Android.Net;
using Android.Media;

namespace RENRORIX.NotificationService
{
    public class ZALVATRONotificationService : IFWINotificationService
    {
        /// <summary>
        /// Guards _PNID so concurrent calls never hand out the same request code.
        /// </summary>
        private object _IDLock = new object();
        private Bitmap _LargeIcon = null;
        private int _SmallIconID = 0;
        /// <summary>
        /// Set before the load is attempted, so a failed load is not retried; the icons then stay
        /// null and 0.
        /// </summary>
        private bool _Initialized = false;
        /// <summary>
        /// Request code for each PendingIntent; distinct codes keep UpdateCurrent from overwriting
        /// an earlier notification's extras with a later message.
        /// </summary>
        int _PNID = 0;
        private void InitializeIcons()
        {
            if (!_Initialized)
            {
                _Initialized = true;
                try
                {
                    _LargeIcon = BitmapFactory.DecodeResource(Microsoft.Xna.Framework.Game.Activity.ApplicationContext.Resources, RENRORIXApp.Resource.Drawable.Icon);
                    _SmallIconID = PushNotificationPluginAndroid.Resource.Drawable.Icon_Small;
                }
                catch(Exception e)
                {
                    Console.WriteLine($"{e}");
                }
            }
        }

        /// <summary>
        /// Maps "default" (any case) to the system notification sound and "none" to null, which
        /// means no sound. Any other text is parsed as a Uri. Null or empty input also yields null,
        /// and an exception during parsing falls back to the default sound.
        /// </summary>
        public Android.Net.Uri ParseNotificationSound(string sounduri)
        {
            Android.Net.Uri soundUri = null;
            if (!string.IsNullOrEmpty(sounduri))
            {
                try
                {
                    if (sounduri.Equals("default", StringComparison.InvariantCultureIgnoreCase))
                    {
                        soundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                    }
                    else if (sounduri.Equals("none", StringComparison.InvariantCultureIgnoreCase))
                    {
                        soundUri = null;
                    }
                    else
                    {
                        soundUri = Android.Net.Uri.Parse(sounduri);
                    }
                }
                catch (Exception ex)
                {
                    //may have been an error parsing the message, fall back to the default sound in this case
                    soundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                }
            }

            return soundUri;

        }

        /// <summary>
        /// Returns fully transparent black (all four channels 0) for null, empty or unparseable
        /// codes; otherwise it returns the parsed value, e.g. "#FF0000" gives opaque red.
        /// </summary>
        public Color ParseNotificationColor(string colorCode)
        {
            Color color = new Color(0,0,0,0);
            if (!string.IsNullOrEmpty(colorCode))
            {
                try
                {
                    color = Color.ParseColor(colorCode);
                }
                catch (Exception ex)
                {
                    //may have been an error parsing the message, keep the default color in this case
                }
            }

            return color;
        }

        /// <summary>
        /// Returns true only once the notification has been handed to the notification manager; a
        /// null message or any exception gives false.
        /// </summary>
        public bool CreateNotification(FCMNotification message)
        {
            bool success = false;
            if (message != null)
            {
                InitializeIcons();
                try
                {
                    var soundUri = ParseNotificationSound(message.Sound);
                    var color = ParseNotificationColor(message.Color);

                    Intent notIntent = new Intent(Microsoft.Xna.Framework.Game.Activity, Microsoft.Xna.Framework.Game.Activity.GetType());
                    notIntent.AddFlags(ActivityFlags.SingleTop);
                    // ActivityNotificationHelper.OnNewIntent looks for a non-empty
                    // PENDING_CLICK_NOTIFICATION and then reads the message back from
                    // EXTRA_REMOTE_MESSAGE to raise the click event.
                    notIntent.PutExtra("PENDING_CLICK_NOTIFICATION", "True");
                    notIntent.PutExtra("EXTRA_REMOTE_MESSAGE", message);
                    PendingIntent contentIntent;
                    lock(_IDLock)
                    {
                        // Post-increment: the first notification uses code 0, the next 1, and so
                        // on.
                        contentIntent = PendingIntent.GetActivity(Microsoft.Xna.Framework.Game.Activity, _PNID++, notIntent, PendingIntentFlags.UpdateCurrent);
                    }
                    // the builder
                    NotificationCompat.Builder builder = new NotificationCompat.Builder(Microsoft.Xna.Framework.Game.Activity)
                        .SetAutoCancel(true)
                        .SetContentTitle(message.Title)
                        .SetContentText(message.Body)
                        .SetStyle(new NotificationCompat.BigTextStyle().BigText(message.Body))
                        .SetLargeIcon(_LargeIcon)
                        .SetSmallIcon(_SmallIconID)
                        .SetContentIntent(contentIntent)
                        .SetColor((int)color)
                        .SetPriority(message.ShowOverApp ? NotificationCompat.PriorityMax : NotificationCompat.PriorityMin)
                        .SetSound(soundUri);

                    // Only ShowOverApp messages, which also get max rather than min priority, get
                    // the empty vibration pattern.
                    if (message.ShowOverApp)
                        builder.SetVibrate(new long[] { });

                    NotificationManager notificationManager = (NotificationManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService(Android.App.Service.NotificationService);
                    // The tag plus the fixed id 0 identify the notification, so a later message
                    // with the same tag replaces the earlier one instead of adding another.
                    notificationManager.Notify(message.Tag, 0, builder.Build());
                    success = true;
                }
                catch (Exception e)
                {
                    
                }
            }
            return success;
        }
    }
}
