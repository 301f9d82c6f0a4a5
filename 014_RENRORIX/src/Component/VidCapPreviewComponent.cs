using System.IO;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;

namespace RENRORIX
{
    /// <summary>
    /// Shows the live picture of a capture input in its panel. StatusCode is 1 while the preview
    /// plays, 0 when it has finished and 2 when no capture device is found. This build draws no
    /// picture; the preview plays for the effective duration, or until it is stopped.
    /// </summary>
    public class VidCapPreviewComponent : ScreenComponent
    {
        private const int Finished = 0;
        private const int Started = 1;
        private const int Error = 2;

        private bool _PreviewReady;
        private bool _Playing;
        private bool _Paused;
        private int _PlaysDone;

        public VidCapPreviewComponent(IRalvaLorcreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, bool autoPlay, out int statusCode)
            : base(parentScreen, contentManager, panel)
        {
            AutoPlay = autoPlay;
            statusCode = StatusCode;
        }

        public bool AutoPlay { get; }

        /// <summary>
        /// Plays after the first one; -1 repeats for ever.
        /// </summary>
        public int RepeatCount { get; set; }

        /// <summary>
        /// Opens the machine's capture device (the first /dev/video device); without one the preview
        /// reports an error and is done.
        /// </summary>
        public void SetupPreview()
        {
            _PreviewReady = Directory.Exists("/dev") && Directory.GetFiles("/dev", "video*").Length > 0;
            if (!_PreviewReady)
            {
                _Done = true;
                StatusCode = Error;
            }
            else if (AutoPlay)
            {
                Play();
            }
        }

        public void Play()
        {
            if (!_PreviewReady)
            {
                return;
            }

            if (_Playing && _Paused)
            {
                _Paused = false;
                return;
            }

            _Playing = true;
            _Paused = false;
            _PlaysDone = 0;
            ResetContentTiming();
            StatusCode = Started;
        }

        public void Pause()
        {
            if (_Playing)
            {
                _Paused = true;
            }
        }

        public void Stop()
        {
            if (_Playing)
            {
                _Playing = false;
                _Paused = false;
                _Done = true;
                StatusCode = Finished;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (_Playing && !_Paused && IsValidEffectiveDuration() && HasActualContentTimeElapsed(EffectiveDuration))
            {
                _PlaysDone++;
                if (RepeatCount < 0 || _PlaysDone <= RepeatCount)
                {
                    ResetContentTiming();
                }
                else
                {
                    Stop();
                }
            }
            base.Update(gameTime);
        }

        public override void SignalTicketOfItemReset()
        {
        }

        public override void Dispose()
        {
            Stop();
            base.Dispose();
        }
    }
}
