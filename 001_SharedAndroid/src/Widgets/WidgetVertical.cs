/*
 * App widget provider for the resizable widget. Update broadcasts go to
 * UpdateWidgetServiceAndroid.UpdateAllWidgetsAsync, as in the horizontal widget. A broadcast with
 * the WidgetClicked action starts the app's launch activity.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using SharedAndroid.Services;

namespace SharedAndroid.Widgets
{
    /// <summary>
    /// The resizable countdown widget. UpdateWidgetServiceAndroid sends the taps of both widgets here
    /// with the WidgetClicked action, which opens the app.
    /// </summary>
    [BroadcastReceiver(Label = "Vertical Widget (resizable)", Exported = false)]
    [IntentFilter(new[] { AppWidgetManager.ActionAppwidgetUpdate })]
    [MetaData("android.appwidget.provider", Resource = "@xml/WidgetProviderVertical")]
    public class WidgetVertical : AppWidgetProvider
    {
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            new UpdateWidgetServiceAndroid().UpdateAllWidgetsAsync();
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // The base class handles the standard widget broadcasts, including the one that leads
            // to OnUpdate, before the click check runs.
            base.OnReceive(context, intent);

            if (intent.Action == "WidgetClicked")
            {
                var launchIntent = context.PackageManager.GetLaunchIntentForPackage(context.PackageName);
                // NewTask is required because the receiver's context is not an activity.
                launchIntent.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(launchIntent);
            }
        }
    }
}
