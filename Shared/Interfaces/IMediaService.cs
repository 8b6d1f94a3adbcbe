/*
 * Platform image resizing of image bytes, to a given size or within bounds.
 */
namespace Shared.Interfaces
{
    public interface IMediaService
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);
        byte[] ResizeBitmapKeepAspect(byte[] imageData, int maxWidth, int maxHeight);
    }
}
