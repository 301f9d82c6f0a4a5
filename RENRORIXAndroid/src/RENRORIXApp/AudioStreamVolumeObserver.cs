/*
 * Reports volume changes of one audio stream to a listener by watching the system settings content
 * through an AudioStreamVolumeContentObserver. Each start creates and registers a new observer,
 * and stop unregisters it, so at most one observer is registered at a time.
 */
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Database;
using Android.Media;

namespace RENRORIXApp
{
    public class AudioStreamVolumeObserver
    {
        private Android.Content.Context _Context;
        private AudioStreamVolumeContentObserver _AudioStreamVolumeContentObserver;

        public AudioStreamVolumeObserver(Android.Content.Context context)
        {
            this._Context = context;
        }

        public void start(int audioStreamType, AudioStreamVolumeContentObserver.OnAudioStreamVolumeChangedListenerDelegate listener)
        {
            // Unregisters any earlier observer first, so repeated start calls never leave two
            // registered.
            stop();
            // The parameterless Handler binds to the calling thread's looper, so start has to run
            // on a looper thread such as the UI thread.
            var handler = new Handler();
            var audioManager = (AudioManager)_Context.GetSystemService(Context.AudioService);
            _AudioStreamVolumeContentObserver = new AudioStreamVolumeContentObserver(handler, audioManager, audioStreamType, listener);
            _Context.ContentResolver.RegisterContentObserver(Android.Provider.Settings.System.ContentUri, true, _AudioStreamVolumeContentObserver);
        }

        public void stop()
        {
            if (_AudioStreamVolumeContentObserver == null) return;
            _Context.ContentResolver.UnregisterContentObserver(_AudioStreamVolumeContentObserver);
            _AudioStreamVolumeContentObserver = null;
        }
    }
}
