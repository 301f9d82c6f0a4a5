// Stand-in for Android.Hardware.Camera: the capture device whose preview goes to a SurfaceTexture. This machine has
// no capture input, so the picture comes from the video file named by $CAMERA_FEED, decoded with ffprobe/ffmpeg
// (10 frames a second, at most 640 wide, the file played over and over at its own pace) while the preview runs.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Android.Hardware
{
    public partial class Camera : Java.Lang.Object
    {
        private const int FramesPerSecond = 10;

        private readonly object _Lock = new object();
        private readonly string _Feed;
        private readonly int _Width, _Height;
        private Android.Graphics.SurfaceTexture _PreviewTexture;
        private Process _Decoder;
        private int _Generation;

        private Camera(string feed, int width, int height)
        {
            _Feed = feed;
            _Width = width;
            _Height = height;
        }

        /// <summary>Opens the capture source; throws when there is none or its file is not a video.</summary>
        public static Camera Open()
        {
            string feed = Environment.GetEnvironmentVariable("CAMERA_FEED");
            // With no usable feed file this stub throws IOException, whereas Android's
            // Camera.open() returns null when the device has no back-facing camera.
            if (string.IsNullOrEmpty(feed) || !File.Exists(feed))
                throw new IOException("Fail to connect to camera service");
            Android.Media.MediaPlayer.Probe(feed, out int width, out int height, out _);
            if (width <= 0 || height <= 0)
                throw new IOException("Not a video: " + feed);
            Android.Media.MediaPlayer.FrameSize(width, height, out int frameWidth, out int frameHeight);
            return new Camera(feed, frameWidth, frameHeight);
        }

        public void SetPreviewTexture(Android.Graphics.SurfaceTexture surfaceTexture)
        {
            _PreviewTexture = surfaceTexture;
        }

        public void StartPreview()
        {
            lock (_Lock)
            {
                if (_Decoder != null) return;
                int generation = ++_Generation;
                var info = new ProcessStartInfo("ffmpeg", string.Format(CultureInfo.InvariantCulture,
                    "-v error -re -stream_loop -1 -i \"{0}\" -an -vf scale={1}:{2},fps={3} -f rawvideo -pix_fmt rgba -", _Feed, _Width, _Height, FramesPerSecond))
                { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
                _Decoder = Process.Start(info);
                _Decoder.ErrorDataReceived += (s, e) => { };
                _Decoder.BeginErrorReadLine();
                Process decoder = _Decoder;
                new Thread(() => Capture(generation, decoder)) { IsBackground = true, Name = "Camera" }.Start();
            }
        }

        public void StopPreview()
        {
            lock (_Lock)
            {
                _Generation++;
                try { _Decoder?.Kill(); } catch (InvalidOperationException) { }
                _Decoder = null;
            }
        }

        /// <summary>
        /// Unlike Android, where any call on a released camera throws, Release here only stops the
        /// decoder and drops the texture, so a later StartPreview starts decoding again.
        /// </summary>
        public void Release()
        {
            StopPreview();
            _PreviewTexture = null;
        }

        private void Capture(int generation, Process decoder)
        {
            try
            {
                Stream frames = decoder.StandardOutput.BaseStream;
                while (true)
                {
                    byte[] frame = Android.Media.MediaPlayer.ReadFrame(frames, _Width, _Height);
                    if (frame == null) break;
                    lock (_Lock)
                    {
                        if (generation != _Generation) break;
                        _PreviewTexture?.PostFrame(frame, _Width, _Height);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                // The preview was stopped.
            }
            finally
            {
                decoder.Dispose();
            }
        }
    }
}
