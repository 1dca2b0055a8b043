/*
 * Reels game for this machine. After every spin request completes, it empties the win lines of a
 * free-spin response whose free-spins list is present but empty.
 */
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot65
{
    public class Slot65ReelsGame : BaseReelsGame
    {
        public Slot65ReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0)
            : base(gameConfig, maxReSpinsQuantity)
        {
        }

        // Prevent FG->BG win transition animation when player has done with FG.
        protected override void CreateGameLogic()
        {
            base.CreateGameLogic();
            // Subscribed after the base call so that GameLogic is available; freeSpinModeId >= 0
            // identifies a free-spin response.
            GameLogic.MakeRequest.Exited += () =>
            {
                if (currentResponse != null && currentResponse.FreeSpins != null && currentResponse.freeSpinModeId >= 0 && currentResponse.FreeSpins.Count == 0)
                {
                    currentResponse.WinLines = new System.Collections.Generic.List<ReelsEngine.BaseGame.ReelNetAPI.Line>();
                }
            };
        }
    }
}
