/*
 * When its alarm fires and the new main-page UI setting is on, refreshes all widgets. With the
 * setting off it does nothing beyond the optional logging toast.
 */
using Android.Content;
using Android.Widget;
using Shared.Models;
using Shared.Services;
using SharedAndroid.Services;
using Xamarin.Essentials;

namespace SharedAndroid.BroadcastReceivers
{
    [BroadcastReceiver]
    public class SetDaysHoursMinuteAlarmForWidgetReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (AppSettings.EnableLogging)
            {
                Toast.MakeText(context, "@@@ Exicuting!! @@@ --SetDaysHoursMinuteAlarmForWidgetReceiver-- ", ToastLength.Long).Show();
            }

            if (AppSettings.ShowNewMainPageUI)
            {
                var _updateWidgetService = new UpdateWidgetServiceAndroid();

                // Started without awaiting, so the second toast can appear before the widgets have
                // finished updating.
                _updateWidgetService.UpdateAllWidgetsAsync();

                if (AppSettings.EnableLogging)
                {
                    Toast.MakeText(context, "@@@ Exicuting!! SeTTing: @@@ --SetDaysHoursMinuteAlarmForWidgetReceiver-- ", ToastLength.Long).Show();
                }
            }
        }
    }
}
