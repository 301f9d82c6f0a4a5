// Stands in for Android.Views.IWindowManager and Display: the display the activity shows on, which is this
// machine's display in its current mode.
using Microsoft.Xna.Framework.Graphics;

namespace Android.Views
{
    public partial interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public partial class Display : Java.Lang.Object
    {
        public void GetSize(Android.Graphics.Point outSize)
        {
            DisplayMode mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            outSize.X = mode.Width;
            outSize.Y = mode.Height;
        }
    }
}
