/*
 * Platform notification helper. It arms alarms, builds and posts countdown and blog post
 * notifications, shows toasts, and clears pending requests. The IOS members cover iOS notification
 * requests and permissions. The two BuildAndSend overloads take a whole notification or a blog
 * post, even though their parameter is named nameId.
 */
using Shared.Notifications;
using Shared.Notifications.DWorldNotifications.BlogNews;

namespace Shared.Interfaces
{
    public interface INotificationHelper
    {
        void SetNotificationAndDaysLeftAlarmsDependency();
        void DebugBuildAndSendNotificationDependency(string nameId);
        void BuildAndSendNotificationDependency(NotificationBase nameId);
        void BuildAndSendNotificationDependency(BlogPostNotificationModel nameId);
        void CreateFormattedToastDependency(string toastMessage);
        void RemoveAllPendingNotificationRequestsDependency();
        void DebugResetAllNotificationsDependency();
        void ResetNotificationsDependency();
        void IOSGetPendingNotificationRequestsAsyncDependency();
        void IOSRemovePendingAndDeliveredNotificationRequestsDependency(string notificationId);
        void IOSRemovePendingAndDeliveredNotificationRequestsDependency(string[] notificationIds);
        void IOSRemoveAllPendingNotificationRequestsDependency();
        void GetNotificationPermissionsDependency();
        bool IOSNotificationPermissionsIsGrantedDependency();
    }
}
