/*
 * Turns incoming Firebase push messages into blog post notifications. OnReceived reads optional
 * payload settings, builds the tap intent with the payload as extras and logs AppCenter events,
 * then stops if the post title was already viewed or delivered. Otherwise it stores a blog
 * notification through NotificationAppService and stops again during quiet hours, as judged by
 * ValidHours. If it continues, it builds and posts an Android notification with a picture or text
 * style plus any category actions, then marks the title delivered. Each of these exits ends with
 * MakeSureAlarmsAreSet, and the virtual hooks let subclasses add to the built notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Plugin.FirebasePushNotification;
using Shared.Interfaces;
using Shared.Models;
using Shared.Notifications.DWorldNotifications.BlogNews;
using Shared.Services;
using Resource = SharedAndroid.Resource;

namespace SharedAndroid.NotificationHandler
{
    /// <summary>
    /// Implements the plugin's push handler; the constants below are payload and extras key names.
    /// </summary>
    public class CustomPushNotificationHandler : IPushNotificationHandler
    {
        public const string MessageKey = "message";
        public const string DomainTag = "DefaultPushNotificationHandler";
        public const string TextKey = "text";
        public const string SubtitleKey = "subtitle";
        public const string AlertKey = "alert";
        public const string IdKey = "id";
        public const string TagKey = "tag";
        public const string ActionKey = "click_action";
        public const string CategoryKey = "category";
        public const string NotificationCategoryKey = "notification_category";
        public const string UseFullIntentKey = "use_full_intent";
        public const string OnGoingKey = "ongoing";
        public const string SilentKey = "silent";
        public const string ActionNotificationIdKey = "action_notification_id";
        public const string ActionNotificationTagKey = "action_notification_tag";
        public const string ActionIdentifierKey = "action_identifier";
        public const string ColorKey = "color";
        public const string IconKey = "icon";
        public const string LargeIconKey = "large_icon";
        public const string SoundKey = "sound";
        public const string PriorityKey = "priority";
        public const string ChannelIdKey = "channel_id";
        public const string ShowWhenKey = "show_when";

        /// <summary>
        /// Does nothing by default; subclasses may override it.
        /// </summary>
        public virtual void OnOpened(NotificationResponse response)
        {
        }

        /// <summary>
        /// As an async void method, it returns to the plugin at the first await, and exceptions
        /// thrown after that point never reach the caller. The notification is posted once the
        /// image downloads finish.
        /// </summary>
        public virtual async void OnReceived(IDictionary<string, object> parameters)
        {
            var context = Android.App.Application.Context;
            var notificationParamsModel = FirebaseNotificationService.ParseNotificationParams(parameters);

            // Defaults come from the plugin manager's static settings and are replaced below by
            // any matching payload values.
            var notifyId = 0;
            var tag = string.Empty;
            var showWhenVisible = FirebasePushNotificationManager.ShouldShowWhen;
            var soundUri = FirebasePushNotificationManager.SoundUri;
            var largeIconResource = FirebasePushNotificationManager.LargeIconResource;
            var iconResource = FirebasePushNotificationManager.IconResource;
            var chanId = FirebasePushNotificationManager.DefaultNotificationChannelId;

            // An id that can't be converted is ignored, and 0 is used.
            if (parameters.TryGetValue(IdKey, out var id))
                try
                {
                    notifyId = Convert.ToInt32(id);
                }
                catch (Exception)
                {
                }

            // Only the text true, in any letter case, enables the time display; any other value
            // disables it.
            if (parameters.TryGetValue(ShowWhenKey, out var show))
                showWhenVisible = string.Format("{0}", show).ToLower() == "true";

            if (parameters.TryGetValue(TagKey, out var Tag))
                tag = Tag.ToString();

            try
            {
                // The sound is looked up as a raw resource, retrying without the extension
                // (chime.mp3 becomes chime), and is then turned into an android.resource URI for
                // the package.
                if (parameters.TryGetValue(SoundKey, out var sound))
                {
                    var soundName = sound.ToString();
                    var soundResId = context.Resources.GetIdentifier(soundName, "raw", context.PackageName);
                    if (soundResId == 0 && soundName.IndexOf(".") != -1)
                    {
                        soundName = soundName.Substring(0, soundName.LastIndexOf('.'));
                        soundResId = context.Resources.GetIdentifier(soundName, "raw", context.PackageName);
                    }

                    soundUri = new Android.Net.Uri.Builder()
                        .Scheme("android.resource")
                        .Path(string.Format("{0}/{1}", context.PackageName, soundResId))
                        .Build();
                }
            }
            catch (Android.Content.Res.Resources.NotFoundException)
            {
            }
            catch (Exception)
            {
            }

            // With no sound set anywhere, the system default notification sound is used.
            if (soundUri == null)
                soundUri = Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification);

            try
            {
                // The icon name is tried first as a drawable, then as a mipmap. An id of 0, or one
                // with no resource name, falls back to the app's own icon.
                if (parameters.TryGetValue(IconKey, out var icon) && icon != null)
                {
                    try
                    {
                        iconResource = context.Resources.GetIdentifier(icon.ToString(), "drawable",
                            Android.App.Application.Context.PackageName);
                        if (iconResource == 0)
                            iconResource = context.Resources.GetIdentifier(string.Format("{0}", icon), "mipmap",
                                Android.App.Application.Context.PackageName);
                    }
                    catch (Android.Content.Res.Resources.NotFoundException)
                    {
                    }
                }

                if (iconResource == 0)
                    iconResource = context.ApplicationInfo.Icon;
                else if (context.Resources.GetResourceName(iconResource) == null)
                    iconResource = context.ApplicationInfo.Icon;
            }
            catch (Android.Content.Res.Resources.NotFoundException)
            {
                iconResource = context.ApplicationInfo.Icon;
            }

            try
            {
                // Same lookup for the large icon, but a failure leaves 0, which later means no
                // large icon is set.
                if (parameters.TryGetValue(LargeIconKey, out var largeIcon) && largeIcon != null)
                {
                    largeIconResource = context.Resources.GetIdentifier(string.Format("{0}", largeIcon), "drawable",
                        Android.App.Application.Context.PackageName);
                    if (largeIconResource == 0)
                        largeIconResource = context.Resources.GetIdentifier(string.Format("{0}", largeIcon), "mipmap",
                            Android.App.Application.Context.PackageName);
                }

                if (largeIconResource > 0 && context.Resources.GetResourceName(largeIconResource) == null)
                    largeIconResource = 0;
            }
            catch (Android.Content.Res.Resources.NotFoundException)
            {
                largeIconResource = 0;
            }

            //default notification action
            var intent =
                typeof(Android.App.Activity).IsAssignableFrom(FirebasePushNotificationManager.NotificationActivityType)
                    ? new Intent(Android.App.Application.Context,
                        FirebasePushNotificationManager.NotificationActivityType)
                    : FirebasePushNotificationManager.NotificationActivityType == null
                        ? context.PackageManager.GetLaunchIntentForPackage(context.PackageName)
                        : new Intent(Android.App.Application.Context,
                            FirebasePushNotificationManager.NotificationActivityType);

            // The fixed title and id entries go in first, so a payload key with the same name
            // replaces them when the payload is copied below.
            var extras = new Bundle();

            //this one is being used when blog notifications is being triggered from the viewed blog posts bundle
            extras.PutString("renderNotificationName", notificationParamsModel.Title);
            extras.PutString("NotificationTag", notificationParamsModel.Title);
            extras.PutInt("NotificationId", 3);

            // Every payload value is stored as a string, so each value must be non-null.
            foreach (var param in parameters) extras.PutString(param.Key, param.Value.ToString());

            if (extras != null)
            {
                // The id and tag match those passed to Notify, so receivers of these extras can
                // refer to the posted notification.
                extras.PutInt(ActionNotificationIdKey, notifyId);
                extras.PutString(ActionNotificationTagKey, tag);
                intent.PutExtras(extras);
            }

            // The intent built above opens NotificationActivityType when one is set, or the app's
            // launch activity otherwise; the optional flags then apply to it.
            if (FirebasePushNotificationManager.NotificationActivityFlags.HasValue)
                intent.SetFlags(FirebasePushNotificationManager.NotificationActivityFlags.Value);

            //make sure each pending intent is unique via a random request code, 
            //otherwise the extras data can be overridden by the next notification on pending intents with the same request id 
            var requestCode = new Java.Util.Random().NextInt();
            // Immutable means the extras can't be changed by whoever fires the intent.
            var pendingIntent = PendingIntent.GetActivity(context, requestCode, intent,
                PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

            // A channel_id in the payload overrides the default channel.
            if (parameters.TryGetValue(ChannelIdKey, out var channel) && channel != null)
                chanId = string.Format("{0}", channel);

            // AppCenter is started with the Android and iOS secrets from AppSettings before each
            // group of events is tracked.
            Microsoft.AppCenter.AppCenter.Start(
                "android=" + AppSettings.AppCenterSecretAndroid + ";" +
                "ios=" + AppSettings.AppCenterSecretIos,
                typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));

            var analyticDic = new Dictionary<string, string> { { "Just Received From FIREBASE", "Received" } };

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("FBN " + notificationParamsModel.Title,
                analyticDic);


            Microsoft.AppCenter.AppCenter.Start(
                "android=" + AppSettings.AppCenterSecretAndroid + ";" +
                "ios=" + AppSettings.AppCenterSecretIos,
                typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            analyticDic = new Dictionary<string, string>
            {
                { "Days Left", AppSettings.GetEstimatedDaysLeftForAnalytics() },
                { "Hour Of Day", DateTime.Now.Hour.ToString() }
            };

            // The day of year is part of the event name, so day 45 gives a separate event named
            // Est Hour And Days Left On News Push 45.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Est Hour And Days Left On News Push " +
                                                               DateTime.Now.DayOfYear.ToString(), analyticDic);

            // Deduplication is by title: a title in the viewed list, or one already marked
            // delivered, posts nothing and only refreshes the alarms.
            if (RssService.ViewedBlogTitles.Contains(notificationParamsModel.Title) ||
                NotificationAppService.GetNotificationDelivered(notificationParamsModel.Title))
            {
                analyticDic = new Dictionary<string, string>
                    { { "Processing FIREBASE", "Alredy Viewed Or Already Sent" } };
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("FBN " + notificationParamsModel.Title,
                    analyticDic);
                MakeSureAlarmsAreSet();
                return;
            }

            // The description keeps at most the first 100 characters of the body and appends Tap
            // To Read More. A null body leaves only that suffix, since Format prints null as
            // empty. The picture is downloaded only when a URL is present.
            var blogPostNotificationModel = new BlogPostNotificationModel
            {
                NameId = notificationParamsModel.Title,
                Name = notificationParamsModel.Title,
                MessageTitle = notificationParamsModel.Title,
                MessageDescription = string.Format("{0}{1}",
                    notificationParamsModel.Body?.Substring(0,
                        System.Math.Min(notificationParamsModel.Body.Length, 100)), "...Tap To Read More"),
                NotificationType = Shared.Enums.NotificationTypeEnum.Recurring,
                NotificationOwner = Shared.Enums.NotificationOwnerEnum.CarRecurring,
                PostImageByteArray =
                    notificationParamsModel.BigPictureUrl != null
                        ? await RssService.DownloadImageAsync(notificationParamsModel.BigPictureUrl)
                        : null,
                PublishDate = DateTime.Today.Date,
                PostUrl = notificationParamsModel.PostUrl
            };

            // The notification is stored before the quiet-hours check, so it exists even when
            // nothing is shown now.
            await NotificationAppService.CreateBlogNotification(blogPostNotificationModel);

            // During quiet hours the method ends here, with the notification stored but not
            // posted.
            if (!ValidHours())
            {
                analyticDic = new Dictionary<string, string>
                {
                    { "Processing FIREBASE", "Created Notification For Later FIREBASE" },
                    {
                        "Processing FIREBASE Not ValidHours",
                        "DateTime.Now.Hour - " + DateTime.Now.Hour + " Start - " +
                        AppSettings.NoNotifyStart.Hours + " Finish - " + AppSettings.NoNotifyFinish.Hours
                    }
                };
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("FBN " + notificationParamsModel.Title,
                    analyticDic);
                MakeSureAlarmsAreSet();
                return;
            }

            analyticDic = new Dictionary<string, string>
                { { "Processing FIREBASE", "Sending Notification Now CUSTOMPUSH" } };
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("FBN " + notificationParamsModel.Title,
                analyticDic);


            // The small icon is the fixed notification_icon drawable.
            var notificationBuilder = new NotificationCompat.Builder(context, chanId)
                .SetSmallIcon(Resource.Drawable.notification_icon)
                .SetContentTitle(notificationParamsModel.Title)
                .SetContentText(notificationParamsModel.Body)
                .SetAutoCancel(true)
                .SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis())
                .SetContentIntent(pendingIntent);

            // SetShowWhen needs API 17 or later.
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.JellyBeanMr1)
                notificationBuilder.SetShowWhen(showWhenVisible);

            if (largeIconResource > 0)
            {
                var largeIconBitmap = Android.Graphics.BitmapFactory.DecodeResource(context.Resources,
                    largeIconResource);
                notificationBuilder.SetLargeIcon(largeIconBitmap);
            }

            //make sure each delete intent is unique via the requestCode, 
            //otherwise the extras data can be overridden by the next notification
            var deleteIntent = new Intent(context, typeof(PushNotificationDeletedReceiver));
            // The delete intent carries the same extras and request code. Activity and broadcast
            // PendingIntents are matched separately, and CancelCurrent replaces any earlier
            // broadcast with this code.
            deleteIntent.PutExtras(extras);
            var pendingDeleteIntent = PendingIntent.GetBroadcast(context, requestCode, deleteIntent,
                PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);
            notificationBuilder.SetDeleteIntent(pendingDeleteIntent);

            // From Android O on, priority, vibration and sound belong to the notification channel,
            // so they are set here only on older versions.
            if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.O)
            {
                notificationBuilder.SetPriority((int)NotificationPriority.Max);
                // The pattern alternates wait and vibrate times in milliseconds: wait 1 s, vibrate
                // 1 s, wait 1 s, vibrate 1 s, wait 1 s.
                notificationBuilder.SetVibrate(new long[] { 1000, 1000, 1000, 1000, 1000 });

                try
                {
                    notificationBuilder.SetSound(soundUri);
                }
                catch (Exception ex)
                {
                }
            }

            // Localized strings are applied after the plain title and body are set, so a resolved
            // resource string replaces them.
            ResolveLocalizedParameters(notificationBuilder, parameters);

            notificationBuilder.SetColor((int)Android.Graphics.Color.Blue);

            byte[] imageArray = null;

            try
            {
                // A failed download is logged, and the notification falls back to the big-text
                // style.
                imageArray = await RssService.DownloadImageAsync(notificationParamsModel.BigPictureUrl);
            }
            catch (Exception)
            {
                analyticDic = new Dictionary<string, string>
                    { { "Processing FIREBASE", "Image Failed To Download FIREBASE" } };
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("FBN " + notificationParamsModel.Title,
                    analyticDic);
            }

            // With image bytes, the expanded view shows the picture, with the title and the body
            // as summary; otherwise it shows the full body text.
            if (imageArray != null)
            {
                var bitmapStyle = new NotificationCompat.BigPictureStyle();
                bitmapStyle.SetBigContentTitle(notificationParamsModel.Title);
                bitmapStyle.SetSummaryText(notificationParamsModel.Body);
                bitmapStyle.BigPicture(
                    Android.Graphics.BitmapFactory.DecodeByteArray(imageArray, 0, imageArray.Length));

                notificationBuilder.SetStyle(bitmapStyle);
            }
            else
            {
                var textStyle = new NotificationCompat.BigTextStyle();
                textStyle.BigText(notificationParamsModel.Body);
                notificationBuilder.SetStyle(textStyle);
            }


            //click_action takes precedence over category
            var category = string.Empty;

            if (parameters.TryGetValue(CategoryKey, out var cat))
                category = cat.ToString();

            if (parameters.TryGetValue(ActionKey, out var act))
                category = act.ToString();
            
            //only handle developer actions out of the notificaitons custom categories
            var notificationCategories =
                CrossFirebasePushNotification.Current?.GetUserNotificationCategories();
            // Actions are added only for registered categories whose name matches the payload's,
            // ignoring case, with one button per action of that category.
            if (notificationCategories != null && notificationCategories.Length > 0)
            {
                foreach (var c in notificationCategories)
                    if (c != null && c.Actions != null && c.Actions.Count > 0)
                        foreach (var a in c.Actions)
                            if (c.Category.Equals(category, StringComparison.CurrentCultureIgnoreCase))
                            {
                                Intent actionIntent = null;
                                PendingIntent pActionIntent = null;

                                // make sure each action intent is unique via the requestCode.
                                var itemRequestCode = System.Guid.NewGuid().GetHashCode();

                                // Foreground actions open the app's activity; other actions go to
                                // PushNotificationActionReceiver as a broadcast. Each branch
                                // writes its action id into the shared extras before copying them
                                // into its intent, so intents filled earlier don't get these ids.
                                if (a.Type == NotificationActionType.Foreground)
                                {
                                    actionIntent = typeof(Android.App.Activity).IsAssignableFrom(
                                        FirebasePushNotificationManager.NotificationActivityType)
                                        ? new Intent(Android.App.Application.Context,
                                            FirebasePushNotificationManager.NotificationActivityType)
                                        : FirebasePushNotificationManager.NotificationActivityType == null
                                            ? context.PackageManager.GetLaunchIntentForPackage(
                                                context.PackageName)
                                            : new Intent(Android.App.Application.Context,
                                                FirebasePushNotificationManager.NotificationActivityType);

                                    if (FirebasePushNotificationManager.NotificationActivityFlags.HasValue)
                                        actionIntent.SetFlags(
                                            FirebasePushNotificationManager.NotificationActivityFlags.Value);

                                    extras.PutString(ActionIdentifierKey, a.Id);
                                    actionIntent.PutExtras(extras);

                                    pActionIntent = PendingIntent.GetActivity(context, itemRequestCode,
                                        actionIntent,
                                        PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
                                }
                                else
                                {
                                    actionIntent = new Intent(context, typeof(PushNotificationActionReceiver));
                                    extras.PutString(ActionIdentifierKey, a.Id);
                                    actionIntent.PutExtras(extras);

                                    pActionIntent = PendingIntent.GetBroadcast(context, itemRequestCode,
                                        actionIntent,
                                        PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
                                }

                                // The action icon is looked up by name among drawables and is 0
                                // when none exists.
                                notificationBuilder.AddAction(new NotificationCompat.Action.Builder(
                                    context.Resources.GetIdentifier(a.Icon, "drawable",
                                        Android.App.Application.Context.PackageName), a.Title,
                                    pActionIntent).Build());
                            }
            }

            // Subclasses get the finished builder here, just before the notification is posted.
            OnBuildNotification(notificationBuilder, parameters);

            var notificationManager =
                (NotificationManager)context.GetSystemService(Context.NotificationService);
            // Notify replaces any shown notification with the same tag and id; pushes without an
            // id or tag all share id 0 and the empty tag.
            notificationManager.Notify(tag, notifyId, notificationBuilder.Build());

            // Marking the title delivered makes later pushes with the same title stop at the
            // duplicate check.
            NotificationAppService.SetNotificationDelivered(notificationParamsModel.Title, true);
            MakeSureAlarmsAreSet();
        }


        /// <summary>
        /// Queues the alarm setup on the main thread. The catch covers only a failure to queue it,
        /// since the work itself runs later.
        /// </summary>
        public void MakeSureAlarmsAreSet()
        {
            try
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    SharedAndroid.Helpers.NotificationHelper.SetNotificationAndDaysLeftAlarms();
                });
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.AppCenter.Start(
                    "android=" + AppSettings.AppCenterSecretAndroid + ";" +
                    "ios=" + AppSettings.AppCenterSecretIos,
                    typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(
                    "CustomPushNotificationHandler OnReceived FAILING WHILE SETTING ALL ALARMS", null);
            }
        }

        /// <summary>
        /// Returns false inside the quiet window from NoNotifyStart to NoNotifyFinish, with both
        /// ends included. When start is before end, the window lies within one day: 13:00 to 15:00
        /// blocks 14:00. Otherwise it wraps midnight: 22:00 to 07:00 allows only times strictly
        /// between 07:00 and 22:00. Equal start and end make every time invalid.
        /// </summary>
        public bool ValidHours()
        {
            TimeSpan start = AppSettings.NoNotifyStart;
            TimeSpan end = AppSettings.NoNotifyFinish;
            TimeSpan now = DateTime.Now.TimeOfDay;


            if (start < end )
            {
                return !(start <= now && now <= end);
            }
            else
            {
                return end < now && now < start;
            }
        }

        /// <summary>
        /// Replaces the title and body with Android string resources named by title_loc_key and
        /// body_loc_key, filling in the matching args. A key that doesn't resolve leaves the
        /// existing text.
        /// </summary>
        private void ResolveLocalizedParameters(NotificationCompat.Builder notificationBuilder,
            IDictionary<string, object> parameters)
        {
            string GetLocalizedString(string name, string[] arguments)
            {
                var context = notificationBuilder.MContext;
                var resources = context.Resources;
                // GetIdentifier returns 0 for an unknown name, which makes GetString throw
                // NotFoundException.
                var resourceId = resources.GetIdentifier(name, "string", context.PackageName);

                try
                {
                    // Null arguments are dropped, and the rest are passed as Java strings to fill
                    // the resource's format placeholders.
                    return resources
                        .GetString(resourceId,
                            arguments != null
                                ? arguments
                                    .Where(it => it != null)
                                    .Select(it => new Java.Lang.String(it))
                                    .Cast<Java.Lang.Object>()
                                    .ToArray()
                                : Array.Empty<Java.Lang.Object>());
                }
                catch (Java.Util.UnknownFormatConversionException)
                {
                    // A format string that the arguments can't fill gives null, so the builder's
                    // existing text is kept.
                    return null;
                }
                catch (Android.Content.Res.Resources.NotFoundException)
                {
                    // So does a name with no string resource.
                    return null;
                }
            }

            if (parameters.TryGetValue("title_loc_key", out var titleLocKeyValue))
            {
                parameters.TryGetValue("title_loc_args", out var titleLocArgsValue);
                // Args that aren't a string array become null here, which means no format
                // arguments.
                var localizedTitle = GetLocalizedString(titleLocKeyValue.ToString(), titleLocArgsValue as string[]);

                if (localizedTitle != null) notificationBuilder.SetContentTitle(localizedTitle);
            }

            if (parameters.TryGetValue("body_loc_key", out var bodyLocKeyValue))
            {
                parameters.TryGetValue("body_loc_args", out var bodyLocArgsValue);
                var localizedBody = GetLocalizedString(bodyLocKeyValue.ToString(), bodyLocArgsValue as string[]);

                if (localizedBody != null) notificationBuilder.SetContentText(localizedBody);
            }
        }

        /// <summary>
        /// Empty hook for plugin errors; subclasses may override it.
        /// </summary>
        public virtual void OnError(string error)
        {
        }

        /// <summary>
        /// Empty hook called from OnReceived with the finished builder and the raw payload.
        /// </summary>
        public virtual void OnBuildNotification(NotificationCompat.Builder notificationBuilder,
            IDictionary<string, object> parameters)
        {
        }

        /// <summary>
        /// Asks the system for this process's memory state and reports whether its importance is
        /// Foreground.
        /// </summary>
        private bool IsInForeground()
        {
            var myProcess = new Android.App.ActivityManager.RunningAppProcessInfo();
            Android.App.ActivityManager.GetMyMemoryState(myProcess);

            return myProcess.Importance == Android.App.Importance.Foreground;
        }
    }
}
