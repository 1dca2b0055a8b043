using System;

namespace HttpServer
{
    /// <summary>
    /// The message is generic and does not embed the exception's text or stack trace.
    /// </summary>
    public class DefaultInternalErrorMessageProvider : IInternalErrorMessageProvider
    {
        public string GetStringFor(Exception e)
        {
            return "Unknown server error";
        }
    }
}
