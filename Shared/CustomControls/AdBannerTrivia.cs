namespace Shared.CustomControls
{
    /// <summary>The banner ad of the trivia pages, rendered with the trivia ad listener.</summary>
    public class AdBannerTrivia : AdBanner
    {
    }
}
