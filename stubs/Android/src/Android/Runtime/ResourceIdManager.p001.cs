// Stand-in for Android.Runtime.ResourceIdManager: resource ids are fixed here, so there is nothing to update.
namespace Android.Runtime
{
    public static partial class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
