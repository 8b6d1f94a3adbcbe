/*
 * Runs when the notification alarm fires. It logs the run, asks the notification service for a
 * general notification and a blog-post notification, and builds and sends each one that is not
 * null. Unlike the blog alarm receiver, it converts no blog posts and has no settings gate on
 * sending. Afterwards it reschedules the notification and days-left alarms on the main thread, and
 * shows a toast when logging is on.
 */
using Android.Content;
using Android.Widget;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Shared.Interfaces;
using Shared.Models;
using Shared.Notifications.DWorldNotifications.BlogNews;
using Shared.Services;
using System;
using Xamarin.Essentials;

namespace SharedAndroid.BroadcastReceivers
{

    [BroadcastReceiver]
    public class AlarmNotificationServiceReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            AppSettingsService.WriteLog("@@@ Exicuting ALARM @@@ --Midnight-- " + DateTime.Now.ToLongTimeString());

            // Either result can be null and the two checks below are independent, so zero, one or
            // two notifications may be posted per firing.
            INotification baseNotification = new NotificationAppService().CheckForNotifications(out BlogPostNotificationModel blogNotification);

            if (baseNotification != null)
            {
                Helpers.NotificationHelper.BuildAndSendNotification(baseNotification);
            }
            if (blogNotification != null)
            {
                Helpers.NotificationHelper.BuildAndSendNotification(blogNotification);
            }

            try
            {
                MainThread.BeginInvokeOnMainThread(async () => { Helpers.NotificationHelper.SetNotificationAndDaysLeftAlarms(); });
            }
            catch (Exception ex)
            {
                // If queuing to the main thread throws, App Center is started here so that the
                // failure event can be tracked.
                AppCenter.Start("android=" + AppSettings.AppCenterSecretAndroid +
                                      ";ios=" + AppSettings.AppCenterSecretIos,
                                      typeof(Analytics), typeof(Crashes));
                Analytics.TrackEvent("AlarmNotificationServiceReceiver FAILING WHILE SETTING ALL ALARMS");
            }

            if (AppSettings.EnableLogging)
            {
                Toast.MakeText(context, "--Notification-- Received Intent! AlarmNotificationServiceReceiver!!!!!!", ToastLength.Long).Show();
            }
        }//End Onreceive
    }
}
