// Stand-in for Android.Views.InputMethods.InputMethodManager: the on-screen keyboard. The desktop has a real
// keyboard, so showing and hiding only records the view that takes the typed keys.
namespace Android.Views.InputMethods
{
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }

    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    [Android.Content.SystemService(Android.Content.Context.InputMethodService)]
    public partial class InputMethodManager : Java.Lang.Object
    {
        /// <summary>The view typed keys go to while the keyboard is shown.</summary>
        public View ServedView { get; private set; }

        public bool IsActive
        {
            get { return ServedView != null; }
        }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            ServedView = view;
            return true;
        }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, int flags)
        {
            if (ServedView == null || ServedView.WindowToken != windowToken)
                return false;
            ServedView = null;
            return true;
        }
    }
}
