/*
 * After the device finishes booting, schedules the notification, midnight days-left, slideshow and
 * blog-notification alarms through the Android alarm service, then starts a widget refresh.
 * Android clears AlarmManager alarms on reboot, so boot is the point where scheduled work has to
 * be registered again.
 */
using Android.App;
using Android.Content;
using Shared.Models;
using Shared.Services;
using SharedAndroid.Services;
using Xamarin.Essentials;

namespace SharedAndroid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] { Android.Content.Intent.ActionBootCompleted })]
    public class BootCompleteReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var alarmService = new AlarmServiceAndroid();

            //Set notifications (24hr, days left, or whatever user has selected)
            alarmService.SetNotificationsAlarm();

            alarmService.SetAlarmRecalcAndSetDaysLeftStringAtMidnight();
            alarmService.SetSlideshowAlarm();
            alarmService.SetAlarmCreateBlogNotifications();

            //Update Widgets
            var _updateWidgetService = new UpdateWidgetServiceAndroid();
            // The background task only posts the update to the main thread, and the widget update
            // is awaited there.
            new System.Threading.Tasks.Task(() => {
                MainThread.BeginInvokeOnMainThread(async () => {
                    await _updateWidgetService.UpdateAllWidgetsAsync();
                });
            }).Start();
        }
    }
}
