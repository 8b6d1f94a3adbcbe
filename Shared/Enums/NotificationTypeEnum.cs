namespace Shared.Enums
{
    /// <summary>The value is also the Android notification id of each type.</summary>
    public enum NotificationTypeEnum
    {
        Recurring = 1,
        ExpirationNotification = 2,
        BlogPostNotification = 3,
        MinorSlideshowNotification = 4
    }
}
