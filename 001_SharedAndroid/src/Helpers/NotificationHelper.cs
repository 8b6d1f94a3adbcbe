/*
 * Builds and posts Android local notifications from shared notification models, shows a styled
 * custom toast, and resets the delivered and snooze state kept by NotificationAppService. Each
 * send builds a NotificationCompat notification whose NameId serves as channel id, tray tag and
 * intent category, and whose id is the numeric notification type; it then marks the notification
 * delivered and tracks an analytics event. The general overload adds a snooze action whose
 * broadcast intent comes from BuildRemindMeLaterIntent, while the blog overload may show a decoded
 * image instead. The instance methods at the end forward to the static ones so the class can be
 * resolved as INotificationHelper through the Xamarin.Forms dependency attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using Shared;
using Shared.Interfaces;
using Shared.Models;
using Shared.Notifications;
using Shared.Notifications.DWorldNotifications.BlogNews;
using Shared.Services;
using SharedAndroid.BroadcastReceivers;
using SharedAndroid.Services;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using Task = System.Threading.Tasks.Task;

[assembly: Xamarin.Forms.Dependency(typeof(SharedAndroid.Helpers.NotificationHelper))]
namespace SharedAndroid.Helpers
{

    /// <summary>
    /// Responsible for building and sending Singular and Bulk notifications and Formatted Toast messages
    /// for the Android Platform. The Base class which is called by all local notification requests
    /// </summary>
    public class NotificationHelper : FormsAppCompatActivity, INotificationHelper
    {
        /// <summary>
        /// Uses a new AlarmServiceAndroid on each call and keeps no reference to it; the four alarm
        /// setters run in the order shown.
        /// </summary>
        public static void SetNotificationAndDaysLeftAlarms()
        {
            AlarmServiceAndroid alarmService = new AlarmServiceAndroid();

            alarmService.SetAlarmRecalcAndSetDaysLeftStringAtMidnight();
            alarmService.SetNotificationsAlarm();
            alarmService.SetSlideshowAlarm();
            alarmService.SetAlarmCreateBlogNotifications();
        }

        /// <summary>
        /// Sends the first notification with the given NameId through the INotification overload,
        /// without checking whether it was already delivered.
        /// </summary>
        public static void DebugBuildAndSendNotification(string nameId)
        {
            // A NameId that no notification has sends nothing.
            var nameIdNotification = NotificationAppService.GetNotificationList().Where(n => n.NameId == nameId).FirstOrDefault();
            if (nameIdNotification != null) BuildAndSendNotification(nameIdNotification);
        }

        /// <summary>
        /// Posts one notification built from the model and records it as delivered. The numeric
        /// NotificationType becomes the notification id and request code. Together, the NameId tag
        /// and that id decide which tray entry a later send replaces. Example: two sends with the
        /// same NameId and type replace one entry, while different NameIds of the same type show
        /// side by side.
        /// </summary>
        public static void BuildAndSendNotification(INotification notification)
        {
            var builder = new NotificationCompat.Builder(Android.App.Application.Context, notification.NameId);


            builder.SetSmallIcon(Resource.Drawable.notification_icon);
            builder.SetAutoCancel(true);

            NotificationCompat.BigTextStyle bigStyle = new NotificationCompat.BigTextStyle();

            builder.SetContentTitle(notification.MessageTitle);


            // The description is given only to the big-text style; no separate content text is set
            // on the builder.
            bigStyle.BigText(notification.MessageDescription);

            builder.SetStyle(bigStyle);
            builder.SetVisibility(NotificationCompat.VisibilityPublic);
            builder.SetCategory(Notification.CategoryMessage);
            var notificationManager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;

            int notificationId = (int)notification.NotificationType;

            var context = global::Android.App.Application.Context;
            var packageManager = context.PackageManager;
            var resultIntent = packageManager.GetLaunchIntentForPackage(context.PackageName);

            // The launch intent carries the NameId under two keys plus the id, so whatever handles
            // the launch can read which notification was tapped.
            resultIntent.PutExtra("renderNotificationName", notification.NameId);
            resultIntent.PutExtra("NotificationTag", notification.NameId);
            resultIntent.PutExtra("NotificationId", notificationId);
            // Intent.filterEquals ignores extras, so the NameId as category keeps two notifications
            // of the same type from sharing the first one's PendingIntent and extras.
            resultIntent.AddCategory(notification.NameId);

            TaskStackBuilder stackBuilder = TaskStackBuilder.Create(Application.Context);
            stackBuilder.AddNextIntent(resultIntent);
            PendingIntentFlags flags = PendingIntentFlags.Immutable | PendingIntentFlags.OneShot;
            // The request code is the notification id, and the category above gives each
            // notification its own PendingIntent. Because of OneShot, the tap and the More Info
            // action share an intent that fires only once.
            PendingIntent resultPendingIntent = stackBuilder.GetPendingIntent(notificationId, flags);

            builder.SetContentIntent(resultPendingIntent);

            // The accent color is one of two fixed values, chosen by
            // AppSettings.IsChristmasCountdown.
            if (AppSettings.IsChristmasCountdown)
            {
                builder.SetColor(Color.ParseColor("#00873E"));
            }
            else
            {
                builder.SetColor(Color.ParseColor("#05A9C7"));
            }

            // The snooze action asks for 2 hours. Its broadcast intent is separate from the tap
            // intent, so using it does not consume the OneShot launch intent.
            var action1Builder = new NotificationCompat.Action.Builder(Resource.Drawable.notification_icon, "Suspend 2 Hours", BuildRemindMeLaterIntent(notification.NameId, notificationId,2));
            var action1 = action1Builder.Build();
            var action2Builder = new NotificationCompat.Action.Builder(Resource.Drawable.notification_icon, "More Info", resultPendingIntent);
            var action2 = action2Builder.Build();

            builder.AddAction(action1);
            builder.AddAction(action2);

            builder.SetChannelId(notification.NameId);

            var localNotification = builder.Build();
            // The defaults are OR'd into the notification that is already built, adding default
            // sound, vibration and lights to it.
            localNotification.Defaults |= NotificationDefaults.All;


            // On API 26 and later the channel is created before Notify, because a notification
            // posted to a channel that does not exist is not shown. Creating a channel whose id
            // already exists keeps that channel's existing importance.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                builder.SetPriority(NotificationCompat.PriorityMax);
                // Set the notification channel (Required for all APIs 26 and above)
                var channel = new NotificationChannel(notification.NameId, notification.NameId,
                    NotificationImportance.High);
                notificationManager.CreateNotificationChannel(channel);
            }

            // Cancel or replace calls must use this same tag and id pair to reach this tray entry.
            notificationManager.Notify(notification.NameId, notificationId, localNotification);

            // Delivered is set only after Notify returns, so an exception while building leaves
            // the notification marked as undelivered.
            NotificationAppService.SetNotificationDelivered(notification.NameId, true);
            // Only the passed object's NotificationRemindMeLater is cleared; no
            // NotificationAppService call is made for it here.
            notification.NotificationRemindMeLater = null;

            // App Center is started on each send, before the event is tracked with the NameId as
            // its property.
            AppCenter.Start("android=" + AppSettings.AppCenterSecretAndroid + ";" +
                            "ios=" + AppSettings.AppCenterSecretIos,
                            typeof(Analytics), typeof(Crashes));

            Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { "Notification Sent", notification.NameId}
                };
            Analytics.TrackEvent("Notifications", properties);

        }

        /// <summary>
        /// Sends a blog post notification the same way as the general overload, but without the
        /// snooze action. If image bytes are present, they are decoded and shown with
        /// BigPictureStyle, with the description as summary text. Otherwise the description is
        /// shown as big text.
        /// </summary>
        public static void BuildAndSendNotification(BlogPostNotificationModel blogNotification)
        {
            var builder = new NotificationCompat.Builder(Android.App.Application.Context, blogNotification.NameId);

            builder.SetSmallIcon(Resource.Drawable.notification_icon);
            builder.SetAutoCancel(true);

             builder.SetContentTitle(blogNotification.MessageTitle);

            if (blogNotification.PostImageByteArray != null)
            {
                NotificationCompat.BigPictureStyle bigStyle = new NotificationCompat.BigPictureStyle();

                bigStyle.SetBigContentTitle(blogNotification.MessageTitle);
                bigStyle.SetSummaryText(blogNotification.MessageDescription);
                // DecodeByteArray returns null when the bytes are not a decodable image. A
                // non-null but empty array also takes this branch.
                bigStyle.BigPicture(BitmapFactory.DecodeByteArray(blogNotification.PostImageByteArray, 0, blogNotification.PostImageByteArray.Length));

                builder.SetStyle(bigStyle);
            }
            else //no image
            {
                NotificationCompat.BigTextStyle bigStyle = new NotificationCompat.BigTextStyle();
                bigStyle.BigText(blogNotification.MessageDescription);
                builder.SetStyle(bigStyle);
            }

            builder.SetVisibility(NotificationCompat.VisibilityPublic);
            builder.SetCategory(Notification.CategoryMessage);
            var notificationManager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;

            int notificationId = (int)blogNotification.NotificationType;

            var context = global::Android.App.Application.Context;
            var packageManager = context.PackageManager;
            var resultIntent = packageManager.GetLaunchIntentForPackage(context.PackageName);

            resultIntent.PutExtra("renderNotificationName", blogNotification.NameId);
            resultIntent.PutExtra("NotificationTag", blogNotification.NameId);
            resultIntent.PutExtra("NotificationId", notificationId);
            resultIntent.AddCategory(blogNotification.NameId);

            TaskStackBuilder stackBuilder = TaskStackBuilder.Create(Application.Context);
            stackBuilder.AddNextIntent(resultIntent);
            PendingIntentFlags flags = PendingIntentFlags.Immutable | PendingIntentFlags.OneShot;
            // All blog posts share one notification type, so they share this request code and id.
            // The NameId tag keeps separate posts apart in the tray, and the NameId category gives
            // each its own PendingIntent.
            PendingIntent resultPendingIntent = stackBuilder.GetPendingIntent(notificationId, flags);

            builder.SetContentIntent(resultPendingIntent);

            if (AppSettings.IsChristmasCountdown)
            {
                builder.SetColor(Color.ParseColor("#00873E"));
            }
            else
            {
                builder.SetColor(Color.ParseColor("#05A9C7"));
            }

            var action2Builder = new NotificationCompat.Action.Builder(Resource.Drawable.notification_icon, "More Info", resultPendingIntent);
            var action2 = action2Builder.Build();

            builder.AddAction(action2);

            builder.SetChannelId(blogNotification.NameId);

            var localNotification = builder.Build();
            localNotification.Defaults |= NotificationDefaults.All;


            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                builder.SetPriority(NotificationCompat.PriorityMax);
                // Set the notification channel (Required for all APIs 26 and above)
                var channel = new NotificationChannel(blogNotification.NameId, blogNotification.NameId,
                    NotificationImportance.High);
                notificationManager.CreateNotificationChannel(channel);
            }

            notificationManager.Notify(blogNotification.NameId, notificationId, localNotification);

            NotificationAppService.SetNotificationDelivered(blogNotification.NameId, true);

            AppCenter.Start("android=" + AppSettings.AppCenterSecretAndroid + ";" +
                            "ios=" + AppSettings.AppCenterSecretIos,
                            typeof(Analytics), typeof(Crashes));

            Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                        { "Notification Sent", blogNotification.NameId}
                    };
            Analytics.TrackEvent("Notifications", properties);

            Dictionary<string, string> blogProperties = new Dictionary<string, string>
                    {
                        { "Processing FIREBASE", "Sending Notification Now NOTIFICATIONHELPER"}
                    };
            // A second event, named by the prefix plus the NameId, is tracked for blog sends only.
            Analytics.TrackEvent("FBN " + blogNotification.NameId, blogProperties);
        }

        /// <summary>
        /// Builds the broadcast PendingIntent for the snooze action, which
        /// NotificationActionReceiver handles using the tag, id and hours passed as extras.
        /// </summary>
        public static PendingIntent BuildRemindMeLaterIntent(string notificationNameId, int notificationId, int hoursToPostpone)
        {
            Intent snoozeIntent = new Intent(Application.Context, typeof(NotificationActionReceiver));

            snoozeIntent.PutExtra("NotificationTag", notificationNameId);
            snoozeIntent.PutExtra("NotificationId", notificationId);
            snoozeIntent.PutExtra("HoursToPostpone", hoursToPostpone);

            // The request code below is always 1, so this category is what keeps the intents
            // apart. For NameId "Name", id 3 and 2 hours it is "Name|3|2", and only an identical
            // triple maps to the same PendingIntent.
            snoozeIntent.AddCategory(notificationNameId + "|" + notificationId + "|" + hoursToPostpone);
            // Immutable keeps the extras fixed, and OneShot lets each snooze intent fire once.
            PendingIntentFlags flags = PendingIntentFlags.Immutable | PendingIntentFlags.OneShot;
            return PendingIntent.GetBroadcast(Application.Context, 1, snoozeIntent, flags);
        }

        /// <summary>
        /// Shows a long, centered toast using the NotificationToast layout, with its toast_text
        /// view styled in code.
        /// </summary>
        public static void CreateFormattedToast(string toastMessage)
        {

            View view = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService).JavaCast<LayoutInflater>().Inflate(Resource.Layout.NotificationToast, null);
            
            TextView text = view.FindViewById<TextView>(Resource.Id.toast_text);
            text.SetText(toastMessage, TextView.BufferType.Normal);
            text.TextAlignment = TextAlignment.Center;
            text.Gravity = GravityFlags.Center;
            text.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
            text.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
            text.SetTextColor(Color.White);
            // ParseColor throws IllegalArgumentException if the theme setting is not a color
            // string it accepts, such as #RRGGBB, and the toast is then not shown.
            text.SetBackgroundColor(Color.ParseColor(AppSettings.AppliedThemeCardHexNumber));

            var toast = new Toast(Android.App.Application.Context)
            {
                Duration = ToastLength.Long,
                View = view
            };
            // Center with FillHorizontal stretches the toast across the screen width at the
            // vertical center, with zero offsets.
            toast.SetGravity(GravityFlags.Center | GravityFlags.FillHorizontal,0,0);
            toast.Show();


        }

        /// <summary>
        /// Resets the delivered flag and clears the snooze time for every notification except blog
        /// post, expiration and minor slideshow types. For example, an already delivered blog post
        /// stays delivered, while any other delivered type becomes undelivered.
        /// </summary>
        public static async void ResetNotifications()
        {
            foreach (var notification in NotificationAppService.GetNotificationList())
            {

                if (notification.NotificationType != Shared.Enums.NotificationTypeEnum.BlogPostNotification
                        && notification.NotificationType != Shared.Enums.NotificationTypeEnum.ExpirationNotification
                            && notification.NotificationType != Shared.Enums.NotificationTypeEnum.MinorSlideshowNotification)
                {
                    NotificationAppService.SetNotificationDelivered(notification.NameId, false);
                    NotificationAppService.SetNotificationRemindMeLater(notification.NameId,
                                   null);
                }
            }

        }

        /// <summary>
        /// Sets all Notifications to Delivered = false
        /// </summary>
        public static void DebugResetAllNotifications()
        {
            // Unlike ResetNotifications, no type is skipped here, and snooze times are cleared as
            // well.
            foreach (var notification in NotificationAppService.GetNotificationList())
            {

                NotificationAppService.SetNotificationDelivered(notification.NameId, false);
                NotificationAppService.SetNotificationRemindMeLater(notification.NameId,
                                   null);
            }
        }

        #region Dependency Service Methods
        /// <summary>
        /// These instance members only forward to the static methods, which other Android code can
        /// call without an instance.
        /// </summary>
        public void SetNotificationAndDaysLeftAlarmsDependency()
        {
            SetNotificationAndDaysLeftAlarms();
        }

        public void DebugBuildAndSendNotificationDependency(string nameId)
        {
            DebugBuildAndSendNotification(nameId);
        }

        public void BuildAndSendNotificationDependency(NotificationBase nameId)
        {
            // The cast sends the argument to the INotification overload. It throws
            // InvalidCastException at run time if the object does not implement INotification.
            BuildAndSendNotification((INotification)nameId);
        }

        public void BuildAndSendNotificationDependency(BlogPostNotificationModel nameId)
        {
            BuildAndSendNotification(nameId);
        }

        public void CreateFormattedToastDependency(string toastMessage)
        {
            CreateFormattedToast(toastMessage);
        }

        /// <summary>
        /// Members for iOS-only behavior have empty bodies on Android.
        /// </summary>
        public void RemoveAllPendingNotificationRequestsDependency()
        {
        }

        public void DebugResetAllNotificationsDependency()
        {
            DebugResetAllNotifications();
        }

        public void ResetNotificationsDependency()
        {
            ResetNotifications();
        }

        public void IOSGetPendingNotificationRequestsAsyncDependency()
        {
        }

        public void IOSRemovePendingAndDeliveredNotificationRequestsDependency(string notificationId)
        {
        }

        public void IOSRemovePendingAndDeliveredNotificationRequestsDependency(string[] notificationIds)
        {
        }

        public void IOSRemoveAllPendingNotificationRequestsDependency()
        {
        }

        public void GetNotificationPermissionsDependency()
        {

        }
        /// <summary>
        /// Always returns true on Android.
        /// </summary>
        public bool IOSNotificationPermissionsIsGrantedDependency()
        {
            return true;
        }
        #endregion
    }
}
