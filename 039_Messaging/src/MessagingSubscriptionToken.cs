/*
 * Lets a caller undo a subscription by asking the owning client to remove it; with a null client,
 * Unsubscribe does nothing.
 */
namespace Messaging
{
	public class MessagingSubscriptionToken
	{
		private readonly MessagingClient _client;
		private readonly IMessagingSubscription _subscription;

		public MessagingSubscriptionToken(MessagingClient client, IMessagingSubscription subscription)
		{
			this._client = client;
			this._subscription = subscription;
		}

		public void Unsubscribe()
		{
			this._client?.Unsubscribe(this._subscription);
		}
	}
}
