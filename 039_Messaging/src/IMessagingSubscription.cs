using System;

namespace Messaging {
    /// <summary>
    /// Subscription is a handler for some particular message type<br />
    /// Subscription can be provided to <see cref="IMessagingClient.Subscribe" /> <br />
    /// Subscription will be called on message receive
    /// </summary>
    public interface IMessagingSubscription {
        /// <summary>Message type this subscription handles</summary>
        string Type { get; }

        /// <summary>Message deserialization type (can be <see langword="null" />)</summary>
        Type DtoType { get; }

        /// <summary>Called on message receive (with <see cref="dto" /> already deserialized as <see cref="DtoType"/>)</summary>
        /// <param name="dto">Deserialized message dto</param>
        /// <param name="confirmationCallback">
        /// Called to confirm message
        /// Is <see langword="null"/> if subscriber does not support explicit message confirmation
        /// </param>
        void Handle(object dto, Action confirmationCallback);
    }
}
