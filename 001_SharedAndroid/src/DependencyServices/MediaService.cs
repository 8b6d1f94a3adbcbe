/*
 * Resizes images with Android's bitmap APIs while keeping their aspect ratio. ResizeImage and the
 * byte-array ResizeBitmapKeepAspect decode encoded image bytes, scale them and re-encode them as
 * JPEG at quality 100, recycling the bitmaps they create. The Bitmap overload of
 * ResizeBitmapKeepAspect picks a target size by routing to the Check, Shrink and Grow helpers.
 * Those helpers step the driving side one pixel at a time and derive the other side from the
 * ratio. The two GetImageSize methods read only an image's dimensions, without decoding its
 * pixels.
 */
using System.IO;
using Android.Graphics;
using Shared.Interfaces;
using Shared.Models;

[assembly: Xamarin.Forms.Dependency(typeof(SharedAndroid.DependencyServices.MediaService))]
namespace SharedAndroid.DependencyServices
{
    public class MediaService : IMediaService
    {
        /// <summary>
        /// Fits the longer side to its target and divides the other side by the same ratio. For
        /// example, a 3000x4000 image with height 1000 gives ratio 4 and a result of 750x1000. Only
        /// one of width or height is used for any given image.
        /// </summary>
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            // Load the bitmap
            var option = new BitmapFactory.Options
            {
                InPurgeable = true
            };

            var originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, option);

            var newHeight = 0f;
            var newWidth = 0f;

            var originalHeight = originalImage.Height;
            var originalWidth = originalImage.Width;

            // Square images take the else branch and are fitted by width.
            if (originalHeight > originalWidth)
            {
                newHeight = height;
                var ratio = originalHeight / height;
                newWidth = originalWidth / ratio;
            }
            else
            {
                newWidth = width;
                var ratio = originalWidth / width;
                newHeight = originalHeight / ratio;
            }

            // Sizes are truncated to whole pixels, so 749.9 becomes 749.
            var scaledImage = Bitmap.CreateScaledBitmap(originalImage, (int)newWidth, (int)newHeight, true);
            // The decoded bitmap is recycled as soon as it is scaled, unless scaling handed it back.
            if (scaledImage != originalImage) originalImage.Recycle();
            originalImage = scaledImage;

            using (var memStream = new MemoryStream())
            {
                // The scaled bitmap is recycled before returning, so only the JPEG bytes survive
                // the call.
                originalImage.Compress(Bitmap.CompressFormat.Jpeg, 100, memStream);
                originalImage.Recycle();
                return memStream.ToArray();
            }
        }

        /// <summary>
        /// Chooses the final size within maxWidth by maxHeight. Width strictly greater than height
        /// counts as landscape, so squares go the portrait way. The ratio is always long side over
        /// short side: 800x400 into 300x300 gives ratio 2 and shrinks to 300x150, while 200x100
        /// into the same box grows to 300x150.
        /// </summary>
        public Bitmap ResizeBitmapKeepAspect(Bitmap image, int maxWidth, int maxHeight)
        {


            var originalWidth = image.Width;
            var originalHeight = image.Height;

            var landscape = originalWidth > originalHeight;

            float ratioBitmap;
            var finalWidth = 0;
            var finalHeight = 0;

            if (landscape)
            {
                ratioBitmap = (float)originalWidth / (float)originalHeight;

                // A long side already at its limit needs no loop unless the short side is too big.
                if (originalWidth == maxWidth)
                {
                    CheckForHeightAdjustmentAfterWidthIsEqual(ref finalWidth, ref finalHeight, maxWidth, maxHeight, ratioBitmap, originalWidth,
                        originalHeight);
                }
                else if (originalWidth > maxWidth || originalHeight > maxHeight)
                {
                    ShrinkLandscapeUntilBothFit(ref finalWidth, ref finalHeight, maxWidth, maxHeight, ratioBitmap, originalWidth,
                        originalHeight);
                }
                else
                {
                    GrowLandscapeUntilBothFit(ref finalWidth, ref finalHeight, maxWidth, maxHeight, ratioBitmap, originalWidth,
                        originalHeight);
                }
            }
            else
            {
                ratioBitmap = (float)originalHeight / (float)originalWidth;

                if (originalHeight == maxHeight)
                {
                    CheckForWidthAdjustmentAfterHeightIsEqual(ref finalWidth, ref finalHeight, maxWidth, maxHeight, ratioBitmap, originalWidth,
                        originalHeight);
                }
                else if (originalHeight > maxHeight || originalWidth > maxWidth)
                {
                    ShrinkPortraitUntilBothFit(ref finalWidth, ref finalHeight, maxWidth, maxHeight, ratioBitmap, originalWidth,
                        originalHeight);
                }
                else
                {
                    GrowPortraitUntilBothFit(ref finalWidth, ref finalHeight, maxWidth, maxHeight, ratioBitmap, originalWidth,
                        originalHeight);
                }
            }

            // The input bitmap is not recycled here. When the size is unchanged,
            // CreateScaledBitmap may return the same instance, which the byte overload checks for.
            image = Bitmap.CreateScaledBitmap(image, finalWidth, finalHeight, true);

            return image;
        }

        /// <summary>
        /// Decodes the bytes, resizes them with the Bitmap overload and returns them as JPEG at
        /// quality 100.
        /// </summary>
        public byte[] ResizeBitmapKeepAspect(byte[] imageData, int maxWidth, int maxHeight)
        {
            var option = new BitmapFactory.Options
            {
                InPurgeable = true
            };

            var decodedImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, option);
            var image = ResizeBitmapKeepAspect(decodedImage, maxWidth, maxHeight);
            // Recycling is skipped when scaling returned the decoded bitmap itself, since that one
            // is still compressed below.
            if (image != decodedImage) decodedImage.Recycle();
            using var memStream = new MemoryStream();
            image.Compress(Bitmap.CompressFormat.Jpeg, 100, memStream);
            image.Recycle();
            return memStream.ToArray();
        }

        /// <summary>
        /// Handles the portrait case where height already equals maxHeight: an image that is too
        /// wide is shrunk, otherwise the original size is kept.
        /// </summary>
        public void CheckForWidthAdjustmentAfterHeightIsEqual(ref int finalWidth, ref int finalHeight, int maxWidth, int maxHeight,
            float ratioBitmap,
            int width, int height)
        {
            if (width > maxWidth)
            {
                ShrinkPortraitUntilBothFit(ref finalWidth, ref finalHeight, maxWidth, maxHeight, ratioBitmap, width, height);
            }
            else
            {
                finalHeight = maxHeight;
                finalWidth = width;
            }
        }

        /// <summary>
        /// Landscape counterpart: an image that is too tall is shrunk, otherwise the original size
        /// is kept.
        /// </summary>
        public void CheckForHeightAdjustmentAfterWidthIsEqual(ref int finalWidth, ref int finalHeight, int maxWidth, int maxHeight,
            float ratioBitmap,
            int width, int height)
        {
            if (height > maxHeight)
            {
                ShrinkLandscapeUntilBothFit(ref finalWidth, ref finalHeight, maxWidth, maxHeight, ratioBitmap, width, height);
            }
            else
            {
                finalWidth = maxWidth;
                finalHeight = height;
            }
        }

        /// <summary>
        /// Lowers width one pixel per pass and recomputes height as width divided by the ratio,
        /// truncated, until both sides fit. Width and height are local copies, and only the final
        /// pair goes out through the ref parameters.
        /// </summary>
        public void ShrinkLandscapeUntilBothFit(ref int finalWidth, ref int finalHeight, int maxWidth, int maxHeight, float ratioBitmap,
            int width, int height)
        {
            while (width > maxWidth || height > maxHeight)
            {
                width -= 1;

                height = (int)(width / ratioBitmap);
            }

            finalHeight = height;
            finalWidth = width;
        }

        /// <summary>
        /// Same as the landscape shrink with the roles swapped: height drives, and width is height
        /// divided by the ratio.
        /// </summary>
        public void ShrinkPortraitUntilBothFit(ref int finalWidth, ref int finalHeight, int maxWidth, int maxHeight, float ratioBitmap,
            int width, int height)
        {
            while (width > maxWidth || height > maxHeight)
            {
                height -= 1;

                width = (int)(height / ratioBitmap);
            }

            finalHeight = height;
            finalWidth = width;
        }

        /// <summary>
        /// Raises width one pixel per pass while both sides are below their limits, so it stops as
        /// soon as either side reaches its limit; for example, 200x100 into 300x300 ends at
        /// 300x150.
        /// </summary>
        public void GrowLandscapeUntilBothFit(ref int finalWidth, ref int finalHeight, int maxWidth, int maxHeight, float ratioBitmap,
            int width, int height)
        {
            while (width < maxWidth && height < maxHeight)
            {
                width += 1;

                height = (int)(width / ratioBitmap);
            }

            finalHeight = height;
            finalWidth = width;
        }

        /// <summary>
        /// Portrait growth driven by height; for example, 100x200 into 300x300 ends at 150x300.
        /// </summary>
        public void GrowPortraitUntilBothFit(ref int finalWidth, ref int finalHeight, int maxWidth, int maxHeight, float ratioBitmap,
            int width, int height)
        {
            while (width < maxWidth && height < maxHeight)
            {
                height += 1;

                width = (int)(height / ratioBitmap);
            }

            finalHeight = height;
            finalWidth = width;
        }

        /// <summary>
        /// InJustDecodeBounds makes the decoder fill OutWidth and OutHeight without allocating
        /// pixels. The stream is read, so its position moves.
        /// </summary>
        public BitmapFactory.Options GetImageSizeFromStream(Stream stream)
        {
            var bounds = new BitmapFactory.Options { InJustDecodeBounds = true };

            BitmapFactory.DecodeStream(stream, null, bounds);

            return bounds;
        }

        /// <summary>
        /// Same bounds-only decode, for a file path.
        /// </summary>
        public BitmapFactory.Options GetImageSizeFromPath(string stringPath)
        {
            var bounds = new BitmapFactory.Options { InJustDecodeBounds = true };

            BitmapFactory.DecodeFile(stringPath, bounds);

            return bounds;
        }
    }
}
