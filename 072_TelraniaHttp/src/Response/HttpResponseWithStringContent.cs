/*
 * Response that carries its body already read as a string, with null stored as an empty string;
 * ToString includes that body along with the status and the request.
 */
using System.Collections.Generic;
using Telrania.Http.Request;

namespace Telrania.Http.Response
{
    public class HttpResponseWithStringContent : HttpResponse
    {
        public HttpResponseWithStringContent(int statusCode, HttpRequest request, IDictionary<string, ICollection<string>> headers, string content)
            : base(statusCode, request, headers)
        {
            Content = content ?? string.Empty;
        }

        public string Content { get; }

        public override string ToString()
        {
            return $"HTTP Response: [statusCode:{StatusCode}, request:{Request}, content:{Content}]";
        }
    }
}
