using System;
using Android.Database;
using Android.Media;
using Android.OS;
using Android.Provider;

namespace RENRORIXApp
{

    /// <summary>
    /// Reports volume changes of the given audio stream. It is triggered by any settings change, so OnChange
    /// filters on an actual volume difference.
    /// </summary>
    public class AudioStreamVolumeContentObserver : ContentObserver
    {

        /// Constructor. 
        /// Created a new AudioStreamVolumeContentObserver instance based on 
        /// the specified parameters.
        /// 
        /// @param handler - Parent thread where this instance was created.
        /// @param audioManager - System Audio Service.
        /// @param audioStreamType - Audio Stream Type.
        /// @param listener - Audio Stream Volume Changed listener.
        /// 
        public AudioStreamVolumeContentObserver(Handler handler, AudioManager audioManager, int audioStreamType, OnAudioStreamVolumeChangedListenerDelegate listener) : base(handler)
        {
            _AudioManager = audioManager;
            _AudioStreamType = audioStreamType;
            _Listener = listener;
            // The starting volume is the baseline, so a first unrelated settings change does not
            // report a spurious change.
            _LastVolume = _AudioManager.GetStreamVolume((Stream)_AudioStreamType);
        }

        /// Delegate callback of Audio Stream Volume Changed event.
        /// 
        public override void OnChange(bool selfChange)
        {
            // The stream type passed in is read, and the listener is given it as its source.
            var volume = _AudioManager.GetStreamVolume((Stream)_AudioStreamType);
            if (volume != _LastVolume)
            {
                _LastVolume = volume;
                if (_Listener != null) _Listener(_AudioStreamType, volume);
            }
        }

        /// Audio Stream Volume Changed delegate definition.
        public delegate void OnAudioStreamVolumeChangedListenerDelegate(int source, int volume);

        /// Definition of the Audio Stream Volume Changed delegate type based
        /// on AudioStreamVolumeContentObserver.OnAudioStreamVolumeChangedListenerDelegate signature illustration.
        public static OnAudioStreamVolumeChangedListenerDelegate OnAudioStreamVolumeChangedListener;

        /// System Audio Service.
        private AudioManager _AudioManager;
        /// Audio Stream Type.
        private int _AudioStreamType;
        /// Audio Stream Volume Changed listener.
        private OnAudioStreamVolumeChangedListenerDelegate _Listener;
        /// Audio Stream last exposed Volume details.
        private int _LastVolume;
    }
}
