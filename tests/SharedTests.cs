/*
 * Exercises the shared rules that the background jobs depend on: setting persistence and defaults,
 * the days-left count, the log file, push-payload parsing, ad-unit lookup, image download and the
 * quiet-hours check. Each test runs on the PhoneTest base, which supplies the data directory,
 * helpers such as SetQuietHours, and the package identity chosen in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Shared.Enums;
using Shared.Models;
using Shared.Services;
using SharedAndroid.NotificationHandler;
using Xunit;

namespace Tests
{
    /// <summary>The shared code's rules that the jobs rest on.</summary>
    public class SharedTests : PhoneTest
    {
        /// <summary>
        /// The package name passed here is what the identity assertions rely on: with it,
        /// IsDisneyCountdown is true, IsChristmasCountdown is false and the app name text is
        /// "Disney Countdown".
        /// </summary>
        public SharedTests() : base("privatra.development.DisneyCountdown")
        {
        }

        [Fact]
        public void SettingsAreKeptByNameWithTheirDefaultsAndTheIdentityFollowsThePackage()
        {
            // These are the defaults before anything is set: quiet hours run from 22:00 to 07:00,
            // a window that crosses midnight.
            Assert.Equal((TimeSpan.FromHours(22), TimeSpan.FromHours(7)), (AppSettings.NoNotifyStart, AppSettings.NoNotifyFinish));
            Assert.True(AppSettings.IsDisneyCountdown);
            Assert.False(AppSettings.IsChristmasCountdown);
            Assert.Equal("Disney Countdown", AppSettings.CurrentAppNameText);

            AppSettings.DaysLeft = 42;
            AppSettings.SelectedImages = new List<string> { "photo_parade" };
            RssService.ViewedBlogTitles = new List<string> { "Ice Show" };
            // Opening a fresh phone on the same DataDirectory checks that the values survive, and
            // the raw Preferences read below shows DaysLeft is stored under its property name.
            new PhoneHost.Phone(DataDirectory);

            Assert.Equal(42, Xamarin.Essentials.Preferences.Get("DaysLeft", 0));
            Assert.Equal(new[] { "photo_parade" }, AppSettings.SelectedImages);
            Assert.Equal(new[] { "Ice Show" }, RssService.ViewedBlogTitles);
            // 42 days falls in the "31-90" analytics bucket.
            Assert.Equal("31-90", AppSettings.GetEstimatedDaysLeftForAnalytics());
        }

        [Fact]
        public void DaysLeftCountsWholeDaysAndNeverGoesBelowZero()
        {
            // Now plus 10 days counts as 10 whole days, while a date three days past is clamped to
            // 0 rather than going negative, and the string always follows the number.
            AppSettings.DepartureDateAndTime = DateTime.Now.AddDays(10);
            AppSettingsService.CalcAndSetDaysLeftString();
            Assert.Equal((10, "10 Days Left"), (AppSettings.DaysLeft, AppSettings.DaysLeftCalculatedString));

            AppSettings.DepartureDateAndTime = DateTime.Today.AddDays(-3);
            AppSettingsService.CalcAndSetDaysLeftString();
            Assert.Equal((0, "0 Days Left"), (AppSettings.DaysLeft, AppSettings.DaysLeftCalculatedString));
        }

        [Fact]
        public void TheLogFileIsWrittenOnlyWithLoggingOn()
        {
            // With EnableLogging still off, WriteLog creates no file at all.
            AppSettingsService.WriteLog("hidden");
            Assert.False(File.Exists(AppSettingsService.LogFilePath));

            AppSettings.EnableLogging = true;
            LoggerService.LogMessage("Tag", "shown", new InvalidOperationException("boom"));

            // Each entry is the tag, a colon, the message and then the exception's text, ended
            // with a newline.
            Assert.Equal("Tag: shown System.InvalidOperationException: boom" + Environment.NewLine, File.ReadAllText(AppSettingsService.LogFilePath));
        }

        [Fact]
        public async Task PushPayloadsAndAdUnitsAreReadAsTheRenderersExpect()
        {
            // The payload keys title, body, image and url fill Title, Body, BigPictureUrl and
            // PostUrl; an empty payload leaves Title null instead of failing.
            var parsed = FirebaseNotificationService.ParseNotificationParams(new Dictionary<string, object>
            {
                { "title", "Ice Show" }, { "body", "Skaters" }, { "image", "http://127.0.0.1/i.jpg" }, { "url", "https://blog.example/ice" }
            });
            Assert.Equal(("Ice Show", "Skaters", "http://127.0.0.1/i.jpg", "https://blog.example/ice"),
                         (parsed.Title, parsed.Body, parsed.BigPictureUrl, parsed.PostUrl));
            Assert.Null(FirebaseNotificationService.ParseNotificationParams(new Dictionary<string, object>()).Title);

            Assert.Equal("YOUR_IN_APP_TRIVIA_BANNER_AD_UNIT_ID", AdIdService.GetBannerAdId(AdBannerTypeEnum.InAppTrivia));
            Assert.Equal("YOUR_FREE_COINS_IN_APP_TRIVIA_REWARDED_AD_UNIT_ID", AdIdService.GetRewardedAdId(AdRewardedTypeEnum.FreeCoinsInAppTrivia));

            // A local server serves three bytes, and DownloadImageAsync must hand back exactly
            // those bytes.
            using var server = new LocalServer();
            server.Files["/i.jpg"] = new byte[] { 1, 2, 3 };
            Assert.Equal(new byte[] { 1, 2, 3 }, await RssService.DownloadImageAsync(server.Url + "i.jpg"));
        }

        [Fact]
        public void ValidHoursAreOutsideTheQuietWindowWhichMayWrapPastMidnight()
        {
            var handler = new CustomPushNotificationHandler();

            // ValidHours is false while quiet hours are set on and true once they are set off.
            SetQuietHours(true);
            Assert.False(handler.ValidHours());
            SetQuietHours(false);
            Assert.True(handler.ValidHours());

            // Equal ends mean quiet all day.
            AppSettings.NoNotifyStart = AppSettings.NoNotifyFinish = TimeSpan.FromHours(3);
            Assert.False(handler.ValidHours());
        }
    }
}
