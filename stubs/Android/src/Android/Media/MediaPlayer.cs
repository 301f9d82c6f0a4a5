// Stand-in for Android.Media.MediaPlayer: plays a video file with this machine's ffprobe/ffmpeg. Prepare reads the
// length and picture size; while playing, a clock runs and a decoder thread hands the frame due at each moment
// to the Surface set on the player. Completion is raised (on the decoder thread) when the clock reaches the end.
// Sound is not played; the volume is kept.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Android.Media
{
    public partial class MediaPlayer : Java.Lang.Object
    {
        /// <summary>
        /// Frames are shown at this fixed rate, not at the video's own rate.
        /// </summary>
        private const int FramesPerSecond = 10;
        private const int MaxFrameWidth = 640;

        private readonly object _Lock = new object();
        private readonly Stopwatch _Clock = new Stopwatch();
        private string _Path;
        private bool _Prepared;
        private long _OffsetMs;
        private Android.Views.Surface _Surface;
        private Process _Decoder;
        private int _Generation;

        public event EventHandler Completion;

        /// <summary>Length in milliseconds.</summary>
        public int Duration { get; private set; }

        public int VideoWidth { get; private set; }

        public int VideoHeight { get; private set; }

        public bool IsPlaying { get; private set; }

        public bool Looping { get; set; }

        public float LeftVolume { get; private set; } = 1f;

        public float RightVolume { get; private set; } = 1f;

        /// <summary>Position in milliseconds.</summary>
        public int CurrentPosition
        {
            get { lock (_Lock) { return (int)Math.Min(Duration, _OffsetMs + _Clock.ElapsedMilliseconds); } }
        }

        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
                throw new IOException("Media file not found: " + path);
            _Path = path;
            _Prepared = false;
        }

        /// <summary>Reads the length and picture size; throws when the file is not a playable video.</summary>
        public void Prepare()
        {
            if (_Path == null)
                throw new InvalidOperationException("No data source set");
            Probe(_Path, out int width, out int height, out double seconds);
            VideoWidth = width;
            VideoHeight = height;
            if (VideoWidth <= 0 || VideoHeight <= 0 || seconds <= 0)
                throw new IOException("Not a playable video: " + _Path);
            Duration = (int)(seconds * 1000);
            _Prepared = true;
        }

        public void SetSurface(Android.Views.Surface surface)
        {
            _Surface = surface;
        }

        public void SetVolume(float leftVolume, float rightVolume)
        {
            LeftVolume = leftVolume;
            RightVolume = rightVolume;
        }

        public void Start()
        {
            if (!_Prepared)
                throw new InvalidOperationException("Start called before Prepare");
            lock (_Lock)
            {
                if (IsPlaying) return;
                if (_OffsetMs >= Duration) _OffsetMs = 0;
                IsPlaying = true;
                _Clock.Restart();
                int generation = ++_Generation;
                long from = _OffsetMs;
                new Thread(() => Decode(generation, from)) { IsBackground = true, Name = "MediaPlayer" }.Start();
            }
        }

        public void Pause()
        {
            lock (_Lock)
            {
                if (!IsPlaying) return;
                _OffsetMs = Math.Min(Duration, _OffsetMs + _Clock.ElapsedMilliseconds);
                Halt();
            }
        }

        public void Stop()
        {
            lock (_Lock)
            {
                // Start works again after Stop without Prepare here; Android needs Prepare first.
                Halt();
                _OffsetMs = 0;
            }
        }

        public void SeekTo(int msec)
        {
            bool playing;
            lock (_Lock)
            {
                playing = IsPlaying;
                Halt();
                _OffsetMs = Math.Max(0, Math.Min(Duration, msec));
            }
            if (playing) Start();
        }

        public void Reset()
        {
            Stop();
            _Path = null;
            _Prepared = false;
        }

        public void Release()
        {
            // The player stays usable after Release, unlike Android, where later calls throw
            // IllegalStateException.
            Reset();
            _Surface = null;
        }

        private void Halt()
        {
            IsPlaying = false;
            _Clock.Reset();
            _Generation++;
            try { _Decoder?.Kill(); } catch (InvalidOperationException) { }
            _Decoder = null;
        }

        private void Decode(int generation, long fromMs)
        {
            FrameSize(VideoWidth, VideoHeight, out int width, out int height);
            Process decoder = null;
            try
            {
                var info = new ProcessStartInfo("ffmpeg", string.Format(CultureInfo.InvariantCulture,
                    "-v error -ss {0:0.###} -i \"{1}\" -an -vf scale={2}:{3},fps={4} -f rawvideo -pix_fmt rgba -", fromMs / 1000.0, _Path, width, height, FramesPerSecond))
                { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
                decoder = Process.Start(info);
                decoder.ErrorDataReceived += (s, e) => { };
                decoder.BeginErrorReadLine();
                lock (_Lock)
                {
                    if (generation != _Generation) { decoder.Kill(); return; }
                    _Decoder = decoder;
                }
                System.IO.Stream frames = decoder.StandardOutput.BaseStream;
                for (int index = 0; ; index++)
                {
                    byte[] frame = ReadFrame(frames, width, height);
                    if (frame == null) break;
                    long due = fromMs + index * 1000L / FramesPerSecond;
                    if (!WaitUntil(generation, due)) return;
                    _Surface?.Texture?.PostFrame(frame, width, height);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException)
            {
                // Without a decoder the clock still runs to the end.
            }
            finally
            {
                decoder?.Dispose();
            }

            if (!WaitUntil(generation, Duration)) return;
            lock (_Lock)
            {
                if (generation != _Generation) return;
                if (Looping)
                {
                    _OffsetMs = 0;
                    IsPlaying = false;
                }
                else
                {
                    _OffsetMs = Duration;
                    Halt();
                }
            }
            // Completion is raised on the decoder thread, not on a looper as on Android.
            if (Looping) Start();
            else Completion?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Reads the first video stream's picture size and the file's length in seconds (0 where unknown).</summary>
        internal static void Probe(string path, out int width, out int height, out double seconds)
        {
            var info = new ProcessStartInfo("ffprobe", "-v error -select_streams v:0 -show_entries stream=width,height:format=duration -of default=noprint_wrappers=1 \"" + path + "\"")
            { RedirectStandardOutput = true, UseShellExecute = false };
            string output;
            using (Process probe = Process.Start(info))
            {
                output = probe.StandardOutput.ReadToEnd();
                probe.WaitForExit();
            }
            width = height = 0;
            seconds = 0;
            foreach (string line in output.Split('\n'))
            {
                string[] pair = line.Trim().Split('=');
                if (pair.Length != 2) continue;
                if (pair[0] == "width") width = int.Parse(pair[1], CultureInfo.InvariantCulture);
                else if (pair[0] == "height") height = int.Parse(pair[1], CultureInfo.InvariantCulture);
                else if (pair[0] == "duration") double.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
            }
        }

        /// <summary>The decoded frame size: at most MaxFrameWidth wide, the picture's shape kept, both even.</summary>
        internal static void FrameSize(int videoWidth, int videoHeight, out int width, out int height)
        {
            width = Math.Min(MaxFrameWidth, videoWidth) & ~1;
            height = Math.Max(2, (int)((long)videoHeight * width / videoWidth) & ~1);
        }

        /// <summary>Reads one RGBA frame from the decoder's output; null at its end.</summary>
        internal static byte[] ReadFrame(System.IO.Stream frames, int width, int height)
        {
            var frame = new byte[width * height * 4];
            int read = 0, got;
            while (read < frame.Length && (got = frames.Read(frame, read, frame.Length - read)) > 0)
                read += got;
            return read < frame.Length ? null : frame;
        }

        /// <summary>Sleeps until the play clock reaches the time; false when playing stopped or restarted meanwhile.</summary>
        private bool WaitUntil(int generation, long ms)
        {
            while (true)
            {
                long now;
                lock (_Lock)
                {
                    if (generation != _Generation) return false;
                    now = _OffsetMs + _Clock.ElapsedMilliseconds;
                }
                if (now >= ms) return true;
                Thread.Sleep((int)Math.Min(50, ms - now));
            }
        }
    }
}
