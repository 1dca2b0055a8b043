using System.IO;
using System.Text;

namespace Evtero.Images
{
    /// <summary>
    /// SVG text, rendered as BsvgImage renders the binary form.
    /// </summary>
    public static class SvgImage
    {
        /// <summary>
        /// Text whose first markup is an XML declaration or an svg element.
        /// </summary>
        public static bool IsCompatible(Stream stream)
        {
            long position = stream.Position;
            try
            {
                var buffer = new byte[256];
                int read = stream.Read(buffer, 0, buffer.Length);
                string head = Encoding.UTF8.GetString(buffer, 0, read).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
                return head.StartsWith("<?xml") || head.StartsWith("<svg");
            }
            finally
            {
                stream.Position = position;
            }
        }

        public static Image CreateImage(Stream stream, ImageOption option, ImageConversionTable table)
        {
            return BsvgImage.CreateImage(stream, option, table, true);
        }
    }
}
