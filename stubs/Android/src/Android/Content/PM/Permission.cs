// Stands in for the Android platform type Android.Content.PM.Permission (result of a permission check).
namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}
