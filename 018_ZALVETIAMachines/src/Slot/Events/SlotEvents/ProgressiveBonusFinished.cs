using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>
        /// A progressive's bonus ended: the game's state asked of the server after it comes with it (its progressives
        /// start over; a further bonus is still to come where it has one).
        /// </summary>
        public class ProgressiveBonusFinished
        {
            public ProgressiveBonusFinished(StartGameResponse startGame)
            {
                StartGame = startGame;
            }

            public StartGameResponse StartGame { get; }
        }
    }
}
