/*
 * Builds sprite frame sheets, either from a sprite description or from a plain image. In the
 * description path, the resource provider parses the stream into a SpriteResource, the texture
 * name is resolved against the resource's folder, and the texture is loaded through the content
 * manager. Each frame is then turned into a plain or nine-patch frame. The ReadTexture helpers
 * skip the description and wrap a single decoded image as a sheet by way of TextureReader and
 * SpriteFrameSheet.Create. Whenever parsing or texture loading gives null, the result is null.
 */
using Evtero.Graphics;
using Evtero.Images;
using Evtero.Media;
using Evtero.Platform;
using Evtero.Resource.Sprite;
using Evtero.Sprite;
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Content
{
    public class SpriteFrameSheetReader : IContentTypeReader<SpriteFrameSheet>
    {
        public object ReadObject(TypeReaderContext context, object instance)
        {
            return ReadType(context, instance);
        }

        public async Task<object> ReadObjectAsync(TypeReaderContext context, object instance)
        {
            return await ReadTypeAsync(context, instance);
        }

        /// <summary>
        /// Returns null when the provider does not recognise the stream as a sprite resource.
        /// </summary>
        public SpriteFrameSheet ReadType(TypeReaderContext context, object instance)
        {
            var mediaProviders = context.Support.MediaProviders;
            var provider = mediaProviders.GetProvider<IResourceProvider>();
            SpriteResource resource = provider.GetSpriteResource(context.Stream);

            if (null != resource)
            {
                var manager = context.Support.ContentManager;
                var directoryName = Path.GetDirectoryName(context.ResourceInfo.Name);
                // The texture name is relative to the sprite file. For example,
                // "sprites/hero.json" with TextureName "hero.png" resolves to "sprites/hero.png".
                resource.TextureName = Path.Combine(directoryName, resource.TextureName);
                return BuildType(resource, manager);
            }

            return null;
        }

        /// <summary>
        /// Parsing still happens synchronously; only the texture load is awaited.
        /// </summary>
        public async Task<SpriteFrameSheet> ReadTypeAsync(TypeReaderContext context, object instance)
        {
            var mediaProviders = context.Support.MediaProviders;
            var provider = mediaProviders.GetProvider<IResourceProvider>();
            SpriteResource resource = provider.GetSpriteResource(context.Stream);

            if (null != resource)
            {
                var manager = context.Support.ContentManager;
                var directoryName = Path.GetDirectoryName(context.ResourceInfo.Name);
                resource.TextureName = Path.Combine(directoryName, resource.TextureName);
                return await BuildTypeAsync(resource, manager);
            }

            return await Task.FromResult((SpriteFrameSheet)null); 
        }

        /// <summary>
        /// Public so callers holding an already parsed SpriteResource can build a sheet. The frames
        /// array is read before the texture load, but it is only used afterwards.
        /// </summary>
        public static SpriteFrameSheet BuildType(SpriteResource resource, IContentManager manager)
        {
            if (null != resource)
            {
                SpriteFrameResource[] frames = resource.Frames;
                Texture2D texture = manager.Load<Texture2D>(resource.TextureName);
                return BuildSpriteFrameSheet(texture, frames);
            }

            return null;
        }

        public static async Task<SpriteFrameSheet> BuildTypeAsync(SpriteResource resource, IContentManager manager)
        {
            if (null != resource)
            {
                SpriteFrameResource[] frames = resource.Frames;
                Texture2D texture = await manager.LoadAsync<Texture2D>(resource.TextureName);
                return BuildSpriteFrameSheet(texture, frames);
            }

            return await Task.FromResult((SpriteFrameSheet)null); 
        }

        /// <summary>
        /// If the texture is null, no sheet is built and null is returned. Otherwise the output has
        /// one frame per resource frame, in the same order.
        /// </summary>
        private static SpriteFrameSheet BuildSpriteFrameSheet(Texture2D texture, SpriteFrameResource[] frames)
        {
            if (null != texture)
            {
                var outFrames = new SpriteFrame[frames.Length];
                for(int i = 0; i < frames.Length; ++i)
                {
                    var f = frames[i];

                    // An invalid NinePatch rectangle marks a frame with no nine-patch data, so it
                    // becomes a plain SpriteFrame; any valid rectangle produces a NinePatchFrame.
                    if (Rectangle.IsValueInvalid(ref f.NinePatch))
                    {
                        outFrames[i] = new SpriteFrame(f.SourceRectangle,
                                                       f.Offset, f.Dimension,
                                                       texture.InverseWidth, texture.InverseHeight);
                    }
                    else
                    {
                        outFrames[i] = new NinePatchFrame(f.SourceRectangle,
                                                          f.Offset, f.Dimension,
                                                          f.NinePatch,
                                                          texture.InverseWidth, texture.InverseHeight);
                    }
                }

                return new SpriteFrameSheet(texture, outFrames);
            }

            return null;
        }

        /// <summary>
        /// Decodes the whole stream as one image and makes a one-texture sheet from it. A null
        /// provider, or a null texture from TextureReader, yields null. The decoded image is
        /// disposed once the texture has been created.
        /// </summary>
        public static SpriteFrameSheet ReadTexture(Stream stream, IImageProvider provider, IPlatform platform, string label)
        {
            SpriteFrameSheet result = null;

            if (null != provider)
            {
                using (Image image = provider.Decode(stream))
                {
                    var t = TextureReader.ReadTexture(image, platform, label);

                    if (null != t)
                    {
                        result = SpriteFrameSheet.Create(t);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The image decode is synchronous; only the texture creation step is awaited.
        /// </summary>
        public static async Task<SpriteFrameSheet> ReadTextureAsync(Stream stream, IImageProvider provider, IPlatform platform, string label)
        {
            SpriteFrameSheet sheet = null;

            if (null != provider)
            {
                using (Image image = provider.Decode(stream))
                {
                    Texture2D texture = await TextureReader.ReadTextureAsync(image, platform, label);

                    if (null != texture)
                    {
                        sheet = SpriteFrameSheet.Create(texture);
                    }
                }
            }

            return sheet;
        }
    }
}
