/*
 * Takes a screenshot by drawing the current activity's root view into a new ARGB bitmap and
 * returning it as PNG bytes. Capture gets the activity from CrossCurrentActivity.
 */
using System.IO;
using Android.App;
using Android.Graphics;
using Android.Views;
using Plugin.CurrentActivity;
using Shared.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(SharedAndroid.DependencyServices.ScreenshotService))]
namespace SharedAndroid.DependencyServices
{
    public class ScreenshotService : IScreenshotService
    {
        private Activity _currentActivity;

        public void SetActivity(Activity activity)
        {
            _currentActivity = activity;
        }

        public byte[] Capture()
        {
            // The view must already be laid out, because a zero width or height makes CreateBitmap
            // throw.
            var view = CrossCurrentActivity.Current.Activity.Window.DecorView.RootView;

            using (var screenshot = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888))
            {
                var canvas = new Canvas(screenshot);

                view.Draw(canvas);

                using (MemoryStream memStream = new MemoryStream())
                {
                    // PNG is lossless, so the quality value 90 has no effect.
                    screenshot.Compress(Bitmap.CompressFormat.Png, 90, memStream);
                    return memStream.ToArray();
                }
            }
        }
    }
}
