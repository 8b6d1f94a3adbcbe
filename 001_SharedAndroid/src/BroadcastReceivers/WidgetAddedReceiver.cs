/*
 * Shows a confirmation toast when the widget-added broadcast arrives. Nothing in the intent is
 * read.
 */
using Android.Content;
using Android.Widget;
using SharedAndroid.Helpers;

namespace SharedAndroid.BroadcastReceivers
{
    [BroadcastReceiver]
    public class WidgetAddedReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            NotificationHelper.CreateFormattedToast("The widget has been added to your home page");
        }
    }
}
