// Stands in for Android.Content.Context: the audio service name.
namespace Android.Content
{
    public partial class Context
    {
        public const string AudioService = "audio";
    }
}
