/*
 * Adapts a typed handler to the untyped IMessagingSubscription interface. Handle casts the
 * incoming object to TDto, which throws if its runtime type does not match.
 */
using System;

namespace Messaging
{
	public class MessagingSubscription<TDto> : IMessagingSubscription
	{
		private readonly Action<TDto, Action> _handler;

		public string Type { get; }

		public Type DtoType { get; }

		public MessagingSubscription(string type, Action<TDto, Action> handler)
		{
			this.Type = type;
			this.DtoType = typeof(TDto);
			this._handler = handler;
		}

		public void Handle(object dto, Action confirmAction) => _handler((TDto)dto, confirmAction);
	}
}
