/*
 * Gives the trivia screens the same rewarded-video interstitial flow as the main interstitial
 * renderer. The difference is that its unit loaders act only for the InterstitialAdInAppTrivia
 * type, using the trivia unit ids. InitializeInterstitialAd makes this object the listener and
 * loads an ad. StartInterstitialAd shows the ad and returns a task that resolves when the ad
 * closes: true if OnRewarded fired during that show, false otherwise. A failed load falls back
 * from high to medium to all. Only after all three fail is a pending task set false and the error
 * code tracked.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Ads;
using Android.Gms.Ads.Reward;
using Shared.Enums;
using Xamarin.Forms;
using Application = Android.App.Application;

namespace SharedAndroid.Renderers
{
    public class InterstitialAdRendererInAppTrivia : Java.Lang.Object, Android.Gms.Ads.Reward.IRewardedVideoAdListener, Shared.Interfaces.IInterstitialAd
    {
        /// <summary>
        /// Null until InitializeInterstitialAd is called, so IsLoaded and StartInterstitialAd
        /// depend on that call coming first.
        /// </summary>
        IRewardedVideoAd rewardedVideoAd;
        TaskCompletionSource<bool> tcs;
        AdRewardedTypeEnum currentInterstitialAdType = AdRewardedTypeEnum.InterstitialAdInAppTrivia;
        bool earnedReward = false;
        /// <summary>
        /// Tracks how far the fallback chain has gone for the current load. Cleared by a successful
        /// load and by LoadInterstitialAd when it starts a new load.
        /// </summary>
        bool triedMediumAds = false;
        bool triedAllAds = false;

        public void InitializeInterstitialAd(AdRewardedTypeEnum adType)
        {
            currentInterstitialAdType = adType;
            rewardedVideoAd = MobileAds.GetRewardedVideoAdInstance(Application.Context);
            rewardedVideoAd.RewardedVideoAdListener = this;
            LoadInterstitialAd();
        }

        void LoadInterstitialAd()
        {
            // The flags are cleared only when a new load will be tried. With an ad already loaded,
            // the chain state is kept.
            if (rewardedVideoAd.IsLoaded == false)
            {
                triedMediumAds = false;
                triedAllAds = false;
                if (System.Diagnostics.Debugger.IsAttached
                    || Shared.Models.AppSettings.AdTestMode || IsGooglePreLaunchTestEnvironment())
                {
                    rewardedVideoAd.LoadAd("ca-app-pub-3940256099942544/1033173712", new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID").Build()); //INTERSTITIAL VIDEO TEST AD UNIT

                }
                else
                {
                    LoadHighInterstitialAd();
                }
            }
        }

        void LoadHighInterstitialAd()
        {
            // Requests only while nothing is loaded and the type is InterstitialAdInAppTrivia. For
            // any other type no request is made and the chain stops here.
            if (rewardedVideoAd.IsLoaded == false && currentInterstitialAdType == AdRewardedTypeEnum.InterstitialAdInAppTrivia)
            {
                //INTERSTITIAL VIDEO AD UNIT
                rewardedVideoAd.LoadAd("YOUR_TRIVIA_INTERSTITIAL_HIGH_AD_UNIT_ID", new AdRequest.Builder().Build());
            }
        }

        void LoadMediumInterstitialAd()
        {
            // Marking the step before the type check means a second failure goes on to the all
            // unit rather than repeating this one.
            triedMediumAds = true;
            if (rewardedVideoAd.IsLoaded == false && currentInterstitialAdType == AdRewardedTypeEnum.InterstitialAdInAppTrivia)
            {
                //INTERSTITIAL VIDEO AD UNIT
                rewardedVideoAd.LoadAd("YOUR_TRIVIA_INTERSTITIAL_MEDIUM_AD_UNIT_ID", new AdRequest.Builder().Build());
            }
        }

        void LoadAllInterstitialAd()
        {
            triedAllAds = true;
            if (rewardedVideoAd.IsLoaded == false && currentInterstitialAdType == AdRewardedTypeEnum.InterstitialAdInAppTrivia)
            {
                //INTERSTITIAL VIDEO AD UNIT
                rewardedVideoAd.LoadAd("YOUR_TRIVIA_INTERSTITIAL_ALL_AD_UNIT_ID", new AdRequest.Builder().Build());
            }
        }

        public bool IsGooglePreLaunchTestEnvironment()
        {
            string testLabSetting = Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, "firebase.test.lab");
            return "true".Equals(testLabSetting, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsLoaded
        {
            get
            {
                return rewardedVideoAd.IsLoaded;
            }
        }

        public Task<bool> StartInterstitialAd()
        {
            earnedReward = false;
            // The reward flag is cleared above, so only a reward from this show can make the
            // result true.
            // Each call gets its own source. With no ad loaded nothing is shown, and the result is
            // false at once.
            tcs = new TaskCompletionSource<bool>();
            if (rewardedVideoAd.IsLoaded)
            {
                rewardedVideoAd.Show();
            }
            else
            {
                tcs.SetResult(false);
            }
            return tcs.Task;
        }

        public void OnRewarded(IRewardItem reward)
        {
            // OnRewardedVideoAdClosed reads this flag to give a true result.
            earnedReward = true;
            var amount = reward.Amount;
        }

        public void OnRewardedVideoAdClosed()
        {
            // Completes the task from the StartInterstitialAd call that showed this ad, then
            // starts loading the next one.
            if (earnedReward)
            {
                tcs.SetResult(true);
            }
            else
            {
                tcs.SetResult(false);
            }

            LoadInterstitialAd();
        }

        public void OnRewardedVideoAdFailedToLoad(int errorCode)
        {
            try
            {
                // Trace: the high unit fails, then medium is tried. Medium fails, then all is
                // tried. All fails, and with both flags set the code falls through to complete the
                // task and log.
                if (triedMediumAds == false)
                {
                    LoadMediumInterstitialAd();
                    return;
                }

                if (triedAllAds == false)
                {
                    LoadAllInterstitialAd();
                    return;
                }

                // Guards against a null source before any show, and against a second SetResult,
                // which throws on a completed task.
                if (tcs != null && tcs.Task.IsCompleted == false) //MAKE SURE NOT ALREADY SET
                {
                    tcs.SetResult(false);
                }

                // Logs the numeric error code as text under Error. Exceptions are passed to App
                // Center crash tracking and do not escape the callback.
                var properties = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Error", $"{errorCode.ToString()}" }
                };
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Ad Failed To Load", properties);
            }
            catch (System.Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        public void OnRewardedVideoAdLeftApplication()
        {

        }

        public void OnRewardedVideoAdLoaded()
        {
            // After a success the next failure starts the chain again at the medium unit.
            triedMediumAds = false;
            triedAllAds = false;
        }

        public void OnRewardedVideoAdOpened()
        {

        }

        public void OnRewardedVideoCompleted()
        {

        }

        public void OnRewardedVideoStarted()
        {

        }
    }
}
