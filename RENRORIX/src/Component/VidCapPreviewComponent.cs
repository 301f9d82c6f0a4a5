using System;
using Android.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX.Contracts;

namespace RENRORIX
{
    /// <summary>
    /// Shows the live picture of a capture input in its panel. StatusCode is 1 while the preview
    /// plays, 0 when it has finished and 2 when no capture device is found. The device's camera
    /// draws on a surface texture whose newest frame is copied into a texture drawn over the
    /// panel; the preview plays for the effective duration, or until it is stopped.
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
        private Android.Hardware.Camera _Camera;
        private SurfaceTexture _SurfaceTexture;
        private Texture2D _FrameTexture;

        public VidCapPreviewComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, bool autoPlay, out int statusCode)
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
        /// Opens the device's camera once, drawing on this component's surface texture; without one
        /// the preview reports an error and is done.
        /// </summary>
        public void SetupPreview()
        {
            if (_Camera == null)
            {
                try
                {
                    _Camera = Android.Hardware.Camera.Open();
                    _SurfaceTexture = new SurfaceTexture(0);
                    _Camera.SetPreviewTexture(_SurfaceTexture);
                }
                catch (Exception ex)
                {
                    _Engine?.DebugLogger?.Error("Capture device could not be opened. " + ex.Message);
                    _Camera?.Release();
                    _Camera = null;
                }
            }
            _PreviewReady = _Camera != null;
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
                _Camera.StartPreview();
                return;
            }

            _Playing = true;
            _Paused = false;
            _PlaysDone = 0;
            _Camera.StartPreview();
            ResetContentTiming();
            StatusCode = Started;
        }

        public void Pause()
        {
            if (_Playing)
            {
                _Paused = true;
                _Camera.StopPreview();
            }
        }

        public void Stop()
        {
            if (_Playing)
            {
                _Playing = false;
                _Paused = false;
                _Camera.StopPreview();
                _Done = true;
                StatusCode = Finished;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (_SurfaceTexture != null && _SurfaceTexture.UpdateTexImage())
            {
                if (_FrameTexture == null || _FrameTexture.Width != _SurfaceTexture.Width || _FrameTexture.Height != _SurfaceTexture.Height)
                {
                    _FrameTexture?.Dispose();
                    _FrameTexture = new Texture2D(_Engine.GraphicsDevice, _SurfaceTexture.Width, _SurfaceTexture.Height, false, SurfaceFormat.Color);
                }
                _FrameTexture.SetData(_SurfaceTexture.Pixels);
            }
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

        /// <summary>
        /// Draws the newest frame while the preview plays or is paused, fitted inside the panel
        /// keeping its proportions.
        /// </summary>
        public override void Draw()
        {
            if (_FrameTexture == null || !_Playing || !Visible)
            {
                return;
            }
            float scale = Math.Min(Width / (float)_FrameTexture.Width, Height / (float)_FrameTexture.Height);
            float width = _FrameTexture.Width * scale, height = _FrameTexture.Height * scale;
            _Engine.DrawSpriteObject(Panel, _FrameTexture, Position + new Vector2((Width - width) / 2f, (Height - height) / 2f), null, ScreenComponentColor, Rotation, Vector2.Zero, width, height, SpriteEffects.None, Math.Max(0.00001f, Math.Min(0.99999f, Depth)));
        }

        public override void SignalTicketOfItemReset()
        {
        }

        public override void Dispose()
        {
            Stop();
            _Camera?.Release();
            _Camera = null;
            _SurfaceTexture?.Release();
            _SurfaceTexture = null;
            _FrameTexture?.Dispose();
            _FrameTexture = null;
            base.Dispose();
        }
    }
}
