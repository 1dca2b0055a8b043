/*
 * Turns an encoded image stream into a Texture2D for the content pipeline, either creating a new
 * texture or filling an existing one passed in as the instance. ReadType and ReadTypeAsync take
 * the decode options and the mip choice from a TextureResourceInfo, fall back to defaults
 * otherwise, and then call the static helpers. The helpers decode through the image provider and
 * then do the graphics work inside a thread environment. Uploads into an existing texture run in
 * the game thread environment, while new textures are created in the loading thread environment.
 * When mips are requested, only the top level's data is supplied, and the missing levels are left
 * to a GenerateMipsPass or, in one async path, generated at once.
 */
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Images;
using Evtero.Media;
using Evtero.Platform;
using Evtero.Threading;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Content
{
    public class TextureReader : IContentTypeReader<Texture2D>
    {
        public object ReadObject(TypeReaderContext context, object instance) => ReadType(context, instance);

        public async Task<object> ReadObjectAsync(TypeReaderContext context, object instance) => await ReadTypeAsync(context, instance);

        /// <summary>
        /// Any ResourceInfo other than a TextureResourceInfo, including null, keeps the default
        /// options and no mip generation. The pass is taken from the game only when mips are
        /// requested, so a null pass means every decoded level is uploaded.
        /// </summary>
        public Texture2D ReadType(TypeReaderContext context, object instance)
        {
            IPlatform platform = context.Support.Platform;
            IImageProvider provider = context.Support.MediaProviders.GetProvider<IImageProvider>();
            ImageOption options = ImageOption.DefaultImageOption;
            bool generateMips = false;

            if (context.ResourceInfo is TextureResourceInfo r)
            {
                options = r.Options;
                generateMips = r.GenerateMips;
            }

            string label = string.Empty;

            GenerateMipsPass pass = generateMips ? context.Support.Game.GenerateMipsPass : null;

            // A null instance means a new texture is built. Otherwise the instance must be a
            // Texture2D, or the cast throws, and it is filled in place and returned.
            if (instance == null)
            {
                return ReadTexture(context.Stream, provider, platform, label, options, pass);
            }
            else
            {
                return ReadTexture(context.Stream, provider, platform, (Texture2D)instance, label, options, pass);
            }
        }

        /// <summary>
        /// Makes the same choices as ReadType, but returns the helper's task without awaiting it.
        /// </summary>
        public Task<Texture2D> ReadTypeAsync(TypeReaderContext context, object instance)
        {
            IPlatform platform = context.Support.Platform;
            IImageProvider provider = context.Support.MediaProviders.GetProvider<IImageProvider>();
            ImageOption options = ImageOption.DefaultImageOption;
            bool generateMips = false;

            if (context.ResourceInfo is TextureResourceInfo r)
            {
                options = r.Options;
                generateMips = r.GenerateMips;
            }

            string label = string.Empty;

            GenerateMipsPass pass = generateMips ? context.Support.Game.GenerateMipsPass : null;

            if (instance == null)
            {
                return ReadTextureAsync(context.Stream, provider, platform, label, options, pass);
            }
            else
            {
                return ReadTextureAsync(context.Stream, provider, platform, (Texture2D)instance, label, options, pass);
            }
        }

        [Conditional("PROFILE")]
        private static void CreateLabel(object tag, string name, ref string label)
        {
            label = tag + "/" + name;
        }

        /// <summary>
        /// Fills an existing texture: the image is decoded on the calling thread and uploaded by a
        /// closure run through the game thread environment. If the provider is null or decoding
        /// yields null, the instance comes back untouched.
        /// </summary>
        public static Texture2D ReadTexture(Stream stream, IImageProvider provider, IPlatform platform, Texture2D instance, string label, ImageOption options = default(ImageOption), GenerateMipsPass generateMipsPass = null)
        {
            if (provider != null)
            {
                using (Image image = provider.Decode(stream, options))
                {
                    if (image != null)
                    {
                        // The closure reads the image's mipmap data, so it has to run before the
                        // using block disposes the image.
                        platform.GameThreadEnvironment.Marshal(() =>
                        {
                            MipmapArray mipmapArray = image.MipmapArray;

                            // With a pass, only level 0 is uploaded and the texture is queued so
                            // the pass can fill the other levels.
                            if (generateMipsPass != null)
                            {
                                platform.GraphicsDevice.ImmediateContext.SetData(instance, mipmapArray.Data[0, 0], 0);
                                generateMipsPass.Add(instance);
                            }
                            else
                            {
                                // Without a pass, each level in the first dimension of the data
                                // array is uploaded to the matching texture level, always from
                                // index 0 of the second dimension. For example, a decoded image
                                // with 5 levels gives uploads to levels 0 through 4.
                                for (int level = 0; level < mipmapArray.Data.GetLength(0); level++)
                                {
                                    platform.GraphicsDevice.ImmediateContext.SetData(instance, mipmapArray.Data[level, 0], level);
                                }
                            }
                        });
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Async form of the instance-filling overload: decoding is awaited, then the method awaits
        /// a switch to the game thread environment and does the same uploads there, still inside
        /// the using block.
        /// </summary>
        public static async Task<Texture2D> ReadTextureAsync(Stream stream, IImageProvider provider, IPlatform platform, Texture2D instance, string label, ImageOption options = default(ImageOption), GenerateMipsPass generateMipsPass = null)
        {
            if (provider != null)
            {
                using (Image image = await provider.DecodeAsync(stream, options))
                {
                    if (image != null)
                    {
                        await SwitchContext.To(platform.GameThreadEnvironment, false);

                        MipmapArray mipmapArray = image.MipmapArray;

                        if (generateMipsPass != null)
                        {
                            platform.GraphicsDevice.ImmediateContext.SetData(instance, mipmapArray.Data[0, 0], 0);
                            generateMipsPass.Add(instance);
                        }
                        else
                        {
                            for (int level = 0; level < mipmapArray.Data.GetLength(0); level++)
                            {
                                platform.GraphicsDevice.ImmediateContext.SetData(instance, mipmapArray.Data[level, 0], level);
                            }
                        }
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Creates a new texture from the stream. A null provider gives null, and the decoded image
        /// is disposed once the overload that takes an Image returns.
        /// </summary>
        public static Texture2D ReadTexture(Stream stream, IImageProvider provider, IPlatform platform, string label = "", ImageOption options = default(ImageOption), GenerateMipsPass generateMipsPass = null)
        {
            if (provider != null)
            {
                using (Image image = provider.Decode(stream, options))
                {
                    return ReadTexture(image, platform, label, generateMipsPass);
                }
            }

            return null;
        }

        /// <summary>
        /// Async form of the stream overload. The image stays alive until the awaited texture
        /// creation has finished.
        /// </summary>
        public static async Task<Texture2D> ReadTextureAsync(Stream stream, IImageProvider provider, IPlatform platform, string label, ImageOption options = default(ImageOption), GenerateMipsPass generateMipsPass = null)
        {
            if (provider != null)
            {
                using (Image image = await provider.DecodeAsync(stream, options))
                {
                    return await ReadTextureAsync(image, platform, label, generateMipsPass);
                }
            }

            return await Task.FromResult<Texture2D>(null);
        }

        /// <summary>
        /// The closure run through the loading thread environment assigns the captured variable,
        /// which is returned after Marshal. A null image yields null.
        /// </summary>
        public static Texture2D ReadTexture(Image image, IPlatform platform, string label, GenerateMipsPass generateMipsPass = null)
        {
            Texture2D texture = null;
            if (image != null)
            {
                platform.LoadingThreadEnvironment.Marshal(() =>
                {
                    IGraphicsDevice graphicsDevice = platform.GraphicsDevice;

                    if (generateMipsPass != null)
                    {
                        // The level list comes from the format and size alone, and the data array
                        // has one row per level with only row 0 set, so the later rows stay zero
                        // pointers.
                        LevelDescription[] levelDescription = LevelDescription.Make(image.GetFormat(), image.GetWidth(), image.GetHeight(), 0);
                        IntPtr[,] data = new IntPtr[levelDescription.Length, 1];
                        data[0, 0] = image.GetData();
                        // The texture is created with the full level list and only the top level's
                        // data, and the pass is left to produce the missing levels.
                        MipmapArray mipmapArray = new MipmapArray(levelDescription, data);

                        texture = graphicsDevice.CreateTexture<Texture2D>(image.GetFormat(), mipmapArray, image.PremultipliedAlpha);
                        generateMipsPass.Add(texture);
                    }
                    else
                    {
                        // Without a pass, every level the decoder produced is handed to the device
                        // as it is.
                        texture = graphicsDevice.CreateTexture<Texture2D>(image.GetFormat(), image.MipmapArray, image.PremultipliedAlpha);
                    }
                });
            }

            return texture;
        }

        /// <summary>
        /// Async creation of a new texture. The device work runs after awaiting a switch to the
        /// loading thread environment.
        /// </summary>
        public static async Task<Texture2D> ReadTextureAsync(Image image, IPlatform platform, string label, GenerateMipsPass generateMipsPass = null)
        {
            Texture2D texture = null;
            if (image != null)
            {
                await SwitchContext.To(platform.LoadingThreadEnvironment, false);

                IGraphicsDevice graphicsDevice = platform.GraphicsDevice;

                if (generateMipsPass != null)
                {
                    // Here the pass only selects the mip path and the texture is not queued in it.
                    // The top-level-only mipmap array is built, then the method switches to the
                    // game thread environment and generates the levels there at once, so it ends
                    // on that environment.
                    LevelDescription[] levelDescription = LevelDescription.Make(image.GetFormat(), image.GetWidth(), image.GetHeight(), 0);
                    IntPtr[,] data = new IntPtr[levelDescription.Length, 1];
                    data[0, 0] = image.GetData();
                    MipmapArray mipmapArray = new MipmapArray(levelDescription, data);

                    texture = graphicsDevice.CreateTexture<Texture2D>(image.GetFormat(), mipmapArray, image.PremultipliedAlpha);

                    await SwitchContext.To(platform.GameThreadEnvironment, false);

                    graphicsDevice.ImmediateContext.GenerateMips(texture);
                }
                else
                {
                    texture = graphicsDevice.CreateTexture<Texture2D>(image.GetFormat(), image.MipmapArray, image.PremultipliedAlpha);
                }
            }

            return texture;
        }

    }
}
