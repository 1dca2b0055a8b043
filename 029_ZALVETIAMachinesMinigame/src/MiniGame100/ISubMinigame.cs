/*
 * Declares the contract for a sub-minigame that turns a bonus response and a selection into
 * messages, prepares the start and final messages, and rebuilds state on restore.
 */
using System.Collections.Generic;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.API.Model.Machine;
namespace ZALVETIA.Machines.Minigame.MiniGame100
{
    interface ISubMinigame
    {
        IEnumerable<IMessageCore> GetRoundMessages(BonusLevelResponse response, SelectionEventArgs selectionEventArgs);

        IMessageCore PrepareFinalMessage(IRoundMessage finalMessage);

        /// <summary>
        /// Takes a caller-supplied message list and a callback from an integer to selection
        /// arguments, and returns one next-round message.
        /// </summary>
        INextRoundMessage GetRestoreMessage(
            BonusLevelResponse bonusMessage,
            List<IMessageCore> restoreMessages,
            System.Func<int, SelectionEventArgs> getSelectionArgs);

        void InitializeStartMessage(IRoundMessage initMessage);

        bool BreakSelection(int selection);
    }
}
