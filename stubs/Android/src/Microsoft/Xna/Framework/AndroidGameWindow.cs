// Stand-in for MonoGame's Android-only AndroidGameWindow: the orientation the device reports.
namespace Microsoft.Xna.Framework
{
    public partial class AndroidGameWindow
    {
        public DisplayOrientation CurrentOrientation { get; set; }
    }
}
