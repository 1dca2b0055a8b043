/*
 * Encodes strings as UTF-8; TestContext uses it for string bodies.
 */
using System.Text;

namespace HttpServer.Encoding
{
    class Utf8Encoder : IStringEncoder
    {
        public byte[] GetBytes(string str)
        {
            return System.Text.Encoding.UTF8.GetBytes(str);
        }
    }
}
