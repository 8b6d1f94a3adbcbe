/*
 * Sets up push notifications when the Android process starts, but only for one specific package
 * name. On API 26 and later it first sets the default notification channel's id, name and
 * importance. It then initializes the push manager with a custom handler and attaches a callback
 * for received notifications.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Plugin.FirebasePushNotification;
using System;

namespace SharedAndroid
{
    //ResizeableActivity tag tells whether the app is resizeable
    [Application(ResizeableActivity = false)]
    public class MainApplication : Application
    {
        /// <summary>
        /// Xamarin.Android needs this constructor so the runtime can build the managed wrapper for
        /// the Java application object.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
            : base(handle, transer)
        {

        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Any other package name skips all push setup, so those builds register no
            // notification handling.
            if (Android.App.Application.Context.PackageName == "privatra.development.DisneyCountdown")
            {
                // Notification channels exist only from API 26, so the channel defaults are set
                // only there, and before Initialize is called.
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    FirebasePushNotificationManager.DefaultNotificationChannelId = "FirbasePushNotificationChannel";
                    FirebasePushNotificationManager.DefaultNotificationChannelName = "Disney News";
                    FirebasePushNotificationManager.DefaultNotificationChannelImportance = NotificationImportance.Max;
                }

                // autoRegistration: true makes the manager register for push during startup, with
                // no separate registration call.
                FirebasePushNotificationManager.Initialize(this, new NotificationHandler.CustomPushNotificationHandler(), false, autoRegistration: true);

                //Handle notification when app is closed here
                CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) => 
                {
                };
            }
            
        }
    }
}
