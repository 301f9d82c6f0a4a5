using System;
using Android.Graphics;
using Android.Media;
using ContentManager;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX.Contracts;
using Color = Microsoft.Xna.Framework.Color;

namespace RENRORIX
{
    /// <summary>
    /// Plays the video of an asset ticket in its panel through the device's media player, which
    /// draws on a surface texture; the frames are copied into a texture drawn over the panel. The
    /// video repeats RepeatCount more times (-1 for ever) and reports each step through StatusCode
    /// (ContentRenderer codes). A video the player cannot open plays for the component's effective
    /// duration instead (it ends at once without one).
    /// </summary>
    public class VideoComponent : ScreenComponent, IMediaControlledContent
    {
        protected IAssetTicket _VideoAssetTicket;
        private bool _Playing;
        private bool _Paused;
        private TimeSpan _MediaPosition;
        private int _PlaysDone;
        private MediaPlayer _Player;
        private SurfaceTexture _SurfaceTexture;
        private Texture2D _FrameTexture;
        private volatile bool _PlayerCompleted;

        public VideoComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
            Volume = 100;
        }

        /// <summary>
        /// With autoPlay the video starts as soon as it is read; statusCode is the state after
        /// construction.
        /// </summary>
        public VideoComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, bool autoPlay, out int statusCode)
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
            ticket?.AssetUpdatEvent.Event.Reset();
            _Playing = false;
            _Paused = false;
            _MediaPosition = TimeSpan.Zero;
            _PlaysDone = 0;
            _Done = ticket == null;
            OpenPlayer(ticket?.Storage?.Path);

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
                _Player?.Start();
                return;
            }

            _Playing = true;
            _Paused = false;
            _MediaPosition = TimeSpan.Zero;
            _PlaysDone = 0;
            _PlayerCompleted = false;
            _Player?.SeekTo(0);
            _Player?.Start();
            ResetContentTiming();
            StatusCode = ContentRenderer.MEDIA_STARTED;
            StatusCode = ContentRenderer.EXPANDED;
        }

        public void Pause()
        {
            if (_Playing)
            {
                _Paused = true;
                _Player?.Pause();
            }
        }

        public void Stop()
        {
            if (_Playing)
            {
                _Playing = false;
                _Paused = false;
                _MediaPosition = TimeSpan.Zero;
                _Player?.Stop();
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
            _Player?.SeekTo((int)_MediaPosition.TotalMilliseconds);
        }

        public void SetBalance(float balance)
        {
            Balance = MathHelper.Clamp(balance, -1f, 1f);
        }

        public override void Update(GameTime gameTime)
        {
            // A ticket whose asset updated is read again while no player is open, so a video
            // still being fetched plays once its file is there; an open video plays on.
            if (_VideoAssetTicket != null && _VideoAssetTicket.AssetUpdatEvent.Event.WaitOne(0))
            {
                _VideoAssetTicket.AssetUpdatEvent.Event.Reset();
                if (_Player == null)
                {
                    bool playing = IsPlaying;
                    Read(_VideoAssetTicket);
                    if (playing)
                    {
                        Play();
                    }
                }
            }

            if (_Player != null)
            {
                UpdateFromPlayer();
            }
            else if (IsPlaying && (_VideoAssetTicket.Storage == null || _VideoAssetTicket.Storage.IsError() || System.IO.File.Exists(_VideoAssetTicket.Storage.Path)))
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

        /// <summary>
        /// Opens the video in a new media player drawing on this component's surface texture;
        /// without a player the video runs on the effective duration.
        /// </summary>
        private void OpenPlayer(string path)
        {
            ClosePlayer();
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            try
            {
                _SurfaceTexture = new SurfaceTexture(0);
                _Player = new MediaPlayer();
                _Player.SetDataSource(path);
                _Player.Prepare();
                _Player.SetSurface(new Android.Views.Surface(_SurfaceTexture));
                _Player.Completion += (sender, e) => _PlayerCompleted = true;
            }
            catch (Exception ex)
            {
                _Engine?.DebugLogger?.Error("Video could not be opened: " + path + ". " + ex.Message);
                ClosePlayer();
            }
        }

        private void ClosePlayer()
        {
            _Player?.Release();
            _Player = null;
            _SurfaceTexture?.Release();
            _SurfaceTexture = null;
        }

        /// <summary>
        /// Takes the player's position, volume and newest frame; at the end of the video it repeats
        /// or finishes.
        /// </summary>
        private void UpdateFromPlayer()
        {
            float volume = Mute ? 0f : Volume / 100f;
            _Player.SetVolume(volume * Math.Min(1f, 1f - Balance), volume * Math.Min(1f, 1f + Balance));
            if (_Playing)
            {
                _MediaPosition = TimeSpan.FromMilliseconds(_Player.CurrentPosition);
            }
            if (_SurfaceTexture.UpdateTexImage())
            {
                if (_FrameTexture == null || _FrameTexture.Width != _SurfaceTexture.Width || _FrameTexture.Height != _SurfaceTexture.Height)
                {
                    _FrameTexture?.Dispose();
                    _FrameTexture = new Texture2D(_Engine.GraphicsDevice, _SurfaceTexture.Width, _SurfaceTexture.Height, false, SurfaceFormat.Color);
                }
                _FrameTexture.SetData(_SurfaceTexture.Pixels);
            }
            if (_PlayerCompleted && _Playing && !_Paused)
            {
                _PlayerCompleted = false;
                _PlaysDone++;
                if (RepeatCount < 0 || _PlaysDone <= RepeatCount)
                {
                    _Player.SeekTo(0);
                    _Player.Start();
                }
                else
                {
                    _Playing = false;
                    _Done = true;
                    StatusCode = ContentRenderer.MEDIA_COMPLETED;
                }
            }
        }

        /// <summary>
        /// Draws the newest frame: stretched for FILL, otherwise fitted inside the panel keeping
        /// its proportions.
        /// </summary>
        public override void Draw()
        {
            if (_FrameTexture == null || !Visible)
            {
                return;
            }
            float width = Width, height = Height;
            if (!"FILL".Equals(ScaleMode, StringComparison.OrdinalIgnoreCase) && !"FillNonProportionate".Equals(ScaleMode, StringComparison.OrdinalIgnoreCase))
            {
                float scale = Math.Min(Width / (float)_FrameTexture.Width, Height / (float)_FrameTexture.Height);
                width = _FrameTexture.Width * scale;
                height = _FrameTexture.Height * scale;
            }
            _Engine.DrawSpriteObject(Panel, _FrameTexture, Position + new Vector2((Width - width) / 2f, (Height - height) / 2f), null, ScreenComponentColor, Rotation, Vector2.Zero, width, height, SpriteEffects.None, Math.Max(0.00001f, Math.Min(0.99999f, Depth)));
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
            ClosePlayer();
            _FrameTexture?.Dispose();
            _FrameTexture = null;
            base.Dispose();
        }
    }
}
