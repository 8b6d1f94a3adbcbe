/*
 * Share-sheet calls for the store listing, a blog post or a notification, using Xamarin.Essentials
 * request types.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Shared.Interfaces
{
    public interface IXamarinEssentialsShare
    {
        Task ShareAppStoreListing();
        Task ShareBlogPost(ShareTextRequest shareRequest);
        Task ShareNotification(ShareTextRequest shareRequest);
    }
}
