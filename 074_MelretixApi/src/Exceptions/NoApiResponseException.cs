/*
 * Exception for a request that got no HTTP response; WrapWithApiExceptionsAsync raises it around
 * NoResponseException and names the URL.
 */
using System;
using Telrania.Http.Exceptions;

namespace Melretix.Api.Exceptions
{
    public class NoApiResponseException : Exception
    {
        public NoApiResponseException()
        {
        }

        public NoApiResponseException(string message)
            : base(message)
        {
        }

        public NoApiResponseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
