// Stands in for Android.OS.UserManager: the names of user restrictions a device owner can set.
namespace Android.OS
{
    public partial class UserManager : Java.Lang.Object
    {
        public const string DisallowUsbFileTransfer = "no_usb_file_transfer";
        public const string DisallowRemoveUser = "no_remove_user";
        public const string DisallowAddUser = "no_add_user";
        public const string DisallowNetworkReset = "no_network_reset";
        public const string DisallowSafeBoot = "no_safe_boot";
        public const string DisallowMountPhysicalMedia = "no_physical_media";
    }
}
