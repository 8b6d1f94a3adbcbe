/*
 * Renders the shared AdBanner control on Android as a native ad view. When a visible element is
 * first attached, it creates the view, maps the control's size enum to an ad size, and loads one
 * of two ads. A test ad is loaded when a debugger is attached, test mode is on in AppSettings, or
 * the device's secure settings mark it as a test lab. Otherwise a production ad is loaded, with
 * its unit id taken from AdIdService for the control's banner type. The listener is given this
 * renderer, and OnBannerAdFailedToLoad sends a failure's error code to analytics. Exceptions
 * during setup are also sent to analytics and are not rethrown.
 */
using System;
using System.Diagnostics;
using Android.Content;
using Android.Gms.Ads;
using Android.Runtime;
using Shared.CustomControls;
using SharedAndroid;
using Shared.Models;
using Shared.Services;
using Shared.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Provider = Android.Provider;
using XamarinApplication = Android.App.Application;
using Exception = System.Exception;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;

[assembly: ExportRenderer(typeof(AdBanner), typeof(SharedAndroid.Renderers.AdBanner_Droid))]
namespace SharedAndroid.Renderers
{
    public class AdBanner_Droid : ViewRenderer
    {
        /// <summary>
        /// Created once in InitializeBannerAd and then used by LoadTestBannerAd, which sets its
        /// unit id and installs it as the native control. It stays null if the element was hidden
        /// when first attached.
        /// </summary>
        AdView adView;

        public AdBanner_Droid(Context _context) : base(_context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            // Runs only on the first attach, when there is no old element. A detach has a non-null
            // OldElement, so the first test fails before NewElement is read. A banner that is
            // hidden at attach time never gets an ad view, and later visibility changes are not
            // handled here.
            if (e.OldElement == null && e.NewElement.IsVisible)
            {
                InitializeBannerAd();
            }
        }

        // This method is invoked when a new, visible AdBanner element is attached to this renderer.
        private void InitializeBannerAd()
        {
            try
            {
                adView = new AdView(Context);
                adView.AdListener = new MyBannerAdListener(this);

                // The AdBanner's size is set on the AdBanner control in MainPage.xaml.
                switch ((Element as AdBanner).AdBannerSize)
                {
                    case AdBannerSizesEnum.AdSize_Banner:
                        adView.AdSize = AdSize.Banner;    // 320 x 50
                        break;
                    case AdBannerSizesEnum.AdSize_LargeBanner:
                        adView.AdSize = AdSize.LargeBanner;    // 320 x 100
                        break;
                    case AdBannerSizesEnum.AdSize_MediumRectangle:
                        adView.AdSize = AdSize.MediumRectangle;    // 300 x 250
                        break;
                    case AdBannerSizesEnum.AdSize_FullBanner:
                        adView.AdSize = AdSize.FullBanner;
                        break;
                    case AdBannerSizesEnum.AdSize_Leaderboard:
                        adView.AdSize = AdSize.Leaderboard;
                        break;
                    case AdBannerSizesEnum.AdSize_SmartBanner:
                        adView.AdSize = AdSize.SmartBanner;
                        break;
                    // Any unmapped enum value falls back to the standard banner, so AdSize is
                    // always set before LoadAd.
                    default:
                        adView.AdSize = AdSize.Banner;    // 320 x 50
                        break;
                }

                // If the debugger is attached, or in test mode, the AdMob test banner ad is loaded.
                if (Debugger.IsAttached || AppSettings.AdTestMode || IsGooglePreLaunchTestEnvironment())
                {
                    // The test branch sets its own unit id and calls SetNativeControl itself, so
                    // both branches end with the ad view installed.
                    LoadTestBannerAd();
                }
                else
                {
                    // Element is cast to AdBanner again here; its banner type selects the
                    // production unit id.
                    string bannerAdUnitId = AdIdService.GetBannerAdId((Element as AdBanner).AdBannerType);

                    AdRequest.Builder request = new AdRequest.Builder();
                    // The unit id is assigned before LoadAd, because the request is sent for
                    // whatever id the view holds at that moment.
                    adView.AdUnitId = bannerAdUnitId;
                    adView.LoadAd(request.Build());

                    // The view is installed right after the load starts. Loading is asynchronous,
                    // so the ad appears in place once it arrives.
                    SetNativeControl(adView);
                }
            }
            catch (Exception ex)
            {
                // The full exception text is recorded under the method's name. If the failure
                // happens before SetNativeControl, the element is left with no native control and
                // no ad.
                Dictionary<string, string> analytics = new Dictionary<string, string>();

                analytics.Add("InitializeBannerAd", ex.ToString());

                Analytics.TrackEvent("AdBanner_Droid_Exception", analytics);
            }
        }

        private void LoadTestBannerAd()
        {
            AdRequest.Builder request = new AdRequest.Builder();
            adView.AdUnitId = "ca-app-pub-3940256099942544/6300978111";

            request.AddTestDevice("TEST_DEVICE_HASHED_ID");

            adView.LoadAd(request.Build());

            SetNativeControl(adView);
        }

        // Tests for a Google pre-launch environment by checking whether the secure setting
        // "firebase.test.lab" has the value "true".
        public bool IsGooglePreLaunchTestEnvironment()
        {
            // GetString returns null when the setting is absent. Calling Equals on the literal
            // then gives false instead of throwing. The comparison ignores case, so "TRUE" also
            // counts.
            string isTestLab = Provider.Settings.Secure.GetString(XamarinApplication.Context.ContentResolver, "firebase.test.lab");

            return "true".Equals(isTestLab, StringComparison.OrdinalIgnoreCase);
        }

        // Callbacks used by the banner ad listener.

        public void OnBannerAdFailedToLoad(int errorCode)
        {
            Dictionary<string, string> analytics = new Dictionary<string, string>();

            // Event properties are string pairs, so the numeric error code is stored as text.
            analytics.Add("OnBannerAdFailedToLoad", errorCode.ToString());

            Analytics.TrackEvent("AdBanner_Droid_FailedToLoad", analytics);
        }

        /// <summary>
        /// Nothing is recorded on success; only failures reach analytics.
        /// </summary>
        public void OnBannerAdLoaded()
        {
        }
    }
}
