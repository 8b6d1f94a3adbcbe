/*
 * Refreshes the app's vertical and horizontal Android home screen widgets from AppSettings and is
 * registered with the Xamarin.Forms dependency service as an IUpdateWidget implementation.
 * UpdateAllWidgetsAsync picks the background once: either a photo decoded from the device and
 * resized, or a drawable resource found by name through reflection. It then builds RemoteViews for
 * every placed widget of each kind, with a click intent, the countdown text, the theme colour and
 * that background. UpdateDaysLeft, UpdateBackgroundPicture and UpdateWidgetColor all schedule this
 * same full refresh on the main thread. The class also reports whether any widget is placed, opens
 * the store listing, asks the launcher to pin a chosen widget and shows toasts.
 */
using System;
using System.Threading.Tasks;
using Android.Widget;
using Android.Appwidget;
using Android.Content;
using Android.App;
using Android.Graphics;
using SharedAndroid.Widgets;
using SharedAndroid.Helpers;
using Shared.Interfaces;
using Exception = System.Exception;
using Shared.Models;
using Shared.Images;
using Environment = Android.OS.Environment;
using Shared.Enums;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Xamarin.Forms;
using SharedAndroid.BroadcastReceivers;
using System.Collections.Generic;
using Shared.Services;
using System.Linq;
using SharedAndroid.Services;
using SharedAndroid.DependencyServices;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(SharedAndroid.Services.UpdateWidgetServiceAndroid))]
namespace SharedAndroid.Services
{
    /// <summary>
    /// No activity lifecycle member is used. Every Android call goes through
    /// Android.App.Application.Context, and the dependency service creates instances through the
    /// parameterless constructor.
    /// </summary>
    public class UpdateWidgetServiceAndroid : FormsAppCompatActivity, IUpdateWidget
    {
        /// <summary>
        /// Action name given to every widget click intent built in UpdateAllWidgetsAsync.
        /// </summary>
        private static string _widgetClicked = "WidgetClicked";

        public UpdateWidgetServiceAndroid()
        {
        }

        /// <summary>
        /// The background is resolved once before the loops, so every widget of both kinds gets the
        /// same image. Each widget receives a complete RemoteViews that replaces what it showed
        /// before. An exception anywhere stops the remaining updates and is reported to AppCenter
        /// Crashes instead of reaching the caller.
        /// </summary>
        public async Task UpdateAllWidgetsAsync()
        {
            try
            {
                AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(Android.App.Application.Context);
                bool isUserDevicePhoto = false;

                // Any selected image containing "UDCUserPhotos" is treated as a file path to
                // decode; any other value is taken as the name of a bundled drawable.
                if (AppSettings.SelectedImage.Contains("UDCUserPhotos"))
                {
                    isUserDevicePhoto = true;
                }

                // The user's photo is decoded asynchronously.
                Bitmap widgetImageBitmap = null;
                // Stays 0 for a device photo, where only the bitmap is used.
                int imageResourceId = 0;

                if (isUserDevicePhoto)
                {
                    // Decoded once here and reused for every widget in both loops.
                    widgetImageBitmap = await BitmapFactory.DecodeFileAsync(AppSettings.SelectedImage);

                    // Scale the image to fill the widget.
                    double widgetWidth = DeviceDisplay.MainDisplayInfo.Width;
                    // The target is the main display's size in pixels, for example 1080 by 2340,
                    // not each widget's bounds. The values are converted to int before
                    // ResizeBitmapKeepAspect receives them.
                    double widgetHeight = DeviceDisplay.MainDisplayInfo.Height;

                    MediaService mediaService = new MediaService();
                    widgetImageBitmap = mediaService.ResizeBitmapKeepAspect(widgetImageBitmap,
                                                                            Convert.ToInt32(widgetWidth),
                                                                            Convert.ToInt32(widgetHeight));
                }
                else
                {
                    // A name that is not in MasterPhotos.AppPhotos is replaced in AppSettings with
                    // the default image name, so later calls start from that value.
                    if (!MasterPhotos.AppPhotos.Contains(AppSettings.SelectedImage))
                    {
                        AppSettings.SelectedImage = MasterPhotos.GetCurrentAppDefaltImage();
                    }

                    try
                    {
                        Type resourceFinder = typeof(Resource.Drawable);
                        // Resource.Drawable holds one int field per drawable, so the image name is
                        // looked up by reflection. A missing field makes GetValue yield null, and
                        // the int cast then throws, which sends control to the fallback below.
                        imageResourceId = (int)resourceFinder.GetField(AppSettings.SelectedImage)?.GetValue(null);
                    }
                    catch (Exception)
                    {
                        Type resourceFinder = typeof(Resource.Drawable);
                        // The fallback repeats the lookup with the default image name. If that
                        // also fails, the exception reaches the outer catch and no widget is
                        // updated.
                        imageResourceId = (int)resourceFinder.GetField(MasterPhotos.GetCurrentAppDefaltImage())?.GetValue(null);
                    }
                }

// Vertical - Start

                ComponentName watchWidgetVertical = new ComponentName(Android.App.Application.Context,
                                                                      Java.Lang.Class.FromType(typeof(WidgetVertical)).Name);

                // GetAppWidgetIds returns an empty array when no widget of this provider is
                // placed, and the loop then does nothing.
                int[] appWidgetIdsVertical = appWidgetManager.GetAppWidgetIds(watchWidgetVertical);

                for (int i = 0; i < appWidgetIdsVertical.Length; i++)
                {
                    // Parsed again for each widget. TryGetAppliedThemeColorFromSettings falls back
                    // to a fixed default, so this call does not throw.
                    Color appliedTheme = TryGetAppliedThemeColorFromSettings();

                    Intent intent = new Intent(Android.App.Application.Context, typeof(WidgetVertical));

                    intent.AddCategory("intent");
                    intent.SetAction(_widgetClicked);
                    // The widget's own id goes into the extras as a single int under
                    // "appWidgetIds".
                    intent.PutExtra("appWidgetIds", appWidgetIdsVertical[i]);

                    // The widget id is also the request code, so each widget gets its own
                    // PendingIntent. With a shared code, UpdateCurrent would make every widget
                    // share one intent carrying whichever id was written last. Android 12 and
                    // later require a mutability flag, and Immutable is the one given.
                    PendingIntent pendingIntent;

                    /* FLAG_UPDATE_CURRENT
                         (If the described PendingIntent already exists, then keep it but replace its
                          extra data with what is in this new Intent.)
                    */
                    pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context,
                                                               appWidgetIdsVertical[i],
                                                               intent,
                                                               PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

                    // Each update starts from a fresh RemoteViews of the layout, so every text,
                    // visibility and image is set again below.
                    RemoteViews remoteViews = new RemoteViews(Android.App.Application.Context.PackageName, Resource.Layout.WidgetVertical);
                    remoteViews.SetOnClickPendingIntent(Resource.Id.wholeWidget, pendingIntent);

                    if (AppSettings.ShowNewMainPageUI)
                    {
                        // Change it so the countdown appears like the main page countdown, i.e., show hours and minutes instead of just count days,
                        // which requires hiding one of the layouts for the Label controls used for the count down.

                        TimeSpan countDownTimeSpan = AppSettings.DepartureDateAndTime - DateTime.Now;

                        // Each part is clamped separately, and once the departure has passed all
                        // three show 0. Example: a departure 2 days, 5 hours and 30 minutes ahead
                        // shows 2, 5 and 30. Hours and Minutes are remainders, not totals.
                        remoteViews.SetTextViewText(Resource.Id.lblDays, countDownTimeSpan.Days < 0 ? "0" : countDownTimeSpan.Days.ToString());
			                  remoteViews.SetTextViewText(Resource.Id.lblHours, countDownTimeSpan.Hours < 0 ? "0" : countDownTimeSpan.Hours.ToString());
			                  remoteViews.SetTextViewText(Resource.Id.lblMinutes, countDownTimeSpan.Minutes < 0 ? "0" : countDownTimeSpan.Minutes.ToString());

                        // Exactly one of the two countdown layouts is visible. Both visibilities
                        // are set on every update so the result does not depend on the layout's
                        // defaults.
                        remoteViews.SetViewVisibility(Resource.Id.dateLayout, Android.Views.ViewStates.Gone);
                        remoteViews.SetViewVisibility(Resource.Id.hoursMinutesLayout, Android.Views.ViewStates.Visible);
                    }
                    else
                    {
                        // The older look shows the precomputed days-left string from AppSettings
                        // in a single label.
                        remoteViews.SetTextViewText(Resource.Id.lblWidgetCountDown, AppSettings.DaysLeftCalculatedString);
                        remoteViews.SetViewVisibility(Resource.Id.hoursMinutesLayout, Android.Views.ViewStates.Gone);
                        remoteViews.SetViewVisibility(Resource.Id.dateLayout, Android.Views.ViewStates.Visible);
                    }

                    // setBackgroundColor is invoked by name on the target view, with the colour's
                    // ARGB value cast to int.
                    remoteViews.SetInt(Resource.Id.dateLayout, "setBackgroundColor", (int)appliedTheme);
                    remoteViews.SetInt(Resource.Id.widgetBackgroundColor, "setBackgroundColor", (int)appliedTheme);

                    if (isUserDevicePhoto)
                    {
                        // The same bitmap object is sent to every widget.
                        remoteViews.SetImageViewBitmap(Resource.Id.widgetBackgroundImage, widgetImageBitmap);
                    }
                    else
                    {
                        // setImageResource receives the drawable id resolved before the loop.
                        remoteViews.SetInt(Resource.Id.widgetBackgroundImage, "setImageResource", imageResourceId);
                    }

                    // UpdateAppWidget replaces the widget's whole view with this RemoteViews.
                    appWidgetManager.UpdateAppWidget(appWidgetIdsVertical[i], remoteViews);
                }

// Vertical - End

// Horizontal - Start

                ComponentName watchWidgetHorizontal = new ComponentName(Android.App.Application.Context,
                                                                      Java.Lang.Class.FromType(typeof(WidgetHorizontal)).Name);

                // Repeats the vertical steps for the horizontal provider and layout. App widget
                // ids are unique across providers, so request codes here do not clash with those
                // of the vertical loop.
                int[] appWidgetIdsHorizontal = appWidgetManager.GetAppWidgetIds(watchWidgetHorizontal);

                for (int i = 0; i < appWidgetIdsHorizontal.Length; i++)
                {
                    Color appliedTheme = TryGetAppliedThemeColorFromSettings();

                    Intent intent = new Intent(Android.App.Application.Context, typeof(WidgetVertical));

                    intent.AddCategory("intent");
                    intent.SetAction(_widgetClicked);
                    intent.PutExtra("appWidgetIds", appWidgetIdsHorizontal[i]);

                    PendingIntent pendingIntent;

                    /* FLAG_UPDATE_CURRENT
                         (If the described PendingIntent already exists, then keep it but replace its
                          extra data with what is in this new Intent.)
                    */
                    pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context,
                                                               appWidgetIdsHorizontal[i],
                                                               intent,
                                                               PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

                    RemoteViews remoteViews = new RemoteViews(Android.App.Application.Context.PackageName, Resource.Layout.WidgetHorizontal);
                    remoteViews.SetOnClickPendingIntent(Resource.Id.wholeWidget, pendingIntent);

                    if (AppSettings.ShowNewMainPageUI)
                    {
                        // Change it so the countdown appears like the main page countdown, i.e., show hours and minutes instead of just count days,
                        // which requires hiding one of the layouts for the Label controls used for the count down.

                        TimeSpan countDownTimeSpan = AppSettings.DepartureDateAndTime - DateTime.Now;

                        remoteViews.SetTextViewText(Resource.Id.lblDays, countDownTimeSpan.Days < 0 ? "0" : countDownTimeSpan.Days.ToString());
			                  remoteViews.SetTextViewText(Resource.Id.lblHours, countDownTimeSpan.Hours < 0 ? "0" : countDownTimeSpan.Hours.ToString());
			                  remoteViews.SetTextViewText(Resource.Id.lblMinutes, countDownTimeSpan.Minutes < 0 ? "0" : countDownTimeSpan.Minutes.ToString());

                        remoteViews.SetViewVisibility(Resource.Id.dateLayout, Android.Views.ViewStates.Gone);
                        remoteViews.SetViewVisibility(Resource.Id.hoursMinutesLayout, Android.Views.ViewStates.Visible);
                    }
                    else
                    {
                        // The horizontal layout shows the older countdown across three labels: two
                        // fixed words and AppSettings.DaysLeft, instead of the combined string
                        // used by the vertical widget.
                        remoteViews.SetTextViewText(Resource.Id.lblWidgetCountDownHorizontalTop, "Days");
                        remoteViews.SetTextViewText(Resource.Id.lblWidgetCountDownHorizontalMiddle, "Left");
                        remoteViews.SetTextViewText(Resource.Id.lblWidgetCountDownHorizontalBottom, AppSettings.DaysLeft.ToString());
                        remoteViews.SetViewVisibility(Resource.Id.hoursMinutesLayout, Android.Views.ViewStates.Gone);
                        remoteViews.SetViewVisibility(Resource.Id.dateLayout, Android.Views.ViewStates.Visible);
                    }

                    remoteViews.SetInt(Resource.Id.dateLayout, "setBackgroundColor", (int)appliedTheme);
                    remoteViews.SetInt(Resource.Id.widgetBackgroundColor, "setBackgroundColor", (int)appliedTheme);

                    if (isUserDevicePhoto)
                    {
                        remoteViews.SetImageViewBitmap(Resource.Id.widgetBackgroundImage, widgetImageBitmap);
                    }
                    else
                    {
                        remoteViews.SetInt(Resource.Id.widgetBackgroundImage, "setImageResource", imageResourceId);
                    }

                    appWidgetManager.UpdateAppWidget(appWidgetIdsHorizontal[i], remoteViews);
                }

// Horizontal - End
            }
            catch (Exception ex)
            {
                // AppCenter is started with both platform secrets and the Analytics and Crashes
                // modules before the report, so the error can be sent even if AppCenter was not
                // started in this process.
                AppCenter.Start("android=" + AppSettings.AppCenterSecretAndroid +
                                ";ios=" + AppSettings.AppCenterSecretIos,
                    typeof(Analytics),
                    typeof(Crashes));

        	    Dictionary<string, string> analytics = new Dictionary<string, string>();

		            // The key with an empty value names where the error came from. The entries
		            // that follow add the exception text, connectivity and device details.
		            analytics.Add("IN UpdateAllWidgetsAsync", "");
                analytics.Add("ExceptionToString", ex.ToString());
                analytics.Add("NetworkAccess", Xamarin.Essentials.Connectivity.NetworkAccess.ToString());
                analytics.Add("DeviceInfoManufacturer", Xamarin.Essentials.DeviceInfo.Manufacturer);
                analytics.Add("DeviceInfoName", Xamarin.Essentials.DeviceInfo.Name);
                analytics.Add("DeviceInfoModel", Xamarin.Essentials.DeviceInfo.Model);

		            // Reported as a handled error; the user sees no message and the widgets keep
		            // their previous content.
		            Crashes.TrackError(ex, analytics);
            }
        }

        /// <summary>
        /// Returns true as soon as either provider has at least one placed widget. The horizontal
        /// ids are queried only when no vertical widget exists, and each foreach only tests whether
        /// its array is non-empty.
        /// </summary>
        public bool WidgetIsInUse()
        {
            bool widgetIsInUse = false;

            AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(Android.App.Application.Context);

            ComponentName watchWidgetVertical = new ComponentName(Android.App.Application.Context,
                                                                  Java.Lang.Class.FromType(typeof(WidgetVertical)).Name);

            int[] appWidgetIdsVertical = appWidgetManager.GetAppWidgetIds(watchWidgetVertical);

            foreach (int widgetID in appWidgetIdsVertical)
            {
                widgetIsInUse = true;
                break;
            }

            if (!widgetIsInUse)
            {
                ComponentName watchWidgetHorizontal = new ComponentName(Android.App.Application.Context,
                                                                        Java.Lang.Class.FromType(typeof(WidgetHorizontal)).Name);

                int[] appWidgetIdsHorizontal = appWidgetManager.GetAppWidgetIds(watchWidgetHorizontal);

                foreach (int widgetID in appWidgetIdsHorizontal)
                {
                    widgetIsInUse = true;
                    break;
                }
            }

            return widgetIsInUse;
        }

        /* The applied theme colour is stored in AppSettings as a hexadecimal string.
           This method attempts to convert the string to an Android Color.
        */
        public Color TryGetAppliedThemeColorFromSettings()
        {
            try
            {
                // ParseColor throws on a string it cannot parse. Control then falls through to the
                // fixed default, so callers always receive a colour.
                return Color.ParseColor(AppSettings.AppliedThemeCardHexNumber);
            }
            catch (Exception ex)
            {
                return Color.ParseColor("#2196f3");
            }
        }

        public void UpdateDaysLeft()
        {
            // The task exists only to post the refresh to the main thread. BeginInvokeOnMainThread
            // returns at once, so the task finishes before the update runs, and the caller cannot
            // observe when it ends or whether it fails.
            Task task = new Task(() => MainThread.BeginInvokeOnMainThread
                                        (async () => await UpdateAllWidgetsAsync()));
            task.Start();
        }

        public void UpdateBackgroundPicture()
        {
            // Same full refresh as UpdateDaysLeft; the background is resolved again from
            // AppSettings.SelectedImage.
            Task task = new Task(() => MainThread.BeginInvokeOnMainThread
                                        (async () => await UpdateAllWidgetsAsync()));
            task.Start();
        }

        public void UpdateWidgetColor()
        {
            // Same full refresh; the theme colour is parsed again for each widget.
            Task task = new Task(() => MainThread.BeginInvokeOnMainThread
                                        (async () => await UpdateAllWidgetsAsync()));
            task.Start();
        }

        public void CheckForUpdate()
        {
            try
            {
                // NewTask is required because the activity is started from the application
                // context, not from an activity. If no app handles the market URI, StartActivity
                // throws and the catch opens the web listing instead.
                Intent intent = new Intent();
                intent.AddFlags(ActivityFlags.NewTask);

                intent.SetData(Android.Net.Uri.Parse("market://details?id=YOUR_APP_PACKAGE_ID"));
		
                Android.App.Application.Context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                Intent intent = new Intent();
                intent.AddFlags(ActivityFlags.NewTask);

                intent.SetData(Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=YOUR_APP_PACKAGE_ID"));
		
                Android.App.Application.Context.StartActivity(intent);
            }
        }
        
        /// <summary>
        /// Only these two exact strings map to a provider. Any other choice leaves widgetName null,
        /// and nothing happens.
        /// </summary>
        public void AddWidgetToHomeScreen(string usersWigetChoice)
        {
            // Adds the widget chosen by the user (vertical or horizontal) to the home screen.
            AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(Android.App.Application.Context);
            ComponentName widgetName = null;

            switch (usersWigetChoice)
            {
                case "Vertical Widget (resizable)":
                    widgetName = new ComponentName(Android.App.Application.Context,
				                    Java.Lang.Class.FromType(typeof(WidgetVertical)).Name);
                    break;
                case "Horizontal Widget (fixed small)":
                    widgetName = new ComponentName(Android.App.Application.Context,
				                    Java.Lang.Class.FromType(typeof(WidgetHorizontal)).Name);
                    break;
            }

            if (widgetName != null)
            {
                // WidgetAddedReceiver receives this broadcast if the user accepts the pin. OneShot
                // lets the callback fire only once.
                Intent pinnedWidgetCallbackIntent = new Intent(Android.App.Application.Context, typeof(WidgetAddedReceiver));
                pinnedWidgetCallbackIntent.AddCategory("WidgetPalcedOnHomeScreen");

                var successCallback = PendingIntent.GetBroadcast(Android.App.Application.Context, 0, pinnedWidgetCallbackIntent,
		      PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

                // If the launcher does not support pinning, the request is skipped silently and
                // the callback never fires.
                if (appWidgetManager.IsRequestPinAppWidgetSupported)
                    appWidgetManager.RequestPinAppWidget(widgetName, default, successCallback);
            }
        }

        public void CreateFormattedToast(string toastMessage)
        {
            NotificationHelper.CreateFormattedToast(toastMessage);
        }
    }
}
