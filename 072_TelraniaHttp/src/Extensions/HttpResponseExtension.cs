/*
 * Picks the text encoding for a response body from its Content-Type headers, falling back to
 * UTF-8.
 */
using System;
using System.Net.Mime;
using System.Text;
using Telrania.Http.Response;

namespace Telrania.Http.Extensions
{
    public static class HttpResponseExtension
    {
        public static Encoding ResolveEncoding(this HttpResponse response)
        {
            Encoding encoding = Encoding.UTF8;
            if (response.TryGetHeader("Content-Type", out var headerValue))
            {
                foreach (var contenType in headerValue)
                {
                    // Values are tried in turn and the first whose charset GetEncoding accepts
                    // wins; a value that fails to parse, has no charset or names an unknown one
                    // throws here and is skipped, so a lone "text/html" leaves UTF-8.
                    try
                    {
                        var contentType = new ContentType(contenType);
                        encoding = Encoding.GetEncoding(contentType.CharSet);
                        break;
                    }
                    catch
                    {
                    }
                }
            }

            return encoding;
        }
    }
}
