/*
 * Adds the post's image bytes, publish date and link to the base notification.
 * NotificationAppService stores it as JSON.
 */
using System;

namespace Shared.Notifications.DWorldNotifications.BlogNews
{
    /// <summary>A blog post to notify about.</summary>
    public class BlogPostNotificationModel : NotificationBase
    {
        public byte[] PostImageByteArray { get; set; }
        public DateTime PublishDate { get; set; }
        public string PostUrl { get; set; }
    }
}
