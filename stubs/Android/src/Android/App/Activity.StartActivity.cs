// Stands in for Android.App.Activity: an activity started for its own class while it runs (single top, single
// instance) takes the intent in OnNewIntent rather than starting a second copy.
using Android.Content;

namespace Android.App
{
    public partial class Activity
    {
        public override void StartActivity(Intent intent)
        {
            if (intent.ComponentType != null && intent.ComponentType.IsInstanceOfType(this))
            {
                PerformNewIntent(intent);
            }
            else
            {
                base.StartActivity(intent);
            }
        }
    }
}
