/*
 * Platform interstitial ad: initialize it with an ad kind, check IsLoaded, then start it.
 */
using System.Threading.Tasks;
using Shared.Enums;

namespace Shared.Interfaces
{
    public interface IInterstitialAd
    {
        void InitializeInterstitialAd(AdRewardedTypeEnum adType);
        bool IsLoaded { get; }
        Task<bool> StartInterstitialAd();
    }
}
