/*
 * Reuses the MiniGame102 three-wheel bonus without changing its behaviour, registering it with
 * game id 1 and a sub-game id of 104 by default.
 */
using ZALVETIA.Machines.Minigame.Common;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure;
using MinigameEngine.Infrastructure.Messaging;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Evtero.Scene.V2;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame104 : MiniGame102
    {
        /// <summary>
        /// miniGameId defaults to 104 but is passed through as the sub-game id, so a caller can run
        /// the same wheels under another id.
        /// </summary>
        public MiniGame104(IGameService gameService, MinigameStartParams startParams, SlotsGame game, int miniGameId = 104) :
            base(gameService, startParams, game, 1, miniGameId)
        { 
            
        }               
    }
}
