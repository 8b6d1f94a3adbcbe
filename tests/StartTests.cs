/*
 * Drives the app through launch, boot, widget pinning, notification taps and consent, then checks
 * what the fake phone records: renderers on the activity, armed alarms, placed widgets and the
 * event log, filtered by kind through Events. The tests share state only through the PhoneTest
 * base and PhoneState, and each one starts with Phone.Launch or Phone.AddWidget before acting.
 */
using System.Linq;
using Android.Gms.Ads;
using DisneyTrivia.Android;
using Shared.Interfaces;
using Shared.Models;
using Shared.Services;
using SharedAndroid.Renderers;
using Stubs;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void LaunchLoadsTheMainPageWithBothBannersAndArmsTheAlarms()
        {
            Phone.Launch();

            var activity = Assert.IsType<MainActivity>(Phone.CurrentActivity);
            // Launch places two banner renderers in a fixed order, the large banner first and the
            // in-app trivia banner second, and arms six alarms.
            Assert.Collection(activity.Renderers,
                r => Assert.Equal(AdSize.LargeBanner, Assert.IsType<AdView>(Assert.IsType<AdBanner_Droid>(r).Control).AdSize),
                r => Assert.Equal(AdSize.Banner, Assert.IsType<AdView>(Assert.IsType<AdBanner_DroidInAppTrivia>(r).Control).AdSize));
            Assert.Equal(6, PhoneState.AlarmManager.Alarms.Count);
            // Out of test mode the placeholder unit fails, and only the plain banner reports it.
            Assert.Single(Events("analytics"), e => e.Contains("AdBanner_Droid_FailedToLoad"));
        }

        [Fact]
        public void BannersLoadTheTestUnitInTestMode()
        {
            // With AdTestMode on before launch, every renderer's AdView uses the test unit and
            // reaches the loaded state, so no failure is reported to analytics.
            AppSettings.AdTestMode = true;
            Phone.Launch();

            Assert.All(((MainActivity)Phone.CurrentActivity).Renderers, r =>
            {
                var adView = (AdView)r.Control;
                Assert.Equal("ca-app-pub-3940256099942544/6300978111", adView.AdUnitId);
                Assert.Equal("loaded", adView.State);
            });
            Assert.Empty(Events("analytics"));
        }

        [Fact]
        public void BootArmsEveryAlarmAgainAndRedrawsTheWidgets()
        {
            Phone.AddWidget("vertical");
            // The event count is taken first so that only events after this point are searched for
            // the redraw.
            var before = PhoneState.Events.Count;

            Phone.Boot();

            // Boot alone, with no launch before it, arms the same six alarms that launch does.
            Assert.Equal(6, PhoneState.AlarmManager.Alarms.Count);
            Phone.Run(() => { });
            Assert.Contains("widget: drew widget-1", PhoneState.Events.Skip(before));
        }

        [Fact]
        public void PinningPlacesTheChosenWidgetAndConfirmsIt()
        {
            Phone.Launch();
            var widgets = DependencyService.Get<IUpdateWidget>();
            // No widget is placed right after launch, so WidgetIsInUse starts out false.
            Assert.False(widgets.WidgetIsInUse());

            Phone.AddWidget("Vertical Widget (resizable)");
            Phone.AddWidget("Horizontal Widget (fixed small)");
            // The square request places nothing: only the vertical and horizontal providers are
            // listed, and only two confirmation toasts appear.
            Phone.AddWidget("Square Widget");

            Assert.Equal(new[] { "SharedAndroid.Widgets.WidgetVertical", "SharedAndroid.Widgets.WidgetHorizontal" },
                         PhoneState.AppWidgetManager.Widgets.Select(w => w.Provider));
            Assert.Equal(2, Events("toast").Count(t => t.Contains("The widget has been added to your home page")));
            Assert.True(widgets.WidgetIsInUse());
        }

        [Fact]
        public void TappingAWidgetOrMoreInfoOpensTheAppWhichMarksThePostViewed()
        {
            Phone.AddWidget("horizontal");
            Shared.Notifications.DWorldNotifications.BlogNews.BlogPostNotificationModel post = new()
            {
                NameId = "Parade News", MessageTitle = "Parade News", MessageDescription = "New floats",
                NotificationType = Shared.Enums.NotificationTypeEnum.BlogPostNotification
            };
            NotificationAppService.CreateBlogNotification(post);
            // Quiet hours are set off before the receiver fires, since the handler's ValidHours is
            // false inside them.
            SetQuietHours(false);

            Assert.True(Phone.Tap("widget-1"));
            // Tapping the widget opens exactly one activity beyond the first recorded one, but it
            // marks no post as viewed.
            Assert.Single(Events("activity").Skip(1));
            Assert.DoesNotContain("Parade News", RssService.ViewedBlogTitles);

            Assert.True(Phone.Fire("AlarmNotificationServiceReceiver"));
            // A second post in the tray opens the app for itself, not for the first.
            post.NameId = post.MessageTitle = "Ice Show";
            NotificationAppService.CreateBlogNotification(post);
            Assert.True(Phone.Fire("AlarmNotificationServiceReceiver"));
            // Tapping the "Ice Show" notification marks only that title as viewed.
            Assert.True(Phone.Tap("Ice Show"));
            Assert.Equal(new[] { "Ice Show" }, RssService.ViewedBlogTitles);

            // Pressing More Info on the first post then adds "Parade News" to ViewedBlogTitles.
            Assert.True(Phone.Tap("Parade News", "More Info"));

            Assert.Contains("Parade News", RssService.ViewedBlogTitles);
            // The tap and More Info share a one-shot intent, so the second use does nothing.
            Assert.True(Phone.Tap("Parade News"));
            Assert.Contains("tap: nothing happens: that intent was already used", PhoneState.Events);
        }

        [Fact]
        public void ConsentFormIsShownOnlyInDebugModeAndTheLogSaysWhy()
        {
            AppSettings.EnableLogging = true;
            Phone.Launch();
            Assert.Empty(Events("consent"));
            // Without debug mode no consent form is shown, and the log records that none was
            // available.
            Assert.Contains("no consent form was available", System.IO.File.ReadAllText(AppSettingsService.LogFilePath));

            // With ConsentServiceDebugMode on, exactly one consent event appears, after which the
            // consent status reads as obtained.
            AppSettings.ConsentServiceDebugMode = true;
            Phone.Launch();

            Assert.Single(Events("consent"));
            var consent = Xamarin.Google.UserMesssagingPlatform.UserMessagingPlatform.GetConsentInformation(null);
            Assert.Equal(Xamarin.Google.UserMesssagingPlatform.UserMessagingPlatform.StatusObtained, consent.ConsentStatus);
        }
    }
}
