/*
 * Platform rewarded video ad: initialize it with an ad kind, check IsLoaded, then start it.
 */
using System.Threading.Tasks;
using Shared.Enums;

namespace Shared.Interfaces
{
    public interface IRewardedAd
    {
        void InitializeRewardVideo(AdRewardedTypeEnum adType);
        bool IsLoaded { get; }
        Task<bool> StartRewardedVideoAd();
    }
}
