/*
 * Declares the message carried by round and game events, with share, ended and round-message
 * fields, and a converter between other message types and these.
 */
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Infrastructure.Messaging
{
    public interface IGameMessage
    {
        bool IsShare { get; set; }
        SelectionEventArgs SelectionArgs { get; }
        IRoundMessage RoundMessage { get; set; }
        bool IsEnded { get; set; }
    }

    public interface IMessageConverter<in TIn, out TOut>
    {
        IRoundMessage GetRoundMessage(TIn message);
        TOut GetGameMessage(IGameMessage message);
    }
}
