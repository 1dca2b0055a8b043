/*
 * Decodes a Stream to an Image, with or without ImageOption, each either directly or as a Task. It
 * also checks whether a BitmapImage can be encoded to an ImageFormat and encodes it, directly or
 * async.
 */
using Evtero.Images;
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Media
{
    public interface IImageProvider
    {
        Image Decode(Stream stream, ImageOption option);

        Task<Image> DecodeAsync(Stream stream, ImageOption option);

        Image Decode(Stream stream);

        Task<Image> DecodeAsync(Stream stream);

        bool CanEncode(BitmapImage image, ImageFormat format);

        void Encode(Stream st, BitmapImage bitmapImage, ImageFormat format);

        Task EncodeAsync(Stream st, BitmapImage bitmapImage, ImageFormat format);
    }
}
