// Stand-in for Android.Media.AudioManager stream ranges and volume changes, and VolumeNotificationFlags.
// The music stream's volume is applied to the game's sound effects and songs.
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Android.Media
{
    [Flags]
    public enum VolumeNotificationFlags
    {
        ShowUi = 1,
        AllowRingerModes = 2,
        PlaySound = 4,
    }

    public partial class AudioManager
    {
        /// <summary>Android's volume steps: 15 for music, 7 for the other streams.</summary>
        public int GetStreamMaxVolume(Stream streamType)
        {
            return streamType == Stream.Music ? 15 : 7;
        }

        /// <summary>
        /// Sets a stream's volume, kept within 0 and the stream's maximum. The flags only choose what
        /// Android shows or plays while it changes, so they change nothing here.
        /// </summary>
        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            int max = GetStreamMaxVolume(streamType);
            int volume = Math.Max(0, Math.Min(max, index));
            int previous = GetStreamVolume(streamType);
            _Volumes[streamType] = volume;
            if (streamType == Stream.Music)
            {
                SoundEffect.MasterVolume = (float)volume / max;
                Microsoft.Xna.Framework.Media.MediaPlayer.Volume = (float)volume / max;
            }

            // The platform keeps the volumes in the system settings, whose observers hear of a change.
            if (volume != previous)
            {
                Android.App.Application.Context.ContentResolver.NotifyChange(Android.Provider.Settings.System.ContentUri, null);
            }
        }
    }
}
