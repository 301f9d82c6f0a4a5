// Stands in for Android.App.IntentFilterAttribute: the priority of the filter.
namespace Android.App
{
    public sealed partial class IntentFilterAttribute
    {
        public int Priority { get; set; }
    }
}
