using System;
using System.Collections.Generic;
using Telrania.Serialization;

namespace Messaging {
    /// <summary>
    /// Observes all <see cref="IMessagingClient"/> events
    /// </summary>
    public interface IMessagingClientObserver {
        /// <summary>Called on message confirmation callback execution failed by exception</summary>
        void ConfirmationHandlerFailed(Exception e);

        /// <summary>Called on received message envelope has invalid data (validation failed)</summary>
        /// <param name="payload"></param>
        /// <param name="validationErrors"></param>
        void MessageEnvelopeValidationOnReceiveFailed(string payload, IEnumerable<string> validationErrors);
        
        /// <summary>Called on received message envelope has invalid data (cannot be parsed)</summary>
        /// <param name="type">Received message dto type</param>
        /// <param name="payload">Serialized message envelope</param>
        void InvalidMessageEnvelopeDataReceived(string type, string payload);

        /// <summary>Called on received message cannot be deserialized</summary>
        /// <param name="type">Received message dto type</param>
        /// <param name="dtoType">Type <see cref="type"/> should deserialize to, according to find matching subscription</param>
        /// <param name="payload">Serialized message content</param>
        /// <param name="e">Dto formatter thrown exception</param>
        void DeserializationOnReceiveFailed(string type, Type dtoType, string payload, DtoFormatterException e);

        /// <summary>Called on message subscription callback execution failed by exception</summary>
        void SubscriptionHandlerFailed(Exception e);

        /// <summary>Called on dispose. Collection of all subscriptions that hasn't been successfully unsubscribed. Such subscriptions can't be subscribed again</summary>
        void UnsubscribedSubscriptionsOnDispose(IReadOnlyList<IMessagingSubscription> unsubscribedSubscriptions);

        #region Status events
        ///<summary>Connect failed</summary>
        ///<param name="e">Exception caught</param>
        void ConnectFailed(Exception e);

        ///<summary>Connected successfully</summary>
        ///<param name="destination">Destination client has connected to</param>
        void Connected(string destination);

        ///<summary>Stomp connection interrupted</summary>
        void ConnectionInterrupted();
        
        ///<summary>Reconnecting</summary>
        void Reconnecting();

        ///<summary>Reconnected</summary>
        void Reconnected();

        ///<summary>Reconnect failed, waiting for retry</summary>
        ///<param name="e">Exception caught</param>
        void ReconnectFailed(Exception e);

        ///<summary>Non specific error occurred (usually on internal client pipeline)</summary>
        ///<param name="e">Exception caught</param>
        void ErrorOccurred(Exception e);

        ///<summary>Sent FIN to server</summary>
        void GracefullyDisconnected();

        ///<summary>Heartbeat was not received in specified timeframe (probably server crashed or hang or is no longer live)</summary>
        void HeartbeatLost();

        ///<summary>Received a heartbeat (any message) after there was no heartbeat for a while</summary>
        void HeartbeatRestored();

        ///<summary>Completely closed connection</summary>
        void Disconnected();
        
        ///<summary>Paused</summary>
        void Paused();
        
        ///<summary>Pause timed out. Reconnected to another node. All the subscriptions received while there was no connection were lost</summary>
        void ResumeFailed();

        ///<summary>Message ID of the sent message has been acknowledged by the server (server has received the message)</summary>
        ///<param name="messageId">Message ID of the sent message. Will be provided as property of the returned SendIntent</param>
        void Delivered(string messageId);
        
        ///<summary>Triggered on every client state change</summary>
        ///<param name="prevState">Prev client state</param>
        ///<param name="state">Current/New client state</param>
        void StateChanged(MessagingClientState prevState, MessagingClientState state);
        #endregion
    }
}
