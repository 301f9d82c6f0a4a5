// Stand-in for Android.Graphics.SurfaceTexture: the image stream a media player draws into. Frames arrive as
// RGBA pixels; UpdateTexImage latches the newest one, which the reader then takes (on a device it lands in a GL texture).
namespace Android.Graphics
{
    public partial class SurfaceTexture : Java.Lang.Object
    {
        private readonly object _Lock = new object();
        private byte[] _Posted;
        private int _PostedWidth, _PostedHeight;

        public SurfaceTexture(int texName)
        {
        }

        /// <summary>The frame latched by the last UpdateTexImage (RGBA, Width x Height), or null.</summary>
        public byte[] Pixels { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Latches the newest frame; false when none came since the last call.</summary>
        public bool UpdateTexImage()
        {
            lock (_Lock)
            {
                if (_Posted == null)
                    return false;
                Pixels = _Posted;
                Width = _PostedWidth;
                Height = _PostedHeight;
                _Posted = null;
                return true;
            }
        }

        internal void PostFrame(byte[] rgba, int width, int height)
        {
            lock (_Lock)
            {
                _Posted = rgba;
                _PostedWidth = width;
                _PostedHeight = height;
            }
        }

        public void Release()
        {
            lock (_Lock)
            {
                _Posted = null;
            }
        }
    }
}
