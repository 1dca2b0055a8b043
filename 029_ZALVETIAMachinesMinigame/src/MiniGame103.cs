/*
 * Runs the same three-wheel bonus as MiniGame102, fixing the game id to 1 and the sub-game id to
 * 103.
 */
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame103 : MiniGame102
    {
        public MiniGame103(IGameService gameService, MinigameStartParams startParams, SlotsGame game) :
            base(gameService, startParams, game, 1, 103)
        {

        }
    }
}
