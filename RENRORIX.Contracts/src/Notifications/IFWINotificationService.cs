/*
 * Declares one call that creates a notification from an FCMNotification message and returns a
 * bool.
 */
using global::Contracts.Notifications;

namespace RENRORIX.Contracts.Notifications
{
    public interface IFWINotificationService
    {
        bool CreateNotification(FCMNotification message);
    }
}
