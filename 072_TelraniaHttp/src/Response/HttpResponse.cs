/*
 * Base response model holding the status code, the originating request and the headers, with
 * case-insensitive header lookup. TryGetHeader lowercases the requested name and searches a
 * lowercase-keyed copy of the headers, built on the first lookup and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrania.Http.Request;

namespace Telrania.Http.Response
{
    public class HttpResponse
    {
        private IDictionary<string, ICollection<string>> _headers;
        private IDictionary<string, ICollection<string>> _headersWithLowerCaseKeys;

        public int StatusCode { get; }

        public HttpRequest Request { get; }

        public IDictionary<string, ICollection<string>> Headers => _headers;

        protected HttpResponse(int statusCode, HttpRequest request,
            IDictionary<string, ICollection<string>> headers)
        {
            StatusCode = statusCode;
            Request = request;
            // A null header set becomes an empty dictionary, so lookups simply find nothing.
            _headers = headers ?? new Dictionary<string, ICollection<string>>();
        }

        public bool TryGetHeader(string headerName, out ICollection<string> headerValues)
        {
            var headerNameLowerKey = headerName.ToLowerInvariant();
            // A name present with an empty collection counts as absent; a null name throws from
            // ToLowerInvariant.
            if (GetLowerKeyHeaders().TryGetValue(headerNameLowerKey, out var headerValue) &&
                headerValue.Any())
            {
                headerValues = headerValue;
                return true;
            }

            headerValues = null;
            return false;
        }

        private IDictionary<string, ICollection<string>> GetLowerKeyHeaders()
        {
            if (_headersWithLowerCaseKeys != null)
            {
                return _headersWithLowerCaseKeys;
            }

            // Built once from the current headers, so names added to Headers later are not found,
            // and names differing only in case, such as "ETag" and "etag", collapse to the last
            // one enumerated.
            _headersWithLowerCaseKeys = new Dictionary<string, ICollection<string>>(_headers.Count);
            foreach (var header in _headers)
            {
                // Value collections are shared rather than copied, so changes to an existing
                // name's values still show up.
                _headersWithLowerCaseKeys[header.Key.ToLowerInvariant()] = header.Value;
            }
            return _headersWithLowerCaseKeys;
        }

        public override string ToString()
        {
            return String.Format("HTTP Response: [statusCode:{0}, request:{1}]", StatusCode, Request);
        }
    }
}
