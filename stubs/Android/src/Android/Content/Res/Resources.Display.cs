// Stand-in for Android.Content.Res.Resources, Configuration, Orientation and Android.Util.DisplayMetrics: the
// display as this machine's current display mode shows it.
using Microsoft.Xna.Framework.Graphics;

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public partial class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics
        {
            get { return new Android.Util.DisplayMetrics(); }
        }

        public Configuration Configuration
        {
            get { return new Configuration(); }
        }
    }

    public partial class Configuration : Java.Lang.Object
    {
        public Orientation Orientation
        {
            get
            {
                var metrics = new Android.Util.DisplayMetrics();
                // A square display reads as Landscape here.
                return metrics.HeightPixels > metrics.WidthPixels ? Orientation.Portrait : Orientation.Landscape;
            }
        }
    }
}

namespace Android.Util
{
    public partial class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>Android's baseline density; the desktop reports no other.</summary>
        public const int DensityDefault = 160;

        public DisplayMetrics()
        {
            // Always 160 here, whatever density the display has.
            DensityDpi = DensityDefault;
            try
            {
                DisplayMode mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                WidthPixels = mode.Width;
                HeightPixels = mode.Height;
            }
            catch (System.Exception)
            {
                WidthPixels = 0;
                HeightPixels = 0;
            }
        }

        public int DensityDpi { get; private set; }
        public int WidthPixels { get; private set; }
        public int HeightPixels { get; private set; }
    }
}
