using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;

namespace ZALVETIA.Machines.Minigame.MiniGame237
{
    /// <summary>
    /// Machine 237's key bonus, a round a class (each names its rounds' configuration and its jackpot tiers): the
    /// player has a pick for each key the server counts; a pick shows the prize of the answer's prize table that
    /// the item picked holds (the answer's icons are prize ids, as 184's and 190's are) and its win; a prize of a
    /// jackpot tier adds one to that tier's count, which the round is told; once the server finishes the bonus
    /// the last round shows the total win.
    /// </summary>
    public abstract class MiniGame237Base : MiniGamePluginV3<MiniGame237BonusLevelResponse>
    {
        protected MiniGame237Base(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 237, gameService, startParams, game)
        {
        }

        /// <summary>The jackpot tiers by the prize ids that stand for them.</summary>
        protected abstract IReadOnlyList<MiniGame237Jackpot> JackpotPrizes { get; }

        /// <summary>The rounds' configuration in the bonus package.</summary>
        protected abstract string RoundConfigName { get; }

        protected override string GetConfigFileName()
        {
            return RoundConfigName;
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, MiniGame237BonusLevelResponse response)
        {
            base.InitializeStartMessage(initMessage, response);
            initMessage.Picks = response.keysCount;
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(MiniGame237BonusLevelResponse response, int localSelection)
        {
            var prize = response.icons != null && response.userSelection < response.icons.Count
                ? response.GetPrizeMessage(p => p.id == response.icons[response.userSelection])
                : null;
            var jackpot = prize == null ? null : JackpotPrizes.FirstOrDefault(j => j.PrizeIds.Contains(prize.id));
            var message = new RoundMessage(jackpot != null || response.levelAmount > 0 ? MessageResult.Win : MessageResult.Lose)
            {
                TotalWin = response.amount,
                Picks = response.keysCount,
                SelectedValue = (long)response.levelAmount,
                SelectionArgs = GetSelectionArgs(localSelection)
            };
            if (jackpot != null)
            {
                jackpot.Increase();
                message.SetValue("jackpot", jackpot.Name);
                message.SetValue("jackpotCount", jackpot.Count);
            }
            yield return message;
            if (BonusGameState == BonusState.Finished)
            {
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response));
            }
        }
    }
}
