/*
 * Both settings are bindable properties, so they can be set in XAML or through data binding. The
 * CLR properties only wrap GetValue and SetValue. A banner with neither set is a Standard banner
 * of size AdSize_Banner.
 */
using Shared.Enums;
using Xamarin.Forms;

namespace Shared.CustomControls
{
    /// <summary>A banner ad; each platform renders it as its native ad view.</summary>
    public class AdBanner : View
    {
        public static readonly BindableProperty AdBannerSizeProperty =
            BindableProperty.Create(nameof(AdBannerSize), typeof(AdBannerSizesEnum), typeof(AdBanner), AdBannerSizesEnum.AdSize_Banner);

        public static readonly BindableProperty AdBannerTypeProperty =
            BindableProperty.Create(nameof(AdBannerType), typeof(AdBannerTypeEnum), typeof(AdBanner), AdBannerTypeEnum.Standard);

        public AdBannerSizesEnum AdBannerSize
        {
            get => (AdBannerSizesEnum)GetValue(AdBannerSizeProperty);
            set => SetValue(AdBannerSizeProperty, value);
        }

        public AdBannerTypeEnum AdBannerType
        {
            get => (AdBannerTypeEnum)GetValue(AdBannerTypeProperty);
            set => SetValue(AdBannerTypeProperty, value);
        }
    }
}
