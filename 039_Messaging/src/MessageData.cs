#if !NO_NUCLEUS

using Messaging;
using Nucleus;

namespace Messaging
{
	internal class MessageData
    {
        public string Id { get; private set; }
        public bool RequireConfirmation { get; private set; }
        public string PayloadType { get; private set; }
        public string Payload { get; private set; }

        public bool ConfirmationActivated { get; set; }

        public static MessageData FromMessage(Message<string> sourceMessage)
        {
            var wasConfirmed = false;
            bool.TryParse(sourceMessage.Headers["explicit-confirmation"], out wasConfirmed);
            return new MessageData()
            {
                Id = sourceMessage.Id,
                PayloadType = sourceMessage.Headers["message-type"],
                RequireConfirmation = wasConfirmed,
                Payload = sourceMessage.Payload
            };
        }
    }
}

#endif
