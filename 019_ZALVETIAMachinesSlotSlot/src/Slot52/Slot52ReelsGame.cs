/*
 * Passes the game config and the respin limit, which is zero unless given, straight to
 * BaseReelsGame without adding behaviour.
 */
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot52
{
    public class Slot52ReelsGame : BaseReelsGame
    {
        public Slot52ReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0) : base(gameConfig, maxReSpinsQuantity)
        {
        }
    }
}
