// Stands in for Android.Views.IWindowManager and Display: the display the window is on, whose real size is the
// size of this machine's screen.
using Microsoft.Xna.Framework.Graphics;

namespace Android.Views
{
    public partial interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal sealed partial class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public partial class Display : Java.Lang.Object
    {
        /// <summary>
        /// The size of the screen in pixels; the point is left as it is when no screen is found.
        /// </summary>
        public void GetRealSize(Android.Graphics.Point outSize)
        {
            try
            {
                DisplayMode mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                outSize.X = mode.Width;
                outSize.Y = mode.Height;
            }
            catch (System.Exception)
            {
            }
        }
    }
}
