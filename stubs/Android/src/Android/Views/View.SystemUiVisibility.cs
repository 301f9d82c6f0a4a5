// Stands in for Android.Views.View: the system UI visibility flags the view asks for; the desktop has no system
// bars, so they are kept as set.
namespace Android.Views
{
    public partial class View
    {
        public StatusBarVisibility SystemUiVisibility { get; set; }
    }
}
