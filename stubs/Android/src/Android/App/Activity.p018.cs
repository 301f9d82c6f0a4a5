// Stands in for Android.App.Activity: its window manager.
using Android.Views;

namespace Android.App
{
    public partial class Activity
    {
        private static readonly DisplayWindowManager _WindowManager = new DisplayWindowManager();

        public IWindowManager WindowManager
        {
            get { return _WindowManager; }
        }

        private class DisplayWindowManager : Java.Lang.Object, IWindowManager
        {
            private readonly Display _Display = new Display();

            public Display DefaultDisplay
            {
                get { return _Display; }
            }
        }
    }
}
