/*
 * Reels game that adds nothing to the base game; it only forwards the config and the re-spin
 * limit, which defaults to 0.
 */
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using Slots.Common.API.Model;
using static Evtero.Game;

namespace ZALVETIA.Machines.Slot.Slot.Slot72
{
    public class Slot72ReelsGame : BaseReelsGame
    {
        public Slot72ReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0) : base(gameConfig, maxReSpinsQuantity) { }
    }
}
