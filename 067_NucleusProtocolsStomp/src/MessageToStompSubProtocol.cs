/*
 * Converts between application string messages and STOMP frames on top of a lower STOMP protocol.
 * Encode builds a SEND frame for the configured destination, copying the payload, its byte length
 * and every header, and asks for a receipt when server acknowledgement is on. Decode wraps a
 * received frame's body and a copy of its headers in a message, filling an empty id from a MESSAGE
 * frame's message id.
 */
using Nucleus.Logging;
using Stomp;
using Stomp.Frames;
using System.Collections.Generic;

namespace Nucleus.Protocols.Stomp
{
	public class MessageToStompSubProtocol : AbstractSubProtocol<Message<string>, StompFrameBase>
	{
		private readonly StompProtocolSettings _settings;

		public MessageToStompSubProtocol(IProtocol<StompFrameBase> protocol, LogContext logContext, StompProtocolSettings settings)
			: base(protocol, logContext, settings.StopHandshakeTimeout)
		{
			_settings = settings;
		}

		protected override StompFrameBase Encode(Message<string> message)
		{
			StompSendFrame frame = new StompSendFrame();
			frame.Destination = _settings.Destination;
			frame.Body = message.Payload;
			// Content length is the byte count in the STOMP encoding, not the character count, so
			// multi-byte characters count as more than one.
			frame.ContentLength = StompConstants.Encoding.GetByteCount(message.Payload);

			// set message headers
			foreach (KeyValuePair<string, string> headerValue in message.Headers)
				frame.Headers.Add(headerValue.Key, headerValue.Value);

			// set receipt id
			if (_settings.ServerAckEnabled)
				frame.Receipt = message.AcknowledgeId;

			return frame;
		}

		protected override Message<string> Decode(StompFrameBase message)
		{
			Message<string> result = new Message<string>(message.Body, new Dictionary<string, string>(message.Headers));

			// if message id is not previously set, set it
			if (message.Command == StompCommand.Message && string.IsNullOrEmpty(result.Id))
				result.Id = ((StompMessageFrame)message).MessageId;

			return result;
		}
	}
}
