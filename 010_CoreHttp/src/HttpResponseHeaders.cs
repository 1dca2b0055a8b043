using System;
using System.Collections.Generic;

namespace Core.Http
{
    /// <summary>
    /// A response's headers by name, names compared without case.
    /// </summary>
    public class HttpResponseHeaders : Dictionary<string, IEnumerable<string>>
    {
        public HttpResponseHeaders(IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers)
            : base(StringComparer.OrdinalIgnoreCase)
        {
            foreach (var header in headers)
            {
                this[header.Key] = header.Value;
            }
        }
    }
}
