/*
 * Describes the next round by Index and Name, with its round message and animation flags.
 */
using System;

namespace MinigameEngine.Infrastructure.Messaging
{
    public interface INextRoundMessage : IMessageCore
    {
        int Index { get; set; }
        string Name { get; set; }
        IRoundMessage RoundMessage { get; set; }
        bool PlayStartAnimation { get; set; }
        bool PlayFinishAnimation { get; set; }
    }
}
