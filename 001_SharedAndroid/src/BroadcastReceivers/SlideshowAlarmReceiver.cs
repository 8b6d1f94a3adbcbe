/*
 * Advances the widget slideshow by one image each time its alarm fires, provided the slideshow is
 * enabled and at least one image is selected. The next image is the one after the current
 * selection in the selected list, wrapping back to the start. A blank entry falls back to the
 * app's default image. The new selection is saved to settings and all widgets are refreshed to
 * show it.
 */
using Android.Content;
using Android.Widget;
using Shared.Images;
using Shared.Models;
using Shared.Services;
using SharedAndroid.Services;
using System;
using System.Linq;
using Xamarin.Essentials;

namespace SharedAndroid.BroadcastReceivers
{
    [BroadcastReceiver]
    public class SlideshowAlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (AppSettings.EnableLogging)
            {
                Toast.MakeText(context, "@@@ Exicuting!! @@@ --SlideshowAlarmReceiver-- ", ToastLength.Long).Show();
            }

            var selectedImages = AppSettings.SelectedImages;

            if (selectedImages.Any() && AppSettings.SlideshowEnabled)
            {
                var index = selectedImages.IndexOf(AppSettings.SelectedImage);
                var indexNext = index + 1;

                // Wraps at the end and restarts when the current image is not in the list. With
                // [a, b, c], current c gives index 2 and next 3, which resets to 0, so a is
                // chosen. A current image x that is not listed gives -1, which also leads to 0.
                if (indexNext >= selectedImages.Count() || index == -1)//-1 = not found
                {
                    indexNext = 0;
                }

                if (selectedImages.Count <= 0 || string.IsNullOrWhiteSpace(selectedImages[indexNext]))
                {
                    // A blank entry at the chosen position is replaced by the app's default image
                    // rather than saved as empty.
                    AppSettings.SelectedImage = MasterPhotos.GetCurrentAppDefaltImage();
                }
                else
                {
                    AppSettings.SelectedImage = selectedImages[indexNext];
                }


                if (AppSettings.EnableLogging)
                {
                    Toast.MakeText(context, "@@@ Exicuting!! SeTTing: " + indexNext + " @@@ --SlideshowAlarmReceiver-- ", ToastLength.Long).Show();
                }

                var _updateWidgetService = new UpdateWidgetServiceAndroid();

                _updateWidgetService.UpdateAllWidgetsAsync();
            }
        }
    }
}
