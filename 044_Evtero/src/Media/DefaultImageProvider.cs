/*
 * Decodes images by probing the stream against ZPVR, PVR, WebP, BSVG and SVG in that order and
 * handing it to the first format that claims it; encoding is not supported. The stream is rewound
 * before each probe and again before decoding, so it must be seekable. The overloads without an
 * option use ImageOption.DefaultImageOption, and async decoding runs the synchronous path on the
 * thread pool.
 */
using Evtero.Graphics;
using Evtero.Images;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Media {
    public class DefaultImageProvider : IImageProvider {
        protected readonly IGraphicsDevice Device;
        protected readonly ImageConversionTable Table;

        public DefaultImageProvider(IGraphicsDevice device, ImageConversionTable table) {
            this.Device = device;
            this.Table = table;
        }

        public Image Decode(Stream stream) => Decode(stream, ImageOption.DefaultImageOption);

        public Task<Image> DecodeAsync(Stream stream) => DecodeAsync(stream, ImageOption.DefaultImageOption);

        /// <summary>
        /// Subclasses may override CanEncode and Encode together; EncodeAsync is not virtual and
        /// stays unsupported.
        /// </summary>
        public virtual bool CanEncode(BitmapImage image, ImageFormat format) => false;

        public virtual void Encode(Stream st, BitmapImage bitmapImage, ImageFormat format) => throw new NotSupportedException();

        /// <summary>
        /// Throws as soon as it is called rather than returning a faulted task.
        /// </summary>
        public Task EncodeAsync(Stream st, BitmapImage bitmapImage, ImageFormat format) {
            throw new NotSupportedException();
        }

        public virtual Task<Image> DecodeAsync(Stream stream, ImageOption option) {
            return Task.Run(() => Decode(stream, option));
        }

        /// <summary>
        /// First match wins, so a stream claimed by both ZPVR and PVR, or by BSVG and SVG, goes to
        /// the earlier one. WebP gets the graphics device, the others get the conversion table.
        /// </summary>
        public virtual Image Decode(Stream stream, ImageOption option) {
            stream.Seek(0, SeekOrigin.Begin);
            if (ZpvrImage.IsCompatible(stream)) {
                stream.Seek(0, SeekOrigin.Begin);
                return ZpvrImage.CreateImage(stream, option, this.Table);
            }

            stream.Seek(0, SeekOrigin.Begin);
            if (PvrImage.IsCompatible(stream)) {
                stream.Seek(0, SeekOrigin.Begin);
                return PvrImage.CreateImage(stream, option, this.Table);
            }

            stream.Seek(0, SeekOrigin.Begin);
            if (WebpImage.IsCompatible(stream)) {
                stream.Seek(0, SeekOrigin.Begin);
                return WebpImage.CreateImage(stream, option, this.Device);
            }

            stream.Seek(0, SeekOrigin.Begin);
            if (BsvgImage.IsCompatible(stream)) {
                stream.Seek(0, SeekOrigin.Begin);
                return BsvgImage.CreateImage(stream, option, this.Table, false);
            }

            stream.Seek(0, SeekOrigin.Begin);
            if (SvgImage.IsCompatible(stream)) {
                stream.Seek(0, SeekOrigin.Begin);
                return SvgImage.CreateImage(stream, option, this.Table);
            }

            // No format matched; unlike the audio provider, the stream is left where the last
            // probe stopped.
            return null;
        }
    }
}
