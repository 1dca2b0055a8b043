/*
 * Turns a response string into the bytes sent as the body.
 */
namespace HttpServer.Encoding
{
    interface IStringEncoder
    {
        byte[] GetBytes(string str);
    }
}
