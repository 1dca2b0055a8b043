/*
 * Exception type that the no-response retry policy retries on, carrying an inner cause.
 */
namespace Telrania.Http.Exceptions
{
    using System;

    public class NoResponseException : Exception
    {
        public NoResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
