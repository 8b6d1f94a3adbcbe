/*
 * Banner sizes that an AdBanner can ask for.
 */
namespace Shared.Enums
{
    public enum AdBannerSizesEnum
    {
        AdSize_Banner,
        AdSize_LargeBanner,
        AdSize_MediumRectangle,
        AdSize_FullBanner,
        AdSize_Leaderboard,
        AdSize_SmartBanner
    }
}
