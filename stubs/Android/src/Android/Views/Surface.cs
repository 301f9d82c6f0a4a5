// Stand-in for Android.Views.Surface: a drawing target made over a SurfaceTexture, handed to a media player.
namespace Android.Views
{
    public partial class Surface : Java.Lang.Object
    {
        public Surface(Android.Graphics.SurfaceTexture surfaceTexture)
        {
            Texture = surfaceTexture;
        }

        internal Android.Graphics.SurfaceTexture Texture { get; private set; }

        public void Release()
        {
            Texture = null;
        }
    }
}
