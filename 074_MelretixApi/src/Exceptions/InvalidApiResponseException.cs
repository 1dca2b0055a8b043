/*
 * Exception for a response that arrived but whose content could not be used, kept in Response;
 * ParseStringResponse throws it with the formatter's failure as the inner exception.
 */
using System;
using Telrania.Http.Response;

namespace Melretix.Api.Exceptions
{
    public class InvalidApiResponseException : Exception
    {
        public InvalidApiResponseException(HttpResponse response)
        {
            Response = response;
        }

        public InvalidApiResponseException(HttpResponse response, string message)
            : base(message)
        {
            Response = response;
        }

        public InvalidApiResponseException(HttpResponse response, string message, Exception innerException)
            : base(message, innerException)
        {
            Response = response;
        }

        public HttpResponse Response { get; }
    }
}
