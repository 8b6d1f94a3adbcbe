/*
 * Registers the Android network service, which hands each caller a new AndroidClientHandler so
 * that HttpClient requests use the platform's native HTTP stack.
 */
using System.Net.Http;
using Shared.Interfaces;
using Xamarin.Android.Net;

[assembly: Xamarin.Forms.Dependency(typeof(SharedAndroid.DependencyServices.MyOwnNetService))]
namespace SharedAndroid.DependencyServices
{
    public class MyOwnNetService : IMyOwnNetService
    {
        public HttpClientHandler GetHttpClientHandler()
        {
            return new AndroidClientHandler();
        }
    }
}
