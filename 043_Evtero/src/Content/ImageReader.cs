/*
 * Decodes an image from the resource stream through the registered image provider. Decode options
 * come from an ImageResourceInfo when the resource carries one, and the default options apply
 * otherwise. When no image provider is registered, both paths return null instead of throwing.
 */
using Evtero.Images;
using Evtero.Media;
using System.Threading.Tasks;

namespace Evtero.Content
{
    public class ImageReader : IContentTypeReader<Image>
    {
        public object ReadObject(TypeReaderContext context, object instance)
        {
            return ReadType(context, instance);
        }

        public async Task<object> ReadObjectAsync(TypeReaderContext context, object instance)
        {
            return await ReadTypeAsync(context, instance);
        }

        public Image ReadType(TypeReaderContext context, object instance)
        {
            var mediaProviders = context.Support.MediaProviders;
            var options = ImageOption.DefaultImageOption;

            // Any other resource info type falls back to ImageOption.DefaultImageOption.
            if (context.ResourceInfo is ImageResourceInfo imageResourceInfo)
            {
                options = imageResourceInfo.Options;
            }

            var imageProvider = mediaProviders.GetProvider<IImageProvider>();

            if (imageProvider == null)
                return null;

            return imageProvider.Decode(context.Stream, options);
        }

        public async Task<Image> ReadTypeAsync(TypeReaderContext context, object instance)
        {
            var mediaProviders = context.Support.MediaProviders;
            var options = ImageOption.DefaultImageOption;

            if (context.ResourceInfo is ImageResourceInfo imageResourceInfo)
            {
                options = imageResourceInfo.Options;
            }

            var imageProvider = mediaProviders.GetProvider<IImageProvider>();

            if (imageProvider != null)
            {
                return await imageProvider.DecodeAsync(context.Stream, options);
            }

            // This null result is reached only when no image provider is registered.
            return await Task.FromResult((Image)null);
        }
    }
}
