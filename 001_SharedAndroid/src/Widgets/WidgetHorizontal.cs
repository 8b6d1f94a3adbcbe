/*
 * App widget provider for the small fixed widget. Every update broadcast is passed to
 * UpdateWidgetServiceAndroid.UpdateAllWidgetsAsync.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using SharedAndroid.Services;

namespace SharedAndroid.Widgets
{
    /// <summary>The small fixed countdown widget; its taps go to WidgetVertical.</summary>
    [BroadcastReceiver(Label = "Horizontal Widget (fixed small)", Exported = false)]
    [IntentFilter(new[] { AppWidgetManager.ActionAppwidgetUpdate })]
    [MetaData("android.appwidget.provider", Resource = "@xml/WidgetProviderHorizontal")]
    public class WidgetHorizontal : AppWidgetProvider
    {
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            // The given appWidgetIds are not passed on, and the returned task is not awaited.
            new UpdateWidgetServiceAndroid().UpdateAllWidgetsAsync();
        }
    }
}
