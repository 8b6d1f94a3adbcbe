/*
 * Registers the Android IBaseUrl service, whose Get returns the root URL of the app's bundled
 * assets folder.
 */
using Shared.Interfaces;
using Shared.Models;

[assembly: Xamarin.Forms.Dependency(typeof(SharedAndroid.DependencyServices.BaseUrl_Android))]
namespace SharedAndroid.DependencyServices
{
    public class BaseUrl_Android : IBaseUrl
    {
        public string Get()
        {
            return "file:///android_asset/";
        }
    }
}
