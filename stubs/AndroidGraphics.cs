// Stand-in: Android.Graphics of Xamarin.Android. Bitmaps are decoded, scaled, drawn and encoded for real with
// SkiaSharp; Color.ParseColor accepts #RRGGBB and #AARRGGBB and throws on anything else.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using Stubs;

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal = 0, Bold = 1 }

    public class Typeface : Java.Lang.Object { }

    public class Rect : Java.Lang.Object { }

    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Black => new Color(unchecked((int)0xFF000000));
        /// <summary>
        /// ParseColor throws on colour names such as "red", which Android accepts.
        /// </summary>
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));

        public static Color ParseColor(string colorString)
        {
            if (colorString != null && colorString.StartsWith("#") && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xFF000000 : value)));
            }
            throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        public static implicit operator int(Color color) => color.argb;
        public override string ToString() => "#" + unchecked((uint)argb).ToString("X8");
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat { Jpeg, Png }
        public enum Config { Argb8888 }

        internal readonly SKBitmap Native;
        internal Bitmap(SKBitmap native) { Native = native; }

        public int Width => Native.Width;
        public int Height => Native.Height;

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0) throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            return new Bitmap(new SKBitmap(width, height));
        }

        public static Bitmap CreateScaledBitmap(Bitmap source, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth <= 0 || dstHeight <= 0) throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            return new Bitmap(source.Native.Resize(new SKImageInfo(dstWidth, dstHeight),
                                                   new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest)));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(Native))
            using (var data = image.Encode(format == CompressFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, quality))
            {
                data.SaveTo(stream);
            }
            // Always true in this stub; Android returns false when compression fails.
            return true;
        }

        /// <summary>
        /// Does nothing in this stub; Android frees the pixel memory and marks the bitmap recycled,
        /// after which drawing it throws.
        /// </summary>
        public void Recycle() { }
    }

    public class Canvas : Java.Lang.Object
    {
        readonly SKCanvas canvas;
        public Canvas(Bitmap bitmap) { canvas = new SKCanvas(bitmap.Native); }
        /// <summary>
        /// SKCanvas.Clear replaces every pixel with the colour, so a translucent colour is not
        /// blended as Android's DrawColor would blend it over the pixels.
        /// </summary>
        public void DrawColor(Color color) => canvas.Clear(new SKColor(unchecked((uint)(int)color)));
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InPurgeable { get; set; }
            public bool InJustDecodeBounds { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public string OutMimeType { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts = null) =>
            Decode(SKCodec.Create(SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length))), opts);

        /// <summary>The stream is read to its end, as the platform does.</summary>
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            return DecodeByteArray(copy.ToArray(), 0, (int)copy.Length, opts);
        }

        public static Bitmap DecodeFile(string pathName, Options opts = null) =>
            File.Exists(pathName) ? Decode(SKCodec.Create(pathName), opts) : null;

        public static Task<Bitmap> DecodeFileAsync(string pathName) => Task.FromResult(DecodeFile(pathName));

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            var name = Android.Content.Res.Resources.Find(id)?.Name;
            // Only a PNG under drawable is looked up; Android picks among density-qualified
            // folders and other image formats.
            return name == null ? null : DecodeFile(Path.Combine(PhoneState.ResourcesDirectory, "drawable", name + ".png"));
        }

        /// <summary>
        /// Null for data that is no image. With InJustDecodeBounds only the size and type are read from
        /// the header and null comes back.
        /// </summary>
        static Bitmap Decode(SKCodec codec, Options opts)
        {
            using (codec)
            {
                if (codec == null) return null;
                if (opts != null)
                {
                    opts.OutWidth = codec.Info.Width;
                    opts.OutHeight = codec.Info.Height;
                    opts.OutMimeType = "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
                    if (opts.InJustDecodeBounds) return null;
                }
                return new Bitmap(SKBitmap.Decode(codec));
            }
        }
    }
}
