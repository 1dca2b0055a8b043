/*
 * After the base scatter logic is built, it marks the reels as spun each time the scatter state is
 * exited.
 */
using ZALVETIA.Machines.Slot.ReelsGames;
using Evtero;
using Evtero.Fsm;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot98
{
    public class Slot98ReelsGame : StackedReelsGame
    {
        public Slot98ReelsGame(IGameConfig gameConfig, int winAnimDelay) : base(gameConfig, winAnimDelay)
        {
        }

        protected override void CreateScatterLogic()
        {
            base.CreateScatterLogic();

            GameLogic.Scatter.Exited += delegate
            {
                SetSpinnedReels(true);
            };
        }
    }
}
