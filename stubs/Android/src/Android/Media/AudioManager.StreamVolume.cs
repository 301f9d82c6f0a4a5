// Stand-in for Android.Media.AudioManager and Stream: the volume of each audio stream, kept for this process.
using System.Collections.Concurrent;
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

    [SystemService(Context.AudioService)]
    public partial class AudioManager : Java.Lang.Object
    {
        private static readonly ConcurrentDictionary<Stream, int> _Volumes = new ConcurrentDictionary<Stream, int>();

        /// <summary>
        /// A stream nobody has set plays at its full volume (Android's steps: 15 for music, 7 for the others).
        /// </summary>
        public int GetStreamVolume(Stream streamType)
        {
            return _Volumes.GetOrAdd(streamType, s => s == Stream.Music ? 15 : 7);
        }
    }
}
