/*
 * Generic contract over a bonus response type, covering start initialization, restore,
 * per-selection round messages and a finish message that can take a formula.
 */
using MinigameEngine.Infrastructure.Messaging;
using System.Collections.Generic;
namespace ZALVETIA.Machines.Minigame.MiniGame196
{
    public interface ISeparatedMiniGame<TBonusResponse>
    {
        bool IsIdleAnimationSupported { get; }
        void InitializeStartMessage(IRoundMessage initMessage, TBonusResponse response);

        INextRoundMessage CreateRestoreMessages(TBonusResponse restore);
        IEnumerable<IMessageCore> ConvertResponseToMessage(TBonusResponse response, int localSelection);

        /// <summary>
        /// The formula defaults to null, so callers can omit it.
        /// </summary>
        IRoundMessage GetFinishMessage(TBonusResponse response, string formula = null);
    }
}
