/*
 * Turns the loaded bytes directly into a Texture2D through TextureReader, using the image provider
 * and platform.
 */
using System.IO;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Media;
using Evtero.Platform;

namespace Evtero.Scene.Components.AsyncLoader
{
    public class TextureAsyncLoader: AsyncLoaderComponent<Texture2D>
    {
        private readonly IPlatform _platform;

        private readonly IImageProvider _imageProvider;

        /// <summary>
        /// Unlike SpriteFrameSheetAsyncLoader, this constructor takes the factory first, then the
        /// provider, then the platform.
        /// </summary>
        public TextureAsyncLoader(IAsyncLoaderFactory asyncLoaderFactory, IImageProvider imageProvider, IPlatform platform)
            : base(asyncLoaderFactory)
        {
            _imageProvider = imageProvider;
            _platform = platform;
        }

        /// <summary>
        /// Runs on the loader's worker thread; any exception is reported as CannotCreateResult.
        /// </summary>
        protected override Texture2D CreateResult(Stream stream)
        {
            return TextureReader.ReadTexture(stream, _imageProvider, _platform);
        }
    }
}
