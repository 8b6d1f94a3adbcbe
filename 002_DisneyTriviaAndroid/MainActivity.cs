/*
 * Entry activity of the trivia app. It sets up the current-activity plugin and Xamarin.Forms,
 * registers the trivia ad renderers and loads the shared App. It then asks for ad consent and arms
 * the notification and days-left alarms. If the starting intent names a stored blog post, that
 * name is recorded as viewed.
 */
using System.Linq;
using Android.App;
using Android.OS;
using Plugin.CurrentActivity;
using Shared;
using Shared.Interfaces;
using Shared.Notifications.DWorldNotifications.BlogNews;
using Shared.Services;
using SharedAndroid.Helpers;
using SharedAndroid.Renderers;
using SharedAndroid.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DisneyTrivia.Android
{
    [Activity(Label = "Disney Trivia", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            // Forms.Init must run before any dependency registration or LoadApplication.
            Forms.Init(this, savedInstanceState);

            // The trivia head shows the trivia ads in place of the plain ones.
            DependencyService.Register<IRewardedAd, RewardedAdRendererInAppTrivia>();
            DependencyService.Register<IInterstitialAd, InterstitialAdRendererInAppTrivia>();

            LoadApplication(new App());

            new ConsentService().GetUserConsentForAds(this);

            NotificationHelper.SetNotificationAndDaysLeftAlarms();

            // A notification that opened the app names its blog post, which now counts as viewed.
            var notificationName = Intent?.GetStringExtra("renderNotificationName");
            // Only names that match a stored blog post are recorded, so a reminder's name is never
            // added.
            if (NotificationAppService.GetNotificationList().OfType<BlogPostNotificationModel>().Any(b => b.NameId == notificationName))
            {
                // The list is read, added to and assigned back, so the change is stored through
                // the property's setter.
                var viewed = RssService.ViewedBlogTitles;
                viewed.Add(notificationName);
                RssService.ViewedBlogTitles = viewed;
            }
        }
    }
}
