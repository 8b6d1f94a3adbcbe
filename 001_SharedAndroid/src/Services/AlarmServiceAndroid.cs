using System;
using Android.App;
using Android.Content;
using SharedAndroid.BroadcastReceivers;

namespace SharedAndroid.Services
{
    /// <summary>
    /// Arms the app's repeating alarms. Each receiver has its own request code, so arming one again
    /// replaces that alarm only.
    /// </summary>
    public class AlarmServiceAndroid
    {
        /// <summary>Hourly check for due notifications, so a 2 hour postponement comes back in time.</summary>
        public void SetNotificationsAlarm()
        {
            SetRepeatingAlarm(typeof(AlarmNotificationServiceReceiver), 1, Java.Lang.JavaSystem.CurrentTimeMillis() + AlarmManager.IntervalHour, AlarmManager.IntervalHour);
        }

        /// <summary>
        /// Recalculates the days left each midnight, and keeps the widgets fresh: the hours and minutes
        /// each minute, a full redraw each hour.
        /// </summary>
        public void SetAlarmRecalcAndSetDaysLeftStringAtMidnight()
        {
            var nextMidnight = new DateTimeOffset(DateTime.Today.AddDays(1)).ToUnixTimeMilliseconds();
            var now = Java.Lang.JavaSystem.CurrentTimeMillis();

            SetRepeatingAlarm(typeof(AlarmUpdateAtMidnightServiceReceiver), 2, nextMidnight, AlarmManager.IntervalDay);
            SetRepeatingAlarm(typeof(SetDaysHoursMinuteAlarmForWidgetReceiver), 3, now + 60 * 1000, 60 * 1000);
            SetRepeatingAlarm(typeof(UpdateAllWidgetsAlarmReceiver), 4, now + AlarmManager.IntervalHour, AlarmManager.IntervalHour);
        }

        public void SetSlideshowAlarm()
        {
            SetRepeatingAlarm(typeof(SlideshowAlarmReceiver), 5, Java.Lang.JavaSystem.CurrentTimeMillis() + AlarmManager.IntervalHour, AlarmManager.IntervalHour);
        }

        public void SetAlarmCreateBlogNotifications()
        {
            SetRepeatingAlarm(typeof(AlarmCreateBlogNotificationsReceiver), 6, Java.Lang.JavaSystem.CurrentTimeMillis() + AlarmManager.IntervalHalfDay, AlarmManager.IntervalHalfDay);
        }

        void SetRepeatingAlarm(Type receiver, int requestCode, long triggerAtMillis, long intervalMillis)
        {
            var context = Application.Context;
            var intent = new Intent(context, receiver);
            var pendingIntent = PendingIntent.GetBroadcast(context, requestCode, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            alarmManager.SetRepeating(AlarmType.RtcWakeup, triggerAtMillis, intervalMillis, pendingIntent);
        }
    }
}
