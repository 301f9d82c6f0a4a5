// Stands in for Android.Content.Intent: an action to perform or broadcast, with launch flags.
namespace Android.Content
{
    public partial class Intent
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        public ActivityFlags Flags { get; set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }
}
