/*
 * Collects what a transport needs to connect (endpoint, transport type, sub-protocols,
 * per-transport settings, proxy and compression settings) through chained With methods that change
 * this same instance and return it, then turns endpoint, type and sub-protocols into a connection
 * URI on demand.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Nucleus.Dto;
using Nucleus.Endpoint;

namespace Nucleus.Transports
{
    public class TransportRequest
    {
        private readonly IConnectionEndpoint _endpoint;
        private readonly List<string> _subProtocols;
        private TransportType _transportType;

        private TransportSettings[] _transportsSettings;

        public TransportRequest(IConnectionEndpoint endpoint, CompressionSettings compressionSettings)
        {
            CompressionSettings = compressionSettings;
            _endpoint = endpoint;
            _subProtocols = new List<string>();
        }

        public TransportType TransportType => _transportType;

        public TransportSettings[] TransportsSettings => _transportsSettings;

        public IReadOnlyList<string> SubProtocols => _subProtocols;

        public IWebProxy Proxy { get; private set; }

        public CompressionSettings CompressionSettings { get; }

        /// <summary>
        /// Builds a fresh TransportRequestUriBuilder on each call, so it can be called repeatedly;
        /// it throws ArgumentOutOfRangeException unless the transport type is WebSocket or
        /// HttpLongPolling.
        /// </summary>
        public Uri GetUri()
        {
            return new TransportRequestUriBuilder(_endpoint)
                .WithTransportType(_transportType)
                .WithProtocols(_subProtocols)
                .WithSession(_endpoint.SessionId)
                .Build();
        }

        public TransportRequest WithSubProtocol(string subProtocol)
        {
            // Appends without checking for duplicates; every entry ends up comma-joined in one
            // query value.
            _subProtocols.Add(subProtocol);
            return this;
        }

        public TransportRequest WithTransportType(TransportType transportType)
        {
            _transportType = transportType;
            return this;
        }

        public TransportRequest WithTransportsSettings(TransportSettings[] settings)
        {
            _transportsSettings = settings;
            return this;
        }

        public TransportRequest WithProxy(string host, int port)
        {
            Proxy = new WebProxy(host, port);
            return this;
        }

        public TransportRequest WithoutProxy()
        {
            Proxy = null;
            return this;
        }
    }
}
