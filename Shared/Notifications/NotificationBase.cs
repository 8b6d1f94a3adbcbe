using System;
using Shared.Enums;
using Shared.Interfaces;

namespace Shared.Notifications
{
    /// <summary>A notification the app can post; a countdown reminder falls due at DaysLeftToNotify.</summary>
    public class NotificationBase : INotification
    {
        public string NameId { get; set; }
        public string Name { get; set; }
        public string MessageTitle { get; set; }
        public string MessageDescription { get; set; }
        public NotificationTypeEnum NotificationType { get; set; }
        public NotificationOwnerEnum NotificationOwner { get; set; }
        public DateTime? NotificationRemindMeLater { get; set; }
        public int DaysLeftToNotify { get; set; }
    }
}
