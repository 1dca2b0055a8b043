/*
 * Turns the loaded bytes into a sprite frame sheet. The texture is decoded with the image provider
 * and platform, and SpriteFrameSheet.Create then wraps it.
 */
using System.IO;
using Evtero.Content;
using Evtero.Media;
using Evtero.Platform;
using Evtero.Sprite;
using Evtero.Images;

namespace Evtero.Scene.Components.AsyncLoader
{
    public class SpriteFrameSheetAsyncLoader: AsyncLoaderComponent<SpriteFrameSheet>
    {
        private readonly IPlatform _platform;

        private readonly IImageProvider _imageProvider;
        
        public SpriteFrameSheetAsyncLoader(IPlatform platform, IImageProvider imageProvider, IAsyncLoaderFactory asyncLoaderFactory)
            : base(asyncLoaderFactory)
        {
            _platform = platform;
            _imageProvider = imageProvider;
        }

        /// <summary>
        /// The base class passes a read-only in-memory copy of the data; a throw here becomes
        /// CannotCreateResult.
        /// </summary>
        protected override SpriteFrameSheet CreateResult(Stream stream)
        {
            return SpriteFrameSheet.Create(TextureReader.ReadTexture(stream, _imageProvider, _platform));
        }
    }
}
