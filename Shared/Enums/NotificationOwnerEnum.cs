/*
 * Owners a notification can belong to; there is one member.
 */
namespace Shared.Enums
{
    public enum NotificationOwnerEnum
    {
        CarRecurring
    }
}
