using System.Collections.Generic;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// A pick game on the server's answers (126 and 129 are it under their ids): the player has PickCount picks, each
    /// shows its prize, the total so far and the picks left; once the server finishes the bonus the last round
    /// shows the total win as the game formats it.
    /// </summary>
    public class MiniGame111 : MiniGamePluginV3.MiniGamePluginV3
    {
        private int _picksLeft;

        public MiniGame111(IGameService gameService, MinigameStartParams startParams, SlotsGame game, int minigameId = 111)
            : base(1, minigameId, gameService, startParams, game)
        {
        }

        /// <summary>The picks a game gives (the code names 129's six only; five is taken for the others).</summary>
        protected virtual int PickCount => 5;

        /// <summary>The total win as the last round shows it.</summary>
        protected virtual double FormatTotalWin(double totalWin)
        {
            return totalWin;
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse response)
        {
            base.InitializeStartMessage(initMessage, response);
            initMessage.Picks = _picksLeft = PickCount;
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            yield return GetRoundMessage(response.amount, --_picksLeft, (int)response.levelAmount, localSelection);
            if (BonusGameState == BonusState.Finished)
            {
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response));
            }
        }

        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            var message = base.GetFinishMessage(response, formula);
            message.SetValue("totalWin", FormatTotalWin(response.totalWin));
            return message;
        }
    }
}
