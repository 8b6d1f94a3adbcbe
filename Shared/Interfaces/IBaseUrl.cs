/*
 * Platform service that returns a base address as a string.
 */
namespace Shared.Interfaces
{
    public interface IBaseUrl
    {
        string Get();
    }
}
