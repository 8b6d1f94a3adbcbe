/*
 * Turns new blog posts into stored notifications when the blog alarm fires and blog notifications
 * are enabled in settings. It then asks the notification service for a general notification and a
 * blog notification, and builds and posts whichever is present. After that it reschedules the
 * notification and days-left alarms on the main thread and writes a log line. Toasts mark the
 * start and end when logging is on.
 */
using Android.Appwidget;
using Android.Content;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Shared.Interfaces;
using Shared.Models;
using Shared.Notifications.DWorldNotifications.BlogNews;
using Shared.Services;
using SharedAndroid.Services;
using System;
using Xamarin.Essentials;

namespace SharedAndroid.BroadcastReceivers
{
    [BroadcastReceiver]
    public class AlarmCreateBlogNotificationsReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (AppSettings.EnableLogging)
            {
                Toast.MakeText(context, "EXICUTING  CreateBlog ALARM!!!!!!!", ToastLength.Long).Show();
            }

            if (AppSettings.SendNewBlogPostNotifications)
            {
                // Runs ahead of the check below, so any notifications it creates already exist
                // when that check runs.
                NotificationAppService.ConvertNewBlogPostsToNotifications();

                // The return value and the out value are separate results. Either may be null, and
                // each non-null one is built and sent on its own.
                INotification baseNotification = new NotificationAppService().CheckForNotifications(out BlogPostNotificationModel blogNotification);

                if (baseNotification != null)
                {
                    Helpers.NotificationHelper.BuildAndSendNotification(baseNotification);
                }
                if (blogNotification != null)
                {
                    Helpers.NotificationHelper.BuildAndSendNotification(blogNotification);
                }
            }

            try
            {
                // Rescheduling happens on every firing, even when blog notifications are disabled,
                // and is queued to the main thread rather than run inline.
                MainThread.BeginInvokeOnMainThread(async () => { Helpers.NotificationHelper.SetNotificationAndDaysLeftAlarms(); });
            }
            catch (Exception ex)
            {
                // App Center is started inside the handler, with the per-platform keys from
                // settings, before the failure event is tracked.
                AppCenter.Start("android=" + AppSettings.AppCenterSecretAndroid +
                                      ";ios=" + AppSettings.AppCenterSecretIos,
                                      typeof(Analytics), typeof(Crashes));
                Analytics.TrackEvent("AlarmCreateBlogNotificationsReceiver FAILING WHILE SETTING ALL ALARMS");
            }

            AppSettingsService.WriteLog("@@@ Exicuting ALARM @@@ --CreateBlog-- " + DateTime.Now.ToLongTimeString());
            if (AppSettings.EnableLogging)
            {
                Toast.MakeText(context, "DONE --CreateBlog-- Received Intent! AlarmCreateBlogNotificationsReceiver!!!!!!", ToastLength.Long).Show();
            }
        }//End Onreceive
    }
}
