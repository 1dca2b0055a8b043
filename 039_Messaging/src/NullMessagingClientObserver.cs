/*
 * Null-object implementation of IMessagingClientObserver in which every callback has an empty
 * body, so every notification is discarded. MessagingClientFactory substitutes it when no client
 * observer is supplied. The client can therefore report events without checking for a missing
 * observer. Exceptions and payloads passed to these methods are neither stored nor rethrown.
 */
using System;
using System.Collections.Generic;
using Telrania.Serialization;

namespace Messaging
{
	public class NullMessagingClientObserver : IMessagingClientObserver
	{
		public void MessageEnvelopeValidationOnReceiveFailed(string payload, IEnumerable<string> validationErrors)
		{
		}

		public void InvalidMessageEnvelopeDataReceived(string type, string payload)
		{
		}

		public void DeserializationOnReceiveFailed(string type, Type dtoType, string payload, DtoFormatterException e)
		{
		}

		public void SubscriptionHandlerFailed(Exception e)
		{
		}

		public void UnsubscribedSubscriptionsOnDispose(IReadOnlyList<IMessagingSubscription> unsubscribedSubscriptions)
		{
		}

		public void ConnectFailed(Exception e)
		{
		}

		public void Connected(string gameId)
		{
		}

		public void ConnectionInterrupted()
		{
		}

		public void Reconnecting()
		{
		}

		public void Reconnected()
		{
		}

		public void ReconnectFailed(Exception e)
		{
		}

		public void ErrorOccurred(Exception e)
		{
		}

		public void GracefullyDisconnected()
		{
		}

		public void HeartbeatLost()
		{
		}

		public void HeartbeatRestored()
		{
		}

		public void Disconnected()
		{
		}

		public void Paused()
		{
		}

		public void ResumeFailed()
		{
		}

		public void Delivered(string messageId)
		{
		}

		public void StateChanged(MessagingClientState prevState, MessagingClientState state)
		{
		}

		public void ConfirmationHandlerFailed(Exception e)
		{
		}
	}
}
