/*
 * Creates or refills cube-map textures from a decoded image. The image's MipmapArray is indexed as
 * [mip level, face], and the face index is cast to CubeMapFace. Resource info can select decode
 * options and mip generation. With mip generation, only level 0 of each face is uploaded and the
 * device fills in the rest; without it, every level of every face is uploaded as decoded. Graphics
 * work is handed to the platform's game or loading thread environment through Marshal.
 */
using Evtero.Graphics;
using Evtero.Images;
using Evtero.Media;
using Evtero.Platform;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Content
{
    public class TextureCubeReader : IContentTypeReader<TextureCube>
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
        /// A null instance creates a new cube texture. A non-null instance is cast to TextureCube
        /// and filled in place, and that same object is returned.
        /// </summary>
        public TextureCube ReadType(TypeReaderContext context, object instance)
        {
            var platform = context.Support.Platform;
            var provider = context.Support.MediaProviders.GetProvider<IImageProvider>();

            ImageOption options = ImageOption.DefaultImageOption;
            bool generateMips = false;
            // Without a TextureResourceInfo, the default options apply and mips are not generated.
            if (context.ResourceInfo is TextureResourceInfo res)
            {
                options = res.Options;
                generateMips = res.GenerateMips;
            }

            TextureCube texture;
            if (instance == null)
            {
                texture = ReadTexture(context.Stream, provider, platform, options, generateMips);
            }
            else
            {
                texture = ReadTexture(context.Stream, provider, platform, instance as TextureCube, options, generateMips);
            }

            return texture;
        }

        /// <summary>
        /// Runs on the thread pool; device work inside still goes through the thread environments'
        /// Marshal.
        /// </summary>
        public Task<TextureCube> ReadTypeAsync(TypeReaderContext context, object instance)
        {
            return Task.Run(() => ReadType(context, instance));
        }

        /// <summary>
        /// Writes into the existing texture, so the instance must already have a format and size
        /// that match the decoded faces. A null provider or image leaves it unchanged.
        /// </summary>
        private static TextureCube ReadTexture(Stream stream, IImageProvider provider, IPlatform platform, TextureCube instance, ImageOption options, bool generateMips)
        {
            if (null != provider)
            {
                using (Image image = provider.Decode(stream, options))
                    if (null != image)
                    {
                        platform.GameThreadEnvironment.Marshal(delegate
                        {
                            MipmapArray mipData = image.MipmapArray;
                            if (generateMips)
                            {
                                // Dimension 1 is the face count. Only mip level 0 of each face is
                                // uploaded here, before GenerateMips derives the remaining levels.
                                for (int i = 0; i < mipData.Data.GetLength(1); ++i)
                                {
                                    platform.GraphicsDevice.ImmediateContext.SetData(instance, mipData.Data[0, i], (CubeMapFace)i);
                                }
                                platform.GraphicsDevice.ImmediateContext.GenerateMips(instance);
                            }
                            else
                            {
                                // Uploads every decoded level i of every face j, so the instance
                                // must have at least as many levels as the image.
                                for (int i = 0; i < mipData.Data.GetLength(0); ++i)
                                {
                                    for (int j = 0; j < mipData.Data.GetLength(1); ++j)
                                    {
                                        platform.GraphicsDevice.ImmediateContext.SetData(instance, mipData.Data[i, j], (CubeMapFace)j, i);
                                    }
                                }
                            }
                        });
                    }
            }

            return instance;
        }

        /// <summary>
        /// The image is disposed as soon as the texture has been created from it. A null provider
        /// returns null without reading the stream.
        /// </summary>
        public static TextureCube ReadTexture(Stream stream, IImageProvider provider, IPlatform platform, ImageOption options = default, bool generateMips = false)
        {
            TextureCube texture = null;

            if (null != provider)
                using (Image image = provider.Decode(stream, options))
                {
                    texture = ReadTexture(image, platform, generateMips);
                }

            return texture;
        }

        /// <summary>
        /// The texture is assigned inside the marshalled delegate, so the value returned here
        /// depends on Marshal having run the delegate by the time it returns.
        /// </summary>
        public static TextureCube ReadTexture(Image image, IPlatform platform, bool generateMips = false)
        {
            TextureCube texture = null;

            if (null != image)
            {
                if(generateMips)
                platform.GameThreadEnvironment.Marshal(delegate
                {
                    IGraphicsDevice device = platform.GraphicsDevice;
                    MipmapArray mipData = image.MipmapArray;

                    // The level layout comes from the image's format and size, and it replaces the
                    // image's own mip chain for the new texture.
                    LevelDescription[] levels = LevelDescription.Make(image.GetFormat(), image.GetWidth(), image.GetHeight(), 0);
                    {
                        texture = device.CreateTexture<TextureCube>(image.GetFormat(), new MipmapArray(levels), image.PremultipliedAlpha);

                        for (int i = 0; i < mipData.Data.GetLength(1); ++i)
                        {
                            // Only level 0 of each face is uploaded; GenerateMips then fills the
                            // other levels from it.
                            device.ImmediateContext.SetData(texture, mipData.Data[0, i], (CubeMapFace)i);
                        }
                        device.ImmediateContext.GenerateMips(texture);
                    }
                });
                else
                platform.LoadingThreadEnvironment.Marshal(delegate
                {
                    IGraphicsDevice device = platform.GraphicsDevice;
                    texture = device.CreateTexture<TextureCube>(image.GetFormat(), image.MipmapArray, image.PremultipliedAlpha);
                });
            }

            return texture;
        }
    }
}
