/*
 * Implements the shared interstitial-ad interface with the Google rewarded video API and registers
 * it with the Xamarin.Forms dependency service. InitializeInterstitialAd makes this object the
 * listener and starts a load. StartInterstitialAd shows the loaded ad and returns a task, which
 * the close callback or the final failure completes; the result is true only if a reward arrived
 * during that show. A failed real load walks three ad units in turn, high, then medium, then all,
 * tracked by two flags. After the last one fails, the pending task is set false and the error code
 * goes to App Center analytics, and each close starts the next load.
 */
using Android.App;
using Android.OS;
using Android.Gms.Ads;
using Android.Gms.Ads.Reward;
using Android.Util;
using Java.Lang;
using Android.Content;
using System.Threading.Tasks;
using Xamarin.Forms;
using Application = Android.App.Application;
using Shared.Enums;
using System;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

[assembly: Xamarin.Forms.Dependency(typeof(SharedAndroid.Renderers.InterstitialAdRenderer))]
namespace SharedAndroid.Renderers
{
    public class InterstitialAdRenderer : Java.Lang.Object, Android.Gms.Ads.Reward.IRewardedVideoAdListener, Shared.Interfaces.IInterstitialAd
    {
        /// <summary>
        /// Null until InitializeInterstitialAd runs, so that call must come before IsLoaded or
        /// StartInterstitialAd.
        /// </summary>
        IRewardedVideoAd rewardedVideoAd;
        /// <summary>
        /// A new source is made for each call to show. It is completed once: at once when no ad is
        /// loaded, at close, or after the last fallback load fails.
        /// </summary>
        TaskCompletionSource<bool> tcs;
        AdRewardedTypeEnum currentInterstitialAdType = AdRewardedTypeEnum.InterstitialAd;
        /// <summary>
        /// Set by OnRewarded and read by OnRewardedVideoAdClosed to decide the task result.
        /// </summary>
        bool earnedReward = false;
        /// <summary>
        /// With triedAllAds, decides which fallback the next load failure takes. Both flags are
        /// cleared when a load succeeds or a new chain starts.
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
            // The flags are cleared before the loaded check, so each call resets the chain even
            // when no load follows.
            triedMediumAds = false;
            triedAllAds = false;
            if (rewardedVideoAd.IsLoaded == false)
            {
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
            // Each unit loader sends a request only when nothing is loaded and the type given at
            // initialization is InterstitialAd. For any other type nothing is requested.
            if (rewardedVideoAd.IsLoaded == false && currentInterstitialAdType == AdRewardedTypeEnum.InterstitialAd)
            {
                //INTERSTITIAL VIDEO AD UNIT
                rewardedVideoAd.LoadAd("YOUR_INTERSTITIAL_HIGH_AD_UNIT_ID", new AdRequest.Builder().Build());
            }
        }

        void LoadMediumInterstitialAd()
        {
            // The flag is set before the type check, so the chain moves on even when no request is
            // sent.
            triedMediumAds = true;
            if (rewardedVideoAd.IsLoaded == false && currentInterstitialAdType == AdRewardedTypeEnum.InterstitialAd)
            {
                //INTERSTITIAL VIDEO AD UNIT
                rewardedVideoAd.LoadAd("YOUR_INTERSTITIAL_MEDIUM_AD_UNIT_ID", new AdRequest.Builder().Build());
            }
        }

        void LoadAllInterstitialAd()
        {
            triedAllAds = true;
            if (rewardedVideoAd.IsLoaded == false && currentInterstitialAdType == AdRewardedTypeEnum.InterstitialAd)
            {
                //INTERSTITIAL VIDEO AD UNIT
                rewardedVideoAd.LoadAd("YOUR_INTERSTITIAL_ALL_AD_UNIT_ID", new AdRequest.Builder().Build());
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
            // The reward flag is cleared above so that a reward from an earlier view is not
            // counted for this show.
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
            // Any reward during the current show turns the result true when the ad closes.
            earnedReward = true;
            var amount = reward.Amount;
        }

        public void OnRewardedVideoAdClosed()
        {
            // tcs is the source created by the StartInterstitialAd call that showed this ad. The
            // reload after it readies an ad for the next show.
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
                // Example with a real unit. The high unit fails and triedMediumAds is false, so
                // the medium unit is requested and the method returns. The medium unit fails and
                // triedAllAds is false, so the all unit is requested. When that fails too, both
                // flags are true and the code below runs.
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

                // tcs stays null until the first StartInterstitialAd, and SetResult throws on a
                // completed task, so both cases are skipped here.
                if (tcs != null && tcs.Task.IsCompleted == false) //MAKE SURE NOT ALREADY SET
                {
                    tcs.SetResult(false);
                }

                // The SDK error code is sent as text under the key Error. An exception in this
                // method, including one from the loaders, goes to App Center crash tracking and
                // does not leave the callback.
                var properties = new Dictionary<string, string>
                {
                    { "Error", $"{errorCode.ToString()}" }
                };
                Analytics.TrackEvent("Ad Failed To Load", properties);
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void OnRewardedVideoAdLeftApplication()
        {

        }

        public void OnRewardedVideoAdLoaded()
        {
            // A successful load ends the chain, so a later failure starts again at the medium
            // unit.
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
