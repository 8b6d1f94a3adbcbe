// Stand-in: Android.App and AndroidX.Core of Xamarin.Android: the application and activities, PendingIntents,
// the alarm manager (keeps armed alarms), the notification manager (keeps posted notifications by tag and
// id) and the notification builder.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Stubs;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ApplicationAttribute : Attribute
    {
        public bool ResizeableActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
        public string Value { get; set; }
    }

    public class Application : Context
    {
        public Application() { }
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        /// <summary>The running app's context, set when the phone starts the app's process.</summary>
        public static Context Context { get; set; }

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        /// <summary>
        /// Only OnCreate runs here, with a null bundle as on a fresh start. Android would go on to
        /// OnStart and OnResume, which this stub never calls.
        /// </summary>
        internal void PerformCreate() => OnCreate(null);
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>The top view, laid out at the display's size.</summary>
        public Android.Views.View DecorView { get; } = new Android.Views.View(null)
        {
            Width = (int)Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width,
            Height = (int)Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height
        };
    }

    public enum Importance { Foreground = 100, Background = 400 }

    public class ActivityManager : Java.Lang.Object
    {
        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public Importance Importance { get; set; }
        }

        /// <summary>
        /// Android reads the importance from the process's real state. This stub sets Foreground
        /// whenever CrossCurrentActivity holds an activity and Background otherwise.
        /// </summary>
        public static void GetMyMemoryState(RunningAppProcessInfo info) =>
            info.Importance = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity != null ? Importance.Foreground : Importance.Background;
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000, Immutable = 0x04000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        public class CanceledException : Java.Lang.Throwable
        {
            public CanceledException() : base("PendingIntent was canceled") { }
        }

        bool forActivity;
        bool canceled;
        PendingIntentFlags flags;
        public int RequestCode { get; private set; }
        public Intent Intent { get; private set; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);

        /// <summary>
        /// One PendingIntent per kind, request code and filterEquals intent: an existing one is handed
        /// back (its extras replaced with UpdateCurrent), CancelCurrent drops it and makes a new one.
        /// </summary>
        static PendingIntent Get(bool forActivity, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // NoCreate is never checked here, so a request that matches nothing still makes and
            // registers a new PendingIntent. Android returns null in that case.
            var existing = PhoneState.PendingIntents.FirstOrDefault(p => !p.canceled && p.forActivity == forActivity
                                                                && p.RequestCode == requestCode && p.Intent.FilterEquals(intent));
            if (existing != null && flags.HasFlag(PendingIntentFlags.CancelCurrent)) existing.Cancel();
            else if (existing != null)
            {
                if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) existing.Intent.ReplaceExtras(intent.Extras);
                return existing;
            }
            var created = new PendingIntent { forActivity = forActivity, RequestCode = requestCode, Intent = new Intent(intent), flags = flags };
            PhoneState.PendingIntents.Add(created);
            return created;
        }

        public void Cancel()
        {
            canceled = true;
            PhoneState.PendingIntents.Remove(this);
        }

        /// <summary>Performs the intent as its sender would; a OneShot one works once.</summary>
        public void Send()
        {
            if (canceled) throw new CanceledException();
            if (flags.HasFlag(PendingIntentFlags.OneShot)) Cancel();
            if (forActivity) Application.Context.StartActivity(new Intent(Intent).AddFlags(ActivityFlags.NewTask));
            else Application.Context.SendBroadcast(new Intent(Intent));
        }

        public override string ToString() => (forActivity ? "activity " : "broadcast ") + Intent;
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
        readonly List<Intent> intents = new List<Intent>();

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();
        public TaskStackBuilder AddNextIntent(Intent intent) { intents.Add(intent); return this; }
        /// <summary>
        /// Only the last intent added is used, so the earlier intents form no back stack. Android
        /// would launch the whole stack of intents.
        /// </summary>
        public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags) => PendingIntent.GetActivity(Application.Context, requestCode, intents.Last(), flags);
    }

    public enum AlarmType { Rtc = 1, RtcWakeup = 0 }

    public class AlarmManager : Java.Lang.Object
    {
        public const long IntervalHour = 60 * 60 * 1000L;
        public const long IntervalHalfDay = 12 * IntervalHour;
        public const long IntervalDay = 24 * IntervalHour;

        public class Alarm
        {
            public long TriggerAtMillis { get; set; }
            public long IntervalMillis { get; set; }
            public PendingIntent Operation { get; set; }
        }

        public List<Alarm> Alarms { get; } = new List<Alarm>();

        /// <summary>Arms a repeating alarm; arming the same PendingIntent again replaces it.</summary>
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            Cancel(operation);
            // This stub ignores the alarm type and does not keep it. Android uses it to decide
            // whether the alarm wakes the device.
            Alarms.Add(new Alarm { TriggerAtMillis = triggerAtMillis, IntervalMillis = intervalMillis, Operation = operation });
            PhoneState.Record("alarm", "armed " + operation.Intent.Component?.Name + " at " + DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis).LocalDateTime.ToString("yyyy-MM-dd HH:mm"));
        }

        public void Cancel(PendingIntent operation) => Alarms.RemoveAll(a => a.Operation == operation);
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public enum NotificationPriority { Default = 0, High = 1, Max = 2 }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4, All = -1 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
    }

    public class Notification : Java.Lang.Object
    {
        public const string CategoryMessage = "msg";

        public NotificationDefaults Defaults { get; set; }
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public AndroidX.Core.App.NotificationCompat.Style Style { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public PendingIntent DeleteIntent { get; set; }
        public List<AndroidX.Core.App.NotificationCompat.Action> Actions { get; private set; } = new List<AndroidX.Core.App.NotificationCompat.Action>();
        public bool AutoCancel { get; set; }
        public int Color { get; set; }
        public int SmallIcon { get; set; }
        public string Category { get; set; }

        internal Notification Copy()
        {
            var copy = (Notification)MemberwiseClone();
            copy.Actions = new List<AndroidX.Core.App.NotificationCompat.Action>(Actions);
            return copy;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
        /// <summary>Posted notifications by (tag, id); a null tag is kept as "".</summary>
        public Dictionary<(string Tag, int Id), Notification> Posted { get; } = new Dictionary<(string, int), Notification>();

        /// <summary>Creating a channel that exists changes nothing.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // When the id already exists, Android updates the stored channel's name and
            // description from the new one. This stub keeps the old channel as it was.
            if (!Channels.ContainsKey(channel.Id)) Channels[channel.Id] = channel;
        }

        /// <summary>Posts or replaces; from API 26 one whose channel was never created is dropped.</summary>
        public void Notify(string tag, int id, Notification notification)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && (notification.ChannelId == null || !Channels.ContainsKey(notification.ChannelId)))
            {
                PhoneState.Record("notification", "dropped \"" + notification.Title + "\": no channel " + notification.ChannelId);
                return;
            }
            Posted[(tag ?? "", id)] = notification;
            PhoneState.Record("notification", "posted [" + tag + "] \"" + notification.Title + "\" on " + notification.ChannelId);
        }

        public void Cancel(string tag, int id)
        {
            if (Posted.Remove((tag ?? "", id))) PhoneState.Record("notification", "cancelled [" + tag + "]");
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>Granted where the manifest asks for the permission.</summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
            PhoneState.Permissions.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }
}

namespace AndroidX.Core.App
{
    using Android.App;

    public static class ActivityCompat
    {
        /// <summary>
        /// This stub only records the request. Android shows a dialog and reports the user's answer
        /// to the activity, while here no dialog appears, no result comes back and the granted set
        /// stays the same.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            PhoneState.Record("permission", "requested " + string.Join(", ", permissions));
    }

    public class NotificationCompat
    {
        public const int VisibilityPublic = 1;
        public const int PriorityMax = 2;

        public abstract class Style : Java.Lang.Object { }

        public class BigTextStyle : Style
        {
            public string Text { get; private set; }
            public BigTextStyle BigText(string text) { Text = text; return this; }
            public override string ToString() => "big text \"" + Text + "\"";
        }

        public class BigPictureStyle : Style
        {
            public string Title { get; private set; }
            public string Summary { get; private set; }
            public Android.Graphics.Bitmap Picture { get; private set; }
            public BigPictureStyle SetBigContentTitle(string title) { Title = title; return this; }
            public BigPictureStyle SetSummaryText(string summary) { Summary = summary; return this; }
            public BigPictureStyle BigPicture(Android.Graphics.Bitmap picture) { Picture = picture; return this; }
            public override string ToString() => "big picture " + (Picture == null ? "(none)" : Picture.Width + "x" + Picture.Height) + " \"" + Summary + "\"";
        }

        public class Action : Java.Lang.Object
        {
            public int Icon { get; private set; }
            public string Title { get; private set; }
            public PendingIntent Intent { get; private set; }

            public class Builder
            {
                readonly Action action;
                public Builder(int icon, string title, PendingIntent intent) { action = new Action { Icon = icon, Title = title, Intent = intent }; }
                public Action Build() => action;
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();
            public Context MContext { get; }

            public Builder(Context context, string channelId)
            {
                MContext = context;
                notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetStyle(Style style) { notification.Style = style; return this; }
            /// <summary>
            /// This stub ignores the visibility, while Android stores it on the built notification.
            /// </summary>
            public Builder SetVisibility(int visibility) => this;
            public Builder SetCategory(string category) { notification.Category = category; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetDeleteIntent(PendingIntent intent) { notification.DeleteIntent = intent; return this; }
            public Builder SetColor(int argb) { notification.Color = argb; return this; }
            public Builder AddAction(Action action) { notification.Actions.Add(action); return this; }
            public Builder SetChannelId(string channelId) { notification.ChannelId = channelId; return this; }
            /// <summary>
            /// This setter and the five below it ignore their values here, so priority, time, large
            /// icon, vibration pattern and sound never reach the notification as they would on
            /// Android.
            /// </summary>
            public Builder SetPriority(int priority) => this;
            public Builder SetWhen(long when) => this;
            public Builder SetShowWhen(bool show) => this;
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;

            /// <summary>A copy of what was set, so later builder calls do not reach a posted notification.</summary>
            public Notification Build()
            {
                return notification.Copy();
            }
        }
    }
}
