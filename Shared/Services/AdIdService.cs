using System.Text.RegularExpressions;
using Shared.Enums;

namespace Shared.Services
{
    /// <summary>The live ad unit ids; placeholders until the app's own units are filled in.</summary>
    public static class AdIdService
    {
        public static string GetBannerAdId(AdBannerTypeEnum adBannerType)
        {
            return "YOUR_" + ToUpperSnake(adBannerType.ToString()) + "_BANNER_AD_UNIT_ID";
        }

        public static string GetRewardedAdId(AdRewardedTypeEnum adRewardedType)
        {
            return "YOUR_" + ToUpperSnake(adRewardedType.ToString()) + "_REWARDED_AD_UNIT_ID";
        }

        // "FreeCoinsInAppTrivia" gives "FREE_COINS_IN_APP_TRIVIA".
        static string ToUpperSnake(string name)
        {
            return Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", "_").ToUpperInvariant();
        }
    }
}
