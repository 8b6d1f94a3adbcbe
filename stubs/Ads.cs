// Stand-in: Google's mobile ads binding (Android.Gms.Ads), an ad service. A unit id in AdMob's form
// ca-app-pub-<digits>/<digits> loads; any other fails to load with error code 1 (invalid request). Results
// come on the main thread, as the SDK's do. Show opens, plays to the end, rewards and closes.
using System;
using System.Text.RegularExpressions;
using Android.Content;
using Stubs;

namespace Android.Gms.Ads
{
    public class AdSize : Java.Lang.Object
    {
        readonly string name;
        AdSize(string name) { this.name = name; }

        public static AdSize Banner { get; } = new AdSize("BANNER");
        public static AdSize LargeBanner { get; } = new AdSize("LARGE_BANNER");
        public static AdSize MediumRectangle { get; } = new AdSize("MEDIUM_RECTANGLE");
        public static AdSize FullBanner { get; } = new AdSize("FULL_BANNER");
        public static AdSize Leaderboard { get; } = new AdSize("LEADERBOARD");
        public static AdSize SmartBanner { get; } = new AdSize("SMART_BANNER");

        public override string ToString() => name;
    }

    public class AdRequest : Java.Lang.Object
    {
        public class Builder
        {
            /// <summary>
            /// This stub ignores the device id, while the real builder registers it so that the
            /// device is served test ads.
            /// </summary>
            public Builder AddTestDevice(string deviceId) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded() { }
        public virtual void OnAdFailedToLoad(int p0) { }
        public virtual void OnAdClosed() { }
    }

    public class AdView : Android.Views.ViewGroup
    {
        public AdView(Context context) : base(context) { }

        public AdListener AdListener { get; set; }
        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public string State { get; private set; } = "not loaded";

        public void LoadAd(AdRequest request)
        {
            if (AdSize == null) throw new Java.Lang.IllegalArgumentException("The ad size must be set before loadAd is called.");
            var unitId = AdUnitId;
            PhoneState.Post(() =>
            {
                if (MobileAds.IsValidUnitId(unitId))
                {
                    State = "loaded";
                    AdListener?.OnAdLoaded();
                }
                else
                {
                    State = "failed (error " + MobileAds.ErrorCodeInvalidRequest + ")";
                    AdListener?.OnAdFailedToLoad(MobileAds.ErrorCodeInvalidRequest);
                }
                PhoneState.Record("ads", "banner " + unitId + " " + State);
            });
        }

        public override string Describe() => "AdView " + AdSize + " unit " + AdUnitId + " " + State;
    }

    public static class MobileAds
    {
        public const int ErrorCodeInvalidRequest = 1;

        static Reward.RewardedVideoAd rewardedVideoAd;

        internal static bool IsValidUnitId(string unitId) => unitId != null && Regex.IsMatch(unitId, @"^ca-app-pub-\d+/\d+$");

        /// <summary>The app's one rewarded video ad instance.</summary>
        public static Reward.IRewardedVideoAd GetRewardedVideoAdInstance(Context context) => rewardedVideoAd ??= new Reward.RewardedVideoAd();

        /// <summary>
        /// This method is not in the real MobileAds class. It drops the shared instance, so the
        /// next GetRewardedVideoAdInstance call makes a new one.
        /// </summary>
        internal static void Reset() => rewardedVideoAd = null;
    }
}

namespace Android.Gms.Ads.Reward
{
    public interface IRewardItem
    {
        int Amount { get; }
        string Type { get; }
    }

    public interface IRewardedVideoAdListener
    {
        void OnRewarded(IRewardItem reward);
        void OnRewardedVideoAdClosed();
        void OnRewardedVideoAdFailedToLoad(int errorCode);
        void OnRewardedVideoAdLeftApplication();
        void OnRewardedVideoAdLoaded();
        void OnRewardedVideoAdOpened();
        void OnRewardedVideoCompleted();
        void OnRewardedVideoStarted();
    }

    public interface IRewardedVideoAd
    {
        IRewardedVideoAdListener RewardedVideoAdListener { get; set; }
        bool IsLoaded { get; }
        void LoadAd(string adUnitId, AdRequest request);
        void Show();
    }

    class RewardItem : IRewardItem
    {
        /// <summary>
        /// Every reward in this stub is 10 coins, while the real SDK reports the amount and type
        /// configured for the ad unit.
        /// </summary>
        public int Amount => 10;
        public string Type => "coins";
    }

    class RewardedVideoAd : IRewardedVideoAd
    {
        public IRewardedVideoAdListener RewardedVideoAdListener { get; set; }
        public bool IsLoaded { get; private set; }

        public void LoadAd(string adUnitId, AdRequest request)
        {
            PhoneState.Post(() =>
            {
                PhoneState.Record("ads", "video " + adUnitId + (MobileAds.IsValidUnitId(adUnitId) ? " loaded" : " failed"));
                if (MobileAds.IsValidUnitId(adUnitId))
                {
                    IsLoaded = true;
                    RewardedVideoAdListener?.OnRewardedVideoAdLoaded();
                }
                else
                {
                    RewardedVideoAdListener?.OnRewardedVideoAdFailedToLoad(MobileAds.ErrorCodeInvalidRequest);
                }
            });
        }

        public void Show()
        {
            if (!IsLoaded) return;
            IsLoaded = false;
            PhoneState.Post(() =>
            {
                PhoneState.Record("ads", "video shown to the end");
                var listener = RewardedVideoAdListener;
                listener?.OnRewardedVideoAdOpened();
                listener?.OnRewardedVideoStarted();
                listener?.OnRewardedVideoCompleted();
                listener?.OnRewarded(new RewardItem());
                listener?.OnRewardedVideoAdClosed();
            });
        }
    }
}
