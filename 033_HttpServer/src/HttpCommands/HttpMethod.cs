/*
 * Lists three HTTP verbs: POST, GET and PATCH.
 */
using HttpListener.Contract.HttpCommands;

namespace HttpServer.HttpCommands
{
    public enum HttpMethod
    {
        POST,
        GET,
        PATCH
    }
}
