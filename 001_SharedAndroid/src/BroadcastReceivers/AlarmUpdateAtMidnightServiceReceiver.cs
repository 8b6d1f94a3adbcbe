/*
 * On the midnight alarm, recalculates and stores the days-left string, then refreshes every
 * home-screen widget so they show the new value. Toasts bracket the work when logging is enabled.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Shared.Models;
using Shared.Services;
using SharedAndroid.Services;
using System;

namespace SharedAndroid.BroadcastReceivers
{
    [BroadcastReceiver]
    public class AlarmUpdateAtMidnightServiceReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (AppSettings.EnableLogging)
            {
                Toast.MakeText(context, "EXICUTING  Midnight ALARM!!!!!!!", ToastLength.Long).Show();
            }

            // Must come before the widget update so that the widgets read the freshly calculated
            // string.
            AppSettingsService.CalcAndSetDaysLeftString();

            //Update Widgets
            var _updateWidgetService = new UpdateWidgetServiceAndroid();
            // Not awaited, so OnReceive can return while the update is still running.
            _updateWidgetService.UpdateAllWidgetsAsync();

            AppSettingsService.WriteLog("@@@ Exicuting ALARM @@@ --Midnight-- " + DateTime.Now.ToLongTimeString());
            if (AppSettings.EnableLogging)
            {
                Toast.MakeText(context, "DONE --Midnight-- Received Intent! AlarmUpdateAtMidnightServiceReceiver!!!!!!", ToastLength.Long).Show();
            }
        }
    }
}
