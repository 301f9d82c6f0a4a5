// Stand-in for Android.Views.Window: an activity's window; its decor view is the root of the native views.
namespace Android.Views
{
    public partial class Window : Java.Lang.Object
    {
        public Window(Android.Content.Context context)
        {
            DecorView = new Android.Widget.FrameLayout(context);
        }

        public View DecorView { get; private set; }
    }
}
