/*
 * Response body fields; the server's error path sends code -1 with a message.
 */
namespace HttpServer.AutomationApi.Response
{
    public class ResponseBase
    {
        public int code;

        public string message;

        public string uuid;
    }
}
