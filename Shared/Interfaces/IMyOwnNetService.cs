/*
 * Platform service that supplies the HttpClientHandler used for network calls.
 */
using System.Net.Http;

namespace Shared.Interfaces
{
    public interface IMyOwnNetService
    {
        HttpClientHandler GetHttpClientHandler();
    }
}
