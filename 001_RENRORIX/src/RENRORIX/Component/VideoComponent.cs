using System;
using ContentManager;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;

namespace RENRORIX
{
    /// <summary>
    /// Plays the video of an asset ticket in its panel. This build has no video decoder, so the
    /// video is not drawn: a read video plays for the component's effective duration (it ends at
    /// once without one), repeats RepeatCount more times (-1 for ever), and reports each step
    /// through StatusCode (ContentRenderer codes).
    /// </summary>
    public class VideoComponent : ScreenComponent
    {
        protected IAssetTicket _VideoAssetTicket;
        private bool _Playing;
        private bool _Paused;
        private TimeSpan _MediaPosition;
        private int _PlaysDone;

        public VideoComponent(IRalvaLorcreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
            Volume = 100;
        }

        /// <summary>
        /// With autoPlay the video starts as soon as it is read; statusCode is the state after
        /// construction.
        /// </summary>
        public VideoComponent(IRalvaLorcreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, bool autoPlay, out int statusCode)
            : this(parentScreen, contentManager, panel)
        {
            AutoPlay = autoPlay;
            statusCode = StatusCode;
        }

        public bool AutoPlay { get; }

        /// <summary>
        /// Plays after the first one; -1 repeats for ever.
        /// </summary>
        public int RepeatCount { get; set; }

        public string ScaleMode { get; set; }

        public bool Mute { get; set; }

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public uint Volume { get; set; }

        /// <summary>
        /// -1 (left) to 1 (right).
        /// </summary>
        public float Balance { get; private set; }

        public bool DisplayPlaybackMetrics { get; set; }

        public bool IsPlaying => _Playing && !_Paused;

        public TimeSpan MediaPosition => _MediaPosition;

        /// <summary>
        /// Takes the video of the ticket in place of the one before; -1 without a ticket.
        /// </summary>
        public int Read(IAssetTicket ticket)
        {
            if (_VideoAssetTicket != null && _VideoAssetTicket != ticket)
            {
                _VideoAssetTicket.Dispose();
            }
            _VideoAssetTicket = ticket;
            _Playing = false;
            _Paused = false;
            _MediaPosition = TimeSpan.Zero;
            _PlaysDone = 0;
            _Done = ticket == null;

            if (ticket != null && AutoPlay)
            {
                Play();
            }
            return ticket == null ? -1 : 0;
        }

        /// <summary>
        /// Starts the video from the beginning, or goes on after a pause. Without a video the
        /// component is done at once.
        /// </summary>
        public void Play()
        {
            if (_VideoAssetTicket == null)
            {
                _Done = true;
                return;
            }

            if (_Playing && _Paused)
            {
                _Paused = false;
                return;
            }

            _Playing = true;
            _Paused = false;
            _MediaPosition = TimeSpan.Zero;
            ResetContentTiming();
            StatusCode = ContentRenderer.MEDIA_STARTED;
            StatusCode = ContentRenderer.EXPANDED;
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
                _MediaPosition = TimeSpan.Zero;
                StatusCode = ContentRenderer.MEDIA_STOPPED;
            }
        }

        public void TogglePlay()
        {
            if (IsPlaying)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        public void ToggleMute()
        {
            Mute = !Mute;
        }

        public void SeekBy(TimeSpan offset)
        {
            SeekTo(_MediaPosition + offset);
        }

        /// <summary>
        /// A time before the start goes to the start.
        /// </summary>
        public void SeekTo(TimeSpan position)
        {
            _MediaPosition = position < TimeSpan.Zero ? TimeSpan.Zero : position;
        }

        public void SetBalance(float balance)
        {
            Balance = MathHelper.Clamp(balance, -1f, 1f);
        }

        public override void Update(GameTime gameTime)
        {
            if (IsPlaying)
            {
                _MediaPosition += gameTime.ElapsedGameTime;
                if (_MediaPosition.TotalMilliseconds >= EffectiveDuration)
                {
                    _PlaysDone++;
                    if (RepeatCount < 0 || _PlaysDone <= RepeatCount)
                    {
                        _MediaPosition = TimeSpan.Zero;
                    }
                    else
                    {
                        _Playing = false;
                        _Done = true;
                        StatusCode = ContentRenderer.MEDIA_COMPLETED;
                    }
                }
            }
            base.Update(gameTime);
        }

        public override void SignalTicketOfItemReset()
        {
            _VideoAssetTicket?.ItemReset();
        }

        public override void Dispose()
        {
            if (_Playing)
            {
                _Playing = false;
                StatusCode = ContentRenderer.MEDIA_ABORTED;
            }
            _VideoAssetTicket?.Dispose();
            _VideoAssetTicket = null;
            base.Dispose();
        }
    }
}
