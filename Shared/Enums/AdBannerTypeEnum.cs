/*
 * Which kind of banner unit an AdBanner shows.
 */
namespace Shared.Enums
{
    public enum AdBannerTypeEnum
    {
        Standard,
        InAppTrivia
    }
}
