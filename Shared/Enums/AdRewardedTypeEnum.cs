/*
 * Kinds of ad unit that the rewarded and interstitial ads take.
 */
namespace Shared.Enums
{
    public enum AdRewardedTypeEnum
    {
        Standard,
        InterstitialAd,
        StandardInAppTrivia,
        FreeCoinsInAppTrivia,
        InterstitialAdInAppTrivia
    }
}
