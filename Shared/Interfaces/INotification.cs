/*
 * Common shape of a notification: its id, title, text and type, plus a remind-me-later time that
 * is null when none is set.
 */
using System;
using Shared.Enums;

namespace Shared.Interfaces
{
    public interface INotification
    {
        string NameId { get; set; }
        string MessageTitle { get; set; }
        string MessageDescription { get; set; }
        NotificationTypeEnum NotificationType { get; set; }
        DateTime? NotificationRemindMeLater { get; set; }
    }
}
