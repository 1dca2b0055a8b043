/*
 * Builds MessagingClient instances that share one set of services created once in the constructor:
 * the DTO formatter, matching API, transport factory, authorization service, message history and
 * observers. Optional dependencies left null get defaults, and most observers default to
 * null-object implementations. Each Create call adds only a new STOMP protocol factory for that
 * client's settings. It hands the client a delegate that opens a new Connection whenever the
 * client invokes it.
 */
using System;
using System.Net.Http;
using JetBrains.Annotations;
using Nucleus;
using Messaging.Confirmation;
using Messaging.Matching;
using Nucleus.Delivery;
using Nucleus.Authorization;
using Nucleus.Logging;
using Nucleus.Protocols.Stomp;
using Telrania.Serialization;
using Nucleus.Transports;

namespace Messaging
{
	public class MessagingClientFactory
	{
		private readonly LogContext _logContext;
		private readonly IDtoFormatter _dtoFormatter;
		private readonly IMessagingMatchingApi _matchingApi;
		private readonly ITransportFactory _transportFactory;
		private readonly RetryAuthorizationServiceDecorator _authorizationService;
		private readonly StompMessageHistory _stompMessageHistory;

		private readonly IMessagingClientObserver _messagingClientObserver;
		private readonly IConnectionObserver _connectionObserver;
		private readonly IDeliveryObserver _deliveryObserver;
		private readonly IMessagingConfirmationObserver _confirmationObserver;

		public MessagingClientFactory([NotNull]IDtoFormatter dtoFormatter,
			Func<HttpClient> httpClientFactory = null,
			IMessagingMatchingApi matchingApi = null,
			ITransportFactory transportFactory = null,
			IMessagingMatchingApiObserver matchingApiObserver = null,
			IMessagingClientObserver messagingClientObserver = null,
			IConnectionObserver connectionObserver = null,
			IDeliveryObserver deliveryObserver = null,
			IMessagingConfirmationObserver confirmationObserver = null,
			int requestTimeoutMs = 10000,
			int authRetriesCount = 3)
		{
			_dtoFormatter = dtoFormatter;
			_logContext = new LogContext("Messaging");
			// One history holding 100 entries is passed to every protocol factory this instance
			// creates, so all clients from one factory record into the same history.
			_stompMessageHistory = new StompMessageHistory(100);
			// The default delegate creates a new HttpClient on every call. The matching API and
			// the authorization service below both receive this same delegate.
			httpClientFactory = httpClientFactory ?? CreateHttpClient;
			matchingApiObserver = matchingApiObserver ?? new NullMessagingMatchingApiObserver();
			// requestTimeoutMs is passed to the default matching API only; an injected matchingApi
			// ignores it and matchingApiObserver.
			_matchingApi = matchingApi ?? new MessagingMatchingApi(httpClientFactory, dtoFormatter, matchingApiObserver, requestTimeoutMs);
			// The authorization service cannot be injected. It is always the built-in service
			// wrapped in a retry decorator that uses requestTimeoutMs and authRetriesCount, by
			// default 10000 ms and 3 retries.
			_authorizationService = new RetryAuthorizationServiceDecorator(new AuthorizationService(httpClientFactory, dtoFormatter, _logContext), _logContext, requestTimeoutMs, authRetriesCount);
			_transportFactory = transportFactory ?? new RequestedTransportFactory(this._logContext);
			_messagingClientObserver = messagingClientObserver ?? new NullMessagingClientObserver();
			_connectionObserver = connectionObserver ?? new NullConnectionObserver();
			_deliveryObserver = deliveryObserver ?? new NullDeliveryObserver();
			// Unlike the other observers, the confirmation observer defaults to a
			// MessagingConfirmationObserver bound to the factory's log context rather than a null
			// object.
			_confirmationObserver = confirmationObserver ?? new MessagingConfirmationObserver(this._logContext);
		}

		private static HttpClient CreateHttpClient()
		{
			return new HttpClient();
		}

		/// <summary>
		/// Only clientSettings and its ClientInfo are checked here; matchingUrl and the callback
		/// are passed on unchecked.
		/// </summary>
		public MessagingClient Create([NotNull]string matchingUrl, GetMatchingParametersCallback getMatchingParametersCallback, [NotNull]MessagingClientSettings clientSettings)
		{
			if (clientSettings == null)
			{
				throw new ArgumentNullException(nameof(MessagingClientSettings));
			}

			if (clientSettings.ClientInfo == null)
			{
				throw new ArgumentNullException(nameof(clientSettings.ClientInfo));
			}

			var protocolFactory = new StompProtocolFactory(clientSettings, this._stompMessageHistory, this._logContext);
			return new MessagingClient(this._dtoFormatter,
				this._matchingApi,
				matchingUrl,
				getMatchingParametersCallback, () => { return new Connection<Message<string>>(this._transportFactory, protocolFactory, this._logContext); },
				clientSettings,
				this._authorizationService,
				this._messagingClientObserver,
				this._connectionObserver,
				this._deliveryObserver,
				this._confirmationObserver,
				this._logContext);
		}
	}
}
