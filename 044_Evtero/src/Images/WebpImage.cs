/*
 * Buffers the whole stream, pins it and hands it to the platform decoder. The bitstream features
 * give the source size, and the config starts from the library defaults. Scaling options are set
 * when OutSize applies, and the output points straight into a new BitmapImage so the decoder
 * writes its pixels in place.
 */
using System;
using System.IO;
using Evtero.Graphics;

namespace Evtero.Images
{
    /// <summary>
    /// Decodes WebP through the platform's WebPNative into premultiplied 32-bit pixels, in BGRA
    /// where the device takes it, else RGBA; with FitOutSize the decoder scales to OutSize.
    /// </summary>
    public static class WebpImage
    {
        /// <summary>
        /// "RIFF", the size, then "WEBP".
        /// </summary>
        public static bool IsCompatible(Stream stream)
        {
            long position = stream.Position;
            try
            {
                var header = new byte[12];
                int read = 0;
                // Read may return fewer bytes than asked, so this loops until all twelve are in; a
                // stream that ends sooner is not WebP.
                while (read < header.Length)
                {
                    int n = stream.Read(header, read, header.Length - read);
                    if (n <= 0)
                        return false;
                    read += n;
                }
                // Bytes 4 to 7 hold the RIFF size and are not checked.
                return header[0] == 'R' && header[1] == 'I' && header[2] == 'F' && header[3] == 'F'
                       && header[8] == 'W' && header[9] == 'E' && header[10] == 'B' && header[11] == 'P';
            }
            finally
            {
                stream.Position = position;
            }
        }

        public static unsafe Image CreateImage(Stream stream, ImageOption option, IGraphicsDevice device)
        {
            var native = WebPNative.Instance;
            if (native == null)
                return null;
            byte[] bytes;
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                bytes = memory.ToArray();
            }

            fixed (byte* data = bytes)
            {
                if (!native.GetFeatures(data, bytes.Length, out var features))
                    return null;

                WebPDecoderConfig config;
                // Defaults are filled before any field is set, because initialising afterwards
                // would overwrite the scaling and output settings.
                if (!native.InitDecoderConfig(&config))
                    return null;

                int width = features.width;
                int height = features.height;
                if ((option.Scale & Option.Scale.FitOutSize) != 0 && option.OutSize.Width > 0 && option.OutSize.Height > 0)
                {
                    if ((option.Scale & Option.Scale.KeepAspectRatio) != 0)
                    {
                        // The smaller ratio fits both sides: 400x200 into 100x100 gives 0.25 and
                        // so 100x50. Adding 0.5 rounds to the nearest pixel, and Math.Max keeps
                        // each side at least one pixel.
                        float scale = Math.Min((float)option.OutSize.Width / width, (float)option.OutSize.Height / height);
                        width = Math.Max(1, (int)(width * scale + 0.5f));
                        height = Math.Max(1, (int)(height * scale + 0.5f));
                    }
                    else
                    {
                        width = option.OutSize.Width;
                        height = option.OutSize.Height;
                    }
                    config.options.use_scaling = 1;
                    config.options.scaled_width = width;
                    config.options.scaled_height = height;
                }

                // Without a device, or when RGBA is preferred, the output is RGBA.
                bool bgra = option.PrefferedFormat != SurfaceFormat.Rgba8888 && device != null && device.CheckFormatSupport(SurfaceFormat.Bgra8888);
                SurfaceFormat format = bgra ? SurfaceFormat.Bgra8888 : SurfaceFormat.Rgba8888;
                var image = new BitmapImage(format, width, height, true);
                // Decoded straight into the image's own memory.
                config.output.colorspace = bgra ? WEBP_CSP_MODE.MODE_bgrA : WEBP_CSP_MODE.MODE_rgbA;
                // With external memory the decoder writes into the image's buffer, bounded by the
                // stride and size given here, instead of allocating its own.
                config.output.is_external_memory = 1;
                config.output.data.RGBA.rgba = image.GetData();
                config.output.data.RGBA.stride = image.GetPitch();
                config.output.data.RGBA.size = (UIntPtr)image.GetDataSize();
                if (!native.Decode(data, bytes.Length, &config))
                {
                    // The image is freed on failure because nothing else holds it.
                    image.Dispose();
                    return null;
                }
                native.FreeDecBuffer(&config.output);
                return image;
            }
        }
    }
}
