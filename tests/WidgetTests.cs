/*
 * Fires the widget and slideshow alarm receivers and reads back what the placed widgets draw:
 * label text, view visibility, background colours and images. It reads these through WidgetText
 * and WidgetView, indexed by the order in which widgets were added. Settings on AppSettings drive
 * every result, so the tests set them before adding widgets or firing receivers. Two further tests
 * check the update check and the formatted toast.
 */
using System;
using System.IO;
using System.Linq;
using Android.Views;
using Android.Widget;
using Shared.Images;
using Shared.Interfaces;
using Shared.Models;
using Stubs;
using Xunit;
using Resource = SharedAndroid.Resource;

namespace Tests
{
    public class WidgetTests : PhoneTest
    {
        [Fact]
        public void TheMidnightAlarmRecountsTheDaysAndRedrawsTheWidgets()
        {
            AppSettings.DepartureDateAndTime = DateTime.Today.AddDays(10);
            Phone.AddWidget("vertical");

            // Departure is today plus 10 days, so the midnight receiver recounts DaysLeft to 10
            // and redraws the vertical label as "10 Days Left".
            Phone.Fire("AlarmUpdateAtMidnightServiceReceiver");

            Assert.Equal(10, AppSettings.DaysLeft);
            Assert.Equal("10 Days Left", WidgetText(0, Resource.Id.lblWidgetCountDown));
        }

        [Fact]
        public void TheMinuteAlarmShowsDaysHoursAndMinutesOnlyWithTheNewUI()
        {
            AppSettings.DepartureDateAndTime = DateTime.Now.AddDays(2).AddHours(3).AddMinutes(30);
            Phone.AddWidget("horizontal");
            var drawn = Events("widget").Count;

            // With ShowNewMainPageUI off, the minute receiver draws nothing, so the widget event
            // count stays unchanged.
            Phone.Fire("SetDaysHoursMinuteAlarmForWidgetReceiver");
            Assert.Equal(drawn, Events("widget").Count);

            AppSettings.ShowNewMainPageUI = true;
            Phone.Fire("SetDaysHoursMinuteAlarmForWidgetReceiver");

            // Departure was 2 days, 3 hours and 30 minutes ahead when it was set; by the time the
            // receiver runs a little time has passed, so the whole minutes truncate to 29. The new
            // layout hides the date block and shows the hours and minutes.
            Assert.Equal(new[] { "2", "3", "29" }, new[] { Resource.Id.lblDays, Resource.Id.lblHours, Resource.Id.lblMinutes }.Select(id => WidgetText(0, id)));
            Assert.Equal(ViewStates.Gone, WidgetView(0, Resource.Id.dateLayout).Visibility);
            Assert.Equal(ViewStates.Visible, WidgetView(0, Resource.Id.hoursMinutesLayout).Visibility);

            Phone.Fire("UpdateAllWidgetsAlarmReceiver");
            // Only one widget is placed, so the minute redraw adds one event and UpdateAllWidgets
            // adds another, giving drawn + 2.
            Assert.Equal(drawn + 2, Events("widget").Count);
        }

        [Fact]
        public void TheSlideshowMovesToTheNextImageAndWrapsOnlyWhenOn()
        {
            AppSettings.SelectedImages = MasterPhotos.AppPhotos.ToList();
            AppSettings.SelectedImage = "photo_parade";
            Phone.AddWidget("vertical");

            // With SlideshowEnabled off, the receiver leaves the selected image alone; once it is
            // on, each firing steps to the next photo in MasterPhotos order, parade to castle to
            // fireworks, and the background shows that drawable.
            Phone.Fire("SlideshowAlarmReceiver");
            Assert.Equal("photo_parade", AppSettings.SelectedImage);

            AppSettings.SlideshowEnabled = true;
            Phone.Fire("SlideshowAlarmReceiver");
            Assert.Equal("photo_castle", AppSettings.SelectedImage);
            Phone.Fire("SlideshowAlarmReceiver");

            Assert.Equal("photo_fireworks", AppSettings.SelectedImage);
            Assert.Equal(Resource.Drawable.photo_fireworks, ((ImageView)WidgetView(0, Resource.Id.widgetBackgroundImage)).ImageResource);
        }

        [Fact]
        public void BothWidgetsShowTheCountdownInTheThemeColourOrTheFallbackBlue()
        {
            AppSettings.DaysLeft = 12;
            AppSettings.DaysLeftCalculatedString = "12 Days Left";
            AppSettings.AppliedThemeCardHexNumber = "#123456";
            Phone.AddWidget("vertical");
            Phone.AddWidget("horizontal");

            Assert.Equal("12 Days Left", WidgetText(0, Resource.Id.lblWidgetCountDown));
            // The horizontal widget splits "12 Days Left" across three labels: "Days" on top,
            // "Left" in the middle and the number at the bottom.
            Assert.Equal(new[] { "Days", "Left", "12" }, new[] { Resource.Id.lblWidgetCountDownHorizontalTop, Resource.Id.lblWidgetCountDownHorizontalMiddle,
                                                                Resource.Id.lblWidgetCountDownHorizontalBottom }.Select(id => WidgetText(1, id)));
            // The theme hex gains an opaque FF alpha, so "#123456" becomes "#FF123456"; an
            // unparsable value such as "sky blue" falls back to #FF2196F3 on the vertical date
            // layout.
            Assert.Equal("#FF123456", WidgetView(1, Resource.Id.widgetBackgroundColor).Background.ToString());

            AppSettings.AppliedThemeCardHexNumber = "sky blue";
            Phone.Fire("UpdateAllWidgetsAlarmReceiver");
            Assert.Equal("#FF2196F3", WidgetView(0, Resource.Id.dateLayout).Background.ToString());
        }

        [Fact]
        public void AUserPhotoIsDrawnScaledToTheDisplayAndAnUnknownNameFallsBack()
        {
            Phone.Launch();
            // SavePicture stores the JPEG and returns a path, which then becomes the selected
            // image.
            var path = Xamarin.Forms.DependencyService.Get<IFileService>().SavePicture("trip.jpg", new MemoryStream(Jpeg(400, 300)), "UDCUserPhotos");
            AppSettings.SelectedImage = path;

            Phone.AddWidget("vertical");
            var bitmap = ((ImageView)WidgetView(0, Resource.Id.widgetBackgroundImage)).ImageBitmap;
            // A 400 by 300 photo is scaled to a width of 1080 with its 4:3 ratio kept: 300 × 1080
            // / 400 = 810.
            Assert.Equal((1080, 810), (bitmap.Width, bitmap.Height));

            AppSettings.SelectedImage = "photo_of_nothing";
            Phone.Fire("UpdateAllWidgetsAlarmReceiver");
            // An unknown image name is replaced by photo_castle, both in AppSettings and on the
            // widget background.
            Assert.Equal("photo_castle", AppSettings.SelectedImage);
            Assert.Equal(Resource.Drawable.photo_castle, ((ImageView)WidgetView(0, Resource.Id.widgetBackgroundImage)).ImageResource);
        }

        [Fact]
        public void CheckForUpdateOpensTheListingPageWhenNoStoreHandlesTheLink()
        {
            Phone.Launch();

            // With no store app to take the link, CheckForUpdate opens the listing page in the
            // browser instead, and that is the only browser event.
            Xamarin.Forms.DependencyService.Get<IUpdateWidget>().CheckForUpdate();

            Assert.Equal(new[] { "browser: opened https://play.google.com/store/apps/details?id=YOUR_APP_PACKAGE_ID" }, Events("browser"));
        }

        [Fact]
        public void AFormattedToastShowsTheMessageOnTheThemeColour()
        {
            AppSettings.AppliedThemeCardHexNumber = "#336699";
            Phone.Launch();

            Xamarin.Forms.DependencyService.Get<IUpdateWidget>().CreateFormattedToast("Packing list saved");

            // The toast carries the quoted message on the theme colour, with the FF alpha added.
            Assert.Equal(new[] { "toast: \"Packing list saved\" on #FF336699" }, Events("toast"));
        }
    }
}
