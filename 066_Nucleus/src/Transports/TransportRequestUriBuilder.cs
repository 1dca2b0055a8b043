/*
 * Turns a connection endpoint into a transport URI: the endpoint's Secure flag and the transport
 * type pick the scheme, and each With call adds one query parameter that Build escapes and joins
 * into the query string. Each With method may run only once per builder, since Dictionary.Add
 * throws ArgumentException on a repeated key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nucleus.Endpoint;

namespace Nucleus.Transports
{
    internal class TransportRequestUriBuilder
    {
        private readonly UriBuilder _builder;
        private readonly Dictionary<string, string> _queryParameters;
        private readonly IConnectionEndpoint _endpoint;

        public TransportRequestUriBuilder(IConnectionEndpoint endpoint)
        {
            _builder = new UriBuilder(endpoint.Uri);
            _queryParameters = new Dictionary<string, string>();
            _endpoint = endpoint;
        }

        public TransportRequestUriBuilder WithTransportType(TransportType transportType)
        {
            // A secure WebSocket endpoint gets wss and an insecure long-polling one gets http; any
            // other transport type throws.
            switch (transportType)
            {
                case TransportType.WebSocket:
                    _builder.Scheme = _endpoint.Secure ? "wss" : "ws";
                    _queryParameters.Add("transport_type", "websocket");
                    break;
                case TransportType.HttpLongPolling:
                    _builder.Scheme = _endpoint.Secure ? "https" : "http";
                    _queryParameters.Add("transport_type", "long-polling");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return this;
        }

        public TransportRequestUriBuilder WithSession(string sessionId)
        {
            _queryParameters.Add("socket_session", sessionId);
            return this;
        }

        public TransportRequestUriBuilder WithProtocols(List<string> subProtocols)
        {
            // An empty list gives an empty value, so the parameter is still sent; ["a","b"]
            // becomes a,b here and is escaped to a%2Cb in Build.
            _queryParameters.Add("transport_sub_protocol", string.Join(",", subProtocols));
            return this;
        }

        public Uri Build()
        {
            _builder.Query = BuildQueryString();
            return _builder.Uri;
        }

        private string BuildQueryString()
        {
            var sb = new StringBuilder();
            var first = 0;
            foreach (var queryParameter in _queryParameters)
            {
                // first only counts appended pairs, so & goes between pairs and never before the
                // first one.
                if (first != 0)
                    sb.Append('&');
                sb.Append(Uri.EscapeDataString(queryParameter.Key) + "=" + Uri.EscapeDataString(queryParameter.Value));
                first++;
            }
            return sb.ToString();
        }
    }
}
