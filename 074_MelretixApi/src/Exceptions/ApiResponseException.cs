/*
 * Exception that keeps the HTTP response whose status was rejected; its message is either supplied
 * by the caller or derived from the status code.
 */
using System;
using Telrania.Http.Response;

namespace Melretix.Api.Exceptions
{
    public class ApiResponseException : Exception
    {
        public ApiResponseException(HttpResponse response)
            : base(GetResponseMessage(response))
        {
            Response = response;
        }

        public ApiResponseException(HttpResponse response, string message)
            : base(message)
        {
            Response = response;
        }

        public HttpResponse Response { get; }

        private static string GetResponseMessage(HttpResponse stringResponse)
        {
            switch (stringResponse.StatusCode)
            {
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 500: return "Internal server error";
                default:
                    // Other codes are cast through uint to the HttpStatusCode enum, whose ToString
                    // gives the member name, so 502 gives "BadGateway"; a code with no enum member
                    // prints as its number.
                    unchecked
                    {
                        return ((System.Net.HttpStatusCode)(uint)stringResponse.StatusCode).ToString();
                    }
            }
        }
    }
}
