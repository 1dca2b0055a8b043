/*
 * Reel game for slot 73 that passes its config and re-spin limit, defaulting to 0, straight to
 * BaseReelsGame.
 */
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot73 {
    public class Slot73ReelsGame : BaseReelsGame {
        public Slot73ReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0) : base(gameConfig, maxReSpinsQuantity) {
        }
    }
}
