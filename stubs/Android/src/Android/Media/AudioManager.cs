// Stands in for Android.Media.AudioManager: the volume of each audio stream, kept for the process. A change is
// written to the system settings, so observers of Settings.System are told, as on a device.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Media
{
    public enum Stream
    {
        VoiceCall = 0,
        System = 1,
        Ring = 2,
        Music = 3,
        Alarm = 4,
        Notification = 5,
    }

    [Flags]
    public enum VolumeNotificationFlags
    {
        ShowUi = 1,
        AllowRingerModes = 2,
        PlaySound = 4,
    }

    [SystemService(Context.AudioService)]
    public partial class AudioManager : Java.Lang.Object
    {
        private const int MaxVolume = 15;
        private readonly Dictionary<Stream, int> _Volumes = new Dictionary<Stream, int>();

        public int GetStreamMaxVolume(Stream streamType)
        {
            return MaxVolume;
        }

        /// <summary>
        /// A stream never set is at its maximum.
        /// </summary>
        public int GetStreamVolume(Stream streamType)
        {
            lock (_Volumes)
            {
                int volume;
                return _Volumes.TryGetValue(streamType, out volume) ? volume : MaxVolume;
            }
        }

        /// <summary>
        /// The index is kept within 0 and the maximum.
        /// </summary>
        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            lock (_Volumes)
            {
                _Volumes[streamType] = Math.Max(0, Math.Min(MaxVolume, index));
            }
            Android.App.Application.Context.ContentResolver.NotifyChange(Android.Provider.Settings.System.ContentUri, null);
        }
    }
}
