/*
 * Opens the Xamarin.Essentials share sheet for the app's store listing, a blog post or a
 * notification, and registers this class with the Xamarin.Forms dependency service. Each method
 * sets the popover source bounds in the same way and awaits the share request; the blog and
 * notification methods change the request they are given.
 */
using System.Drawing;
using System.Threading.Tasks;
using Shared.Interfaces;
using Shared.Models;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(SharedAndroid.Renderers.XamarinEssentialsShare))]
namespace SharedAndroid.Renderers
{
    public class XamarinEssentialsShare : IXamarinEssentialsShare
    {
        public async Task ShareAppStoreListing()
        {
            // A settings flag replaces the current store URL with a fixed site link. The bounds
            // give a zero-size point at (0, 20) only on an iOS tablet. On Android that check is
            // false, so the bounds are empty.
            var request = new ShareTextRequest
            {
                Subject = AppSettings.CurrentAppNameText,
                Uri = AppSettings.IsDisneyCountdown ? "https://www.app-site.example/app" : AppSettings.CurrentAppStoreUrl,
                Title = $"You should check out the {AppSettings.CurrentAppNameText} App!",
                PresentationSourceBounds = DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet ? new Rectangle(0, 20, 0, 0) : System.Drawing.Rectangle.Empty
            };
            await Share.RequestAsync(request);
        }

        public async Task ShareBlogPost(ShareTextRequest shareRequest)
        {
            // Sets the bounds on the caller's own request object before sharing it.
            shareRequest.PresentationSourceBounds = DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet ? new Rectangle(0, 20, 0, 0) : System.Drawing.Rectangle.Empty;
            await Share.RequestAsync(shareRequest);
        }

        public async Task ShareNotification(ShareTextRequest shareRequest)
        {
            // Same bounds rule as ShareBlogPost, set on the request that is passed in.
            shareRequest.PresentationSourceBounds = DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet ? new Rectangle(0, 20, 0, 0) : System.Drawing.Rectangle.Empty;
            await Share.RequestAsync(shareRequest);
        }
    }
}
