/*
 * Image provider that never reads the stream. Decodes give null and async decodes give a completed
 * task holding null. CanEncode is false, and encodes do nothing, unlike DefaultImageProvider,
 * which throws.
 */
using System.IO;
using Evtero.Graphics;
using Evtero.Images;
using Evtero.Media;
using Evtero.Threading;

namespace Evtero.Media.NullMedia {
    internal class NullImageProvider : IImageProvider {
        public Image Decode(Stream stream, ImageOption option) => null;
        public Image Decode(Stream stream) => null;        

        public bool CanEncode(BitmapImage image, ImageFormat format) => false;

        /// <summary>
        /// Returns without error, so callers can't tell that nothing was written; CanEncode reports
        /// false for every format.
        /// </summary>
        public void Encode(Stream st, BitmapImage bitmapImage, ImageFormat format) {; }

        public System.Threading.Tasks.Task<Image> DecodeAsync(Stream stream, ImageOption option)
        => System.Threading.Tasks.Task.FromResult(default(Image));

        public System.Threading.Tasks.Task<Image> DecodeAsync(Stream stream) => DecodeAsync(stream, ImageOption.DefaultImageOption);

        public System.Threading.Tasks.Task EncodeAsync(Stream st, BitmapImage bitmapImage, ImageFormat format)
        => System.Threading.Tasks.Task.CompletedTask;
    }
}
