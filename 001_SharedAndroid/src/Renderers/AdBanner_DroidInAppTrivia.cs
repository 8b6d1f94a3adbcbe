/*
 * Shows the shared trivia banner control as a Google Mobile Ads AdView on Android. When the
 * control is first attached and visible, the renderer builds an AdView and takes its size from the
 * control's size setting. It then loads either a fixed test unit or the unit id that the shared ad
 * id service returns for the control's banner type. The AdView becomes the native control only
 * after that load request. A listener object passes the SDK's loaded and failed callbacks back to
 * the two hook methods at the end.
 */
using System;
using Android.Gms.Ads;
using Android.Gms.Ads.Reward;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Shared.CustomControls.AdBannerTrivia), typeof(SharedAndroid.Renderers.AdBanner_DroidInAppTrivia))]
namespace SharedAndroid.Renderers
{
	public class AdBanner_DroidInAppTrivia : ViewRenderer
    {
        AdView adView;

        public AdBanner_DroidInAppTrivia(Android.Content.Context _context) : base(_context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            // Runs only on first attach, when there is no old element, and only if the control is
            // visible at that moment; a control hidden then never gets an ad. On detach the old
            // element is set, so the first test fails and nothing runs.
            if (e.OldElement == null && e.NewElement.IsVisible)
            {
                InitializeBannerAd();
            }
        }

        void InitializeBannerAd()
        {
            try
            {
                adView = new AdView(Context);
                // The listener keeps a reference to this renderer so it can call OnBannerAdLoaded
                // and OnBannerAdFailedToLoad.
                adView.AdListener = new MyAdListenerInAppTrivia(this);

                // A size value that matches no case falls to the default and gets the standard
                // banner size, the same as AdSize_Banner.
                switch ((Element as Shared.CustomControls.AdBannerTrivia).AdBannerSize)
                {
                    case Shared.Enums.AdBannerSizesEnum.AdSize_Banner:
                        adView.AdSize = AdSize.Banner;
                        break;
                    case Shared.Enums.AdBannerSizesEnum.AdSize_LargeBanner:
                        adView.AdSize = AdSize.LargeBanner;
                        break;
                    case Shared.Enums.AdBannerSizesEnum.AdSize_MediumRectangle:
                        adView.AdSize = AdSize.MediumRectangle;
                        break;
                    case Shared.Enums.AdBannerSizesEnum.AdSize_FullBanner:
                        adView.AdSize = AdSize.FullBanner;
                        break;
                    case Shared.Enums.AdBannerSizesEnum.AdSize_Leaderboard:
                        adView.AdSize = AdSize.Leaderboard;
                        break;
                    case Shared.Enums.AdBannerSizesEnum.AdSize_SmartBanner:
                        adView.AdSize = AdSize.SmartBanner;
                        break;
                    default:
                        adView.AdSize = AdSize.Banner;
                        break;
                }

                // Any one of three signals picks the test path: an attached debugger, the shared
                // test-mode setting, or a device in Firebase Test Lab. Both paths end in
                // SetNativeControl. An exception anywhere in this block is caught below and
                // dropped, so the element then has no native view.
                if (System.Diagnostics.Debugger.IsAttached
                    || Shared.Models.AppSettings.AdTestMode
                    || IsGooglePreLaunchTestEnvironment())
                {
                    LoadTestBannerAd();
                }
                else
                {
                    string adId = Shared.Services.AdIdService.GetBannerAdId((Element as Shared.CustomControls.AdBannerTrivia).AdBannerType);
                    var requestbuilder = new AdRequest.Builder();
                    adView.AdUnitId = adId;
                    adView.LoadAd(requestbuilder.Build());
                    SetNativeControl(adView);
                }
            }
            catch (Exception ex)
            {
      
            }
        }

        void LoadTestBannerAd()
        {
            var adRequest = new AdRequest.Builder();
            adView.AdUnitId = "ca-app-pub-3940256099942544/6300978111";
            adRequest.AddTestDevice("YOUR_BANNER_TEST_DEVICE_ID");
            adView.LoadAd(adRequest.Build());
            SetNativeControl(adView);
        }

      


        /// <summary>
        /// Reads the secure system setting that Firebase Test Lab sets on its devices. On other
        /// devices the setting is absent and comes back null, "true".Equals(null, ...) returns
        /// false, and the method reports false.
        /// </summary>
        public bool IsGooglePreLaunchTestEnvironment()
        {
            string testLabSetting = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, "firebase.test.lab");
            return "true".Equals(testLabSetting, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Receives the failure code that MyAdListenerInAppTrivia passes on from the SDK.
        /// </summary>
        public void OnBannerAdFailedToLoad(int errorCode)
        {
            
        }

        public void OnBannerAdLoaded()
        {

        }
    }

    
}
