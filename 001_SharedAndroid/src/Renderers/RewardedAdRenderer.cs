/*
 * Implements the shared rewarded-ad interface with the Google rewarded video API and registers it
 * with the Xamarin.Forms dependency service. InitializeRewardVideo stores the ad type and starts a
 * load. StartRewardedVideoAd shows the ad and returns a task that resolves true only if a reward
 * arrived before the ad closed. The real unit id comes from the shared ad id service for the
 * stored type. There is a single unit with no fallback, so any load failure sets a pending task
 * false and logs the error code to App Center. Each close starts the next load.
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
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

[assembly: Xamarin.Forms.Dependency(typeof(SharedAndroid.Renderers.RewardedAdRenderer))]
namespace SharedAndroid.Renderers
{
    public class RewardedAdRenderer : Java.Lang.Object, Android.Gms.Ads.Reward.IRewardedVideoAdListener, Shared.Interfaces.IRewardedAd
    {
        /// <summary>
        /// Null until InitializeRewardVideo runs, so that call must come before IsLoaded or
        /// StartRewardedVideoAd.
        /// </summary>
        IRewardedVideoAd rewardedVideoAd;
        TaskCompletionSource<bool> tcs;
        AdRewardedTypeEnum currentAdType = AdRewardedTypeEnum.Standard;
        bool earnedReward = false;

        public void InitializeRewardVideo(AdRewardedTypeEnum adType)
        {
            currentAdType = adType;
            rewardedVideoAd = MobileAds.GetRewardedVideoAdInstance(Application.Context);
            rewardedVideoAd.RewardedVideoAdListener = this;
            LoadRewardAd();
        }

        void LoadRewardAd()
        {
            // No new request is sent while an ad is already loaded. The test path, taken under a
            // debugger, in test mode or in Firebase Test Lab, uses a fixed test unit.
            if (rewardedVideoAd.IsLoaded == false)
            {
                if (System.Diagnostics.Debugger.IsAttached
                    || Shared.Models.AppSettings.AdTestMode || IsGooglePreLaunchTestEnvironment())
                {
                    rewardedVideoAd.LoadAd("ca-app-pub-3940256099942544/5224354917", new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID").Build()); //REWARDED VIDEO TEST AD UNIT

                }
                else
                {
                    LoadRewardedAd();
                }
            }
        }

        void LoadRewardedAd()
        {
            if (rewardedVideoAd.IsLoaded == false)
            {
                // The unit id is looked up on every load, so a type stored by a later
                // InitializeRewardVideo takes effect on the next load.
                rewardedVideoAd.LoadAd(Shared.Services.AdIdService.GetRewardedAdId(currentAdType), new AdRequest.Builder().Build());
            }
        }

        public bool IsGooglePreLaunchTestEnvironment()
        {
            string testLabSetting = Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, "firebase.test.lab");
            return "true".Equals(testLabSetting, System.StringComparison.OrdinalIgnoreCase);
        }

        public bool IsLoaded
        {
            get
            {
                return rewardedVideoAd.IsLoaded;
            }
        }

        public Task<bool> StartRewardedVideoAd()
        {
            earnedReward = false;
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
            // OnRewardedVideoAdClosed reads this flag when choosing the result.
            earnedReward = true;
            var amount = reward.Amount;
        }

        public void OnRewardedVideoAdClosed()
        {
            // Completes the task from the StartRewardedVideoAd call that showed this ad, then
            // reloads for the next show.
            if (earnedReward)
            {
                tcs.SetResult(true);
            }
            else
            {
                tcs.SetResult(false);
            }

            LoadRewardAd();
        }

        public void OnRewardedVideoAdFailedToLoad(int errorCode)
        {
            try
            {
                // A failure ends the pending show at once with false, because there is no other
                // unit to try. The guard skips a null source and a task that is already done,
                // where SetResult would throw.
                if (tcs != null && tcs.Task.IsCompleted == false) //MAKE SURE NOT ALREADY SET
                {
                    tcs.SetResult(false);
                }
                // The error code is sent as text under Error. Any exception in this method goes to
                // App Center crash tracking.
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
