/*
 * Encodes strings as UTF-16 little-endian, two or four bytes per character.
 */
using System.Text;

namespace HttpServer.Encoding
{
    class UnicodeEncoder : IStringEncoder
    {
        public byte[] GetBytes(string str)
        {
            return System.Text.Encoding.Unicode.GetBytes(str);
        }
    }
}
