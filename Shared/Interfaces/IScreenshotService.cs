/*
 * Platform service that captures the screen as image bytes.
 */
namespace Shared.Interfaces
{
    public interface IScreenshotService
    {
        byte[] Capture();
    }
}
