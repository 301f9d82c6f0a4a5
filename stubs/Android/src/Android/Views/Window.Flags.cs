// Stands in for Android.Views.Window: the window flags and soft input mode the activity sets.
namespace Android.Views
{
    public partial class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public SoftInput SoftInputMode { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }

        public void SetSoftInputMode(SoftInput mode)
        {
            SoftInputMode = mode;
        }
    }
}
