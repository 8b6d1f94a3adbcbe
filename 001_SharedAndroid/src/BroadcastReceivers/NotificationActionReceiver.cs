/*
 * Handles a postpone action tapped on a notification. It reads the notification id, tag and number
 * of hours from the intent and stores a remind-me-later time that many hours from now. It then
 * shows a confirmation toast and removes the notification from the bar.
 */
using Android.App;
using Android.Content;
using Shared.Services;
using SharedAndroid.Helpers;
using System;

namespace SharedAndroid.BroadcastReceivers
{
    [BroadcastReceiver]
    public class NotificationActionReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Missing int extras fall back to 0, so a missing hour count postpones by zero hours,
            // to the current time.
            int notificationId = intent.GetIntExtra("NotificationId", 0);
            string notificationTag = intent.GetStringExtra("NotificationTag");
            int hoursToPostpone = intent.GetIntExtra("HoursToPostpone", 0);

            AddHoursToNotification(notificationTag, hoursToPostpone);

            //Remove from notification bar in android
            var manager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            // Cancel matches on both tag and id, so both must equal the values the notification
            // was posted with.
            manager.Cancel(notificationTag, notificationId);//returns void
        }

        void AddHoursToNotification(string notificationId, int hoursToPostpone)
        {
            // The tag is what arrives here as notificationId. For example, 3 hours at 14:00 stores
            // a reminder for 17:00.
            NotificationAppService.SetNotificationRemindMeLater(notificationId, DateTime.Now.AddHours(hoursToPostpone));

            NotificationHelper.CreateFormattedToast("Notification Postponed " + hoursToPostpone + " Hours");
        }
    }
}
