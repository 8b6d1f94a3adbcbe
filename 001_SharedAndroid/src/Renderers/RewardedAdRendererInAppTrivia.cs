/*
 * Runs the rewarded-video flow for the trivia screens. InitializeRewardVideo stores the ad type
 * and loads. StartRewardedVideoAd shows the ad and returns a task that resolves true only if a
 * reward arrived before close. Real loads use one trivia unit per type: StandardInAppTrivia or
 * FreeCoinsInAppTrivia. On failure the code steps through high, medium and all loaders, which
 * request the same unit for a given type. After the third failure a pending task is set false and
 * the error is logged. After each close the next load starts on a one-second timer.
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
    public class RewardedAdRendererInAppTrivia : Java.Lang.Object, Android.Gms.Ads.Reward.IRewardedVideoAdListener, Shared.Interfaces.IRewardedAd
    {
        /// <summary>
        /// Null until InitializeRewardVideo runs, so that call must come first.
        /// </summary>
        IRewardedVideoAd rewardedVideoAd;
        TaskCompletionSource<bool> tcs;
        /// <summary>
        /// Starts as Standard, which matches none of the trivia types, so the real path requests
        /// nothing until InitializeRewardVideo stores one of those types.
        /// </summary>
        AdRewardedTypeEnum currentAdType = AdRewardedTypeEnum.Standard;
        bool earnedReward = false;
        /// <summary>
        /// With triedAllAds, marks how far the fallback has gone for the current load. Both are
        /// cleared by a successful load or when a new load begins.
        /// </summary>
        bool triedMediumAds = false;
        bool triedAllAds = false;

        public void InitializeRewardVideo(AdRewardedTypeEnum adType)
        {
            currentAdType = adType;
            rewardedVideoAd = MobileAds.GetRewardedVideoAdInstance(Application.Context);
            rewardedVideoAd.RewardedVideoAdListener = this;
            LoadRewardAd();
        }

        void LoadRewardAd()
        {
            // The flags are reset only when a new load is actually tried.
            if (rewardedVideoAd.IsLoaded == false)
            {
                triedMediumAds = false;
                triedAllAds = false;
                if (System.Diagnostics.Debugger.IsAttached
                    || Shared.Models.AppSettings.AdTestMode || IsGooglePreLaunchTestEnvironment())
                {
                    rewardedVideoAd.LoadAd("ca-app-pub-3940256099942544/5224354917", new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID").Build()); //REWARDED VIDEO TEST AD UNIT

                }
                else
                {
                    LoadHighRewardedAd();
                }
            }
        }

        void LoadHighRewardedAd()
        {
            // Only StandardInAppTrivia and FreeCoinsInAppTrivia send a request. For any other type
            // no request goes out.
            if (rewardedVideoAd.IsLoaded == false)
            {
                //STANDARD REWARD
                if (currentAdType == AdRewardedTypeEnum.StandardInAppTrivia)
                {
                    //REWARDED VIDEO AD UNIT
                    rewardedVideoAd.LoadAd("YOUR_TRIVIA_STANDARD_REWARDED_AD_UNIT_ID", new AdRequest.Builder().Build());
                }

                //FREE REWARD
                if (currentAdType == AdRewardedTypeEnum.FreeCoinsInAppTrivia)
                {
                    //REWARDED VIDEO AD UNIT
                    rewardedVideoAd.LoadAd("YOUR_TRIVIA_FREE_COINS_REWARDED_AD_UNIT_ID", new AdRequest.Builder().Build());
                }
            }
        }

        void LoadMediumRewardedAd()
        {
            // Asks for the same unit as the high step for each type. Setting the flag first makes
            // the next failure go to the all step.
            triedMediumAds = true;
            if (rewardedVideoAd.IsLoaded == false)
            {
                //STANDARD REWARD
                if (currentAdType == AdRewardedTypeEnum.StandardInAppTrivia)
                {
                    //REWARDED VIDEO AD UNIT
                    rewardedVideoAd.LoadAd("YOUR_TRIVIA_STANDARD_REWARDED_AD_UNIT_ID", new AdRequest.Builder().Build());
                }

                //FREE REWARD
                if (currentAdType == AdRewardedTypeEnum.FreeCoinsInAppTrivia)
                {
                    //REWARDED VIDEO AD UNIT
                    rewardedVideoAd.LoadAd("YOUR_TRIVIA_FREE_COINS_REWARDED_AD_UNIT_ID", new AdRequest.Builder().Build());
                }
            }
        }

        void LoadAllRewardedAd()
        {
            // The last step, again the same unit per type. Once this flag is set, the next failure
            // completes the task and logs.
            triedAllAds = true;
            if (rewardedVideoAd.IsLoaded == false)
            {
                //STANDARD REWARD
                if (currentAdType == AdRewardedTypeEnum.StandardInAppTrivia)
                {
                    //REWARDED VIDEO AD UNIT
                    rewardedVideoAd.LoadAd("YOUR_TRIVIA_STANDARD_REWARDED_AD_UNIT_ID", new AdRequest.Builder().Build());
                }

                //FREE REWARD
                if (currentAdType == AdRewardedTypeEnum.FreeCoinsInAppTrivia)
                {
                    //REWARDED VIDEO AD UNIT
                    rewardedVideoAd.LoadAd("YOUR_TRIVIA_FREE_COINS_REWARDED_AD_UNIT_ID", new AdRequest.Builder().Build());
                }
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
            // Any reward during the current show makes the close callback report true.
            earnedReward = true;
            var amount = reward.Amount;
        }

        public void OnRewardedVideoAdClosed()
        {
            // Completes the task from the StartRewardedVideoAd call that showed this ad.
            if (earnedReward)
            {
                tcs.SetResult(true);
            }
            else
            {
                tcs.SetResult(false);
            }

            // The reload runs once, one second after the close, on the Xamarin.Forms timer.
            Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
            {
                LoadRewardAd();
                return false; // True = Repeat again, False = Stop the timer
            });
        }

        public void OnRewardedVideoAdFailedToLoad(int errorCode)
        {
            try
            {
                // Trace: the first failure tries the medium step, the second tries the all step,
                // and the third falls through with both flags set.
                if (triedMediumAds == false)
                {
                    LoadMediumRewardedAd();
                    return;
                }

                if (triedAllAds == false)
                {
                    LoadAllRewardedAd();
                    return;
                }

                // Ends a pending show with false. The guard skips a null source and an already
                // completed task, where SetResult would throw.
                if (tcs != null && tcs.Task.IsCompleted == false) //MAKE SURE NOT ALREADY SET
                {
                    tcs.SetResult(false);
                }
                // The error code is logged as text under Error. Exceptions go to App Center crash
                // tracking and do not escape the callback.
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
            // A successful load resets the chain, so the next failure begins again at the medium
            // step.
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
