/*
 * Refreshes every widget whenever its alarm fires, awaiting the update inside an async void
 * OnReceive.
 */
using Android.Content;
using SharedAndroid.Services;

namespace SharedAndroid.BroadcastReceivers
{

    [BroadcastReceiver]
    public class UpdateAllWidgetsAlarmReceiver : BroadcastReceiver
    {
        public async override void OnReceive(Context context, Intent intent)
        {
            var _updateWidgetService = new UpdateWidgetServiceAndroid();

            await _updateWidgetService.UpdateAllWidgetsAsync();
        }
    }
}
