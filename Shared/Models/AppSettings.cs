/*
 * Each setting is a static property over Xamarin.Essentials Preferences, so every read goes to
 * storage and nothing is cached; a missing key gives the default in the getter. Types that
 * Preferences cannot store are converted: TimeSpans are stored as text through ToString and
 * TimeSpan.Parse, and the slideshow list as a JSON array. The derived members near the end store
 * nothing and read only the package name or DaysLeft.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Shared.Images;
using Xamarin.Essentials;

namespace Shared.Models
{
    /// <summary>
    /// The app's settings, each kept in Preferences under its own name. The app's identity follows
    /// from the package name it runs under.
    /// </summary>
    public static class AppSettings
    {
        public static bool AdTestMode
        {
            get => Preferences.Get(nameof(AdTestMode), false);
            set => Preferences.Set(nameof(AdTestMode), value);
        }

        public static string AppCenterSecretAndroid
        {
            get => Preferences.Get(nameof(AppCenterSecretAndroid), "YOUR_APPCENTER_ANDROID_SECRET");
            set => Preferences.Set(nameof(AppCenterSecretAndroid), value);
        }

        public static string AppCenterSecretIos
        {
            get => Preferences.Get(nameof(AppCenterSecretIos), "YOUR_APPCENTER_IOS_SECRET");
            set => Preferences.Set(nameof(AppCenterSecretIos), value);
        }

        /// <summary>The theme's card colour as #RRGGBB.</summary>
        public static string AppliedThemeCardHexNumber
        {
            get => Preferences.Get(nameof(AppliedThemeCardHexNumber), "#05A9C7");
            set => Preferences.Set(nameof(AppliedThemeCardHexNumber), value);
        }

        public static bool ConsentServiceDebugMode
        {
            get => Preferences.Get(nameof(ConsentServiceDebugMode), false);
            set => Preferences.Set(nameof(ConsentServiceDebugMode), value);
        }

        public static bool ResetConcentForConsentService
        {
            get => Preferences.Get(nameof(ResetConcentForConsentService), false);
            set => Preferences.Set(nameof(ResetConcentForConsentService), value);
        }

        public static int DaysLeft
        {
            // AppSettingsService.CalcAndSetDaysLeftString sets this value; until one is stored it
            // reads 0.
            get => Preferences.Get(nameof(DaysLeft), 0);
            set => Preferences.Set(nameof(DaysLeft), value);
        }

        public static string DaysLeftCalculatedString
        {
            get => Preferences.Get(nameof(DaysLeftCalculatedString), "0 Days Left");
            set => Preferences.Set(nameof(DaysLeftCalculatedString), value);
        }

        public static DateTime DepartureDateAndTime
        {
            // With no stored date the default is today, which CalcAndSetDaysLeftString turns into
            // 0 days left.
            get => Preferences.Get(nameof(DepartureDateAndTime), DateTime.Today);
            set => Preferences.Set(nameof(DepartureDateAndTime), value);
        }

        public static bool EnableLogging
        {
            get => Preferences.Get(nameof(EnableLogging), false);
            set => Preferences.Set(nameof(EnableLogging), value);
        }

        /// <summary>Start of the quiet hours in which no notification is posted.</summary>
        public static TimeSpan NoNotifyStart
        {
            // The value is stored in TimeSpan.ToString form, so a default of 22:00 comes back as
            // 22:00:00, which Parse reads. A stored text that Parse cannot read throws
            // FormatException here.
            get => TimeSpan.Parse(Preferences.Get(nameof(NoNotifyStart), "22:00"));
            set => Preferences.Set(nameof(NoNotifyStart), value.ToString());
        }

        public static TimeSpan NoNotifyFinish
        {
            // The default quiet window runs from 22:00 to 07:00 and wraps past midnight;
            // NotificationAppService.IsQuietTime handles the wrap.
            get => TimeSpan.Parse(Preferences.Get(nameof(NoNotifyFinish), "07:00"));
            set => Preferences.Set(nameof(NoNotifyFinish), value.ToString());
        }

        /// <summary>A bundled photo's name, or the path of a user photo under UDCUserPhotos.</summary>
        public static string SelectedImage
        {
            // When nothing is stored, this falls back to the first bundled photo, photo_castle.
            get => Preferences.Get(nameof(SelectedImage), MasterPhotos.GetCurrentAppDefaltImage());
            set => Preferences.Set(nameof(SelectedImage), value);
        }

        /// <summary>The slideshow's images.</summary>
        public static List<string> SelectedImages
        {
            // Each get deserializes a new list, so changing the returned list stores nothing until
            // the list is assigned back. The default is an empty list.
            get => JsonSerializer.Deserialize<List<string>>(Preferences.Get(nameof(SelectedImages), "[]"));
            set => Preferences.Set(nameof(SelectedImages), JsonSerializer.Serialize(value));
        }

        public static bool SendNewBlogPostNotifications
        {
            // This is the only flag here that is on by default.
            get => Preferences.Get(nameof(SendNewBlogPostNotifications), true);
            set => Preferences.Set(nameof(SendNewBlogPostNotifications), value);
        }

        public static bool ShowNewMainPageUI
        {
            get => Preferences.Get(nameof(ShowNewMainPageUI), false);
            set => Preferences.Set(nameof(ShowNewMainPageUI), value);
        }

        public static bool SlideshowEnabled
        {
            get => Preferences.Get(nameof(SlideshowEnabled), false);
            set => Preferences.Set(nameof(SlideshowEnabled), value);
        }

        /// <summary>The blog's RSS address.</summary>
        public static string BlogFeedUrl
        {
            get => Preferences.Get(nameof(BlogFeedUrl), "https://www.app-site.example/feed");
            set => Preferences.Set(nameof(BlogFeedUrl), value);
        }

        /// <summary>
        /// Case-sensitive suffix checks on the package name. Both are false for any other package.
        /// </summary>
        public static bool IsDisneyCountdown => AppInfo.PackageName.EndsWith("DisneyCountdown");

        public static bool IsChristmasCountdown => AppInfo.PackageName.EndsWith("ChristmasCountdown");

        /// <summary>The last part of the package name in words, e.g. "DisneyTrivia" gives "Disney Trivia".</summary>
        public static string CurrentAppNameText =>
            string.Concat(AppInfo.PackageName.Split('.').Last().Select((c, i) => i > 0 && char.IsUpper(c) ? " " + c : c.ToString()));

        /// <summary>
        /// The Google Play listing address, built from the package name.
        /// </summary>
        public static string CurrentAppStoreUrl => "https://play.google.com/store/apps/details?id=" + AppInfo.PackageName;

        /// <summary>DaysLeft in a rough bucket, so analytics events group well.</summary>
        public static string GetEstimatedDaysLeftForAnalytics()
        {
            // The preference is read once, so every comparison sees the same value.
            var daysLeft = DaysLeft;
            // Bucket bounds are inclusive: 7 gives 1-7, 8 gives 8-30 and 366 gives 365+. Zero or a
            // negative value gives 0.
            if (daysLeft <= 0) return "0";
            if (daysLeft <= 7) return "1-7";
            if (daysLeft <= 30) return "8-30";
            if (daysLeft <= 90) return "31-90";
            if (daysLeft <= 365) return "91-365";
            return "365+";
        }
    }
}
