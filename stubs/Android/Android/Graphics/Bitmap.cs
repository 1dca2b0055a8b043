// Stand-in for Android.Graphics' Bitmap and BitmapFactory. Android's bitmaps are Skia's, so these
// hand on to SkiaSharp: a bitmap holds an SKBitmap (ARGB_8888 kept as premultiplied RGBA bytes, as
// on a device), BitmapFactory decodes with Skia's codecs (bounds only, or sub-sampled, as asked),
// scaling resamples and Compress encodes.
using System;
using System.IO;
using System.Linq;
using Android.Runtime;
using SkiaSharp;

namespace Android.Graphics
{
    [Register("android/graphics/Bitmap", DoNotGenerateAcw = true)]
    public sealed class Bitmap : Java.Lang.Object
    {
        SKBitmap bitmap;

        internal Bitmap(SKBitmap bitmap) { this.bitmap = bitmap; }

        public int Width => bitmap.Width;
        public int Height => bitmap.Height;
        public int RowBytes => bitmap.RowBytes;

        public Config GetConfig() => Config.Of(bitmap.ColorType);

        /// <summary>The pixels' memory, valid until the bitmap is disposed.</summary>
        public IntPtr LockPixels() => bitmap.GetPixels();
        public void UnlockPixels() { }

        /// <summary>Makes a bitmap of the colors (unpremultiplied ARGB, row by row).</summary>
        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            if (colors.Length < width * height)
                throw new Java.Lang.IndexOutOfBoundsException("colors length " + colors.Length + " < " + width * height);
            var result = new SKBitmap(new SKImageInfo(width, height, config.ColorType, config.ColorType == SKColorType.Rgb565 ? SKAlphaType.Opaque : SKAlphaType.Premul));
            var pixels = new SKColor[width * height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new SKColor(unchecked((uint)colors[i]));
            result.Pixels = pixels;
            return new Bitmap(result);
        }

        /// <summary>The source itself when it is already of that size, else a resampled copy.</summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src == null)
                throw new Java.Lang.NullPointerException("src");
            if (src.Width == dstWidth && src.Height == dstHeight)
                return src;
            var info = src.bitmap.Info.WithSize(dstWidth, dstHeight);
            return new Bitmap(src.bitmap.Resize(info, new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest)));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream) => bitmap.Encode(stream, format.Format, quality);

        /// <summary>Frees the pixels; the bitmap is not to be drawn or read after.</summary>
        public void Recycle()
        {
            bitmap?.Dispose();
            bitmap = null;
        }

        protected override void Dispose(bool disposing)
        {
            bitmap?.Dispose();
            bitmap = null;
            base.Dispose(disposing);
        }

        [Register("android/graphics/Bitmap$Config", DoNotGenerateAcw = true)]
        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Alpha8 = new Config(SKColorType.Alpha8);
            public static readonly Config Rgb565 = new Config(SKColorType.Rgb565);
            public static readonly Config Argb4444 = new Config(SKColorType.Argb4444);
            public static readonly Config Argb8888 = new Config(SKColorType.Rgba8888);

            Config(SKColorType colorType) { ColorType = colorType; }
            internal SKColorType ColorType { get; }

            internal static Config Of(SKColorType colorType)
            {
                switch (colorType) {
                    case SKColorType.Alpha8: return Alpha8;
                    case SKColorType.Rgb565: return Rgb565;
                    case SKColorType.Argb4444: return Argb4444;
                    case SKColorType.Rgba8888: return Argb8888;
                    default: return null;
                }
            }
        }

        [Register("android/graphics/Bitmap$CompressFormat", DoNotGenerateAcw = true)]
        public sealed class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            public static readonly CompressFormat Webp = new CompressFormat(SKEncodedImageFormat.Webp);

            CompressFormat(SKEncodedImageFormat format) { Format = format; }
            internal SKEncodedImageFormat Format { get; }
        }
    }

    [Register("android/graphics/BitmapFactory", DoNotGenerateAcw = true)]
    public static class BitmapFactory
    {
        [Register("android/graphics/BitmapFactory$Options", DoNotGenerateAcw = true)]
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeStream(Stream @is) => DecodeStream(@is, null, null);

        /// <summary>Decodes a drawable of the app's package (res/drawable*/NAME.* in base.apk); null
        /// for an id that no resource has or a file Skia can't read.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            var name = res.Name(id);
            var apk = Path.Combine(AppContext.BaseDirectory, "base.apk");
            if (name == null || !File.Exists(apk))
                return null;
            using (var package = System.IO.Compression.ZipFile.OpenRead(apk)) {
                var entry = package.Entries.FirstOrDefault(e => e.FullName.StartsWith("res/" + name.Value.type)
                    && Path.GetFileNameWithoutExtension(e.Name) == name.Value.name);
                if (entry == null)
                    return null;
                using (var stream = entry.Open())
                    return DecodeStream(stream);
            }
        }

        /// <summary>Decodes the image the stream holds, or gives null (and -1 bounds) for what Skia
        /// can't read. With InJustDecodeBounds only the bounds are read; an InSampleSize above 1
        /// decodes at that fraction of the size, rounded down to a power of two.</summary>
        public static Bitmap DecodeStream(Stream @is, Rect outPadding, Options opts)
        {
            var bytes = new MemoryStream();
            @is.CopyTo(bytes);
            using var data = SKData.CreateCopy(bytes.ToArray());
            using var codec = SKCodec.Create(data);
            if (opts != null)
                opts.OutWidth = opts.OutHeight = -1;
            if (codec == null)
                return null;
            var sample = 1;
            while (opts != null && sample * 2 <= opts.InSampleSize)
                sample *= 2;
            var info = new SKImageInfo(Math.Max(1, codec.Info.Width / sample), Math.Max(1, codec.Info.Height / sample), SKColorType.Rgba8888, SKAlphaType.Premul);
            if (opts != null) {
                opts.OutWidth = info.Width;
                opts.OutHeight = info.Height;
                if (opts.InJustDecodeBounds)
                    return null;
            }
            var full = SKBitmap.Decode(codec, codec.Info.WithColorType(SKColorType.Rgba8888).WithAlphaType(SKAlphaType.Premul));
            if (full == null || sample == 1)
                return full == null ? null : new Bitmap(full);
            using (full)
                return new Bitmap(full.Resize(info, new SKSamplingOptions(SKFilterMode.Linear)));
        }
    }
}
