// Stand-ins: Plugin.FirebasePushNotification (a push service), Plugin.CurrentActivity and Xamarin.Android.Net
// (not served here). Initialize keeps the handler and creates the default channel; the phone's push hands the
// payload to the handler and to OnNotificationReceived. CrossCurrentActivity holds the activity the phone last
// started. AndroidClientHandler is .NET's own handler.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Stubs;

namespace Plugin.FirebasePushNotification
{
    public enum NotificationActionType { Default, AuthenticationRequired, Foreground, Destructive }

    public class NotificationUserAction
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public NotificationActionType Type { get; set; }
    }

    public class NotificationUserCategory
    {
        public string Category { get; set; }
        public List<NotificationUserAction> Actions { get; set; }
    }

    public class NotificationResponse
    {
        public IDictionary<string, object> Data { get; set; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) { Data = data; }
        public IDictionary<string, object> Data { get; }
    }

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public interface IPushNotificationHandler
    {
        void OnOpened(NotificationResponse response);
        void OnReceived(IDictionary<string, object> parameters);
        void OnError(string error);
    }

    public interface IFirebasePushNotification
    {
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        NotificationUserCategory[] GetUserNotificationCategories();
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current => FirebasePushNotificationManager.Instance;
    }

    public class PushNotificationDeletedReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Does nothing in this stub; the plugin's receiver handles a dismissed notification.
        /// </summary>
        public override void OnReceive(Context context, Intent intent) { }
    }

    public class PushNotificationActionReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Does nothing in this stub; the plugin's receiver handles a tapped notification action.
        /// </summary>
        public override void OnReceive(Context context, Intent intent) { }
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        internal static FirebasePushNotificationManager Instance { get; private set; } = new FirebasePushNotificationManager();
        static IPushNotificationHandler handler;

        public static string DefaultNotificationChannelId { get; set; }
        public static string DefaultNotificationChannelName { get; set; }
        public static NotificationImportance DefaultNotificationChannelImportance { get; set; }
        public static bool ShouldShowWhen { get; set; }
        public static Android.Net.Uri SoundUri { get; set; }
        public static int IconResource { get; set; }
        public static int LargeIconResource { get; set; }
        public static Type NotificationActivityType { get; set; }
        public static ActivityFlags? NotificationActivityFlags { get; set; }

        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        /// <summary>
        /// Always empty in this stub, while the plugin returns the categories registered with it.
        /// </summary>
        public NotificationUserCategory[] GetUserNotificationCategories() => new NotificationUserCategory[0];

        /// <summary>
        /// resetToken and autoRegistration are ignored in this stub; the plugin uses them to reset
        /// and register the Firebase token.
        /// </summary>
        public static void Initialize(Context context, IPushNotificationHandler pushNotificationHandler, bool resetToken,
                                      bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            handler = pushNotificationHandler;
            if (createDefaultNotificationChannel && Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                manager.CreateNotificationChannel(new NotificationChannel(DefaultNotificationChannelId, DefaultNotificationChannelName,
                                                                          DefaultNotificationChannelImportance));
            }
            PhoneState.Record("push", "initialized with " + pushNotificationHandler.GetType().Name);
        }

        /// <summary>A message arrives: the handler and the listeners get it; before Initialize, nobody does.</summary>
        public static void Deliver(IDictionary<string, object> data)
        {
            if (handler == null)
            {
                PhoneState.Record("push", "message dropped: push is not initialized");
                return;
            }
            handler.OnReceived(data);
            Instance.OnNotificationReceived?.Invoke(Instance, new FirebasePushNotificationDataEventArgs(data));
        }

        internal static void Reset()
        {
            handler = null;
            Instance = new FirebasePushNotificationManager();
            DefaultNotificationChannelId = "FirebasePushNotificationChannel";
            DefaultNotificationChannelName = "General";
            DefaultNotificationChannelImportance = NotificationImportance.Default;
            ShouldShowWhen = true;
            SoundUri = null;
            IconResource = 0;
            LargeIconResource = 0;
            NotificationActivityType = null;
            NotificationActivityFlags = null;
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Activity activity, Android.OS.Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }
            public void Init(Activity activity, Android.OS.Bundle bundle) => Activity = activity;
        }
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>
    /// Sends through .NET's managed handler in this stub, whereas Xamarin's handler uses Android's
    /// native HTTP stack.
    /// </summary>
    public class AndroidClientHandler : System.Net.Http.HttpClientHandler { }
}
