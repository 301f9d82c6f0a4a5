namespace RENRORIX.Contracts
{
    /// <summary>
    /// Kiosk (lock task) mode of the device, when the app is its device owner.
    /// </summary>
    public interface ICosuService
    {
        bool IsCosuServiceSupported();
        /// <summary>
        /// Whether lock task mode is on.
        /// </summary>
        bool Enabled();
        bool SetLockTaskMode(bool pinn);
        bool IsAppDeviceOwner();
        void RemoveAppDeviceOwner();
        string GetAdminClassName();
    }
}
