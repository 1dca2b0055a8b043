/*
 * Creates the transport matching a requested TransportType: a WebSocket transport or a
 * long-polling transport. The constructor builds the shared pieces once, namely one HTTP
 * communicator, a WebSocket connector and a NucleusContext. Each CreateTransport call wraps these
 * in a new transport object.
 */
using System;
using Nucleus.Transports;
using Nucleus.WebSockets;
using Nucleus.WebSockets.Connectors.Standard;
using JetBrains.Annotations;
using Nucleus;
using Nucleus.Logging;

namespace Messaging
{
	public class RequestedTransportFactory : ITransportFactory
	{
		private readonly LogContext _logContext;
		private readonly IWebSocketConnector _webSocketConnector;
		private readonly NucleusContext _nucleusContext;
		private readonly TimeSpan _webSocketReceiveCancellationDelay;

		public RequestedTransportFactory([NotNull]LogContext logContext,
			IHttpCommunicatorObserver httpCommunicatorObserver = null,
			IWebSocketConnectorObserver webSocketConnectorObserver = null,
			int webSocketCancellationDelayMs = 5000)
		{
			this._logContext = logContext;

			httpCommunicatorObserver = httpCommunicatorObserver ?? new NullHttpCommunicatorObserver();
			webSocketConnectorObserver = webSocketConnectorObserver ?? new NullWebSocketConnectorObserver();

			// Every WebSocket transport from this factory connects through this single
			// communicator and connector pair.
			var httpCommunicator = new HttpCommunicator(httpCommunicatorObserver, this._logContext);
			this._webSocketConnector = new DefaultWebSocketConnector(httpCommunicator, webSocketConnectorObserver);
			// The delay, by default 5000 ms, is passed unchanged to each WebSocketTransport.
			this._webSocketReceiveCancellationDelay = TimeSpan.FromMilliseconds(webSocketCancellationDelayMs);
			this._nucleusContext = new NucleusContext();
		}

		public ITransport CreateTransport(TransportType preferredTransportType)
		{
			switch (preferredTransportType)
			{
				case TransportType.WebSocket:
					// Each WebSocket request gets its own socket object over the shared connector.
					var webSocket = new CustomClientWebSocket(this._webSocketConnector);
					return new WebSocketTransport(webSocket, this._logContext, this._webSocketReceiveCancellationDelay);

				case TransportType.LongPolling:
					return new LongPollingTransport(this._nucleusContext, this._logContext);

				default:
					// Any TransportType value other than the two handled above throws instead of
					// falling back to a default transport.
					throw new ArgumentOutOfRangeException(nameof(preferredTransportType), preferredTransportType, null);
			}
		}
	}
}
