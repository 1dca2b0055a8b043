using System;

namespace HttpServer
{
    /// <summary>
    /// The message embeds the exception's full ToString text, including its stack trace.
    /// </summary>
    public class DefaultInternalErrorMessageProvider : IInternalErrorMessageProvider
    {
        public string GetStringFor(Exception e)
        {
            return $"Unknown server error: {e}";
        }
    }
}
