/*
 * Passes the SDK banner callbacks to an AdBanner_Droid renderer. Load success and load failure,
 * with its error code, reach that renderer's OnBannerAdLoaded and OnBannerAdFailedToLoad; a close
 * is ignored.
 */
using Android.Gms.Ads;

namespace SharedAndroid.Renderers
{
    public class MyBannerAdListener : AdListener
    {
        AdBanner_Droid that;
        public MyBannerAdListener(AdBanner_Droid t)
        {
            that = t;
        }
        public override void OnAdLoaded()
        {
            base.OnAdLoaded();
            that.OnBannerAdLoaded();
        }

        public override void OnAdFailedToLoad(int p0)
        {
            base.OnAdFailedToLoad(p0);
            that.OnBannerAdFailedToLoad(p0);
        }

        public override void OnAdClosed()
        {
            
        }
    }
}
