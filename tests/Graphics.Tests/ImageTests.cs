/*
 * Tests the engine's image readers: hand-built PVR files, a zlib-packed ZPVR, PNG scaling through
 * the Android loader, and WebP and SVG files loaded as textures through the content manager and
 * drawn on the GL platform. The Pvr helper writes a header of thirteen 32-bit words. The pixel
 * bytes after it count up from 0, so each test can predict exactly which bytes a level or pixel
 * holds.
 */
using System;
using System.IO;
using System.IO.Compression;
using Evtero;
using Evtero.Graphics;
using Evtero.Images;

namespace Graphics.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// A PVR 3 file: header, no metadata, then each level of 4-byte pixels of the given
        /// channel order ("bgra" and so on) with the byte values first, first + 1, ...
        /// </summary>
        private static byte[] Pvr(string channels, int width, int height, int levels, uint flags = 0, uint version = PvrImage.Version3)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // Channel names are packed one character per byte, first channel lowest, and every
            // channel is 8 bits.
            uint channelNames = 0, channelBits = 0;
            for (int i = 0; i < 4; i++)
            {
                // For "rgba", byte 0 holds 'r' and byte 3 holds 'a'.
                channelNames |= (uint)channels[i] << (8 * i);
                channelBits |= 8u << (8 * i);
            }
            // The header words are, in order: version, flags, channel names, channel bits, two
            // zeros, height, width, three ones, the level count, and a final 0 for no metadata.
            foreach (uint value in new uint[] { version, flags, channelNames, channelBits, 0, 0, (uint)height, (uint)width, 1, 1, 1, (uint)levels, 0 })
                writer.Write(value);
            byte next = 0;
            for (int level = 0; level < levels; level++)
            {
                // Each level halves both sides, down to a minimum of 1. For 4 x 2 with two levels,
                // level 0 holds 8 pixels (bytes 0 to 31) and level 1 is 2 x 1.
                int pixels = Math.Max(width >> level, 1) * Math.Max(height >> level, 1);
                for (int i = 0; i < pixels * 4; i++)
                    writer.Write(next++);
            }
            return stream.ToArray();
        }

        private static byte[] Bytes(IntPtr data, int count)
        {
            var bytes = new byte[count];
            System.Runtime.InteropServices.Marshal.Copy(data, bytes, 0, count);
            return bytes;
        }

        [Fact]
        public void PvrLevelsFollowTheHeaderAndPremultipliedFlag()
        {
            // A 4 x 2 image with two levels and flags 0x02, which the test expects to mark the
            // alpha as premultiplied.
            var stream = new MemoryStream(Pvr("rgba", 4, 2, 2, flags: 0x02));

            Assert.True(PvrImage.IsCompatible(stream));
            using Image image = PvrImage.CreateImage(stream, ImageOption.DefaultImageOption, null);

            Assert.Equal(SurfaceFormat.Rgba8888, image.GetFormat());
            Assert.True(image.PremultipliedAlpha);
            Assert.Equal(new[] { 4, 2 }, new[] { image.GetWidth(), image.GetHeight() });
            Assert.Equal(2, image.MipmapArray.Descriptions.Length);
            // Level 1 is 4 >> 1 by 2 >> 1.
            Assert.Equal(new[] { 2, 1 }, new[] { image.MipmapArray.Descriptions[1].Width, image.MipmapArray.Descriptions[1].Height });
            // The second level starts right after the 4 x 2 x 4 bytes of the first.
            Assert.Equal(new byte[] { 32, 33, 34, 35 }, Bytes(image.MipmapArray.Data[1, 0], 4));
        }

        [Fact]
        public void ConversionTableTurnsBgraIntoRgba()
        {
            var table = new ImageConversionTable();
            // Asks the reader to turn Bgra input into Rgba output.
            table.SetInOutFormat(SurfaceFormat.Bgra, SurfaceFormat.Rgba);

            using Image image = PvrImage.CreateImage(new MemoryStream(Pvr("bgra", 1, 1, 1)), ImageOption.DefaultImageOption, table);

            Assert.Equal(SurfaceFormat.Rgba8888, image.GetFormat());
            // Flags are 0 here, so the alpha is not premultiplied.
            Assert.False(image.PremultipliedAlpha);
            // The single pixel is written as bytes 0, 1, 2, 3 in b, g, r, a order, so swapping to
            // rgba gives 2, 1, 0, 3.
            Assert.Equal(new byte[] { 2, 1, 0, 3 }, Bytes(image.GetData(), 4));
            Assert.Equal(new Color(2, 1, 0, 3), image.GetPixel(0, 0));
        }

        [Fact]
        public void OtherPvrVersionsAndTruncatedFilesAreNotRead()
        {
            // For a version other than PvrImage.Version3, both the check and CreateImage refuse
            // the data; CreateImage returns null rather than throwing.
            Assert.False(PvrImage.IsCompatible(new MemoryStream(Pvr("rgba", 1, 1, 1, version: 0x02525650))));
            Assert.Null(PvrImage.CreateImage(new MemoryStream(Pvr("rgba", 1, 1, 1, version: 0x02525650)), default, null));
            // One byte short of the 2 x 2 level's 16 data bytes is enough for CreateImage to
            // return null.
            byte[] truncated = Pvr("rgba", 2, 2, 1);
            Array.Resize(ref truncated, truncated.Length - 1);
            Assert.Null(PvrImage.CreateImage(new MemoryStream(truncated), default, null));
        }

        [Fact]
        public void ZpvrIsAZlibPackedPvr()
        {
            var packed = new MemoryStream();
            // The four-byte ZPVR tag is written uncompressed ahead of the zlib stream.
            packed.Write(new byte[] { (byte)'Z', (byte)'P', (byte)'V', (byte)'R' });
            // leaveOpen keeps the stream usable after disposing the zlib stream, which flushes the
            // compressed bytes.
            using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
                zlib.Write(Pvr("rgba", 2, 1, 1));
            packed.Position = 0;

            // The tag makes the stream one that ZpvrImage accepts and PvrImage does not.
            Assert.True(ZpvrImage.IsCompatible(packed));
            Assert.False(PvrImage.IsCompatible(packed));
            using Image image = ZpvrImage.CreateImage(packed, default, null);

            // These are the second pixel of the 2 x 1 image, bytes 4 to 7 of the counting pattern,
            // so the unpacked data is the PVR that was written.
            Assert.Equal(new byte[] { 4, 5, 6, 7 }, Bytes(image.GetData() + 4, 4));
        }

        [Fact]
        public void AndroidImageKeepingItsAspectFitsInsideOutSize()
        {
            var png = new MemoryStream();
            // A blank 100 x 50 bitmap encoded as PNG; only its size matters.
            using (var bitmap = new SkiaSharp.SKBitmap(100, 50))
                bitmap.Encode(png, SkiaSharp.SKEncodedImageFormat.Png, 100);
            png.Position = 0;
            var option = new ImageOption { Scale = Option.Scale.FitOutSize | Option.Scale.KeepAspectRatio, OutSize = new Size(40, 40) };

            using Image image = Evtero.Platform.Android.AndroidImage.CreateImage(png, option);

            // Fitting 100 x 50 inside 40 x 40 with the aspect kept scales it by 0.4, giving 40 x
            // 20.
            Assert.Equal(new[] { 40, 20 }, new[] { image.GetWidth(), image.GetHeight() });
        }

        [System.Runtime.InteropServices.DllImport("libwebp")]
        private static extern unsafe UIntPtr WebPEncodeLosslessRGBA(byte* rgba, int width, int height, int stride, out IntPtr output);

        [System.Runtime.InteropServices.DllImport("libwebp")]
        private static extern void WebPFree(IntPtr data);

        /// <summary> 8x4, the left half red and the right half blue, losslessly encoded by libwebp. </summary>
        private static unsafe byte[] WebP()
        {
            // Rows of 8 RGBA pixels, 32 bytes per row; green stays 0.
            var rgba = new byte[8 * 4 * 4];
            for (int i = 0; i < 8 * 4; i++)
            {
                // i % 8 is the column: columns 0 to 3 are red and 4 to 7 are blue.
                bool left = i % 8 < 4;
                rgba[i * 4] = left ? (byte)255 : (byte)0;
                rgba[i * 4 + 2] = left ? (byte)0 : (byte)255;
                rgba[i * 4 + 3] = 255;
            }
            fixed (byte* data = rgba)
            {
                // libwebp allocates the output and returns its size; the bytes are copied before
                // WebPFree releases the buffer.
                int size = (int)WebPEncodeLosslessRGBA(data, 8, 4, 8 * 4, out IntPtr output);
                byte[] encoded = Bytes(output, size);
                WebPFree(output);
                return encoded;
            }
        }

        [Xunit.Theory]
        [Xunit.InlineData("picture.webp")]
        [Xunit.InlineData("picture.svg")]
        public void WebPAndSvgImagesLoadFromContentAsTextures(string name)
        {
            Evtero.Internal.NativeBindings.NativeInitializer.Initialize();
            // A fresh temporary folder for each run, deleted in the finally block even when an
            // assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), "images-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // Both files describe the same 8 x 4 picture, left half red and right half blue,
                // so one set of assertions serves either format.
                File.WriteAllBytes(Path.Combine(folder, name), name.EndsWith(".webp") ? WebP() : System.Text.Encoding.UTF8.GetBytes(
                    "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"8\" height=\"4\"><rect width=\"4\" height=\"4\" fill=\"#ff0000\"/>" +
                    "<rect x=\"4\" width=\"4\" height=\"4\" fill=\"#0000ff\"/></svg>"));
                using var platform = new GlTestPlatform(16, 16);
                using var game = new Game(platform);
                using var content = new Evtero.Content.ContentManager(game, new Evtero.Storage.FileStorage(folder));

                var texture = content.Load<Texture2D>(name);

                Xunit.Assert.Equal((8, 4), (texture.Width, texture.Height));
                game.AddChild(new DeferredTests.TextureComponent(game, texture));
                game.RunOneFrame();
                // (1, 1) falls in the red half and (6, 2) in the blue half; (12, 12) lies outside
                // the 8 x 4 picture.
                Xunit.Assert.Equal(new byte[] { 255, 0, 0, 255 }, platform.View.ReadPixel(1, 1));
                Xunit.Assert.Equal(new byte[] { 0, 0, 255, 255 }, platform.View.ReadPixel(6, 2));
                Xunit.Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(12, 12));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
