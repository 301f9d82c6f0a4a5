// Stands in for Android.Views.Display: the size of the display the activity shows on, which is this machine's
// display in its current mode.
namespace Android.Views
{
    public partial class Display
    {
        public void GetSize(Android.Graphics.Point outSize)
        {
            GetRealSize(outSize);
        }
    }
}
